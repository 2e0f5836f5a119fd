// Stand-in for the Steam wrapper (ManagedSteam): the callback structures the stats and overlay
// callbacks pass.
namespace ManagedSteam.CallbackStructures
{
	public struct UserStatsReceived
	{
		public ulong GameID;
		public SteamTypes.Result Result;
	}

	public struct UserStatsStored
	{
		public ulong GameID;
		public SteamTypes.Result Result;
	}

	public struct GameOverlayActivated
	{
		public bool Active;
	}
}

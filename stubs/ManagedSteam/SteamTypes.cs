// Stand-in for the Steam wrapper (ManagedSteam): the result codes its callbacks carry.
namespace ManagedSteam
{
	public static class SteamTypes
	{
		public enum Result
		{
			OK = 1
		}
	}
}

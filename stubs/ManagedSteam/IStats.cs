// Stand-in for the Steam wrapper (ManagedSteam): the stats interface, with the app's achievements
// held in memory for the life of the process.
using System;
using System.Collections.Generic;
using ManagedSteam.CallbackStructures;

namespace ManagedSteam
{
	public interface IStats
	{
		event Action<UserStatsReceived> UserStatsReceived;
		event Action<UserStatsStored> UserStatsStored;

		bool RequestCurrentStats();
		/// <summary>False for a name the app does not have, or before the stats have been received.</summary>
		bool GetAchievement(string name, out bool achieved);
		bool SetAchievement(string name);
		bool StoreStats();
		bool ResetAllStats(bool achievementsToo);
	}

	internal class Stats : IStats
	{
		internal const uint AppID = 480;

		// The app's achievements and whether each is achieved; kept across Steam instances.
		private static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool> {
			{ "DIARY", false }, { "DIARY_5", false }, { "DIARY_ALL", false },
			{ "DREAM", false }, { "DREAM_3", false }, { "DREAM_ALL", false },
			{ "PORTAL_ENTER", false }, { "DVOINIK", false }, { "FINAL_EXIT", false }, { "FINAL_STAY", false },
			{ "POYAVLYASHKA", false }, { "POYAVLYASHKA_10", false }, { "PORTAL_LIGHTED", false }, { "DASHENKA", false },
		};

		internal readonly List<Action> pending = new List<Action>();
		private bool received;

		public event Action<UserStatsReceived> UserStatsReceived;
		public event Action<UserStatsStored> UserStatsStored;

		public bool RequestCurrentStats()
		{
			pending.Add(delegate {
				received = true;
				if (UserStatsReceived != null) {
					UserStatsReceived(new UserStatsReceived { GameID = AppID, Result = SteamTypes.Result.OK });
				}
			});
			return true;
		}

		public bool GetAchievement(string name, out bool achieved)
		{
			achieved = false;
			if (!received || !achievements.ContainsKey(name)) {
				return false;
			}
			achieved = achievements[name];
			return true;
		}

		public bool SetAchievement(string name)
		{
			if (!received || !achievements.ContainsKey(name)) {
				return false;
			}
			achievements[name] = true;
			return true;
		}

		public bool StoreStats()
		{
			if (!received) {
				return false;
			}
			pending.Add(delegate {
				if (UserStatsStored != null) {
					UserStatsStored(new UserStatsStored { GameID = AppID, Result = SteamTypes.Result.OK });
				}
			});
			return true;
		}

		public bool ResetAllStats(bool achievementsToo)
		{
			if (!received) {
				return false;
			}
			if (achievementsToo) {
				foreach (string name in new List<string>(achievements.Keys)) {
					achievements[name] = false;
				}
			}
			return true;
		}
	}
}

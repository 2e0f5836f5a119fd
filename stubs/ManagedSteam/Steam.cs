// Stand-in for the Steam wrapper (ManagedSteam): no Steam client, the app's achievements are kept in
// memory by Stats and the callbacks are delivered by Update.
using System;
using System.Collections.Generic;

namespace ManagedSteam
{
	public class Steam
	{
		private static bool loaded;

		private readonly Stats stats = new Stats();

		private Steam()
		{
		}

		/// <summary>Throws AlreadyLoadedException while an earlier instance is neither shut down nor released.</summary>
		public static Steam Initialize()
		{
			if (loaded) {
				throw new Exceptions.AlreadyLoadedException("Steam.Initialize was called twice.");
			}
			loaded = true;
			return new Steam();
		}

		public uint AppID { get { return ManagedSteam.Stats.AppID; } }

		public IStats Stats { get { return stats; } }

		/// <summary>Raised when a callback handler throws during Update.</summary>
		public event Action<Exception> ExceptionThrown;

		/// <summary>Delivers the callbacks queued since the last call.</summary>
		public void Update()
		{
			List<Action> due = new List<Action>(stats.pending);
			stats.pending.Clear();
			foreach (Action callback in due) {
				try {
					callback();
				} catch (Exception e) {
					if (ExceptionThrown == null) {
						throw;
					}
					ExceptionThrown(e);
				}
			}
		}

		public void Shutdown()
		{
			Release();
		}

		public void ReleaseManagedResources()
		{
			Release();
		}

		private void Release()
		{
			stats.pending.Clear();
			loaded = false;
		}
	}
}

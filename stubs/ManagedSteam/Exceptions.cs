// Stand-in for the Steam wrapper (ManagedSteam): the exceptions Steam.Initialize can throw.
using System;

namespace ManagedSteam.Exceptions
{
	public class AlreadyLoadedException : Exception
	{
		public AlreadyLoadedException(string message) : base(message) { }
	}

	public class SteamInitializeFailedException : Exception
	{
	}

	public class SteamInterfaceInitializeFailedException : Exception
	{
	}
}

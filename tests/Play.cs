// Test helpers: the game started as the player starts it (World on its object, frames of 1/30 s), and
// the point behind the licence gate where Handler goes on when a licence is stored.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

static class Play
{
	static bool running;

	/// <summary>
	/// Starts World in a fresh engine with its own PlayerPrefs folder (prefs: lines of PlayerPrefs.txt).
	/// The serial form is up. A previous run is quit first, as the player quits it.
	/// </summary>
	public static void Boot(string prefs = null)
	{
		if (running) {
			Application.Quit();
			Host.Frame();
		}
		Host.PrefsFolder = Directory.CreateTempSubdirectory("prefs").FullName;
		if (prefs != null)
			File.WriteAllText(Path.Combine(Host.PrefsFolder, "PlayerPrefs.txt"), prefs);
		Host.Reset();
		Host.Create<World>("World");
		running = true;
		Host.Frame();
	}

	/// <summary>
	/// What Handler does when a licence is stored: the intro movies play. The serial form of the boot goes.
	/// </summary>
	public static void BehindGate()
	{
		UnityEngine.Object.Destroy(AuthForm.gameObject);
		Movie.Play();
		Host.Frame();
	}

	/// <summary>Runs frames until the condition holds; false if it does not within the time.</summary>
	public static bool Until(Func<bool> condition, float seconds)
	{
		for (int i = 0; i < seconds * 30; i++) {
			if (condition())
				return true;
			Host.Frame();
		}
		return condition();
	}

	public static bool Shows(string text)
	{
		return Host.Texts.Any(t => t.Contains(text));
	}
}

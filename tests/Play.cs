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
		// Statics a fresh process starts with: the loader numbers the phrases from 0 again (so a save made by an
		// earlier boot fits) and no hero is speaking.
		Parsing.iteration = 0;
		Hero.IsTalking = false;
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

	/// <summary>
	/// After BehindGate: the intro movies and then the disclaimer skipped with a key each, as a player does;
	/// true when the main menu is up and its darken is over.
	/// </summary>
	public static bool ToMainMenu()
	{
		for (int i = 0; i < 3 && World.gameState == World.States.MOVIE; i++) {
			Host.Run(1.2f);
			Host.Key(KeyCode.Space);
			Host.Frame();
		}
		if (!Until(() => World.gameState == World.States.DISCLAIMER && !ScreenDarken.IsStarted, 5))
			return false;
		Host.Key(KeyCode.Space);
		return Until(() => World.gameState == World.States.MAIN_MENU && !ScreenDarken.IsStarted, 5);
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

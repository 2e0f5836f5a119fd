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
	/// Starts World in a fresh engine with its own PlayerPrefs folder (prefs: lines of PlayerPrefs.txt) and the
	/// engine's Random seeded with seed. The serial form is up. A previous run is quit first, as the player quits it.
	/// </summary>
	public static void Boot(string prefs = null, int seed = 0)
	{
		if (running) {
			Application.Quit();
			Host.Frame();
		}
		Host.PrefsFolder = Directory.CreateTempSubdirectory("prefs").FullName;
		if (prefs != null)
			File.WriteAllText(Path.Combine(Host.PrefsFolder, "PlayerPrefs.txt"), prefs);
		Host.Reset(seed);
		// Statics a fresh process starts with: the loader numbers the phrases from 0 again (so a save made by an
		// earlier boot fits), no hero is speaking and no forest has had its HUD.
		Parsing.iteration = 0;
		Hero.IsTalking = false;
		Forest.HUD_CONTROLLER = null;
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

	/// <summary>
	/// A fresh boot behind the gate, then the main menu's New game into the house of level after visits home, as a
	/// saved game would start it (the level is switched in the frame between World.LoadLevel and the level start).
	/// True once the hero has woken and takes input. The seed draws the night: its house and random draws.
	/// </summary>
	public static bool StartAt(int level, int visits, int seed = 0)
	{
		Boot(null, seed);
		BehindGate();
		if (!ToMainMenu() || !Host.Click("New game") || !Until(() => World.gameState == World.States.CHANGE_LEVEL, 10))
			return false;
		House.nextLevel = level;
		// New game drew the house from the wall clock, and its trial houses moved the random draws.
		House.houseSeed[level] = seed;
		Host.Seed(seed);
		// Level 1 counts the visit when it starts.
		House.dreamNumber = level == 1 ? visits - 1 : visits;
		return Until(() => World.gameState == World.States.HOUSE && World.hero != null && World.hero.State == Hero.States.WAKE_UP, 10)
			&& Until(Ready, 30);
	}

	/// <summary>The hero takes the player's input in the house.</summary>
	public static bool Ready()
	{
		return World.gameState == World.States.HOUSE && World.IsInputEnabled && !World.logger.enabled && World.hero.State == Hero.States.NORMAL;
	}

	/// <summary>A console command typed as a player types it (BackQuote, the line, Return); the console is closed after.</summary>
	public static void Command(string line)
	{
		Until(Ready, 30);
		Host.Key(KeyCode.BackQuote);
		Host.Frames(2);
		Host.Type(line + "\n");
		Host.Frames(2);
		if (World.logger.enabled) {
			Host.Key(KeyCode.BackQuote);
			Host.Frames(2);
		}
	}

	/// <summary>
	/// The hero walks to localX in room as a player does, along the game's own route (PathFinding.GetRoute):
	/// holding Action at a closed door until it opens, climbing with Vertical at a ladder.
	/// </summary>
	public static bool WalkTo(int room, float localX, float seconds = 90)
	{
		for (int i = 0; i < seconds * 30; i++) {
			Hero hero = World.hero;
			if (World.gameState != World.States.HOUSE)
				return false;
			if (!Ready()) {
				Host.Frame();
				continue;
			}
			Room here = House.Rooms[hero.CurrentLocationID];
			float x = hero.XPos - here.WorldPositionX;
			if (hero.CurrentLocationID == room) {
				if (Mathf.Abs(x - localX) < 0.1f)
					return true;
				Host.Axis("Horizontal", x < localX ? 1 : -1, 0.01f);
				Host.Frame();
				continue;
			}
			int next = PathFinding.GetRoute(House.Rooms, hero.CurrentLocationID, room)[1];
			int up = Array.IndexOf(here.upper_rooms, next), down = Array.IndexOf(here.lower_rooms, next);
			if (next == here.right_room || next == here.left_room) {
				int side = next == here.right_room ? 1 : -1;
				bool closed = side == 1 ? !House.Rooms[next].IsLeftDoorOpen : !here.IsLeftDoorOpen;
				float toDoor = side == 1 ? here.GetRoomLength() - x : x;
				if (closed && toDoor < 0.9f && hero.Direction == side) {
					Host.Hold("Action", 2.2f);
					Host.Run(2.3f);
				} else {
					Host.Axis("Horizontal", side, 0.01f);
					Host.Frame();
				}
			} else {
				float stairs = here.GetStairsXPosByArrayID(up != -1 ? up : down);
				if (Mathf.Abs(x - stairs) < 0.1f)
					Host.Axis("Vertical", up != -1 ? 1 : -1, 0.01f);
				else
					Host.Axis("Horizontal", x < stairs ? 1 : -1, 0.01f);
				Host.Frame();
			}
		}
		return false;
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

/// <summary>
/// A test class that keeps the game's log (Debug.Log, standard output) of each of its tests.
/// </summary>
public abstract class LoggedTests : IDisposable
{
	readonly TextWriter output = System.Console.Out;
	protected readonly StringWriter log = new StringWriter();

	protected LoggedTests()
	{
		System.Console.SetOut(log);
	}

	public virtual void Dispose()
	{
		System.Console.SetOut(output);
	}

	protected bool Logged(string text)
	{
		return log.ToString().Contains(text);
	}

	protected int Count(string text)
	{
		return log.ToString().Split(text).Length - 1;
	}
}

// The developer console, the autosave, level files and the data loader (jobs D1-D2, E1-E5): the console opened
// with BackQuote and each command's report on a bad input, the save written at a level start and read back,
// Continue, a level saved with hsave and loaded back; then the rules they rest on (the loader's fallbacks,
// Autosave's failure paths, ScreenDarken's dispatch, Parsing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;
using Xunit;

public class KeeperTests
{
	// Behind the gate to the main menu (prefs: lines of PlayerPrefs.txt).
	static void MainMenu(string prefs = null)
	{
		Play.Boot(prefs);
		Play.BehindGate();
		Assert.True(Play.ToMainMenu());
	}

	// From the main menu: New game (confirmed when a save exists), the first night's hard-work scene skipped.
	static void NewGame()
	{
		Assert.True(Host.Click("New game"));
		Host.Frame();
		Host.Click("Yes");
		Assert.True(Play.Until(() => World.gameState == World.States.MOVIE, 30));
		Host.Run(1.2f);
		Host.Key(KeyCode.Space);
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE && !ScreenDarken.IsStarted, 10));
	}

	// Types a line into the console, opening it first.
	static void Command(string line)
	{
		if (!World.logger.enabled) {
			Host.Key(KeyCode.BackQuote);
			Host.Frames(2);
		}
		Host.Type(line + "\n");
		Host.Frames(2);
	}

	static void Reports(string line, string report)
	{
		Command(line);
		Assert.True(Play.Shows(report), line + ": " + report);
	}

	static string Prefs()
	{
		return File.ReadAllText(Path.Combine(Host.PrefsFolder, "PlayerPrefs.txt"));
	}

	static string Base64(string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	[Fact]
	public void ConsoleOpensWithBackQuoteInEveryStateAndPausesTheGame()
	{
		Play.Boot();
		Play.BehindGate();
		Host.Run(0.5f);
		Reports("dream", "This command can be called only in HOUSE, CORRIDOR or FOREST statements.");
		Assert.Equal(World.States.MOVIE, World.gameState);
		Host.Key(KeyCode.BackQuote);
		Host.Frames(2);
		Assert.False(World.logger.enabled);

		Assert.True(Play.ToMainMenu());
		Reports("dawn", "This command can be called only in HOUSE statement.");
		Host.Key(KeyCode.BackQuote);
		Host.Frames(2);

		NewGame();
		Host.Key(KeyCode.BackQuote);
		Host.Frames(2);
		Assert.True(Play.Shows("Open CONSOLE."));
		Assert.False(World.IsInputEnabled);
		Assert.Equal(0f, Time.timeScale);
		Host.Type("hepl\b\blp\n");
		Host.Frames(2);
		Assert.True(Play.Shows("AVAILABLE COMMANDS:"));
		Reports("zzz", "Unknown command.");
		Host.Key(KeyCode.BackQuote);
		Host.Frames(2);
		Assert.True(Play.Shows("Close CONSOLE."));
		Assert.True(World.IsInputEnabled);
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void HouseCommandsReportABadInput()
	{
		MainMenu();
		Reports("break", "This command can be called only in HOUSE statement.");
		Host.Key(KeyCode.BackQuote);
		NewGame();
		Reports("lights x", "lights [on|off]");
		Reports("hsave", "hsave <file_name>");
		Reports("ptg 1", "Poltergeists are not enabled in current house.");
		Reports("ptgroom x", "ptgroom");
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ViewCommandsReportABadInput()
	{
		MainMenu();
		NewGame();
		Reports("hud 7", "View type can vary only from 0 to 2.");
		Reports("shake 1", "shake <T0> <A1> <T1> [<A2> <T2>]");
		Reports("cup", "No enemies yet.");
		Reports("lightning 9", "Settings number can vary only from 1 to 3.");
		Reports("ghost x", "ghost [on|off]");
		Reports("fram x", "The input string 'x' was not in a correct format.");
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void SceneCommandsReportABadInput()
	{
		MainMenu();
		NewGame();
		Reports("final 9", "Final type can vary only from 0 to 4.");
		Reports("intro 3", "Introduction type can vary only from 1 to 2.");
		Reports("midera 3", "Midera type can vary only from 1 to 2.");
		Reports("dream 9", "Dream type can vary only from 1 to 8.");
		Reports("diary no_page", "There is no property 'no_page' in strings.xml.");
		Reports("dawn x", "dawn");
		Assert.Equal(World.States.HOUSE, World.gameState);
		Assert.Empty(Host.Errors);
	}

	// The save's keys and values (each base64, ';' after each) after its magic.
	static Dictionary<string, string> Saved()
	{
		string[] parts = PlayerPrefs.GetString(Autosave.AUTOSAVE).Split(';');
		Assert.Equal(Base64(World.magic), parts[0]);
		Dictionary<string, string> pairs = new Dictionary<string, string>();
		for (int i = 1; i + 1 < parts.Length; i += 2)
			pairs[Encoding.UTF8.GetString(Convert.FromBase64String(parts[i]))] = Encoding.UTF8.GetString(Convert.FromBase64String(parts[i + 1]));
		return pairs;
	}

	// From the first night the timeline's next level, level 4, starts (and saves).
	static void ToLevel4()
	{
		House.nextLevel = 4;
		ScreenDarken.DarkenScreen(ScreenDarken.Actions.NEXT_LEVEL);
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE && !ScreenDarken.IsStarted, 10));
	}

	[Fact]
	public void AutosaveIsWrittenAtEachLevelStart()
	{
		MainMenu();
		NewGame();
		Assert.Equal("1", Saved()["current_level"]);
		ToLevel4();
		Dictionary<string, string> saved = Saved();
		Assert.Equal("4", saved["current_level"]);
		Assert.Equal("1", saved["previous_level"]);
		Assert.Equal(13, saved.Keys.Count(k => k.StartsWith("house_") && k.EndsWith("_random_seed")));
		Assert.Contains(PlayerPrefs.GetString(Autosave.AUTOSAVE), Prefs());
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ContinueLoadsTheSave()
	{
		MainMenu();
		Assert.DoesNotContain("Continue", Host.Buttons);
		NewGame();
		ToLevel4();
		string saved = PlayerPrefs.GetString(Autosave.AUTOSAVE);
		string[] rooms = House.Rooms.Select(r => r.WorldPositionX + "," + r.ࣆ).ToArray();

		MainMenu(Prefs());
		Assert.True(Host.Click("Continue"));
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE && !ScreenDarken.IsStarted, 10));
		Assert.Equal(4, House.level);
		Assert.Equal(rooms, House.Rooms.Select(r => r.WorldPositionX + "," + r.ࣆ).ToArray());
		// Everything saved was read back: saved again, it is the same.
		Autosave.Save();
		Assert.Equal(saved, PlayerPrefs.GetString(Autosave.AUTOSAVE));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void HsaveWritesAHouseThatLoadsBack()
	{
		Host.DataFolder = Directory.CreateTempSubdirectory("data").FullName;
		MainMenu();
		NewGame();
		Command("hsave keeper");
		Assert.True(Play.Shows("Level properties were saved to file 'keeper'."));
		string saved = File.ReadAllText(Path.Combine(Host.DataFolder, "Levels", "keeper.txt"));

		MainMenu();
		World.settings["randomLevel"] = "False";
		World.settings["loadLevelFile1"] = "keeper";
		NewGame();
		Command("hsave again");
		Assert.Equal(saved, File.ReadAllText(Path.Combine(Host.DataFolder, "Levels", "again.txt")));
		Assert.Empty(Host.Errors);
	}
}

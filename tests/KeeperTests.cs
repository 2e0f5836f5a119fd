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

public class KeeperTests : LoggedTests
{
	// The test's log is shown after it too.
	public override void Dispose()
	{
		base.Dispose();
		System.Console.Write(log.ToString());
	}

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

	// Types a line into the console, opening it first; unlike Play.Command it stays open (its screen shows the
	// reports) and any state will do.
	static void TypeInConsole(string line)
	{
		if (!World.logger.enabled) {
			Host.Key(KeyCode.BackQuote);
			Host.Frames(2);
		}
		Host.Type(line + "\n");
		Host.Frames(2);
	}

	// The console shows the report as a log line of its own.
	static void Reports(string line, string report)
	{
		TypeInConsole(line);
		Assert.True(Host.Texts.Any(text => text.EndsWith(" s : " + report)), line + ": " + report);
	}

	static void CloseConsole()
	{
		Host.Key(KeyCode.BackQuote);
		Host.Frames(2);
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
		Reports("dream", "This command can be called only in HOUSE, CORRIDOR or FOREST statements.");
		Assert.Equal(World.States.MOVIE, World.gameState);
		CloseConsole();
		Assert.False(World.logger.enabled);

		Assert.True(Play.ToMainMenu());
		Reports("dawn", "This command can be called only in HOUSE statement.");
		CloseConsole();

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
		CloseConsole();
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
		CloseConsole();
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
		Reports("final 9", "Final type can vary only from 0 to 2.");
		Reports("intro 3", "Introduction type can vary only from 1 to 2.");
		Reports("midera 3", "Midera type can vary only from 1 to 2.");
		Reports("dream 9", "Dream type can vary only from 1 to 8.");
		Reports("diary no_page", "There is no property 'no_page' in strings.xml.");
		Reports("dawn x", "dawn");
		Assert.Equal(World.States.HOUSE, World.gameState);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheLostDiaryIntroPlaysInAnyHouse()
	{
		// A house other than home on the third visit: only home loads the lost diary's sound by itself.
		Assert.True(Play.StartAt(2, 3));
		Play.Command("intro 2");
		Assert.True(Play.Until(() => World.gameState == World.States.MOVIE, 2));
		Host.Run(1.2f);
		Host.Key(KeyCode.Space);
		Assert.True(Play.Until(Play.Ready, 10));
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
		// Zoomed out before Midera has come: the first roar is saved, so a later run's roars are left to chance.
		Assert.True(Play.Until(Play.Ready, 30));
		Host.Hold("Zoom", 1.5f);
		Host.Run(1.5f);
		ToLevel4();
		Dictionary<string, string> saved = Saved();
		Assert.Equal("4", saved["current_level"]);
		Assert.Equal("1", saved["previous_level"]);
		Assert.Equal("True", saved["manual_zoom_out"]);
		Assert.Equal("True", saved["manual_zoom_out_on_midera"]);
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
		string[] rooms = House.Rooms.Select(r => r.WorldPositionX + "," + r.floor).ToArray();

		MainMenu(Prefs());
		Assert.True(Host.Click("Continue"));
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE && !ScreenDarken.IsStarted, 10));
		Assert.Equal(4, House.level);
		Assert.Equal(rooms, House.Rooms.Select(r => r.WorldPositionX + "," + r.floor).ToArray());
		// Everything saved was read back: saved again, it is the same.
		Autosave.Save();
		Assert.Equal(saved, PlayerPrefs.GetString(Autosave.AUTOSAVE));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void HsaveWritesAHouseThatLoadsBack()
	{
		string dataFolder = Host.DataFolder;
		Host.DataFolder = Directory.CreateTempSubdirectory("data").FullName;
		try {
			MainMenu();
			NewGame();
			TypeInConsole("hsave keeper");
			Assert.True(Play.Shows("Level properties were saved to file 'keeper'."));
			string saved = File.ReadAllText(Path.Combine(Host.DataFolder, "Levels", "keeper.txt"));

			MainMenu();
			World.settings["randomLevel"] = "False";
			World.settings["loadLevelFile1"] = "keeper";
			NewGame();
			TypeInConsole("hsave again");
			Assert.Equal(saved, File.ReadAllText(Path.Combine(Host.DataFolder, "Levels", "again.txt")));
			Assert.Empty(Host.Errors);
		} finally {
			// Later tests find StreamingAssets in the program's folder again.
			Host.DataFolder = dataFolder;
		}
	}

	[Fact]
	public void LoaderFallsBackWhereDataIsMissing()
	{
		MainMenu();
		Dictionary<string, string> values = new Dictionary<string, string>();
		Assert.False(World.ReadFile("no_such_file", values));
		Assert.Empty(values);
		Assert.True(Logged("File 'Settings/no_such_file' does not exist."));

		// A level file that cannot be read gives a random house.
		World.settings["randomLevel"] = "False";
		World.settings["loadLevelFile1"] = "no_such_level";
		NewGame();
		Assert.True(Logged("File 'no_such_level' does not exist."));
		Assert.True(Logged("Random house was created."));
		Assert.Empty(Host.Errors);
	}

	// Continue (or its darken) fails and the main menu comes back.
	void LoadFails(string report, bool viaButton = true)
	{
		if (viaButton)
			Assert.True(Host.Click("Continue"));
		else
			ScreenDarken.DarkenScreen(ScreenDarken.Actions.LOAD_LEVEL);
		Assert.True(Play.Until(() => Logged(report) && World.gameState == World.States.MAIN_MENU && !ScreenDarken.IsStarted, 10), report);
		Assert.True(Logged("Break the loading and return to the menu."));
		Assert.False(World.housePreload);
		Assert.Equal(1f, Time.timeScale);
		Assert.Contains("New game", Host.Buttons);
	}

	[Fact]
	public void AutosaveFailuresReturnToTheMenu()
	{
		MainMenu("Autosave\t" + Base64("SAVE0") + ";\n");
		LoadFails("Saved data is incompatible with the current game version.");

		PlayerPrefs.SetString(Autosave.AUTOSAVE, Base64(World.magic) + ";" + Base64("current_level") + ";" + Base64("2") + ";");
		LoadFails("EXCEPTION: an error occured while trying to load game properties.");
		Assert.True(Logged("The given key 'previous_level' was not present in the dictionary."));

		PlayerPrefs.DeleteKey(Autosave.AUTOSAVE);
		LoadFails("There is no key 'Autosave' in the player preferences.", false);
		Assert.DoesNotContain("Continue", Host.Buttons);
		Assert.Empty(Host.Errors);
	}

	// Waits for the handler's first log line after from and for the state it leads to; a timeline on the
	// way is skipped with a key, as a player does.
	void Reaches(int from, string handler, World.States state)
	{
		int frame = 0;
		Assert.True(Play.Until(() => {
			if (World.gameState == World.States.TIMELINE && ++frame % 15 == 0)
				Host.Key(KeyCode.Space);
			return log.ToString().IndexOf(handler, from) >= 0 && World.gameState == state && !ScreenDarken.IsStarted;
		}, 30), handler);
	}

	void Dispatches(ScreenDarken.Actions action, string handler, World.States state)
	{
		int from = log.ToString().Length;
		ScreenDarken.DarkenScreen(action);
		Reaches(from, handler, state);
	}

	[Fact]
	public void ScreenDarkenRunsEachActionsHandler()
	{
		MainMenu();
		NewGame();
		Dispatches(ScreenDarken.Actions.GO_TO_CORRIDOR, "GOOD_CORRIDOR started.", World.States.CORRIDOR);
		Dispatches(ScreenDarken.Actions.CHANGE_CORRIDOR, "", World.States.CORRIDOR);
		House.nextLevel = 3;
		int from = log.ToString().Length;
		Dispatches(ScreenDarken.Actions.GO_TO_HOUSE_TIMELINE, "Show TIMELINE.", World.States.TIMELINE);
		Reaches(from, "Go to level 3.", World.States.HOUSE);
		Dispatches(ScreenDarken.Actions.GO_TO_FOREST, "GOOD_FOREST started.", World.States.FOREST);
		Dispatches(ScreenDarken.Actions.BEGIN_DREAM, "Play dream", World.States.DREAM);
		Dispatches(ScreenDarken.Actions.END_DREAM, "Stop DREAM.", World.States.FOREST);
		House.nextLevel = 1;
		from = log.ToString().Length;
		Dispatches(ScreenDarken.Actions.NEXT_LEVEL_TIMELINE, "Show TIMELINE.", World.States.TIMELINE);
		Reaches(from, "Go to level 1.", World.States.HOUSE);
		from = log.ToString().Length;
		Dispatches(ScreenDarken.Actions.RESTART_LEVEL_TIMELINE, "Show TIMELINE.", World.States.TIMELINE);
		Reaches(from, "Restart level 1.", World.States.HOUSE);
		// The next darken may be asked for while the last one still fades out (a diary page turned away at once).
		ScreenDarken.DarkenScreen(ScreenDarken.Actions.NEXT_LEVEL_DIARY);
		Assert.True(Play.Until(() => World.gameState == World.States.DIARY, 5));
		Host.Run(0.5f);
		Assert.True(ScreenDarken.IsStarted);
		Dispatches(ScreenDarken.Actions.CREDITS, "CREDITS_FOREST started.", World.States.FOREST);
		Dispatches(ScreenDarken.Actions.MAIN_MENU, "MAIN MENU opened.", World.States.MAIN_MENU);
		Dispatches(ScreenDarken.Actions.LOAD_LEVEL, "Level parameters were successfully loaded.", World.States.HOUSE);
		Dispatches(ScreenDarken.Actions.DISCLAIMER, "Show DISCLAIMER.", World.States.DISCLAIMER);
		Dispatches(ScreenDarken.Actions.NEW_GAME, "Go to level 1.", World.States.HOUSE);
		Assert.Empty(Host.Errors);
	}

	static XmlNodeList Nodes(string xml)
	{
		XmlDocument document = new XmlDocument();
		document.LoadXml(xml);
		return document.ChildNodes;
	}

	[Fact]
	public void ParsingReadsFlatAndNumberedElements()
	{
		Play.Boot();
		Play.BehindGate();
		// Flat: each text element by its name, at any depth; a repeated name appends; attributes as name_attribute.
		XmlNodeList strings = Nodes("<strings><a_EN>x</a_EN><a_GE>y</a_GE><b k=\"v\">1</b><b>2</b><g><c_EN>z</c_EN></g></strings>");
		Dictionary<string, string> all = new Dictionary<string, string>();
		Parsing.AssignNodesToList(all, strings, "", true);
		Assert.Equal("12", all["b"]);
		Assert.Equal("v", all["b_k"]);
		Assert.Equal("z", all["c_EN"]);
		Dictionary<string, string> english = new Dictionary<string, string>();
		Parsing.AssignNodesToList(english, strings, "EN");
		Assert.Equal(new[] { "a_EN", "c_EN" }, english.Keys.OrderBy(k => k));

		// Numbered: each group's elements as group<number>_element, the number going on from the last read.
		int next = Parsing.iteration;
		Dictionary<string, string> phrases = new Dictionary<string, string>();
		Parsing.AssignNodesToListIter(phrases, Nodes("<phrases><phrase><strings>a</strings><house type=\"my\">1</house></phrase><phrase><strings>b</strings></phrase></phrases>"), "", true, true);
		Assert.Equal("a", phrases["phrase" + next + "_strings"]);
		Assert.Equal("my", phrases["phrase" + next + "_house_type"]);
		Assert.Equal("b", phrases["phrase" + (next + 1) + "_strings"]);
		Assert.Equal(next + 2, Parsing.iteration);
	}

	[Fact]
	public void ParsingConvertsTheDataFormats()
	{
		Play.Boot();
		Play.BehindGate();
		Dictionary<string, float> weights = Parsing.ParseDictionaryValues("s1,50;us1;b1,0.5", 100f);
		Assert.Equal(new[] { 50f, 100f, 0.5f }, weights.Values);
		Assert.Equal("a1", Parsing.AccumulateProbabilityString(new Dictionary<string, float> { { "ua1", 100f }, { "a1", 100f } }, "a"));
		// Lists as the save writes them: a comma after each value.
		Assert.Equal(new[] { 0, 255, 180 }, Parsing.ConvertStringToArrayInt("0,255,180,"));
		Assert.Equal(new[] { 0.5f, 1.25f }, Parsing.ConvertStringToArrayFloat("0.5,1.25,"));
		Assert.Equal(new List<int> { 3, 1 }, Parsing.ConvertStringToListInt(Parsing.ConvertListIntToString(new List<int> { 3, 1 })));
		Assert.Equal(new[] { "A###x", "B###y" }, Parsing.SplitLines("A###x\n\tB###y"));
		Assert.Equal(new[] { "One.", "Two." }, Parsing.GenerateSplittingString("One.###Two."));
		Assert.Equal(new[] { "Credits", "Art" }, Parsing.SplitString("Credits###Art"));
		Assert.Equal(new[] { "Credits", "Art" }, Parsing.SplitString("###Credits###Art###"));
		Assert.Equal(new[] { new Vector2(1f, 4f), new Vector2(5f, 8.5f) }, Parsing.ParseStringToVector2List("1,4;5,8.5"));
		Assert.Equal(new Color(1f, 0f, 0.2f), Parsing.ParseStringToColor("255,0,51"));
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// Starts the game and drives it: loads the data, creates the console, achievements and camera,
/// runs the licence gate, holds the state and calls each state's per-frame code.
/// </summary>
public class World : MonoBehaviour {

	public enum States {
		AUTH_FORM, MOVIE, DISCLAIMER, MAIN_MENU, SCREEN_DARKEN, HOUSE, DAWN, CHANGE_LEVEL,
		CORRIDOR, FOREST, DREAM, DIARY, TIMELINE
	}

	public enum Styles {
		MENU, LABELS, CONSOLE_TEXT, CONSOLE_BOX, CREDITS, CREDITS_TREE_NAME, CREDITS_TREE,
		TUTORIAL, SUBTITLES, DISCLAIMER, DIARY, TREE_PLEDGERS
	}

	/// <summary>
	/// One GUI style: the text style and its outline copy. size is the font size at the
	/// 900-pixel reference height.
	/// </summary>
	public struct StyleStruct {
		public GUIStyle style, shaded;
		public int size;

		// Fits the font to the current screen height.
		public void SetStyleStates () {
			style.fontSize = shaded.fontSize = Mathf.RoundToInt(size * Screen.height / 900f);
		}
	}

	// Number culture.
	public static CultureInfo invariantCultureInfo = CultureInfo.InvariantCulture;

	// Settings (Settings/settings).
	public static Dictionary<string, string> settings;

	// Strings of the chosen language (Settings/strings).
	public static Dictionary<string, string> texts;

	// Visit count from which a feature is on (Settings/unlocks).
	public static Dictionary<string, int> gameVariables;

	// Level from which an enemy may be chosen (Settings/districts).
	public static Dictionary<string, int> enemyDistricts;

	// Text language (EN, GE, PL, RU).
	public static string LanguageToUse;

	// Voice language (EN or RU).
	public static string buildVersion;

	// Styles (Settings/styles).
	public static Dictionary<Styles, StyleStruct> styles;

	// The logger is the Console.
	public static Console logger;

	// The hero.
	public static Hero hero;

	// The hero's object.
	public static GameObject HERO_OBJECT;

	// The camera.
	public static GameCamera gameCamera;

	// The state.
	public static States gameState;

	// Rotation of created pieces.
	public static Quaternion identity = Quaternion.identity;

	// Debug messages on.
	public static bool debugMode;

	// Pause: player input off (Pause) until Resume.
	public static bool paused;
	public static bool IsInputEnabled { get { return !paused; } }

	// A house level is being loaded.
	public static bool housePreload;

	// Scene ambient colour, restored after the forest.
	public static Color ambientLight;

	// Developer and test modes, all off.
	public static bool vacationMode, timeJump, allowShortcuts, DEV_MODE, testMode, ForFootage, isTestTetris, sandboxMode;
	public static bool HPFViewMode, corridorViewMode, firstPersonEnabled, silentModeEnabled, useUnityLog;

	// Menu and game progress.
	public static bool OverrideMenu, hadPanicAttack, GameFinishedOnce;
	private static bool gameCanBeFinished;
	// The diary from the start (a test mode, off): otherwise it comes with the third visit home.
	public static bool DIARY_ENABLED;
	public static bool IsTutorial, IN_CENTER, IS_SCENERY_AUDIO, globalOption, house_is_open, isFromCorridorFast;
	public static bool isMideraAlive, isMovingToAnotherMode;
	public static bool GlobalStartWithCollider, startWithCollider, prologueMode, preDreamMode;

	public static float GamePercent = 1f;
	public static string Version = "1.0";
	public static string magic = "SAVE1";
	// Suffix of the intro movie names (Video/hardwork_720, Video/diary_720).
	public static string resolution = "720";
	public static Texture2D guiMouse;
	// Objects that callers destroy with their location; nothing creates them.
	public static GameObject Sky, gameObjects;

	// Last location played (house, corridor or forest), unloaded behind the timeline.
	private static States location = States.HOUSE;
	// The time scale and pause in force when the in-game menu opened: its Continue (ResumeGame) puts them
	// back, so a speech or the wake-up goes on, and the real-time camera flights and wake-up wait while it is up.
	private static float menuTimeScale = 1f;
	private static bool menuPaused;
	public static bool OverlayUp { get { return OverrideMenu && gameState == States.MAIN_MENU; } }
	// Set by Break: the per-state updates stop until the main menu.
	private static bool stopped;

	/// <summary>
	/// An ending that finishes the game is kept in PlayerPrefs, so the menu's Credits button
	/// answers on later starts.
	/// </summary>
	public static bool GameCanBeFinished {
		get { return gameCanBeFinished; }
		set {
			gameCanBeFinished = value;
			if (value && !GameFinishedOnce) {
				GameFinishedOnce = true;
				PlayerPrefs.SetString("GameFinishedOnce", "True");
				PlayerPrefs.Save();
			}
		}
	}

	void Awake () {
		// The console first, so loading can log.
		Console.CreateLogFile();
		logger = gameObject.AddComponent<Console>();

		LanguageToUse = PlayerPrefs.HasKey("Language") ? PlayerPrefs.GetString("Language") : "EN";
		// Sounds exist in EN and RU only.
		buildVersion = LanguageToUse == "RU" ? "RU" : "EN";
		settings = new Dictionary<string, string>();
		ReadFile("settings", settings);
		texts = new Dictionary<string, string>();
		ReadFile("strings", texts, LanguageToUse);
		gameVariables = ReadTable("unlocks");
		enemyDistricts = ReadTable("districts");
		LoadStyles();
		guiMouse = Resources.Load("Interface/cursor") as Texture2D;
		ambientLight = RenderSettings.ambientLight;
		GameFinishedOnce = PlayerPrefs.HasKey("GameFinishedOnce");
		// A start has played no ending yet and shows no overlay.
		gameCanBeFinished = hadPanicAttack = OverrideMenu = false;

		gameObject.AddComponent<Achievements>();

		// GameCamera.Awake needs the Camera and GrayscaleEffect; Sounds uses the first AudioSource.
		GameObject cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		cameraObject.AddComponent<Camera>();
		cameraObject.AddComponent<AudioSource>();
		cameraObject.AddComponent<GrayscaleEffect>();
		gameCamera = cameraObject.AddComponent<GameCamera>();

		ScreenDarken.InitializeTexture();
		Sounds.Initialize();
		House.SetSpecValues();
		RoomCommon.Init();
		Corridor.Init();
		Forest.INITIALIZE();
		EnemyCommon.Init();
		Midera.Init();
		PoltergeistCommon.SetProbabilityCoefficients();
		Lightning.LoadFrames();
		Diary.InitStatic();
		Dream.Initialize();
		TimeEvent.LoadPhrases();
		Timeline.InitPath();
		Tutorial.init();
		Tutorial.setTextSize();
		UIControls.InitIcons();
		MainMenu.Preload();
		Movie.Preload();

		Encryption.Init();
	}

	void Update () {
		if (Input.GetKeyDown(KeyCode.BackQuote))
			logger.Switch();

		if (stopped)
			return;

		if (gameState == States.HOUSE || gameState == States.CORRIDOR || gameState == States.FOREST)
			location = gameState;

		if (gameState == States.HOUSE) {
			House.Update();
			Sounds.changeVolumeTick();
		} else if (gameState == States.DAWN) {
			House.UpdateDawn();
			Sounds.changeVolumeTick();
		} else if (gameState == States.CHANGE_LEVEL) {
			House.SwitchNextLevel();
		} else if (gameState == States.CORRIDOR) {
			Corridor.Update();
			Sounds.changeVolumeTick();
		} else if (gameState == States.FOREST) {
			Forest.Update();
			Sounds.changeVolumeTick();
		}

		// In a location the Main Menu button opens the overlay; the overlay's Continue returns
		// there, and that frame does not reopen it.
		if (location == gameState && OverrideMenu) {
			OverrideMenu = false;
		} else if (location == gameState && Input.GetButtonDown("Main Menu") && !ScreenDarken.IsStarted && !logger.enabled) {
			OverrideMenu = true;
			menuTimeScale = Time.timeScale;
			menuPaused = paused;
			Pause(true);
			MainMenu.OpenMainMenu(gameState);
			gameState = States.MAIN_MENU;
		}
	}

	/// <summary>
	/// Continues the start (intro movies, disclaimer, main menu) only when the licence the server
	/// confirmed is stored; otherwise shows the serial number form. Encryption calls it at the end
	/// of Init and again after a successful check.
	/// </summary>
	public static void Handler () {
		if (PlayerPrefs.HasKey("Additional"))
			Movie.Play();
		else
			Encryption.m_authForm = AuthForm.Init();
	}

	public static void LoadDisclaimer () {
		gameState = States.DISCLAIMER;
		Disclaimer.Show("disclaimer_" + LanguageToUse);
	}

	public static void LoadMainMenu () {
		OverrideMenu = false;
		stopped = false;
		gameState = States.MAIN_MENU;
		gameCamera.AssignForStartMenu();
		MainMenu.OpenMainMenu(States.MAIN_MENU);
	}

	/// <summary>
	/// New game: resets the progress and goes to the first level.
	/// </summary>
	public static void LoadLevel () {
		// New Game from the in-game overlay leaves the location and the hero behind.
		if (OverrideMenu) {
			UnloadLocation(false);
			Destroy(HERO_OBJECT);
			RestartLevel(false);
		}
		OverrideMenu = false;
		GameCanBeFinished = hadPanicAttack = false;

		House.level = House.nextLevel = 1;
		House.RandomLevel();
		Midera.InitMideraValueForAllLevels();
		Timeline.InitPoints();
		EnemyCommon.InitCurrentTwin();
		TimeEvent.ResetAll();
		Forest.RESET_DAMAGE_SPEED();
		Corridor.ResetProgress();
		Dream.Initialize();
		Diary.InitStatic();
		// The diary pages read count toward the page achievements of this game only.
		Diary.totalPaperNum = 0;
		PoltergeistBase.forceCount = EnemyBase.hero_search = 0;
		House.Restart(false, false);
	}

	// Back to the start-up menu without a darken, after a failed level start.
	public static void GoToMainMenu () {
		RestartLevel(false);
		LoadMainMenu();
	}

	// A saved game could not be loaded.
	public static void DisplayMessageAndLoadMenu () {
		logger.WriteLine("The saved game cannot be loaded.");
		GoToMainMenu();
	}

	// After the panic-attack ending: the save is erased and the menu opens.
	public static void ResetAllPlayerProgress () {
		PlayerPrefs.DeleteKey(Autosave.AUTOSAVE);
		PlayerPrefs.Save();
		LoadMainMenu();
	}

	// The hero could not be created: the world stops.
	public static void Break () {
		logger.WriteLine("WORLD stopped.");
		RestartLevel(false);
		stopped = true;
	}

	/// <summary>
	/// Creates the hero. The state must already be the location's.
	/// </summary>
	public static void LOAD_HERO () {
		HERO_OBJECT = Instantiate(Resources.Load("Personage/Hero/HeroPrefab")) as GameObject;
		Hero created = HERO_OBJECT.AddComponent<Hero>();
		// Break has cleared HERO_OBJECT if the hero failed.
		if (HERO_OBJECT != null)
			hero = created;
	}

	// Forgets the hero, so the next level creates it; with create, at once.
	public static void RestartLevel (bool create) {
		HERO_OBJECT = null;
		hero = null;
		if (create)
			LOAD_HERO();
	}

	/// <summary>
	/// Unloads the location left behind the timeline. A restart keeps the house but its rooms.
	/// </summary>
	public static void UnloadLocation (bool restart) {
		if (location == States.CORRIDOR)
			Destroy(Corridor.corridorObject);
		else if (location == States.FOREST)
			Destroy(Forest.FOREST_GAME_OBJECT);
		else
			House.PreClean(restart);
	}

	/// <summary>
	/// Stops player input; stopTime also stops game time.
	/// </summary>
	public static void Pause (bool stopTime) {
		paused = true;
		if (stopTime)
			Time.timeScale = 0f;
	}

	/// <summary>
	/// Ends a pause at the given time scale (-1: normal speed).
	/// </summary>
	public static void Resume (float timeScale = -1f) {
		Time.timeScale = timeScale < 0f ? 1f : timeScale;
		paused = Time.timeScale == 0f;
		// Play goes on, so the house has finished loading.
		housePreload = false;
	}
	public static void ResumeGame (float timeScale = -1f) {
		Resume(OverlayUp ? menuTimeScale : timeScale);
		paused |= OverlayUp && menuPaused;
	}

	/// <summary>
	/// The value of key, else of defaultKey, else fallback; without a fallback a missing default
	/// key throws.
	/// </summary>
	public static string IfUnknown (Dictionary<string, string> dict, string key, string defaultKey, string fallback = null) {
		if (dict.ContainsKey(key))
			return dict[key];
		if (fallback == null || dict.ContainsKey(defaultKey))
			return dict[defaultKey];
		return fallback;
	}

	/// <summary>
	/// Reads the plain XML file Resources/Settings/name into dict (see Parsing); false when the
	/// file does not exist.
	/// </summary>
	public static bool ReadFile (string name, Dictionary<string, string> dict, string suffix = "", bool additional = false, bool iter = false) {
		TextAsset file = Resources.Load("Settings/" + name) as TextAsset;
		if (file == null) {
			logger.WriteLine("File 'Settings/" + name + "' does not exist.");
			return false;
		}

		XmlDocument document = new XmlDocument();
		document.LoadXml(file.text);
		if (iter)
			Parsing.AssignNodesToListIter(dict, document.ChildNodes, suffix, additional, true);
		else
			Parsing.AssignNodesToList(dict, document.ChildNodes, suffix, additional);
		return true;
	}

	// A table of whole numbers.
	private static Dictionary<string, int> ReadTable (string name) {
		Dictionary<string, string> values = new Dictionary<string, string>();
		ReadFile(name, values);
		Dictionary<string, int> table = new Dictionary<string, int>();
		foreach (KeyValuePair<string, string> pair in values)
			table[pair.Key] = Convert.ToInt32(pair.Value, invariantCultureInfo);
		return table;
	}

	// Each style has <name>_size (font size at 900 pixels high) and <name>_color ("r,g,b").
	private static void LoadStyles () {
		Dictionary<string, string> values = new Dictionary<string, string>();
		ReadFile("styles", values);
		styles = new Dictionary<Styles, StyleStruct>();
		foreach (Styles name in Enum.GetValues(typeof(Styles))) {
			StyleStruct entry = new StyleStruct();
			entry.size = Convert.ToInt32(values[name + "_size"], invariantCultureInfo);
			entry.style = new GUIStyle();
			entry.style.wordWrap = true;
			entry.style.normal.textColor = Parsing.ParseStringToColor(values[name + "_color"]);
			entry.shaded = new GUIStyle();
			entry.shaded.wordWrap = true;
			entry.shaded.normal.textColor = Color.black;
			entry.SetStyleStates();
			styles[name] = entry;
		}
	}
}

/*
 * An in-game developer console that keeps every written line in a list and echoes it to Unity's
 * log or a log file. It draws the lines in a scrollable IMGUI panel and turns typed lines into
 * commands that drive game systems. Update reads keyboard input into inputString; Enter sends it
 * through WriteLine, which stores it in logs and commands and then calls TryToExecuteCommand and
 * ExecuteCommand. OnGUI draws the panel while enabled, and while visible it also draws the newest
 * lines as a short-lived overlay. Awake must run before any WriteLine, because WriteLine appends
 * to lists that Awake creates.
 */
using UnityEngine;
using System.Collections.Generic;


public class Console : MonoBehaviour
{
	/// <summary>
	/// The count of newest log lines eligible for the overlay: WriteLine sets lastCommandIndex to
	/// logs.Count - MAX_LINE.
	/// </summary>
	private const int MAX_LINE = 5;
	/// <summary>
	/// Pixel gap added to the font size for each text row, giving the row pitch in both layout and
	/// drawing.
	/// </summary>
	private const int MAX_LINE_OFF = MAX_LINE;
	private const int TEXT_OFFSET = 5;
	/// <summary>
	/// Seconds a new line stays in the overlay; every LogString starts its displayTimer at this
	/// value.
	/// </summary>
	private const float SHOW_TIME = 3f;

	/// <summary>
	/// True while the full panel is open and reading keys; Switch flips it and pauses or resumes
	/// the game to match.
	/// </summary>
	public bool enabled = false;
	/// <summary>
	/// Time.timeScale captured when the console opens, handed back to World.Resume when it closes.
	/// </summary>
	public float savedTimeScale;

	/// <summary>
	/// realtimeSinceStartup at the previous Update, so overlay timers count down in unscaled time
	/// even while the game is paused.
	/// </summary>
	private float currentTimer;

	/// <summary>
	/// logs holds every written line; commands holds only lines entered with Enter, for Up/Down
	/// recall.
	/// </summary>
	private List<LogString> logs, commands;

	/// <summary>
	/// nextCommand is the history cursor, set to commands.Count after each entry so the first Up
	/// recalls the latest command. lastCommandIndex starts the overlay window, currentIndex is the
	/// newest row shown in the panel and firstIndex is the oldest.
	/// </summary>
	private int nextCommand, lastCommandIndex, currentIndex, firstIndex;
	private string inputString;

	/// <summary>
	/// yPos is the panel height, two-thirds of the screen, and the baseline the input line and rows
	/// are measured from.
	/// </summary>
	private float yPos, totalTimeOffset;
	/// <summary>
	/// Number of log rows that fit in the panel above the input line, recomputed every frame.
	/// </summary>
	private int maxLine;

	/// <summary>
	/// Whether the overlay of recent lines is drawn; hud switches it through SetVisible.
	/// </summary>
	private bool visible = false;

	/// <summary>
	/// Static so WriteLine can reach it; null unless CreateLogFile succeeded on the Windows player.
	/// </summary>
	public static System.IO.StreamWriter logFileWriter;

	/// <summary>
	/// Camera close-up times parsed by the cup command, defaulting to 3 and 10.
	/// </summary>
	private float zoomTime, followTime;

	/// <summary>
	/// A line's text plus its remaining overlay time; being a struct, list items are copies, so a
	/// changed timer must be stored back into the list.
	/// </summary>
	private struct LogString
	{
		public string logString;
		public float displayTimer;

		public LogString(string _logString)
		{
			logString = _logString;
			displayTimer = SHOW_TIME;
		}

		/// <summary>
		/// Copy constructor used by UpdateCommon to change a timer and write the entry back.
		/// </summary>
		public LogString(LogString _logString)
		{
			logString = _logString.logString;
			displayTimer = _logString.displayTimer;
		}
	};

	/// <summary>
	/// Only the Windows player writes a log file; it is recreated empty at every call. On any
	/// failure logFileWriter stays null and WriteLine falls back to Debug.Log.
	/// </summary>
	public static void CreateLogFile()
	{
		if(Application.platform == RuntimePlatform.WindowsPlayer)
		{
			try
			{
				// ApplicationData is the user's roaming application data folder on Windows; the
				// log directory is built beneath it.
				string docPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
				string dir = docPath + "\\BrameNo\\Knock-knock\\";

				// CreateDirectory also creates any missing parent folders of the nested path.
				if(!System.IO.Directory.Exists(dir))
					System.IO.Directory.CreateDirectory(dir);

				string path = dir + "log.txt";

				if(System.IO.File.Exists(path))
					System.IO.File.Delete(path);

				Console.logFileWriter = System.IO.File.CreateText(path);
			}
			catch(System.Exception exception)
			{
				Debug.Log("EXCEPTION: an error occured while trying to open text file for writing log messages.");
				Debug.Log(exception.Message);

				Console.logFileWriter = null;
			}
		}
	}

	/// <summary>
	/// Creates the lists in Awake so a WriteLine arriving before Start does not hit null lists.
	/// </summary>
	void Awake()
	{
		InitializeCommon();
	}

	/// <summary>
	/// Computes layout from the screen and font size, and stamps currentTimer so the first Update's
	/// delta covers only one frame.
	/// </summary>
	void Start()
	{
		InitializeInner();
	}

	void Update()
	{
		UpdateCommon();
	}

	/// <summary>
	/// OnGUI can run several times a frame, so it only draws; all state changes happen in Update.
	/// </summary>
	void OnGUI()
	{
		RenderCommon();
	}

	private void InitializeCommon()
	{
		visible = true;

		logs = new List<LogString>();
		commands = new List<LogString>();

		inputString = string.Empty;
	}

	private void InitializeInner()
	{
		UpdateOffsetData();
		firstIndex = logs.Count - 1;

		currentTimer = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Example: Screen.height 1080 gives yPos 712.8; with font size 20 the row pitch is 25, 712.8 /
	/// 25 = 28.5, floored to 28, minus 1 for the input line, so maxLine is 27.
	/// </summary>
	private void UpdateOffsetData()
	{
		yPos = Screen.height * 0.66f;
		totalTimeOffset = yPos - World.styles[World.Styles.CONSOLE_TEXT].style.fontSize - MAX_LINE_OFF;

		maxLine = Mathf.FloorToInt(yPos / (World.styles[World.Styles.CONSOLE_TEXT].style.fontSize + MAX_LINE_OFF)) - 1;
	}

	private void UpdateCommon()
	{
		// Recomputing layout each frame lets resolution or font changes take effect right away.
		UpdateOffsetData();

		// Update currentTimer
		float deltaTime = Time.realtimeSinceStartup - currentTimer;
		currentTimer = Time.realtimeSinceStartup;

		// Console is visible
		if(enabled)
		{
			// Input.inputString holds the characters typed this frame, with '\b' for backspace and
			// '\n' or '\r' for Return.
			foreach(char c in Input.inputString)
			{
				if(c == '\b') // has backspace/delete been pressed?
				{
					// Backspace on empty input is ignored instead of calling Substring with a
					// negative length.
					if(inputString.Length != 0)
						inputString = inputString.Substring(0, inputString.Length - 1);
				}
				else if((c == '\n') || (c == '\r'))
				{
					// saveCommand true stores the line without a timestamp, so its first word can
					// be parsed as the command name.
					WriteLine(inputString, true);
					inputString = string.Empty;
				}
				else
				{
					// These two characters are dropped and never reach the input text.
					if(c == '`' || c == 'ё')
						continue;

					inputString += c;
				}
			}

			// The else-if chain handles at most one navigation key per frame.
			if(Input.GetKeyDown(KeyCode.UpArrow))
			{
				// Up walks back through history and stops at index 0; after three commands
				// nextCommand is 3, so Up shows index 2.
				if(nextCommand > 0)
				{
					nextCommand--;
					inputString = commands[nextCommand].logString;
				}
			}
			else if(Input.GetKeyDown(KeyCode.DownArrow))
			{
				// Down stops at the newest command instead of moving past it to an empty line.
				if(nextCommand < commands.Count - 1)
				{
					nextCommand++;
					inputString = commands[nextCommand].logString;
				}
			}
			else if(Input.GetKeyDown(KeyCode.PageUp))
			{
				// PageUp moves only when a full page exists above; with currentIndex 10 and
				// maxLine 27 it does nothing.
				if(currentIndex - maxLine >= 0)
					currentIndex -= maxLine;
			}
			else if(Input.GetKeyDown(KeyCode.PageDown))
			{
				if(currentIndex + maxLine < logs.Count)
					currentIndex += maxLine;
			}

			// The panel shows maxLine rows ending at currentIndex: with currentIndex 40 and
			// maxLine 27 that is rows 14 to 40.
			firstIndex = currentIndex - maxLine + 1;
			if(firstIndex < 0)
				firstIndex = 0;
		}

		// Hide old strings
		if(visible)
		{
			// Only lines from lastCommandIndex onward count down; older lines keep their timer but
			// are never drawn in the overlay.
			for(int i = lastCommandIndex; i < logs.Count; i++)
			{
				if(logs[i].displayTimer > 0.0f)
				{
					LogString logStringInfo = new LogString(logs[i]);
					logStringInfo.displayTimer -= deltaTime;
					logs[i] = logStringInfo;
				}
			}
		}
	}

	private void RenderCommon()
	{
		// A lower GUI.depth draws on top of GUI from scripts with a higher depth.
		GUI.depth = -2;

		// Console is visible
		if(enabled)
		{
			GUI.Box(new Rect(0, 0, Screen.width, yPos), string.Empty, World.styles[World.Styles.CONSOLE_BOX].style);
			// The input line sits at the bottom of the box, five pixels in from the left and five
			// above the edge.
			GUI.Label(new Rect(5, yPos - World.styles[World.Styles.CONSOLE_TEXT].style.fontSize - 5, Screen.width,
				World.styles[World.Styles.CONSOLE_TEXT].style.fontSize), inputString, World.styles[World.Styles.CONSOLE_TEXT].style);

			// Rows go from newest upward; row number currentIndex - i + 1 times the pitch sets
			// each y. Example: yPos 712.8, font 20, pitch 25, the newest row lands at 712.8 - 25 -
			// 20 - 5 = 662.8.
			for(int i = currentIndex; i >= firstIndex; i--)
			{
				float postY = yPos - (World.styles[World.Styles.CONSOLE_TEXT].style.fontSize + MAX_LINE_OFF) * (currentIndex - i + 1) - World.styles[World.Styles.CONSOLE_TEXT].style.fontSize - 5;
				GUI.Label(new Rect(5, postY, Screen.width, World.styles[World.Styles.CONSOLE_TEXT].style.fontSize), logs[i].logString, World.styles[World.Styles.CONSOLE_TEXT].style);
			}
		}

		// The overlay is drawn whether or not the panel is open, with rows measured up from the
		// screen bottom; when currentIndex is the newest line, it sits at Screen.height - 25 for
		// font 20.
		if(visible)
		{
			for(int i = lastCommandIndex; i < logs.Count; i++)
			{
				LogString logSrting = logs[i];

				if(logSrting.displayTimer > 0.0)
				{
					float postY = Screen.height - (World.styles[World.Styles.CONSOLE_TEXT].style.fontSize + MAX_LINE_OFF) * (currentIndex - i + 1);
					GUI.Label(new Rect(5, postY, Screen.width, World.styles[World.Styles.CONSOLE_TEXT].style.fontSize), logs[i].logString, World.styles[World.Styles.CONSOLE_TEXT].style);
				}
			}
		}
	}

	/// <summary>
	/// Opening logs first, saves the time scale before World.Pause runs, locks camera movement and
	/// darkens the screen; closing resumes with the saved scale and undoes both flags.
	/// </summary>
	public void Switch()
	{
		enabled = !enabled;

		if(enabled)
		{
			WriteLine("Open CONSOLE.");

			savedTimeScale = Time.timeScale;

			World.Pause(true);

			World.gameCamera.isMovementForTutorialLocked = true;
			ScreenDarken.useScreenDarken = true;
		}
		else
		{
			WriteLine("Close CONSOLE.");

			World.Resume(savedTimeScale);

			World.gameCamera.isMovementForTutorialLocked = false;
			ScreenDarken.useScreenDarken = false;
		}
	}

	public void SetVisible(bool state)
	{
		visible = state;
	}

	/// <summary>
	/// Plain lines get a rounded-seconds prefix, so text written at 12.4 s becomes "12 s : text".
	/// Silent mode skips all external output, but every line still goes into logs. currentIndex
	/// jumps to the newest line, resetting any scroll. For 12 logs lastCommandIndex becomes 7; for
	/// 3 it is 0.
	/// </summary>
	public void WriteLine(string logMessage, bool saveCommand = false)
	{
		if(!saveCommand)
			logMessage = Mathf.Round(Time.realtimeSinceStartup).ToString(World.invariantCultureInfo) + " s : " + logMessage;

		if(!World.silentModeEnabled)
		{
			if(World.useUnityLog)
			{
				// With Unity logging chosen, nothing goes to Debug.Log in the Windows editor.
				if(Application.platform != RuntimePlatform.WindowsEditor && !World.silentModeEnabled)
					Debug.Log(logMessage);
			}
			else
			{
				// Without a working log file, output falls back to Debug.Log.
				if(Application.platform == RuntimePlatform.WindowsPlayer && Console.logFileWriter != null)
				{
					Console.logFileWriter.WriteLine(logMessage + "\r\n");
				}
				else
					Debug.Log(logMessage);
			}
		}

		LogString newLogString = new LogString(logMessage);
		logs.Add(newLogString);

		currentIndex = logs.Count - 1;

		if(MAX_LINE > logs.Count)
			lastCommandIndex = 0;
		else
			lastCommandIndex = logs.Count - MAX_LINE;

		// History and the cursor are updated before the command runs, so WriteLine calls made by
		// the command itself (help output, errors) see consistent state.
		if(saveCommand)
		{
			commands.Add(newLogString);
			nextCommand = commands.Count;

			TryToExecuteCommand(logMessage);
		}
	}

	/// <summary>
	/// Splits on single spaces; empty pieces from doubled spaces are dropped from the arguments but
	/// not from the command slot. "shake  1 2 3" gives command "shake" with arguments 1, 2, 3,
	/// while an empty line or a leading space gives an empty command and "Unknown command."
	/// </summary>
	private void TryToExecuteCommand(string commandString)
	{
		string[] splittedCommand = commandString.Split(new char[] {' '});

		string command = splittedCommand[0];
		List<string> arguments = new List<string>();

		if(splittedCommand.Length > 1)
		{
			for(int i = 1; i < splittedCommand.Length; i++)
			{
				if(splittedCommand[i] != string.Empty)
					arguments.Add(splittedCommand[i]);
			}
		}

		ExecuteCommand(command, arguments);
	}

	/// <summary>
	/// Dispatches on case-sensitive command names. Most branches check World.gameState, print short
	/// usage on a wrong argument count, act, then close the console with Switch if it is open. Only
	/// FormatException from number parsing is caught and printed; other exceptions, such as
	/// OverflowException from System.Convert, leave this method.
	/// </summary>
	private void ExecuteCommand(string command, List<string> arguments)
	{
		try
		{
			if(command == "help")
			{
				WriteLine("AVAILABLE COMMANDS:");

				// true selects each helper's one-line description instead of its usage syntax.
				WriteLightHelp(true);
				WriteBreakHelp(true);
				WriteHouseSaveHelp(true);
				WriteHUDHelp(true);
				WriteShakeHelp(true);
				WriteGhostHelp(true);
				WriteCupHelp(true);
				WriteLightningHelp(true);
				WriteIntroHelp(true);
				WriteFinalHelp(true);
				WriteMideraHelp(true);
				WriteDreamHelp(true);
				WritePoltergeistHelp(true);
				WritePoltergeistRoomHelp(true);
				WriteDiaryHelp(true);
				WriteDawnHelp(true);
				WriteFPSHelp(true);
			}
			else if(command == "atest")
			{
				Achievements.UnlockAchievement("DIARY");
				WriteLine("Done.");
			}
			else if(command == "areset")
			{
				Achievements.ResetAchievements();
				WriteLine("Done.");
			}
			else if(command == "lights")
			{
				if(World.gameState != World.States.HOUSE)
				{
					WriteLine("This command can be called only in GAME statement.");
				}
				else if(arguments.Count != 1)
				{
					WriteLightHelp();
				}
				else
				{
					// "on" or "1" and "off" or "0" are the accepted spellings; anything else
					// prints usage.
					if(arguments[0] == "on" || arguments[0] == "1")
					{
						HouseBuilder.SetAllLights(House.Rooms, true);
					}
					else if(arguments[0] == "off" || arguments[0] == "0")
					{
						HouseBuilder.SetAllLights(House.Rooms, false);
					}
					else
					{
						WriteLightHelp();
					}
				}
			}
			else if(command == "break")
			{
				if(World.gameState != World.States.HOUSE)
				{
					WriteLine("This command can be called only in HOUSE statement.");
				}
				else
				{
					// The console closes before the light breaks, so the effect is seen
					// unobstructed.
					if(enabled)
						Switch();

					RoomLight.BreakRoomLight(World.hero.CurrentLocationID, Sounds.audioSource2);
				}
			}
			else if(command == "hsave")
			{
				if(arguments.Count != 1)
				{
					WriteHouseSaveHelp();
				}
				else if(arguments.Count == 1)
				{
					// The single argument is the file name; House.Rooms is passed by reference.
					HouseBuilder.SaveHouse(ref House.Rooms, arguments[0]);
				}
				else
				{
					WriteHouseSaveHelp();
				}
			}
			else if(command == "hud")
			{
				if((World.gameState != World.States.HOUSE) && (World.gameState != World.States.MAIN_MENU) && (World.gameState != World.States.DREAM))
				{
					WriteLine("This command can be called only in MAIN_MENU, HOUSE or DREAM statement.");
				}
				else if(arguments.Count > 1)
				{
					WriteHUDHelp();
				}
				else
				{
					// -1 stands for no argument and is passed to ChangeViewState in the house; in
					// the menu and dream it takes the false branch.
					int viewMode = -1;

					if(arguments.Count == 1)
					{
						viewMode = System.Convert.ToInt32(arguments[0], World.invariantCultureInfo);

						// Accepts 0 to HUD.enumLength - 1; the help text describes three view
						// types.
						if(viewMode < 0 || viewMode > HUD.enumLength - 1)
						{
							WriteLine("View type can vary only from 0 to " + (HUD.enumLength - 1).ToString(World.invariantCultureInfo) + ".");
							WriteHUDHelp();
							return;
						}
					}

					if(World.gameState == World.States.HOUSE)
					{
						House.hud.ChangeViewState(viewMode);
					}
					else if(World.gameState == World.States.MAIN_MENU)
					{
						if(viewMode > 0)
						{
							MainMenu.MainMenuMono.ToggleLabel(true);
						}
						else
						{
							MainMenu.MainMenuMono.ToggleLabel(false);
						}
					}
					else if(World.gameState == World.States.DREAM)
					{
						if(viewMode > 0)
						{
							Dream.dreamManager.SetPauseQuit(true);
						}
						else
						{
							Dream.dreamManager.SetPauseQuit(false);
						}
					}

					// The overlay shows only for view modes above 1 in first-person mode; "hud 2"
					// in first person shows it, and no argument (-1) hides it.
					if(viewMode > 1 && World.firstPersonEnabled)
					{
						SetVisible(true);
					}
					else
					{
						SetVisible(false);
					}
				}
			}
			else if(command == "shake")
			{
				if(World.gameState != World.States.HOUSE)
				{
					WriteLine("This command can be called only in HOUSE statement.");
				}
				else if(arguments.Count == 3 || arguments.Count == 5)
				{
					float t0 = System.Convert.ToSingle(arguments[0], World.invariantCultureInfo);
					float a1 = System.Convert.ToSingle(arguments[1], World.invariantCultureInfo);
					float t1 = System.Convert.ToSingle(arguments[2], World.invariantCultureInfo);

					float a2 = 0.0f;
					float t2 = 0.0f;

					if(arguments.Count == 5)
					{
						a2 = System.Convert.ToSingle(arguments[3], World.invariantCultureInfo);
						t2 = System.Convert.ToSingle(arguments[4], World.invariantCultureInfo);
					}

					World.gameCamera.SwitchOnShake(t0, a1, t1, a2, t2);
					if(enabled)
						Switch();
				}
				else
				{
					WriteShakeHelp();
				}
			}
			else if(command == "ghost")
			{
				if(arguments.Count > 1)
				{
					WriteGhostHelp();
				}
				else
				{
					// With no argument ghost mode toggles; an unknown argument prints usage but
					// still reports the current state.
					if(arguments.Count == 1)
					{
						if(arguments[0] == "on" || arguments[0] == "1")
						{
							World.hero.ghostMode = true;
						}
						else if(arguments[0] == "off" || arguments[0] == "0")
						{
							World.hero.ghostMode = false;
						}
						else
						{
							WriteGhostHelp();
						}
					}
					else if(arguments.Count == 0)
					{
						World.hero.ghostMode = !World.hero.ghostMode;
					}

					if(World.hero.ghostMode)
						WriteLine("Hero became invisible.");
					else
						WriteLine("Hero became visible.");
				}
			}
			else if(command == "cup")
			{
				if(World.gameState != World.States.HOUSE)
				{
					WriteLine("This command can be called only in HOUSE statement.");
				}
				else if(EnemyCommon.enemies.Count == 0)
				{
					WriteLine("No enemies yet.");
				}
				else if(arguments.Count <= 2)
				{
					zoomTime = 3f;
					followTime = 10f;

					// A negative time is rejected, but zero passes.
					if(arguments.Count >= 1)
					{
						zoomTime = System.Convert.ToSingle(arguments[0], World.invariantCultureInfo);

						if(zoomTime < 0f)
						{
							WriteLine("Zoom time must be a positive value.");
							return;
						}
					}

					if(arguments.Count == 2)
					{
						followTime = System.Convert.ToSingle(arguments[1], World.invariantCultureInfo);

						if(followTime < 0f)
						{
							WriteLine("Follow time must be a positive value.");
							return;
						}
					}

					// The close-up targets the last entry in EnemyCommon.enemies.
					World.gameCamera.CloseUpFocus(
						EnemyCommon.enemies[EnemyCommon.enemies.Count - 1],
						zoomTime, followTime);

					if(enabled)
						Switch();
				}
				else
				{
					WriteCupHelp();
				}
			}
			else if(command == "lightning")
			{
				if(World.gameState != World.States.HOUSE)
				{
					WriteLine("This command can be called only in HOUSE statement.");
				}
				else if(arguments.Count >= 1 && arguments.Count <= 3)
				{
					int lightningIndex = System.Convert.ToInt32(arguments[0], World.invariantCultureInfo);
					// Lightning settings are numbered from 1 to Lightning.frames.Count; room
					// defaults to 0 and camera_fly to false.
					if(lightningIndex <= 0 || lightningIndex > Lightning.frames.Count)
					{
						WriteLine("Settings number can vary only from 1 to " + Lightning.frames.Count + ".");
						return;
					}

					int roomIndex = 0;
					bool cameraFly = false;

					if(arguments.Count > 1)
					{
						roomIndex = System.Convert.ToInt32(arguments[1], World.invariantCultureInfo);
						if(roomIndex < 0)
						{
							WriteLine("Room number must be a positive value.");
							return;
						}

						// bool.TryParse accepts "true" or "false" in any letter case.
						if(arguments.Count > 2 && !bool.TryParse(arguments[2], out cameraFly))
						{
							WriteLine("Parameter 'camera_fly' must be a boolean value (true or false).");
							return;
						}
					}

					if(enabled)
						Switch();

					World.gameCamera.SwitchOnFlash(roomIndex, lightningIndex, cameraFly);
				}
				else
				{
					WriteLightningHelp();
				}
			}
			else if(command == "final")
			{
				if(World.gameState != World.States.HOUSE && World.gameState != World.States.MAIN_MENU && World.gameState != World.States.MOVIE)
				{
					WriteLine("This command can be called only in HOUSE, MAIN_MENU or MOVIE statements.");
					return;
				}

				if(arguments.Count > 1)
				{
					WriteFinalHelp();
					return;
				}

				// No argument plays the same scene as type 0.
				if(arguments.Count == 0)
				{
					Movie.PlayScene(Movie.SceneNames.MAX_HEADACHE, true);
				}
				else if(arguments.Count == 1)
				{
					int finalIndex = System.Convert.ToInt32(arguments[0], World.invariantCultureInfo);
					if(finalIndex < 0 || finalIndex > 2)
					{
						WriteLine("Final type can vary only from 0 to 2.");
						WriteFinalHelp();
						return;
					}

					if(finalIndex == 0)
						Movie.PlayScene(Movie.SceneNames.MAX_HEADACHE, true);
					else if(finalIndex == 1)
						Movie.PlayScene(Movie.SceneNames.STAY_IN_HOUSE, true);
					else if(finalIndex == 2)
						Movie.PlayScene(Movie.SceneNames.MEET_GIRL, true);
				}

				if(enabled)
					Switch();
			}
			else if(command == "intro")
			{
				if(World.gameState != World.States.HOUSE)
				{
					WriteLine("This command can be called only in HOUSE statement.");
					return;
				}

				if(arguments.Count > 1)
				{
					WriteIntroHelp();
					return;
				}

				if(arguments.Count == 0)
				{
					Movie.PlayScene(Movie.SceneNames.HARD_WORK, false);
				}
				else if(arguments.Count == 1)
				{
					int introIndex = System.Convert.ToInt32(arguments[0], World.invariantCultureInfo);
					if(introIndex < 1 || introIndex > 2 )
					{
						WriteLine("Introduction type can vary only from 1 to 2.");
						WriteIntroHelp();
						return;
					}

					// The lost diary's sound is loaded on demand; home loads it on its third visit only.
					if (introIndex == 2 && !Sounds.sounds.ContainsKey("diary_lost"))
						Sounds.addSound("diary_lost");

					if(introIndex == 1)
						Movie.PlayScene(Movie.SceneNames.HARD_WORK, false);
					else if(introIndex == 2)
						Movie.PlayScene(Movie.SceneNames.LOST_DIARY, false);
				}

				if(enabled)
					Switch();
			}

			else if(command == "midera")
			{
				if(World.gameState != World.States.HOUSE)
				{
					WriteLine("This command can be called only in HOUSE statement.");
					return;
				}

				if(arguments.Count > 1)
				{
					WriteMideraHelp();
					return;
				}

				if(arguments.Count == 0)
				{
					// No argument creates type 1.
					Midera.Create(1);
				}
				else if(arguments.Count == 1)
				{
					int mideraIndex = System.Convert.ToInt32(arguments[0], World.invariantCultureInfo);
					if(mideraIndex < 1 || mideraIndex > 2 )
					{
						WriteLine("Midera type can vary only from 1 to 2.");
						WriteMideraHelp();
						return;
					}

					Midera.Create(mideraIndex);
				}

				if(enabled)
					Switch();
			}
			else if(command == "dream")
			{
				if(World.gameState != World.States.HOUSE && World.gameState != World.States.CORRIDOR && World.gameState != World.States.FOREST)
				{
					WriteLine("This command can be called only in HOUSE, CORRIDOR or FOREST statements.");
					return;
				}

				// In the house the dream music is added on demand, before arguments are checked.
				if (World.gameState == World.States.HOUSE && !Sounds.sounds.ContainsKey("dream_in"))
					Sounds.addDreamInMusicBox();

				if(arguments.Count > 1)
				{
					WriteDreamHelp();
					return;
				}

				int count = 1;
				if(arguments.Count == 0)
				{
					ScreenDarken.DarkenScreen(ScreenDarken.Actions.BEGIN_DREAM);
				}
				else if(arguments.Count == 1)
				{
					count = System.Convert.ToInt32(arguments[0], World.invariantCultureInfo);
					// The upper bound comes from Dream.dreamsCount.
					if(count < 1 || count > Dream.dreamsCount)
					{
						WriteLine("Dream type can vary only from 1 to 8.");
						WriteDreamHelp();
						return;
					}

					ScreenDarken.DarkenScreen(ScreenDarken.Actions.BEGIN_DREAM);
				}

				// SetDreamNumber takes a zero-based index: "dream 3" passes 2, and no argument
				// passes 0.
				ScreenDarken.SetDreamNumber(count - 1);

				if(enabled)
					Switch();
			}
			else if(command == "ptg")
			{
				if(World.gameState != World.States.HOUSE)
				{
					WriteLine("This command can be called only in HOUSE statement.");
					return;
				}

				// Poltergeist creation requires House.poltergeistsEnabled.
				if(!House.poltergeistsEnabled)
				{
					WriteLine("Poltergeists are not enabled in current house.");
					return;
				}

				if(arguments.Count > 1)
				{
					WritePoltergeistHelp();
					return;
				}

				// No argument is type 1; each type number maps to a model key, and creation
				// happens only if House.Models holds that key. Types 1 and 2 create ball
				// poltergeists, 3 to 13 static ones.
				if(arguments.Count == 0)
				{
					if(House.Models.ContainsKey("leaves_branches_ball_big"))
					{
						PoltergeistCommon.CreateBallPoltergeist("leaves_branches_ball_big");
					}
					else
					{
						WriteLine("This type is not available in current house.");
					}
				}
				else if(arguments.Count == 1)
				{
					int count = System.Convert.ToInt32(arguments[0], World.invariantCultureInfo);
					if(count < 1 || count > 13)
					{
						WriteLine("Poltergeist type can vary only from 1 to 13.");
						WritePoltergeistHelp();
						return;
					}

					if(count == 1)
					{
							if(House.Models.ContainsKey("leaves_branches_ball_big"))
							{
								PoltergeistCommon.CreateBallPoltergeist("leaves_branches_ball_big");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
 					}
					else if(count == 2)
					{
							if(House.Models.ContainsKey("leaves_branches_ball_small"))
							{
								PoltergeistCommon.CreateBallPoltergeist("leaves_branches_ball_small");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
					else if(count == 3)
					{
							if(House.Models.ContainsKey("box_man"))
							{
								PoltergeistCommon.CreateStaticPoltergeist("box_man");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
					else if(count == 4)
					{
							if(House.Models.ContainsKey("hive"))
							{
								PoltergeistCommon.CreateStaticPoltergeist("hive");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
					else if(count == 5)
					{
							if(House.Models.ContainsKey("leaves_face"))
							{
								PoltergeistCommon.CreateStaticPoltergeist("leaves_face");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
					else if(count == 6)
					{
							if(House.Models.ContainsKey("leaves_man_1"))
							{
								PoltergeistCommon.CreateStaticPoltergeist("leaves_man_1");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
					else if(count == 7)
					{
							if(House.Models.ContainsKey("leaves_man_2"))
							{
								PoltergeistCommon.CreateStaticPoltergeist("leaves_man_2");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
					else if(count == 8)
					{
							if(House.Models.ContainsKey("leaves_man_3"))
							{
								PoltergeistCommon.CreateStaticPoltergeist("leaves_man_3");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
					else if(count == 9)
					{
							if(House.Models.ContainsKey("leaves_man_4"))
							{
								PoltergeistCommon.CreateStaticPoltergeist("leaves_man_4");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
					else if(count == 10)
					{
							if(House.Models.ContainsKey("leaves_man_5"))
							{
								PoltergeistCommon.CreateStaticPoltergeist("leaves_man_5");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
					else if(count == 11)
					{
							if(House.Models.ContainsKey("masks"))
							{
								PoltergeistCommon.CreateStaticPoltergeist("masks");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
					else if(count == 12)
					{
							if(House.Models.ContainsKey("sack_man"))
							{
								PoltergeistCommon.CreateStaticPoltergeist("sack_man");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
					else if(count == 13)
					{
							if(House.Models.ContainsKey("spider_ptg"))
							{
								PoltergeistCommon.CreateStaticPoltergeist("spider_ptg");
							}
							else
							{
								WriteLine("This type is not available in current house.");
							}
					}
				}

				// The console closes even when the chosen type was unavailable.
				if(enabled)
					Switch();
			}
			else if(command == "ptgroom")
			{
				if(World.gameState != World.States.HOUSE)
				{
					WriteLine("This command can be called only in HOUSE statement.");
					return;
				}

				if(arguments.Count != 0)
				{
					WritePoltergeistRoomHelp();
					return;
				}

				// The console closes only if the hero's current room activated a poltergeist.
				if(House.Rooms[World.hero.CurrentLocationID].ActivatePoltergeist())
				{
					if(enabled)
						Switch();
				}
				else
				{
					WriteLine("There are no poltergeists in current room.");
				}
			}
			else if(command == "diary")
			{
				if(World.gameState != World.States.HOUSE)
				{
					WriteLine("This command can be called only in HOUSE statement.");
					return;
				}

				if(arguments.Count > 1)
				{
					WriteDiaryHelp();
					return;
				}

				// An argument replaces the default string key; the console closes only when
				// Diary.New returns true.
				string diaryKey = "child_page_01_RU";
				if(arguments.Count == 1 && arguments[0] != string.Empty)
					diaryKey = arguments[0];

				if(Diary.New(diaryKey, ScreenDarken.Actions.NONE))
					if(enabled)
						Switch();
			}
			else if(command == "dawn")
			{
				if(World.gameState != World.States.HOUSE)
				{
					WriteLine("This command can be called only in HOUSE statement.");
					return;
				}

				if(arguments.Count > 0)
				{
					WriteDawnHelp();
					return;
				}

				// The console closes before the sunrise starts.
				if(enabled)
					Switch();

				House.DreamTime(100f, false, false);
			}
			else if (command == "fram")
			{
				if(arguments.Count > 1)
				{
					WriteFPSHelp();
					return;
				}

				int curFPS;
				if(arguments.Count == 0)
				{
					curFPS = 0;
				}
				else
				{
					curFPS = System.Convert.ToInt32(arguments[0], World.invariantCultureInfo);
				}

				// A positive Time.captureFramerate makes Unity advance game time by a fixed 1/fps
				// step per frame regardless of real time; 0, the no-argument value, restores
				// normal timing. "fram 30" steps by 1/30 s.
				Time.captureFramerate = curFPS;

				if(enabled)
					Switch();
			}
			else
			{
				WriteLine("Unknown command.");
			}
		}
		catch(System.FormatException exception)
		{
			WriteLine(exception.Message);
		}
	}

	/// <summary>
	/// Each help helper prints a one-line description when isFull is true, for help; otherwise it
	/// prints usage syntax, sometimes followed by lines listing accepted values.
	/// </summary>
	private void WriteLightHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("lights [on|off] - turn on/off lights in all rooms.");
		}
		else
		{
			WriteLine("lights [on|off]");
		}
	}

	private void WriteBreakHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("break - break the light in current room.");
		}
		else
		{
			WriteLine("break");
		}
	}

	private void WriteHouseSaveHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("hsave <file_name> - save current house and level settings.");
		}
		else
		{
			WriteLine("hsave <file_name>");
		}
	}

	private void WriteHUDHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("hud [<view_type>] - change type of view.");
		}
		else
		{
			WriteLine("hud [0|1|2]");
			WriteLine("view_type: 0 - all, 1 - only pockets/subtitles, 2 - nothing");
		}
	}

	private void WriteShakeHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("shake <T0> <A1> <T1> [<A2> <T2>] - shake camera.");
		}
		else
		{
			WriteLine("shake <T0> <A1> <T1> [<A2> <T2>]");
		}
	}

	private void WriteGhostHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("ghost [on|off] - make hero visible/invisible.");
		}
		else
		{
			WriteLine("ghost [on|off]");
		}
	}

	private void WriteCupHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("cup [<zoom_time> [<follow_time>]] - close up on last enemy.");
		}
		else
		{
			WriteLine("cup [<zoom_time> [<follow_time>]]");
		}
	}

	private void WriteLightningHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("lightning <settings_number> [<room_to_show>] [<camera_fly>] - run a lightning with specified settings.");
		}
		else
		{
			WriteLine("lightning <settings_number> [<room_to_show>] [<camera_fly>]");
			WriteLine("camera_fly - boolean value (true or false)");
		}
	}

	private void WriteIntroHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("intro [<type>] - show introduction scene.");
		}
		else
		{
			WriteLine("intro [<type>]");
			WriteLine("type: 1 - hard work, 2 - lost diary (default 1)");
		}
	}

	private void WriteFinalHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("final [<type>] - show final scene.");
		}
		else
		{
			WriteLine("final [<type>]");
			WriteLine("type: 0 - pain, 1 - stay_in_house, 2 - meet_girl (default 0)");
		}
	}

	private void WriteMideraHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("midera [<type>] - create midera object.");
		}
		else
		{
			WriteLine("midera [<type>]");
			WriteLine("type: 1 - beast, 2 - beauty (default 1)");
		}
	}

	private void WriteDreamHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("dream [<type>] - play dream.");
		}
		else
		{
			WriteLine("dream [<type>]");
			WriteLine("type: 1 - moon_horn_berries, 2 - head_clouds_gears, 3 - phrenology,");
			WriteLine("4 - cupola_inscriptions, 5 - cupola_formulas, 6 - court,");
			WriteLine("7 - house, 8 -animals (default 1)");
		}
	}

	private void WritePoltergeistHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("ptg - create poltergeist behind the hero.");
		}
		else
		{
			WriteLine("ptg [<type>]");
			WriteLine("type: 1 - leaves_branches_ball_big, 2 - leaves_branches_ball_small, 3 - box_man, 4 - hive, 5 - leaves_face,");
			WriteLine("6 - leaves_man_1, 7 - leaves_man_2, 8 - leaves_man_3, 9 - leaves_man_4, 10 - leaves_man_5,");
			WriteLine("11 - masks, 12 -sack_man, 13 - spider_ptg (default 1)");
		}
	}

	private void WritePoltergeistRoomHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("ptgroom - run room poltergeist.");
		}
		else
		{
			WriteLine("ptgroom");
		}
	}

	private void WriteDiaryHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("diary [<string_property>] - show diary page.");
		}
		else
		{
			WriteLine("diary [<string_property>]");
			WriteLine("string_property: see strings.xml (default child_page_01_RU)");
		}
	}

	private void WriteDawnHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("dawn - run sunrise.");
		}
		else
		{
			WriteLine("dawn");
		}
	}

	private void WriteFPSHelp(bool isFull = false)
	{
		if(isFull)
		{
			WriteLine("fram - change framerate.");
		}
		else
		{
			WriteLine("fram [<framerate>] (default 0)");
		}
	}
}

/*
 * Runs the house part of the game as one static class. It reads per-level tuning from
 * World.settings and data files, fills Rooms from a level file or from HouseBuilder, and spawns
 * the house scene with its ground, light and the enemy, portal and poltergeist parents. Update
 * then advances the level by Time.deltaTime. Shared static fields hold the current level, seeds,
 * rooms, model templates and the night clock dawnTimeReversed, which DreamTime moves toward 0
 * (falling asleep, restart) or 1 (dawn). The expected order is SetSpecValues once, RandomLevel for
 * a new game, then StartLevel; Restart followed by SwitchNextLevel reloads or changes the level,
 * and GoToNextLevel with UpdateDawn plays the sunrise in between.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class House
{
	// inner variables
	public const int LEVELS_MAX_COUNT = 13;
	public const float GROUND_HEIGHT = 100f;

	/// <summary>
	/// Seconds the dawn curtain takes to fade in, which gives dawnPaperFadeRate 1/6 alpha per
	/// second.
	/// </summary>
	private const float DAWN_PAPER_FADEIN = 6f;
	/// <summary>
	/// Seconds the dawn curtain takes to rise from dawnPaperDepth below to height 0, which gives
	/// dawnPaperSpeed 60 / 6 = 10 units per second.
	/// </summary>
	private const float DAWN_PAPER_FADEOUT = 6f;
	/// <summary>
	/// Added to the longest dawn phase to get the full sunrise length in GoToNextLevel: max(6, 6,
	/// 2) + 2 = 8 seconds.
	/// </summary>
	private const float DAWN_LINE_TIME = 2f;

	private const float DAY_NIGHT_SHADER_INTENSITY = 2f;

	/// <summary>
	/// Key-value pairs stored by Setup from the level data. ChangeSettings recreates it empty
	/// before each build, so no value carries over from another level.
	/// </summary>
	public static Dictionary<string, string> levelVariables;

	/// <summary>
	/// Index of the current level, 1 to LEVELS_MAX_COUNT; most settings keys in ChangeSettings are
	/// built by appending it.
	/// </summary>
	public static int level;
	/// <summary>
	/// Level to load on the next SwitchNextLevel. DreamTime sets it to 1 when dawn is reached on
	/// another level, or to the current level when the hero falls asleep.
	/// </summary>
	public static int nextLevel;
	// The level played before the current one (kept in the save).
	public static int previous_level;

	public static int randomSeed = 0;
	public static int createdSeed = 0;

	/// <summary>
	/// Seconds since the level started, summed in Update and passed to TimeEvent.Update; reset to 0
	/// at the end of the private StartLevel.
	/// </summary>
	public static float levelTime;
	/// <summary>
	/// Rate for the night clock in Update. StartLevel sets it to levelTimeSpeedUsual, and DreamTime
	/// divides the product by 100.
	/// </summary>
	public static float levelTimeSpeed;
	public static float levelTimeSpeedUsual;
	public static float levelTimeSpeedHide;

	/// <summary>
	/// Night progress saved by ChangeBeforeExitToMap, so a return to level 1 resumes from the same
	/// point; RandomLevel clears it.
	/// </summary>
	public static float dawnTime;
	/// <summary>
	/// Night progress from 0 to 1. While it is in [0, 1), Update keeps the clock running; DreamTime
	/// clamps it to 1 for dawn or to 0 for falling asleep.
	/// </summary>
	public static float dawnTimeReversed;

	/// <summary>
	/// Room list of the current house. Room 0 is lit at every start, and on level 1 the last room
	/// gets the clock.
	/// </summary>
	public static List<Room> Rooms;
	public static List<HouseBuilder.RoomSegment> levelSegments;
	private static int minRoomsCount;
	private static int closedDoorsCount;
	public static int dreamNumber;
	public static int disposableRandomRooms;
	public static int startRoomsCount;
	public static int deathsCount;
	public static string levelSeason;
	private static GameObject HouseParent;
	public static GameObject HOUSE_OBJECT;
	public static GameObject Environment;
	public static Transform tEnvironment;
	private static GameObject Originals;
	private static Transform tOriginals;
	public static Dictionary<string, GameObject> Models;
	public static Dictionary<int, string> Seasons;
	public static Dictionary<int, HouseLevel> Levels;
	/// <summary>
	/// Build seed per level index. RandomLevel fills it for every level, and ChangeSettings passes
	/// houseSeed[level] to HouseBuilder when it generates the house.
	/// </summary>
	public static Dictionary<int, int> houseSeed;
	/// <summary>
	/// Parsed room-type probabilities for the current level, replaced by RandomLevel and by
	/// ChangeSettings.
	/// </summary>
	public static Dictionary<string, float> RoomTypes;
	public static Dictionary<string, float> PoltergeistChances;
	public static Dictionary<string, float> EnemyTypes;
	public static Transform dayLightTransform;
	public static Vector3 dayLightAngles;
	public static Vector3 dayLightAngles2;
	public static Light dayLight;
	public static Color dayLightStartColor;
	public static float dayLightStartIntensity;
	/// <summary>
	/// Last Time.realtimeSinceStartup sample, used by UpdateDawn to measure the real time between
	/// its calls.
	/// </summary>
	public static float realTimeCoefficient;

	/// <summary>
	/// Seconds the dawn curtain has been rising; it stops growing once it reaches
	/// DAWN_PAPER_FADEOUT.
	/// </summary>
	private static float dawnTimer;
	/// <summary>
	/// Seconds of curtain fade-in so far; it stops growing once it reaches DAWN_PAPER_FADEIN.
	/// </summary>
	private static float dawnPaperTime;
	/// <summary>
	/// Seconds left of the whole dawn sequence. UpdateDawn counts it down and requests the
	/// next-level fade once it is no longer positive.
	/// </summary>
	private static float dawnPaperEndTime;
	private static Transform curtainTransform;
	private static Renderer dawnPaperRenderer;

	public static HUD hud;
	public static Dashenka Dashenka;

	public static float invisibilityZoomRate;
	public static float invisibilityRate;
	public static float poltergeistEffect;
	public static float lightTurnOnPoltergeistEffect;
	public static float poltergeistEffectInLightRoom;
	public static float poltergeistEffectInDarkRoom;
	public static float poltergeistsEffectOnLightTurnOn;
	public static float portalClosedHeroEffect;
	public static float enemyCaughtHeroEffect;
	public static float dashenkaEffect;

	public static bool interiorOnStandStill;
	public static float clockLevelBeginProbability;
	public static float clockRepairLightProbability;
	public static float clockAppearTimeMin;
	public static float clockAppearTimeMax;
	public static float clockTimeBonusMin;
	public static float clockTimeBonusMax;
	public static bool hideInLightRoom;
	public static float diaryInteriorProbability;
	public static float portalAppearsInRoomTimeMin;
	public static float portalAppearsInRoomTimeMax;

	public static bool throwOutOfPoltergeistRoom;
	public static bool throwOutOfPortalRoom;
	public static bool enemyBreaksLightOnRoomEnter;
	public static bool enemyDiesAfterPortalWasClosed;
	public static bool interiorEnabled;
	public static bool poltergeistsEnabled;
	public static bool settingsChangeOnDreamFinish;
	// Set when a lit room reveals a poltergeist and throwOutOfPoltergeistRoom is on; the camera
	// throws the hero out of the room when it lands, and clears it.
	public static bool isPoltergeistRevealed;

	public static float actualPoltergeistEffectInDarkRoomAlt;
	public static float actualPoltergeistEffectOnLightTurnOnAlt;
	public static float actualEnemyCaughtHeroEffectAlt;
	public static int poltergeistEffectInDarkRoomAltProbability;
	public static int poltergeistEffectOnLightTurnOnAltProbability;
	public static int enemyCaughtHeroEffectAltProbability;

	public static bool playerAtHome;
	public static bool girlDashenkaAvailable;
	public static bool tempDiaryAvailable;
	// Midera's wake-up sound is skipped while this is set; nothing sets it yet.
	public static bool isMideraStoped;

	public static bool restarted = false;
	public static bool backAfterDream = false;
	/// <summary>
	/// Distance below height 0 at which the dawn curtain is created; it rises to 0.
	/// </summary>
	private static float dawnPaperDepth = 60f;
	private static float dawnPaperFadeRate = 1f / DAWN_PAPER_FADEIN;
	private static float dawnPaperSpeed = dawnPaperDepth / DAWN_PAPER_FADEOUT;
	/// <summary>
	/// Set by Restart so that the first SwitchNextLevel call after it only clears the flag and
	/// returns.
	/// </summary>
	private static bool switching = false;

	/// <summary>
	/// Visit-count window in which GetRandomLevel may choose a level.
	/// </summary>
	public struct HouseLevel
	{
		public int visitHomeCountEnable;
		public int visitHomeCountDisable;

		/// <summary>
		/// Reads both thresholds for one level index, passing World.IfUnknown a per-index key, a
		/// shared Default key and a last literal. A disable value of -1 is treated by
		/// GetRandomLevel as no upper limit.
		/// </summary>
		public HouseLevel(int index)
		{
			visitHomeCountEnable = System.Convert.ToInt32(World.IfUnknown(World.settings, "visitHomeCountEnable" + index.ToString(World.invariantCultureInfo), "visitHomeCountEnableDefault", "0"), World.invariantCultureInfo);
			visitHomeCountDisable = System.Convert.ToInt32(World.IfUnknown(World.settings, "visitHomeCountDisable" + index.ToString(World.invariantCultureInfo), "visitHomeCountDisableDefault", "-1"), World.invariantCultureInfo);
		}
	}

	// inner functions
	public static void SetSpecValues()
	{
		// Keys 1 to 13 are consecutive, which GetRandomLevel relies on when it walks from 2 to
		// Levels.Count.
		Levels = new Dictionary<int, HouseLevel> ();
		for(int i=1; i<=LEVELS_MAX_COUNT; i++)
		{
			Levels[i] = new HouseLevel (i);
		}

		houseSeed = new Dictionary<int, int> ();
		
		// These indices match the numbers SetSettingsForLevel writes for season names, which Setup
		// turns back into levelSeason.
		Seasons = new Dictionary<int, string> ();
		Seasons[0] = "spring";
		Seasons[1] = "summer";
		Seasons[2] = "autumn";
		Seasons[3] = "winter";

		// Read with no Default key. Zoom values below this rate make enemies in dark rooms partly
		// visible in UpdateCorridorSettings.
		invisibilityZoomRate = System.Convert.ToSingle(World.settings["invisibilityZoomRate"], World.invariantCultureInfo);
	}

	/// <summary>
	/// Instantiates a prefab from Resources under the inactive Originals parent and stores it by
	/// name as a template for later copies, such as the dawn curtain in GoToNextLevel. A name
	/// already in Models is skipped, so a second call with a different path keeps the first model.
	/// Models and tOriginals must already exist; StartLevel creates both first.
	/// </summary>
	public static void AddModel(string name, string path)
	{
		if(!Models.ContainsKey(name))
		{
			GameObject tempModel = UnityEngine.Object.Instantiate(Resources.Load(path)) as GameObject;
			tempModel.transform.parent = tOriginals;
			tempModel.name = name;
			Models[name] = tempModel;
		}
	}

	/// <summary>
	/// Starts a new game. It clears the per-game counters and flags, then finds a build seed for
	/// every level.
	/// </summary>
	public static void RandomLevel()
	{
		createdSeed = 0;
		dreamNumber = 0;
		disposableRandomRooms = 0;
		deathsCount = 0;
		dawnTime = 0f;
		
		restarted = false;
		backAfterDream = false;

		string roomTypesString = World.IfUnknown(World.settings, "roomTypesProbability1", "roomTypesProbabilityDefault");
		RoomTypes = Parsing.ParseDictionaryValues(roomTypesString);

		// The seed for level 1 is the current time of day in milliseconds. For example,
		// 01:02:03.456 gives 456 + 3000 + 120000 + 3600000 = 3723456.
		houseSeed [1] = DateTime.Now.Millisecond + (DateTime.Now.Second*1000) + (DateTime.Now.Minute*60*1000) + (DateTime.Now.Hour*60*60*1000);

		// Level 1 is probed here with a fixed 30 rooms and no closed doors, not with its
		// roomsMaxCount setting.
		int lLevelRoomsCountRandom = 30;
		Rooms = new List<Room>();
		// The seed is stepped by one until HouseBuilder returns exactly 30 rooms, so the stored
		// seed is the first one that yields that count.
		while(Rooms.Count != lLevelRoomsCountRandom)
		{
			houseSeed[1]++;
			Rooms = HouseBuilder.BuildHouse (level, lLevelRoomsCountRandom, 0, houseSeed[1]);
		}

		if(World.debugMode)
			World.logger.WriteLine("House 1 random seed is " + houseSeed[1].ToString(World.invariantCultureInfo) + ".");

		// build new random houses
		for (int i=2; i<=LEVELS_MAX_COUNT; i++)
		{
			int lRoomsCount = System.Convert.ToInt32(World.IfUnknown(World.settings, "roomsMaxCount" + i, "roomsMaxCountDefault"), World.invariantCultureInfo);

			int lMaxCount = 0;
			// Each later level searches its own block of ten seeds after level 1's seed. The index
			// is incremented before the first build, so with houseSeed[1] = 1000, level 2 tries
			// 1010 to 1019 and level 3 tries 1020 to 1029.
			int lSeedChooseIndex = houseSeed[1] + ((i-1)*10) - 1;

			int lLastSeed = lSeedChooseIndex;
			// At most ten builds. An exact room count ends the search at once; otherwise the seed
			// with the most rooms so far is kept.
			int lTryCount = 10;
			List<Room> lTempHouse = new List<Room>();
			while(lTryCount > 0 && lTempHouse.Count != lRoomsCount)
			{
				lSeedChooseIndex++;
				lTempHouse = HouseBuilder.BuildHouse (i, lRoomsCount, 0, lSeedChooseIndex);
				if(lTempHouse.Count == lRoomsCount)
				{
					lLastSeed = lSeedChooseIndex;
					break;
				}
				else if(lTempHouse.Count > lMaxCount)
				{
					lMaxCount = lTempHouse.Count;
					lLastSeed = lSeedChooseIndex;
				}
				lTryCount--;
			}

			// If every try returned zero rooms, lLastSeed is still the starting index, one below
			// the first seed tried.
			houseSeed[i] = lLastSeed;
			
			if(World.debugMode)
				World.logger.WriteLine("House " + i.ToString(World.invariantCultureInfo) + " random seed is " + houseSeed[i].ToString(World.invariantCultureInfo) + ".");
		}

		// Vacation mode turns interiors on here, although ChangeSettings later assigns
		// interiorEnabled again from settings.
		if(World.vacationMode)
			interiorEnabled = true;
	}

	/// <summary>
	/// Applies a flat "key;value;key;value;" string to levelVariables and to the portal and
	/// poltergeist statics, then passes imagesVariables to PoltergeistCommon.SetProbabilities.
	/// </summary>
	public static void Setup(string extraSettingsSource, string imagesVariables)
	{
		string[] extraSettingsTypes = extraSettingsSource.Split(new char[]{';'});
		// Stops before the last piece, so the empty piece after a trailing ';' is skipped. For
		// "season;2;" the split gives three pieces and only s = 0 runs.
		for(int s=0; s<extraSettingsTypes.Length - 1; s+=2)
		{
			// Every pair is stored, including those also handled below. A later call with the same
			// key overwrites the earlier value, which is how level files override the default
			// file.
			levelVariables[extraSettingsTypes[s]] = extraSettingsTypes[s+1];

			if(extraSettingsTypes[s] == "season")
			{
				// The value is a season index from 0 to 3, looked up in Seasons.
				levelSeason = Seasons[Convert.ToInt32(extraSettingsTypes[s+1], World.invariantCultureInfo)];
			}
			else if(extraSettingsTypes[s] == "portals_list")
			{
				PortalCommon.portalFiles = extraSettingsTypes[s+1].Split(new char[]{','});
				// A list whose first entry is "none" leaves an empty array of portal files.
				if(PortalCommon.portalFiles[0] == "none")
					PortalCommon.portalFiles = new string[0];
			}
			else if(extraSettingsTypes[s] == "portals_count")
			{
				PortalCommon.maxPortalsOpened = System.Convert.ToInt32(extraSettingsTypes[s+1], World.invariantCultureInfo);
			}
			else if(extraSettingsTypes[s] == "poltergeists_start_time")
			{
				PoltergeistCommon.poltergeistsStartTime = System.Convert.ToSingle(extraSettingsTypes[s+1], World.invariantCultureInfo);
			}
			else if(extraSettingsTypes[s] == "poltergeists_interval")
			{
				PoltergeistCommon.poltergeistsInterval = System.Convert.ToSingle(extraSettingsTypes[s+1], World.invariantCultureInfo);
			}
			else if(extraSettingsTypes[s] == "animated_poltergeist_probability_after_play")
			{
				// File values are percentages, so 40 becomes 0.4.
				poltergeistEffect = System.Convert.ToSingle(extraSettingsTypes[s+1], World.invariantCultureInfo) / 100f;
			}
			else if(extraSettingsTypes[s] == "rest_animated_poltergeists_probability_change_after_play")
			{
				// Also a percentage, so 5 becomes 0.05.
				invisibilityRate = System.Convert.ToSingle(extraSettingsTypes[s+1], World.invariantCultureInfo) / 100f;
			}
			else if(extraSettingsTypes[s] == "animated_poltergeists_cooldown")
			{
				PoltergeistCommon.animatedPoltergeistCooldown = System.Convert.ToSingle(extraSettingsTypes[s+1], World.invariantCultureInfo);
			}
			else if(extraSettingsTypes[s] == "animated_poltergeists_count")
			{
				PoltergeistCommon.animatedPoltergeistMaxCount = System.Convert.ToInt32(extraSettingsTypes[s+1], World.invariantCultureInfo);
			}
			else if(extraSettingsTypes[s] == "animated_poltergeists_max_delay_time")
			{
				PoltergeistCommon.animatedPoltergeistMaxDelayTime = System.Convert.ToSingle(extraSettingsTypes[s+1], World.invariantCultureInfo);
			}
		}

		PoltergeistCommon.SetProbabilities(imagesVariables);
	}

	/// <summary>
	/// Replaces the outdoor scenery with the prefab for a season name. For example, "autumn" loads
	/// "Outdoors/autumn/environment_autumn", while "winter" loads "Outdoors/winter/winterPrefab".
	/// The old object is destroyed first, and the new one is placed at the origin, turned 180
	/// degrees around the vertical axis.
	/// </summary>
	public static void ChangeEnvironment(string name)
	{
		string lPrefabName;
		if(name == "winter")
		{
			lPrefabName = "winterPrefab";
		}
		else
		{
			lPrefabName = "environment_" + name;
		}

		UnityEngine.Object.Destroy (Environment);
		Environment = UnityEngine.Object.Instantiate (Resources.Load ("Outdoors/" + name + "/" + lPrefabName), new Vector3(0f, 0f, 0f), Quaternion.AngleAxis(180f, new Vector3(0f, 1f, 0f))) as GameObject;
		Environment.name = "Environment";

		// Shadows are switched off on direct children only, and each of them must have a renderer.
		foreach (Transform generation in Environment.transform)
		{
			generation.renderer.receiveShadows = false;
			generation.renderer.castShadows = false;
		}
	}

	/// <summary>
	/// Loads every per-level tuning value and decides which extras are active for this visit. It
	/// then either fills Rooms from a level file, or builds a random house and loads the
	/// poltergeist and level data files. Settings keys use the current level, while levelIndex only
	/// selects the level file.
	/// </summary>
	public static void ChangeSettings(int levelIndex, bool loadSource = false)
	{
		// get level variables
		string roomTypesString = World.IfUnknown(World.settings, "roomTypesProbability" + level, "roomTypesProbabilityDefault");
		// Each lookup passes World.IfUnknown a key with the level number appended, such as
		// roomTypesProbability3, together with a matching Default key.
		RoomTypes = Parsing.ParseDictionaryValues(roomTypesString);

		string roomLightStates = World.IfUnknown(World.settings, "roomsLightFile" + level, "roomsLightFileDefault");
		RoomCommon.SetRoomLightStates(roomLightStates);

		levelTimeSpeedUsual = System.Convert.ToSingle(World.IfUnknown(World.settings, "levelTimeSpeedUsual" + level, "levelTimeSpeedUsualDefault"), World.invariantCultureInfo);
		levelTimeSpeedHide = System.Convert.ToSingle(World.IfUnknown(World.settings, "levelTimeSpeedHide" + level, "levelTimeSpeedHideDefault"), World.invariantCultureInfo);

		lightTurnOnPoltergeistEffect = System.Convert.ToSingle(World.IfUnknown(World.settings, "turnLightEffect" + level, "turnLightEffectDefault"), World.invariantCultureInfo);
		poltergeistEffectInLightRoom = System.Convert.ToSingle(World.IfUnknown(World.settings, "poltergeistEffectInLightRoom" + level, "poltergeistEffectInLightRoomDefault"), World.invariantCultureInfo);
		poltergeistEffectInDarkRoom = System.Convert.ToSingle(World.IfUnknown(World.settings, "poltergeistEffectInDarkRoom" + level, "poltergeistEffectInDarkRoomDefault"), World.invariantCultureInfo);
		poltergeistsEffectOnLightTurnOn = System.Convert.ToSingle(World.IfUnknown(World.settings, "poltergeistEffectOnLightTurnOn" + level, "poltergeistEffectOnLightTurnOnDefault"), World.invariantCultureInfo);
		portalClosedHeroEffect = System.Convert.ToSingle(World.IfUnknown(World.settings, "portalClosedEffect" + level, "portalClosedEffectDefault"), World.invariantCultureInfo);
		enemyCaughtHeroEffect = System.Convert.ToSingle(World.IfUnknown(World.settings, "enemyCaughtHeroEffect" + level, "enemyCaughtHeroEffectDefault"), World.invariantCultureInfo);
		dashenkaEffect = System.Convert.ToSingle(World.IfUnknown(World.settings, "dashenkaEffect" + level, "dashenkaEffectDefault"), World.invariantCultureInfo);
		interiorOnStandStill = System.Convert.ToBoolean(World.IfUnknown(World.settings, "interiorOnStandStill" + level, "interiorOnStandStillDefault"), World.invariantCultureInfo);
		// Values named Probability here are given in percent and divided by 100. The Alt
		// probabilities below stay whole numbers and are later passed to
		// Parsing.AccumulateProbabilityString.
		clockLevelBeginProbability = System.Convert.ToSingle(World.IfUnknown(World.settings, "clockLevelBeginProbability" + level, "clockLevelBeginProbabilityDefault"), World.invariantCultureInfo) / 100f;
		clockRepairLightProbability = System.Convert.ToSingle(World.IfUnknown(World.settings, "clockRepairLightProbability" + level, "clockRepairLightProbabilityDefault"), World.invariantCultureInfo) / 100f;
		clockAppearTimeMin = System.Convert.ToSingle(World.IfUnknown(World.settings, "clockAppearTimeMin" + level, "clockAppearTimeMinDefault"), World.invariantCultureInfo);
		clockAppearTimeMax = System.Convert.ToSingle(World.IfUnknown(World.settings, "clockAppearTimeMax" + level, "clockAppearTimeMaxDefault"), World.invariantCultureInfo);
		clockTimeBonusMin = System.Convert.ToSingle(World.IfUnknown(World.settings, "clockTimeBonusMin" + level, "clockTimeBonusMinDefault"), World.invariantCultureInfo);
		clockTimeBonusMax = System.Convert.ToSingle(World.IfUnknown(World.settings, "clockTimeBonusMax" + level, "clockTimeBonusMaxDefault"), World.invariantCultureInfo);
		hideInLightRoom = System.Convert.ToBoolean(World.IfUnknown(World.settings, "hideInLightRoom" + level, "hideInLightRoomDefault"), World.invariantCultureInfo);
		diaryInteriorProbability = System.Convert.ToSingle(World.IfUnknown(World.settings, "diaryInteriorProbability" + level, "diaryInteriorProbabilityDefault"), World.invariantCultureInfo) / 100f;
		portalAppearsInRoomTimeMin = System.Convert.ToSingle(World.IfUnknown(World.settings, "portalAppearsInRoomTimeMin" + level, "portalAppearsInRoomTimeMinDefault"), World.invariantCultureInfo);
		portalAppearsInRoomTimeMax = System.Convert.ToSingle(World.IfUnknown(World.settings, "portalAppearsInRoomTimeMax" + level, "portalAppearsInRoomTimeMaxDefault"), World.invariantCultureInfo);
		throwOutOfPoltergeistRoom = System.Convert.ToBoolean(World.IfUnknown(World.settings, "throwOutOfPoltergeistRoom" + level, "throwOutOfPoltergeistRoomDefault"), World.invariantCultureInfo);
		throwOutOfPortalRoom = System.Convert.ToBoolean(World.IfUnknown(World.settings, "throwOutOfPortalRoom" + level, "throwOutOfPortalRoomDefault"), World.invariantCultureInfo);
		enemyBreaksLightOnRoomEnter = System.Convert.ToBoolean(World.IfUnknown(World.settings, "enemyBreaksLightOnRoomEnter" + level, "enemyBreaksLightOnRoomEnterDefault"), World.invariantCultureInfo);
		enemyDiesAfterPortalWasClosed = System.Convert.ToBoolean(World.IfUnknown(World.settings, "enemyDiesAfterPortalWasClosed" + level, "enemyDiesAfterPortalWasClosedDefault"), World.invariantCultureInfo);
		interiorEnabled = System.Convert.ToBoolean(World.IfUnknown(World.settings, "interiorEnabled" + level, "interiorEnabledDefault"), World.invariantCultureInfo);
		poltergeistsEnabled = System.Convert.ToBoolean(World.IfUnknown(World.settings, "poltergeistsEnabled" + level, "poltergeistsEnabledDefault"), World.invariantCultureInfo);
		settingsChangeOnDreamFinish = System.Convert.ToBoolean(World.IfUnknown(World.settings, "settingsChangeOnDreamFinish" + level, "settingsChangeOnDreamFinishDefault"), World.invariantCultureInfo);
		actualPoltergeistEffectInDarkRoomAlt = System.Convert.ToSingle(World.IfUnknown(World.settings, "poltergeistEffectInDarkRoomAlt" + level, "poltergeistEffectInDarkRoomAltDefault"), World.invariantCultureInfo);
		actualPoltergeistEffectOnLightTurnOnAlt = System.Convert.ToSingle(World.IfUnknown(World.settings, "poltergeistEffectOnLightTurnOnAlt" + level, "poltergeistEffectOnLightTurnOnAltDefault"), World.invariantCultureInfo);
		actualEnemyCaughtHeroEffectAlt = System.Convert.ToSingle(World.IfUnknown(World.settings, "enemyCaughtHeroEffectAlt" + level, "enemyCaughtHeroEffectAltDefault"), World.invariantCultureInfo);
		poltergeistEffectInDarkRoomAltProbability = System.Convert.ToInt32(World.IfUnknown(World.settings, "poltergeistEffectInDarkRoomAltProbability" + level, "poltergeistEffectInDarkRoomAltProbabilityDefault"), World.invariantCultureInfo);
		poltergeistEffectOnLightTurnOnAltProbability = System.Convert.ToInt32(World.IfUnknown(World.settings, "poltergeistEffectOnLightTurnOnAltProbability" + level, "poltergeistEffectOnLightTurnOnAltProbabilityDefault"), World.invariantCultureInfo);
		enemyCaughtHeroEffectAltProbability = System.Convert.ToInt32(World.IfUnknown(World.settings, "enemyCaughtHeroEffectAltProbability" + level, "enemyCaughtHeroEffectAltProbabilityDefault"), World.invariantCultureInfo);
		RoomDoor.transferDoorProbability = System.Convert.ToSingle(World.IfUnknown(World.settings, "transferDoorProbability" + level, "transferDoorProbabilityDefault"), World.invariantCultureInfo) / 100f;

		// more settings
		if(level == 1 && dreamNumber >= 3)
		{
			// From the third visit to level 1, poltergeists are on regardless of settings.
			poltergeistsEnabled = true;
		}

		// A gameVariables value is the visit number at which a feature unlocks. For example,
		// transfer_doors = 4 turns playerAtHome on from dreamNumber 4, but never on level 1.
		if(level != 1 && World.gameVariables["transfer_doors"] <= dreamNumber)
		{
			playerAtHome = true;
		}
		else
		{
			playerAtHome = false;
		}

		// The same unlock rule applies to the girl. StartLevel adds her model and ChangeSettings
		// loads her parameters only when this is true.
		if(level != 1 && World.gameVariables["dashenka"] <= dreamNumber)
		{
			girlDashenkaAvailable = true;
		}
		else
		{
			girlDashenkaAvailable = false;
		}

		// Vacation mode forces poltergeists on, makes every clock repair the light, and fixes the
		// clock bonus at 100.
		if(World.vacationMode)
		{
			poltergeistsEnabled = true;
			clockRepairLightProbability = 1f;
			clockTimeBonusMin = clockTimeBonusMax = 100f;
		}

		// choose level source or make random
		levelVariables = new Dictionary<string, string>();

		// Empty string when the level has no file entry; ParseSource decides whether it can fill
		// Rooms from it.
		string levelFileString = World.IfUnknown(World.settings, "loadLevelFile" + levelIndex, string.Empty, string.Empty);

		bool randomLevel = System.Convert.ToBoolean(World.settings["randomLevel"], World.invariantCultureInfo);

		// A random level, or a level file that fails to parse, leads to a generated house. Only
		// this path calls SetSettingsForLevel. On a parsed level, levelVariables stays empty and
		// the portal and poltergeist statics keep their earlier values.
		if(randomLevel || !HouseBuilder.ParseSource(ref Rooms, levelFileString))
		{
			minRoomsCount = System.Convert.ToInt32(World.IfUnknown(World.settings, "roomsMinCount" + level, "roomsMinCountDefault"), World.invariantCultureInfo);

			// if level restarted then we can reuse a rooms (but we can't use a diary room)
			closedDoorsCount = System.Convert.ToInt32(World.IfUnknown(World.settings, "closedDoorsCount" + level, "closedDoorsCountDefault"), World.invariantCultureInfo);
			int lLevelRoomsCount;
			if(restarted)
			{
				World.logger.WriteLine("Level restarted.");
				// On a restart the house shrinks by one room, but not below the minimum. A 12-room
				// house with a minimum of 8 becomes 11, while an 8-room house stays at 8.
				lLevelRoomsCount = Rooms.Count - 1;
				if(lLevelRoomsCount < minRoomsCount)
					lLevelRoomsCount = minRoomsCount;
				else
					World.logger.WriteLine("Rooms count reduced to " + lLevelRoomsCount.ToString(World.invariantCultureInfo) + ".");
			}
			else
			{
				lLevelRoomsCount = System.Convert.ToInt32(World.IfUnknown(World.settings, "roomsMaxCount" + level, "roomsMaxCountDefault"), World.invariantCultureInfo);
			}

			// Vacation mode uses six rooms and no closed doors.
			if(World.vacationMode)
			{
				lLevelRoomsCount = 6;
				closedDoorsCount = 0;
			}

			// DreamTime adds one to deathsCount each time dawn is reached outside level 1, and
			// each such count adds a room to level 1.
			if(level == 1)
				lLevelRoomsCount += deathsCount;

			// seed of the world
			if(World.debugMode)
				World.logger.WriteLine("House random seed is " + houseSeed[level].ToString(World.invariantCultureInfo) + ".");

			// houseSeed[level] must already be set, which RandomLevel does for every index. The
			// result can hold fewer rooms than requested, as RandomLevel's retries show.
			Rooms = HouseBuilder.BuildHouse (level, lLevelRoomsCount, closedDoorsCount, houseSeed[level]);
			World.logger.WriteLine("Total rooms count is " + Rooms.Count.ToString(World.invariantCultureInfo) + ".");

			World.logger.WriteLine("Random house was created.");

			if(level == 1)
			{
				if(disposableRandomRooms > 0)
				{
					// disposableRandomRooms is the room count saved by ChangeBeforeExitToMap, so
					// this is the number of rooms added since then: 10 before and 12 now gives 2.
					// Zero means nothing was saved, and no rooms count as new.
					startRoomsCount = Rooms.Count - disposableRandomRooms;
				}
				else
				{
					startRoomsCount = 0;
				}

				World.logger.WriteLine("New rooms count is " + startRoomsCount.ToString(World.invariantCultureInfo) + ".");
			}
			else
			{
				startRoomsCount = 0;
			}

			// Cleared again, together with the poltergeist tables, so the two SetSettingsForLevel
			// calls below start from empty containers.
			levelVariables = new Dictionary<string, string>();
			PoltergeistCommon.probabilities = new Dictionary<string, string>();
			PoltergeistCommon.schedule = new Dictionary<string, PoltergeistCommon.Poltergeist>();

			// The default files are applied first and the level's own files second, so per-level
			// keys overwrite defaults in levelVariables and in the statics.
			SetSettingsForLevel("default");
			SetSettingsForLevel(level.ToString(World.invariantCultureInfo));

			// create poltergeists of special type
			if(poltergeistsEnabled)
			{
				// Uses the probabilities and schedule loaded just above.
				PoltergeistCommon.CreatePoltergeistsVariation();
				if(World.debugMode)
					World.logger.WriteLine("Poltergeists are enabled.");
			}
			else
			{
				if(World.debugMode)
					World.logger.WriteLine("Poltergeists are disabled.");
			}

			if(girlDashenkaAvailable)
			{
				Dashenka.LoadParams();
			}
		}

		// Every animated poltergeist type (keyed by interior) starts certain to be activated; playing
		// one sets its chance to poltergeistEffect and raises the others by invisibilityRate.
		PoltergeistChances = new Dictionary<string, float>();
		foreach(KeyValuePair<string, RoomCommon.Properties> pair in RoomCommon.interiors)
		{
			if(pair.Value.Poltergeist.TypeID != string.Empty)
				PoltergeistChances[pair.Value.Poltergeist.TypeID] = 1f;
		}

		// Runs after Rooms has its final content, on both the parsed and the generated path.
		HouseBuilder.randomReachableRoom = HouseBuilder.GetRandomReachableRoom(Rooms);
	}
	
	/// <summary>
	/// Reads the data files for one source ("default" or a level number), flattens them into
	/// "key;value;" strings and hands them to Setup. The poltergeist files are read only when
	/// poltergeists are enabled; the level file is read every time.
	/// </summary>
	private static void SetSettingsForLevel(string source)
	{
		string poltergeistsResult = string.Empty;
		string poltergeists_vResult = string.Empty;
		
		if(poltergeistsEnabled)
		{
			// poltergeists settings
			Dictionary<string, string> poltergeists = new Dictionary<string, string>();

			if(World.ReadFile("poltergeists/ptg_simple_" + source, poltergeists))
			{
				foreach(KeyValuePair<string, string> pair in poltergeists)
				{
					// Flattened to text because Setup and PoltergeistCommon.SetProbabilities take
					// strings.
					poltergeistsResult += pair.Key + ";" + pair.Value + ";";
				}
			}
			
			Dictionary<string, string> poltergeists_v = new Dictionary<string, string>();
			
			if(World.ReadFile("poltergeists/poltergeists_" + source, poltergeists_v))
			{
				foreach(KeyValuePair<string, string> pair in poltergeists_v)
				{
					poltergeists_vResult += pair.Key + ";" + pair.Value + ";";
				}
				
				// settings for move enemy
				string testVar = string.Empty;

				// Each value is assigned only if its key is present. A key missing from the
				// level's file leaves the value from the default file, or from an earlier level.
				if(poltergeists_v.TryGetValue("poltergeist_hero_movement_check_time", out testVar))
				{
					PoltergeistBase.checkTime = System.Convert.ToSingle(testVar, World.invariantCultureInfo);
				}
				
				if(poltergeists_v.TryGetValue("poltergeist_hero_fade_time", out testVar))
				{
					PoltergeistBase.disappearTimeMax = System.Convert.ToSingle(testVar, World.invariantCultureInfo);
				}
				
				// Fixed at 20 rather than read from a file.
				PoltergeistBase.poltergeistNoMovableEntryDelay = 20f;
				
				// settings for ball poltergeist
				if(poltergeists_v.TryGetValue("ball_poltergeist_distance_from_hero", out testVar))
				{
					PoltergeistBall.distanceFromHero = System.Convert.ToSingle(testVar, World.invariantCultureInfo);
				}
				
				if(poltergeists_v.TryGetValue("ball_poltergeist_default_fade_time", out testVar))
				{
					PoltergeistBall.disappearTime = System.Convert.ToSingle(testVar, World.invariantCultureInfo);
				}
				
				if(poltergeists_v.TryGetValue("ball_poltergeist_life_time", out testVar))
				{
					PoltergeistBall.ballDisappearTime = System.Convert.ToSingle(testVar, World.invariantCultureInfo);
				}
				
				if(poltergeists_v.TryGetValue("ball_poltergeist_stop_time", out testVar))
				{
					PoltergeistBall.ballStopTime = System.Convert.ToSingle(testVar, World.invariantCultureInfo);
				}
				
				// settings for static poltergeist
				if(poltergeists_v.TryGetValue("static_poltergeist_distance_from_hero", out testVar))
				{
					PoltergeistStatic.distanceFromHero = System.Convert.ToSingle(testVar, World.invariantCultureInfo);
				}
				
				if(poltergeists_v.TryGetValue("static_poltergeist_default_fade_time", out testVar))
				{
					PoltergeistStatic.defaultFadeTime = System.Convert.ToSingle(testVar, World.invariantCultureInfo);
				}
				
				if(poltergeists_v.TryGetValue("static_poltergeist_life_time", out testVar))
				{
					PoltergeistStatic.lifeTime = System.Convert.ToSingle(testVar, World.invariantCultureInfo);
				}
			}
		}
		
		// level settings
		string levelResult = string.Empty;
		
		{
			Dictionary<string, string> level = new Dictionary<string, string>();
			if(World.ReadFile("levels/level_" + source, level))
			{
				foreach(KeyValuePair<string, string> pair in level)
				{
					if(pair.Key == "season")
					{
						// An unrecognised season name falls back to "0", which Setup turns into
						// spring.
						string seasonName = "0";
						if(pair.Value == "spring")
						{
							seasonName = "0";
						}
						else if(pair.Value == "summer")
						{
							seasonName = "1";
						}
						else if(pair.Value == "autumn")
						{
							seasonName = "2";
						}
						else if(pair.Value == "winter")
						{
							seasonName = "3";
						}
						
						levelResult += pair.Key + ";" + seasonName + ";";
					}
					else
					{
						levelResult += pair.Key + ";" + pair.Value + ";";
					}
				}
			}
		}

		// The poltergeist value pairs are appended to the level pairs, so Setup also stores them
		// in levelVariables. The simple poltergeist pairs go separately as Setup's second
		// argument.
		levelResult += poltergeists_vResult;
		
		Setup (levelResult, poltergeistsResult);
	}

	/// <summary>
	/// Full entry into the house state. It builds the HUD and the hidden template models, starts
	/// the level, then adds the models that depend on flags set during the start. Any exception
	/// sends the game back to the main menu after cleanup.
	/// </summary>
	public static void StartLevel()
	{
		try
		{
			if(World.paused)
				World.Resume(1f);

			RenderSettings.fog = false;
			RenderSettings.ambientLight = World.ambientLight;

			HouseParent = new GameObject("HUD");
			hud = HouseParent.AddComponent<HUD>();
			hud.TransitionToHouse(true);

			// find originals
			Originals = new GameObject ("Originals");
			tOriginals = Originals.transform;
			// Templates placed under this inactive parent are not shown; copies such as the dawn
			// curtain are reparented elsewhere.
			Originals.SetActive (false);

			// A new table on each entry, so AddModel loads every template again after PreClean has
			// destroyed the old Originals.
			Models = new Dictionary<string, GameObject>();

			// Level 1 uses a different pair of wake-up models from the other levels.
			if(level == 1)
			{
				AddModel ("hero_wake_up_lay", "Personage/Hero/hero_wake_up_lay");
				AddModel ("hero_wake_up_sit", "Personage/Hero/hero_wake_up_sit");
			}
			else
			{
				AddModel ("hero_wake_up_lay", "Personage/Hero/hero_wake_up_lay2");
				AddModel ("hero_wake_up_sit", "Personage/Hero/hero_wake_up_sit2");
			}
			AddModel ("hero_wake_up_sneakers", "Personage/Hero/hero_wake_up_sneakers");
			
			AddModel ("hero_repair_light", "Personage/Hero/hero_repair");
			AddModel ("hero_open_door", "Personage/Hero/hero_open_door");

			AddModel ("hero_hide_stand", "Personage/Hero/HeroHideStandPrefab");
			AddModel ("hero_hide_sit", "Personage/Hero/HeroHideSitPrefab");

			AddModel ("light_sparks", "ParticleSystems/Sparks");
			AddModel ("clock", "House/Clock/clock2");
			AddModel ("clock_selection", "House/Clock/clock2_sel");
			AddModel ("portal", "Portals/BreachPrefab");
			AddModel ("portal_smoke", "ParticleSystems/PortalSmoke");
			AddModel ("fear_eye", "FearEye/eye_of_fear");

			AddModel ("dawn", "Outdoors/dawn/enviroment_down");

			// Must run before the blocks below, because it calls ChangeSettings, which sets
			// girlDashenkaAvailable and poltergeistsEnabled.
			StartLevel (level);

			if(girlDashenkaAvailable)
			{
				AddModel ("dashenka", "Personage/Dashenka/dashenka");
			}
			
			if(poltergeistsEnabled)
			{
				// Each poltergeist model is loaded only once its gameVariables threshold is
				// reached; for example, hive = 5 first loads it on dreamNumber 5.
				if(World.gameVariables["box_man"] <= dreamNumber)
				{
					AddModel ("box_man", "Poltergeists/BoxMan/pugalka_yashik");
				}
				if(World.gameVariables["hive"] <= dreamNumber)
				{
					AddModel ("hive", "Poltergeists/Hive/pugalka_uley");
				}
				if(World.gameVariables["leaves_branches_ball_big"] <= dreamNumber)
				{
					AddModel ("leaves_branches_ball_big", "Poltergeists/LeavesBranchesBall/pugalka_ball_big");
				}
				if(World.gameVariables["leaves_branches_ball_small"] <= dreamNumber)
				{
					AddModel ("leaves_branches_ball_small", "Poltergeists/LeavesBranchesBall/pugalka_ball_small");
				}
				if(World.gameVariables["leaves_face"] <= dreamNumber)
				{
					AddModel ("leaves_face", "Poltergeists/LeavesFace/pugalka_face");
				}
				if(World.gameVariables["leaves_man_1"] <= dreamNumber)
				{
					AddModel ("leaves_man_1", "Poltergeists/LeavesMan/pugalka_someone1");
				}
				if(World.gameVariables["leaves_man_2"] <= dreamNumber)
				{
					AddModel ("leaves_man_2", "Poltergeists/LeavesMan/pugalka_someone2");
				}
				if(World.gameVariables["leaves_man_3"] <= dreamNumber)
				{
					AddModel ("leaves_man_3", "Poltergeists/LeavesMan/pugalka_someone3");
				}
				if(World.gameVariables["leaves_man_4"] <= dreamNumber)
				{
					AddModel ("leaves_man_4", "Poltergeists/LeavesMan/pugalka_someone4");
				}
				if(World.gameVariables["leaves_man_5"] <= dreamNumber)
				{
					AddModel ("leaves_man_5", "Poltergeists/LeavesMan/pugalka_someone5");
				}
				if(World.gameVariables["masks"] <= dreamNumber)
				{
					AddModel ("masks", "Poltergeists/Masks/pugalka_mask");
				}
				if(World.gameVariables["sack_man"] <= dreamNumber)
				{
					AddModel ("sack_man", "Poltergeists/SackMan/pugalki_sack");
				}
				if(World.gameVariables["spider_ptg"] <= dreamNumber)
				{
					AddModel ("spider_ptg", "Poltergeists/Spider/pugalka_spider");
				}
			}
		}
		catch(Exception e)
		{
			World.logger.WriteLine("EXCEPTION: an error occured while trying to switch on HOUSE state.");
			World.logger.WriteLine("Message: " + e.Message);
			
			// On failure, the preload flag is cleared, the house objects and the hero are
			// destroyed, and the game resumes and goes to the main menu.
			World.housePreload = false;
			
			PreClean();
			UnityEngine.Object.Destroy (World.HERO_OBJECT);
			World.Resume(-1f);
			World.GoToMainMenu();
		}
	}

	/// <summary>
	/// Builds and starts one level inside an HUD and template set that already exist: settings,
	/// scenery, house mesh, ground, light, actor parents, hero, camera and the opening timed
	/// events, ending with an autosave. SwitchNextLevel calls it directly for restarts, skipping
	/// the setup done by the public overload.
	/// </summary>
	private static void StartLevel(int pHouseIndex)
	{
		try
		{
			World.housePreload = true;

			World.prologueMode = false;
			World.preDreamMode = false;

			// Level 1 resumes the night where ChangeBeforeExitToMap saved it; every other level
			// starts at 0.
			if(level == 1)
				dawnTimeReversed = dawnTime;
			else
				dawnTimeReversed = 0f;

			// A visit is counted only on a fresh entry to level 1, not on a restart or a return
			// from a dream. Many thresholds below compare against this count.
			if(level == 1 && !restarted && !backAfterDream)
				dreamNumber ++;
			
			// Loads the settings and fills Rooms; the rest of this method depends on both.
			ChangeSettings(pHouseIndex);

			levelTimeSpeed = levelTimeSpeedUsual;

			World.gameState = World.States.HOUSE;
			World.logger.WriteLine("WORLD switched on HOUSE.");

			if(Environment == null || backAfterDream)
			{
				ChangeEnvironment(levelSeason);
			}

			// Roof segments are computed from Rooms and passed to the house builder. tEnvironment
			// becomes the parent of everything created below, so destroying HOUSE_OBJECT in
			// PreClean also destroys those children.
			levelSegments = HouseBuilder.GetRoofSegments(Rooms);
			HOUSE_OBJECT = HouseBuilder.GetHouse(Rooms, levelSegments);
			tEnvironment = HOUSE_OBJECT.transform;

			// draw ground
			GameObject groundSide = new GameObject("GroundSide");

			// Both ground meshes are parented to the house so they go with it, and their shadows
			// are switched off like the scenery's.
			groundSide.transform.parent = tEnvironment;
			GroundSidePlanes groundSidePlanes = groundSide.AddComponent<GroundSidePlanes>();
			groundSidePlanes.SetMesh(Rooms, false);
			groundSide.renderer.receiveShadows = false;
			groundSide.renderer.castShadows = false;
			
			GameObject ground = new GameObject("GroundTop");

			ground.transform.parent = tEnvironment;
			GroundTopPlanes groundTop = ground.AddComponent<GroundTopPlanes>();
			groundTop.SetMesh(Rooms, false);
			ground.renderer.receiveShadows = false;
			ground.renderer.castShadows = false;
			
			// set day-night shader variables
			GameObject go = new GameObject("Directional Light");
			dayLightTransform = go.transform;
			dayLightTransform.parent = tEnvironment;
			dayLightTransform.position = new Vector3(0f, 28.51505f, -19.75331f);
			
			Vector3 angle = new Vector3(54.23063f, 186.4083f, 145.5269f);
			dayLightTransform.eulerAngles = angle;
			dayLightAngles = angle;
			
			// The transform is left at this second rotation; the two rotations are kept in
			// dayLightAngles and dayLightAngles2.
			angle = new Vector3(50.32423f, 8.589065f, 334.9316f);
			dayLightTransform.eulerAngles = angle;
			dayLightAngles2 = angle;
			
			// day-night alpha effect
			dayLight = go.AddComponent<Light>();
			dayLight.type = LightType.Directional;
			
			// The initial colour (5, 17, 22 out of 255) and intensity 0.5 are also kept in the
			// static start fields.
			Color color = new Color(5f/255f, 17f/255f, 22f/255f);
			dayLight.color = color;
			dayLightStartColor = color;
			
			float startIntensity = 0.5f;
			dayLight.intensity = startIntensity;
			dayLightStartIntensity = startIntensity;

			Sounds.createContent();

			// Each actor kind gets a fresh list and a parent object under the house, so a new
			// level starts with no enemies, portals or poltergeists carried over.
			GameObject enemiesParent = new GameObject("Enemies");
			EnemyCommon.root = enemiesParent.transform;
			EnemyCommon.root.parent = tEnvironment;
			EnemyCommon.enemies = new List<EnemyBase>();

			// create portals parent
			GameObject portalsParent = new GameObject("Portals");
			PortalCommon.portals = portalsParent.transform;
			PortalCommon.portals.parent = tEnvironment;
			PortalCommon.portalsArray = new List<Portal>();

			// The animated poltergeist times start at -1000 and the nearest portal time at
			// float.MaxValue, values far outside any real level time.
			PoltergeistCommon.animatedPoltergeistWasCreated = false;
			PoltergeistCommon.animatedPoltergeistCount = 0;
			PoltergeistCommon.animatedPoltergeistStartTime = PoltergeistCommon.animatedPoltergeistEndTime = -1000f;
			PoltergeistCommon.nearestPortalTime = float.MaxValue;

			// create poltergeists parent
			GameObject poltergeistsParent = new GameObject("Poltergeists");
			PoltergeistCommon.poltergeistsParent = poltergeistsParent.transform;
			PoltergeistCommon.poltergeistsParent.parent = tEnvironment;
			PoltergeistCommon.poltergeists = new List<PoltergeistBase>();
			
			// -1 is not a valid room index, so no room is marked here.
			PoltergeistCommon.brokenLightRoom = -1;
			PoltergeistCommon.lastOccurrenceTime = 0f;

			// corridor and enemies move settings
			float levelProcess = (dreamNumber-1) * 1f / Corridor.portalToCorridorProbabilityCount;
			// Progress is linear over visits, and multiplying by 1f makes the division floating
			// point. With portalToCorridorProbabilityCount = 10, dreamNumber 6 gives 0.5, halfway
			// between the begin and end values for both the portal-to-corridor chance and the
			// enemy speed. There is no clamp here, so visits past count + 1 go beyond the end
			// values.
			Corridor.portalToCorridorProbability = Corridor.portalToCorridorProbabilityBegin + (Corridor.portalToCorridorProbabilityEnd - Corridor.portalToCorridorProbabilityBegin) * levelProcess;
			EnemyCommon.enemyMoveSpeed = EnemyCommon.enemyMinMoveSpeed + (EnemyCommon.enemyMaxMoveSpeed - EnemyCommon.enemyMinMoveSpeed) * levelProcess;

			PortalCommon.SetPortals();

			// The hero is created on the first entry and only reset on later ones.
			if(World.HERO_OBJECT == null)
			{
				World.LOAD_HERO();
			}
			else
			{
				World.hero.ResetParams(Hero.Locations.HOUSE);
			}

			hud.SetViewModeForMainMenu();
			RoomLight.SetLightToRoom(0, Room.LightStates.ON);

			// Delay in seconds before the first zoom phrase; each phrase that starts pushes the
			// next one back by 3 seconds.
			float sideTimerEvent = 3f;
			if(level == 1)
			{
				// On level 1 the last room gets a clock when rooms were added since the last exit,
				// or on the first visit. On the first visit its light is also turned on.
				if(startRoomsCount > 0 || dreamNumber == 1)
				{
					int secretRoomIndex = Rooms.Count - 1;
					Rooms[secretRoomIndex].CreateClock (secretRoomIndex, 1f);

					if(dreamNumber == 1)
					{
						RoomLight.SetLightToRoom(secretRoomIndex, Room.LightStates.ON);
					}
				}
			}

			World.gameCamera.AssignForHouse();

			TimeEvent.NextLevel();

			if (girlDashenkaAvailable)
			{
				Dashenka.CreatePoint();
			}

			RoomLight.wasAlwaysLight = false;

			if(World.vacationMode)
			{
				RoomLight.wasAlwaysLight = true;
			}

			// Events for a fresh visit to level 1 only, not after a restart.
			if(!restarted && level == 1)
			{
				if(World.debugMode)
					World.logger.WriteLine("Hero visits home for the " + dreamNumber.ToString(World.invariantCultureInfo) + " time.");

				if(dreamNumber == 1 && !World.vacationMode)
				{
					TimeEvent.Start(TimeEvent.EventTypes.MOVIE, "hard_work", 0f, false, false);
				}

				// From visit Midera.appearsAfterVisitHomeCount on, Midera is created here, and the
				// room_added zoom below targets a zoomed-out view instead of the new room.
				if(dreamNumber >= Midera.appearsAfterVisitHomeCount)
				{
					Midera.Create(0);
				}

				// The diary is enabled and its movie started on exactly the third visit.
				if(dreamNumber == 3)
				{
					Diary.isEnabled = true;

					if(!World.vacationMode)
					{
						TimeEvent.Start(TimeEvent.EventTypes.MOVIE, "lost_diary", 0f, false, false);
					}

					if(World.debugMode)
						World.logger.WriteLine("DIARY is enabled.");
				}

				if(startRoomsCount > 0)
				{
					int secretRoomIndex = Rooms.Count - 1;

					Vector3 pos;
					if(dreamNumber < Midera.appearsAfterVisitHomeCount)
					{
						pos = new Vector3(Rooms[secretRoomIndex].WorldPositionX + Rooms[secretRoomIndex].GetRoomLength()/2f, Rooms[secretRoomIndex].floor*HouseBuilder.FloorHeight+GameCamera.FocusOffsetY, GameCamera.StartPosZ);
					}
					else
					{
						pos = new Vector3(0f, GameCamera.ZoomedOutPosY, GameCamera.ZoomedOutPosZ);
					}
					// Only a started event pushes the next phrase, so "main_door_opened" follows
					// "room_added" at 6 seconds instead of 3.
					if(TimeEvent.Start(TimeEvent.EventTypes.PHRASE_ZOOM, "room_added", sideTimerEvent, pos, false))
						sideTimerEvent += 3f;
				}
			}

			// Then the camera flies to the front door, which opens for the night (GameCamera.MoveTo): the way out of home.
			if(level == 1)
				TimeEvent.Start(TimeEvent.EventTypes.PHRASE_ZOOM, "main_door_opened", sideTimerEvent, new Vector3(Rooms[HouseBuilder.finalDoorRoom].WorldPositionX, Rooms[HouseBuilder.finalDoorRoom].floor*HouseBuilder.FloorHeight+GameCamera.FocusOffsetY, GameCamera.StartPosZ), false);

			if(!World.vacationMode)
			{
				// On other levels the Midera wake phrase plays once Midera has appeared and
				// first_phrase_on_midera_wake_played is still false, and this sets the flag.
				// Otherwise a hero marked dead gets the death phrase and the mark is cleared, and
				// anyone else gets the normal wake phrase.
				if(!TimeEvent.first_phrase_on_midera_wake_played && level != 1 && dreamNumber >= Midera.appearsAfterVisitHomeCount)
				{
					TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "wake_midera", 3f, false, false);
					TimeEvent.first_phrase_on_midera_wake_played = true;
				}
				else if(World.hero.isDead)
				{
					TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "dead_wake", 3f, false, false);
					World.hero.isDead = false;
				}
				else
				{
					TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "wake", 3f, false, false);
				}
			}

			World.logger.WriteLine("Level " + level.ToString(World.invariantCultureInfo) + " started.");

			// The level clock starts only now, so timed events count from the finished scene.
			levelTime = 0f;

			// No autosave when returning from a dream.
			if(!backAfterDream)
			{
				Autosave.Save();
			}
		}
		catch(Exception e)
		{
			World.logger.WriteLine("EXCEPTION: an error occured while trying to load and start level " + pHouseIndex.ToString(World.invariantCultureInfo) + ".");
			World.logger.WriteLine("Message: " + e.Message);
			
			World.housePreload = false;
			
			PreClean();
			UnityEngine.Object.Destroy (World.HERO_OBJECT);
			World.Resume(-1f);
			World.GoToMainMenu();
		}
	}

	/// <summary>
	/// Advances the house state by Time.deltaTime: the level clock and timed events, the night
	/// clock, vacation shortcuts, enemy and poltergeist visibility, doors, poltergeists, Dashenka
	/// and ambient sounds.
	/// </summary>
	public static void Update()
	{
		levelTime += Time.deltaTime;

		// Midera moves on its own only outside level 1.
		if(level != 1)
			Midera.MoveMidera(Midera.movementRateInOtherHouse);

		TimeEvent.Update(levelTime);

		// The night clock runs while dawnTimeReversed is in [0, 1) and stops once DreamTime clamps
		// it to 1. Both flags are false so no clock sound or log line is produced each frame. With
		// levelTimeSpeed 1, a 0.02 s frame adds 0.02 / 100 = 0.0002, so a full night takes 100
		// seconds.
		if(dawnTimeReversed >= 0f && dawnTimeReversed < 1f)
		{
			DreamTime(levelTimeSpeed * Time.deltaTime, false, false);
		}

		if(World.vacationMode)
		{
			// In vacation mode with shortcuts allowed, pressing F or C arms timeJump. Releasing F
			// then darkens the screen toward the forest and releasing C toward the corridor, and
			// either release disarms it.
			if(World.timeJump)
			{
				if(Input.GetKeyUp(KeyCode.F))
				{
					World.timeJump = false;
					ScreenDarken.DarkenScreen(ScreenDarken.Actions.GO_TO_FOREST);
				}
				if(Input.GetKeyUp(KeyCode.C))
				{
					World.timeJump = false;
					ScreenDarken.DarkenScreen(ScreenDarken.Actions.GO_TO_CORRIDOR);
				}
			}
			else if(World.allowShortcuts)
			{
				if(Input.GetKeyDown(KeyCode.F) || Input.GetKeyDown(KeyCode.C))
				{
					World.timeJump = true;
				}
			}
		}

		// Enemy and leaf-ball visibility are recomputed from room light and camera zoom.
		if(level > 0)
		{
			UpdateCorridorSettings();
		}

		RoomDoor.Update ();

		if(poltergeistsEnabled)
			PoltergeistCommon.Update();
		
		if(girlDashenkaAvailable && Dashenka == null)
			Dashenka.UpdateDashenka();

		// On other levels with enemies present, the ambient sound depends on whether Midera has
		// appeared yet, and its name carries World.buildVersion.
		if(level != 1 && EnemyCommon.enemies.Count > 0)
		{
			if(dreamNumber < Midera.appearsAfterVisitHomeCount)
			{
				// default midera ambient sound is on its place
				Sounds.PlayAmbient("before_midera_"+World.buildVersion, true);
				
			}
			else
			{
				// default midera ambient sound is switching to level ambient
				Sounds.PlayAmbient("after_midera_"+World.buildVersion, true);
			}
		}
		
		// wind in the house
		if(!World.paused)
			Sounds.PlayKnockKnock();

		// clock sound in the first level room
		if(level == 1 && Rooms[HouseBuilder.finalDoorRoom].final_door_state == 0)
			Sounds.PlayClock();
	}

	/// <summary>
	/// Moves the night clock by timeAddition percent of the night; positive values bring dawn
	/// closer and negative ones push it back. Reaching 1 ends the night (a movie on level 1,
	/// otherwise the dawn transition to level 1), and reaching 0 restarts the level. The flags
	/// switch the clock sound and the log line with its vignette.
	/// </summary>
	public static void DreamTime(float timeAddition, bool changeClockSound = true, bool sayAboutTime = true)
	{
		// A zero change is ignored, so no sound plays and no log line is written.
		if(timeAddition == 0f)
			return;

		// The unscaled request is kept so the clock sound can follow its sign.
		float tempDawnTimeReversed = timeAddition;

		float sendTemp = dawnTimeReversed;

		// The input is in percent: +25 moves dawnTimeReversed from 0.5 to 0.75.
		timeAddition /= 100f;
		dawnTimeReversed += timeAddition;

		if(sayAboutTime)
			World.logger.WriteLine("Time before the dawn has changed: " + (Mathf.Round(dawnTimeReversed * 100f) / 100f).ToString(World.invariantCultureInfo));

		if(dawnTimeReversed >= 1f)
		{
			dawnTimeReversed = 1f;
			// timeAddition becomes the part that fit: from 0.9 with +0.25, it is 0.1.
			timeAddition = 1f - sendTemp;

			World.logger.WriteLine("Hero survived to sunrise.");

			// On level 1 the ending depends on whether every dream has been seen: the exit movie
			// or the stay-in-house movie, each with its achievement.
			if(level == 1)
			{
				// change to next
				if(Dream.seenCount >= Dream.dreamsCount)
				{
					Movie.Play(Movie.SceneNames.MEET_GIRL, false);
					Achievements.UnlockAchievement("FINAL_EXIT");
				}
				else
				{
					Movie.Play(Movie.SceneNames.STAY_IN_HOUSE, false);
					Achievements.UnlockAchievement("FINAL_STAY");
				}
			}
			else
			{
				// Dawn on another level sends the game to level 1 and raises deathsCount, which
				// adds a room to level 1 on its next build.
				nextLevel = 1;

				deathsCount++;

				GoToNextLevel();
			}
		}
		else if(dawnTimeReversed <= 0f)
		{
			dawnTimeReversed = 0f;
			timeAddition = sendTemp;

			// Falling asleep reloads the same level through the screen fade, with the HUD hidden
			// first.
			nextLevel = level;
			World.logger.WriteLine("Hero has fallen asleep again.");

			World.hero.HandleGhostCatch();

			hud.viewState = HUD.ViewTypes.NOTHING;

			ScreenDarken.DarkenScreen(ScreenDarken.Actions.RESTART_LEVEL_TIMELINE);
		}

		// A negative change starts the HUD vignette when logging is on. A change of 0.17 or more
		// (17 percent of the night) gives strength 1, and a smaller one gives 0.3.
		if(timeAddition < 0f)
		{
			if(sayAboutTime)
			{
				float lColor;
				if(Mathf.Abs(timeAddition) >= 0.17f)
					lColor = 1f;
				else
					lColor = 0.3f;

				hud.StartHydroVignetteChange(lColor);
			}
		}

		// The clock sound follows the requested direction. Forward plays ticking, backward with
		// time left plays the low rewind, and backward down to zero plays a random rewind sound.
		if(changeClockSound)
		{
			if(tempDawnTimeReversed > 0f)
			{
				Sounds.play(Sounds.ambientAudioSource, Sounds.sounds["ticking_clock"], -1f, true);
			}
			else if(dawnTimeReversed > 0f)
			{
				Sounds.play(Sounds.ambientAudioSource, Sounds.sounds["clock_back_low"], -1f, true);
			}
			else
			{
				Sounds.play(Sounds.ambientAudioSource, Sounds.getRandomSound("clock_back"), -1f, true);
			}
		}
	}

	/// <summary>
	/// Starts the sunrise sequence. The camera moves to the zoomed-out view, sounds are paused, the
	/// hero is set up for dawn, hints are removed, and a transparent copy of the dawn template is
	/// placed below the scene. UpdateDawn then animates the copy.
	/// </summary>
	private static void GoToNextLevel()
	{
		World.gameCamera.MoveTo(0f, GameCamera.ZoomedOutPosY, GameCamera.ZoomedOutPosZ, 2f, true, 0f, string.Empty);

		Sounds.pauseAllSources ();
		World.hero.InitializeDawn ();
		hud.DeleteHints ();

		// 8 seconds with the current constants: the longest phase (6) plus DAWN_LINE_TIME (2), so
		// the view holds for 2 seconds after the curtain stops.
		dawnPaperEndTime = Mathf.Max(new float[]{DAWN_PAPER_FADEIN, DAWN_PAPER_FADEOUT, DAWN_LINE_TIME})+DAWN_LINE_TIME;
		dawnPaperTime = dawnTimer = 0;

		// Timing uses real time from here on, so Time.timeScale does not affect it.
		realTimeCoefficient = Time.realtimeSinceStartup;

		// The curtain starts dawnPaperDepth (60) units below and 450 units away along z.
		GameObject go = UnityEngine.Object.Instantiate(Models["dawn"], new Vector3(0f, -dawnPaperDepth, 450f), World.identity) as GameObject;
		curtainTransform = go.transform;
		curtainTransform.parent = tEnvironment;

		dawnPaperRenderer = go.renderer;
		// Alpha 0 keeps the curtain invisible until UpdateDawn raises it.
		dawnPaperRenderer.material.color = new Color(dawnPaperRenderer.material.color.r, dawnPaperRenderer.material.color.g, dawnPaperRenderer.material.color.b, 0f);

		Sounds.play(Sounds.radioEffectsAudioSource, Sounds.sounds["sunrise"], false, true, -1f, true);

		World.gameState = World.States.DAWN;
	}

	/// <summary>
	/// Each call measures the real seconds since the previous call and advances two timers. Alpha
	/// grows by 1/6 per second for 6 seconds, and the curtain rises from -60 at 10 units per
	/// second, reaching 0 after 6 seconds. The last step is not clamped, so a long frame can carry
	/// alpha a little past 1 and the height past 0.
	/// </summary>
	public static void UpdateDawn()
	{
		if(dawnPaperEndTime > 0f)
		{
			float rTime = Time.realtimeSinceStartup - realTimeCoefficient;
			realTimeCoefficient = Time.realtimeSinceStartup;
			dawnPaperEndTime -= rTime;

			if (dawnPaperTime < DAWN_PAPER_FADEIN)
			{
				dawnPaperTime += rTime;

				float colorA = dawnPaperTime * dawnPaperFadeRate;
				dawnPaperRenderer.material.color = new Color(dawnPaperRenderer.material.color.r, dawnPaperRenderer.material.color.g, dawnPaperRenderer.material.color.b, colorA);
			}
			if (dawnTimer < DAWN_PAPER_FADEOUT)
			{
				dawnTimer += rTime;

				// For example, after 3 seconds: 3 * 10 - 60 = -30.
				float localY = dawnTimer * dawnPaperSpeed - dawnPaperDepth;

				curtainTransform.position = new Vector3(curtainTransform.position.x, localY, curtainTransform.position.z);
			}
		}
		else
		{
			// ScreenDarken.IsStarted is checked so the transition is only requested once and is
			// not restarted on every frame after the timer runs out.
			if(!ScreenDarken.IsStarted)
				ScreenDarken.DarkenScreen(ScreenDarken.Actions.NEXT_LEVEL_DIARY);
		}
	}

	/// <summary>
	/// Records how the next level should start and moves the game into CHANGE_LEVEL. backFromDream
	/// selects the restart path. afterDream destroys the hero and calls World.RestartLevel; without
	/// it, sounds are stopped and unused assets unloaded instead.
	/// </summary>
	public static void Restart(bool backFromDream = false, bool afterDream = false)
	{
		if(backFromDream)
			World.logger.WriteLine("Restart level " + nextLevel.ToString(World.invariantCultureInfo) + ".");
		else
			World.logger.WriteLine("Go to level " + nextLevel.ToString(World.invariantCultureInfo) + ".");

		restarted = backFromDream;
		backAfterDream = afterDream;

		if(afterDream)
		{
			UnityEngine.Object.Destroy(World.HERO_OBJECT);
			World.RestartLevel(false);
		}
		else
		{
			Sounds.stopAllSources ();
			Resources.UnloadUnusedAssets ();
		}

		// Makes the next SwitchNextLevel call do nothing but clear this flag.
		switching = true;
		World.gameState = World.States.CHANGE_LEVEL;
	}

	/// <summary>
	/// Carries out the change requested by Restart, one call late, because the first call only
	/// clears switching. The level advances to nextLevel unless the player is returning from a
	/// dream. A restart reuses the HUD and templates through the private StartLevel; otherwise the
	/// public StartLevel rebuilds them.
	/// </summary>
	public static void SwitchNextLevel()
	{
		if(switching)
		{
			switching = false;
			return;
		}

		if(!backAfterDream)
		{
			previous_level = level;
			level = nextLevel;
		}

		if(restarted)
		{
			StartLevel(level);
		}
		else
		{
			StartLevel();
		}
	}

	/// <summary>
	/// Sets enemy invisibility from room light and zoom. In a dark room it is 1 at zoom 0, the
	/// value from CalculateCorridorInvisibility below invisibilityZoomRate, and 0 beyond, except
	/// while the hero hides in that room. In a lit room it is 0. Leaf-ball poltergeists are faded
	/// to visibility 0 in lit rooms and 1 in dark ones.
	/// </summary>
	private static void UpdateCorridorSettings()
	{
		for (int i=0; i<EnemyCommon.enemies.Count; i++)
		{
			// Enemies without a model are skipped.
			if(EnemyCommon.enemies[i].model != null)
			{
				if(Rooms[EnemyCommon.enemies[i].CurrentLocationID].LightState != Room.LightStates.ON)
				{
					// While the hero hides in the enemy's dark room, the enemy's value is left as
					// it is.
					if(!(EnemyCommon.enemies[i].CurrentLocationID == World.hero.CurrentLocationID && World.hero.IsHiding))
					{
						// Each branch calls SetInvisibility only when the stored value differs
						// from its target.
						if(World.gameCamera.zoomValue == 0f && EnemyCommon.enemies[i].invisibility != 1f)
						{
							EnemyCommon.enemies[i].SetInvisibility(Visibility.Layers.LAYER_WORLD, 1f, 1f);
						}
						else if(World.gameCamera.zoomValue < invisibilityZoomRate)
						{
							float checkInvisbility = CalculateCorridorInvisibility();

							if(EnemyCommon.enemies[i].invisibility != checkInvisbility)
								EnemyCommon.enemies[i].SetInvisibility(Visibility.Layers.LAYER_WORLD, checkInvisbility, 1f);
						}
						else if(EnemyCommon.enemies[i].invisibility != 0f)
						{
							EnemyCommon.enemies[i].SetInvisibility(Visibility.Layers.LAYER_WORLD, 0f, 1f);
						}
					}
				}
				
				if(Rooms[EnemyCommon.enemies[i].CurrentLocationID].LightState == Room.LightStates.ON)
				{
					// Here SetInvisibility is skipped only while a change is running and the value
					// already reads 0.
					if(EnemyCommon.enemies[i].state != Visibility.VisibilityStates.CHANGE || EnemyCommon.enemies[i].invisibility != 0f)	// keep in mind last change!
					{
						EnemyCommon.enemies[i].SetInvisibility(Visibility.Layers.LAYER_WORLD, 0f, 1f);
					}
				}
			}
		}

		for (int i=0; i<PoltergeistCommon.poltergeists.Count; i++)
		{
			if(PoltergeistCommon.poltergeists[i].type == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_SMALL || PoltergeistCommon.poltergeists[i].type == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_BIG)
			{
				if(Rooms[PoltergeistCommon.poltergeists[i].CurrentLocationID].LightState == Room.LightStates.ON)
				{
					// A fade starts only when no change is running and the value is not already at
					// its target, using PoltergeistBase.disappearTimeMax as the duration.
					if(PoltergeistCommon.poltergeists[i].state != Visibility.VisibilityStates.CHANGE && PoltergeistCommon.poltergeists[i].visibility != 0f)	// keep in mind last change!
						PoltergeistCommon.poltergeists[i].FadeTo(Visibility.Layers.LAYER_WORLD, 0f, PoltergeistBase.disappearTimeMax);
				}
				else
				{
					if(PoltergeistCommon.poltergeists[i].state != Visibility.VisibilityStates.CHANGE && PoltergeistCommon.poltergeists[i].visibility != 1f)	// keep in mind last change!
						PoltergeistCommon.poltergeists[i].FadeTo(Visibility.Layers.LAYER_WORLD, 1f, PoltergeistBase.disappearTimeMax);
				}
			}
		}
	}

	/// <summary>
	/// Maps camera zoom to enemy invisibility: zoom / invisibilityZoomRate, capped at 1, then
	/// inverted. With a rate of 0.5, zoom 0.25 gives 1 - 0.5 = 0.5, zoom 0 gives 1, and zoom 0.5 or
	/// more gives 0.
	/// </summary>
	public static float CalculateCorridorInvisibility()
	{
		float result = World.gameCamera.zoomValue / invisibilityZoomRate;

		if(result > 1f)
			result = 1f;

		result = 1f - result;
		
		return result;
	}
	
	/// <summary>
	/// Stores the room count, which ChangeSettings later compares on level 1 to count added rooms,
	/// and the night progress, which StartLevel restores on level 1.
	/// </summary>
	public static void ChangeBeforeExitToMap()
	{
		disposableRandomRooms = Rooms.Count;
		dawnTime = dawnTimeReversed;
	}

	/// <summary>
	/// Picks the next level: 1 with probability firstProb, otherwise a random level from 2 up whose
	/// visit window contains dreamNumber. A single candidate is returned even if it is the current
	/// level; with several, the draw repeats until it differs from the current level; with none,
	/// the result is 1.
	/// </summary>
	public static int GetRandomLevel(float firstProb = 0)
	{
		// Random.value lies in [0, 1], so the default 0 returns 1 only on an exact 0 draw.
		if(UnityEngine.Random.value <= firstProb)
			return 1;
		
		List<int> indexes = new List<int>();
		
		// i + 1 covers keys 2 to Levels.Count, so level 1 is never a candidate here.
		for(int i=1; i<Levels.Count; i++)
		{
			// For example, with enable 2 and disable 5, dreamNumber 4 is included and 5 is not; a
			// disable value of -1 never excludes a level.
			if(dreamNumber >= Levels[i+1].visitHomeCountEnable)
			{
				HouseLevel lLevel = Levels[i+1];
				
				if(lLevel.visitHomeCountDisable != -1)
				{
					if(dreamNumber >= Levels[i+1].visitHomeCountDisable)
						continue;
				}
				
				indexes.Add(i+1);
			}
		}
		
		if(indexes.Count == 1)
		{
			return indexes[0];
		}
		else if(indexes.Count > 1)
		{
			// lTemp starts equal to level, so at least one draw happens, and the loop ends once a
			// candidate different from the current level is drawn.
			int lTemp = level;
			while(lTemp == level)
			{
				int lIndex = UnityEngine.Random.Range(0, indexes.Count);
				lTemp = indexes[lIndex];
			}
			
			return lTemp;
		}
		else
		{
			return 1;
		}
	}

	/// <summary>
	/// Picks one of three alternative effect values, using the whole-number chances read in
	/// ChangeSettings, and swaps it in until ChangeSettings next reloads the base values. Any other
	/// selection result leaves all three unchanged.
	/// </summary>
	public static void ChangeSettingsOnDreamFinish()
	{
		if(World.debugMode)
			World.logger.WriteLine("Change settings on dream finish.");

		Dictionary<string, float> chancesContainer = new Dictionary<string, float>();
		chancesContainer["poltergeist_effect_in_dark_room"] = poltergeistEffectInDarkRoomAltProbability;
		chancesContainer["poltergeist_effect_on_light_turn_on"] = poltergeistEffectOnLightTurnOnAltProbability;
		chancesContainer["enemy_caught_hero_effect"] = enemyCaughtHeroEffectAltProbability;

		string selectionType = Parsing.AccumulateProbabilityString(chancesContainer, string.Empty);

		if(selectionType == "poltergeist_effect_in_dark_room")
		{
			poltergeistEffectInDarkRoom = actualPoltergeistEffectInDarkRoomAlt;
		}
		else if(selectionType == "poltergeist_effect_on_light_turn_on")
		{
			poltergeistsEffectOnLightTurnOn = actualPoltergeistEffectOnLightTurnOnAlt;
		}
		else if(selectionType == "enemy_caught_hero_effect")
		{
			enemyCaughtHeroEffect = actualEnemyCaughtHeroEffectAlt;
		}
	}

	/// <summary>
	/// Destroys the built house. Unless total is set, it also removes the HUD object, scenery,
	/// model templates and World.gameObjects, and stops every sound; then it unloads unused assets.
	/// The failure paths of both StartLevel overloads call it with the default.
	/// </summary>
	public static void PreClean(bool total = false)
	{
		UnityEngine.Object.Destroy (HOUSE_OBJECT);

		if(!total)
		{
			UnityEngine.Object.Destroy (HouseParent);
			UnityEngine.Object.Destroy (Environment);
			UnityEngine.Object.Destroy (Originals);
			UnityEngine.Object.Destroy (World.gameObjects);
			Sounds.stopAllSources();
		}

		Resources.UnloadUnusedAssets();
	}
}

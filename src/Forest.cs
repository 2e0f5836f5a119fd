/*
 * Runs a side-scrolling forest scene of six depth layers, keys 1 to 6, each made of two sprite
 * copies that leapfrog along X, plus a background at key 0. INITIALIZE runs once to read the
 * interval tables, pledger names and settings. LoadForest builds one visit's scene, Update drives
 * it every frame, and GO steps the hero between layers, sliding every layer one place in Z, which
 * Update interpolates. Houses, girls and poltergeists are drawn at random per segment, cached by
 * segment index and moved onto the layers near the hero. All state is static, so each LoadForest
 * replaces the previous scene's.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// LoadForest must run before Update, GO or the public queries, since they index the dictionaries
/// it creates, and INITIALIZE must have run before LoadForest so the settings and interval tables
/// exist.
/// </summary>
public class Forest
{
	//Static constants for LAYERS
	private const int POSITIONS_NUMBER = 6;
	/// <summary>
	/// Starting value of both ACTIVE_LAYER and SEGMENT_INDEX, so the hero begins on layer 5 with
	/// segment 5.
	/// </summary>
	private const int VISIBLE_LAYERS = 5;
	
	//Static constants for BEHAVIOUR
	private const int LAYER_WIDTH = 12;
	/// <summary>
	/// Z distance every layer slides in one step; six of them, 18, is the jump GO gives a layer
	/// that wraps from one end of the stack to the other.
	/// </summary>
	private const float LAYER_DISTANCE = 3f;
	/// <summary>
	/// The interpolation factor is elapsed time divided by this, so a step's slide finishes after
	/// one second.
	/// </summary>
	private const float LAYER_MOVEMENT_SPEED = 1f;
	
	//Static constants for HOUSES, GIRLS and POLTERGEISTS
	private const float GENERATION_MARGIN = 20f;
	/// <summary>
	/// Half widths set each point's DIRECTION borders; a house at X 10 spans 6.5 to 13.5, which
	/// HERO_AT_HOUSE treats as its door zone.
	/// </summary>
	private const float HOUSE_HALF_WIDTH = 3.5f;
	private const float GIRL_HALF_WIDTH = 0.5f;
	/// <summary>
	/// Minimum gap between a house and any girl or poltergeist, and between a new house and the
	/// hero when avoid_hero is set; HOUSE_NEARBY also uses it as its range.
	/// </summary>
	private const float HOUSE_CLEARANCE = 7f;
	/// <summary>
	/// Minimum gap between girls and poltergeists, and between the hero and girls or poltergeists
	/// placed with avoid_hero.
	/// </summary>
	private const float GIRL_CLEARANCE = 3f;
	/// <summary>
	/// Extra margin around a house's borders when NearestPassagePoint looks for a place to set the
	/// hero down beside a house.
	/// </summary>
	private const float HOUSE_BORDER_GAP = 0.6f;
	
	//Static constants for PLEDGERS SCREEN
	private const float STANDARD_SCREEN_HEIGHT = 900f;
	private const float PLEDGERS_TEXTURE_SIZE = 480f;
	/// <summary>
	/// Base count of trees per sprite; tree interval lists hold twice this, the second half
	/// covering the right sprite copy, and pledger names are dealt out over this many trees.
	/// </summary>
	private const int TREES_PER_LAYER = 12;
	
	//static objects
	public static GameObject FOREST_GAME_OBJECT;
	private static GameObject HUD_GAME_OBJECT;
	private static GameObject CREDITS_GAME_OBJECT;
	private static Transform TRANSFORM;
	private static Transform CLOUDS_TRANSFORM;
	/// <summary>
	/// Holder for template objects; LoadForest deactivates it so the templates stay hidden while
	/// their clones are placed under the level objects.
	/// </summary>
	private static Transform ORIGINALS_TRANSFORM;
	/// <summary>
	/// Templates by type name, filled by createOriginal and cloned by the house and girl
	/// ForestObject constructor.
	/// </summary>
	private static Dictionary<string, GameObject> ORIGINALS;

	public static HUD HUD_CONTROLLER;

	//Dynamic variables for LAYERS
	private static Dictionary<int, List<ForestLayer>> LAYERS_DICTIONARY;
	/// <summary>
	/// Passage intervals per layer key, in X measured from the trees pair's LX; HeroInPassage and
	/// NearestPassagePoint test against them.
	/// </summary>
	private static Dictionary<int, List<Vector2>> PASSAGE_INTERVALS_DICTIONARY;
	/// <summary>
	/// Tree intervals per layer key in the same X frame as the passages, lying between them;
	/// GetHeroTree and PLEDGERS_SHOW index them.
	/// </summary>
	private static Dictionary<int, List<Vector2>> TREE_INTERVALS_DICTIONARY;
	/// <summary>
	/// Layer key the hero stands on, kept within 1 to 6. The other two shown layers are
	/// ACTIVE_LAYER-1 and ACTIVE_LAYER-2, wrapped.
	/// </summary>
	public static int ACTIVE_LAYER;
	/// <summary>
	/// Segment index without wrapping: each step changes it by the same delta as ACTIVE_LAYER but
	/// it is never folded into 1..6, so it keys the point caches and a layer that wraps around gets
	/// a new segment rather than an old one's points.
	/// </summary>
	private static int SEGMENT_INDEX;
	/// <summary>
	/// Despite its name, this holds the three layer keys that are faded out; Update refreshes
	/// houses, girls and poltergeists only on keys absent from it, which are the three shown
	/// layers. Starting as 6, 1, 2 leaves 3, 4 and 5 on screen.
	/// </summary>
	private static int[] VISIBLE_POSITIONS;
	
	//Dynamic variables for BEHAVIOUR
	private static float LAYERS_START;
	/// <summary>
	/// These three are flags only, -1 idle and 0 moving; their progress comes from LAYERS_START.
	/// </summary>
	private static float HOUSES_MOVING;
	private static float GIRLS_MOVING;
	private static float POLTERGEISTS_MOVING;
	/// <summary>
	/// Half the screen width in pixels, the threshold for leapfrogging sprites, tree visibility and
	/// poltergeist spawning.
	/// </summary>
	private static float AWAY_FROM_CENTER;
	private static bool IS_EVIL;
	public static bool IS_CREDITS;
	public static bool NEAR_HOUSE;
	
	//Dynamic variables for HOUSES
	private static int HOUSES_FREQUENTY;
	private static int TOTAL_HOUSES_FREQUENTY;
	/// <summary>
	/// Generation zone: when the hero passes NEG or POS, CENTER moves one full distance that way
	/// and placement re-runs. With distance 100, centre 0 gives borders -50 and 50; crossing 50
	/// moves the centre to 100 with borders 50 and 150.
	/// </summary>
	private static float HOUSES_DISTANCE;
	private static float HOUSES_HALF_DISTANCE;
	private static float HOUSES_INTERVAL;
	private static float HOUSES_CENTER;
	private static float HOUSES_NEG;
	private static float HOUSES_POS;
	
	//Dynamic variables for GIRLS
	private static int GIRLS_FREQUENTY;
	private static float GIRLS_DISTANCE;
	private static float GIRLS_HALF_DISTANCE;
	private static float GIRLS_INTERVAL;
	private static float GIRLS_CENTER;
	private static float GIRLS_NEG;
	private static float GIRLS_POS;
	
	//Dynamic variables for POLTERGEISTS
	private static int POLTERGEISTS_FREQUENTY;
	private static float POLTERGEISTS_DISTANCE;
	private static float POLTERGEISTS_HALF_DISTANCE;
	private static float POLTERGEISTS_INTERVAL;
	private static float POLTERGEISTS_CENTER;
	private static float POLTERGEISTS_NEG;
	private static float POLTERGEISTS_POS;
	
	//Positions and generated objects
	private static Dictionary<int, ForestPos> POSITIONS_DICTIONARY;
	/// <summary>
	/// Points per layer key; each entry is the same list object as the cache entry of the segment
	/// attached to that layer, so removing a point also removes it from the cache.
	/// </summary>
	private static Dictionary<int, List<ForestPoint>> HOUSES_POINTS;
	/// <summary>
	/// Generated points per segment index; a segment is drawn once and reused, and an empty list is
	/// drawn again.
	/// </summary>
	private static Dictionary<int, List<ForestPoint>> HOUSES_CACHE;
	/// <summary>
	/// One house object per layer key; it is moved between that layer's points rather than created
	/// per point.
	/// </summary>
	private static Dictionary<int, ForestObject> HOUSES_PORT_DICTIONARY;
	/// <summary>
	/// Per layer key, the point the house sits at and its start and end values for the current
	/// step's slide.
	/// </summary>
	private static Dictionary<int, ForestBehaviour> HOUSES_BEHAVIOUR_DIC;
	private static Dictionary<int, List<ForestPoint>> GIRLS_POINTS;
	private static Dictionary<int, List<ForestPoint>> GIRLS_CACHE;
	private static Dictionary<int, ForestObject> GIRLS_PORT_DICTIONARY;
	private static Dictionary<int, ForestBehaviour> GIRLS_BEHAVIOUR_DIC;
	private static Dictionary<int, List<ForestPoint>> POLTERGEISTS_POINTS;
	private static Dictionary<int, List<ForestPoint>> POLTERGEISTS_CACHE;
	/// <summary>
	/// Poltergeist objects exist only while their point is near the screen, so this holds one
	/// behaviour per existing poltergeist on each layer.
	/// </summary>
	private static Dictionary<int, List<ForestBehaviour>> POLTERGEISTS_BEHAVIOUR_DIC;
	/// <summary>
	/// Poltergeist prototypes unlocked for this day; ForestPoint and ForestObject index it, so
	/// poltergeist paths are guarded by a check that it has entries.
	/// </summary>
	private static List<ForestPoltergeist> POLTERGEISTS_SET;
	
	//Various dynamic variables
	private static float FOREST_DREAM_PROBABILITY;
	private static float GIRL_DREAM_PROBABILITY;
	/// <summary>
	/// False in credits mode and after RemoveGirls; girl code in Update and GO checks it.
	/// </summary>
	private static bool GIRLS_ENABLED;
	/// <summary>
	/// Set when the hero steps onto a layer whose girl is on screen; when the girls' slide ends,
	/// Update removes her point and plays the fly-away sound.
	/// </summary>
	private static bool GIRL_FLYING_AWAY;
	/// <summary>
	/// Rolled once per LoadForest; a girl encounter can only queue a dream while it is true.
	/// </summary>
	private static bool DREAM_ENABLED;
	/// <summary>
	/// Set by GO; at the end of the girls' slide it removes all girls and starts the dream
	/// darkening.
	/// </summary>
	private static bool DREAM_PENDING;
	/// <summary>
	/// Latch so the bird sound plays once each time a girl comes on screen.
	/// </summary>
	private static bool BIRD_HEARD;
	
	//Settings for POLTERGEISTS
	private static float POLTERGEIST_DEFAULT_FADE_TIME;
	private static float POLTERGEIST_HERO_FADE_TIME;
	private static float POLTERGEIST_HERO_MOVEMENT_CHECK_TIME;
	private static float POLTERGEIST_LIFE_TIME;
	private static float POLTERGEIST_SLEEP_TIME;
	private static float POLTERGEIST_SANITY_DAMAGE;
	
	//Dynamic variables for PLEDGERS
	public static Texture2D PLEDGERS_TEXTURE;
	public static Material PLEDGERS_MATERIAL;
	
	//Dynamic variables for ENVIRONMENT
	public static float environment_damage_speed;
	private static float DAMAGE_SPEED_BEGIN;
	private static float DAMAGE_SPEED_END;
	private static int DAMAGE_SPEED_DAYS;
	/// <summary>
	/// Recomputed from Screen.height each frame the pledger names are shown.
	/// </summary>
	private static float PLEDGERS_HOR_TEXTURE_SIZE;
	private static float PLEDGERS_HOR_TEXTURE_SIZE_DIV_2;
	
	//Dynamic PLEDGE HINTS variables
	public static Dictionary<string, string> PLEDGERS_STRINGS;
	public static List<string> PLEDGERS_TREES;
	/// <summary>
	/// For each layer key, a permutation of tree numbers 1 to 12.
	/// </summary>
	private static Dictionary<int, int[]> PLEDGE_HINTS_COORDS;
	/// <summary>
	/// Names per tree number 1 to 12, dealt round-robin in INITIALIZE.
	/// </summary>
	private static Dictionary<int, List<string>> PLEDGERS_BY_TREE;
	
	//Fields
	public static float PLAY_TIME = 0f;
	private static bool USE_PRESSED = false; //Prevents repeated entering
	private static Vector2 PLEDGERS_ATLAS_SIZE = new Vector2(512f, 1024f);
	/// <summary>
	/// Index into PLEDGERS_TREES of the name on the tree in front of the hero in credits mode, or
	/// null when the hero is in no tree interval or that tree has no name.
	/// </summary>
	public static Nullable<int> pledgers_last_text_id = default(Nullable<int>);
	// Time since the hero last changed layer in this forest (the vertical-move hint waits for it).
	public static float WalkingTimeAccumulator = 0f;
	// Set once the hero has walked to another layer in this forest.
	public static bool MultiStepsPlayedSound = false;
	// The forest scene stands, so leaving it tears it down; a dream comes back to it.
	public static bool ShouldTearDown { get { return FOREST_GAME_OBJECT != null && ScreenDarken.Action != ScreenDarken.Actions.BEGIN_DREAM; } }
	
	#region INITIALIZING

	/// <summary>
	/// Needs World.settings and the pledgers file readable; the interval tables are hand-measured X
	/// ranges from the trees pair's LX.
	/// </summary>
	public static void INITIALIZE()
	{
		//Creating passage intervals dictionary
		PASSAGE_INTERVALS_DICTIONARY = new Dictionary<int, List<Vector2>>();
		List<Vector2> passages_1 = new List<Vector2>();
		passages_1.Add(new Vector2(0f, 1.5f));
		passages_1.Add(new Vector2(3.8f, 5.4f));
		passages_1.Add(new Vector2(9.1f, 10f));
		passages_1.Add(new Vector2(12f, 14.2f));
		passages_1.Add(new Vector2(15.7f, 17.4f));
		passages_1.Add(new Vector2(19.6f, 21f));
		passages_1.Add(new Vector2(21.9f, 23.2f));
		passages_1.Add(new Vector2(24.6f, 26.3f));
		passages_1.Add(new Vector2(28f, 29.7f));
		passages_1.Add(new Vector2(31.7f, 32.9f));
		passages_1.Add(new Vector2(36.4f, 37.3f));
		passages_1.Add(new Vector2(39f, 42f));
		// Each table is copied once shifted by the matching tree sprite's width, 45 for layers 1
		// and 4 and 44 for the others, so the copy covers the right sprite of the pair.
		List<Vector2> shifted = new List<Vector2>();
		for (int i = 0; i < passages_1.Count; i++)
		{
			shifted.Add(new Vector2(passages_1[i].x + 45f, passages_1[i].y + 45f));
		}
		passages_1.AddRange(shifted);
		
		List<Vector2> passages_2 = new List<Vector2>();
		passages_2.Add(new Vector2(0f, 0.5f));
		passages_2.Add(new Vector2(4f, 4.4f));
		passages_2.Add(new Vector2(6.4f, 7.9f));
		passages_2.Add(new Vector2(9.6f, 12f));
		passages_2.Add(new Vector2(13.6f, 15.8f));
		passages_2.Add(new Vector2(16.8f, 19.6f));
		passages_2.Add(new Vector2(21.3f, 22.5f));
		passages_2.Add(new Vector2(24.5f, 26.1f));
		passages_2.Add(new Vector2(27.8f, 30.1f));
		passages_2.Add(new Vector2(31.9f, 32.7f));
		passages_2.Add(new Vector2(35.6f, 36.2f));
		passages_2.Add(new Vector2(38.1f, 39.2f));
		passages_2.Add(new Vector2(43.2f, 44f));
		shifted = new List<Vector2>();
		for (int i = 0; i < passages_2.Count; i++)
		{
			shifted.Add(new Vector2(passages_2[i].x + 44f, passages_2[i].y + 44f));
		}
		passages_2.AddRange(shifted);
		
		List<Vector2> passages_3 = new List<Vector2>();
		passages_3.Add(new Vector2(0f, 2.1f));
		passages_3.Add(new Vector2(4.1f, 5.8f));
		passages_3.Add(new Vector2(7.3f, 9f));
		passages_3.Add(new Vector2(11.1f, 13.3f));
		passages_3.Add(new Vector2(15.3f, 16.7f));
		passages_3.Add(new Vector2(17.6f, 19.5f));
		passages_3.Add(new Vector2(23f, 23.8f));
		passages_3.Add(new Vector2(25.9f, 27.6f));
		passages_3.Add(new Vector2(29.1f, 30.8f));
		passages_3.Add(new Vector2(33.3f, 33.7f));
		passages_3.Add(new Vector2(40.4f, 42.3f));
		passages_3.Add(new Vector2(43.2f, 44f));
		shifted = new List<Vector2>();
		for (int i = 0; i < passages_3.Count; i++)
		{
			shifted.Add(new Vector2(passages_3[i].x + 44f, passages_3[i].y + 44f));
		}
		passages_3.AddRange(shifted);
		
		PASSAGE_INTERVALS_DICTIONARY[1] = passages_1;
		PASSAGE_INTERVALS_DICTIONARY[2] = passages_2;
		PASSAGE_INTERVALS_DICTIONARY[3] = passages_3;
		// Keys 4 to 6 hold the same list objects as 1 to 3, so layers three apart share passages;
		// changing one list changes both keys.
		PASSAGE_INTERVALS_DICTIONARY[4] = passages_1;
		PASSAGE_INTERVALS_DICTIONARY[5] = passages_2;
		PASSAGE_INTERVALS_DICTIONARY[6] = passages_3;
		
		//Creating tree intervals dictionary
		TREE_INTERVALS_DICTIONARY = new Dictionary<int, List<Vector2>>();
		// Twelve trees per copy, so a tree index below 12 is on the first copy and 12 to 23 on the
		// shifted one.
		List<Vector2> forest1 = new List<Vector2>();
		forest1.Add(new Vector2(1.5f, 3.8f));
		forest1.Add(new Vector2(5.4f, 9.1f));
		forest1.Add(new Vector2(10f, 12f));
		forest1.Add(new Vector2(14.2f, 15.7f));
		forest1.Add(new Vector2(17.4f, 19.6f));
		forest1.Add(new Vector2(21f, 21.9f));
		forest1.Add(new Vector2(23.2f, 24.6f));
		forest1.Add(new Vector2(26.3f, 28f));
		forest1.Add(new Vector2(29.7f, 31.7f));
		forest1.Add(new Vector2(32.9f, 36.4f));
		forest1.Add(new Vector2(37.3f, 39f));
		forest1.Add(new Vector2(42f, 45f));
		shifted = new List<Vector2>();
		for (int i = 0; i < forest1.Count; i++)
		{
			shifted.Add(new Vector2(forest1[i].x + 45f, forest1[i].y + 45f));
		}
		forest1.AddRange(shifted);
		
		List<Vector2> forest2 = new List<Vector2>();
		forest2.Add(new Vector2(0.5f, 4f));
		forest2.Add(new Vector2(4.4f, 6.4f));
		forest2.Add(new Vector2(7.9f, 9.6f));
		forest2.Add(new Vector2(12f, 13.6f));
		forest2.Add(new Vector2(15.8f, 16.8f));
		forest2.Add(new Vector2(19.6f, 21.3f));
		forest2.Add(new Vector2(22.5f, 24.5f));
		forest2.Add(new Vector2(26.1f, 27.8f));
		forest2.Add(new Vector2(30.1f, 31.9f));
		forest2.Add(new Vector2(32.7f, 35.6f));
		forest2.Add(new Vector2(36.2f, 38.1f));
		forest2.Add(new Vector2(39.2f, 43.2f));
		shifted = new List<Vector2>();
		for (int i = 0; i < forest2.Count; i++)
		{
			shifted.Add(new Vector2(forest2[i].x + 44f, forest2[i].y + 44f));
		}
		forest2.AddRange(shifted);
		
		List<Vector2> forest3 = new List<Vector2>();
		forest3.Add(new Vector2(2.1f, 4.1f));
		forest3.Add(new Vector2(5.8f, 7.3f));
		forest3.Add(new Vector2(9f, 11.1f));
		forest3.Add(new Vector2(13.3f, 15.3f));
		forest3.Add(new Vector2(16.7f, 17.6f));
		forest3.Add(new Vector2(19.5f, 23f));
		forest3.Add(new Vector2(23.8f, 25.9f));
		forest3.Add(new Vector2(27.6f, 29.1f));
		forest3.Add(new Vector2(30.8f, 33.3f));
		forest3.Add(new Vector2(33.7f, 37.6f));
		forest3.Add(new Vector2(37.6f, 40.4f));
		forest3.Add(new Vector2(42.3f, 43.2f));
		shifted = new List<Vector2>();
		for (int i = 0; i < forest3.Count; i++)
		{
			shifted.Add(new Vector2(forest3[i].x + 44f, forest3[i].y + 44f));
		}
		forest3.AddRange(shifted);
		
		TREE_INTERVALS_DICTIONARY[1] = forest1;
		TREE_INTERVALS_DICTIONARY[2] = forest2;
		TREE_INTERVALS_DICTIONARY[3] = forest3;
		TREE_INTERVALS_DICTIONARY[4] = forest1;
		TREE_INTERVALS_DICTIONARY[5] = forest2;
		TREE_INTERVALS_DICTIONARY[6] = forest3;
		
		//Pledgers - order of trees in each layer
		PLEDGE_HINTS_COORDS = new Dictionary<int, int[]>();
		PLEDGE_HINTS_COORDS[1] = new int[] {TREES_PER_LAYER, 11, 10, 9, 8, 7, 1, 2, 3, 4, 5, 6};
		PLEDGE_HINTS_COORDS[2] = new int[] {11, 10, 9, 8, 7, 1, TREES_PER_LAYER, 2, 3, 4, 5, 6};
		PLEDGE_HINTS_COORDS[3] = new int[] {1, 2, 3, 4, TREES_PER_LAYER, 6, 5, 7, 8, 9, 10, 11};
		PLEDGE_HINTS_COORDS[4] = new int[] {TREES_PER_LAYER, 11, 10, 9, 8, 7, 1, 2, 3, 4, 5, 6};
		PLEDGE_HINTS_COORDS[5] = new int[] {11, 10, 9, 8, 7, 1, TREES_PER_LAYER, 2, 3, 4, 5, 6};
		PLEDGE_HINTS_COORDS[6] = new int[] {1, 2, 3, 4, TREES_PER_LAYER, 6, 5, 7, 8, 9, 10, 11};
		
		//Pledgers - names on trees
		PLEDGERS_STRINGS = new Dictionary<string, string>();
		World.ReadFile("pledgers", PLEDGERS_STRINGS, string.Empty, false);
		PLEDGERS_TREES = Parsing.SplitLines(PLEDGERS_STRINGS["trees"].Trim());
		PLEDGERS_TREES[PLEDGERS_TREES.Count - 1] = PLEDGERS_TREES[PLEDGERS_TREES.Count - 1].Trim();
		// Names are dealt round-robin: name p goes to tree (p % 12) + 1, so names 0, 12 and 24
		// land on tree 1 and name 13 on tree 2.
		PLEDGERS_BY_TREE = new Dictionary<int, List<string>>();
		for (int p = 1; p <= TREES_PER_LAYER; p++)
		{
			PLEDGERS_BY_TREE[p] = new List<string>();
		}
		for (int p = 0; p < PLEDGERS_TREES.Count; p++)
		{
			PLEDGERS_BY_TREE[(p % TREES_PER_LAYER) + 1].Add(PLEDGERS_TREES[p]);
		}
		
		//Pledgers - credits init
		Credits.InitStatic();
		
		//Settings: environment
		DAMAGE_SPEED_BEGIN = Convert.ToSingle(World.settings["forestSanityDamageSpeedBegin"], World.invariantCultureInfo);
		DAMAGE_SPEED_END = Convert.ToSingle(World.settings["forestSanityDamageSpeedEnd"], World.invariantCultureInfo);
		DAMAGE_SPEED_DAYS = Convert.ToInt32(World.settings["forestSanityDamageSpeedCount"], World.invariantCultureInfo);

		//Settings: houses
		HOUSES_FREQUENTY = Convert.ToInt32(World.settings["housesFrequenty"], World.invariantCultureInfo);
		HOUSES_DISTANCE = Convert.ToSingle(World.settings["housesDistance"], World.invariantCultureInfo);
		HOUSES_INTERVAL = Convert.ToSingle(World.settings["housesInterval"], World.invariantCultureInfo);
		HOUSES_HALF_DISTANCE = HOUSES_DISTANCE / 2f;
		
		//Settings: girls
		GIRLS_FREQUENTY = Convert.ToInt32(World.settings["girlsFrequenty"], World.invariantCultureInfo);
		GIRLS_DISTANCE = Convert.ToSingle(World.settings["girlsDistance"], World.invariantCultureInfo);
		GIRLS_INTERVAL = Convert.ToSingle(World.settings["girlsInterval"], World.invariantCultureInfo);
		GIRLS_HALF_DISTANCE = GIRLS_DISTANCE / 2f;
		
		//Settings: dreams probability
		FOREST_DREAM_PROBABILITY = Convert.ToSingle(World.settings["forestDreamProbability"], World.invariantCultureInfo) / 100f;
		GIRL_DREAM_PROBABILITY = Convert.ToSingle(World.settings["girlDreamProbability"], World.invariantCultureInfo) / 100f;
		
		//Settings: POLTERGEISTS placing
		POLTERGEISTS_FREQUENTY = Convert.ToInt32(World.settings["forestPoltergeistsFrequenty"], World.invariantCultureInfo);
		POLTERGEISTS_DISTANCE = Convert.ToSingle(World.settings["forestPoltergeistsDistance"], World.invariantCultureInfo);
		POLTERGEISTS_INTERVAL = Convert.ToSingle(World.settings["forestPoltergeistsInterval"], World.invariantCultureInfo);
		POLTERGEISTS_HALF_DISTANCE = POLTERGEISTS_DISTANCE / 2f;
		
		//Settings: POLTERGEISTS
		POLTERGEIST_DEFAULT_FADE_TIME = Convert.ToSingle(World.settings["forestPoltergeistDefaultFadeTime"], World.invariantCultureInfo);
		POLTERGEIST_HERO_FADE_TIME = Convert.ToSingle(World.settings["forestPoltergeistHeroFadeTime"], World.invariantCultureInfo);
		POLTERGEIST_HERO_MOVEMENT_CHECK_TIME = Convert.ToSingle(World.settings["forestPoltergeistHeroMovementCheckTime"], World.invariantCultureInfo);
		POLTERGEIST_LIFE_TIME = Convert.ToSingle(World.settings["forestPoltergeistLifeTime"], World.invariantCultureInfo);
		POLTERGEIST_SLEEP_TIME = Convert.ToSingle(World.settings["forestPoltergeistSleepTime"], World.invariantCultureInfo);
		POLTERGEIST_SANITY_DAMAGE = Convert.ToSingle(World.settings["forestPoltergeistSanityDamage"], World.invariantCultureInfo);
		
		//IN DEVELOP ONLY: dreams always
		if (World.DEV_MODE)
		{
			// With probability 1 the Random.value check in LoadForest and GO always passes, as
			// Random.value never exceeds 1.
			FOREST_DREAM_PROBABILITY = GIRL_DREAM_PROBABILITY = 1f;
		}
	}
	
	//Reset environment damage to its starting value
	public static void RESET_DAMAGE_SPEED()
	{
		// LoadForest overwrites this on every load, so a reset lasts until the next forest is
		// built.
		environment_damage_speed = DAMAGE_SPEED_BEGIN;
	}
	
	#endregion
	
	#region CREATE
	
	//Create forest
	public static void LoadForest(bool is_credits = false)
	{
		//Update state
		World.gameState = World.States.FOREST;

		//Is it a base game?
		IS_CREDITS = is_credits;
		
		//Setting sounds
		if (!IS_CREDITS)
		{
			// The base game clears the house scene through House.PreClean; credits mode destroys
			// the house and any earlier forest root directly.
			House.PreClean(false);
			Sounds.createContent(Sounds.Categories.FOREST);
		}
		else
		{
			UnityEngine.Object.Destroy(House.HOUSE_OBJECT);
			UnityEngine.Object.Destroy(FOREST_GAME_OBJECT);
			Sounds.createContent(Sounds.Categories.CREDITS);
		}
		
		//Link to hero
		if (World.HERO_OBJECT == null)
		{
			// Loads the hero only when none exists yet.
			World.LOAD_HERO();
		}
		
		//Loading correct environment
		if (!IS_CREDITS)
			World.hero.ResetParams(Hero.Locations.FOREST);
		else
			World.hero.ResetParams(Hero.Locations.CREDITS);
			
		World.gameCamera.AssignForForest();
		
		//Clear timed events
		TimeEvent.Clear();
		
		//Drop use flag
		USE_PRESSED = false;
		WalkingTimeAccumulator = 0f;
		MultiStepsPlayedSound = false;
		
		//Set fogs
		RenderSettings.fog = true;
		// Linear fog from 9 to 15 units; fogDensity is read by the exponential fog modes only.
		RenderSettings.fogColor = new Color(0.17254902f, 0.101960786f, 0.101960786f);
		RenderSettings.fogMode = FogMode.Linear;
		RenderSettings.fogDensity = 0.2f;
		RenderSettings.fogStartDistance = 9f;
		RenderSettings.fogEndDistance = 15f;
		RenderSettings.ambientLight = new Color(0.32941177f, 0.32941177f, 0.32941177f);
		
		//Calculate environment damage speed
		if (House.dreamNumber < Midera.appearsAfterVisitHomeCount || IS_CREDITS)
		{
			IS_EVIL = false;
			if (!IS_CREDITS)
			{
				World.logger.WriteLine("GOOD_FOREST started.", false);
			}
			else
			{
				World.logger.WriteLine("CREDITS_FOREST started.", false);
			}
			environment_damage_speed = 0f;
		}
		else
		{
			IS_EVIL = true;
			World.logger.WriteLine("EVIL_FOREST started.", false);
			
			// Damage speed rises linearly with the dream number: with BEGIN 1, END 3 and DAYS 4,
			// dream 3 gives (3-1)/4 = 0.5 and a speed of 2. The fraction is not clamped, so dream
			// numbers past DAYS+1 go beyond END.
			float environment_percentage = (House.dreamNumber - 1) * 1f / DAMAGE_SPEED_DAYS;
			environment_damage_speed = DAMAGE_SPEED_BEGIN + (DAMAGE_SPEED_END - DAMAGE_SPEED_BEGIN) * environment_percentage;
		}

		//Adding phrases
		if (IS_EVIL)
		{
			TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "enter_evil_forest", 5f, false, false, false);
		}
		else
		{
			TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "enter_forest", 5f, false, false, false);
		}
		
		//Creating FOREST object
		FOREST_GAME_OBJECT = new GameObject("Forest");
		TRANSFORM = FOREST_GAME_OBJECT.transform;
		
		//Creating LEAVES object
		string forest_name;
		if (IS_EVIL)
			forest_name = "LeavesWindyParticleSystem";
		else
			forest_name = "LeavesParticleSystem1";
		
		// Leaves particle effect; Update keeps it 10 above and 10.8 ahead in Z of the hero each
		// frame.
		GameObject clouds = UnityEngine.Object.Instantiate(Resources.Load("Forest/Leaves/" + forest_name), Vector3.zero, Quaternion.identity) as GameObject;
		clouds.name = "leaves";
		CLOUDS_TRANSFORM = clouds.transform;
		CLOUDS_TRANSFORM.parent = TRANSFORM;
		
		//Creating HUD
		if (!IS_CREDITS)
		{
			// The HUD is built only in the base game; in credits HUD_CONTROLLER keeps its old
			// value, which Update passes to UpdateSanity only in the evil forest, never in
			// credits.
			HUD_GAME_OBJECT = new GameObject("HUD");
			HUD_GAME_OBJECT.transform.parent = TRANSFORM;
			HUD_CONTROLLER = HUD_GAME_OBJECT.AddComponent<HUD>();
			HUD_CONTROLLER.TransitionToForest();
		}

		//Calculating TOTAL_HOUSES number
		if (House.dreamNumber == 1)
			TOTAL_HOUSES_FREQUENTY = HOUSES_FREQUENTY * 2;
		else
			TOTAL_HOUSES_FREQUENTY = HOUSES_FREQUENTY;

		//Creating LEVELS objects
		GameObject OBJECT_LEVEL_1 = new GameObject("Level1");
		Transform TRANSFORM_LEVEL_1 = OBJECT_LEVEL_1.transform;
		TRANSFORM_LEVEL_1.parent = TRANSFORM;
		GameObject OBJECT_LEVEL_2 = new GameObject("Level2");
		Transform TRANSFORM_LEVEL_2 = OBJECT_LEVEL_2.transform;
		TRANSFORM_LEVEL_2.parent = TRANSFORM;
		GameObject OBJECT_LEVEL_3 = new GameObject("Level3");
		Transform TRANSFORM_LEVEL_3 = OBJECT_LEVEL_3.transform;
		TRANSFORM_LEVEL_3.parent = TRANSFORM;
		GameObject OBJECT_LEVEL_4 = new GameObject("Level4");
		Transform TRANSFORM_LEVEL_4 = OBJECT_LEVEL_4.transform;
		TRANSFORM_LEVEL_4.parent = TRANSFORM;
		GameObject OBJECT_LEVEL_5 = new GameObject("Level5");
		Transform TRANSFORM_LEVEL_5 = OBJECT_LEVEL_5.transform;
		TRANSFORM_LEVEL_5.parent = TRANSFORM;
		GameObject OBJECT_LEVEL_6 = new GameObject("Level6");
		Transform TRANSFORM_LEVEL_6 = OBJECT_LEVEL_6.transform;
		TRANSFORM_LEVEL_6.parent = TRANSFORM;
		
		//Setting initial LAYER prototypes
		LAYERS_DICTIONARY = new Dictionary<int, List<ForestLayer>>();
		// Background, key 0, is created without Visibility components and Update never slides it.
		List<ForestLayer> layer_level_0 = new List<ForestLayer>();
		List<ForestLayer> layer_level_1 = new List<ForestLayer>();
		List<ForestLayer> layer_level_2 = new List<ForestLayer>();
		List<ForestLayer> layer_level_3 = new List<ForestLayer>();
		List<ForestLayer> layer_level_4 = new List<ForestLayer>();
		List<ForestLayer> layer_level_5 = new List<ForestLayer>();
		List<ForestLayer> layer_level_6 = new List<ForestLayer>();

		//Background
		layer_level_0.Add(new ForestLayer(144f, 0f, 14f, 37f, 0f, "back", TRANSFORM));
		
		//Grass
		layer_level_1.Add(new ForestLayer(44f, 1.75f, 12f, 0f, 0f, "grass3", TRANSFORM_LEVEL_1, 0.35f, 0f));
		// Grass Z goes 12, 9, 6, 3, 0, -3 from layer 1 to 6, one LAYER_DISTANCE apart, so layer 5
		// starts at Z 0 as the active layer. The last argument is the starting alpha: layers 3, 4
		// and 5 show, 1, 2 and 6 are faded out, matching VISIBLE_POSITIONS.
		layer_level_2.Add(new ForestLayer(44f, 1.4f, 9f, 0f, 0f, "grass1", TRANSFORM_LEVEL_2, 0.35f, 0f));
		layer_level_3.Add(new ForestLayer(44f, 1f, 6f, 0f, 0f, "grass2", TRANSFORM_LEVEL_3, 0.5f, 1f));
		layer_level_4.Add(new ForestLayer(44f, 0.7f, 3f, 0f, 0f, "grass3", TRANSFORM_LEVEL_4, 0.35f, 1f));
		layer_level_5.Add(new ForestLayer(44f, 0.35f, 0f, 0f, 0f, "grass1", TRANSFORM_LEVEL_5, 0.35f, 1f));
		layer_level_6.Add(new ForestLayer(44f, -0.5f, -3f, 0f, 0f, "grass2", TRANSFORM_LEVEL_6, 0.5f, 0f));
		
		//Trees
		layer_level_1.Add(new ForestLayer(45f, 3.1f, 12.5f, 0.5f, 0f, "tree3", TRANSFORM_LEVEL_1, 0.3f, 0f));
		// Trees sit 0.5 further in Z than their grass with a height change of 0.3 per step; width
		// 45 on layers 1 and 4 and 44 elsewhere matches the shift used for their interval tables.
		layer_level_2.Add(new ForestLayer(44f, 2.8f, 9.5f, 0.5f, 0f, "tree1", TRANSFORM_LEVEL_2, 0.3f, 0f));
		layer_level_3.Add(new ForestLayer(44f, 2.5f, 6.5f, 0.5f, 1.1f, "tree2", TRANSFORM_LEVEL_3, 0.3f, 1f));
		layer_level_4.Add(new ForestLayer(45f, 2.2f, 3.5f, 0.5f, 0f, "tree3", TRANSFORM_LEVEL_4, 0.3f, 1f));
		layer_level_5.Add(new ForestLayer(44f, 1.9f, 0.5f, 0.5f, 0f, "tree1", TRANSFORM_LEVEL_5, 0.3f, 1f));
		layer_level_6.Add(new ForestLayer(44f, 1.6f, -2.5f, 0.5f, 1.1f, "tree2", TRANSFORM_LEVEL_6, 0.3f, 0f));

		//CREDITS
		if (IS_CREDITS)
		{
			PLEDGERS_HOR_TEXTURE_SIZE = PLEDGERS_TEXTURE_SIZE * Screen.height / STANDARD_SCREEN_HEIGHT;
			PLEDGERS_HOR_TEXTURE_SIZE_DIV_2 = PLEDGERS_HOR_TEXTURE_SIZE / 2f;
			
			GameObject pledgers = new GameObject("Pledgers");
			Transform pledgers_transform = pledgers.transform;
			pledgers_transform.parent = TRANSFORM;
			
			//Adding pledgers trees
			layer_level_1.Add(new ForestLayer(45f, 3.1f, 12.5f, 0.5f, 0f, "credits3", TRANSFORM_LEVEL_1, 0.3f, 0f, 1));
			// Pledger tree sprites copy the trees' placement at list index 2; PLEDGERS_SHOW picks
			// one material per tree number on them, so each prefab needs at least 12 materials.
			layer_level_2.Add(new ForestLayer(44f, 2.8f, 9.5f, 0.5f, 0f, "credits1", TRANSFORM_LEVEL_2, 0.3f, 0f, 2));
			layer_level_3.Add(new ForestLayer(44f, 2.5f, 6.5f, 0.5f, 1.1f, "credits2", TRANSFORM_LEVEL_3, 0.3f, 1f, 3));
			layer_level_4.Add(new ForestLayer(45f, 2.2f, 3.5f, 0.5f, 0f, "credits3", TRANSFORM_LEVEL_4, 0.3f, 1f, 4));
			layer_level_5.Add(new ForestLayer(44f, 1.9f, 0.5f, 0.5f, 0f, "credits1", TRANSFORM_LEVEL_5, 0.3f, 1f, 5));
			layer_level_6.Add(new ForestLayer(44f, 1.6f, -2.5f, 0.5f, 1.1f, "credits2", TRANSFORM_LEVEL_6, 0.3f, 0f, 6));
			
			//Creating credits object
			CREDITS_GAME_OBJECT = new GameObject("CreditsList");
			CREDITS_GAME_OBJECT.transform.parent = TRANSFORM;
			CREDITS_GAME_OBJECT.AddComponent<Credits>();
		}
		
		//Screen half width
		AWAY_FROM_CENTER = Screen.width / 2f;
		
		//Adding layers to dictonary
		LAYERS_DICTIONARY[0] = layer_level_0;
		LAYERS_DICTIONARY[1] = layer_level_1;
		LAYERS_DICTIONARY[2] = layer_level_2;
		LAYERS_DICTIONARY[3] = layer_level_3;
		LAYERS_DICTIONARY[4] = layer_level_4;
		LAYERS_DICTIONARY[5] = layer_level_5;
		LAYERS_DICTIONARY[6] = layer_level_6;
		
		//Setting starting values
		PLAY_TIME = 0f;
		// Faded-out keys 6, 1 and 2, with the hero on layer 5 and segment 5.
		VISIBLE_POSITIONS = new int[] {6, 1, 2};
		SEGMENT_INDEX = ACTIVE_LAYER = VISIBLE_LAYERS;
		
		//Creating ORIGINALS
		GameObject ORIGINALS_HOLDER = new GameObject("Originals");
		// The deactivated holder keeps templates out of view; clones are reparented under the
		// level objects.
		ORIGINALS_HOLDER.SetActive(false);
		ORIGINALS_TRANSFORM = ORIGINALS_HOLDER.transform;
		ORIGINALS_TRANSFORM.parent = TRANSFORM;
		ORIGINALS = new Dictionary<string, GameObject>();
		
		//Creating original HOUSES
		createOriginal("house", "Forest/forest_house");
		
		//Creating original GIRLS
		createOriginal("girl", "Forest/forest_girl");
		
		//Creating POLTERGEISTS
		if (IS_EVIL)
		{
			//Preparing static settings
			PoltergeistBase.checkTime = POLTERGEIST_HERO_MOVEMENT_CHECK_TIME;
			// Poltergeist classes read these statics, so they are set before any poltergeist
			// spawns.
			PoltergeistBase.disappearTimeMax = POLTERGEIST_HERO_FADE_TIME;
			PoltergeistBase.sleepTime = POLTERGEIST_SLEEP_TIME;
			PoltergeistBase.sanityDamage = POLTERGEIST_SANITY_DAMAGE;
			PoltergeistStatic.defaultFadeTime = POLTERGEIST_DEFAULT_FADE_TIME;
			PoltergeistStatic.lifeTime = POLTERGEIST_LIFE_TIME;
			
			//Create list
			POLTERGEISTS_SET = new List<ForestPoltergeist>();
			
			//Adding POLTERGEISTS available for this day
			if (World.gameVariables["box_man"] <= House.dreamNumber)
				POLTERGEISTS_SET.Add(new ForestPoltergeist("BoxMan/pugalka_yashik", "box_man", 0.8f));
			// A poltergeist type joins today's set once its unlock day from gameVariables is at
			// most the current dream number; the number passed last is its half width.
			if (World.gameVariables["hive"] <= House.dreamNumber)
				POLTERGEISTS_SET.Add(new ForestPoltergeist("Hive/pugalka_uley", "hive", 0.8f));
			if (World.gameVariables["leaves_man_1"] <= House.dreamNumber)
				POLTERGEISTS_SET.Add(new ForestPoltergeist("LeavesMan/pugalka_someone1", "leaves_man1", 0.8f));
			if (World.gameVariables["leaves_man_2"] <= House.dreamNumber)
				POLTERGEISTS_SET.Add(new ForestPoltergeist("LeavesMan/pugalka_someone2", "leaves_man2", 0.8f));
			if (World.gameVariables["leaves_man_3"] <= House.dreamNumber)
				POLTERGEISTS_SET.Add(new ForestPoltergeist("LeavesMan/pugalka_someone3", "leaves_man3", 1f));
			if (World.gameVariables["leaves_man_4"] <= House.dreamNumber)
				POLTERGEISTS_SET.Add(new ForestPoltergeist("LeavesMan/pugalka_someone4", "leaves_man4", 1.2f));
			if (World.gameVariables["leaves_man_5"] <= House.dreamNumber)
				POLTERGEISTS_SET.Add(new ForestPoltergeist("LeavesMan/pugalka_someone5", "leaves_man5", 0.8f));
			if (World.gameVariables["sack_man"] <= House.dreamNumber)
				POLTERGEISTS_SET.Add(new ForestPoltergeist("SackMan/pugalki_sack", "sack_man", 1f));
		}
		
		//Creating POSITIONS
		POSITIONS_DICTIONARY = new Dictionary<int, ForestPos>();
		// Girls on keys 3 and 6 sit at altitude 0, the others at -0.35; houses use the fixed
		// values in ForestPos.
		POSITIONS_DICTIONARY[1] = new ForestPos(-0.35f);
		POSITIONS_DICTIONARY[2] = new ForestPos(-0.35f);
		POSITIONS_DICTIONARY[3] = new ForestPos(0f);
		POSITIONS_DICTIONARY[4] = new ForestPos(-0.35f);
		POSITIONS_DICTIONARY[5] = new ForestPos(-0.35f);
		POSITIONS_DICTIONARY[6] = new ForestPos(0f);
		
		//Behaviour settings
		float no_movement = -1f;
		LAYERS_START = no_movement;
		// The hero starts in the centre row, where Use leads into a house.
		World.IN_CENTER = true;
		HOUSES_MOVING = no_movement;
		GIRLS_MOVING = no_movement;
		POLTERGEISTS_MOVING = no_movement;
		
		//Creating generation points
		HOUSES_CACHE = new Dictionary<int, List<ForestPoint>>();
		// Caches start empty on each visit, so segment contents are drawn anew for every forest
		// load.
		GIRLS_CACHE = new Dictionary<int, List<ForestPoint>>();
		HOUSES_BEHAVIOUR_DIC = new Dictionary<int, ForestBehaviour>();
		GIRLS_BEHAVIOUR_DIC = new Dictionary<int, ForestBehaviour>();
		
		//Creating out of forest objects
		if (!IS_CREDITS)
		{
			//HOUSES POSITIONS
			HOUSES_POINTS = new Dictionary<int, List<ForestPoint>>();
			HOUSES_POINTS[1] = new List<ForestPoint>();
			HOUSES_POINTS[2] = new List<ForestPoint>();
			HOUSES_POINTS[3] = new List<ForestPoint>();
			HOUSES_POINTS[4] = new List<ForestPoint>();
			HOUSES_POINTS[5] = new List<ForestPoint>();
			HOUSES_POINTS[6] = new List<ForestPoint>();

			//Creating HOUSES
			HOUSES_PORT_DICTIONARY = new Dictionary<int, ForestObject>();
			// Created after LAYERS_DICTIONARY because the constructor reads the layer's grass
			// height change.
			HOUSES_PORT_DICTIONARY[1] = new ForestObject("house", 1);
			HOUSES_PORT_DICTIONARY[2] = new ForestObject("house", 2);
			HOUSES_PORT_DICTIONARY[3] = new ForestObject("house", 3);
			HOUSES_PORT_DICTIONARY[4] = new ForestObject("house", 4);
			HOUSES_PORT_DICTIONARY[5] = new ForestObject("house", 5);
			HOUSES_PORT_DICTIONARY[6] = new ForestObject("house", 6);
			float HOUSES_FULL_LENGTH = HOUSES_DISTANCE * 2f;
			// Initial behaviours place each house twice the zone distance away with alpha set at
			// once: 1 on layers 3 to 5 and 0 on the rest, matching the layer sprites. PlaceHouses
			// below replaces them on the shown layers.
			HOUSES_BEHAVIOUR_DIC[1] = new ForestBehaviour(HOUSES_PORT_DICTIONARY, 1, new ForestPoint(ObjectTypes.HOUSE, HOUSES_FULL_LENGTH), POSITIONS_DICTIONARY[1].HOUSE_ALTITUDE, POSITIONS_DICTIONARY[1].HOUSE_DEPTH, true, 0f);
			HOUSES_BEHAVIOUR_DIC[2] = new ForestBehaviour(HOUSES_PORT_DICTIONARY, 2, new ForestPoint(ObjectTypes.HOUSE, HOUSES_FULL_LENGTH), POSITIONS_DICTIONARY[2].HOUSE_ALTITUDE, POSITIONS_DICTIONARY[2].HOUSE_DEPTH, true, 0f);
			HOUSES_BEHAVIOUR_DIC[3] = new ForestBehaviour(HOUSES_PORT_DICTIONARY, 3, new ForestPoint(ObjectTypes.HOUSE, HOUSES_FULL_LENGTH), POSITIONS_DICTIONARY[3].HOUSE_ALTITUDE, POSITIONS_DICTIONARY[3].HOUSE_DEPTH, true, 1f);
			HOUSES_BEHAVIOUR_DIC[4] = new ForestBehaviour(HOUSES_PORT_DICTIONARY, 4, new ForestPoint(ObjectTypes.HOUSE, HOUSES_FULL_LENGTH), POSITIONS_DICTIONARY[4].HOUSE_ALTITUDE, POSITIONS_DICTIONARY[4].HOUSE_DEPTH, true, 1f);
			HOUSES_BEHAVIOUR_DIC[5] = new ForestBehaviour(HOUSES_PORT_DICTIONARY, 5, new ForestPoint(ObjectTypes.HOUSE, HOUSES_FULL_LENGTH), POSITIONS_DICTIONARY[5].HOUSE_ALTITUDE, POSITIONS_DICTIONARY[5].HOUSE_DEPTH, true, 1f);
			HOUSES_BEHAVIOUR_DIC[6] = new ForestBehaviour(HOUSES_PORT_DICTIONARY, 6, new ForestPoint(ObjectTypes.HOUSE, HOUSES_FULL_LENGTH), POSITIONS_DICTIONARY[6].HOUSE_ALTITUDE, POSITIONS_DICTIONARY[6].HOUSE_DEPTH, true, 0f);
			
			//GENERATION POINTS
			HOUSES_CENTER = 0f;
			HOUSES_NEG = HOUSES_CENTER - HOUSES_HALF_DISTANCE;
			HOUSES_POS = HOUSES_CENTER + HOUSES_HALF_DISTANCE;
			
			//GIRLS POSITIONS
			GIRLS_POINTS = new Dictionary<int, List<ForestPoint>>();
			GIRLS_POINTS[1] = new List<ForestPoint>();
			GIRLS_POINTS[2] = new List<ForestPoint>();
			GIRLS_POINTS[3] = new List<ForestPoint>();
			GIRLS_POINTS[4] = new List<ForestPoint>();
			GIRLS_POINTS[5] = new List<ForestPoint>();
			GIRLS_POINTS[6] = new List<ForestPoint>();
			
			//Creating GIRLS
			GIRLS_PORT_DICTIONARY = new Dictionary<int, ForestObject>();
			GIRLS_PORT_DICTIONARY[1] = new ForestObject("girl", 1);
			GIRLS_PORT_DICTIONARY[2] = new ForestObject("girl", 2);
			GIRLS_PORT_DICTIONARY[3] = new ForestObject("girl", 3);
			GIRLS_PORT_DICTIONARY[4] = new ForestObject("girl", 4);
			GIRLS_PORT_DICTIONARY[5] = new ForestObject("girl", 5);
			GIRLS_PORT_DICTIONARY[6] = new ForestObject("girl", 6);
			float GIRLS_FULL_LENGTH = GIRLS_DISTANCE * 2f;
			// Girl placeholders show only on layers 3 and 4; the active layer 5's girl starts
			// hidden, as the girl on the hero's own layer is kept faded out.
			GIRLS_BEHAVIOUR_DIC[1] = new ForestBehaviour(GIRLS_PORT_DICTIONARY, 1, new ForestPoint(ObjectTypes.GIRL, GIRLS_FULL_LENGTH), POSITIONS_DICTIONARY[1].GIRL_ALTITUDE, POSITIONS_DICTIONARY[1].GIRL_DEPTH, true, 0f);
			GIRLS_BEHAVIOUR_DIC[2] = new ForestBehaviour(GIRLS_PORT_DICTIONARY, 2, new ForestPoint(ObjectTypes.GIRL, GIRLS_FULL_LENGTH), POSITIONS_DICTIONARY[2].GIRL_ALTITUDE, POSITIONS_DICTIONARY[2].GIRL_DEPTH, true, 0f);
			GIRLS_BEHAVIOUR_DIC[3] = new ForestBehaviour(GIRLS_PORT_DICTIONARY, 3, new ForestPoint(ObjectTypes.GIRL, GIRLS_FULL_LENGTH), POSITIONS_DICTIONARY[3].GIRL_ALTITUDE, POSITIONS_DICTIONARY[3].GIRL_DEPTH, true, 1f);
			GIRLS_BEHAVIOUR_DIC[4] = new ForestBehaviour(GIRLS_PORT_DICTIONARY, 4, new ForestPoint(ObjectTypes.GIRL, GIRLS_FULL_LENGTH), POSITIONS_DICTIONARY[4].GIRL_ALTITUDE, POSITIONS_DICTIONARY[4].GIRL_DEPTH, true, 1f);
			GIRLS_BEHAVIOUR_DIC[5] = new ForestBehaviour(GIRLS_PORT_DICTIONARY, 5, new ForestPoint(ObjectTypes.GIRL, GIRLS_FULL_LENGTH), POSITIONS_DICTIONARY[5].GIRL_ALTITUDE, POSITIONS_DICTIONARY[5].GIRL_DEPTH, true, 0f);
			GIRLS_BEHAVIOUR_DIC[6] = new ForestBehaviour(GIRLS_PORT_DICTIONARY, 6, new ForestPoint(ObjectTypes.GIRL, GIRLS_FULL_LENGTH), POSITIONS_DICTIONARY[6].GIRL_ALTITUDE, POSITIONS_DICTIONARY[6].GIRL_DEPTH, true, 0f);
			
			//GENERATION POINTS
			GIRLS_CENTER = 0f;
			GIRLS_NEG = GIRLS_CENTER - GIRLS_HALF_DISTANCE;
			GIRLS_POS = GIRLS_CENTER + GIRLS_HALF_DISTANCE;
		}
		
		//Creating POLTERGEISTS objects
		POLTERGEISTS_CACHE = new Dictionary<int, List<ForestPoint>>();
		POLTERGEISTS_BEHAVIOUR_DIC = new Dictionary<int, List<ForestBehaviour>>();
		
		// Poltergeist structures are built only in the evil forest with at least one unlocked
		// type; later poltergeist paths check the same condition.
		if (IS_EVIL && POLTERGEISTS_SET.Count > 0)
		{
			//POSITIONS
			POLTERGEISTS_POINTS = new Dictionary<int, List<ForestPoint>>();
			POLTERGEISTS_POINTS[1] = new List<ForestPoint>();
			POLTERGEISTS_POINTS[2] = new List<ForestPoint>();
			POLTERGEISTS_POINTS[3] = new List<ForestPoint>();
			POLTERGEISTS_POINTS[4] = new List<ForestPoint>();
			POLTERGEISTS_POINTS[5] = new List<ForestPoint>();
			POLTERGEISTS_POINTS[6] = new List<ForestPoint>();
			
			//Creating POLTERGEIST behaviours
			POLTERGEISTS_BEHAVIOUR_DIC[1] = new List<ForestBehaviour>();
			POLTERGEISTS_BEHAVIOUR_DIC[2] = new List<ForestBehaviour>();
			POLTERGEISTS_BEHAVIOUR_DIC[3] = new List<ForestBehaviour>();
			POLTERGEISTS_BEHAVIOUR_DIC[4] = new List<ForestBehaviour>();
			POLTERGEISTS_BEHAVIOUR_DIC[5] = new List<ForestBehaviour>();
			POLTERGEISTS_BEHAVIOUR_DIC[6] = new List<ForestBehaviour>();

			//GENERATION POINTS
			POLTERGEISTS_CENTER = 0f;
			POLTERGEISTS_NEG = POLTERGEISTS_CENTER - POLTERGEISTS_HALF_DISTANCE;
			POLTERGEISTS_POS = POLTERGEISTS_CENTER + POLTERGEISTS_HALF_DISTANCE;
		}
		
		//Initialise behaviour
		if (!IS_CREDITS)
		{
			// Only layers 3, 4 and 5 apply their points at once, as those are shown; avoid_hero on
			// layer 5 keeps new houses and girls clear of the hero's starting X. Houses are placed
			// first, so girls keep clear of houses but houses see no girls yet.
			PlaceHouses(1, 1, false, false);
			PlaceHouses(2, 2, false, false);
			PlaceHouses(3, 3, true, false);
			PlaceHouses(4, 4, true, false);
			PlaceHouses(5, 5, true, true);
			PlaceHouses(6, 6, false, false);
			
			PlaceGirls(1, 1, false, false);
			PlaceGirls(2, 2, false, false);
			PlaceGirls(3, 3, true, false);
			PlaceGirls(4, 4, true, false);
			PlaceGirls(5, 5, true, true);
			PlaceGirls(6, 6, false, false);
		}
		
		if (IS_EVIL && POLTERGEISTS_SET.Count > 0)
		{
			// Every layer gets its poltergeist points; BEHAVIOUR_Interval_P decides which are
			// created now, and layer 5's points keep clear of the hero.
			PlacePoltergeists(1, 1, false);
			PlacePoltergeists(2, 2, false);
			PlacePoltergeists(3, 3, false);
			PlacePoltergeists(4, 4, false);
			PlacePoltergeists(5, 5, true);
			PlacePoltergeists(6, 6, false);
		}
		
		//Reset DREAM values (buffers)
		GIRL_FLYING_AWAY = false;
		BIRD_HEARD = false;

		//Is it a base game?
		if (!IS_CREDITS)
		{
			GIRLS_ENABLED = true;
			
			//Check dream
			if (UnityEngine.Random.value <= FOREST_DREAM_PROBABILITY)
			{
				// One roll per visit decides whether a girl encounter may lead to a dream.
				DREAM_ENABLED = true;
				if (World.debugMode)
				{
					World.logger.WriteLine("Dream is enabled.", false);
				}
			}
			else
			{
				DREAM_ENABLED = false;
				if (World.debugMode)
				{
					World.logger.WriteLine("Dream is disabled.", false);
				}
			}
		}
		else
		{
			GIRLS_ENABLED = false;
			DREAM_ENABLED = false;
		}
		
		DREAM_PENDING = false;
	}

	//CREATE ORIGINALS
	private static void createOriginal(string type, string load)
	{
		//Create only once
		if (!ORIGINALS.ContainsKey(type))
		{
			// ORIGINALS is recreated by each LoadForest, so the once-only check applies within one
			// visit.
			GameObject the_object = UnityEngine.Object.Instantiate(Resources.Load(load)) as GameObject;
			the_object.transform.parent = ORIGINALS_TRANSFORM;
			the_object.name = type;
			ORIGINALS[type] = the_object;
		}
	}
	
	#endregion
	
	#region UPDATE
	
	//UPDATE EVERY FRAME
	public static void Update()
	{
		//Delta time
		PLAY_TIME += Time.deltaTime;
		// GO resets this when a step starts, so it measures time since the last layer change.
		WalkingTimeAccumulator += Time.deltaTime;
		Midera.MoveMidera(Midera.movementRateInForest);
		TimeEvent.Update(PLAY_TIME);

		//Interpolations
		float interpolation = 0f;
		// Interpolation stays 0 while no step runs; the object blocks below read it only while
		// their MOVING flag is set.
		if (LAYERS_START != -1f)
		{
			LAYERS_START += Time.deltaTime;
			interpolation = LAYERS_START / LAYER_MOVEMENT_SPEED;
		}

		// The loop walks LAYERS_DICTIONARY by position with ElementAt(i) and treats i as the layer
		// key, which matches because keys 0 to 6 were added in order and never removed. The house,
		// girl and poltergeist blocks use i only as a position in their own dictionaries, keys 1
		// to 6, so there i == 5 is the sixth and last entry.
		for (int i = 0; i < LAYERS_DICTIONARY.Count; i++)
		{
			#region LAYERS
			
			List<ForestLayer> layers = LAYERS_DICTIONARY.Values.ElementAt(i);
			for (int p = 0; p < layers.Count; p++)
			{
				// The pair's outer edges LX and RX are projected at Z = LZ, not at the sprites' Z,
				// to measure in pixels how far each edge is from its side of the screen.
				Vector3 float_left = new Vector3(layers[p].LX, layers[p].LEFT.position.y, layers[p].LZ);
				Vector3 float_lefts = World.gameCamera.thisCamera.WorldToScreenPoint(float_left);
				Vector3 float_right = new Vector3(layers[p].RX, layers[p].RIGHT.position.y, layers[p].LZ);
				Vector3 float_rights = World.gameCamera.thisCamera.WorldToScreenPoint(float_right);
				float screen_left = Mathf.Abs(float_lefts.x);
				float screen_right = Mathf.Abs(Screen.width - float_rights.x);
				// The reverser is 1 when the hero is nearer the right edge and -1 when nearer the
				// left, picking the side that may need a sprite moved to it.
				float front_left = Mathf.Abs(layers[p].LX - World.hero.XPos);
				float front_right = Mathf.Abs(layers[p].RX - World.hero.XPos);
				int layer_reverser;
				if (front_left > front_right)
				{
					layer_reverser = 1;
				}
				else
				{
					layer_reverser = -1;
				}

				//Move the far half of the layer in front of the hero
				if (!layers[p].READY)
				{
					// When the near edge comes within half a screen width of its screen side, the
					// far sprite jumps past the near edge, extending the pair one width that way.
					// With width 44, LX -22 and RX 66, a left jump puts the RIGHT sprite at -44
					// and sets LX -66 and RX 22.
					if ((layer_reverser == -1 && screen_left < AWAY_FROM_CENTER) || (layer_reverser == 1 && screen_right < AWAY_FROM_CENTER))
					{
						ForestLayer layer = layers[p];
						float half_width = layer.LXYZ / 2f;
						// GORIGHT is the sprite that last jumped, which sits on side READY_R.
						// Jumping the same way again needs the other sprite, so it toggles;
						// reversing moves the same sprite back. The start values, RIGHT on side 1,
						// fit the initial layout.
						if (layer_reverser == layer.READY_R)
						{
							if (layer.GORIGHT == layer.LEFT)
								layer.GORIGHT = layer.RIGHT;
							else
								layer.GORIGHT = layer.LEFT;
						}
						if (layer_reverser == -1)
						{
							layer.GORIGHT.position = new Vector3(layer.LX - half_width, layer.LEFT.position.y, layer.LEFT.position.z);
							layer.LX = layer.LX - layer.LXYZ;
							layer.RX = layer.RX - layer.LXYZ;
						}
						else if (layer_reverser == 1)
						{
							layer.GORIGHT.position = new Vector3(layer.RX + half_width, layer.RIGHT.position.y, layer.RIGHT.position.z);
							layer.LX = layer.LX + layer.LXYZ;
							layer.RX = layer.RX + layer.LXYZ;
						}
						// READY blocks further jumps until the edge is back beyond half a screen;
						// ForestLayer is a struct, so the changed copy is written back into the
						// list.
						layer.READY_R = layer_reverser;
						layer.READY = true;
						layers[p] = layer;
					}
				}
				else if ((layer_reverser == -1 && screen_left > AWAY_FROM_CENTER) || (layer_reverser == 1 && screen_right > AWAY_FROM_CENTER))
				{
					// The edge has moved off again, so its next approach may trigger a jump.
					ForestLayer layer = layers[p];
					layer.READY = false;
					layers[p] = layer;
				}
						
				// Key 0, the background, does not slide during a step.
				if (LAYERS_START != -1f && i != 0)
				{
					//Use smoother
					if (interpolation >= 1f)
					{
						layers[p].LEFT.position = new Vector3(layers[p].LEFT.position.x, layers[p].LALTITUDE_END, layers[p].LZ_END);
						layers[p].RIGHT.position = new Vector3(layers[p].RIGHT.position.x, layers[p].LALTITUDE_END, layers[p].LZ_END);
						// Layer 6's last sprite is the last one this loop touches, so once it
						// snaps every layer has finished: sliding stops, IN_CENTER lets Use work
						// again and the walk stops.
						if (i == 6 && p == (layers.Count - 1))
						{
							LAYERS_START = -1f;
							World.IN_CENTER = true;
							World.hero.StopWalking();
						}
					}
					else
					{
						// Linear slide: at interpolation 0.25 a grass sprite going from Z 3 to 0
						// sits at 2.25.
						float dep = layers[p].LZ_START + (layers[p].LZ_END - layers[p].LZ_START) * interpolation;
						float alt = layers[p].LALTITUDE_START + (layers[p].LALTITUDE_END - layers[p].LALTITUDE_START) * interpolation;
						layers[p].LEFT.position = new Vector3(layers[p].LEFT.position.x, alt, dep);
						layers[p].RIGHT.position = new Vector3(layers[p].RIGHT.position.x, alt, dep);
					}
				}
			}
			LAYERS_DICTIONARY[LAYERS_DICTIONARY.Keys.ElementAt(i)] = layers;

			//Update objects of hidden layers
			if (i != 0 && Array.IndexOf(VISIBLE_POSITIONS, i) == -1)
			{
				// Reached for shown layers only; each frame they move their house and girl to the
				// point nearest the hero and spawn or drop nearby poltergeists.
				if (!IS_CREDITS)
				{
					BEHAVIOUR_Interval_H(i);
				}
				if (GIRLS_ENABLED)
				{
					BEHAVIOUR_Interval_G(i);
				}
				if (IS_EVIL && POLTERGEISTS_SET.Count > 0)
				{
					BEHAVIOUR_Interval_P(i);
				}
			}
			
			#endregion

			#region OBJECTS

			//HOUSES
			if (HOUSES_BEHAVIOUR_DIC.Count > i)
			{
				// Each house reads the start and end values GO set; the sixth house, i == 5,
				// clears the flag once all have snapped.
				ForestBehaviour the_behaviour = HOUSES_BEHAVIOUR_DIC.Values.ElementAt(i);
				if (HOUSES_MOVING != -1f)
				{
					ForestObject the_object = HOUSES_PORT_DICTIONARY.Values.ElementAt(i);

					//Use smoother
					if (interpolation >= 1f)
					{
						the_object.OBJECT_PLACE.position = new Vector3(the_object.OBJECT_PLACE.position.x, the_behaviour.ALTITUDE_END, the_behaviour.DEPTH_END);
						if (i == 5)
							HOUSES_MOVING = -1f;
					}
					else
					{
						float dep = the_behaviour.DEPTH_START + (the_behaviour.DEPTH_END - the_behaviour.DEPTH_START) * interpolation;
						float alt = the_behaviour.ALTITUDE_START + (the_behaviour.ALTITUDE_END - the_behaviour.ALTITUDE_START) * interpolation;
						the_object.OBJECT_PLACE.position = new Vector3(the_object.OBJECT_PLACE.position.x, alt, dep);
					}
				}
				HOUSES_BEHAVIOUR_DIC[HOUSES_BEHAVIOUR_DIC.Keys.ElementAt(i)] = the_behaviour;
			}
			
			//GIRLS
			if (GIRLS_BEHAVIOUR_DIC.Count > i)
			{
				ForestBehaviour the_behaviour = GIRLS_BEHAVIOUR_DIC.Values.ElementAt(i);
				if (GIRLS_MOVING != -1f)
				{
					ForestObject the_object = GIRLS_PORT_DICTIONARY.Values.ElementAt(i);

					//Use smoother
					if (interpolation >= 1f)
					{
						the_object.OBJECT_PLACE.position = new Vector3(the_object.OBJECT_PLACE.position.x, the_behaviour.ALTITUDE_END, the_behaviour.DEPTH_END);
						if (i == 5)
						{
							GIRLS_MOVING = -1f;
							// The girl of the layer the hero stepped onto loses her point, which
							// is also gone from the shared segment cache, so BEHAVIOUR_Interval_G
							// moves her to another point or leaves her where she is.
							if (GIRL_FLYING_AWAY)
							{
								//Girl has gone
								for (int b = 0; b < GIRLS_POINTS[ACTIVE_LAYER].Count; b++)
								{
									if (GIRLS_POINTS[ACTIVE_LAYER][b].HORIZONTAL == GIRLS_BEHAVIOUR_DIC[ACTIVE_LAYER].FORESTP.HORIZONTAL)
									{
										GIRLS_POINTS[ACTIVE_LAYER].RemoveAt(b);
										break;
									}
								}

								Sounds.play(Sounds.audioSource2, Sounds.sounds["bird_fly_away"], -1f, true);
								GIRL_FLYING_AWAY = false;
							}
							// A pending dream removes every girl and darkens the screen into the
							// dream.
							if (DREAM_PENDING)
							{
								RemoveGirls();
								ScreenDarken.DarkenScreen(ScreenDarken.Actions.BEGIN_DREAM);
								DREAM_PENDING = false;
							}
						}
					}
					else
					{
						float dep = the_behaviour.DEPTH_START + (the_behaviour.DEPTH_END - the_behaviour.DEPTH_START) * interpolation;
						float alt = the_behaviour.ALTITUDE_START + (the_behaviour.ALTITUDE_END - the_behaviour.ALTITUDE_START) * interpolation;
						the_object.OBJECT_PLACE.position = new Vector3(the_object.OBJECT_PLACE.position.x, alt, dep);
					}
				}
				// RemoveGirls may have replaced GIRLS_BEHAVIOUR_DIC with an empty one earlier in
				// this iteration; writing back then would add an entry to it, so the write is
				// skipped once girls are disabled.
				if (GIRLS_ENABLED)
				{
					GIRLS_BEHAVIOUR_DIC[GIRLS_BEHAVIOUR_DIC.Keys.ElementAt(i)] = the_behaviour;
				}
			}
			
			//POLTERGEISTS
			if (POLTERGEISTS_BEHAVIOUR_DIC.Count > i)
			{
				List<ForestBehaviour> temp_behaviour = POLTERGEISTS_BEHAVIOUR_DIC.Values.ElementAt(i);
				if (POLTERGEISTS_MOVING != -1f)
				{
					for (int p = 0; p < temp_behaviour.Count; p++)
					{
						// A behaviour's object may have been destroyed, so entries without an
						// object are skipped.
						if (temp_behaviour[p].FORESTP.FOREST_OBJECT.OBJECT != null)
						{
							Transform place = temp_behaviour[p].FORESTP.FOREST_OBJECT.OBJECT_PLACE;
							
							//Use smoother
							if (interpolation >= 1f)
							{
								place.position = new Vector3(place.position.x, temp_behaviour[p].ALTITUDE_END, temp_behaviour[p].DEPTH_END);
							}
							else
							{
								float dep = temp_behaviour[p].DEPTH_START + (temp_behaviour[p].DEPTH_END - temp_behaviour[p].DEPTH_START) * interpolation;
								float alt = temp_behaviour[p].ALTITUDE_START + (temp_behaviour[p].ALTITUDE_END - temp_behaviour[p].ALTITUDE_START) * interpolation;
								place.position = new Vector3(place.position.x, alt, dep);
							}
						}
					}
				}
				// Poltergeist sliding ends with the houses: the flag drops in the frame the last
				// house snaps, both driven by the same interpolation.
				if (HOUSES_MOVING == -1f)
				{
					POLTERGEISTS_MOVING = -1f;
				}
				POLTERGEISTS_BEHAVIOUR_DIC[POLTERGEISTS_BEHAVIOUR_DIC.Keys.ElementAt(i)] = temp_behaviour;
			}
			
			#endregion
		}
		
		#region HERO MOVEMENTS
		
		//Houses
		if (!IS_CREDITS)
		{
			// Leaving the generation zone moves its centre one full distance that way; ShiftHouses
			// derives the new borders and re-places the shown layers. Girls and poltergeists below
			// use the same scheme.
			if (World.hero.XPos < HOUSES_NEG)
			{
				HOUSES_CENTER = HOUSES_NEG - HOUSES_HALF_DISTANCE;
				ShiftHouses();
			}
			else if (World.hero.XPos > HOUSES_POS)
			{
				HOUSES_CENTER = HOUSES_POS + HOUSES_HALF_DISTANCE;
				ShiftHouses();
			}
		}
		
		//Girls
		if (GIRLS_ENABLED)
		{
			if (World.hero.XPos < GIRLS_NEG)
			{
				GIRLS_CENTER = GIRLS_NEG - GIRLS_HALF_DISTANCE;
				ShiftGirls();
			}
			else if (World.hero.XPos > GIRLS_POS)
			{
				GIRLS_CENTER = GIRLS_POS + GIRLS_HALF_DISTANCE;
				ShiftGirls();
			}
		}
		
		#endregion
		
		#region ENVIRONMENT DAMAGE
		if (IS_EVIL)
		{
			// Sanity changes every frame by speed times frame time: at speed 0.6 and 60 frames per
			// second that is 0.01 per frame.
			World.hero.UpdateSanity(environment_damage_speed * Time.deltaTime, HUD_CONTROLLER, false);

			//Poltergeists
			if (POLTERGEISTS_SET.Count > 0)
			{
				if (World.hero.XPos < POLTERGEISTS_NEG)
				{
					POLTERGEISTS_CENTER = POLTERGEISTS_NEG - POLTERGEISTS_HALF_DISTANCE;
					ShiftPoltergeists();
				}
				else if (World.hero.XPos > POLTERGEISTS_POS)
				{
					POLTERGEISTS_CENTER = POLTERGEISTS_POS + POLTERGEISTS_HALF_DISTANCE;
					ShiftPoltergeists();
				}
			}
		}
		#endregion
		
		//Place clouds
		CLOUDS_TRANSFORM.position = new Vector3(World.hero.XPos, World.hero.YPos + 10f, World.hero.ZPos + 10.8f);

		// Credits mode paints pledger names; the base game checks for a house door and Use input
		// instead.
		if (IS_CREDITS)
		{
			PLEDGERS_SHOW();
		}
		else
		{
			//Check if a house door is near
			if (HERO_AT_HOUSE(ACTIVE_LAYER))
			{
				NEAR_HOUSE = true;
			}
			else
			{
				NEAR_HOUSE = false;
			}
			
			//Check user 'Use' actions
			if (World.IN_CENTER)
			{
				// While the key is held, USE_PRESSED stays set, so holding Use or Up does not
				// enter again. It is cleared when Up is not held or on releasing Use.
				if (USE_PRESSED)
				{
					if ((Input.GetAxis("Vertical") <= 0f) || Input.GetButtonUp("Use"))
					{
						USE_PRESSED = false;
					}
				}
				else if ((Input.GetAxis("Vertical") > 0f) || Input.GetButtonDown("Use"))
				{
					USE_PRESSED = true;
					// Use or Up enters a house only at a door on the active layer and only while
					// no step is sliding; entering picks the next level and leaves the scene
					// change to ScreenDarken.
					if (NEAR_HOUSE)
					{
						House.nextLevel = House.GetRandomLevel(0f);
						ScreenDarken.DarkenScreen(ScreenDarken.Actions.GO_TO_HOUSE_TIMELINE);
						Sounds.play(Sounds.audioSource2, Sounds.sounds["door_open_close"], -1f, true);
					}
				}
			}
		}

		//If girl nearby, play birds
		if (GIRLS_ENABLED)
		{
			GirlNearby();
		}

		//Ambient sounds
		if (!World.IS_SCENERY_AUDIO)
		{
			Sounds.changeVolumeTick();
		}
		if (!IS_CREDITS)
		{
			Sounds.PlayAmbient("scary_forest", false);
		}
	}
	
	#endregion
	
	#region PLEDGERS
	
	//Tree in front of the hero
	private static Nullable<ForestTree> GetHeroTree()
	{
		// Hero X relative to the trees pair's LX, the frame of the tree tables.
		float hero_x = World.hero.XPos - LAYERS_DICTIONARY[ACTIVE_LAYER][1].LX;

		// -1 when the hero is between trees or exactly on a tree border, as GetIntervalID uses
		// strict bounds.
		int tree_n = GetIntervalID(hero_x, TREE_INTERVALS_DICTIONARY[ACTIVE_LAYER]);
		if (tree_n == -1)
		{
			return null;
		}
		
		ForestTree ft = new ForestTree();
		// LAYER numbers the tree within its sprite, 1 to 12, whether it came from the first or the
		// shifted copy.
		if (tree_n < TREES_PER_LAYER)
		{
			ft.LAYER = tree_n + 1;
		}
		else
		{
			ft.LAYER = tree_n - TREES_PER_LAYER + 1;
		}
		// ID counts trees along the whole row: floor(LX / width) changes by 1 with each jump of
		// the pair. At LX -22 and width 44 it is -1, so tree index 5 gets ID -12 + 5 = -7.
		ft.ID = (Mathf.FloorToInt(LAYERS_DICTIONARY[ACTIVE_LAYER][1].LX / LAYERS_DICTIONARY[ACTIVE_LAYER][1].LXYZ) * TREES_PER_LAYER) + tree_n;
		return ft;
	}
	
	//Get pledger index for a tree
	private static Nullable<int> GetTooltip(int in_which, int well)
	{
		//Each shot holds 42 names
		well += 21;
		// IDs -21 to 20 map to slots 0 to 41, and trees further out show no name; ID -7 gives slot
		// 14.
		if ((well < 0) || (well >= 42))
		{
			return null;
		}
		
		// Layers 1 and 4 use the first block of 42 names, 2 and 5 the second, 3 and 6 the third,
		// so layer 5 with slot 14 gives name 56. The result is null when that index is past the
		// list.
		int step_n = (in_which - 1) % 3;
		int real_n = step_n * 42 + well;
		if ((real_n >= PLEDGERS_TREES.Count) || (real_n < 0))
		{
			return null;
		}
		return real_n;
	}
	
	//Show pledgers names on trees
	private static void PLEDGERS_SHOW()
	{
		// Stores the name in front of the hero in pledgers_last_text_id for other code to read.
		Nullable<ForestTree> hero_tree = GetHeroTree();
		if (!hero_tree.HasValue)
		{
			pledgers_last_text_id = null;
		}
		else
		{
			pledgers_last_text_id = GetTooltip(ACTIVE_LAYER, hero_tree.Value.ID);
		}

		World.styles[World.Styles.TREE_PLEDGERS].SetStyleStates();
		
		//Re-calculate texture size
		PLEDGERS_HOR_TEXTURE_SIZE = PLEDGERS_TEXTURE_SIZE * Screen.height / STANDARD_SCREEN_HEIGHT;
		PLEDGERS_HOR_TEXTURE_SIZE_DIV_2 = PLEDGERS_HOR_TEXTURE_SIZE / 2f;

		// Every layer, shown or faded, is processed each frame.
		for (int i = 1; i <= POSITIONS_NUMBER; i++)
		{
			//Visible trees
			List<ForestTree> temp = new List<ForestTree>();
			for (int p = 0; p < TREE_INTERVALS_DICTIONARY[i].Count; p++)
			{
				ForestTree tree = new ForestTree();
				
				Vector2 current_tree = TREE_INTERVALS_DICTIONARY[i][p];
				Vector3 f_left = new Vector3(current_tree.x + LAYERS_DICTIONARY[i][1].LX, LAYERS_DICTIONARY[i][2].LEFT.position.y, LAYERS_DICTIONARY[i][2].LZ);
				Vector3 f_lefts = World.gameCamera.thisCamera.WorldToScreenPoint(f_left);
				Vector3 f_right = new Vector3(TREE_INTERVALS_DICTIONARY[i][p].y + LAYERS_DICTIONARY[i][1].LX, LAYERS_DICTIONARY[i][2].LEFT.position.y, LAYERS_DICTIONARY[i][2].LZ);
				Vector3 f_rights = World.gameCamera.thisCamera.WorldToScreenPoint(f_right);
				float s_left = Mathf.Abs(f_lefts.x);
				float s_right = Mathf.Abs(Screen.width - f_rights.x);

				// A tree counts as visible when either end is within half a screen of its screen
				// side, the same test as the sprite leapfrogging.
				if ((s_left < AWAY_FROM_CENTER) || (s_right < AWAY_FROM_CENTER))
				{
					// SIDE is 1 when the tree's left end lies within one width centred on the LEFT
					// trees sprite, else 2 for the RIGHT sprite.
					if (f_left.x >= LAYERS_DICTIONARY[i][1].LEFT.position.x - LAYERS_DICTIONARY[i][1].LXYZ / 2f
					    && f_left.x <= LAYERS_DICTIONARY[i][1].LEFT.position.x + LAYERS_DICTIONARY[i][1].LXYZ / 2f)
						tree.SIDE = 1;
					else
						tree.SIDE = 2;

					if (p < TREES_PER_LAYER)
						tree.LAYER = p + 1;
					else
						tree.LAYER = p - TREES_PER_LAYER + 1;

					tree.ID = (Mathf.FloorToInt(LAYERS_DICTIONARY[i][1].LX / LAYERS_DICTIONARY[i][1].LXYZ) * TREES_PER_LAYER) + p;

					temp.Add(tree);
				}
			}

			//Reset offsets
			for (int p = 0; p < LAYERS_DICTIONARY[i][2].L_O.Renderer.materials.Length; p++)
			{
				// Every pledger material offset is reset first, so a tree that left view does not
				// keep its old name.
				LAYERS_DICTIONARY[i][2].L_O.Renderer.materials[p].mainTextureOffset = new Vector2(0f, 0f);
				LAYERS_DICTIONARY[i][2].R_O.Renderer.materials[p].mainTextureOffset = new Vector2(0f, 0f);
			}

			//Show names
			for (int p = 0; p < temp.Count; p++)
			{
				Nullable<int> tooltip = GetTooltip(i, temp[p].ID);
				Material mt;
				if (temp[p].SIDE == 1)
				{
					// The tree number selects the material, index LAYER-1, on the pledger sprite
					// for its side.
					mt = LAYERS_DICTIONARY[i][2].L_O.Renderer.materials[temp[p].LAYER - 1];
				}
				else
				{
					mt = LAYERS_DICTIONARY[i][2].R_O.Renderer.materials[temp[p].LAYER - 1];
				}

				if (!tooltip.HasValue)
				{
					mt.mainTextureOffset = new Vector2(0.9375f, 0.125f);
					mt.mainTextureScale = new Vector2(0.0625f, -0.125f);
				}
				else
				{
					// The atlas is 16 columns by 8 rows; scale (1/16, -1/8) shows one cell read
					// downward from the offset. Name 37 gives column 5, row 2 and offset (0.3125,
					// 0.75).
					int x = tooltip.Value % 16;
					int y = tooltip.Value / 16;

					mt.mainTextureOffset = new Vector2(x * 1f / 16f, 1f - y * 1f / 8f);
					mt.mainTextureScale = new Vector2(0.0625f, -0.125f);
				}
			}
		}
	}
	
	#endregion
	
	#region OBJECTS
	
	//Girl nearby detection
	private static void GirlNearby()
	{
		// Checks the girls of the two shown layers below the active key, wrapped into 1 to 6: with
		// ACTIVE_LAYER 1 they are 6 and 5. The active layer's own girl is hidden, so it is not
		// checked.
		int first_off = ACTIVE_LAYER - 1;
		int second_off = ACTIVE_LAYER - 2;

		if (first_off < 1)
			first_off += POSITIONS_NUMBER;
		if (second_off < 1)
			second_off += POSITIONS_NUMBER;

		Vector3 first_point = World.gameCamera.thisCamera.WorldToScreenPoint(GIRLS_PORT_DICTIONARY[first_off].OBJECT_PLACE.position);
		Vector3 second_point = World.gameCamera.thisCamera.WorldToScreenPoint(GIRLS_PORT_DICTIONARY[second_off].OBJECT_PLACE.position);
		// A girl counts as near when her screen X lies between 0 and the screen width; BIRD_HEARD
		// keeps the sound to one play until both are off screen again.
		if ((0f <= first_point.x && first_point.x <= Screen.width) || (0f <= second_point.x && second_point.x <= Screen.width))
		{
			if (!BIRD_HEARD)
			{
				Sounds.play(Sounds.audioSource2, Sounds.getRandomSound("bird", null, null), -1f, true);
				BIRD_HEARD = true;
			}
		}
		else
		{
			BIRD_HEARD = false;
		}
	}
	
	//Move the hero one layer deeper (+1) or back (-1)
	public static void GO(int this_delta)
	{
		// Stepping to the lower key (+1) needs the hero inside a passage and not at a house door;
		// stepping back (-1) is allowed anywhere. Any other delta does nothing.
		if (this_delta == -1 || (this_delta == 1 && HeroInPassage(ACTIVE_LAYER)))
		{
			// IN_CENTER stays false until Update finishes the slide, which blocks Use during the
			// step.
			World.IN_CENTER = false;
			
			//Layer that becomes hidden
			int FIRST_LAYER;
			// FIRST_LAYER is the layer that fades out: on +1 the current active layer, one below
			// VISIBLE_POSITIONS[0]; on -1 the lowest shown key, one above VISIBLE_POSITIONS[2].
			// From the start, +1 gives 5 and -1 gives 3.
			if (this_delta == 1)
			{
				FIRST_LAYER = VISIBLE_POSITIONS[0] - this_delta;
			}
			else
			{
				FIRST_LAYER = VISIBLE_POSITIONS[VISIBLE_POSITIONS.Length - 1] - this_delta;
			}
			// Wraps in the step's direction: on +1, VISIBLE_POSITIONS[0] = 1 gives 0 and then 6.
			if (FIRST_LAYER < 1 || FIRST_LAYER > POSITIONS_NUMBER)
				FIRST_LAYER = FIRST_LAYER + POSITIONS_NUMBER * this_delta;
			
			//Fade it out
			foreach (ForestLayer temp in LAYERS_DICTIONARY[FIRST_LAYER])
			{
				temp.L_O.FadeTo(Visibility.Layers.LAYER_WORLD, 0f, 1f);
				temp.R_O.FadeTo(Visibility.Layers.LAYER_WORLD, 0f, 1f);
			}
			if (!IS_CREDITS)
			{
				HOUSES_PORT_DICTIONARY[FIRST_LAYER].VISIBILITY.FadeTo(Visibility.Layers.LAYER_WORLD, 0f, 1f);
			}
			
			if (GIRLS_ENABLED)
			{
				GIRLS_PORT_DICTIONARY[FIRST_LAYER].VISIBILITY.FadeTo(Visibility.Layers.LAYER_WORLD, 0f, 1f);
				// On -1 the old active layer becomes a shown lower layer, so its girl fades in if
				// it still has points.
				if (FIRST_LAYER != ACTIVE_LAYER && GIRLS_POINTS[ACTIVE_LAYER].Count > 0)
				{
					GIRLS_PORT_DICTIONARY[ACTIVE_LAYER].VISIBILITY.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
				}
				
				//The visible girl of the active layer leaves
				Vector3 final_point = World.gameCamera.thisCamera.WorldToScreenPoint(GIRLS_PORT_DICTIONARY[ACTIVE_LAYER].OBJECT_PLACE.position);
				// The girl on the layer being left counts as seen when within 100 pixels of the
				// screen; her point is removed from the list, which is also the segment cache, so
				// she does not come back there.
				if (-100f <= final_point.x && final_point.x <= Screen.width + 100)
				{
					for (int i = 0; i < GIRLS_POINTS[ACTIVE_LAYER].Count; i++)
					{
						if (GIRLS_POINTS[ACTIVE_LAYER][i].HORIZONTAL == GIRLS_BEHAVIOUR_DIC[ACTIVE_LAYER].FORESTP.HORIZONTAL)
						{
							GIRLS_POINTS[ACTIVE_LAYER].RemoveAt(i);
							break;
						}
					}
				}
			}
			
			if (IS_EVIL && POLTERGEISTS_SET.Count > 0)
			{
				for (int i = 0; i < POLTERGEISTS_BEHAVIOUR_DIC[FIRST_LAYER].Count; i++)
				{
					if (POLTERGEISTS_BEHAVIOUR_DIC[FIRST_LAYER][i].FORESTP.FOREST_OBJECT.OBJECT != null)
					{
						POLTERGEISTS_BEHAVIOUR_DIC[FIRST_LAYER][i].FORESTP.FOREST_OBJECT.POLTERGEIST_CONTROLLER.FadeTo(Visibility.Layers.LAYER_WORLD, 0f, 1f);
					}
				}
			}
			
			//Changing the active layer
			ACTIVE_LAYER = ACTIVE_LAYER - this_delta;
			// Same wrap: +1 from key 1 gives 6, -1 from key 6 gives 1.
			if (ACTIVE_LAYER < 1 || ACTIVE_LAYER > POSITIONS_NUMBER)
				ACTIVE_LAYER = ACTIVE_LAYER + POSITIONS_NUMBER * this_delta;
			
			if (GIRLS_ENABLED)
			{
				// The girl on the layer the hero now stands on is faded out.
				GIRLS_PORT_DICTIONARY[ACTIVE_LAYER].VISIBILITY.FadeTo(Visibility.Layers.LAYER_WORLD, 0f, 1f);
			}
			
			// SEGMENT_INDEX follows ACTIVE_LAYER without wrapping, so after six +1 steps from the
			// start it is -1 while the layer key is 5 again.
			SEGMENT_INDEX = SEGMENT_INDEX - this_delta;
			
			//Layer that is moved to the other side
			int HIDDEN_LAYER;
			// HIDDEN_LAYER is the layer that fades in: on +1 the faded key two below the new
			// active layer, VISIBLE_POSITIONS[2]; on -1 VISIBLE_POSITIONS[0], which is the new
			// active layer itself.
			if (this_delta == 1)
				HIDDEN_LAYER = VISIBLE_POSITIONS[VISIBLE_POSITIONS.Length - 1];
			else
				HIDDEN_LAYER = VISIBLE_POSITIONS[0];
			
			float hidden_z = LAYERS_DICTIONARY[HIDDEN_LAYER][0].LEFT.position.z;
			// A layer to fade in that lies on the far side of the hero's Z for this step direction
			// must wrap to the other end of the stack; its poltergeists are destroyed and their
			// behaviours dropped since they belonged to its old place.
			bool moved = (this_delta == 1 && hidden_z < World.hero.ZPos) || (this_delta == -1 && hidden_z > World.hero.ZPos);
			if (moved)
			{
				if (IS_EVIL && POLTERGEISTS_SET.Count > 0)
				{
					POLTERGEISTS_BEHAVIOUR_DIC[HIDDEN_LAYER] = new List<ForestBehaviour>();
					for (int i = 0; i < POLTERGEISTS_POINTS[HIDDEN_LAYER].Count; i++)
					{
						UnityEngine.Object.Destroy(POLTERGEISTS_POINTS[HIDDEN_LAYER][i].FOREST_OBJECT.OBJECT);
					}
				}
			}
			
			//Place objects on the hidden layer
			if (!IS_CREDITS)
			{
				// On +1 the newly shown layer is two keys below the active one, so it gets segment
				// SEGMENT_INDEX-2: from the start, layer 2 gets segment 2. On -1 the faded-in
				// layer is the active one and gets SEGMENT_INDEX.
				if (this_delta == 1)
				{
					int segment = SEGMENT_INDEX - 2;
					PlaceHouses(HIDDEN_LAYER, segment, true, false);
					if (GIRLS_ENABLED)
					{
						PlaceGirls(HIDDEN_LAYER, segment, true, false);
						// The girl on the layer the hero arrives at flies away if within 100
						// pixels of the screen; if she is also within 2.5 units of the hero's X
						// and dreams are enabled, one roll against GIRL_DREAM_PROBABILITY can
						// queue a dream for the end of the step.
						Vector3 position_second = World.gameCamera.thisCamera.WorldToScreenPoint(GIRLS_PORT_DICTIONARY[ACTIVE_LAYER].OBJECT_PLACE.position);
						if (position_second.x >= -100f && position_second.x <= Screen.width + 100)
						{
							GIRL_FLYING_AWAY = true;
							if (DREAM_ENABLED)
							{
								if (Mathf.Abs(World.hero.XPos - GIRLS_PORT_DICTIONARY[ACTIVE_LAYER].OBJECT_PLACE.position.x) <= 2.5f
								    && UnityEngine.Random.value <= GIRL_DREAM_PROBABILITY)
								{
									DREAM_PENDING = true;
								}
							}
						}
					}
					if (IS_EVIL && POLTERGEISTS_SET.Count > 0)
					{
						PlacePoltergeists(HIDDEN_LAYER, segment, false);
					}
				}
				else
				{
					PlaceHouses(HIDDEN_LAYER, SEGMENT_INDEX, true, false);
					if (GIRLS_ENABLED)
					{
						PlaceGirls(HIDDEN_LAYER, SEGMENT_INDEX, true, false);
					}
					if (IS_EVIL && POLTERGEISTS_SET.Count > 0)
					{
						PlacePoltergeists(HIDDEN_LAYER, SEGMENT_INDEX, false);
					}
				}
			}
			
			//Move the hidden layer to the other side
			if (moved)
			{
				foreach (ForestLayer layer in LAYERS_DICTIONARY[HIDDEN_LAYER])
				{
					// Wrapping shifts the layer by six steps at once, Z by 18 and height by six
					// times its per-step change, so after this step's 3-unit slide it lands one
					// place from the far end. The house, girl and poltergeists on that layer
					// follow using OBJECT_DEPTH.
					float left_y = layer.LEFT.position.y + 6f * layer.LALTITUDE * this_delta;
					float right_y = layer.RIGHT.position.y + 6f * layer.LALTITUDE * this_delta;
					float left_z = layer.LEFT.position.z + 18f * this_delta;
					float right_z = layer.RIGHT.position.z + 18f * this_delta;
					layer.LEFT.position = new Vector3(layer.LEFT.position.x, left_y, left_z);
					layer.RIGHT.position = new Vector3(layer.RIGHT.position.x, right_y, right_z);
				}
				
				if (!IS_CREDITS)
				{
					//Houses
					ForestObject the_house = HOUSES_PORT_DICTIONARY[HIDDEN_LAYER];
					the_house.OBJECT_PLACE.position = new Vector3(the_house.OBJECT_PLACE.position.x,
					                                              the_house.OBJECT_PLACE.position.y + 6f * the_house.OBJECT_DEPTH * this_delta,
					                                              the_house.OBJECT_PLACE.position.z + 18f * this_delta);
					
					//Girls
					if (GIRLS_ENABLED)
					{
						ForestObject the_girl = GIRLS_PORT_DICTIONARY[HIDDEN_LAYER];
						the_girl.OBJECT_PLACE.position = new Vector3(the_girl.OBJECT_PLACE.position.x,
						                                             the_girl.OBJECT_PLACE.position.y + 6f * the_girl.OBJECT_DEPTH * this_delta,
						                                             the_girl.OBJECT_PLACE.position.z + 18f * this_delta);
					}
					
					//Poltergeists
					if (IS_EVIL && POLTERGEISTS_SET.Count > 0)
					{
						for (int i = 0; i < POLTERGEISTS_BEHAVIOUR_DIC[HIDDEN_LAYER].Count; i++)
						{
							ForestObject the_poltergeist = POLTERGEISTS_BEHAVIOUR_DIC[HIDDEN_LAYER][i].FORESTP.FOREST_OBJECT;
							if (the_poltergeist.OBJECT != null)
							{
								the_poltergeist.OBJECT_PLACE.position = new Vector3(the_poltergeist.OBJECT_PLACE.position.x,
								                                                    the_poltergeist.OBJECT_PLACE.position.y + 6f * the_poltergeist.OBJECT_DEPTH * this_delta,
								                                                    the_poltergeist.OBJECT_PLACE.position.z + 18f * this_delta);
							}
						}
					}
				}
			}
			
			//Fade the hidden layer in
			foreach (ForestLayer temp in LAYERS_DICTIONARY[HIDDEN_LAYER])
			{
				// The faded-in layer's sprites, house and poltergeists fade to full; its girl only
				// when it is not the hero's new layer.
				temp.L_O.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
				temp.R_O.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
			}
			if (!IS_CREDITS)
			{
				HOUSES_PORT_DICTIONARY[HIDDEN_LAYER].VISIBILITY.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
			}
			if (GIRLS_ENABLED && HIDDEN_LAYER != ACTIVE_LAYER)
			{
				GIRLS_PORT_DICTIONARY[HIDDEN_LAYER].VISIBILITY.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
			}
			if (IS_EVIL && POLTERGEISTS_SET.Count > 0)
			{
				for (int i = 0; i < POLTERGEISTS_BEHAVIOUR_DIC[HIDDEN_LAYER].Count; i++)
				{
					if (POLTERGEISTS_BEHAVIOUR_DIC[HIDDEN_LAYER][i].FORESTP.FOREST_OBJECT.OBJECT != null)
					{
						POLTERGEISTS_BEHAVIOUR_DIC[HIDDEN_LAYER][i].FORESTP.FOREST_OBJECT.POLTERGEIST_CONTROLLER.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
					}
				}
			}
			
			//Front layer stuck behind the camera
			if (this_delta == 1)
			{
				// On +1 the layer in front of the old active one may have passed below Z 0; it
				// wraps back by 18, so grass at -3 goes to 15 and then slides to 12, the place
				// layer 1 leaves.
				foreach (ForestLayer layer in LAYERS_DICTIONARY[VISIBLE_POSITIONS[0]])
				{
					if (layer.LEFT.position.z < 0f)
					{
						float left_y = layer.LEFT.position.y + 6f * layer.LALTITUDE * this_delta;
						float right_y = layer.RIGHT.position.y + 6f * layer.LALTITUDE * this_delta;
						float left_z = layer.LEFT.position.z + 18f * this_delta;
						float right_z = layer.RIGHT.position.z + 18f * this_delta;
						layer.LEFT.position = new Vector3(layer.LEFT.position.x, left_y, left_z);
						layer.RIGHT.position = new Vector3(layer.RIGHT.position.x, right_y, right_z);
					}
				}
			}
			
			//Prepare layers interpolation
			for (int i = 1; i < LAYERS_DICTIONARY.Count; i++)
			{
				List<ForestLayer> lhero = LAYERS_DICTIONARY.Values.ElementAt(i);
				for (int p = 0; p < lhero.Count; p++)
				{
					ForestLayer layer = lhero[p];
					// Every layer except the background slides one step: height by its LALTITUDE
					// and Z by 3 against the step direction, so grass at Z 3 goes to 0 on +1.
					// READY is cleared so leapfrogging re-checks after the slide.
					layer.LALTITUDE_START = layer.LEFT.position.y;
					layer.LALTITUDE_END = layer.LEFT.position.y - layer.LALTITUDE * this_delta;
					layer.LZ_START = layer.LEFT.position.z;
					layer.LZ_END = layer.LEFT.position.z - LAYER_DISTANCE * this_delta;
					layer.READY = false;
					lhero[p] = layer;
				}
				LAYERS_DICTIONARY[LAYERS_DICTIONARY.Keys.ElementAt(i)] = lhero;
			}
			
			//Prepare HOUSES interpolation
			for (int p = 0; p < HOUSES_BEHAVIOUR_DIC.Count; p++)
			{
				ForestBehaviour tp = HOUSES_BEHAVIOUR_DIC.Values.ElementAt(p);
				ForestObject the_object = HOUSES_PORT_DICTIONARY.Values.ElementAt(p);
				// Houses, girls and existing poltergeists get the same slide, with OBJECT_DEPTH as
				// their height change; Update drives all of them from LAYERS_START.
				tp.ALTITUDE_START = the_object.OBJECT_PLACE.position.y;
				tp.ALTITUDE_END = the_object.OBJECT_PLACE.position.y - the_object.OBJECT_DEPTH * this_delta;
				tp.DEPTH_START = the_object.OBJECT_PLACE.position.z;
				tp.DEPTH_END = the_object.OBJECT_PLACE.position.z - LAYER_DISTANCE * this_delta;
				HOUSES_BEHAVIOUR_DIC[HOUSES_BEHAVIOUR_DIC.Keys.ElementAt(p)] = tp;
				HOUSES_MOVING = 0f;
			}
			
			//Prepare GIRLS interpolation
			for (int p = 0; p < GIRLS_BEHAVIOUR_DIC.Count; p++)
			{
				ForestBehaviour tp = GIRLS_BEHAVIOUR_DIC.Values.ElementAt(p);
				ForestObject the_object = GIRLS_PORT_DICTIONARY.Values.ElementAt(p);
				tp.ALTITUDE_START = the_object.OBJECT_PLACE.position.y;
				tp.ALTITUDE_END = the_object.OBJECT_PLACE.position.y - the_object.OBJECT_DEPTH * this_delta;
				tp.DEPTH_START = the_object.OBJECT_PLACE.position.z;
				tp.DEPTH_END = the_object.OBJECT_PLACE.position.z - LAYER_DISTANCE * this_delta;
				GIRLS_BEHAVIOUR_DIC[GIRLS_BEHAVIOUR_DIC.Keys.ElementAt(p)] = tp;
				GIRLS_MOVING = 0f;
			}
			
			//Prepare POLTERGEISTS interpolation
			for (int p = 0; p < POLTERGEISTS_BEHAVIOUR_DIC.Count; p++)
			{
				List<ForestBehaviour> temp_lefts = POLTERGEISTS_BEHAVIOUR_DIC.Values.ElementAt(p);
				for (int i = 0; i < temp_lefts.Count; i++)
				{
					if (temp_lefts[i].FORESTP.FOREST_OBJECT.OBJECT != null)
					{
						ForestBehaviour tp = temp_lefts[i];
						Transform place = tp.FORESTP.FOREST_OBJECT.OBJECT_PLACE;
						tp.ALTITUDE_START = place.position.y;
						tp.ALTITUDE_END = place.position.y - tp.FORESTP.FOREST_OBJECT.OBJECT_DEPTH * this_delta;
						tp.DEPTH_START = place.position.z;
						tp.DEPTH_END = place.position.z - LAYER_DISTANCE * this_delta;
						temp_lefts[i] = tp;
					}
				}
				POLTERGEISTS_BEHAVIOUR_DIC[POLTERGEISTS_BEHAVIOUR_DIC.Keys.ElementAt(p)] = temp_lefts;
				POLTERGEISTS_MOVING = 0f;
			}
			
			//Step back into a passage
			if (this_delta == -1 && !HeroInPassage(ACTIVE_LAYER))
			{
				// After stepping back the hero may stand in no passage of the new layer, so the
				// hero walks to the nearest passage end clear of houses.
				World.hero.StartForestMove(NearestPassagePoint(ACTIVE_LAYER), 1f);
			}
			
			//Set visible layers in right order
			if (this_delta == 1)
			{
				// Faded-out keys become FIRST_LAYER and the next two in step order: +1 from the
				// start gives 5, 6 and 7 wrapped to 1; -1 gives 3, 2 and 1.
				VISIBLE_POSITIONS[0] = FIRST_LAYER;
				VISIBLE_POSITIONS[1] = FIRST_LAYER + 1;
				VISIBLE_POSITIONS[2] = FIRST_LAYER + 2;
			}
			else
			{
				VISIBLE_POSITIONS[2] = FIRST_LAYER;
				VISIBLE_POSITIONS[1] = FIRST_LAYER - 1;
				VISIBLE_POSITIONS[0] = FIRST_LAYER - 2;
			}
			for (int k = 0; k < VISIBLE_POSITIONS.Length; k++)
				if (VISIBLE_POSITIONS[k] < 1 || VISIBLE_POSITIONS[k] > POSITIONS_NUMBER)
					VISIBLE_POSITIONS[k] = VISIBLE_POSITIONS[k] - POSITIONS_NUMBER * this_delta;
			
			//Start interpolations
			LAYERS_START = 0f;
			// Starting the clock hands the slide to Update, which restores IN_CENTER when it ends.
			World.hero.StartWalking();
			WalkingTimeAccumulator = 0f;
			MultiStepsPlayedSound = true;
		}
	}
	
	//Generate HOUSES for a segment and attach them to a layer
	private static void PlaceHouses(int port, int segment, bool apply = true, bool avoid_hero = false)
	{
		// Draws a segment's points only when it has none; otherwise the cached list is reused, so
		// a segment looks the same whenever it returns. A list emptied by removals is drawn again.
		if (!HOUSES_CACHE.ContainsKey(segment) || HOUSES_CACHE[segment].Count == 0)
		{
			List<ForestPoint> temp_left = new List<ForestPoint>();
			int a_left = segment - 1;
			int a_alt_left = segment - 2;
			int a_right = segment + 1;
			int a_alt_right = segment + 2;
			// The segments one and two either side must exist in all three caches before the
			// spacing checks index them.
			PrepareSegments(segment, a_left, a_alt_left, a_right, a_alt_right);
			
			List<ForestPoint> hero_point = new List<ForestPoint>();
			// The hero as a point at its current X; only its HORIZONTAL matters to
			// CheckForIntersection.
			hero_point.Add(new ForestPoint(World.hero.XPos, Hero.Size));
			
			for (int i = 0; i < TOTAL_HOUSES_FREQUENTY; i++)
			{
				float position_left = HOUSES_NEG + GENERATION_MARGIN;
				float position_right = HOUSES_POS - GENERATION_MARGIN;
				// Rejection sampling: a position is redrawn until it keeps HOUSES_INTERVAL from
				// the houses of this and the four neighbouring segments, HOUSE_CLEARANCE from
				// their girls and poltergeists and, when asked, from the hero. There is no limit
				// on tries, so the zone width and gaps from settings must leave room for every
				// house.
				float accorded = UnityEngine.Random.Range(position_left, position_right);
				
				while (!(
					CheckForIntersection(temp_left, accorded, HOUSES_INTERVAL)
					&& CheckForIntersection(HOUSES_CACHE[a_left], accorded, HOUSES_INTERVAL)
					&& CheckForIntersection(HOUSES_CACHE[a_alt_left], accorded, HOUSES_INTERVAL)
					&& CheckForIntersection(HOUSES_CACHE[a_right], accorded, HOUSES_INTERVAL)
					&& CheckForIntersection(HOUSES_CACHE[a_alt_right], accorded, HOUSES_INTERVAL)
					
					&& CheckForIntersection(GIRLS_CACHE[segment], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(GIRLS_CACHE[a_left], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(GIRLS_CACHE[a_alt_left], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(GIRLS_CACHE[a_right], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(GIRLS_CACHE[a_alt_right], accorded, HOUSE_CLEARANCE)
					
					&& CheckForIntersection(POLTERGEISTS_CACHE[segment], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(POLTERGEISTS_CACHE[a_left], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(POLTERGEISTS_CACHE[a_alt_left], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(POLTERGEISTS_CACHE[a_right], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(POLTERGEISTS_CACHE[a_alt_right], accorded, HOUSE_CLEARANCE)
					
					&& (!avoid_hero || CheckForIntersection(hero_point, accorded, HOUSE_CLEARANCE))))
				{
					accorded = UnityEngine.Random.Range(position_left, position_right);
				}
				
				temp_left.Add(new ForestPoint(ObjectTypes.HOUSE, accorded));
			}
			HOUSES_CACHE[segment] = temp_left;
		}
		
		// The layer gets the cache's list object itself, not a copy; apply then moves the layer's
		// house to the nearest point at once.
		HOUSES_POINTS[port] = HOUSES_CACHE[segment];
		if (apply)
		{
			BEHAVIOUR_Interval_H(port);
		}
	}
	
	//Generate GIRLS for a segment and attach them to a layer
	private static void PlaceGirls(int port, int segment, bool apply = true, bool avoid_hero = false)
	{
		// Same caching and sampling as PlaceHouses, with GIRLS_INTERVAL between girls,
		// HOUSE_CLEARANCE from houses and GIRL_CLEARANCE from poltergeists and the hero.
		if (!GIRLS_CACHE.ContainsKey(segment) || GIRLS_CACHE[segment].Count == 0)
		{
			List<ForestPoint> temp_left = new List<ForestPoint>();
			int a_left = segment - 1;
			int a_alt_left = segment - 2;
			int a_right = segment + 1;
			int a_alt_right = segment + 2;
			PrepareSegments(segment, a_left, a_alt_left, a_right, a_alt_right);
			
			List<ForestPoint> hero_point = new List<ForestPoint>();
			hero_point.Add(new ForestPoint(World.hero.XPos, Hero.Size));
			
			for (int i = 0; i < GIRLS_FREQUENTY; i++)
			{
				float position_left = GIRLS_NEG + GENERATION_MARGIN;
				float position_right = GIRLS_POS - GENERATION_MARGIN;
				float accorded = UnityEngine.Random.Range(position_left, position_right);
				
				while (!(
					CheckForIntersection(temp_left, accorded, GIRLS_INTERVAL)
					&& CheckForIntersection(GIRLS_CACHE[a_left], accorded, GIRLS_INTERVAL)
					&& CheckForIntersection(GIRLS_CACHE[a_alt_left], accorded, GIRLS_INTERVAL)
					&& CheckForIntersection(GIRLS_CACHE[a_right], accorded, GIRLS_INTERVAL)
					&& CheckForIntersection(GIRLS_CACHE[a_alt_right], accorded, GIRLS_INTERVAL)
					
					&& CheckForIntersection(HOUSES_CACHE[segment], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(HOUSES_CACHE[a_left], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(HOUSES_CACHE[a_alt_left], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(HOUSES_CACHE[a_right], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(HOUSES_CACHE[a_alt_right], accorded, HOUSE_CLEARANCE)
					
					&& CheckForIntersection(POLTERGEISTS_CACHE[segment], accorded, GIRL_CLEARANCE)
					&& CheckForIntersection(POLTERGEISTS_CACHE[a_left], accorded, GIRL_CLEARANCE)
					&& CheckForIntersection(POLTERGEISTS_CACHE[a_alt_left], accorded, GIRL_CLEARANCE)
					&& CheckForIntersection(POLTERGEISTS_CACHE[a_right], accorded, GIRL_CLEARANCE)
					&& CheckForIntersection(POLTERGEISTS_CACHE[a_alt_right], accorded, GIRL_CLEARANCE)
					
					&& (!avoid_hero || CheckForIntersection(hero_point, accorded, GIRL_CLEARANCE))))
				{
					accorded = UnityEngine.Random.Range(position_left, position_right);
				}

				temp_left.Add(new ForestPoint(ObjectTypes.GIRL, accorded));
			}
			GIRLS_CACHE[segment] = temp_left;
		}
		
		GIRLS_POINTS[port] = GIRLS_CACHE[segment];
		
		//DEVELOP ONLY: girl right beside the start
		if (World.DEV_MODE && segment == 4 && port == 4)
		{
			// When World.DEV_MODE is set, the first girl of segment 4 on layer 4 is forced to X
			// -5; the cache and the layer refer to the same list, so both assignments set one
			// element.
			ForestPoint dev_point = new ForestPoint(ObjectTypes.GIRL, -5f);
			GIRLS_CACHE[segment][0] = dev_point;
			GIRLS_POINTS[port][0] = dev_point;
		}
		
		if (apply)
		{
			BEHAVIOUR_Interval_G(port);
		}
	}
	
	//Generate POLTERGEISTS for a segment and attach them to a layer
	private static void PlacePoltergeists(int port, int segment, bool avoid_hero = false)
	{
		// Same scheme with POLTERGEISTS_INTERVAL between poltergeists; each new point picks a
		// random prototype, which sets its width.
		if (!POLTERGEISTS_CACHE.ContainsKey(segment) || POLTERGEISTS_CACHE[segment].Count == 0)
		{
			List<ForestPoint> temp_left = new List<ForestPoint>();
			int P_LEFT = segment - 1;
			int P_ALT_LEFT = segment - 2;
			int P_RIGHT = segment + 1;
			int P_ALT_RIGHT = segment + 2;
			PrepareSegments(segment, P_LEFT, P_ALT_LEFT, P_RIGHT, P_ALT_RIGHT);
			
			List<ForestPoint> hero_point = new List<ForestPoint>();
			hero_point.Add(new ForestPoint(World.hero.XPos, Hero.Size));
			
			for (int i = 0; i < POLTERGEISTS_FREQUENTY; i++)
			{
				float position_left = POLTERGEISTS_NEG + GENERATION_MARGIN;
				float position_right = POLTERGEISTS_POS - GENERATION_MARGIN;
				float accorded = UnityEngine.Random.Range(position_left, position_right);
				
				while (!(
					CheckForIntersection(temp_left, accorded, POLTERGEISTS_INTERVAL)
					&& CheckForIntersection(POLTERGEISTS_CACHE[P_LEFT], accorded, POLTERGEISTS_INTERVAL)
					&& CheckForIntersection(POLTERGEISTS_CACHE[P_ALT_LEFT], accorded, POLTERGEISTS_INTERVAL)
					&& CheckForIntersection(POLTERGEISTS_CACHE[P_RIGHT], accorded, POLTERGEISTS_INTERVAL)
					&& CheckForIntersection(POLTERGEISTS_CACHE[P_ALT_RIGHT], accorded, POLTERGEISTS_INTERVAL)

					&& CheckForIntersection(HOUSES_CACHE[segment], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(HOUSES_CACHE[P_LEFT], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(HOUSES_CACHE[P_ALT_LEFT], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(HOUSES_CACHE[P_RIGHT], accorded, HOUSE_CLEARANCE)
					&& CheckForIntersection(HOUSES_CACHE[P_ALT_RIGHT], accorded, HOUSE_CLEARANCE)

					&& CheckForIntersection(GIRLS_CACHE[segment], accorded, GIRL_CLEARANCE)
					&& CheckForIntersection(GIRLS_CACHE[P_LEFT], accorded, GIRL_CLEARANCE)
					&& CheckForIntersection(GIRLS_CACHE[P_ALT_LEFT], accorded, GIRL_CLEARANCE)
					&& CheckForIntersection(GIRLS_CACHE[P_RIGHT], accorded, GIRL_CLEARANCE)
					&& CheckForIntersection(GIRLS_CACHE[P_ALT_RIGHT], accorded, GIRL_CLEARANCE)

					&& (!avoid_hero || CheckForIntersection(hero_point, accorded, GIRL_CLEARANCE))))
				{
					accorded = UnityEngine.Random.Range(position_left, position_right);
				}
				
				temp_left.Add(new ForestPoint(ObjectTypes.POLTERGEIST, accorded));
			}
			POLTERGEISTS_CACHE[segment] = temp_left;
		}
		
		POLTERGEISTS_POINTS[port] = POLTERGEISTS_CACHE[segment];
		// Applied on every call, unlike houses and girls; BEHAVIOUR_Interval_P does nothing while
		// a step slides.
		BEHAVIOUR_Interval_P(port);
	}
	
	//Make sure every cache holds the given segments
	private static void PrepareSegments(int segment, int left, int alt_left, int right, int alt_right)
	{
		// Adds empty lists for missing keys only, so existing segments keep their points; the
		// Place methods still treat an empty list as a segment to draw.
		int[] segments = new int[] {segment, left, alt_left, right, alt_right};
		foreach (int key in segments)
		{
			if (!HOUSES_CACHE.ContainsKey(key))
			{
				HOUSES_CACHE[key] = new List<ForestPoint>();
			}
		}
		foreach (int key in segments)
		{
			if (!GIRLS_CACHE.ContainsKey(key))
			{
				GIRLS_CACHE[key] = new List<ForestPoint>();
			}
		}
		foreach (int key in segments)
		{
			if (!POLTERGEISTS_CACHE.ContainsKey(key))
			{
				POLTERGEISTS_CACHE[key] = new List<ForestPoint>();
			}
		}
	}
	
	/// <summary>
	/// Returns true when the spot is clear, meaning no item's HORIZONTAL is closer than distance;
	/// an empty list is always clear. With distance 7, an item at 10 rejects points strictly
	/// between 3 and 17.
	/// </summary>
	private static bool CheckForIntersection(List<ForestPoint> items, float accorded_point, float distance)
	{
		for (int i = 0; i < items.Count; i++)
		{
			if (Mathf.Abs(accorded_point - items[i].HORIZONTAL) < distance)
			{
				return false;
			}
		}
		return true;
	}
	
	//Re-place HOUSES when the hero leaves the generation zone
	private static void ShiftHouses()
	{
		HOUSES_NEG = HOUSES_CENTER - HOUSES_HALF_DISTANCE;
		HOUSES_POS = HOUSES_CENTER + HOUSES_HALF_DISTANCE;
		
		// Refills the active layer and the two shown lower keys with segments SEGMENT_INDEX, -1
		// and -2. Segments that already have points keep them, so only segments without points are
		// drawn around the new centre.
		int a_left = ACTIVE_LAYER - 1;
		int a_alt_left = ACTIVE_LAYER - 2;
		if (a_left < 1)
		{
			a_left += POSITIONS_NUMBER;
		}
		if (a_alt_left < 1)
		{
			a_alt_left += POSITIONS_NUMBER;
		}
		
		// Lists for keys 1 to 4 are replaced with fresh empty ones before the refill; the cache
		// lists they pointed to stay as they were.
		HOUSES_POINTS[1] = new List<ForestPoint>();
		HOUSES_POINTS[2] = new List<ForestPoint>();
		HOUSES_POINTS[3] = new List<ForestPoint>();
		HOUSES_POINTS[4] = new List<ForestPoint>();
		PlaceHouses(ACTIVE_LAYER, SEGMENT_INDEX, true, false);
		PlaceHouses(a_left, SEGMENT_INDEX - 1, true, false);
		PlaceHouses(a_alt_left, SEGMENT_INDEX - 2, true, false);
	}
	
	//Re-place GIRLS when the hero leaves the generation zone
	private static void ShiftGirls()
	{
		GIRLS_NEG = GIRLS_CENTER - GIRLS_HALF_DISTANCE;
		GIRLS_POS = GIRLS_CENTER + GIRLS_HALF_DISTANCE;
		
		int a_left = ACTIVE_LAYER - 1;
		int a_alt_left = ACTIVE_LAYER - 2;
		if (a_left < 1)
		{
			a_left += POSITIONS_NUMBER;
		}
		if (a_alt_left < 1)
		{
			a_alt_left += POSITIONS_NUMBER;
		}
		
		GIRLS_POINTS[1] = new List<ForestPoint>();
		GIRLS_POINTS[2] = new List<ForestPoint>();
		GIRLS_POINTS[3] = new List<ForestPoint>();
		GIRLS_POINTS[4] = new List<ForestPoint>();
		PlaceGirls(ACTIVE_LAYER, SEGMENT_INDEX, true, false);
		PlaceGirls(a_left, SEGMENT_INDEX - 1, true, false);
		PlaceGirls(a_alt_left, SEGMENT_INDEX - 2, true, false);
	}
	
	//Re-place POLTERGEISTS when the hero leaves the generation zone
	private static void ShiftPoltergeists()
	{
		POLTERGEISTS_NEG = POLTERGEISTS_CENTER - POLTERGEISTS_HALF_DISTANCE;
		POLTERGEISTS_POS = POLTERGEISTS_CENTER + POLTERGEISTS_HALF_DISTANCE;
		
		int a_left = ACTIVE_LAYER - 1;
		int a_alt_left = ACTIVE_LAYER - 2;
		if (a_left < 1)
		{
			a_left += POSITIONS_NUMBER;
		}
		if (a_alt_left < 1)
		{
			a_alt_left += POSITIONS_NUMBER;
		}
		
		POLTERGEISTS_POINTS[1] = new List<ForestPoint>();
		POLTERGEISTS_POINTS[2] = new List<ForestPoint>();
		POLTERGEISTS_POINTS[3] = new List<ForestPoint>();
		POLTERGEISTS_POINTS[4] = new List<ForestPoint>();
		PlacePoltergeists(ACTIVE_LAYER, SEGMENT_INDEX, false);
		PlacePoltergeists(a_left, SEGMENT_INDEX - 1, false);
		PlacePoltergeists(a_alt_left, SEGMENT_INDEX - 2, false);
	}
	
	#endregion
	
	#region BEHAVIOUR

	//Move the HOUSE of a layer to the point nearest to the hero
	private static void BEHAVIOUR_Interval_H(int for_port)
	{
		// Nearest is judged by a point's borders, not its centre; with an empty list NearestPoint
		// returns the hero's own X.
		ForestPoint the_point = NearestPoint(World.hero.XPos, HOUSES_POINTS[for_port]);

		ForestBehaviour the_behaviour = HOUSES_BEHAVIOUR_DIC[for_port];
		// Only a change of point rebuilds the behaviour: the house jumps to the new X at the
		// layer's end height and fades in.
		if (the_behaviour.FORESTP.HORIZONTAL != the_point.HORIZONTAL)
		{
			HOUSES_BEHAVIOUR_DIC[for_port] = new ForestBehaviour(HOUSES_PORT_DICTIONARY, for_port, new ForestPoint(the_point.HORIZONTAL, HOUSE_HALF_WIDTH), POSITIONS_DICTIONARY[for_port].HOUSE_ALTITUDE, POSITIONS_DICTIONARY[for_port].HOUSE_DEPTH, false, 1f);
		}
	}

	//Move the GIRL of a layer to the point nearest to the hero
	private static void BEHAVIOUR_Interval_G(int for_port)
	{
		// A layer whose girl has flown away keeps her where she went.
		if (GIRLS_POINTS[for_port].Count == 0)
			return;
		ForestPoint the_point = NearestPoint(World.hero.XPos, GIRLS_POINTS[for_port]);

		ForestBehaviour the_behaviour = GIRLS_BEHAVIOUR_DIC[for_port];
		if (the_behaviour.FORESTP.HORIZONTAL != the_point.HORIZONTAL)
		{
			// A girl on a shown lower layer fades in at her new point; on the active layer she is
			// placed with alpha 0.
			if (for_port != ACTIVE_LAYER)
			{
				GIRLS_BEHAVIOUR_DIC[for_port] = new ForestBehaviour(GIRLS_PORT_DICTIONARY, for_port, new ForestPoint(the_point.HORIZONTAL, GIRL_HALF_WIDTH), POSITIONS_DICTIONARY[for_port].GIRL_ALTITUDE, POSITIONS_DICTIONARY[for_port].GIRL_DEPTH, false, 1f);
			}
			else
			{
				GIRLS_BEHAVIOUR_DIC[for_port] = new ForestBehaviour(GIRLS_PORT_DICTIONARY, for_port, new ForestPoint(the_point.HORIZONTAL, GIRL_HALF_WIDTH), POSITIONS_DICTIONARY[for_port].GIRL_ALTITUDE, POSITIONS_DICTIONARY[for_port].GIRL_DEPTH, true, 0f);
			}
		}
	}

	//Create POLTERGEISTS close to the screen, destroy the far ones
	private static void BEHAVIOUR_Interval_P(int for_port)
	{
		// Skipped while a step slides, so spawns use settled layer positions.
		if (LAYERS_START == -1f)
		{
			List<ForestPoint> all_details = POLTERGEISTS_POINTS[for_port];

			for (int i = 0; i < all_details.Count; i++)
			{
				// The test point adds the camera's absolute posZ to Z beyond the spawn position;
				// it is used only for this screen check.
				Vector3 world = new Vector3(all_details[i].HORIZONTAL,
				                            LAYERS_DICTIONARY[for_port][0].LALTITUDE_END + POSITIONS_DICTIONARY[for_port].GIRL_ALTITUDE,
				                            LAYERS_DICTIONARY[for_port][0].LZ_END + POSITIONS_DICTIONARY[for_port].GIRL_DEPTH + Mathf.Abs(World.gameCamera.posZ));

				Vector3 point = World.gameCamera.thisCamera.WorldToScreenPoint(world);
				float left = point.x;
				float right = point.x - Screen.width;
				// A point left of the hero counts as near while its screen X is above minus half a
				// screen, one right of the hero while its X is below 1.5 screens; on a 1920 screen
				// that is above -960 or below 2880. A point at exactly the hero's X falls to the
				// destroy branch.
				if (((all_details[i].HORIZONTAL < World.hero.XPos) && (left > -AWAY_FROM_CENTER))
				    || ((World.hero.XPos < all_details[i].HORIZONTAL) && (right < AWAY_FROM_CENTER)))
				{
					if (all_details[i].FOREST_OBJECT.OBJECT == null)
					{
						// ForestPoint is a struct, so the spawned copy is written back into the
						// list, which is also the segment cache, letting later frames see the
						// object.
						ForestPoint fp = all_details[i];
						fp.AFTER_INIT_POLTERGEIST(for_port);
						all_details[i] = fp;
					}
				}
				else
				{
					// Far points lose their behaviour, matched by object reference, and their
					// object is destroyed; the point stays for a later respawn.
					for (int p = 0; p < POLTERGEISTS_BEHAVIOUR_DIC[for_port].Count; p++)
					{
						if (POLTERGEISTS_BEHAVIOUR_DIC[for_port][p].FORESTP.FOREST_OBJECT.OBJECT == all_details[i].FOREST_OBJECT.OBJECT)
						{
							POLTERGEISTS_BEHAVIOUR_DIC[for_port].RemoveAt(p);
							break;
						}
					}

					UnityEngine.Object.Destroy(all_details[i].FOREST_OBJECT.OBJECT);
				}
			}
			POLTERGEISTS_POINTS[for_port] = all_details;
		}
	}
	
	//Is the hero standing in a passage between trees
	private static bool HeroInPassage(int current_port)
	{
		// A house door blocks stepping deeper even inside a passage; credits mode has no houses to
		// check.
		if (!IS_CREDITS && HERO_AT_HOUSE(current_port))
		{
			return false;
		}
		
		float hero_x = World.hero.XPos - LAYERS_DICTIONARY[current_port][1].LX;
		foreach (Vector2 interval in PASSAGE_INTERVALS_DICTIONARY[current_port])
		{
			// Bounds are inclusive, so a hero set down exactly on a passage end by
			// NearestPassagePoint counts as inside.
			if (interval.x <= hero_x && hero_x <= interval.y)
			{
				return true;
			}
		}
		return false;
	}
	
	//Is the hero standing at a house door
	public static bool HERO_AT_HOUSE(int current_port)
	{
		// Inclusive test against each house's borders, 3.5 either side of its X; an empty point
		// list gives false.
		foreach (ForestPoint house in HOUSES_POINTS[current_port])
		{
			if (house.DIRECTION.x <= World.hero.XPos && World.hero.XPos <= house.DIRECTION.y)
			{
				return true;
			}
		}
		return false;
	}
	
	//Nearest passage point the hero may step to
	private static float NearestPassagePoint(int current_port)
	{
		float returned_x = -1f;
		// int.MaxValue as a float start makes any real distance smaller.
		float last_shortest = int.MaxValue;
		float border_left, border_right;

		// The border range is the nearest house widened by 0.6 each side; in credits it is 1 to
		// -1, an empty range, so the branch for no house always runs.
		if (!IS_CREDITS)
		{
			ForestPoint house = NearestPoint(World.hero.XPos, HOUSES_POINTS[current_port]);
			border_left = house.DIRECTION.x - HOUSE_BORDER_GAP;
			border_right = house.DIRECTION.y + HOUSE_BORDER_GAP;
		}
		else
		{
			border_left = 1f;
			border_right = -1f;
		}
		
		List<Vector2> passages = PASSAGE_INTERVALS_DICTIONARY[current_port];
		float layer_x = LAYERS_DICTIONARY[current_port][1].LX;
		
		// At a house, the hero goes to whichever side of the widened house is nearer, snapped into
		// a passage: the left side to the passage end at or left of it, the right side to the
		// passage start at or right of it, both in layer-relative X before adding layer_x.
		if (border_left <= World.hero.XPos && World.hero.XPos <= border_right)
		{
			//Hero stands at a house
			float temp_left = Mathf.Abs(World.hero.XPos - border_left);
			if (temp_left < last_shortest)
			{
				float screen_y = border_left - layer_x;
				if (InsideInterval(screen_y, passages))
				{
					returned_x = screen_y;
				}
				else
				{
					returned_x = NearestBorder(screen_y, passages, "right");
					if (returned_x == LAYERS_DICTIONARY[current_port][1].LXYZ)
					{
						returned_x += passages[0].y;
					}
				}
				returned_x += layer_x;
				last_shortest = temp_left;
			}
			
			float temp_right = Mathf.Abs(World.hero.XPos - border_right);
			if (temp_right < last_shortest)
			{
				float screen_y = border_right - layer_x;
				if (InsideInterval(screen_y, passages))
				{
					returned_x = screen_y;
				}
				else
				{
					returned_x = NearestBorder(screen_y, passages, "left");
					if (returned_x == 0f)
					{
						returned_x = -1f * (LAYERS_DICTIONARY[current_port][1].LXYZ - passages[passages.Count - 1].x);
					}
				}
				returned_x += layer_x;
				last_shortest = temp_right;
			}
		}
		else
		{
			// Away from houses the nearest passage start or end wins, skipping any that fall
			// inside the house range; if none qualifies the method returns -1.
			float screen_x = World.hero.XPos - layer_x;
			foreach (Vector2 interval in passages)
			{
				float temp_point = Mathf.Abs(screen_x - interval.x);
				if (temp_point < last_shortest)
				{
					float temp_x = interval.x + layer_x;
					if ((temp_x < border_left) || (border_right < temp_x))
					{
						returned_x = temp_x;
						last_shortest = temp_point;
					}
				}

				temp_point = Mathf.Abs(screen_x - interval.y);
				if (temp_point < last_shortest)
				{
					float temp_y = interval.y + layer_x;
					if ((temp_y < border_left) || (border_right < temp_y))
					{
						returned_x = temp_y;
						last_shortest = temp_point;
					}
				}
			}
		}
		return returned_x;
	}
	
	//Nearest interval border on the given side of a mark
	private static float NearestBorder(float mark, List<Vector2> interval, string way)
	{
		// With way left it looks for interval starts at or right of mark, with way right for
		// interval ends at or left of mark; with no match, or any other way string, mark itself is
		// returned.
		float returned = mark;
		float last_shortest = int.MaxValue;
		foreach (Vector2 piece in interval)
		{
			if (way == "left" && piece.x >= mark)
			{
				float local = Mathf.Abs(mark - piece.x);
				if (local < last_shortest)
				{
					returned = piece.x;
					last_shortest = local;
				}
			}
			else if (way == "right" && piece.y <= mark)
			{
				float local = Mathf.Abs(mark - piece.y);
				if (local < last_shortest)
				{
					returned = piece.y;
					last_shortest = local;
				}
			}
		}
		
		return returned;
	}
	
	//Point whose borders are nearest to a position
	private static ForestPoint NearestPoint(float position, List<ForestPoint> points)
	{
		// With no points, this returns a point at the given position.
		ForestPoint nearest = new ForestPoint(position, 0f);
		float difference = int.MaxValue;
		float temp;
		
		// Each point is scored by the nearer of its two borders, so a point can win by its border
		// though its centre is farther; on ties the earlier point stays.
		foreach (ForestPoint point in points)
		{
			//Left
			temp = Mathf.Abs(position - point.DIRECTION.x);
			if (temp < difference)
			{
				nearest = point;
				difference = temp;
			}
			//Right
			temp = Mathf.Abs(position - point.DIRECTION.y);
			if (temp < difference)
			{
				nearest = point;
				difference = temp;
			}
		}
		
		return nearest;
	}
	
	//Is a value strictly inside one of the intervals
	private static bool InsideInterval(float value, List<Vector2> intervals)
	{
		foreach (Vector2 interval in intervals)
		{
			// Strict bounds: a value on an interval's end is not inside, unlike HeroInPassage.
			if (interval.x < value && value < interval.y)
			{
				return true;
			}
		}
		return false;
	}
	
	//Index of the interval holding a value
	private static int GetIntervalID(float value, List<Vector2> intervals)
	{
		// First interval strictly containing the value, else -1.
		for (int i = 0; i < intervals.Count; i++)
		{
			if (intervals[i].x < value && value < intervals[i].y)
			{
				return i;
			}
		}
		return -1;
	}
	
	//Remove all GIRLS before a dream
	private static void RemoveGirls()
	{
		// Disabling girls first makes the girl paths in Update and GO skip; the objects are
		// destroyed and both dictionaries replaced, so girls stay gone for the rest of this visit.
		GIRLS_ENABLED = false;
		GIRLS_POINTS[1] = new List<ForestPoint>();
		GIRLS_POINTS[2] = new List<ForestPoint>();
		GIRLS_POINTS[3] = new List<ForestPoint>();
		GIRLS_POINTS[4] = new List<ForestPoint>();
		foreach (KeyValuePair<int, ForestObject> girl in GIRLS_PORT_DICTIONARY)
		{
			UnityEngine.Object.Destroy(girl.Value.OBJECT_PLACE.gameObject);
		}
		GIRLS_PORT_DICTIONARY = new Dictionary<int, ForestObject>();
		GIRLS_BEHAVIOUR_DIC = new Dictionary<int, ForestBehaviour>();
	}
	
	//Is the house of the active layer near the hero
	public static bool HOUSE_NEARBY()
	{
		ForestBehaviour the_object = HOUSES_BEHAVIOUR_DIC[ACTIVE_LAYER];
		// Measures from the centre of the house's current point on the active layer, unlike
		// HERO_AT_HOUSE's borders: a house at 10 counts as near for X strictly between 3 and 17.
		if (Mathf.Abs(the_object.FORESTP.HORIZONTAL - World.hero.XPos) < HOUSE_CLEARANCE)
		{
			return true;
		}
		return false;
	}

	#endregion

	#region CONSTRUCTORS
	
	//Position structure
	private struct ForestPos
	{
		public float GIRL_ALTITUDE;
		public float GIRL_DEPTH;
		public float HOUSE_ALTITUDE;
		public float HOUSE_DEPTH;
		/// <summary>
		/// Only girl altitude varies by layer; girl depth 0.2, house altitude -2 and house depth 0
		/// are the same for all.
		/// </summary>
		public ForestPos(float altitude)
		{
			GIRL_ALTITUDE = altitude;
			GIRL_DEPTH = 0.2f;
			HOUSE_ALTITUDE = -2f;
			HOUSE_DEPTH = 0f;
		}
	}
	
	//Layer structure
	private struct ForestLayer
	{
		//X position (left, right)
		public float LX;
		/// <summary>
		/// LX and RX bound the pair: LEFT is created at X 0 and RIGHT at one width, and the bounds
		/// lie half a width outside them, so width 44 gives -22 and 66. Leapfrogging shifts both by
		/// one width.
		/// </summary>
		public float RX;
		//X size
		public float LXYZ;
		//Z position used for screen checks
		public float LZ;
		/// <summary>
		/// LZ is height plus height_sum, a Z used only for screen checks; for the layer 3 trees
		/// that is 0.5 + 1.1 = 1.6.
		/// </summary>
		public float LHEIGHT_SUM;
		//Objects
		public Transform LEFT;
		public Transform RIGHT;
		public Transform GORIGHT;
		public bool READY;
		/// <summary>
		/// Side of the last jump, 1 or -1; it starts at 1 to match GORIGHT = RIGHT.
		/// </summary>
		public int READY_R;
		public Visibility L_O;
		public Visibility R_O;
		//Calculations
		public float LZ_START;
		public float LZ_END;
		public float LHEIGHT;
		/// <summary>
		/// Height change per step, the depth_cut argument; a wrap applies six of them.
		/// </summary>
		public float LALTITUDE;
		public float LALTITUDE_START;
		public float LALTITUDE_END;
		//Constructor
		public ForestLayer(float width, float altitude, float depth, float height, float height_sum, string sprite,
		                   Transform parent, float depth_cut = 0f, float helpvalue_object_visibility = -1f, int credits_index = -1)
		{
			//Settings
			LXYZ = width;
			LX = -LXYZ / 2f;
			RX = LXYZ + LXYZ / 2f;
			LHEIGHT = height;
			LHEIGHT_SUM = height_sum;
			LZ = LHEIGHT + LHEIGHT_SUM;
			
			//Creation
			GameObject left = UnityEngine.Object.Instantiate(Resources.Load("Forest/forest_" + sprite), new Vector3(0f, altitude, depth), World.identity) as GameObject;
			GameObject right = UnityEngine.Object.Instantiate(Resources.Load("Forest/forest_" + sprite), new Vector3(LXYZ, altitude, depth), World.identity) as GameObject;
			READY = false;
			READY_R = 1;
			LEFT = left.transform;
			GORIGHT = RIGHT = right.transform;
			LEFT.parent = parent;
			RIGHT.parent = parent;
			LALTITUDE = depth_cut;
			// START and END begin equal to the spawn position, so placements that read the end
			// values get valid numbers before the first step.
			LALTITUDE_END = LALTITUDE_START = LEFT.position.y;
			LZ_END = LZ_START = LEFT.position.z;
			
			// A helpvalue of -1 means no Visibility components, as for the background; GO and
			// PLEDGERS_SHOW use L_O and R_O only on keys 1 to 6.
			if (helpvalue_object_visibility != -1f)
			{
				L_O = left.AddComponent<Visibility>();
				R_O = right.AddComponent<Visibility>();
				L_O.Renderer = left.renderer;
				R_O.Renderer = right.renderer;
				L_O.Renderer.castShadows = L_O.Renderer.receiveShadows = false;
				R_O.Renderer.castShadows = R_O.Renderer.receiveShadows = false;
				R_O.find = L_O.find = Shader.Find("Unlit/Transparent");
				L_O.SetVisibility(Visibility.Layers.LAYER_WORLD, helpvalue_object_visibility);
				R_O.SetVisibility(Visibility.Layers.LAYER_WORLD, helpvalue_object_visibility);
			}
			else
			{
				R_O = L_O = null;
			}
		}
	}
	
	//Point model
	private struct ForestPoint
	{
		//Object placed here
		public ForestObject FOREST_OBJECT;
		//Point on the horizontal scale
		public float HORIZONTAL;
		//Borders
		public Vector2 DIRECTION;
		//Constructor
		public ForestPoint(ObjectTypes type, float horizontal)
		{
			HORIZONTAL = horizontal;
			// Creates an empty object slot; for a poltergeist that already picks the random
			// prototype whose width sets the borders.
			FOREST_OBJECT = new ForestObject(type);
			float float_coordinate = 0f;
			if (type == ObjectTypes.HOUSE)
				float_coordinate = HOUSE_HALF_WIDTH;
			else if (type == ObjectTypes.GIRL)
				float_coordinate = GIRL_HALF_WIDTH;
			else if (type == ObjectTypes.POLTERGEIST)
				float_coordinate = POLTERGEISTS_SET[FOREST_OBJECT.POLTERGEIST_ID].POLTERGEIST_WIDTH;
			DIRECTION = new Vector2(HORIZONTAL - float_coordinate, HORIZONTAL + float_coordinate);
		}
		//Point without an object
		public ForestPoint(float horizontal, float range)
		{
			// Used for the hero point, the nearest-point fallback and behaviour positions; it
			// carries no object, so FOREST_OBJECT is the default.
			FOREST_OBJECT = default(ForestObject);
			HORIZONTAL = horizontal;
			DIRECTION = new Vector2(HORIZONTAL - range, HORIZONTAL + range);
		}
		//Create the poltergeist of this point
		public void AFTER_INIT_POLTERGEIST(int in_which_layer)
		{
			// Mutates this struct, so callers must store the point back; a point whose object
			// exists is left alone.
			if (FOREST_OBJECT.OBJECT == null)
			{
				ForestPoltergeist poltergeist = POLTERGEISTS_SET[FOREST_OBJECT.POLTERGEIST_ID];
				GameObject empty = UnityEngine.Object.Instantiate(poltergeist.POLTERGEIST_OBJECT, new Vector3(HORIZONTAL,
				                                                  LAYERS_DICTIONARY[in_which_layer][0].LALTITUDE_END + POSITIONS_DICTIONARY[in_which_layer].GIRL_ALTITUDE,
				                                                  LAYERS_DICTIONARY[in_which_layer][0].LZ_END + POSITIONS_DICTIONARY[in_which_layer].GIRL_DEPTH), World.identity) as GameObject;
				// The name is the layer key, an underscore and the type name, such as 3_hive.
				empty.name = in_which_layer.ToString(World.invariantCultureInfo) + "_" + POLTERGEISTS_SET[FOREST_OBJECT.POLTERGEIST_ID].POLTERGEIST_NAME;
				FOREST_OBJECT = new ForestObject(empty, FOREST_OBJECT.POLTERGEIST_ID, in_which_layer);
				DIRECTION = new Vector2(HORIZONTAL - POLTERGEISTS_SET[FOREST_OBJECT.POLTERGEIST_ID].POLTERGEIST_WIDTH,
				                        HORIZONTAL + POLTERGEISTS_SET[FOREST_OBJECT.POLTERGEIST_ID].POLTERGEIST_WIDTH);
				
				// The behaviour gets a copy of this point taken after the object was set.
				POLTERGEISTS_BEHAVIOUR_DIC[in_which_layer].Add(new ForestBehaviour(in_which_layer, this));
			}
		}
	}
	
	//Inside object
	private struct ForestObject
	{
		//Assets and mechanism to show/hide them
		public GameObject OBJECT;
		public Transform OBJECT_PLACE;
		public Visibility VISIBILITY;
		public PoltergeistStatic POLTERGEIST_CONTROLLER;
		public float OBJECT_DEPTH;
		//Index in the poltergeists list
		public int POLTERGEIST_ID;
		//Empty object
		public ForestObject(ObjectTypes type)
		{
			OBJECT = null;
			OBJECT_PLACE = null;
			VISIBILITY = null;
			POLTERGEIST_CONTROLLER = null;
			OBJECT_DEPTH = 0f;
			POLTERGEIST_ID = -1;
			if (type == ObjectTypes.POLTERGEIST)
			{
				// Random.Range with ints excludes the upper bound, so the index is valid whenever
				// the set has entries.
				POLTERGEIST_ID = UnityEngine.Random.Range(0, POLTERGEISTS_SET.Count);
			}
		}
		//House or girl on a layer
		public ForestObject(string name, int port)
		{
			OBJECT = UnityEngine.Object.Instantiate(ORIGINALS[name], new Vector3(0f, 0f, 0f), World.identity) as GameObject;
			OBJECT_PLACE = OBJECT.transform;
			// The parent is found by name under the current root, so the Level objects must
			// already exist.
			OBJECT_PLACE.parent = TRANSFORM.Find("Level" + port.ToString(World.invariantCultureInfo));
			// Height change per step taken from the layer's grass, index 0.
			OBJECT_DEPTH = LAYERS_DICTIONARY[port][0].LALTITUDE;
			POLTERGEIST_ID = -1;
			VISIBILITY = OBJECT.AddComponent<Visibility>();
			VISIBILITY.Renderer = OBJECT.renderer;
			if (name == "house")
			{
				VISIBILITY.find = Shader.Find("Unlit/Transparent");
			}
			else if (name == "girl")
			{
				VISIBILITY.find = Shader.Find("Transparent/Diffuse");
			}
			VISIBILITY.SetVisibility(Visibility.Layers.LAYER_WORLD, 0f);
			POLTERGEIST_CONTROLLER = null;
		}
		//Poltergeist on a layer
		public ForestObject(GameObject obj, int poltergeist_id, int port)
		{
			OBJECT = obj;
			POLTERGEIST_ID = poltergeist_id;
			OBJECT_PLACE = OBJECT.transform;
			OBJECT_PLACE.parent = TRANSFORM.Find("Level" + port.ToString(World.invariantCultureInfo));
			OBJECT_DEPTH = LAYERS_DICTIONARY[port][0].LALTITUDE;
			VISIBILITY = null;
			POLTERGEIST_CONTROLLER = OBJECT.AddComponent<PoltergeistStatic>();
			POLTERGEIST_CONTROLLER.radius = POLTERGEISTS_SET[poltergeist_id].POLTERGEIST_WIDTH;
			POLTERGEIST_CONTROLLER.level = port;
			int left_position = ACTIVE_LAYER - 1;
			int alt_left_position = ACTIVE_LAYER - 2;
			if (left_position < 1)
				left_position += POSITIONS_NUMBER;
			if (alt_left_position < 1)
				alt_left_position += POSITIONS_NUMBER;
			// A poltergeist on the active layer or the two lower shown keys fades in; elsewhere it
			// starts invisible.
			if (port == ACTIVE_LAYER || port == left_position || port == alt_left_position)
			{
				POLTERGEIST_CONTROLLER.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
			}
			else
			{
				POLTERGEIST_CONTROLLER.SetVisibility(Visibility.Layers.LAYER_WORLD, 0f);
			}
		}
	}
	
	//Movement of an object between layers
	private struct ForestBehaviour
	{
		public ForestPoint FORESTP;
		public float DEPTH_START;
		public float DEPTH_END;
		public float ALTITUDE_START;
		public float ALTITUDE_END;
		
		//For HOUSES/GIRLS
		public ForestBehaviour(Dictionary<int, ForestObject> the_array, int for_port, ForestPoint full_position, float altitude, float depth, bool visibility = false, float helpvalue_object_visibility = 1f)
		{
			FORESTP = full_position;
			ForestObject the_object = the_array[for_port];
			// The object goes to the point's X at the grass layer's end height and Z plus the
			// given offsets, so a placement during a slide uses where the layer will stop.
			the_object.OBJECT_PLACE.position = new Vector3(full_position.HORIZONTAL, LAYERS_DICTIONARY[for_port][0].LALTITUDE_END + altitude, LAYERS_DICTIONARY[for_port][0].LZ_END + depth);
			// When visibility is true the alpha is set at once to the given value; otherwise the
			// object fades in.
			if (visibility)
			{
				the_array[for_port].VISIBILITY.SetVisibility(Visibility.Layers.LAYER_WORLD, helpvalue_object_visibility);
			}
			else
			{
				the_array[for_port].VISIBILITY.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
			}
			// Start and end are zero until GO fills them; the slide code reads them only while a
			// MOVING flag is set.
			DEPTH_START = DEPTH_END = ALTITUDE_START = ALTITUDE_END = 0f;
		}
		//For POLTERGEISTS
		public ForestBehaviour(int for_port, ForestPoint full_position)
		{
			// Poltergeist behaviours only hold the point; AFTER_INIT_POLTERGEIST and ForestObject
			// have already placed and faded the object.
			FORESTP = full_position;
			DEPTH_START = DEPTH_END = ALTITUDE_START = ALTITUDE_END = 0f;
		}
	}
	
	//Poltergeist prototype
	private struct ForestPoltergeist
	{
		public GameObject POLTERGEIST_OBJECT;
		public string POLTERGEIST_NAME;
		public float POLTERGEIST_WIDTH;
		//Constructor
		public ForestPoltergeist(string path, string name, float width)
		{
			// The prototype instance lives under the inactive originals holder and is cloned for
			// each spawn; the width is its half width, used for borders and the controller's
			// radius.
			POLTERGEIST_OBJECT = UnityEngine.Object.Instantiate(Resources.Load("Poltergeists/" + path), new Vector3(0f, 0f, 0f), World.identity) as GameObject;
			POLTERGEIST_OBJECT.transform.parent = ORIGINALS_TRANSFORM;
			POLTERGEIST_NAME = name;
			POLTERGEIST_WIDTH = width;
		}
	}
	
	//Tree structure
	private struct ForestTree
	{
		//Left or right half of the layer
		public int SIDE;
		//Tree in the layer
		public int LAYER;
		//Global tree ID
		public int ID;
	}
	
	//Enumerators
	private enum ObjectTypes
	{
		/// <summary>
		/// The type picks a point's half width in ForestPoint.
		/// </summary>
		HOUSE = 0,
		GIRL = 1,
		POLTERGEIST = 2
	}
	
	#endregion
}

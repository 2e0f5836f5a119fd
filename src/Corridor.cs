/*
 * Runs the endless corridor scene as a static state machine: LoadCorridor builds it, Update runs
 * each frame, UseDoor acts on the door the hero stands at, and ChangeCorridor swaps in another of
 * the three looks. Init must run first, since the later steps read the settings it parses into
 * static fields. Two segment copies per look are leapfrogged ahead of the hero so the hall never
 * ends. Doors and, in the evil corridor, poltergeists are scattered as position-only points inside
 * a window around the hero, and become scene objects only when near the screen. When the hero
 * leaves a window it is re-centred one window width over and refilled, and the nested structs read
 * the shared static fields directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Corridor
{
    /// <summary>
    /// Spacing along x between the two segments of a look; each leapfrog moves one segment and both
    /// edges by this amount.
    /// </summary>
    public const float SegmentLength = 12f;
    private const int CorridorLevels = 3;
    private const int DefaultDoorsFrequency = 100;
    /// <summary>
    /// Half-width of a door's trigger range: the hero counts as at a door when within 0.45 of its x
    /// position, so the range is 0.9 wide.
    /// </summary>
    private const float DoorPadding = 0.45f;
    private const float DefaultDoorsDistance = 20f;
    /// <summary>
    /// Upper bound in seconds of the random poem delay; EdgeMargin doubles as its lower bound, so
    /// the delay falls between 20 and 30 seconds.
    /// </summary>
    private const float PoemMaxDelay = 30f;
    private const float DefaultDoorsInterval = 3f;
    /// <summary>
    /// Keeps door positions this far inside each end of the door window; also used as the lower
    /// bound of the poem delay.
    /// </summary>
    private const float EdgeMargin = 20f;
    /// <summary>
    /// Minimum x distance between a newly placed door or poltergeist and the hero's position at
    /// generation time, so nothing is placed on top of the hero.
    /// </summary>
    private const float HeroClearance = 3f;

    public static GameObject corridorObject;
    private static GameObject hudObject;
    private static Transform root;
    private static Transform originals;
    /// <summary>
    /// The three corridor looks, keyed 1 to 3 and all built at load; only the one at currentLevel
    /// has visible segments.
    /// </summary>
    private static Dictionary<int, CorridorLevel> levels;
    /// <summary>
    /// Door points of the current window; every GenerateDoors call replaces this with a new list.
    /// </summary>
    private static List<CorridorPoint> doors;
    private static List<CorridorPoint> poltergeistPoints;
    public static HUD hud;
    /// <summary>
    /// leftEdge and rightEdge bound the x span covered by the two visible segments; Update compares
    /// their screen positions with the screen sides to decide when to leapfrog.
    /// </summary>
    private static float leftEdge;
    /// <summary>
    /// z value used when projecting corridor points to screen space.
    /// </summary>
    private static float depth;
    /// <summary>
    /// The segment to relocate on the next leapfrog; always one of the current level's two
    /// transforms.
    /// </summary>
    private static Transform movingSegment;
    /// <summary>
    /// Latch set after a leapfrog and cleared only once the approached end is again more than 100
    /// pixels from its screen side, so one approach moves one segment.
    /// </summary>
    private static bool segmentMoved;
    public static bool isEvil;
    private static bool dreamEnabled;
    public static float corridorTime;
    /// <summary>
    /// Seconds since the corridor was entered or changed; compared with poemDelay while poemPending
    /// is set, which gives one poem roll per corridor.
    /// </summary>
    private static float poemTimer;
    private static float poemDelay;
    private static bool poemPending;
    private static int corridorNumber;
    private static int currentLevel;
    /// <summary>
    /// Number of doors generated for each door window.
    /// </summary>
    private static int doorsFrequency;
    private static float doorsDistance;
    private static float halfDoorsDistance;
    private static float doorsInterval;
    /// <summary>
    /// doorsCenter, doorsLeft and doorsRight define the door window in world x; the bounds lie half
    /// doorsDistance either side of the centre.
    /// </summary>
    private static float doorsCenter;
    private static float doorsLeft;
    private static float doorsRight;
    /// <summary>
    /// Door path under the hero as of the last Update; UseDoor acts on this value.
    /// </summary>
    private static DoorPaths currentDoorPath;
    public static float portalToCorridorProbabilityBegin;
    public static float portalToCorridorProbabilityEnd;
    public static float portalToCorridorProbability;
    public static int portalToCorridorProbabilityCount;
    /// <summary>
    /// These three are fractions from 0 to 1 after Init divides the percentage settings by 100.
    /// </summary>
    private static float houseProbability;
    private static float corridorDreamProbability;
    private static float doorDreamProbability;
    /// <summary>
    /// Poltergeist types unlocked for the evil corridor; only built when the corridor is evil, and
    /// each read of its Count sits behind an isEvil check.
    /// </summary>
    private static List<CorridorPoltergeist> poltergeists;
    private static float poltergeistFadeTime;
    private static float poltergeistHeroFadeTime;
    private static float poltergeistHeroMovementCheckTime;
    private static float poltergeistLifeTime;
    private static float poltergeistSleepTime;
    private static float poltergeistSanityDamage;
    private static int poltergeistsFrequency;
    private static float poltergeistsDistance;
    /// <summary>
    /// The poltergeist window fields mirror the door ones; half the interval serves as the inner
    /// margin of the poltergeist window.
    /// </summary>
    private static float halfPoltergeistsDistance;
    private static float poltergeistsInterval;
    private static float halfPoltergeistsInterval;
    private static float poltergeistsCenter;
    private static float poltergeistsLeft;
    private static float poltergeistsRight;
    /// <summary>
    /// Sanity drained per second in the evil corridor; Update multiplies it by the frame time.
    /// </summary>
    public static float sanityDamageSpeed;
    private static float sanityDamageSpeedBegin;
    private static float sanityDamageSpeedEnd;
    private static int sanityDamageSpeedCount;
    /// <summary>
    /// LoadCorridor sets this to 24, the far end of the two segments placed at 0 and 12.
    /// </summary>
    private static float rightEdge = 12f;
    /// <summary>
    /// Direction of the last leapfrog, 1 for right and -1 for left; it starts at 1 so that,
    /// together with the second segment being chosen first, either first direction moves the
    /// trailing segment.
    /// </summary>
    private static int lastDirection = 1;

    /// <summary>
    /// Parses the tuning values from World.settings with the invariant culture, so decimal points
    /// read the same in every locale; percentage settings are divided by 100 into fractions. The
    /// half distance and half interval values are cached here for the window maths.
    /// </summary>
    public static void Init()
    {
      doorsFrequency = Convert.ToInt32(World.settings["doorsFrequenty"], World.invariantCultureInfo);
      doorsDistance = Convert.ToSingle(World.settings["doorsDistance"], World.invariantCultureInfo);
      doorsInterval = Convert.ToSingle(World.settings["doorsInterval"], World.invariantCultureInfo);
      halfDoorsDistance = doorsDistance / 2f;
      portalToCorridorProbabilityBegin = Convert.ToSingle(World.settings["portalToCorridorProbabilityBegin"], World.invariantCultureInfo) / 100f;
      portalToCorridorProbabilityEnd = Convert.ToSingle(World.settings["portalToCorridorProbabilityEnd"], World.invariantCultureInfo) / 100f;
      portalToCorridorProbabilityCount = Convert.ToInt32(World.settings["portalToCorridorProbabilityCount"], World.invariantCultureInfo);
      houseProbability = Convert.ToSingle(World.settings["corridorToHouseProbability"], World.invariantCultureInfo) / 100f;
      corridorDreamProbability = Convert.ToSingle(World.settings["corridorDreamProbability"], World.invariantCultureInfo) / 100f;
      doorDreamProbability = Convert.ToSingle(World.settings["doorDreamProbability"], World.invariantCultureInfo) / 100f;
      sanityDamageSpeedBegin = Convert.ToSingle(World.settings["corridorSanityDamageSpeedBegin"], World.invariantCultureInfo);
      sanityDamageSpeedEnd = Convert.ToSingle(World.settings["corridorSanityDamageSpeedEnd"], World.invariantCultureInfo);
      sanityDamageSpeedCount = Convert.ToInt32(World.settings["corridorSanityDamageSpeedCount"], World.invariantCultureInfo);
      poltergeistsFrequency = Convert.ToInt32(World.settings["corridorPoltergeistsFrequenty"], World.invariantCultureInfo);
      poltergeistsDistance = Convert.ToSingle(World.settings["corridorPoltergeistsDistance"], World.invariantCultureInfo);
      poltergeistsInterval = Convert.ToSingle(World.settings["corridorPoltergeistsInterval"], World.invariantCultureInfo);
      halfPoltergeistsDistance = poltergeistsDistance / 2f;
      halfPoltergeistsInterval = poltergeistsInterval / 2f;
      poltergeistFadeTime = Convert.ToSingle(World.settings["corridorPoltergeistDefaultFadeTime"], World.invariantCultureInfo);
      poltergeistHeroFadeTime = Convert.ToSingle(World.settings["corridorPoltergeistHeroFadeTime"], World.invariantCultureInfo);
      poltergeistHeroMovementCheckTime = Convert.ToSingle(World.settings["corridorPoltergeistHeroMovementCheckTime"], World.invariantCultureInfo);
      poltergeistLifeTime = Convert.ToSingle(World.settings["corridorPoltergeistLifeTime"], World.invariantCultureInfo);
      poltergeistSleepTime = Convert.ToSingle(World.settings["corridorPoltergeistSleepTime"], World.invariantCultureInfo);
      poltergeistSanityDamage = Convert.ToSingle(World.settings["corridorPoltergeistSanityDamage"], World.invariantCultureInfo);
      // When World.testMode is set, these overrides replace the config values. They must come after the
      // reads above.
      if (World.testMode)
      {
        sanityDamageSpeedBegin = 0.1f;
        corridorDreamProbability = 0f;
        doorDreamProbability = 0f;
      }
    }

    /// <summary>
    /// Resets the per-run values to their starting settings; Init must have run, because the Begin
    /// values come from it.
    /// </summary>
    public static void ResetProgress()
    {
      portalToCorridorProbability = portalToCorridorProbabilityBegin;
      sanityDamageSpeed = sanityDamageSpeedBegin;
    }

    /// <summary>
    /// Builds the corridor scene from scratch and picks good or evil by comparing House.dreamNumber
    /// with Midera.appearsAfterVisitHomeCount. Order matters: root must exist and currentLevel must
    /// be chosen before the CorridorLevel constructors run, since they parent to root and read
    /// currentLevel for visibility. originals must exist before any CorridorPoltergeist is built.
    /// </summary>
    public static void LoadCorridor()
    {
      World.gameState = World.States.CORRIDOR;
      House.PreClean(false);
      if (House.dreamNumber < Midera.appearsAfterVisitHomeCount)
      {
        Corridor.isEvil = false;
        World.logger.WriteLine("GOOD_CORRIDOR started.", false);
      }
      else
      {
        Corridor.isEvil = true;
        World.logger.WriteLine("EVIL_CORRIDOR started.", false);
      }
      Sounds.createCorridorContent();
      World.hero.ResetParams(Hero.Locations.CORRIDOR);
      World.gameCamera.AssignForCorridor();
      TimeEvent.Clear();
      if (Corridor.isEvil)
        TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "enter_evil_corridor", 5f, false, false, false);
      else
        TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "enter_corridor", 5f, false, false, false);
      // This one-time sound is guarded by TimeEvent.corridor_midera_came_music_played, so it plays only on the first qualifying
      // entry.
      if (!TimeEvent.corridor_midera_came_music_played && House.dreamNumber >= Midera.appearsAfterVisitHomeCount)
      {
        SoundPlayDestroy soundPlayDestroy = World.gameCamera.gameObject.AddComponent<SoundPlayDestroy>();
        soundPlayDestroy.clip = Sounds.sounds["corridor_midera_came"];
        Sounds.musicAudioSource = soundPlayDestroy.audioSource;
        Sounds.soundPlayDestroyObjects.Add(soundPlayDestroy);
        TimeEvent.corridor_midera_came_music_played = true;
      }
      Corridor.corridorObject = new GameObject("Corridor");
      Corridor.root = Corridor.corridorObject.transform;
      Corridor.hudObject = new GameObject("HUD");
      Corridor.hudObject.transform.parent = Corridor.root;
      Corridor.hud = Corridor.hudObject.AddComponent<HUD>();
      Corridor.hud.TransitionToCorridor();
      // Random.Range with int arguments excludes the upper bound, so this picks 1, 2 or 3.
      Corridor.currentLevel = Random.Range(1, 4);
      Corridor.levels = new Dictionary<int, CorridorLevel>();
      Corridor.levels[1] = new CorridorLevel(1);
      Corridor.levels[2] = new CorridorLevel(2);
      Corridor.levels[3] = new CorridorLevel(3);
      Corridor.originals = new GameObject("Originals").transform;
      Corridor.originals.parent = Corridor.root;
      // The two segments sit at x 0 and 12, so together they cover 0 to 24; the second one is the
      // first to move.
      Corridor.leftEdge = 0f;
      Corridor.rightEdge = 24f;
      Corridor.depth = 3f;
      Corridor.movingSegment = Corridor.levels[Corridor.currentLevel].secondTransform;
      Corridor.segmentMoved = false;
      Corridor.lastDirection = 1;
      Corridor.corridorTime = 0.0f;
      Corridor.poemTimer = 0.0f;
      // A float Random.Range includes both ends, so the delay is 20 to 30 seconds.
      Corridor.poemDelay = Random.Range(EdgeMargin, PoemMaxDelay);
      Corridor.poemPending = true;
      Corridor.corridorNumber = 0;
      // The door window starts centred on x 0: with doorsDistance 100 it spans -50 to 50, and
      // doors land between -30 and 30.
      doorsCenter = 0.0f;
      Corridor.doorsLeft = doorsCenter - halfDoorsDistance;
      Corridor.doorsRight = doorsCenter + halfDoorsDistance;
      Corridor.currentDoorPath = Corridor.DoorPaths.NONE;
      // One roll per corridor load decides whether any door may lead to a dream; each door then
      // rolls again against doorDreamProbability.
      if (Random.value <= corridorDreamProbability)
      {
        Corridor.dreamEnabled = true;
        if (World.debugMode)
          World.logger.WriteLine("Dream is enabled.", false);
      }
      else
      {
        Corridor.dreamEnabled = false;
        if (World.debugMode)
          World.logger.WriteLine("Dream is disabled.", false);
      }
      GenerateDoors(Corridor.corridorNumber);
      // The list is created even in the good corridor, because ChangeCorridor iterates it.
      Corridor.poltergeistPoints = new List<CorridorPoint>();
      if (Corridor.isEvil)
      {
        // Pushes the poltergeist settings into the shared static fields of PoltergeistBase and
        // PoltergeistStatic before any poltergeist is spawned.
        PoltergeistBase.checkTime = poltergeistHeroMovementCheckTime;
        PoltergeistBase.disappearTimeMax = poltergeistHeroFadeTime;
        PoltergeistBase.sleepTime = poltergeistSleepTime;
        PoltergeistBase.sanityDamage = poltergeistSanityDamage;
        PoltergeistStatic.defaultFadeTime = poltergeistFadeTime;
        PoltergeistStatic.lifeTime = poltergeistLifeTime;
        Corridor.poltergeists = new List<CorridorPoltergeist>();
        // Each type joins the pool once House.dreamNumber reaches its unlock value in
        // World.gameVariables; the last argument is its radius, used as the half-width of its
        // range.
        if (World.gameVariables["box_man"] <= House.dreamNumber)
          Corridor.poltergeists.Add(new CorridorPoltergeist("BoxMan/pugalka_yashik", "box_man", 0.8f));
        if (World.gameVariables["hive"] <= House.dreamNumber)
          Corridor.poltergeists.Add(new CorridorPoltergeist("Hive/pugalka_uley", "hive", 0.8f));
        if (World.gameVariables["leaves_man_1"] <= House.dreamNumber)
          Corridor.poltergeists.Add(new CorridorPoltergeist("LeavesMan/pugalka_someone1", "leaves_man1", 0.8f));
        if (World.gameVariables["leaves_man_2"] <= House.dreamNumber)
          Corridor.poltergeists.Add(new CorridorPoltergeist("LeavesMan/pugalka_someone2", "leaves_man2", 0.8f));
        if (World.gameVariables["leaves_man_3"] <= House.dreamNumber)
          Corridor.poltergeists.Add(new CorridorPoltergeist("LeavesMan/pugalka_someone3", "leaves_man3", 1f));
        if (World.gameVariables["leaves_man_4"] <= House.dreamNumber)
          Corridor.poltergeists.Add(new CorridorPoltergeist("LeavesMan/pugalka_someone4", "leaves_man4", 1.2f));
        if (World.gameVariables["leaves_man_5"] <= House.dreamNumber)
          Corridor.poltergeists.Add(new CorridorPoltergeist("LeavesMan/pugalka_someone5", "leaves_man5", 0.8f));
        if (World.gameVariables["sack_man"] <= House.dreamNumber)
          Corridor.poltergeists.Add(new CorridorPoltergeist("SackMan/pugalki_sack", "sack_man", 1f));
        // GeneratePoltergeists draws random indices into the pool, so it runs only when the pool
        // is not empty.
        if (Corridor.poltergeists.Count > 0)
        {
          poltergeistsCenter = 0f;
          poltergeistsLeft = poltergeistsCenter - halfPoltergeistsDistance;
          poltergeistsRight = poltergeistsCenter + halfPoltergeistsDistance;
          GeneratePoltergeists(Corridor.corridorNumber);
        }
        // Sanity drain speed is interpolated by House.dreamNumber. The 1f keeps the division in floating
        // point. Example: begin 0.1, end 0.5, count 10, House.dreamNumber 6 gives 0.5 of the way, which is
        // 0.3. Values past count are not clamped and go beyond end.
        float progress = (House.dreamNumber - 1) * 1f / sanityDamageSpeedCount;
        sanityDamageSpeed = sanityDamageSpeedBegin + (sanityDamageSpeedEnd - sanityDamageSpeedBegin) * progress;
      }
    }

    /// <summary>
    /// Per-frame driver: advances the timers and Midera, rolls the poem once, leapfrogs segments,
    /// keeps door objects in step with the camera and the window, and refreshes the door under the
    /// hero. In the evil corridor it also drains sanity and maintains the poltergeists.
    /// </summary>
    public static void Update()
    {
      Corridor.corridorTime += Time.deltaTime;
      Corridor.poemTimer += Time.deltaTime;
      Midera.MoveMidera(Midera.movementRateInCorridor);
      TimeEvent.Update(Corridor.corridorTime);
      if (Corridor.poemPending && Corridor.poemTimer >= Corridor.poemDelay)
      {
        // 30% chance; either way poemPending is cleared below, so each corridor gets a single
        // roll.
        if (Random.value <= 0.3f)
        {
          // Moves the hero's second material texture to an x offset of 0.875; ChangeCorridor puts
          // the offset back to 0.
          World.hero.Renderer.materials[1].mainTextureOffset = new Vector2(0.875f, 0.0f);
          // Poem audio is skipped if it already played or another voice line is still set in
          // Sounds.musicAudioSource.
          if (!TimeEvent.winterPoemPlayed && Sounds.musicAudioSource == null)
          {
            SoundPlayDestroy soundPlayDestroy = World.gameCamera.gameObject.AddComponent<SoundPlayDestroy>();
            soundPlayDestroy.clip = Sounds.getRandomSound("winter_poem_" + World.buildVersion, null, null);
            Sounds.musicAudioSource = soundPlayDestroy.audioSource;
            Sounds.soundPlayDestroyObjects.Add(soundPlayDestroy);
            TimeEvent.winterPoemPlayed = true;
          }
        }
        Corridor.poemPending = false;
      }
      // Projects both ends of the covered span to screen x: leftGap is the left end's distance
      // from the screen's left side, and rightGap is the right end's distance from the right side.
      Vector3 leftEndPosition = new Vector3(Corridor.leftEdge, 0.0f, Corridor.depth);
      Vector3 leftEndScreen = World.gameCamera.thisCamera.WorldToScreenPoint(leftEndPosition);
      Vector3 rightEndPosition = new Vector3(Corridor.rightEdge, 0.0f, Corridor.depth);
      Vector3 rightEndScreen = World.gameCamera.thisCamera.WorldToScreenPoint(rightEndPosition);
      float leftGap = Mathf.Abs(leftEndScreen.x);
      float rightGap = Mathf.Abs(Screen.width - rightEndScreen.x);
      if (!Corridor.segmentMoved)
      {
        // Leapfrog when the hero faces an end that is within 100 pixels of its screen side.
        if (World.hero.Direction == -1 && leftGap < 100f || World.hero.Direction == 1 && rightGap < 100f)
        {
          // The segment that moved last now leads in lastDirection, so going on the same way the
          // other one trails and must move; after a turn the last-moved one trails and stays
          // chosen. Trace: segments at 0 and 12 covering 0 to 24, second chosen, lastDirection 1;
          // facing right swaps to the first and moves it to 24, so the span becomes 12 to 36.
          if (World.hero.Direction == Corridor.lastDirection)
          {
            if (Corridor.movingSegment == Corridor.levels[Corridor.currentLevel].firstTransform)
              Corridor.movingSegment = Corridor.levels[Corridor.currentLevel].secondTransform;
            else
              Corridor.movingSegment = Corridor.levels[Corridor.currentLevel].firstTransform;
          }
          if (World.hero.Direction == -1)
          {
            // The segment goes just before the left edge, then both edges shift 12 to the left.
            Corridor.movingSegment.position = new Vector3(Corridor.leftEdge - SegmentLength, 0.0f, 0.0f);
            Corridor.leftEdge -= SegmentLength;
            Corridor.rightEdge -= SegmentLength;
          }
          else if (World.hero.Direction == 1)
          {
            // The segment goes to the old right edge and covers the next 12 units; both edges then
            // shift 12 to the right.
            Corridor.movingSegment.position = new Vector3(Corridor.rightEdge, 0.0f, 0.0f);
            Corridor.leftEdge += SegmentLength;
            Corridor.rightEdge += SegmentLength;
          }
          Corridor.lastDirection = World.hero.Direction;
          Corridor.segmentMoved = true;
        }
      }
      else if (World.hero.Direction == -1 && leftGap > 100f || World.hero.Direction == 1 && rightGap > 100f)
        Corridor.segmentMoved = false;
      // Spawns or destroys door objects for the current camera view before the window may move.
      Corridor.UpdateDoorObjects();
      // Crossing an end of the door window moves its centre a full window width that way: with
      // centre 0 and distance 100, passing x -50 puts the centre at -100 and the new window at
      // -150 to -50.
      if (World.hero.XPos < Corridor.doorsLeft)
      {
        Corridor.doorsCenter = Corridor.doorsLeft - Corridor.halfDoorsDistance;
        Corridor.ShiftDoors();
      }
      else if (World.hero.XPos > Corridor.doorsRight)
      {
        Corridor.doorsCenter = Corridor.doorsRight + Corridor.halfDoorsDistance;
        Corridor.ShiftDoors();
      }
      // Recomputed every frame so UseDoor sees the door the hero stands at now.
      Corridor.currentDoorPath = Corridor.GetDoorPath();
      if (Corridor.isEvil)
      {
        // Sanity drains at sanityDamageSpeed per second, scaled by the frame time.
        World.hero.UpdateSanity(Corridor.sanityDamageSpeed * Time.deltaTime, Corridor.hud, false);
        if (Corridor.poltergeists.Count > 0)
        {
          Corridor.UpdatePoltergeistObjects();
          // Same window shift as for the doors, applied to the poltergeist window.
          if (World.hero.XPos < Corridor.poltergeistsLeft)
          {
            Corridor.poltergeistsCenter = Corridor.poltergeistsLeft - Corridor.halfPoltergeistsDistance;
            Corridor.ShiftPoltergeists();
          }
          else if (World.hero.XPos > Corridor.poltergeistsRight)
          {
            Corridor.poltergeistsCenter = Corridor.poltergeistsRight + Corridor.halfPoltergeistsDistance;
            Corridor.ShiftPoltergeists();
          }
        }
      }
      Sounds.PlayLongGlobalAmbient("scary_corridor");
      Sounds.PlayBackGlobalAmbient("corridor_solo");
    }

    /// <summary>
    /// Back from a dream: the dream's music box stops and a clip of the corridor's solo set plays
    /// at once on the ambient source, as the long ambient timer in Update does.
    /// </summary>
    public static void PlayMusicTheme()
    {
      if (Sounds.musicAudioSource != null)
        Sounds.musicAudioSource.Stop();
      Sounds.play(Sounds.audioSource1, Sounds.getRandomSound("corridor_solo"), false, false, -1f, true);
    }

    /// <summary>
    /// Acts on currentDoorPath from the last Update, and returns with no effect when no door is
    /// under the hero. Corridor and house doors start a screen fade and play a door sound. A dream
    /// door starts the dream fade and clears dreamEnabled, so doors made after this cannot be dream
    /// doors, while dream doors already placed keep their path.
    /// </summary>
    public static void UseDoor()
    {
      if (Corridor.currentDoorPath == Corridor.DoorPaths.CORRIDOR)
      {
        ScreenDarken.DarkenScreen(ScreenDarken.Actions.CHANGE_CORRIDOR);
        Sounds.play(Sounds.audioSource2, Sounds.sounds["door_open_close"], -1f, true);
      }
      else if (Corridor.currentDoorPath == Corridor.DoorPaths.DREAM)
      {
        ScreenDarken.DarkenScreen(ScreenDarken.Actions.BEGIN_DREAM);
        Corridor.dreamEnabled = false;
      }
      else
      {
        if (Corridor.currentDoorPath != Corridor.DoorPaths.HOUSE)
          return;
        // House.nextLevel is set before the screen darkens, so the house timeline starts from it.
        House.nextLevel = House.GetRandomLevel(0.0f);
        ScreenDarken.DarkenScreen(ScreenDarken.Actions.GO_TO_HOUSE_TIMELINE);
        Sounds.play(Sounds.audioSource2, Sounds.sounds["door_open_close"], -1f, true);
      }
    }

    /// <summary>
    /// Swaps to another of the three looks in place. The new level's segments take the old ones'
    /// positions, movingSegment keeps the same role, old door and poltergeist objects are
    /// destroyed, and both are regenerated in the same window. currentLevel changes before
    /// GenerateDoors, so the new doors clone the new level's prototypes.
    /// </summary>
    public static void ChangeCorridor()
    {
      int previousLevel = Corridor.currentLevel;
      Corridor.levels[Corridor.currentLevel].Hide();
      int nextLevel;
      // Starts equal to the current level, so it draws at least once and repeats until the result
      // differs; each of the two other looks is equally likely.
      for (nextLevel = Corridor.currentLevel; nextLevel == Corridor.currentLevel; nextLevel = Random.Range(1, 4))
        ;
      Corridor.currentLevel = nextLevel;
      Corridor.levels[Corridor.currentLevel].firstTransform.position = Corridor.levels[previousLevel].firstTransform.position;
      Corridor.levels[Corridor.currentLevel].secondTransform.position = Corridor.levels[previousLevel].secondTransform.position;
      // Carries the moving role across, so the next leapfrog still moves the trailing segment.
      if (Corridor.movingSegment == Corridor.levels[previousLevel].firstTransform)
        Corridor.movingSegment = Corridor.levels[Corridor.currentLevel].firstTransform;
      else
        Corridor.movingSegment = Corridor.levels[Corridor.currentLevel].secondTransform;
      foreach (CorridorPoint door in Corridor.doors)
        UnityEngine.Object.Destroy(door.item.instance);
      foreach (CorridorPoint point in Corridor.poltergeistPoints)
        UnityEngine.Object.Destroy(point.item.instance);
      // Resets the poem state so each corridor gets its own delay and roll.
      ++Corridor.corridorNumber;
      Corridor.poemTimer = 0.0f;
      Corridor.poemDelay = Random.Range(EdgeMargin, PoemMaxDelay);
      Corridor.poemPending = true;
      if (World.hero.Renderer.materials[1].mainTextureOffset.x != 0.0f)
        World.hero.Renderer.materials[1].mainTextureOffset = new Vector2(0.0f, 0.0f);
      World.hero.IsActiveMouseDown = false;
      GenerateDoors(Corridor.corridorNumber);
      if (Corridor.isEvil && Corridor.poltergeists.Count > 0)
        GeneratePoltergeists(Corridor.corridorNumber);
      Corridor.levels[Corridor.currentLevel].Show();
      World.gameCamera.isMovementForTutorialLocked = false;
      World.gameState = World.States.CORRIDOR;
    }

    /// <summary>
    /// Replaces the door list with doorsFrequency points placed at random in the window, kept
    /// EdgeMargin inside each end. Each position is redrawn until it lies at least doorsInterval
    /// from every door so far and HeroClearance from the hero; the loop has no other exit. Example:
    /// window -50 to 50 gives the range -30 to 30, and with an interval of 3 a draw at 10.0 is
    /// rejected if a door stands at 8.5.
    /// </summary>
    private static void GenerateDoors(int number)
    {
      Corridor.doors = new List<CorridorPoint>();
      List<CorridorPoint> heroPoints = new List<CorridorPoint>();
      // The hero enters as a point at its current x; only that position is compared, since
      // IsFarEnough ignores range.
      heroPoints.Add(new CorridorPoint(World.hero.XPos, Hero.Size));
      for (int index = 0; index < Corridor.doorsFrequency; ++index)
      {
        float minPosition = Corridor.doorsLeft + EdgeMargin;
        float maxPosition = Corridor.doorsRight - EdgeMargin;
        float position = Random.Range(minPosition, maxPosition);
        while (!Corridor.IsFarEnough(Corridor.doors, position, Corridor.doorsInterval) || !Corridor.IsFarEnough(heroPoints, position, HeroClearance))
          position = Random.Range(minPosition, maxPosition);
        Corridor.doors.Add(new CorridorPoint(ObjectTypes.DOOR, position));
      }
      // Spawns objects for the doors already near the screen.
      Corridor.UpdateDoorObjects();
    }

    /// <summary>
    /// Same placement as GenerateDoors over the poltergeist window, with half of
    /// poltergeistsInterval as the inner margin instead of EdgeMargin. Each point's CorridorObject
    /// draws a random poltergeist type from the pool.
    /// </summary>
    private static void GeneratePoltergeists(int number)
    {
      Corridor.poltergeistPoints = new List<CorridorPoint>();
      List<CorridorPoint> heroPoints = new List<CorridorPoint>();
      heroPoints.Add(new CorridorPoint(World.hero.XPos, Hero.Size));
      for (int index = 0; index < Corridor.poltergeistsFrequency; ++index)
      {
        float minPosition = Corridor.poltergeistsLeft + Corridor.halfPoltergeistsInterval;
        float maxPosition = Corridor.poltergeistsRight - Corridor.halfPoltergeistsInterval;
        float position = Random.Range(minPosition, maxPosition);
        while (!Corridor.IsFarEnough(Corridor.poltergeistPoints, position, Corridor.poltergeistsInterval) || !Corridor.IsFarEnough(heroPoints, position, HeroClearance))
          position = Random.Range(minPosition, maxPosition);
        Corridor.poltergeistPoints.Add(new CorridorPoint(ObjectTypes.POLTERGEIST, position));
      }
      Corridor.UpdatePoltergeistObjects();
    }

    /// <summary>
    /// True when position is at least distance from every point in the list; a gap exactly equal to
    /// distance passes, and an empty list always passes.
    /// </summary>
    private static bool IsFarEnough(List<CorridorPoint> points, float position, float distance)
    {
      for (int index = 0; index < points.Count; ++index)
      {
        if (Mathf.Abs(position - points[index].position) < distance)
          return false;
      }
      return true;
    }

    /// <summary>
    /// Recomputes the window bounds from the new centre and refills the window with a new list.
    /// </summary>
    private static void ShiftDoors()
    {
      Corridor.doorsLeft = Corridor.doorsCenter - Corridor.halfDoorsDistance;
      Corridor.doorsRight = Corridor.doorsCenter + Corridor.halfDoorsDistance;
      Corridor.GenerateDoors(Corridor.corridorNumber);
    }

    private static void ShiftPoltergeists()
    {
      Corridor.poltergeistsLeft = Corridor.poltergeistsCenter - Corridor.halfPoltergeistsDistance;
      Corridor.poltergeistsRight = Corridor.poltergeistsCenter + Corridor.halfPoltergeistsDistance;
      Corridor.GeneratePoltergeists(Corridor.corridorNumber);
    }

    /// <summary>
    /// Keeps a scene object only for doors near the screen. A door left of the hero stays while its
    /// screen x is above -100, no more than 100 pixels past the left side; a door to the right is
    /// tested against the right side the same way. Otherwise its instance is destroyed.
    /// </summary>
    private static void UpdateDoorObjects()
    {
      for (int index = 0; index < Corridor.doors.Count; ++index)
      {
        CorridorPoint corridorPoint = Corridor.doors[index];
        Vector3 position = new Vector3(corridorPoint.position, 0.0f, Corridor.depth);
        Vector3 screenPoint = World.gameCamera.thisCamera.WorldToScreenPoint(position);
        float fromLeft = screenPoint.x;
        float fromRight = Screen.width - screenPoint.x;
        if (World.hero.XPos > Corridor.doors[index].position && fromLeft > -100f || World.hero.XPos < Corridor.doors[index].position && fromRight > -100f)
        {
          if (Corridor.doors[index].item.instance == null)
          {
            // CorridorPoint is a struct, so the indexer returns a copy: the door is spawned on the
            // copy and written back, or the new instance reference would be lost.
            CorridorPoint door = Corridor.doors[index];
            door.SpawnDoor(Corridor.currentLevel);
            Corridor.doors[index] = door;
          }
        }
        else
        {
          UnityEngine.Object.Destroy(Corridor.doors[index].item.instance);
        }
      }
    }

    /// <summary>
    /// Same visibility rule as UpdateDoorObjects, applied to poltergeist points.
    /// </summary>
    private static void UpdatePoltergeistObjects()
    {
      for (int index = 0; index < Corridor.poltergeistPoints.Count; ++index)
      {
        CorridorPoint corridorPoint = Corridor.poltergeistPoints[index];
        Vector3 position = new Vector3(corridorPoint.position, 0.0f, Corridor.depth);
        Vector3 screenPoint = World.gameCamera.thisCamera.WorldToScreenPoint(position);
        float fromLeft = screenPoint.x;
        float fromRight = Screen.width - screenPoint.x;
        if (World.hero.XPos > Corridor.poltergeistPoints[index].position && fromLeft > -100f || World.hero.XPos < Corridor.poltergeistPoints[index].position && fromRight > -100f)
        {
          if (Corridor.poltergeistPoints[index].item.instance == null)
          {
            // Same copy, spawn and write-back as for doors, because SpawnPoltergeist replaces item
            // and range on the struct.
            CorridorPoint point = Corridor.poltergeistPoints[index];
            point.SpawnPoltergeist(Corridor.currentLevel);
            Corridor.poltergeistPoints[index] = point;
          }
        }
        else
        {
          UnityEngine.Object.Destroy(Corridor.poltergeistPoints[index].item.instance);
        }
      }
    }

    /// <summary>
    /// Returns the path of the door whose range holds the hero's x, or NONE. That door's highlight
    /// is activated and faded in, and highlights on other doors fade out; if ranges overlapped, the
    /// last match in the list would win. The foreach works on struct copies, but selection and
    /// selectionVisibility are references, so the changes reach the scene objects.
    /// </summary>
    private static Corridor.DoorPaths GetDoorPath()
    {
      Corridor.DoorPaths path = Corridor.DoorPaths.NONE;
      foreach (CorridorPoint current in Corridor.doors)
      {
        if (current.range.x <= World.hero.XPos && World.hero.XPos <= current.range.y)
        {
          // selection is null until the door has been spawned, so points with no object are
          // skipped here.
          if (current.item.selection != null && !current.item.selection.activeSelf)
          {
            current.item.selection.SetActive(true);
            current.item.selectionVisibility.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 0.5f);
          }
          path = current.path;
        }
        else if (current.item.selection != null && current.item.selectionVisibility.darkMultiplier != 0.0f)
          current.item.selectionVisibility.FadeTo(Visibility.Layers.LAYER_WORLD, 0.0f, 0.5f);
      }
      return path;
    }

    /// <summary>
    /// One corridor look: two copies of its segment prefab plus inactive closed and open door
    /// prototypes, all under one Level object below root. SpawnDoor clones the prototypes, and
    /// ChangeCorridor hides one look and shows another.
    /// </summary>
    private struct CorridorLevel
    {
      private GameObject firstSegment;
      private GameObject secondSegment;
      public Transform firstTransform;
      public Transform secondTransform;
      public GameObject closedDoor;
      public GameObject openedDoor;

      public CorridorLevel(int level)
      {
        this.firstSegment = UnityEngine.Object.Instantiate(Resources.Load("House/Corridor/corridor" + level.ToString(World.invariantCultureInfo)), new Vector3(0.0f, 0.0f, 0.0f), World.identity) as GameObject;
        // Placed SegmentLength along x, so the pair covers 0 to 24.
        this.secondSegment = UnityEngine.Object.Instantiate(Resources.Load("House/Corridor/corridor" + level.ToString(World.invariantCultureInfo)), new Vector3(SegmentLength, 0.0f, 0.0f), World.identity) as GameObject;
        this.firstSegment.renderer.castShadows = false;
        this.secondSegment.renderer.castShadows = false;
        this.firstSegment.name = "corridor_" + level.ToString(World.invariantCultureInfo) + "_1";
        this.secondSegment.name = "corridor_" + level.ToString(World.invariantCultureInfo) + "_2";
        this.firstTransform = this.firstSegment.transform;
        this.secondTransform = this.secondSegment.transform;
        GameObject levelObject = new GameObject("Level" + level.ToString(World.invariantCultureInfo));
        Transform transform = levelObject.transform;
        transform.parent = Corridor.root;
        this.firstTransform.parent = transform;
        this.secondTransform.parent = transform;
        // Only the starting level's segments are visible. The other levels stay built but hidden
        // until ChangeCorridor shows them.
        bool active = false;
        if (level == Corridor.currentLevel)
          active = true;
        this.firstSegment.SetActive(active);
        this.secondSegment.SetActive(active);
        // The door prototypes stay inactive; SpawnDoor clones them at door positions and activates
        // the clones.
        this.closedDoor = UnityEngine.Object.Instantiate(Resources.Load("House/Corridor/doorway_corridor" + level.ToString(World.invariantCultureInfo)), new Vector3(0.0f, 0.0f, 0.0f), World.identity) as GameObject;
        this.openedDoor = UnityEngine.Object.Instantiate(Resources.Load("House/Corridor/doorway_corridor" + level.ToString(World.invariantCultureInfo) + "_open"), new Vector3(0.0f, 0.0f, 0.0f), World.identity) as GameObject;
        this.closedDoor.renderer.castShadows = false;
        this.openedDoor.renderer.castShadows = false;
        this.closedDoor.name = "door_" + level.ToString(World.invariantCultureInfo) + "_closed";
        this.openedDoor.name = "door_" + level.ToString(World.invariantCultureInfo) + "_opened";
        this.closedDoor.transform.parent = transform;
        this.openedDoor.transform.parent = transform;
        this.closedDoor.SetActive(false);
        this.openedDoor.SetActive(false);
      }

      /// <summary>
      /// Only the two segments are toggled.
      /// </summary>
      public void Hide()
      {
        this.firstSegment.SetActive(false);
        this.secondSegment.SetActive(false);
      }

      public void Show()
      {
        this.firstSegment.SetActive(true);
        this.secondSegment.SetActive(true);
      }
    }

    /// <summary>
    /// A position along the corridor with its trigger range, its scene object data and, for doors,
    /// where the door leads. Points are created as data first, and their objects are spawned later
    /// when near the screen.
    /// </summary>
    private struct CorridorPoint
    {
      public float position;
      public Vector2 range;
      public Corridor.CorridorObject item;
      public Corridor.DoorPaths path;

      /// <summary>
      /// For a door, picks the path: dream if dreamEnabled and a first roll is within
      /// doorDreamProbability, else house on a second roll within houseProbability, else corridor.
      /// Example: dream 0.2 and house 0.1 give 20% dream, 8% house (0.8 × 0.1) and 72% corridor;
      /// with dreams off it is 10% house and 90% corridor. A poltergeist point instead takes its
      /// randomly chosen type's radius as half-width.
      /// </summary>
      public CorridorPoint(Corridor.ObjectTypes type, float position)
      {
        this.position = position;
        this.item = new Corridor.CorridorObject(type);
        this.path = Corridor.DoorPaths.NONE;
        float halfWidth = 0.0f;
        if (type == Corridor.ObjectTypes.DOOR)
        {
          halfWidth = DoorPadding;
          float roll = Random.value;
          if (Corridor.dreamEnabled && roll <= Corridor.doorDreamProbability)
            this.path = Corridor.DoorPaths.DREAM;
          else if (Random.value <= Corridor.houseProbability)
            this.path = Corridor.DoorPaths.HOUSE;
          else
            this.path = Corridor.DoorPaths.CORRIDOR;
        }
        else if (type == Corridor.ObjectTypes.POLTERGEIST)
          halfWidth = Corridor.poltergeists[this.item.poltergeistIndex].radius;
        this.range = new Vector2(this.position - halfWidth, this.position + halfWidth);
      }

      /// <summary>
      /// Builds a bare point with no object and path NONE; the generators use it for the hero.
      /// </summary>
      public CorridorPoint(float position, float halfWidth)
      {
        this.item = default(Corridor.CorridorObject);
        this.position = position;
        this.range = new Vector2(this.position - halfWidth, this.position + halfWidth);
        this.path = Corridor.DoorPaths.NONE;
      }

      /// <summary>
      /// Does nothing when the door already has an object. Corridor doors clone the closed
      /// prototype, and dream and house doors clone the open one; the clone goes under the level
      /// object. A highlight object is made as its child, turned 180 degrees about y, with
      /// darkMultiplier 0, and it stays inactive until GetDoorPath fades it in.
      /// </summary>
      public void SpawnDoor(int level)
      {
        if (!(this.item.instance == null))
          return;
        GameObject original = this.path == Corridor.DoorPaths.CORRIDOR ? Corridor.levels[level].closedDoor : Corridor.levels[level].openedDoor;
        this.item.instance = UnityEngine.Object.Instantiate(original, new Vector3(this.position, 0.0f, 0.0f), World.identity) as GameObject;
        this.item.instance.transform.parent = Corridor.levels[level].firstTransform.parent;
        this.item.instance.SetActive(true);
        this.item.selection = UnityEngine.Object.Instantiate(Resources.Load("House/Corridor/doorway_corridor_sel"), new Vector3(this.position, 0.0f, 0.0f), Quaternion.AngleAxis(180f, new Vector3(0.0f, 1f, 0.0f))) as GameObject;
        this.item.selection.transform.parent = this.item.instance.transform;
        this.item.selection.name = "door_selection";
        Renderer renderer = this.item.selection.renderer;
        renderer.receiveShadows = false;
        renderer.castShadows = false;
        renderer.material.SetFloat("_Lightness", 0.075f);
        this.item.selectionVisibility = this.item.selection.AddComponent<Visibility>();
        this.item.selectionVisibility.Renderer = renderer;
        this.item.selectionVisibility.lost = this.item.selectionVisibility.find = Shader.Find("Custom/Selection");
        this.item.selectionVisibility.velocityFinal = 0.2f;
        this.item.selectionVisibility.enableDeactivation = true;
        this.item.selectionVisibility.alpha = 1f;
        this.item.selectionVisibility.darkMultiplier = 0.0f;
        // visibility starts as alpha × darkMultiplier, 1 × 0 = 0.
        this.item.selectionVisibility.visibility = this.item.selectionVisibility.alpha * this.item.selectionVisibility.darkMultiplier;
        this.item.selection.SetActive(false);
        if (this.path == Corridor.DoorPaths.CORRIDOR)
          this.item.instance.name = "corridor_door";
        else if (this.path == Corridor.DoorPaths.DREAM)
          this.item.instance.name = "dream_door";
        else if (this.path == Corridor.DoorPaths.HOUSE)
          this.item.instance.name = "house_door";
      }

      /// <summary>
      /// Does nothing when an object already exists. Clones the chosen type's inactive template at
      /// PoltergeistBase.spawnZ and names it level_key. It then replaces item with one that
      /// attaches PoltergeistStatic and refreshes range from the type's radius.
      /// </summary>
      public void SpawnPoltergeist(int level)
      {
        if (!(this.item.instance == null))
          return;
        CorridorPoltergeist poltergeist = Corridor.poltergeists[this.item.poltergeistIndex];
        GameObject instance = UnityEngine.Object.Instantiate(poltergeist.original, new Vector3(this.position, 0.0f, PoltergeistBase.spawnZ), World.identity) as GameObject;
        instance.SetActive(true);
        instance.name = level.ToString(World.invariantCultureInfo) + "_" + Corridor.poltergeists[this.item.poltergeistIndex].key;
        this.item = new Corridor.CorridorObject(instance, this.item.poltergeistIndex, level);
        this.range = new Vector2(this.position - Corridor.poltergeists[this.item.poltergeistIndex].radius, this.position + Corridor.poltergeists[this.item.poltergeistIndex].radius);
      }
    }

    /// <summary>
    /// Scene-side data of a point: the spawned object, a door's highlight and its Visibility, or a
    /// poltergeist's component and type index.
    /// </summary>
    private struct CorridorObject
    {
      public GameObject instance;
      public GameObject selection;
      public Visibility selectionVisibility;
      public PoltergeistStatic poltergeist;
      public int poltergeistIndex;

      /// <summary>
      /// Empty object; doors keep poltergeistIndex -1, while poltergeist points draw an index from
      /// 0 to Count - 1, so the pool must not be empty.
      /// </summary>
      public CorridorObject(Corridor.ObjectTypes type)
      {
        this.instance = null;
        this.selection = null;
        this.selectionVisibility = null;
        this.poltergeist = null;
        this.poltergeistIndex = -1;
        if (type != Corridor.ObjectTypes.POLTERGEIST)
          return;
        this.poltergeistIndex = Random.Range(0, Corridor.poltergeists.Count);
      }

      /// <summary>
      /// Wraps a freshly spawned poltergeist: parents it under the level object, attaches
      /// PoltergeistStatic with the type's radius and the level, and starts its FadeTo on the world
      /// layer.
      /// </summary>
      public CorridorObject(GameObject instance, int poltergeistIndex, int level)
      {
        this.instance = instance;
        this.poltergeistIndex = poltergeistIndex;
        this.instance.transform.parent = Corridor.levels[level].firstTransform.parent;
        this.poltergeist = this.instance.AddComponent<PoltergeistStatic>();
        this.poltergeist.radius = Corridor.poltergeists[poltergeistIndex].radius;
        this.poltergeist.level = level;
        this.poltergeist.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
        this.selection = null;
        this.selectionVisibility = null;
      }
    }

    /// <summary>
    /// One poltergeist type: an inactive template loaded from the Poltergeists folder and kept
    /// under originals, its key for naming spawned copies, and its radius, used as the half-width
    /// of its points' ranges.
    /// </summary>
    private struct CorridorPoltergeist
    {
      public GameObject original;
      public string key;
      public float radius;

      public CorridorPoltergeist(string path, string key, float radius)
      {
        this.original = UnityEngine.Object.Instantiate(Resources.Load("Poltergeists/" + path), new Vector3(0.0f, 0.0f, 0.0f), World.identity) as GameObject;
        this.original.transform.parent = Corridor.originals;
        this.original.SetActive(false);
        this.key = key;
        this.radius = radius;
      }
    }

    /// <summary>
    /// Where a door leads; NONE marks no door under the hero and is also the path of the hero's own
    /// point.
    /// </summary>
    private enum DoorPaths
    {
      NONE,
      CORRIDOR,
      DREAM,
      HOUSE,
    }

    private enum ObjectTypes
    {
      DOOR,
      POLTERGEIST,
    }
}

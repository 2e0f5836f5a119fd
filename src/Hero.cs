/*
 * Drives the player character as a per-frame state machine. Awake builds the hand light and reads
 * tuning values from World.settings, and ResetParams places the hero for a location. While the
 * world is not paused, Update dispatches on State to the movement, ladder, hide, forest-move and
 * twin-swap handlers. In NORMAL, MoveLeftRight reads the Horizontal and Vertical axes, keeps the
 * hero inside the room, and detects stairs, doors, portals, clocks and interior objects before
 * handling the Action and Use buttons. In the house every room change goes through
 * MoveToReceiverRoom, which re-arms the per-room flags and timers that the later checks consume.
 * The wake-up, hide, repair and door effects share the inherited heroObject slot, and while it is
 * non-null the reach checks are skipped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Random = UnityEngine.Random;

public class Hero : Personage
{
	/// <summary>
	/// Used as the width argument of CheckIfMovedOutsideRoom, so against a closed door on the right
	/// the hero stops this far short of the room's right edge.
	/// </summary>
	public const float Size = 0.65f;
	public const float WallOffset = 1.25f;
	/// <summary>
	/// Added to every floor base height so the hero's Y sits slightly above the floor; the ladder
	/// start and end heights include it too.
	/// </summary>
	public const float GroundOffset = 0.08f;
	public const float X_Speed = 1.45f;
	public const float Time_FadeInToFadeOut = 2f;
	
	/// <summary>
	/// Depth at which the hero walks normally; the ladder approach moves towards Z 0.5 and the hide
	/// tween towards HideZPos, and both return here.
	/// </summary>
	private const float Z_Pos_Back = 1.45f;
	private const float Z_Speed_To_Front = 0.15f;
	private const float Z_Speed_To_Back = 1.1f;
	private const float ScaleThreeshold_RunningTime = 1f;
	private const float ScaleThreeshold_CrawlingTime = 1f;
	/// <summary>
	/// Animation-time interval between footsteps while walking; it seeds CurrentStepFlowAccumulator
	/// when the walk animation starts.
	/// </summary>
	private const float FootstepsDelay_OnRun = 0.375f;
	private const float FootstepsDelay_OnCrawl = 0.5f;
	public const float BurntOilSpeedMultiplier = 0.2f;
	public const float LightSourcesScaleMultiplier = 0.07f;
	public const float BrokenLightSpeedMultiplier = 1f;
	
	/// <summary>
	/// Update runs one handler per state. It has no branch for WAKE_UP or DAWN, so in those states
	/// only the shared per-frame work (sounds, tweens, visibility) runs.
	/// </summary>
	public enum States
	{
		WAKE_UP,
		NORMAL,
		MOVE_TO_LADDER,
		CLIMB_LADDER,
		MOVE_TO_NORMAL,
		BEGIN_HIDE,
		HIDE,
		END_HIDE,
		FOREST_MOVE,
		DAWN,
		
	}
	
	/// <summary>
	/// Gameplay state of the hero; it is separate from the inherited lowercase state field, which
	/// tracks the visibility fade.
	/// </summary>
	public States State = States.NORMAL;
	
	/// <summary>
	/// Selects the branch taken in ResetParams, MoveLeftRight and SetupRoomSounds; CREDITS shares
	/// the FOREST branches for placement and footsteps.
	/// </summary>
	public enum Locations
	{
		HOUSE,
		CORRIDOR,
		FOREST,
		CREDITS
	}
	
	/// <summary>
	/// The hand light sets the crawl speed through HandLightSpeedMultiplier and the crawl footstep
	/// interval; LANTERN makes the hero walk at full speed even in a dark room.
	/// </summary>
	public enum HandLights
	{
		NONE,
		CANDLE,
		OIL_LAMP,
		LANTERN
	}
	
	/// <summary>
	/// Written only by ResetParams.
	/// </summary>
	private Locations Location;
	public HandLights HandLight;
	
	/// <summary>
	/// The "hero" child; its layer is switched to the current room's layer on each room change.
	/// </summary>
	private GameObject Graphics;
	/// <summary>
	/// Component on the hide effect object, kept so EndHide can tell it to disappear.
	/// </summary>
	private HeroHide Hide;
	private Animation Anim;
	
	public AudioSource Audio;
	public Sounds.Audio RepairLightSound;
	
	/// <summary>
	/// Set while a door is being forced open; it blocks light repair during the same Action hold
	/// and is cleared when Action is released or the door opening is cancelled.
	/// </summary>
	private bool IsDoorButtonHeld;
	/// <summary>
	/// Latch so one press of Action or Use triggers only one action; it must be cleared on release
	/// before the next press counts.
	/// </summary>
	public bool IsActiveMouseDown;
	private bool IsVerticalHeld;
	
	/// <summary>
	/// The three accumulators hold the tweened hand-light position during a turn-around; the
	/// Previous fields hold where the light was when the turn began.
	/// </summary>
	private float AdjustedXAccumulator;
	private float AdjustedYAccumulator;
	private float AdjustedZAccumulator;
	private float AdjustedXPrevious;
	private float AdjustedYPrevious;
	private float AdjustedZPrevious;
	
	/// <summary>
	/// Bone point the light hangs from, so the light follows the hand animation.
	/// </summary>
	private Transform HandLightPoint;
	/// <summary>
	/// Transform of the light object; UpdateHandLightShift moves it towards HandLightPoint after a
	/// turn instead of letting it jump to the mirrored side.
	/// </summary>
	private Transform TweenLightObject;
	
	/// <summary>
	/// +1 for up and -1 for down, taken from the sign of the Vertical axis; it picks the stairs
	/// list in StairsPoint and the climb direction.
	/// </summary>
	private int ScaleDirection;
	/// <summary>
	/// Room at the other end of the ladder, set by StairsPoint and swapped when a climb is
	/// reversed.
	/// </summary>
	private int LadderRoomID;
	/// <summary>
	/// Room the hero left in the last MoveToReceiverRoom; -1 outside the house.
	/// </summary>
	private int PreviousRoomID;
	/// <summary>
	/// Hero X relative to the current room's left edge, clamped to the range 0 to the room length;
	/// the stairs, door and room-exit checks use it.
	/// </summary>
	private float TempX;
	/// <summary>
	/// Seconds spent in a lit room while the delayed interior effect fills; it drives the HUD sand
	/// clock.
	/// </summary>
	private float DelayedLightTimer;
	/// <summary>
	/// Seconds spent in a lit room with a pending event_time, used to spawn the clock.
	/// </summary>
	private float PlayerInactiveTimeAccumulator;
	
	public Sounds.Audio DelayedAppearSound;
	
	/// <summary>
	/// Non-null while a clock wind-up is running; it pauses the light checks, poltergeist opening
	/// and portal auto-close, and blocks a second wind-up.
	/// </summary>
	public ClockWindUp ClockWindUp;
	private bool WasInteriorWaitSpoken;
	/// <summary>
	/// The accumulator counts up to PortalCloseTime, after which the current room's portal is
	/// closed automatically.
	/// </summary>
	private float PortalCloseTimeAccumulator;
	public float PortalCloseTime;
	public int CurrentPortalID;
	/// <summary>
	/// Set on a turn-around; Update keeps running the hand-light tween in any state until it
	/// finishes.
	/// </summary>
	public bool IsRepositionNeeded;
	public bool IsSearching;
	/// <summary>
	/// When set, leaving a hide plays the "unhide_after_search" phrase once and clears it.
	/// </summary>
	public bool HidAfterSearch;
	
	/// <summary>
	/// Horizontal speed is axis × deltaTime × CurrentSpeedMultiplier × WalkingMaterialShift; the
	/// second factor also becomes the walk or crawl animation speed.
	/// </summary>
	private float CurrentSpeedMultiplier;
	private float WalkingMaterialShift;
	private float CandleBaseSpeedMultiplier;
	private float OilLampBaseSpeedMultiplier;
	private float NoLightSpeedMultiplier;
	private float LanternSpeedMultiplier;
	/// <summary>
	/// Hand-light speed relative to the no-light speed. Crawling in the dark multiplies it back by
	/// NoLightSpeedMultiplier, so with a candle the speed works out to axis × deltaTime ×
	/// heroCandleSpeed.
	/// </summary>
	private float HandLightSpeedMultiplier;
	private Sounds.Audio StepsSounds;
	private float LastStepTime;
	/// <summary>
	/// Animation-time gap required between two footsteps.
	/// </summary>
	private float CurrentStepFlowAccumulator;
	/// <summary>
	/// Forest step counter; when it reaches RandomSteps an alternative step plays and the counter
	/// restarts.
	/// </summary>
	private int Steps;
	private int RandomSteps;
	
	/// <summary>
	/// World X of the ladder found by StairsPoint; the approach tween moves the hero to it.
	/// </summary>
	private float ScaleThreeshold;
	private float YClimbDest;
	private float AnimationTime;
	/// <summary>
	/// Seconds for one full floor of climbing, read from settings.
	/// </summary>
	private float ClimbLadderTime;
	private float TurnAroundTime;
	/// <summary>
	/// Maximum horizontal distance from a ladder's X at which a vertical press grabs it.
	/// </summary>
	private float LadderDetectionTolerance;
	private float LadderStartX;
	private float YClimbStart;
	private float StartZPos;
	private float UpdateHandLightAccumulator;
	/// <summary>
	/// Running time of the ladder approach. MoveToLadder starts it at (Z_Pos_Back − StartZPos) /
	/// DepthMoveSpeed, which is zero when the hero starts at Z_Pos_Back, so the approach then takes
	/// the full AnimationTime.
	/// </summary>
	private float LadderApproachTime;
	private float ClimbTimeAccumulator;
	private float LadderLeaveTime;
	/// <summary>
	/// Climb speed in Y units per second (FloorHeight / ClimbLadderTime); dividing a partial height
	/// by it gives the matching elapsed time when a climb starts mid-ladder.
	/// </summary>
	private float ClimbYAccumulatorStep;
	/// <summary>
	/// Depth speed used only to offset the approach timer in MoveToLadder.
	/// </summary>
	private float DepthMoveSpeed;
	
	public bool IsRepairing;
	/// <summary>
	/// Settings value in seconds; RepairLightValueStep = 100 / RepairLightTime, so if it were 2
	/// each second of holding would add 50 of the 100 needed.
	/// </summary>
	private float RepairLightTime;
	private float RepairLightValueStep;
	private bool WasRepairing;
	private float OpenDoorTime;
	/// <summary>
	/// Per-second progress for forcing a door, derived from OpenDoorTime the same way as the repair
	/// step.
	/// </summary>
	private float OpenDoorValueStep;
	
	public bool CanSayPortalPhrase;
	public bool IsDelayedLightEffectProcessing;
	/// <summary>
	/// Armed on room entry; it lets the enter-room phrase play once when the hero first reaches the
	/// room centre.
	/// </summary>
	private bool JustEnteredRoom;
	private bool CanSayMainDoorPhrase;
	private bool WasObjectInFoccus;
	private bool IsInPortalRange;
	private bool IsWindUpClock;
	/// <summary>
	/// +1 when a closed door is within 1 unit on the right and the hero faces right, -1 for the
	/// left, 0 otherwise; Action then forces the door instead of toggling the light.
	/// </summary>
	private int DoorMovementDirection;
	
	public bool IsHiding;
	/// <summary>
	/// Seconds left of the current hide or unhide tween, counted down from HideDuration.
	/// </summary>
	private float HideTime;
	private float HideStartZPos;
	/// <summary>
	/// Depth the hero moves to while hidden.
	/// </summary>
	private float HideZPos;
	public Sounds.Audio UnhideSound;
	
	/// <summary>
	/// Kept in the range 0 to 1 by UpdateSanity.
	/// </summary>
	public float Insanity;
	/// <summary>
	/// Set while a poltergeist opening is pending; each frame while it is set,
	/// OpenPoltergeistWindow counts PoltergeistActivationTimer down.
	/// </summary>
	private bool IsPoltergeistCanDoOpening;
	/// <summary>
	/// Static, so it reflects whichever hero last called Talk or StopTalking.
	/// </summary>
	public static bool IsTalking;
	public float TimeBeforeTalk;
	/// <summary>
	/// Seconds left on the current speech segment; it may go negative and the next duration is
	/// added to it, so overshoot is not lost.
	/// </summary>
	private float TalkSegmentAccumulator;
	/// <summary>
	/// Real time at which the bubble opened; skipping is ignored for the first second after it.
	/// </summary>
	private float WindowTime;
	public string HeroSpeech;
	private List<string> TalkTextArray;
	private float TalkTime;
	private List<Parsing.SpeechSegment> CurrentHeroSpeechSegments;
	/// <summary>
	/// Next segment to apply within CurrentHeroSpeechSegments; Talk starts it at 1 because segment
	/// 0's duration is the initial wait.
	/// </summary>
	private int CurrentHeroSpeechSegmentsIndex;
	/// <summary>
	/// Index of the current sentence within TalkTextArray.
	/// </summary>
	private int TalkingSegmentIndex;
	private Sounds.Audio PreviousMurmurClip;
	
	public bool IsTwinChanging;
	private Personage Twin; // The hero personage from the previous room that appeared to the player upon entering a next room.
	private float TwinChangeTime;
	
	/// <summary>
	/// Set by StartWalking; MoveLeftRight then skips manual movement and the forest tutorials.
	/// </summary>
	private bool IsIgnoreInput;
	private float LastX;
	private float ExitDestX;
	private float WalkingTimeAccumulator;
	private float MoveDelayDuration;
	private bool IsMurmurAnglePlaying;
	
	/// <summary>
	/// Name of the last animation cross-faded to; the checks against it stop an animation from
	/// being restarted every frame.
	/// </summary>
	private string AnimationState = "idle";
	/// <summary>
	/// Direction before the last move; a difference from Direction starts the turn-around tween,
	/// and the tween sets them equal again when it ends.
	/// </summary>
	private int PreviousDirection = 1;
	/// <summary>
	/// False while climbing, true again once the hero steps off the ladder.
	/// </summary>
	public bool IsOnLocation = true;
	/// <summary>
	/// Random.Range with int arguments excludes the upper bound, so an alternative forest step
	/// comes after 18 to 28 steps.
	/// </summary>
	private int MinRandomSteps = 18;
	private int MaxRandomSteps = 29;
	/// <summary>
	/// Room whose door is being forced, or -1 when none.
	/// </summary>
	public int CurrentDoorID = -1;
	/// <summary>
	/// Key of the highlighted interior object ("clock" for the clock), or empty when nothing is in
	/// reach; the hide action looks it up in the room's InteriorObjects.
	/// </summary>
	public string ClockObjectName = string.Empty;
	/// <summary>
	/// Seconds for the hide and unhide depth tweens.
	/// </summary>
	private float HideDuration = 0.25f;
	private float HideEffectZPos = 2.8f;
	/// <summary>
	/// -1 means no poltergeist opening is pending; otherwise it holds the seconds left before one.
	/// </summary>
	private float PoltergeistActivationTimer = -1f;
	
	/// <summary>
	/// Static switch; when false, Talk does nothing.
	/// </summary>
	public static bool IsTalkingEnabled = true;
	/// <summary>
	/// Console "ghost": enemies that search or chase the hero do not find it, as if it were hiding.
	/// </summary>
	public bool ghostMode;
	/// <summary>
	/// Set by HandleGhostCatch (an enemy caught the hero, or it fell asleep); the next house level
	/// then wakes with the "dead_wake" phrase and clears it.
	/// </summary>
	public bool isDead;
	/// <summary>
	/// The camera zooms as in NORMAL while this is set. No ladder tutorial sets it.
	/// </summary>
	public bool isLadderTutorialActive;

	/// <summary>
	/// Any failure here, such as a missing settings key, a bone path that does not resolve or a
	/// value that fails to parse, is caught: it is logged, the hero is destroyed and World.Break is
	/// called.
	/// </summary>
	void Awake()
	{
		try
		{
			// Each hero gets its own AudioSource for steps, ladder, hide and murmur sounds.
			Audio = gameObject.AddComponent<AudioSource>();
			HideZPos = 1.6500001f;
			
			transformBase = transform;
			Graphics = transformBase.FindChild("hero").gameObject;
			Renderer = Graphics.renderer;
			// The hand bone chain; both the light point and the candle fire hang from it, so they
			// follow the arm animation.
			Transform p_stick_point_up = transformBase.Find("hero_bone02/hero_bone03/hero_bone09/hero_bone10/hero_bone11");
			HandLightPoint = p_stick_point_up.Find("hero_light_point");
			// The light sits on its own object parented to the hand point, so UpdateHandLightShift
			// can set its world position during turns.
			GameObject heroLightObject = new GameObject("Hero Light");
			TweenLightObject = heroLightObject.transform;
			TweenLightObject.position = HandLightPoint.position;
			TweenLightObject.parent = HandLightPoint;
			Light = heroLightObject.AddComponent<Light>();
			// A warm colour written as 0–255 components divided by 255.
			Light.color = new Color(255f / 255f, 188f / 255f, 77f / 255f);
			Light.range = 3f;
			Light.shadows = LightShadows.Soft;
			Light.shadowStrength = 0.7f;
			Light.renderMode = LightRenderMode.ForcePixel;
			
			// The candle fire shader gets its frame count and playback rate here.
			GameObject candleFire = p_stick_point_up.Find("candle_fire_point/cf_hero").gameObject;
			candleFire.renderer.material.SetFloat("_FramesCount", 16f);
			candleFire.renderer.material.SetFloat("_FPS", 30f);
			
			// The inherited doors list holds the candle fire object in slot 0; ResetParams shows
			// or hides it depending on the hand light.
			doors = new List<GameObject>();
			doors.Add(p_stick_point_up.Find("candle_fire_point").gameObject);
			
			// These are parsed with World.invariantCultureInfo so the decimal separator in the settings does
			// not depend on the machine's locale.
			NoLightSpeedMultiplier = Convert.ToSingle(World.settings["heroNoLightSpeed"], World.invariantCultureInfo);
			CandleBaseSpeedMultiplier = Convert.ToSingle(World.settings["heroCandleSpeed"], World.invariantCultureInfo);
			OilLampBaseSpeedMultiplier = Convert.ToSingle(World.settings["heroOilLampSpeed"], World.invariantCultureInfo);
			LanternSpeedMultiplier = Convert.ToSingle(World.settings["heroLanternSpeed"], World.invariantCultureInfo);
			
			TurnAroundTime = Convert.ToSingle(World.settings["heroTurnAroundTime"], World.invariantCultureInfo);
			AnimationTime = Convert.ToSingle(World.settings["heroMoveDepthTime"], World.invariantCultureInfo);
			ClimbLadderTime = Convert.ToSingle(World.settings["heroClimbLadderTime"], World.invariantCultureInfo);
			
			LadderDetectionTolerance = Convert.ToSingle(World.settings["heroLadderDetectionTolerance"], World.invariantCultureInfo);
			TwinChangeTime = Convert.ToSingle(World.settings["heroFadeTimeOnSwap"], World.invariantCultureInfo);
			RepairLightTime = Convert.ToSingle(World.settings["heroRepairLightTime"], World.invariantCultureInfo);
			OpenDoorTime = Convert.ToSingle(World.settings["heroOpenDoorTime"], World.invariantCultureInfo);
			
			Anim = animation;
			Anim["approach"].speed = 2f;
			// These derived rates divide by settings values, so a zero time in settings would give
			// an infinite step.
			ClimbYAccumulatorStep = HouseBuilder.FloorHeight / ClimbLadderTime;
			DepthMoveSpeed = 0.95000005f / AnimationTime;
			RepairLightValueStep = 100f / RepairLightTime;
			OpenDoorValueStep = 100f / OpenDoorTime;
			
			IsSearching = false;
			HidAfterSearch = false;
			
			// Starting placement for the current game state; in the house the hero stands 2 units
			// into room 0 on that room's floor.
			CurrentLocationID = 0;
			if (World.gameState == World.States.HOUSE)
			{
				XPos = House.Rooms[CurrentLocationID].WorldPositionX + 2f;
				YPos = House.Rooms[CurrentLocationID].floor * HouseBuilder.FloorHeight + GroundOffset;
			}
			else if (World.gameState == World.States.CORRIDOR)
			{
				XPos = 12f;
				YPos = GroundOffset;
			}
			else if (World.gameState == World.States.FOREST)
			{
				XPos = 0f;
				YPos = 0f;
			}
			
			// created is left false if construction throws before this line.
			created = true;
		}
		catch (Exception ex)
		{
			World.logger.WriteLine("EXCEPTION: an error occured while trying to create hero object.", false);
			World.logger.WriteLine(ex.Message, false);
			
			Destroy(gameObject);
			World.Break();
		}
	}

	/// <summary>
	/// In the house the hero is reset right away; in other states the Awake placement holds until
	/// ResetParams is called with a location.
	/// </summary>
	void Start()
	{
		if (World.gameState == World.States.HOUSE)
		{
			ResetParams();
		}
	}
	
	/// <summary>
	/// Puts the hero back into the start pose of a location. It must run after Awake, because it
	/// uses Light, Renderer, doors and the speed multipliers set there.
	/// </summary>
	public void ResetParams(Locations location = Locations.HOUSE)
	{
		World.logger.WriteLine("Reset HERO parameters. Location is " + location.ToString(), false);
		
		// Each branch below sets position, hand light, step sound, talk camera value and State for
		// its location; the shared tail then applies the transform and resets the animation and
		// speed.
		Location = location;
		Direction = 1;
		// A poltergeist window still pending stays in the room left behind.
		PoltergeistActivationTimer = -1f;
		IsPoltergeistCanDoOpening = false;
		
		if (Location == Locations.HOUSE)
		{
			// With CurrentLocationID already 0, MoveToReceiverRoom(0) treats room 0 as both the
			// room left and the room entered, which re-arms all the per-room flags.
			CurrentLocationID = 0;
			XPos = House.Rooms[CurrentLocationID].WorldPositionX + 2f;
			YPos = House.Rooms[CurrentLocationID].floor * HouseBuilder.FloorHeight + GroundOffset;
			ZPos = Z_Pos_Back;

			MoveToReceiverRoom(0);
			
			// The mask is filled with all bits before SetLightSourceCurrentFloorMask subtracts two
			// of them; without this, repeated calls would subtract bits that were already cleared.
			Light.cullingMask = -1;
			SetLightSourceCurrentFloorMask(CurrentLocationID);
			
			// These flags are cleared again after MoveToReceiverRoom armed them, so a fresh house
			// start plays no enter-room, main-door or portal phrase and runs no delayed light
			// effect.
			JustEnteredRoom = false;
			CanSayMainDoorPhrase = false;
			IsDelayedLightEffectProcessing = false;
			CanSayPortalPhrase = false;
			
			// Level 1 starts with the oil lamp and a brighter light and hides the candle fire;
			// other levels start with the candle.
			if (House.level == 1)
			{
				HandLight = HandLights.OIL_LAMP;
				Renderer.materials[2].mainTextureOffset = new Vector2(0.25f, 0f);
				HandLightSpeedMultiplier = OilLampBaseSpeedMultiplier / NoLightSpeedMultiplier;
				Light.intensity = 1.5f;
				doors[0].SetActive(false);
			}
			else
			{
				HandLight = HandLights.CANDLE;
				Renderer.materials[2].mainTextureOffset = new Vector2(0f, 0f);
				HandLightSpeedMultiplier = CandleBaseSpeedMultiplier / NoLightSpeedMultiplier;
				Light.intensity = 1f;
				doors[0].SetActive(true);
				DelayedAppearSound = Sounds.getRandomSound("interior_delayed_appear");
			}

			StepsSounds = Sounds.sounds["hero_house_step_1a"];
			RepairLightSound = Sounds.getRandomSound("repair_light");
			IsOnLocation = true;
			IsHiding = false;

			// TalkTime is passed to the camera move in Talk, so each location frames the talking
			// hero differently.
			TalkTime = -1.5f;
			
			Destroy(heroObject);
			
			// Outside the tutorial a HeroWakeUp effect takes the heroObject slot and the hero
			// starts invisible in WAKE_UP; the non-null slot also keeps the reach checks off.
			if (!World.IsTutorial)
			{
				heroObject = new GameObject("HeroWakeUp");
				heroObject.name = "HeroWakeUp";
				HeroWakeUp heroWakeUp = heroObject.AddComponent<HeroWakeUp>();
				heroWakeUp.hero = this;
				heroWakeUp.LayerId = Graphics.layer;
				heroWakeUp.position = new Vector3(House.Rooms[CurrentLocationID].WorldPositionX, House.Rooms[CurrentLocationID].floor * HouseBuilder.FloorHeight, 0f);
				
				SetVisibility(Visibility.Layers.LAYER_AI, 0f);
				
				state = Visibility.VisibilityStates.STABLE;
				State = States.WAKE_UP;
			}
			else
			{
				// The tutorial skips the wake-up and starts visible in NORMAL.
				SetVisibility(Visibility.Layers.LAYER_AI, 1f);
				state = Visibility.VisibilityStates.STABLE;
				State = States.NORMAL;
			}
		}
		else if (Location == Locations.CORRIDOR)
		{
			SetVisibility(Visibility.Layers.LAYER_AI, 1f);
			state = Visibility.VisibilityStates.STABLE;
			
			// -1 marks that the hero is in no house room; PreviousRoomID is set to the same value.
			PreviousRoomID = CurrentLocationID = -1;
			
			XPos = 12f;
			YPos = GroundOffset;
			ZPos = Z_Pos_Back;
			
			Light.cullingMask = -1;
			Graphics.layer = LayerMask.NameToLayer("Default");
			
			HandLight = HandLights.CANDLE;
			Renderer.materials[2].mainTextureOffset = new Vector2(0f, 0f);
			// In the corridor MoveLeftRight picks the lantern speed with a shift of 1, so this
			// multiplier does not affect movement there.
			HandLightSpeedMultiplier = 1f;
			Light.intensity = 1f;
			doors[0].SetActive(true);
			
			StepsSounds = Sounds.sounds["hero_house_step_1a"];
			TalkTime = -3.2f;
			
			State = States.NORMAL;
		}
		else if (Location == Locations.FOREST || Location == Locations.CREDITS)
		{
			PreviousRoomID = CurrentLocationID = -1;
			
			XPos = 0f;
			YPos = 0f;
			
			ZPos = 0.15f;
			
			Light.cullingMask = -1;
			Graphics.layer = LayerMask.NameToLayer("Default");
			
			HandLight = HandLights.CANDLE;
			Renderer.materials[2].mainTextureOffset = new Vector2(0f, 0f);
			HandLightSpeedMultiplier = 1f;
			Light.intensity = 1f;
			doors[0].SetActive(true);
			
			// Starts the forest step counter for the alternative step sound.
			Steps = 0;
			RandomSteps = Random.Range(MinRandomSteps, MaxRandomSteps);
			
			StepsSounds = Sounds.getRandomSound("hero_forest_step");
			TalkTime = -5f;
			
			State = States.NORMAL;
		}
		
		// Facing is applied by mirroring the X scale with Direction.
		transformBase.position = new Vector3(XPos, YPos, ZPos);
		transformBase.localScale = new Vector3(Direction, 1f, 1f);
		
		// Material 1's texture offset is switched elsewhere in this class (0.125 and 0.25 while
		// talking, 0.75 while waiting), and 0 is the value every other path resets it to.
		if (Renderer.materials[1].mainTextureOffset.x != 0f)
		{
			Renderer.materials[1].mainTextureOffset = new Vector2(0f, 0f);
		}
		
		Anim.Play("idle");
		
		// The first frame with movement recomputes both multipliers from the room's light.
		CurrentSpeedMultiplier = LanternSpeedMultiplier;
		WalkingMaterialShift = HandLightSpeedMultiplier;
		
		Insanity = 0f;
		IsActiveMouseDown = false;
	}
	
	/// <summary>
	/// The argument indexes House.Rooms. Rooms on layer 9 or 10 remove bits 11 and 12 from the hand
	/// light's mask, and any other room removes bits 9 and 10. Because this subtracts, the bits
	/// must be set first; ResetParams and ClimbLadder set the mask to -1 before it runs.
	/// </summary>
	private void SetLightSourceCurrentFloorMask(int currentLightSourceFloor)
	{
		if (House.Rooms[currentLightSourceFloor].layer == 9 || House.Rooms[currentLightSourceFloor].layer == 10)
		{
			Light.cullingMask -= (1 << 11);
			Light.cullingMask -= (1 << 12);
		}
		else
		{
			Light.cullingMask -= (1 << 9);
			Light.cullingMask -= (1 << 10);
		}
	}
	
	private void MoveToReceiverRoom(int receiver)
	{
		// Leave the current room.
		PreviousRoomID = CurrentLocationID;
		// IsInteraction on the room being left is set again, which re-arms its poltergeist check
		// after CheckPoltergeistWindow cleared it.
		House.Rooms[PreviousRoomID].IsInteraction = true;
		
		House.Rooms[PreviousRoomID].HighlightInteriorObject(ClockObjectName, false, false);
		// Any portal part in the room being left is destroyed.
		Destroy(House.Rooms[PreviousRoomID]._CurrentPortalPart);
		
		// The broken room being left has its lights turned off and shows the light-off model.
		if (House.Rooms[PreviousRoomID].LightState == Room.LightStates.BROKEN)
		{
			foreach (Light light in House.Rooms[PreviousRoomID].lights)
			{
				light.enabled = false;
			}
			
			House.Rooms[PreviousRoomID].light_on_object.renderer.enabled = false;
			House.Rooms[PreviousRoomID].light_off_object.renderer.enabled = true;
		}
		
		// Enter the receiver's room.
		CurrentLocationID = receiver;
		
		// A room entered with a broken light shows the light-off lamp model and turns off any room
		// lights that were still on.
		if (House.Rooms[CurrentLocationID].LightState == Room.LightStates.BROKEN)
		{
			RoomLight.ResetToLightSources();
			
			foreach (Light light in House.Rooms[CurrentLocationID].lights)
			{
				if (light.enabled)
				{
					light.enabled = false;
					House.Rooms[CurrentLocationID].light_on_object.renderer.enabled = false;
					House.Rooms[CurrentLocationID].light_off_object.renderer.enabled = true;
				}
			}
		}
		
		// These flags arm one-shot events for the new room: the enter-room phrase, the main-door
		// phrase, the delayed light effect, the portal phrase, the interior-wait phrase and the
		// first-repair phrase.
		JustEnteredRoom = true;
		CanSayMainDoorPhrase = true;
		IsDelayedLightEffectProcessing = true;
		CanSayPortalPhrase = true;
		WasInteriorWaitSpoken = false;
		WasRepairing = false;
		
		House.hud.ResetOffsetPos();
		
		// TempX is recomputed from XPos on the next movement frame.
		TempX = 0f;
		// The hero is drawn on the room's layer.
		Graphics.layer = House.Rooms[CurrentLocationID].layer;
		
		// Clears the sand clock and waiting timers, so progress from the previous room does not
		// carry over.
		ResetInteriorTimers();
		
		// Set initial time to close the portal automatically.
		CurrentPortalID = PortalCommon.GetPortalIDByRoomID(CurrentLocationID);
		PortalCloseTimeAccumulator = 0f;
		if (CurrentPortalID != -1)
		{
			PortalCloseTime = Random.Range(House.portalAppearsInRoomTimeMin, House.portalAppearsInRoomTimeMax);
		}
		
		int previousPortalID = PortalCommon.GetPortalIDByRoomID(PreviousRoomID);
		if (previousPortalID != -1)
		{
			// The portal of the room being left is faded out.
			PortalCommon.portalsArray[previousPortalID].AlphaOut();
		}
		
		// Clearing the clip makes SetupRoomSounds choose the new room's ambient on the next frame,
		// since it only starts one when the clip is null.
		Sounds.ambientAudioSource.clip = null;
		
		IsMurmurAnglePlaying = false;
		// A murmur room gets the crickets ambient on a 5% roll, and only while the final door's
		// state is 0.
		if (RoomCommon.GetPropertiesByID(CurrentLocationID).IsMurmur && House.Rooms[HouseBuilder.finalDoorRoom].final_door_state == 0 && Random.value <= 0.05f)
		{
			IsMurmurAnglePlaying = true;
		}

		World.gameCamera.FallInWall();
	}
	
	void Update()
	{
		// While paused only a wake-up fade keeps going; every other handler waits.
		if (!World.paused)
		{
			// Room sounds are updated before movement, so they follow the room chosen in the
			// previous frame.
			SetupRoomSounds();
			
			if (State == States.NORMAL)
			{
				MoveLeftRight();
				
				// Light and delayed-interior checks pause during a twin swap, outside the house
				// and while a clock wind-up runs.
				if (!IsTwinChanging && Location == Locations.HOUSE && ClockWindUp == null)
				{
					CheckIfLightIsStartedToShow();
				}
			}

			if (IsRepositionNeeded == true)
			{
				UpdateHandLightShift();
			}

			// These are separate ifs rather than else-ifs, so a handler that changes State lets
			// the next handler run in the same frame; MoveToLadder, for example, sets
			// MOVE_TO_LADDER inside MoveLeftRight, and ClimbLadder then runs at once.
			if (State == States.MOVE_TO_LADDER)
			{
				ClimbLadder();
			}
			
			if (State == States.CLIMB_LADDER)
			{
				YStairsClimbing();
			}
			
			if (State == States.MOVE_TO_NORMAL)
			{
				FromLadderToNormal();
			}
			
			if (State == States.BEGIN_HIDE)
			{
				BeginHide();
			}
			
			if (State == States.HIDE)
			{
				Hiding();
			}
			
			if (State == States.END_HIDE)
			{
				ExitHide();
			}
			
			if (State == States.FOREST_MOVE)
			{
				ForestMove();
			}
			
			// The countdown pauses during a twin swap or a clock wind-up.
			if (IsPoltergeistCanDoOpening && !IsTwinChanging && ClockWindUp == null)
			{
				OpenPoltergeistWindow();
			}
			
			if (IsTwinChanging == true)
			{
				ChangingHero();
			}
			
			if (state == Visibility.VisibilityStates.CHANGE)
			{
				UpdateVisibilty();
			}

			// While a broken light's repair timer is at 50 or less the room flickers. Above that,
			// any room light that got switched on is forced off again.
			if (Location == Locations.HOUSE && House.Rooms[World.hero.CurrentLocationID].LightState == Room.LightStates.BROKEN)
			{
				if (House.Rooms[World.hero.CurrentLocationID].light_level <= 50f)
				{
					RoomLight.ToggleDarkness();
				}
				else
				{
					foreach (Light light in House.Rooms[CurrentLocationID].lights)
					{
						if (light.enabled)
						{
							light.enabled = false;
							House.Rooms[CurrentLocationID].light_on_object.renderer.enabled = false;
							House.Rooms[CurrentLocationID].light_off_object.renderer.enabled = true;
						}
					}
				}
			}
		}
		else if (State == States.WAKE_UP && state == Visibility.VisibilityStates.CHANGE)
		{
			UpdateVisibilty();
		}
	}
	
	/// <summary>
	/// Runs once per frame in NORMAL. In order it reads input, clamps the in-room position, tries
	/// to grab a ladder, moves and animates the hero, plays footsteps, starts a turn tween, and
	/// then, in the house, runs the room checks, tutorials and button handling.
	/// </summary>
	private void MoveLeftRight()
	{
		// Movement
		Vector2 vectors = GetHorizontalVerticalMovementVectors();
		
		float horizontalMovement = vectors.x;
		float verticalMovement = vectors.y;
		
		// The multipliers come from the previous moving frame. For example, with the axis at 1,
		// deltaTime 0.02 and a lit room (lantern multiplier L, shift 1) the step is 0.02 × L.
		float delta = horizontalMovement * Time.deltaTime * CurrentSpeedMultiplier * WalkingMaterialShift;
		float newXPos = XPos + delta;
		
		// Collision detection
		if (Location == Locations.HOUSE)
		{
			// For example, a room starting at X 10 with length 6 and newXPos 16.5 gives TempX 6.5,
			// which is clamped to 6. XPos itself is not clamped here; CheckIfMovedOutsideRoom
			// decides whether the move is applied.
			TempX = newXPos - House.Rooms[CurrentLocationID].WorldPositionX;
			if (TempX < 0f)
			{
				TempX = 0f;
			}
			else if (TempX > House.Rooms[CurrentLocationID].GetRoomLength())
			{
				TempX = House.Rooms[CurrentLocationID].GetRoomLength();
			}
		}

		// Stairs
		if (verticalMovement != 0f)
		{
			if (verticalMovement > 0f)
			{
				ScaleDirection = 1;
			}
			else
			{
				ScaleDirection = -1;
			}
			
			if (Location == Locations.HOUSE)
			{
				if (StairsPoint(TempX, ScaleDirection) == true)
				{
					World.gameCamera.HeroMovementEvent = true;
					
					if (House.interiorOnStandStill == true)
					{
						ResetInteriorTimers();
					}
					
					MoveToLadder();
					// Returning here skips this frame's horizontal move, footsteps and button
					// handling, since the hero is now heading to the ladder.
					return;
				}
			}
			else if (Location == Locations.FOREST || Location == Locations.CREDITS)
			{
				// One move at a time: the next waits until the last has put the layers in place (IN_CENTER).
				if (World.IN_CENTER)
				{
					Forest.GO(ScaleDirection);
				}
			}
		}
		
		// Move the hero
		if (IsIgnoreInput == false)
		{
			// Deltas within ±0.001 count as standing still.
			if (delta > 0.001f || delta < -0.001f)
			{
				// Saved before Direction changes, so the turn check further down can see the
				// change.
				PreviousDirection = Direction;
				
				// Set the direction and change localscale to properly turn hero around.
				if (horizontalMovement > 0f)
				{
					Direction = 1;
				}
				else
				{
					Direction = -1;
				}
				
				// Outside the house every move is applied; in the house only when
				// CheckIfMovedOutsideRoom allows it, and that call may also switch rooms.
				if (Location == Locations.FOREST || Location == Locations.CORRIDOR || Location == Locations.CREDITS || CheckIfMovedOutsideRoom(TempX, Size))
				{
					if (Location == Locations.HOUSE)
					{
						World.gameCamera.HeroMovementEvent = true;
						
						if (House.interiorOnStandStill == true)
						{
							ResetInteriorTimers();
						}
					}

					// The unclamped position is used, which lets the hero pass the room edge when
					// a neighbouring door is open.
					XPos = newXPos;
					
					transformBase.position = new Vector3(XPos, YPos, ZPos);
					
					// Full walking speed applies outside the house, with a lantern, or in a lit
					// room; otherwise the hero crawls at the hand-light speed.
					if (Location == Locations.FOREST || Location == Locations.CORRIDOR || Location == Locations.CREDITS || HandLight == HandLights.LANTERN || House.Rooms[CurrentLocationID].LightState == Room.LightStates.ON)
					{
						CurrentSpeedMultiplier = LanternSpeedMultiplier;
						WalkingMaterialShift = 1f;
						
						if (AnimationState != "walk")
						{
							Anim.CrossFade("walk");
							Anim["walk"].speed = WalkingMaterialShift;
							AnimationState = "walk";
							
							// The step timing restarts with the new animation; the first walk step
							// waits FootstepsDelay_OnRun of animation time.
							LastStepTime = 0f;
							CurrentStepFlowAccumulator = FootstepsDelay_OnRun;
						}
					}
					else
					{
						CurrentSpeedMultiplier = NoLightSpeedMultiplier;
						WalkingMaterialShift = HandLightSpeedMultiplier;
						
						if (AnimationState != "crawl")
						{
							Anim.CrossFade("crawl");
							Anim["crawl"].speed = WalkingMaterialShift;
							AnimationState = "crawl";
							
							LastStepTime = 0f;
							
							// Adjust footsteps flow depending on a light source.
							if (HandLight == HandLights.NONE)
							{
								// The crawl step interval depends on the hand light: 1.1 with no
								// light, 1 with a candle or oil lamp; for a lantern the value is
								// left unchanged.
								CurrentStepFlowAccumulator = 1.1f;
							}
							else if (HandLight == HandLights.CANDLE)
							{
								CurrentStepFlowAccumulator = 1f;
							}
							else if (HandLight == HandLights.OIL_LAMP)
							{
								CurrentStepFlowAccumulator = 1f;
							}
						}
					}
				}
				else if (AnimationState != "idle")
				{
					Anim.CrossFade("idle");
					AnimationState = "idle";
				}
			}
			else if (AnimationState != "idle")
			{
				// A tiny residual delta cross-fades to idle, while an exact zero switches at once
				// with a zero fade time.
				if (Mathf.Abs(delta) != 0f)
				{
					Anim.CrossFade("idle");
					AnimationState = "idle";
				}
				else
				{
					Anim.CrossFade("idle", 0f);
					AnimationState = "idle";
				}
			}
		}
		
		// Play sound.
		if (AnimationState == "crawl" || AnimationState == "walk")
		{
			if (Location == Locations.FOREST || Location == Locations.CREDITS)
			{
				HandleForestSteps();
			}
			else
			{
				HandleHouseSteps();
			}
		}
		
		// Turn the hero around if scale-direction is changed.
		if (Direction != PreviousDirection)
		{
			UpdateHandLightAccumulator = 0f;
			AdjustedXPrevious = TweenLightObject.position.x;
			AdjustedYPrevious = TweenLightObject.position.y;
			AdjustedZPrevious = TweenLightObject.position.z;
			
			transformBase.localScale = new Vector3(Direction, 1f, 1f);
			
			IsRepositionNeeded = true;
		}
		
		// Check repair light button holding and door open button holding.
		if (Location == Locations.HOUSE && IsTwinChanging == false)
		{
			// The portal phrase plays once per room entry when the hero first comes within portal
			// range.
			if (IsInPortalRange == true && CanSayPortalPhrase == true)
			{
				TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "enter_room_portal", 0f, false, false, false);
				CanSayPortalPhrase = false;
			}
			
			// The enter-room phrase waits until the hero is within 0.1 of the room centre, and is
			// skipped in the final-door room, in rooms with a clock and during a wind-up.
			if (JustEnteredRoom == true && HouseBuilder.finalDoorRoom != CurrentLocationID && House.Rooms[CurrentLocationID].clock.clock_instance == null && ClockWindUp == null)
			{
				float roomCentre = House.Rooms[CurrentLocationID].GetRoomLength() * 0.5f;
				
				if (Mathf.Abs(TempX - roomCentre) < 0.1f)
				{
					// Rooms whose index is in the last House.startRoomsCount entries of House.Rooms count
					// as new.
					if (CurrentLocationID >= House.Rooms.Count - House.startRoomsCount)
					{
						TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "enter_new_room", 3f, false, false, false);
					}
					else
					{
						TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "enter_room", 3f, false, false, false);
					}
					
					JustEnteredRoom = false;
				}
			}
			
			// heroObject is also used for the hide, repair and door effects. While any of those
			// exist, the reach checks are skipped.
			if (heroObject == null) // Ignore actions until hero wakes up.
			{
				if (House.Rooms[CurrentLocationID].clock.clock_instance != null && ClockWindUp == null)
				{
					CheckClockWindUpReach();
				}
				else
				{
					IsWindUpClock = false;
				}
				
				// Interior objects are not used on level 1, and a clock in reach takes priority
				// over them.
				if (House.level != 1 && IsWindUpClock == false && House.Rooms[CurrentLocationID].has_interior_objects == true)
				{
					CheckObjectReach();
				}
				else
				{
					WasObjectInFoccus = false;
				}
				
				if (House.Rooms[CurrentLocationID].has_poltergeist == true && IsDelayedLightEffectProcessing == false)
				{
					CheckPoltergeistWindow();
				}
				else if (PoltergeistActivationTimer == -1f)
				{
					IsPoltergeistCanDoOpening = false;
				}
			}
			
			int portalID = PortalCommon.GetPortalIDByRoomID(CurrentLocationID);
			if (portalID != -1)
			{
				CheckPortalReach(portalID);
			}
			else
			{
				IsInPortalRange = false;
			}
			
			// Detect a closed door next to the hero.
			if (Direction == 1 && House.Rooms[CurrentLocationID].right_room != -1 && !House.Rooms[House.Rooms[CurrentLocationID].right_room].IsLeftDoorOpen && House.Rooms[CurrentLocationID].WorldPositionX + House.Rooms[CurrentLocationID].GetRoomLength() - XPos < 1f)
			{
				DoorMovementDirection = 1;
			}
			else if (Direction == -1 && House.Rooms[CurrentLocationID].left_room != -1 && !House.Rooms[CurrentLocationID].IsLeftDoorOpen && XPos - House.Rooms[CurrentLocationID].WorldPositionX < 1f)
			{
				DoorMovementDirection = -1;
			}
			else
			{
				DoorMovementDirection = 0;
			}
			
			// Tutorials are hidden each frame and re-evaluated in this block, and setTutorial then
			// shows the one selected.
			if (World.IsTutorial || (TimeEvent.IsInitialized && TimeEvent.AreTutorialsEnabled))
			{
				Tutorial.setHiden();
				
				// The zoom-out hint is offered only on level 1, with at least two start rooms,
				// between 10 and 20 seconds into the level, and only on the listed platforms.
				if (TimeEvent.zoomOutTutorialShown == false && House.level == 1 && House.startRoomsCount >= 2 && House.levelTime >= 10f && House.levelTime <= 20f)
				{
					if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.LinuxPlayer)
					{
						Tutorial.StartTutorial(Tutorial.TutorialTypes.ZOOM_OUT_WIN);
					}
					else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
					{
						Tutorial.StartTutorial(Tutorial.TutorialTypes.ZOOM_OUT_MAC);
					}
				}
				
				if (IsWindUpClock == true)
				{
					// While wind-ups remain under the clock event's maxCount, the clock tutorial's
					// counter is reset to 0 so it can be offered again.
					TimeEvent.EventCount windUpEvent = TimeEvent.eventCounts["clock_wind_up"];
					if (windUpEvent.count < TimeEvent.eventCounts["clock_wind_up"].maxCount)
					{
						TimeEvent.EventCount clockTutorialEvent = TimeEvent.eventCounts["tutorial_clock"];
						clockTutorialEvent.count = 0;
						TimeEvent.eventCounts["tutorial_clock"] = clockTutorialEvent;
						Tutorial.StartTutorial(Tutorial.TutorialTypes.CLOCK);
					}
				}
				
				if (DoorMovementDirection != 0)
				{
					Tutorial.StartTutorial(Tutorial.TutorialTypes.OPEN_DOOR);
				}
				
				if (CurrentDoorID != -1)
				{
					Tutorial.StartTutorial(Tutorial.TutorialTypes.OPEN_DOOR_PROGRESS);
				}
				
				if (IsInPortalRange == true)
				{
					Tutorial.StartTutorial(Tutorial.TutorialTypes.PORTAL);
				}
				
				if (House.Rooms[CurrentLocationID].LightState == Room.LightStates.OFF)
				{
					Tutorial.StartTutorial(Tutorial.TutorialTypes.TURN_ON_LIGHT);
				}
				else if (House.Rooms[CurrentLocationID].LightState == Room.LightStates.BROKEN)
				{
					Tutorial.StartTutorial(Tutorial.TutorialTypes.REPAIR_LIGHT);
				}
				else if (DelayedLightTimer > 2f)
				{
					Tutorial.StartTutorial(Tutorial.TutorialTypes.INTERIOR);
				}
				
				if (IsRepairing == true)
				{
					Tutorial.StartTutorial(Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS);
				}
				
				if (WasObjectInFoccus == true && House.level != 1)
				{
					Tutorial.StartTutorial(Tutorial.TutorialTypes.HIDE);
				}
				
				Tutorial.setTutorial();
			}
			
			if (World.IsInputEnabled)
			{
				// While latched, releasing Action or Use (or pushing Vertical up) frees the latch;
				// a new action needs a fresh press.
				if (IsActiveMouseDown == true)
				{
					if (Input.GetButtonUp("Action"))
					{
						IsActiveMouseDown = false;
						IsDoorButtonHeld = false;
					}
					
					if (Input.GetAxis("Vertical") > 0f || Input.GetButtonUp("Use"))
					{
						IsActiveMouseDown = false;
					}
				}
				else
				{
					if (Input.GetButtonDown("Action"))
					{
						IsActiveMouseDown = true;

						// A fresh Action press toggles the room light, except near a closed door
						// or in a broken room, where holding the button is used instead.
						if (DoorMovementDirection == 0 && House.Rooms[CurrentLocationID].LightState != Room.LightStates.BROKEN)
						{
							RoomLight.SetLightToRoom(CurrentLocationID, Room.LightStates.UNDEFINED, false, true);
						}
					}
					
					// Pushing Vertical up or pressing Use triggers portal entry, clock wind-up or
					// hiding, in that priority.
					if (Input.GetAxis("Vertical") > 0f || Input.GetButtonDown("Use"))
					{
						IsActiveMouseDown = true;

						PlayerUseObjectAction();
					}
				}
				
				// Detect repair light button hold event.
				if (Input.GetButton("Action") && horizontalMovement == 0f && verticalMovement == 0f)
				{
					if (DoorMovementDirection != 0) // Open door button hold event detection if the door is found.
					{
						HoldDoorOpenButton();
					}
					else if (House.Rooms[CurrentLocationID].LightState == Room.LightStates.BROKEN && IsDoorButtonHeld == false)
					{
						HoldLightRepairButton();
					}
				}
				
				// End repair light gradient.
				if (IsRepairing == true)
				{
					// Releasing Action or moving ends the repair, and RepairedLight drops the
					// progress back to 0.
					if (Input.GetButtonUp("Action") || horizontalMovement != 0f || verticalMovement != 0f)
					{
						RepairedLight();
					}
				}
				
				// Cancel door opening if the button is released.
				if (CurrentDoorID != -1)
				{
					if (Input.GetButtonUp("Action") || horizontalMovement != 0f || verticalMovement != 0f)
					{
						CancelOpeningDoor(false);
					}
				}
			}
		}
		else if (Location == Locations.FOREST)
		{
			// In the forest the house and vertical-move hints are re-evaluated each frame unless a
			// scripted walk is running.
			Tutorial.setHiden();
			
			if (IsIgnoreInput == false)
			{
				if (Forest.NEAR_HOUSE == true)
				{
					Tutorial.StartTutorial(Tutorial.TutorialTypes.FOREST_HOUSE);
				}
				
				if (Forest.WalkingTimeAccumulator > 10f)
				{
					Tutorial.StartTutorial(Tutorial.TutorialTypes.FOREST_VER_MOVE);
				}
			}
			
			Tutorial.setTutorial();
		}
		else if (Location == Locations.CORRIDOR && World.IsInputEnabled)
		{
			// The corridor uses the same latch; the up or Use press opens the corridor door.
			if (IsActiveMouseDown == true)
			{
				if (Input.GetAxis("Vertical") > 0f || Input.GetButtonUp("Use"))
				{
					IsActiveMouseDown = false;
				}
			}
			else if (Input.GetAxis("Vertical") > 0f || Input.GetButtonDown("Use"))
			{
				IsActiveMouseDown = true;
				
				Corridor.UseDoor();
			}
		}
	}
	
	/// <summary>
	/// Returns zeros while input is disabled, so the hero stands still but the state handlers keep
	/// running.
	/// </summary>
	private Vector2 GetHorizontalVerticalMovementVectors()
	{
		float horizontalMovement = 0f;
		float verticalMovement = 0f;
		
		if (World.IsInputEnabled)
		{
			horizontalMovement = Input.GetAxis("Horizontal");
			verticalMovement = Input.GetAxis("Vertical");
		}
		
		return new Vector2(horizontalMovement, verticalMovement);
	}
	
	private void HandleHouseSteps()
	{
		// A step plays once the animation time has moved past the interval since the last step;
		// the sound alternates between steps 1a and 1b.
		if (Anim[AnimationState].time - LastStepTime > CurrentStepFlowAccumulator)
		{
			LastStepTime = Anim[AnimationState].time;
			
			Sounds.play(Audio, StepsSounds, -1f, false);
			
			if (StepsSounds.audioClip == Sounds.sounds["hero_house_step_1a"].audioClip)
			{
				StepsSounds = Sounds.sounds["hero_house_step_1b"];
			}
			else
			{
				StepsSounds = Sounds.sounds["hero_house_step_1a"];
			}
			
			if (Location == Locations.HOUSE)
			{
				FloorSqueakAction();
			}
		}
	}
	
	/// <summary>
	/// Every RandomSteps steps an alternative step plays, and on half of those the normal step
	/// plays as well. Passing the current clip to getRandomSound is meant to pick a different clip next.
	/// </summary>
	private void HandleForestSteps()
	{
		if (Anim[AnimationState].time - LastStepTime > CurrentStepFlowAccumulator)
		{
			LastStepTime = Anim[AnimationState].time;
			
			// A step counter picks the alternative-step moment.
			Steps++;
			
			if (Steps == RandomSteps)
			{
				Sounds.play(Audio, Sounds.getRandomSound("alt_forest_step"), -1f, false);
				
				Steps = 0;
				RandomSteps = Random.Range(MinRandomSteps, MaxRandomSteps);
				
				if (Random.value <= 0.5f)
				{
					Sounds.play(Audio, StepsSounds, -1f, false);
					StepsSounds = Sounds.getRandomSound("hero_forest_step", StepsSounds.audioClip);
				}
			}
			else
			{
				Sounds.play(Audio, StepsSounds, -1f, false);
				StepsSounds = Sounds.getRandomSound("hero_forest_step", StepsSounds.audioClip);
			}
		}
	}
	
	private void FloorSqueakAction()
	{
		// The squeak chance equals the room's daylight value; with 0.3, about three steps in ten
		// squeak.
		if (Random.value <= House.Rooms[CurrentLocationID].daylight)
		{
			Sounds.play(Sounds.audioSource2, Sounds.getRandomSound("floor_squeak"), -1f, false);
		}
	}
	
	private void UpdateHandLightShift()
	{
		// Tween animation
		UpdateHandLightAccumulator += Time.deltaTime;
		// Linear blend from the captured start to the hand point's current position; for example,
		// with TurnAroundTime 0.5, after 0.25 s the light is halfway. The target keeps moving with
		// the animation, so the blend follows it.
		float hand = UpdateHandLightAccumulator / TurnAroundTime;

		if (hand >= 1f)
		{
			PreviousDirection = Direction;
			IsRepositionNeeded = false;
		}
		else
		{
			AdjustedXAccumulator = AdjustedXPrevious + (HandLightPoint.position.x - AdjustedXPrevious) * hand;
			AdjustedYAccumulator = AdjustedYPrevious + (HandLightPoint.position.y - AdjustedYPrevious) * hand;
			AdjustedZAccumulator = AdjustedZPrevious + (HandLightPoint.position.z - AdjustedZPrevious) * hand;

			TweenLightObject.position = new Vector3(AdjustedXAccumulator, AdjustedYAccumulator, AdjustedZAccumulator);
		}
	}
	
	private void CheckObjectReach()
	{
		bool isFoccus = false;
		
		// Objects are in reach only in a room that is not lit, unless House.hideInLightRoom is
		// set.
		if (House.Rooms[CurrentLocationID].LightState != Room.LightStates.ON || House.hideInLightRoom)
		{
			float f = XPos - House.Rooms[CurrentLocationID].WorldPositionX;
			
			foreach (KeyValuePair<string, RoomCommon.InteriorObject> io in RoomCommon.GetPropertiesByID(CurrentLocationID).InteriorObjects)
			{
				// Only objects whose RequiredStage the room has reached are checked; each is
				// highlighted when the room-relative X lies within its MinPosX to MaxPosX range.
				if (io.Value.RequiredStage <= House.Rooms[CurrentLocationID].stage)
				{
					if (f >= io.Value.MinPosX)
					{
						if (f <= io.Value.MaxPosX)
						{
							isFoccus = true;
							ClockObjectName = io.Key;
							
							House.Rooms[CurrentLocationID].HighlightInteriorObject(io.Key, true, false);
							continue;
						}
					}

					if (isFoccus == false)
					{
						ClockObjectName = string.Empty;
					}
					
					House.Rooms[CurrentLocationID].HighlightInteriorObject(io.Key, false, false);
				}
			}
		}
		
		WasObjectInFoccus = isFoccus;
	}
	
	private void CheckClockWindUpReach()
	{
		IsWindUpClock = false;
		
		// The clock is in reach only in a lit room while its "clock" entry still exists, within
		// ±0.5 of its X; for example, a clock at 3 is in reach from 2.5 to 3.5.
		if (House.Rooms[CurrentLocationID].LightState == Room.LightStates.ON && House.Rooms[CurrentLocationID].interior_objects.ContainsKey("clock"))
		{
			float f = XPos - House.Rooms[CurrentLocationID].WorldPositionX;
			
			if (f >= RoomCommon.GetPropertiesByID(CurrentLocationID).ClockObjectXPos - 0.5f && f <= RoomCommon.GetPropertiesByID(CurrentLocationID).ClockObjectXPos + 0.5f)
			{
				IsWindUpClock = true;
				
				// A focused interior object loses its highlight, so only the clock stays
				// highlighted.
				if (WasObjectInFoccus == true)
				{
					House.Rooms[CurrentLocationID].HighlightInteriorObject(ClockObjectName, false, false);
				}
				
				ClockObjectName = "clock";
				House.Rooms[CurrentLocationID].HighlightInteriorObject("clock", true, false);
			}
			else
			{
				if (WasObjectInFoccus == false)
				{
					ClockObjectName = string.Empty;
				}
				
				House.Rooms[CurrentLocationID].HighlightInteriorObject("clock", false, false);
			}
		}
	}
	
	private void WindUpClock()
	{
		World.logger.WriteLine("Hero winded up the CLOCK.", false);
		
		// The event count is read, incremented and stored back.
		TimeEvent.EventCount timeEvent = TimeEvent.eventCounts["clock_wind_up"];
		timeEvent.count++;
		TimeEvent.eventCounts["clock_wind_up"] = timeEvent;
		
		ClockObjectName = string.Empty;
		House.Rooms[CurrentLocationID].interior_objects["clock"].State.CollisionObject = false;
		House.Rooms[CurrentLocationID].interior_objects["clock"].State.IsCanUse = true;
		House.Rooms[CurrentLocationID].HighlightInteriorObject("clock", false, false);
		// Removing the "clock" key keeps CheckClockWindUpReach from offering this clock again.
		House.Rooms[CurrentLocationID].interior_objects.Remove("clock");
		// The ClockWindUp component is added to the clock instance, and Hero.ClockWindUp stays
		// non-null while it runs.
		ClockWindUp = House.Rooms[CurrentLocationID].clock.clock_instance.AddComponent<ClockWindUp>();
		ClockWindUp.ClockRoomID = CurrentLocationID;
		ClockWindUp.ClockPlacementDirection = House.Rooms[CurrentLocationID].clock._Placement;
		
		TimeEvent.lastEventTime = House.levelTime;
		Sounds.play(Sounds.audioSource2, Sounds.sounds["clock_wind_up"], -1f, true);
		Sounds.play(Sounds.ClockSound, Sounds.sounds["ticking_clock"], false, true, -1f, true);
		
		ResetInteriorTimers();
		
		IsWindUpClock = false;
	}
	
	private void CheckPoltergeistWindow()
	{
		bool isFoccus = false;

		// An opening needs poltergeists enabled, the room at or past MinStageToOpen, the room
		// interactive or an opening already pending, fewer active openings than the maximum, and
		// the cooldown passed or none active yet.
		if (House.poltergeistsEnabled)
		{
			RoomCommon.Poltergeist pol = RoomCommon.GetPropertiesByID(CurrentLocationID).Poltergeist;
			
			if (House.Rooms[CurrentLocationID].stage >= pol.MinStageToOpen)
			{
				if (House.Rooms[CurrentLocationID].IsInteraction == true || IsPoltergeistCanDoOpening == true)
				{
					if (House.Rooms[CurrentLocationID].poltergeist_activated == false && PoltergeistCommon.animatedPoltergeistCount < PoltergeistCommon.animatedPoltergeistMaxCount)
					{
						if (House.levelTime - PoltergeistCommon.animatedPoltergeistStartTime > PoltergeistCommon.animatedPoltergeistCooldown || PoltergeistCommon.animatedPoltergeistCount == 0)
						{
							float f = XPos - House.Rooms[CurrentLocationID].WorldPositionX;
							
							if (f >= pol.MinPosX && f <= pol.MaxPosX) // At close enough position.
							{
								// Clearing IsInteraction makes the chance roll happen once per
								// visit; afterwards only a pending opening keeps the check alive.
								House.Rooms[CurrentLocationID].IsInteraction = false; // Stop the active mode of this room.
								
								isFoccus = true;
								
								float rnd = Random.value;
								// The roll succeeds when the chance for this type is at least the
								// random value, so a chance of 0.25 succeeds about a quarter of
								// the time; the delay is then drawn from 0 to
								// animatedPoltergeistMaxDelayTime.
								if (PoltergeistActivationTimer == -1f && House.PoltergeistChances[pol.TypeID] >= rnd)
								{
									IsPoltergeistCanDoOpening = true;
									PoltergeistActivationTimer = Random.Range(0f, PoltergeistCommon.animatedPoltergeistMaxDelayTime);
									
									if (World.debugMode == true)
									{
										World.logger.WriteLine("Animated poltergeist " + pol.TypeID.ToUpper() + " will possibly be activated in " + (Mathf.Round(PoltergeistActivationTimer * 100f) / 100f).ToString(World.invariantCultureInfo) + " seconds (rnd = " + (Mathf.Round(rnd * 100f) / 100f).ToString(World.invariantCultureInfo) + ").", false);
									}
								}
								else if (PoltergeistActivationTimer == -1f && World.debugMode == true)
								{
									World.logger.WriteLine("Animated poltergeist " + pol.TypeID.ToUpper() + " was NOT activated (rnd = " + (Mathf.Round(rnd * 100f) / 100f).ToString(World.invariantCultureInfo) + ").", false);
								}
							}
						}
					}
				}
			}
		}

		// The opening stays armed only while the hero is in range with a delay pending; stepping
		// out clears the flag and stops the countdown.
		if (isFoccus == true && PoltergeistActivationTimer != -1f)
		{
			IsPoltergeistCanDoOpening = true;
		}
		else
		{
			IsPoltergeistCanDoOpening = false;
		}
	}
	
	private void OpenPoltergeistWindow()
	{
		// Counts down while positive; once the delay runs out the room's poltergeist is activated
		// and the shared start time and count are updated for the cooldown and limit.
		if (PoltergeistActivationTimer > 0f)
		{
			PoltergeistActivationTimer -= Time.deltaTime;
		}
		else
		{
			PoltergeistActivationTimer = -1f;
			
			PoltergeistCommon.animatedPoltergeistEndTime = PoltergeistCommon.animatedPoltergeistStartTime = House.levelTime;
			PoltergeistCommon.animatedPoltergeistCount++;
			
			House.Rooms[CurrentLocationID].ActivatePoltergeist();
			
			IsPoltergeistCanDoOpening = false;
		}
	}
	
	private void CheckPortalReach(int id)
	{
		IsInPortalRange = false;
		
		// Only portals with noMonsters can be entered; the range is 1 unit either side of the room
		// centre, so a 6-unit room gives 2 to 4.
		if (PortalCommon.portalsArray[id].noMonsters == true)
		{
			float f = XPos - House.Rooms[CurrentLocationID].WorldPositionX;
			
			float min = House.Rooms[CurrentLocationID].GetRoomLength() / 2f - 1f;
			float max = House.Rooms[CurrentLocationID].GetRoomLength() / 2f + 1f;
			
			if (f >= min && f <= max)
			{
				IsInPortalRange = true;
			}
		}
	}
	
	private void HoldLightRepairButton()
	{
		// If it's the 1-st time hero holds the button while ghosts are around, play a disappointment phrase.
		if (WasRepairing == false && EnemyCommon.enemies.Count > 0)
		{
			Sounds.PlayBehindGlobalAmbient("ph_" + Sounds.enemyPhraseNumber.ToString(World.invariantCultureInfo) + "_repair_light_ghost");
			WasRepairing = true;
		}
		
		float dt = Time.deltaTime * RepairLightValueStep;
		
		// IsRepairing is the inverse of the call's result, so a true result ends the repair and
		// removes the effect object.
		IsRepairing = !RoomLight.RepairLightThatIsBroken(CurrentLocationID, dt);
			
		// The repair effect object is created only once per hold, in the free heroObject slot.
		if (IsRepairing == true && heroObject == null)
		{
			House.hud.ResetOffsetPos();
			House.hud.sandClockMaterial.SetFloat("_Threshold", 0f);
			
			CreateHero("hero_repair", "hero_light", Graphics, 1f);
			
			House.Rooms[CurrentLocationID].HighlightInteriorObject(ClockObjectName, false, false);
		}
		else if (IsRepairing == false && heroObject != null)
		{
			Destroy(heroObject);
			SetVisibility(Visibility.Layers.LAYER_AI, 1f);
		}
	}
	
	private void HoldDoorOpenButton()
	{
		float value = Time.deltaTime * OpenDoorValueStep;
		
		// Facing right forces the right neighbour's left door; facing left forces the current
		// room's left door. A result of -1 means no door is being opened.
		if (DoorMovementDirection == 1)
		{
			CurrentDoorID = RoomDoor.OpenPuzzleDoor(House.Rooms[CurrentLocationID].right_room, value);
		}
		else
		{
			CurrentDoorID = RoomDoor.OpenPuzzleDoor(CurrentLocationID, value);
		}
		
		IsDoorButtonHeld = true;
		
		if (CurrentDoorID != -1 && heroObject == null)
		{
			House.hud.ResetOffsetPos();
			House.hud.sandClockMaterial.SetFloat("_Threshold", 0f);

			CreateHero("hero_open_door", "hero_door", Graphics, 1f);
			
			House.Rooms[CurrentLocationID].HighlightInteriorObject(ClockObjectName, false, false);
		}
		else if (CurrentDoorID == -1 && heroObject != null)
		{
			Destroy(heroObject);
			SetVisibility(Visibility.Layers.LAYER_AI, 1f);
		}
	}
	
	public void RepairedLight() // Executed when player releases the repair light button.
	{
		// Remove the game object
		Destroy(heroObject);
		
		SetVisibility(Visibility.Layers.LAYER_AI, 1f);

		IsRepairing = false;
		
		ResetInteriorTimers();
		
		// Releasing the button drops the repair progress to 0.
		House.Rooms[CurrentLocationID].light_level = 0f;
		
		// If the repair-progress tutorial was the last one shown, its event count is decremented
		// by one.
		if (Tutorial.lastTut == Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS)
		{
			TimeEvent.EventCount count = TimeEvent.eventCounts[Tutorial.tutStruct[Tutorial.lastTut].name];
			count.count--;
			TimeEvent.eventCounts[Tutorial.tutStruct[Tutorial.lastTut].name] = count;
		}
		
		House.hud.ResetOffsetPos();
		
		Audio.clip = null;
	}
	
	public void CancelOpeningDoor(bool wasClosing)
	{
		// Remove the game object
		Destroy(heroObject);
		SetVisibility(Visibility.Layers.LAYER_AI, 1f);
		
		CurrentDoorID = -1;
		// ChangeToTwin passes true, which keeps both latches set so the still-held button does not
		// start a new action until it is released.
		IsActiveMouseDown = wasClosing;
		IsDoorButtonHeld = wasClosing;
		
		ResetInteriorTimers();
		
		// Resets the door progress on the same room HoldDoorOpenButton used for this direction.
		if (DoorMovementDirection == 1)
		{
			House.Rooms[House.Rooms[CurrentLocationID].right_room].power_level = 0f;
		}
		else
		{
			House.Rooms[CurrentLocationID].power_level = 0f;
		}
		
		House.hud.ResetOffsetPos();
		
		Audio.clip = null;
		Audio.loop = false;
	}
	
	private void PlayerUseObjectAction()
	{
		if (IsInPortalRange == true)
		{
			Achievements.UnlockAchievement("PORTAL_ENTER");
			
			// Portal entry leads to the corridor with probability
			// Corridor.portalToCorridorProbability and to the forest otherwise.
			if (Random.value <= Corridor.portalToCorridorProbability)
			{
				ScreenDarken.DarkenScreen(ScreenDarken.Actions.GO_TO_CORRIDOR);
			}
			else
			{
				ScreenDarken.DarkenScreen(ScreenDarken.Actions.GO_TO_FOREST);
			}
		}
		else if (IsWindUpClock == true)
		{
			WindUpClock();
			// Resetting the axes keeps the held Vertical input from triggering another action.
			Input.ResetInputAxes();
		}
		else if (WasObjectInFoccus == true)
		{
			HideActionEnter();
		}
	}
	
	private void MoveToLadder()
	{
		House.Rooms[CurrentLocationID].HighlightInteriorObject(ClockObjectName, false, false);
		
		// Toggle repair light mode if active
		if (IsRepairing == true)
		{
			RepairedLight();
		}
		
		// Toggle open door mode if active
		if (CurrentDoorID != -1)
		{
			CancelOpeningDoor(false);
		}
		
		LadderStartX = XPos;
		StartZPos = ZPos;
		// The approach timer starts at zero when the hero is at Z_Pos_Back and is offset by the
		// depth gap otherwise.
		LadderApproachTime = (Z_Pos_Back - StartZPos) / DepthMoveSpeed;
		
		if (Renderer.materials[1].mainTextureOffset.x != 0f)
		{
			Renderer.materials[1].mainTextureOffset = new Vector2(0f, 0f);
		}
		
		Anim.CrossFade("approach", 0.1f);
		AnimationState = "approach";
		
		Sounds.play(Audio, Sounds.sounds["ladder_approach"], -1f, false);
		
		House.hud.ResetOffsetPos();
		
		State = States.MOVE_TO_LADDER;
	}
	
	private void ClimbLadder()
	{
		LadderApproachTime += Time.deltaTime;
		
		// The hero blends from its start X to the ladder X and from its start Z to 0.5; at t 0.5
		// it is halfway on both.
		float t = LadderApproachTime / AnimationTime;
		
		if (t >= 1f)
		{
			XPos = ScaleThreeshold;
			
			ZPos = 0.5f;
			
			transformBase.position = new Vector3(XPos, YPos, ZPos);
			
			// Going down, the room switches at the start of the climb; going up, it switches when
			// the climb ends in YStairsClimbing.
			if (ScaleDirection == -1)
			{
				MoveToReceiverRoom(LadderRoomID);
			}
			
			// The mask is refilled before the climb, so SetLightSourceCurrentFloorMask can
			// subtract from a full mask when the hero steps off.
			Light.cullingMask = -1;

			YClimbingStairsMove();
		}
		else
		{
			XPos = LadderStartX + (ScaleThreeshold - LadderStartX) * t;
			ZPos = StartZPos + (0.5f - StartZPos) * t;
			transformBase.position = new Vector3(XPos, YPos, ZPos);
		}
	}
	
	private void YClimbingStairsMove()
	{
		IsOnLocation = false;
		
		if (Renderer.materials[1].mainTextureOffset.x != 0f)
		{
			Renderer.materials[1].mainTextureOffset = new Vector2(0f, 0f);
		}
		
		// The climb timer starts from the current height, so a reversal mid-ladder continues
		// smoothly. For example, with FloorHeight 3 and ClimbLadderTime 2 the speed is 1.5 per
		// second, and a reversal 1.2 above the bottom starts the upward timer at 0.8 s, which is
		// 40% of the climb.
		if (ScaleDirection == 1) // Up
		{
			YClimbStart = House.Rooms[CurrentLocationID].GetYMinPosition() + GroundOffset;
			YClimbDest = YClimbStart + HouseBuilder.FloorHeight;
			ClimbTimeAccumulator = (YPos - YClimbStart) / ClimbYAccumulatorStep;
			
			Anim.CrossFade("go_up");
			AnimationState = "go_up";
		}
		else // Down
		{
			YClimbStart = House.Rooms[CurrentLocationID].GetYMinPosition() + HouseBuilder.FloorHeight + GroundOffset;
			YClimbDest = YClimbStart - HouseBuilder.FloorHeight;
			ClimbTimeAccumulator = (YClimbStart - YPos) / ClimbYAccumulatorStep;
			
			Anim.CrossFade("go_down");
			AnimationState = "go_down";
		}

		Sounds.play(Audio, Sounds.sounds["ladder_climb"], false, true, -1f, false);
		
		State = States.CLIMB_LADDER;
	}
	
	private void YStairsClimbing()
	{
		ClimbTimeAccumulator += Time.deltaTime;
		
		// Height is interpolated between YClimbStart and YClimbDest by elapsed time over
		// ClimbLadderTime.
		float time = ClimbTimeAccumulator / ClimbLadderTime;
		
		if (time >= 1f) // Action end.
		{
			YPos = YClimbDest;
			transformBase.position = new Vector3(XPos, YPos, ZPos);
			
			MoveFromLadder();
			
			if (ScaleDirection == 1)
			{
				MoveToReceiverRoom(LadderRoomID);
			}
		}
		else
		{
			YPos = YClimbStart + (YClimbDest - YClimbStart) * time;
			transformBase.position = new Vector3(XPos, YPos, ZPos);
		}
		
		Vector2 dpad = GetHorizontalVerticalMovementVectors();
		
		// IsVerticalHeld latches the stick, so holding Vertical triggers only one reversal until it
		// returns to zero.
		if (IsVerticalHeld == true)
		{
			if (dpad.y == 0f)
			{
				IsVerticalHeld = false;
			}
		}
		else if (dpad.y != 0f)
		{
			IsVerticalHeld = true;
			
			int scale;
			if (dpad.y > 0f) // Moving up
			{
				// Going down, the room has already switched, so reversing upward aims the finish
				// at the room just left; going up, reversing downward records the upper room as
				// PreviousRoomID, so the two stay paired for later reversals.
				if (PreviousRoomID != CurrentLocationID && ScaleDirection == -1)
				{
					LadderRoomID = PreviousRoomID;
				}
				
				scale = 1;
			}
			else // Moving down
			{
				if (LadderRoomID != CurrentLocationID && ScaleDirection == 1)
				{
					PreviousRoomID = LadderRoomID;
				}
				
				scale = -1;
			}
			
			if (ScaleDirection != scale) // Change move direction if needed
			{
				ScaleDirection = scale;
				YClimbingStairsMove();
			}
		}
	}
	
	private void MoveFromLadder()
	{
		// Stepping off plays the approach animation in reverse depth, from the ladder back to
		// Z_Pos_Back.
		StartZPos = ZPos;
		LadderLeaveTime = 0f;
		
		Anim.CrossFade("approach", 0.1f);
		AnimationState = "approach";
		
		IsOnLocation = true;
		
		Audio.clip = null;
		
		// Play sound
		Sounds.play(Audio, Sounds.sounds["ladder_approach"], -1f, false);
		
		State = States.MOVE_TO_NORMAL;
	}
	
	private void FromLadderToNormal()
	{
		LadderLeaveTime += Time.deltaTime;
		
		float t = LadderLeaveTime / AnimationTime;
		
		if (t >= 1f) // Action end.
		{
			ZPos = Z_Pos_Back;
			
			transformBase.position = new Vector3(XPos, YPos, ZPos);
			
			// Ends the step-off: AnimatePosition sets NORMAL, the floor mask is applied to the
			// mask ClimbLadder filled, and the camera is updated.
			AnimatePosition();
			SetLightSourceCurrentFloorMask(CurrentLocationID);
			World.gameCamera.FallInWall();
		}
		else
		{
			ZPos = StartZPos + (Z_Pos_Back - StartZPos) * t;
			transformBase.position = new Vector3(XPos, YPos, ZPos);
		}
		
		Vector2 dpad = GetHorizontalVerticalMovementVectors();
		
		// A vertical press during the step-off can grab a ladder again at once.
		if (dpad.y != 0f)
		{
			if (dpad.y > 0f)
			{
				ScaleDirection = 1;
			}
			else
			{
				ScaleDirection = -1;
			}
			
			if (StairsPoint(XPos - House.Rooms[CurrentLocationID].WorldPositionX, ScaleDirection))
			{
				World.gameCamera.HeroMovementEvent = true;
				
				if (House.interiorOnStandStill == true)
				{
					ResetInteriorTimers();
				}
				
				MoveToLadder();
			}
		}
	}
	
	/// <summary>
	/// Receives the hero's position within the room and returns whether the move is allowed.
	/// Against a closed right door in a 6-unit room with width 0.65 the hero stops at 5.35; with
	/// that door open it passes and switches rooms once the clamped position reaches the room
	/// length.
	/// </summary>
	private bool CheckIfMovedOutsideRoom(float delta, float width)
	{
		if (Direction == 1)
		{
			int nextRoomID = House.Rooms[CurrentLocationID].right_room;
			if (nextRoomID == -1 || House.Rooms[nextRoomID].IsLeftDoorOpen == false)
			{
				if (delta <= House.Rooms[CurrentLocationID].GetRoomLength() - width)
				{
					CanSayMainDoorPhrase = true;
					return true;
				}
			}
			else
			{
				if (delta >= House.Rooms[CurrentLocationID].GetRoomLength())
				{
					MoveToReceiverRoom(nextRoomID);
				}
				
				CanSayMainDoorPhrase = true;
				
				return true;
			}
		}
		else if (Direction == -1)
		{
			int prevRoomID = House.Rooms[CurrentLocationID].left_room;
			// At a closed left door the hero stops at the width mark, and pushing further plays a
			// main-door phrase once.
			if (prevRoomID == -1 || House.Rooms[CurrentLocationID].IsLeftDoorOpen == false)
			{
				if (delta >= width)
				{
					return true;
				}
				
				// final_door_state 0 (closed) or 1 (open) selects the main door phrase. With the door
				// open, the second push after the phrase leaves the house.
				if (House.Rooms[CurrentLocationID].final_door_state == 0)
				{
					if (CanSayMainDoorPhrase == true)
					{
						TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "main_door", 0f, false, false, false);
						CanSayMainDoorPhrase = false;
					}
				}
				else if (House.Rooms[CurrentLocationID].final_door_state == 1)
				{
					if (CanSayMainDoorPhrase == true)
					{
						TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "opened_main_door", 0f, false, false, false);
						CanSayMainDoorPhrase = false;
					}
					else if (Midera.movementRate < 1f)
					{
						ScreenDarken.DarkenScreen(ScreenDarken.Actions.GO_TO_FOREST);
					}
					else
					{
						Movie.Play(Movie.SceneNames.MAX_HEADACHE, false);
					}
				}
			}
			else
			{
				if (delta <= 0f)
				{
					// Entering the left room happens once the clamped position reaches 0.
					MoveToReceiverRoom(prevRoomID);
				}
				
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Scans the upper or lower neighbour list and takes the first linked entry whose stairs X is
	/// within LadderDetectionTolerance. The same array index selects the stairs X for both lists.
	/// For example, with tolerance 0.3 and stairs at 2, a hero at 2.2 grabs the ladder. On a match
	/// the ladder's world X and target room are stored.
	/// </summary>
	private bool StairsPoint(float heroDistanceToCentralPointX, int scaleDirection)
	{
		float stairsXOffset;
		
		if (scaleDirection == 1)
		{
			for (int i = 0; i < House.Rooms[CurrentLocationID].upper_rooms.Length; i++)
			{
				if (House.Rooms[CurrentLocationID].upper_rooms[i] != -1)
				{	
					stairsXOffset = House.Rooms[CurrentLocationID].GetStairsXPosByArrayID(i);
					
					// Detect stairs area.
					if (Mathf.Abs(heroDistanceToCentralPointX - stairsXOffset) < LadderDetectionTolerance)
					{
						ScaleThreeshold = House.Rooms[CurrentLocationID].WorldPositionX + stairsXOffset;
						LadderRoomID = House.Rooms[CurrentLocationID].upper_rooms[i];
						
						return true;
					}
				}
			}
		}
		else if (scaleDirection == -1)
		{
			for (int i = 0; i < House.Rooms[CurrentLocationID].lower_rooms.Length; i++)
			{
				if (House.Rooms[CurrentLocationID].lower_rooms[i] != -1)
				{	
					stairsXOffset = House.Rooms[CurrentLocationID].GetStairsXPosByArrayID(i);
				
					// Detect stairs area.
					if (Mathf.Abs(heroDistanceToCentralPointX - stairsXOffset) < LadderDetectionTolerance)
					{
						ScaleThreeshold = House.Rooms[CurrentLocationID].WorldPositionX + stairsXOffset;
						LadderRoomID = House.Rooms[CurrentLocationID].lower_rooms[i];
						
						return true;
					}
				}
			}
		}
		
		return false;
	}
	
	private void PlayMainHum(int roomID)
	{
		// Floors below 0 get the basement hum; with at least 4 floors the top two get the roof
		// hum, with 5 floors that is floors 3 and 4, at 0.7 volume on the lower of them; every
		// other floor gets the rooms hum.
		if (House.Rooms[roomID].floor < 0)
		{
			Sounds.globalAmbientAudio = Sounds.sounds["basement_hum"];
		}
		else if (HouseBuilder.FloorsCount >= 4 && House.Rooms[roomID].floor >= HouseBuilder.FloorsCount - 2)
		{
			Sounds.Audio roofHum = Sounds.sounds["roof_hum"];
			
			if (House.Rooms[roomID].floor == HouseBuilder.FloorsCount - 2)
			{
				roofHum.volume = 0.7f;
			}
			else
			{
				roofHum.volume = 1f;
			}
			
			// Storing the value back means later lookups of "roof_hum" see the new volume.
			Sounds.sounds["roof_hum"] = roofHum;
			Sounds.globalAmbientAudio = roofHum;
		}
		else
		{
			Sounds.globalAmbientAudio = Sounds.sounds["rooms_hum"];
		}
		
		// This runs every frame, so a fade starts only when the hum is neither playing nor already
		// queued, and a volume change only when it is not already heading to the target.
		if (Sounds.audioSource1.clip != Sounds.globalAmbientAudio.audioClip && Sounds.newGlobalAmbientAudio.audioClip != Sounds.globalAmbientAudio.audioClip)
		{
			Sounds.changeVolume(0f, Sounds.globalAmbientAudio, 3f);
		}
		else if (Sounds.audioSource1.clip == Sounds.globalAmbientAudio.audioClip && Sounds.audioSource1.volume != Sounds.globalAmbientAudio.volume && Sounds.endGlobalAmbientAudioVolume != Sounds.globalAmbientAudio.volume)
		{
			Sounds.changeVolume(Sounds.globalAmbientAudio.volume, new Sounds.Audio(), 3f);
		}
	}
	
	public void KickedByGhost()
	{
		// Needs at least two path points. At the first or last point the hero moves to the
		// adjacent point; in the middle a coin flip picks the neighbour on either side.
		// RoomDoor.SetDoorOpen is then called with false for the door between.
		List<HouseBuilder.RoomPoint> path = PathFinding.GetUpTracePoints(House.Rooms, World.hero.CurrentLocationID);
		
		if (path.Count >= 2)
		{
			RoomLight.PlayEchoSound(CurrentLocationID, Sounds.audioSource2);
			
			if (path[0].roomID == CurrentLocationID)
			{
				SetHeroLocation(path[1].roomID);
				RoomDoor.SetDoorOpen(path[1].roomID, false);
			}
			else if (path[path.Count - 1].roomID == CurrentLocationID)
			{
				SetHeroLocation(path[path.Count - 2].roomID);
				RoomDoor.SetDoorOpen(path[path.Count - 1].roomID, false);
			}
			else
			{
				int index = PathFinding.GetRoomIndex(new HouseBuilder.RoomPoint(CurrentLocationID, 0f), path);
				
				if (Random.value < 0.5f)
				{
					SetHeroLocation(path[index - 1].roomID);
					RoomDoor.SetDoorOpen(path[index].roomID, false);
				}
				else
				{
					SetHeroLocation(path[index + 1].roomID);
					RoomDoor.SetDoorOpen(path[index + 1].roomID, false);
				}
			}
		}
	}
	
	public void SetHeroLocation(int roomID)
	{
		// The hero is placed at the room centre on its floor, facing right at Z_Pos_Back.
		Direction = 1;

		XPos = House.Rooms[roomID].WorldPositionX + House.Rooms[roomID].GetRoomLength() * 0.5f;
		YPos = House.Rooms[roomID].floor * HouseBuilder.FloorHeight + GroundOffset;
		ZPos = Z_Pos_Back;
		
		transformBase.position = new Vector3(XPos, YPos, ZPos);
		transformBase.localScale = new Vector3(Direction, 1f, 1f);
		
		MoveToReceiverRoom(roomID);

		// Restarts TimeEvent from the current level time before the kicked phrase is queued.
		TimeEvent.Start(House.levelTime);
		TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "kicked_by_ghost", 1f, false, false, false);
		
		// Cleared after MoveToReceiverRoom armed it, so the enter-room phrase does not play over
		// the kicked phrase.
		JustEnteredRoom = false;
	}
	
	private void HideActionEnter()
	{
		World.logger.WriteLine("Hero hid IN in room " + CurrentLocationID.ToString(World.invariantCultureInfo) + ".", false);

		if (AnimationState != "idle")
		{
			Anim.CrossFade("idle");
			AnimationState = "idle";
		}

		House.Rooms[CurrentLocationID].HighlightInteriorObject(ClockObjectName, false, false);
		
		// Hiding turns the room light off and fades the hero out over HideDuration.
		RoomLight.SetLightToRoom(CurrentLocationID, Room.LightStates.OFF, false, true);
		
		IsHiding = true;
		HideTime = HideDuration;
		HideStartZPos = ZPos;
		
		FadeTo(Visibility.Layers.LAYER_AI, 0f, HideTime);
		
		string hideEffectName;
		Quaternion quat;
		HeroHide.PoseTypes pose;
		
		// The pose comes from the focused object's PoseType: "stand" uses no rotation, any other
		// value the sit model turned 180° around Y. The effect copies the hero's X scale, so it
		// faces the same way.
		if (RoomCommon.GetPropertiesByID(CurrentLocationID).InteriorObjects[ClockObjectName].PoseType == "stand")
		{
			hideEffectName = "hero_hide_stand";
			quat = World.identity;
			pose = HeroHide.PoseTypes.STAND;
		}
		else
		{
			hideEffectName = "hero_hide_sit";
			quat = Quaternion.AngleAxis(180f, new Vector3(0f, 1f, 0f));
			pose = HeroHide.PoseTypes.SIT;
		}
		
		heroObject = Instantiate(House.Models[hideEffectName], new Vector3(XPos, YPos + 0.15f, HideEffectZPos), quat) as GameObject;
		heroObject.transform.localScale = transformBase.localScale;
		heroObject.name = "HeroHide";
		
		Hide = heroObject.AddComponent<HeroHide>();
		Hide.LayerId = Graphics.layer;
		Hide.PoseType = pose;
		
		World.gameCamera.HeroMovementEvent = true;

		Sounds.play(Audio, Sounds.getPairSound("hide"), -1f, true);
		
		House.hud.ResetOffsetPos();
		
		State = States.BEGIN_HIDE;
	}
	
	private void BeginHide()
	{
		if (HideTime > 0f)
		{
			HideTime -= Time.deltaTime;
			
			// Elapsed fraction of HideDuration: after 0.1 of 0.25 s, t is 0.4 and Z is 40% of the
			// way to HideZPos. The frame that drives HideTime to zero or below snaps Z, and the
			// next frame enters HIDE.
			float t = (HideDuration - HideTime) / HideDuration;
			
			if (t >= 1f)
			{
				ZPos = HideZPos;
				transformBase.position = new Vector3(XPos, YPos, ZPos);
			}
			else
			{
				ZPos = HideStartZPos + (HideZPos - HideStartZPos) * t;
				transformBase.position = new Vector3(XPos, YPos, ZPos);
			}
		}
		else
		{
			EnterHideState();
		}
	}
	
	private void EnterHideState()
	{
		Sounds.BackgroundFadeSound = Sounds.getRandomSound("hide_hum");
		
		// The hide hum starts on the aura source only if nothing is loaded there.
		if (Sounds.auraAudioSource.clip == null)
		{
			Sounds.play(Sounds.auraAudioSource, Sounds.BackgroundFadeSound, true, true, -1f, true);
		}
		
		// A checking enemy in this room has its fear eye stopped; with no enemy here and portals
		// present, an 8% roll plays a spring sound named with World.buildVersion.
		int enemyListID = EnemyCommon.GetIndexByHouse(CurrentLocationID);
		if (enemyListID != -1)
		{
			if (EnemyCommon.enemies[enemyListID].WasCheckingAnimCreated == true)
			{
				EnemyCommon.StopFearEyeOf(EnemyCommon.enemies[enemyListID]);
			}
		}
		else if (PortalCommon.CountPortals() > 0 && Random.value <= 0.08f)
		{
			Sounds.playContiniousSound(Sounds.audioSource2, "spring_hide_" + World.buildVersion, -1f);
		}
		
		// Level time runs at the hide speed until EndHide restores it.
		House.levelTimeSpeed = House.levelTimeSpeedHide;
		
		State = States.HIDE;
	}
	
	private void Hiding()
	{
		// Fade in an evil eye and evil music
		EnemyBase enemyObj = EnemyCommon.GetCloser(CurrentLocationID, 0.3f);
		
		// A close enemy that is checking pulls the camera into a close-up, but only while the
		// camera is still.
		if (enemyObj != null && enemyObj.WasCheckingAnimCreated == true && World.gameCamera.cameraMoveState == GameCamera.CameraMoveStates.STILL)
		{
			World.gameCamera.CloseUpFocus(enemyObj, 1f, -1f);
		}
		
		// Press a button to stop hiding
		if (Input.GetAxis("Vertical") < 0f || Input.GetButtonDown("Use"))
		{
			IsActiveMouseDown = false;
			EndHide();
		}
	}
	
	/// <summary>
	/// Reverses the hide: the effect disappears, the hero fades back in over HideDuration, the aura
	/// fades, and level time returns to the usual speed.
	/// </summary>
	public void EndHide()
	{
		Hide.Disappear();
		
		HideTime = HideDuration;
		HideStartZPos = ZPos;
		
		FadeTo(Visibility.Layers.LAYER_AI, 1f, HideTime);
		
		World.gameCamera.HeroMovementEvent = true;
		
		Sounds.changeAuraVolume(0f, new Sounds.Audio(), 3f);
		Sounds.play(Audio, UnhideSound, -1f, true);
		
		House.levelTimeSpeed = House.levelTimeSpeedUsual;
		
		State = States.END_HIDE;
	}
	
	private void ExitHide()
	{
		if (HideTime > 0f)
		{
			HideTime -= Time.deltaTime;
			
			// Same tween as BeginHide, from the hidden depth back to Z_Pos_Back, and
			// AnimatePosition runs on the frame after the tween ends.
			float t = (HideDuration - HideTime) / HideDuration;
			
			if (t >= 1f)
			{
				ZPos = Z_Pos_Back;
				
				transformBase.position = new Vector3(XPos, YPos, ZPos);
			}
			else
			{
				ZPos = HideStartZPos + (Z_Pos_Back - HideStartZPos) * t;
				
				transformBase.position = new Vector3(XPos, YPos, ZPos);
			}
		}
		else
		{
			AnimatePosition();
		}
	}
	
	/// <summary>
	/// Shared finisher for unhiding, stepping off a ladder and the forest move; it always ends in
	/// NORMAL. The hide cleanup runs only when coming from END_HIDE: the enemy is told to warn if
	/// it was checking, or the camera moves back if it was moving.
	/// </summary>
	private void AnimatePosition()
	{
		if (State == States.END_HIDE)
		{
			World.logger.WriteLine("Hero hid OUT in room " + CurrentLocationID.ToString(World.invariantCultureInfo) + ".", false);

			IsHiding = false;
			
			int enemyListID = EnemyCommon.GetIndexByHouse(CurrentLocationID);
			if (enemyListID != -1 && EnemyCommon.enemies[enemyListID].WasCheckingAnimCreated == true)
			{
				EnemyCommon.enemies[enemyListID].NeedToTriggerCheckWarning = true;
				EnemyCommon.StopFearEye();
			}
			else if (World.gameCamera.cameraMoveState != GameCamera.CameraMoveStates.STILL || World.gameCamera.cameraFollowTargetMoveState != GameCamera.CameraMoveStates.STILL)
			{
				World.gameCamera.MoveBack(0.5f, true);
			}
			
			Sounds.BackgroundFadeSound = new Sounds.Audio();
		}
		
		State = States.NORMAL;
		
		if (HidAfterSearch == true)
		{
			TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "unhide_after_search", 0f, false, false, false);
			HidAfterSearch = false;
		}
	}
	
	public void HandleGhostCatch()
	{
		// WAKE_UP has no Update handler, so the hero stops responding; isDead is read when the
		// next house level starts.
		State = States.WAKE_UP;
		isDead = true;
	}
	
	public void InitializeDawn()
	{
		// DAWN also has no Update handler, so the hero stays idle.
		State = States.DAWN;
		
		if (AnimationState != "idle")
		{
			Anim.CrossFade("idle");
			AnimationState = "idle";
		}
		
		Audio.clip = null;
		
		House.Rooms[CurrentLocationID].HighlightInteriorObject(ClockObjectName, false, false);
	}

	/// <summary>
	/// Starts a speech bubble. The phrase key must exist in World.texts and must parse to at
	/// least one sentence with one segment.
	/// </summary>
	public void Talk(string phrase)
	{
		if (IsTalkingEnabled)
		{
			World.logger.WriteLine("Hero is speaking phrase '" + phrase + "'.", false);

			// The 0.125 offset on material 1 is the mouth-closed frame used while talking; 0.25 is
			// the open frame.
			Renderer.materials[1].mainTextureOffset = new Vector2(0.125f, 0f);
			
			IsTalking = true;

			// The camera moves to the hero, using the location's TalkTime from ResetParams.
			World.gameCamera.MoveTo(XPos, YPos + GameCamera.CAMERA_Z_COEF, TalkTime, 0.5f, true, 0f, string.Empty);
			
			if (Location == Locations.HOUSE)
			{
				House.Rooms[CurrentLocationID].HighlightInteriorObject(ClockObjectName, false, false);
				House.hud.viewState = HUD.ViewTypes.BOTTOM;
			}
			else if (Location == Locations.CORRIDOR)
			{
				Corridor.hud.viewState = HUD.ViewTypes.BOTTOM;
			}
			else if (Location == Locations.FOREST)
			{
				Forest.HUD_CONTROLLER.viewState = HUD.ViewTypes.BOTTOM;
			}
			
			// Setup phrase.
			string content = World.texts[phrase];
			
			// The text is split into sentences and the first is parsed into timed segments;
			// segment 0's duration is the wait before the sentence shows.
			TalkTextArray = Parsing.GenerateSplittingString(content); // sentence array
			TalkingSegmentIndex = 0;
			HeroSpeech = string.Empty;
			CurrentHeroSpeechSegments = Parsing.ParseSpeech(TalkTextArray[TalkingSegmentIndex]);
			
			TalkSegmentAccumulator = CurrentHeroSpeechSegments[0].duration;
			
			CurrentHeroSpeechSegmentsIndex = 1;
			
			if (Location == Locations.HOUSE && House.level == 1)
			{
				PreviousMurmurClip = Sounds.getRandomSound("murmur_home");
			}
			else
			{
				PreviousMurmurClip = Sounds.getRandomSound("murmur_dreamhouse");
			}
			
			// Both times start now: WindowTime for the one-second skip grace, TimeBeforeTalk as
			// the last frame time.
			WindowTime = TimeBeforeTalk = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Must be called each frame while talking. It uses real time, so it is not affected by the
	/// game's time scale; the frame time is taken even before the camera arrives, so camera travel
	/// is not counted. Sequence: wait segment 0, show the sentence, step the remaining segments
	/// toggling the mouth, move to the next sentence, then send the camera back.
	/// </summary>
	public void UpdateScreenBubbleSpeech()
	{
		float rt = Time.realtimeSinceStartup - TimeBeforeTalk;
		TimeBeforeTalk = Time.realtimeSinceStartup;
		
		if (World.gameCamera.isOnTarget)
		{
			// Check VO skip.
			if (Time.realtimeSinceStartup - WindowTime > 1f) // Action should not take place if the dialog window appears on the screen for less than 1 second.
			{
				if (IsActiveMouseDown == true)
				{
					if (Input.GetButtonUp("Action"))
					{
						IsActiveMouseDown = false;
					}
				}
				else if (Input.GetButtonDown("Action"))
				{
					IsActiveMouseDown = true;
					
					FastForwardTalkingSentences();
				}
			}

			// For example, with durations 0.3, 0.2 and 0.2, the sentence shows after 0.3 s and the
			// mouth changes at 0.3 and 0.5 s; adding to a negative remainder keeps the timing from
			// drifting.
			if (TalkSegmentAccumulator > 0f)
			{
				TalkSegmentAccumulator -= rt;
			}
			else if (HeroSpeech == string.Empty)
			{
				HeroSpeech = TalkTextArray[TalkingSegmentIndex];
			}
			else if (CurrentHeroSpeechSegmentsIndex < CurrentHeroSpeechSegments.Count)
			{
				TalkSegmentAccumulator += CurrentHeroSpeechSegments[CurrentHeroSpeechSegmentsIndex].duration;
				
				Parsing.SpeechSegment segment = CurrentHeroSpeechSegments[CurrentHeroSpeechSegmentsIndex];
				if (segment.mouthOpen == true)
				{
					Renderer.materials[1].mainTextureOffset = new Vector2(0.25f, 0f);
				}
				else
				{
					Renderer.materials[1].mainTextureOffset = new Vector2(0.125f, 0f);
				}
				
				CurrentHeroSpeechSegmentsIndex++;
			}
			else if (TalkingSegmentIndex < TalkTextArray.Count - 1)
			{
				TalkingSegmentIndex++;
				HeroSpeech = string.Empty;
				CurrentHeroSpeechSegments = Parsing.ParseSpeech(TalkTextArray[TalkingSegmentIndex]);
				TalkSegmentAccumulator += CurrentHeroSpeechSegments[0].duration;
				CurrentHeroSpeechSegmentsIndex = 1;
			}
			else if (World.gameCamera.cameraFollowTargetMoveState != GameCamera.CameraMoveStates.MOVE_TO_INITIAL) // Trigger the camera moving back.
			{
				Renderer.materials[1].mainTextureOffset = new Vector2(0f, 0f);
				
				World.gameCamera.MoveBack(0.5f, false);
			}
			
			// A new murmur starts whenever the last one ends, and the next pick passes the current
			// clip so a different one is chosen.
			if (Audio.clip == null || Audio.time >= Audio.clip.length || !Audio.isPlaying)
			{
				Sounds.play(Audio, PreviousMurmurClip, false, false, -1f, false);
				
				if (Location == Locations.HOUSE && House.level == 1)
				{
					PreviousMurmurClip = Sounds.getRandomSound("murmur_home", PreviousMurmurClip.audioClip);
				}
				else
				{
					PreviousMurmurClip = Sounds.getRandomSound("murmur_dreamhouse", PreviousMurmurClip.audioClip);
				}
			}
		}
	}
	
	private void FastForwardTalkingSentences()
	{
		// Marks every remaining segment of the current sentence as done and closes the mouth; the
		// next frame shows the sentence if needed or moves on to the next one.
		TalkSegmentAccumulator = -1f;
		CurrentHeroSpeechSegmentsIndex = CurrentHeroSpeechSegments.Count;
		
		if (Renderer.materials[1].mainTextureOffset.x != 0.125f)
		{
			Renderer.materials[1].mainTextureOffset = new Vector2(0.125f, 0f);
		}
	}
	
	public void StopTalking()
	{
		if (Location == Locations.HOUSE)
		{
			House.hud.viewState = HUD.ViewTypes.ALL;
		}
		else if (Location == Locations.CORRIDOR)
		{
			Corridor.hud.viewState = HUD.ViewTypes.ALL;
		}
		else if (Location == Locations.FOREST)
		{
			Forest.HUD_CONTROLLER.viewState = HUD.ViewTypes.ALL;
		}
		
		// Change the state.
		if (AnimationState != "idle")
		{
			// AnimationState is set before the cross-fade, which uses it as the clip name.
			AnimationState = "idle";
			Anim.CrossFade(AnimationState);
		}
		
		Audio.clip = null;
		IsActiveMouseDown = false;
		IsTalking = false;
	}
	
	public void ChangeToTwin(Personage twin)
	{
		// Any repair is ended and any door opening cancelled, with the button latches kept set,
		// then the hero fades out over TwinChangeTime; ChangingHero finishes the swap.
		Twin = twin;

		House.Rooms[CurrentLocationID].HighlightInteriorObject(ClockObjectName, false, false);
		House.hud.ResetOffsetPos();
		
		if (IsRepairing == true)
		{
			RepairedLight();
		}
		
		if (CurrentDoorID != -1)
		{
			CancelOpeningDoor(true);
		}
		
		ResetInteriorTimers();
		
		IsTwinChanging = true;
		
		FadeTo(Visibility.Layers.LAYER_AI, 0f, TwinChangeTime);
	}
	
	private void ChangingHero()
	{
		// Waits for an exact 0 visibility, then takes the twin's position, facing and room,
		// destroys the twin and shows the hero again.
		if (visibility == 0f)
		{
			XPos = Twin.XPos; // Change the position.
			YPos = Twin.YPos;
			ZPos = Twin.ZPos;

			transformBase.position = Twin.transform.position;
			
			Direction = Twin.Direction; // Change the direction.
			
			transformBase.localScale = new Vector3(Direction, 1f, 1f);
			
			MoveToReceiverRoom(Twin.CurrentLocationID);
			
			Destroy(Twin.gameObject);
			
			SetVisibility(Visibility.Layers.LAYER_AI, 1f);
			
			IsTwinChanging = false;
			
			Achievements.UnlockAchievement("DVOINIK");
			
			TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "twin_change", 1f, false, true, false);
		}
	}
	
	/// <summary>
	/// Clears both waiting timers, the waiting frame and the sand clock; if the interior tutorial
	/// was the last one shown, its count is decremented by one.
	/// </summary>
	public void ResetInteriorTimers()
	{
		DelayedLightTimer = 0f;
		PlayerInactiveTimeAccumulator = 0f;
		
		if (Renderer.materials[1].mainTextureOffset.x != 0f)
		{
			Renderer.materials[1].mainTextureOffset = new Vector2(0f, 0f);
		}
		
		House.hud.sandClockMaterial.SetFloat("_Threshold", 0f);
		
		if (Tutorial.lastTut == Tutorial.TutorialTypes.INTERIOR)
		{
			TimeEvent.EventCount count = TimeEvent.eventCounts[Tutorial.tutStruct[Tutorial.lastTut].name];
			count.count--;
			TimeEvent.eventCounts[Tutorial.tutStruct[Tutorial.lastTut].name] = count;
		}
	}
	
	private void CheckIfLightIsStartedToShow()
	{
		// While an effect occupies heroObject, the waiting timers do not advance.
		if (heroObject == null) // Ignore actions until hero wakes up.
		{
			if (House.Rooms[CurrentLocationID].LightState == Room.LightStates.ON)
			{
				if (House.interiorEnabled)
				{
					RoomCommon.Properties properties = RoomCommon.GetPropertiesByID(CurrentLocationID);
					
					if (!properties.IsMurmur && IsDelayedLightEffectProcessing)
					{
						// Only LOW and MEDIUM stages fill the sand clock. For example, with a
						// stage time of 8, after 4 s the threshold is 0.5; on reaching 8 the room
						// advances a stage once and the effect stays off until the next room
						// entry.
						if (House.Rooms[CurrentLocationID].stage == RoomCommon.Stages.LOW || House.Rooms[CurrentLocationID].stage == RoomCommon.Stages.MEDIUM)
						{
							DelayedLightTimer += Time.deltaTime;
							
							float delayedLightMaxTime = RoomCommon.GetPropertiesByID(CurrentLocationID).DelayedLightTimes[House.Rooms[CurrentLocationID].stage];
							float delayedLightPercent = DelayedLightTimer / delayedLightMaxTime;
							
							if (delayedLightPercent > 1f)
							{
								delayedLightPercent = 1f;
							}
							
							House.hud.sandClockMaterial.SetFloat("_Threshold", delayedLightPercent);

							if (DelayedLightTimer >= delayedLightMaxTime)
							{
								DelayedLightTimer = 0f;
								
								House.Rooms[CurrentLocationID].AdvanceStage("interior_delayed_appear");
								IsDelayedLightEffectProcessing = false;
								
								if (PlayerInactiveTimeAccumulator < 2f)
								{
									Renderer.materials[1].mainTextureOffset = new Vector2(0f, 0f);
								}
								
								House.hud.ResetOffsetPos();
								House.hud.sandClockMaterial.SetFloat("_Threshold", 0f);
								
								TimeEvent.lastEventTime = House.levelTime;
							}
						}
					}
				}
				
				// Staying event_time seconds in the lit room spawns its clock once, since
				// event_time is then zeroed.
				if (House.Rooms[CurrentLocationID].event_time > 0f)
				{
					PlayerInactiveTimeAccumulator += Time.deltaTime;
					
					if (PlayerInactiveTimeAccumulator >= House.Rooms[CurrentLocationID].event_time)
					{
						PlayerInactiveTimeAccumulator = 0f;
						
						House.Rooms[CurrentLocationID].event_time = 0f;
						House.Rooms[CurrentLocationID].CreateClock(CurrentLocationID, 0f, true);
						
						if (DelayedLightTimer < 2f)
						{
							Renderer.materials[1].mainTextureOffset = new Vector2(0f, 0f);
						}
					}
				}
			}
			
			// After 1 s of either timer the hero shows the 0.75 waiting frame, and with enemies
			// present a wait phrase plays once per room entry.
			if (DelayedLightTimer >= 1f || PlayerInactiveTimeAccumulator >= 1f)
			{
				if (Renderer.materials[1].mainTextureOffset.x != 0.75f)
				{
					Renderer.materials[1].mainTextureOffset = new Vector2(0.75f, 0f);
				}
				
				if (WasInteriorWaitSpoken == false && EnemyCommon.enemies.Count > 0)
				{
					Sounds.PlayBehindGlobalAmbient("ph_" + Sounds.enemyPhraseNumber.ToString(World.invariantCultureInfo) + "_interior_wait");
					
					WasInteriorWaitSpoken = true;
				}
			}
		}
		
		// Close the portal automatically.
		if (CurrentPortalID != -1)
		{
			PortalCloseTimeAccumulator += Time.deltaTime;
			
			if (PortalCloseTimeAccumulator >= PortalCloseTime)
			{
				PortalCommon.portalsArray[CurrentPortalID].Close(House.enemyDiesAfterPortalWasClosed);
				CurrentPortalID = -1;
			}
		}
	}
	
	private void SetupRoomSounds()
	{
		Sounds.Audio audio;
		
		// The checks run in priority order: fear hum while hidden under a close-up or random
		// camera, portal wind in a portal room, silence near a portal or enemy, otherwise the
		// floor hum (not while the house preloads).
		if (Location == Locations.HOUSE)
		{
			// Loop background sound
			if (State == States.HIDE && (World.gameCamera.isCloseUp || World.gameCamera.isMovementRandom))
			{
				if (Sounds.audioSource1.clip != Sounds.sounds["fear_eye_hum"].audioClip)
				{
					Sounds.play(Sounds.audioSource1, Sounds.sounds["fear_eye_hum"], true, true, -1f, true);
				}
				
				if (Sounds.endAuraAudioVolume != 0f)
				{
					Sounds.changeAuraVolume(0f, new Sounds.Audio(), 3f);
				}
			}
			else if (PortalCommon.GetPortalIDByRoomID(CurrentLocationID) != -1)
			{
				if (Sounds.audioSource1.clip != Sounds.sounds["portal_wind_hum"].audioClip && Sounds.newGlobalAmbientAudio.audioClip != Sounds.sounds["portal_wind_hum"].audioClip)
				{
					Sounds.changeVolume(0f, Sounds.sounds["portal_wind_hum"], 3f);
				}
				
				if (Sounds.endAuraAudioVolume != 0f)
				{
					Sounds.changeAuraVolume(0f, new Sounds.Audio(), 3f);
				}
			}
			else if (PortalCommon.FindNearbyPortal(CurrentLocationID) != -1 || EnemyCommon.GetIndexByHouse(CurrentLocationID) != -1 || EnemyCommon.GetIndexById(CurrentLocationID) != -1)
			{
				if (Sounds.endGlobalAmbientAudioVolume != 0f)
				{
					Sounds.changeVolume(0f, new Sounds.Audio(), 3f);
				}

				if (Sounds.endAuraAudioVolume != 0f)
				{
					Sounds.changeAuraVolume(0f, new Sounds.Audio(), 3f);
				}
			}
			else if (!World.housePreload)
			{
				PlayMainHum(CurrentLocationID);

				if (Sounds.auraAudioSource.isPlaying == false && State == States.HIDE)
				{
					Sounds.play(Sounds.auraAudioSource, Sounds.BackgroundFadeSound, true, true, -1f, true);
				}
			}

			// A room ambient is chosen only when none is loaded; MoveToReceiverRoom clears it on
			// each room change.
			if (Sounds.ambientAudioSource.clip == null)
			{
				audio = new Sounds.Audio();
				
				if (IsMurmurAnglePlaying == true)
				{
					audio = Sounds.continuousSounds["forest_crickets_hum"];
				}
				else if (House.Rooms[CurrentLocationID].interior_name == "ub2" && House.Rooms[CurrentLocationID].stage >= RoomCommon.Stages.HIGH)
				{
					audio = Sounds.sounds["bathroom_hum"];
				}
				else if (House.Rooms[CurrentLocationID].interior_name == "us2" && House.Rooms[CurrentLocationID].stage >= RoomCommon.Stages.HIGH)
				{
					audio = Sounds.sounds["ventilator_hum"];
				}
				
				if (audio.audioClip != null)
				{
					Sounds.play(Sounds.ambientAudioSource, audio, false, true, -1f, true);
				}
			}
		}
		else if (Location == Locations.FOREST)
		{
			if (Forest.HOUSE_NEARBY() == true)
			{
				if (Sounds.endGlobalAmbientAudioVolume != 0f)
				{
					Sounds.changeVolume(0f, new Sounds.Audio(), 3f);
				}
				
				if (Sounds.auraAudioSource.clip != Sounds.sounds["forest_house_hum"].audioClip)
				{
					Sounds.play(Sounds.auraAudioSource, Sounds.sounds["forest_house_hum"], true, true, -1f, true);
				}
			}
			else
			{
				if (Sounds.audioSource1.clip != Sounds.continuousSounds["forest_crickets_hum"].audioClip)
				{
					Sounds.play(Sounds.audioSource1, Sounds.continuousSounds["forest_crickets_hum"], true, true, -1f, true);
				}
				
				if (Sounds.endAuraAudioVolume != 0f)
				{
					Sounds.changeAuraVolume(0f, new Sounds.Audio(), 3f);
				}
			}
		}
	}

	/// <summary>
	/// value is in percent and Insanity is clamped to 0..1. The vignette threshold is 1.1 − 1.1 ×
	/// Insanity, so 0.5 gives 0.55. From 0.9 the red tint falls from 0.2 to 0 at 1.0, for example
	/// 0.1 at 0.95.
	/// </summary>
	public void UpdateSanity(float value, HUD hud, bool playSound = true)
	{
		value /= 100f;
		
		Insanity += value;
		
		if (Insanity > 1f)
		{
			Insanity = 1f;
		}
		else if (Insanity < 0f)
		{
			Insanity = 0f;
		}
		
		float gradientColor = 0f;
		
		if (Insanity >= 0.9f) // Highest insanity stage changes the gradient color.
		{
			float ratio = (Insanity - 0.9f) / 0.1f;
			gradientColor = 0.2f + -0.2f * ratio;
		}
		
		hud.hydroVignetteMaterial.SetFloat("_Threshold", 1.1f - Insanity * 1.1f);
		
		if (World.gameState == World.States.HOUSE)
		{
			// Only the higher phrase is requested, so at 0.7 or more the 30% phrase is not.
			if (Insanity >= 0.7f)
			{
				TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "sanity_70_percent", 0f, false, false, false);
			}
			else if (Insanity >= 0.3f)
			{
				TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "sanity_30_percent", 0f, false, false, false);
			}
		}
		else if (World.gameState == World.States.FOREST && Insanity >= 0.99f)
		{
			TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "forest_insanity", 0f, false, false, false);
		}
		
		if (Insanity >= 0.9f)
		{
			hud.hydroVignetteMaterial.SetVector("_ResultColor", new Vector4(gradientColor, 0f, 0f, 1f));
		}
		
		// In the forest, reaching exactly 1 plays the MAX_HEADACHE movie.
		if (Insanity == 1f && World.gameState == World.States.FOREST)
		{
			Movie.Play(Movie.SceneNames.MAX_HEADACHE, false);
		}
		
		if (playSound == true)
		{
			// Two mood-based clicks play, and the second pick passes the first clip so a different
			// one is chosen.
			Sounds.Audio sound = Sounds.getSoundByMood("click_aka_sanity", null);
			Sounds.play(Sounds.audioSource2, sound, -1f, true);
			Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", sound.audioClip), -1f, true);
		}
	}
	
	public void StartWalking()
	{
		// Scripted forest walk: manual movement is ignored until StopWalking, while the multi-step
		// sound plays.
		IsIgnoreInput = true;
		
		Anim.CrossFade("approach", 0.1f);
		AnimationState = "approach";
		
		if (Forest.MultiStepsPlayedSound == false && !Forest.IS_CREDITS)
		{
			Forest.HUD_CONTROLLER.ResetOffsetPos();
		}
		
		Sounds.play(Audio, Sounds.sounds["hero_forest_multi_steps"], false, true, -1f, false);
	}
	
	public void StopWalking()
	{
		IsIgnoreInput = false;
		
		Anim.CrossFade("idle");
		AnimationState = "idle";
		
		Audio.clip = null;
	}
	
	/// <summary>
	/// The move blends X from the current position to destX over duration seconds; for example, 0
	/// to 4 over 2 s gives X 1 after 0.5 s, and AnimatePosition returns the hero to NORMAL at the
	/// end.
	/// </summary>
	public void StartForestMove(float destX, float duration)
	{
		LastX = XPos;
		ExitDestX = destX;
		MoveDelayDuration = duration;
		WalkingTimeAccumulator = 0f;
		
		State = States.FOREST_MOVE;
	}
	
	private void ForestMove()
	{
		WalkingTimeAccumulator += Time.deltaTime;
		float time = WalkingTimeAccumulator / MoveDelayDuration;

		if (time >= 1f)
		{
			XPos = ExitDestX;
			transformBase.position = new Vector3(XPos, YPos, ZPos);
			
			AnimatePosition();
		}
		else
		{
			XPos = LastX + (ExitDestX - LastX) * time;
			transformBase.position = new Vector3(XPos, YPos, ZPos);
		}
	}
	
	private void OnDestroy()
	{
		// Any effect object in the shared slot is destroyed together with the hero.
		Destroy(heroObject);
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// An enemy that a portal spawns in the house (EnemyCommon.Create). It walks between the rooms
/// along the house's paths, now and then towards the hero. In the hero's room, or at the door of
/// the room next to it, it searches the hero's room with the fear eye. A hero who is not hiding
/// when the search ends is chased and caught: the ghost throws the hero out of the room, the good
/// twin swaps places with the hero, the others cost the night clock enemyCaughtHeroEffect and send
/// the hero back to wake up. Footprints have no model: they walk one way through the house and
/// leave prints. The values come from the enemies/&lt;name&gt; file passed to SetParams.
/// </summary>
public class EnemyBase : Personage
{
	public enum Behaviours
	{
		BH_APPEAR,
		BH_IDLE,
		BH_WALK,
		BH_FOLLOW,
		BH_DIRECT_FOLLOW,
		BH_CHECK,
		BH_LEAVE,
		BH_CATCH,
		BH_DISAPPEAR
	}

	/// <summary>
	/// How many searches for the hero have been started; Autosave keeps it.
	/// </summary>
	public static int hero_search;

	public EnemyCommon.EnemyTypes type;
	public Behaviours behaviour = Behaviours.BH_APPEAR;
	public bool isEvil;
	/// <summary>
	/// The object that shows the enemy; null for footprints.
	/// </summary>
	public GameObject model;
	/// <summary>
	/// Lowers the camera's close-up on this enemy by this much (GameCamera.CloseUpFocus).
	/// </summary>
	public float heightOffset;
	/// <summary>
	/// Nearness to the hero: 1 in the hero's room, 1/n with n rooms on the way, 0 with no way.
	/// </summary>
	public float playerPos;
	/// <summary>
	/// The last value given to SetInvisibility: 1 hides the enemy on that layer, 0 shows it.
	/// </summary>
	public float invisibility;
	/// <summary>
	/// True from the start of a search of the hero's room until the enemy has left it.
	/// </summary>
	public bool WasCheckingAnimCreated;
	/// <summary>
	/// Set by the hero who stops hiding while this enemy still checks: the search starts again.
	/// </summary>
	public bool NeedToTriggerCheckWarning;

	private const float PathWidth = 0.5f;
	private const float FadeTime = 1f;

	private float speed = 1f;
	private float waitTimeMin = 3f;
	private float waitTimeMax = 8f;
	private float searchTime = 5f;
	private float followTime = 20f;
	private float catchDistance = 0.5f;
	private float stepLength = 0.6f;
	private float printLifeTime = 5f;
	private bool onCeiling;
	private bool bigPrints;

	private float timer;
	private bool paused;
	private List<HouseBuilder.RoomPoint> path;
	private int pathIndex;
	private int leaveRoom;
	private int lastHeroRoom = -2;
	private int lastRoom = -2;
	private float stepAccumulator;
	private bool leftFoot;
	private string animationName = string.Empty;
	private AudioSource enemyAudio;
	private Light enemyLight;
	private LightFade enemyLightFade;
	private float enemyLightIntensity;
	private List<GameObject> prints = new List<GameObject>();
	private List<float> printEnds = new List<float>();
	private static GameObject fadingEye;
	private static float fadingEyeEnd;

	private void Awake()
	{
		transformBase = transform;
		enemyAudio = gameObject.AddComponent<AudioSource>();
	}

	/// <summary>
	/// Sets the enemy up in room houseIndex from the values of its enemies/ file; the position is
	/// the one EnemyCommon created the object at. Footprints keep the direction set before.
	/// </summary>
	public void SetParams(EnemyCommon.EnemyTypes enemyType, int houseIndex, Dictionary<string, string> args)
	{
		type = enemyType;
		CurrentLocationID = houseIndex;
		XPos = transform.position.x;
		YPos = transform.position.y;
		ZPos = transform.position.z;
		if (Direction == 0)
		{
			Direction = UnityEngine.Random.value < 0.5f ? -1 : 1;
		}

		speed = GetValue(args, "speed", speed);
		waitTimeMin = GetValue(args, "waitTimeMin", waitTimeMin);
		waitTimeMax = GetValue(args, "waitTimeMax", waitTimeMax);
		searchTime = GetValue(args, "searchTime", searchTime);
		followTime = GetValue(args, "followTime", followTime);
		catchDistance = GetValue(args, "catchDistance", catchDistance);
		heightOffset = GetValue(args, "heightOffset", heightOffset);

		if (type == EnemyCommon.EnemyTypes.TWIN)
		{
			// The evil-twin chance grows from evilProbabilityBegin to evilProbabilityEnd over
			// evilProbabilityCount twins.
			isEvil = UnityEngine.Random.value < EnemyCommon.evilProbabilityCurrent;
			EnemyCommon.evilProbabilityCurrent = Math.Min(EnemyCommon.evilProbabilityEnd, EnemyCommon.evilProbabilityCurrent + (EnemyCommon.evilProbabilityEnd - EnemyCommon.evilProbabilityBegin) / EnemyCommon.evilProbabilityCount);
		}

		if (type == EnemyCommon.EnemyTypes.FOOTPRINTS)
		{
			stepLength = GetValue(args, "stepLength", stepLength);
			printLifeTime = GetValue(args, "printLifeTime", printLifeTime);
			onCeiling = UnityEngine.Random.value < GetValue(args, "ceilingProbability", 0.5f);
			bigPrints = UnityEngine.Random.value < 0.5f;
			behaviour = Behaviours.BH_WALK;
			EnterRoom(CurrentLocationID);
			return;
		}

		// The twin is the hero's own prefab, whose figure is the child "hero".
		if (type == EnemyCommon.EnemyTypes.TWIN)
		{
			model = transform.Find("hero").gameObject;
		}
		else
		{
			model = gameObject;
		}
		Renderer = model.renderer;
		Transform lightPoint = transform.Find("enemy_light");
		if (lightPoint != null)
		{
			enemyLight = lightPoint.GetComponent<Light>();
			enemyLightIntensity = enemyLight.intensity;
			enemyLight.intensity = 0f;
			enemyLightFade = lightPoint.gameObject.AddComponent<LightFade>();
		}
		EnterRoom(CurrentLocationID);

		// The enemy fades in where the portal opened.
		SetVisibility(Layers.LAYER_AI, 0f);
		Show(true);
		behaviour = Behaviours.BH_APPEAR;
		timer = FadeTime;
		if (type == EnemyCommon.EnemyTypes.BED)
		{
			PlaySound("bed_appeared_" + World.buildVersion);
		}
		else if (type == EnemyCommon.EnemyTypes.TWIN)
		{
			PlaySound("twin_appeared_" + World.buildVersion);
		}
	}

	private static float GetValue(Dictionary<string, string> args, string key, float value)
	{
		string text;
		if (args != null && args.TryGetValue(key, out text))
		{
			return Convert.ToSingle(text, CultureInfo.InvariantCulture);
		}
		return value;
	}

	/// <summary>
	/// House hides an enemy in a dark room (value 1) unless the camera is zoomed out, and shows it
	/// in a lit one (value 0).
	/// </summary>
	public void SetInvisibility(Layers layer, float value, float velocity)
	{
		invisibility = value;
		Fade(layer, 1f - value, velocity);
	}

	/// <summary>
	/// FadeTo, which leaves a running fade going on when the new value is already the
	/// visibility; the fade then stops there.
	/// </summary>
	private void Fade(Layers layer, float value, float velocity)
	{
		FadeTo(layer, value, velocity);
		if (state == VisibilityStates.CHANGE && visibility == alpha * darkMultiplier)
		{
			state = VisibilityStates.STABLE;
			if (visibility == 0f)
			{
				AlwaysInvisible();
			}
			else if (visibility == 1f)
			{
				AlwaysVisible();
			}
		}
	}

	/// <summary>
	/// EnemyCommon.OnPause passes true when the game pauses; the enemy stands still until time
	/// runs again.
	/// </summary>
	public void Pause(bool pause)
	{
		paused = pause;
	}

	/// <summary>
	/// Fades the enemy out and removes it, as a closing portal does when the settings say so.
	/// </summary>
	public void Destroy()
	{
		if (behaviour == Behaviours.BH_DISAPPEAR)
		{
			return;
		}
		World.logger.WriteLine(gameObject.name.ToUpper() + " disappears.");
		EndCheck();
		WasCheckingAnimCreated = false;
		behaviour = Behaviours.BH_DISAPPEAR;
		timer = FadeTime;
		if (model != null)
		{
			Show(false);
		}
	}

	private void OnDestroy()
	{
		// A search cut short by leaving the house ends as any other (the fear eye and the camera's wander over
		// this enemy stop); the camera of the place left for is set already, so it does not fly back. The entry
		// stays in EnemyCommon.enemies, no longer standing in any room.
		if (EnemyCommon.chaseObj == this)
		{
			EndCheck();
			if (World.gameState != World.States.HOUSE)
			{
				World.gameCamera.cameraMoveState = GameCamera.CameraMoveStates.STILL;
			}
		}
		CurrentLocationID = -1;
	}

	private void Update()
	{
		if (state == VisibilityStates.CHANGE)
		{
			UpdateVisibilty();
		}
		// StopFearEye leaves the eye behind while it fades; it is removed after the fade, and the
		// next search can start a new one at once.
		if (EnemyCommon.fearEyeGO != null && EnemyCommon.chaseObj == null)
		{
			fadingEye = EnemyCommon.fearEyeGO;
			fadingEyeEnd = Time.time + FadeTime;
			EnemyCommon.fearEyeGO = null;
		}
		if (fadingEye != null && Time.time >= fadingEyeEnd)
		{
			UnityEngine.Object.Destroy(fadingEye);
			fadingEye = null;
		}
		if (paused)
		{
			if (Time.timeScale == 0f)
			{
				return;
			}
			paused = false;
		}
		float dt = Time.deltaTime;
		Hero hero = World.hero;
		// Enemies act in the house's play only, not from the dawn on (its diary, a darken, a level change).
		if (dt == 0f || hero == null || World.gameState != World.States.HOUSE)
		{
			return;
		}

		if (type == EnemyCommon.EnemyTypes.FOOTPRINTS)
		{
			WalkFootprints(dt);
			UpdatePosition();
			return;
		}

		// Out of the house (corridor, forest) the hero is in no room, and the enemies wait.
		if (hero.CurrentLocationID < 0)
		{
			return;
		}
		if (hero.CurrentLocationID != lastHeroRoom || CurrentLocationID != lastRoom)
		{
			int rooms = RoomsTo(hero.CurrentLocationID);
			playerPos = rooms > 0 ? 1f / rooms : 0f;
		}

		switch (behaviour)
		{
		case Behaviours.BH_APPEAR:
			timer -= dt;
			if (timer <= 0f)
			{
				StartIdle();
			}
			break;
		case Behaviours.BH_IDLE:
			if (!MeetHero(hero))
			{
				timer -= dt;
				if (timer <= 0f)
				{
					ChooseWalk(hero);
				}
			}
			break;
		case Behaviours.BH_WALK:
			if (!MeetHero(hero) && MoveAlongPath(speed * EnemyCommon.enemyMoveSpeed * dt, hero))
			{
				StartIdle();
			}
			break;
		case Behaviours.BH_FOLLOW:
			if (!MeetHero(hero))
			{
				if (hero.CurrentLocationID != lastHeroRoom)
				{
					SetPath(hero.CurrentLocationID, hero.XPos - House.Rooms[hero.CurrentLocationID].WorldPositionX);
				}
				if (behaviour == Behaviours.BH_FOLLOW && MoveAlongPath(speed * EnemyCommon.enemyMoveSpeed * dt, hero))
				{
					StartIdle();
				}
			}
			break;
		case Behaviours.BH_CHECK:
			UpdateCheck(hero, dt);
			break;
		case Behaviours.BH_DIRECT_FOLLOW:
			UpdateDirectFollow(hero, dt);
			break;
		case Behaviours.BH_LEAVE:
			if (NeedToTriggerCheckWarning)
			{
				NeedToTriggerCheckWarning = false;
				StartCheck(hero);
			}
			else
			{
				bool finished = MoveAlongPath(speed * EnemyCommon.enemyMoveSpeed * dt, hero);
				if (CurrentLocationID != leaveRoom || finished)
				{
					// Out of the searched room the enemy is no longer checking it.
					WasCheckingAnimCreated = false;
					behaviour = Behaviours.BH_WALK;
					if (finished)
					{
						StartIdle();
					}
				}
			}
			break;
		case Behaviours.BH_CATCH:
			// The good twin waits until the hero, having swapped places, destroys it.
			if (!IsGoodTwin())
			{
				timer -= dt;
				if (timer <= 0f)
				{
					// Unless the lost time has put the hero to sleep, the hero wakes up again at
					// the start of the house.
					if (House.dawnTimeReversed > 0f)
					{
						hero.ResetParams();
					}
					Leave(hero);
				}
			}
			break;
		case Behaviours.BH_DISAPPEAR:
			timer -= dt;
			if (timer <= 0f)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
			break;
		}
		lastHeroRoom = hero.CurrentLocationID;
		lastRoom = CurrentLocationID;
		UpdatePosition();
	}

	private void UpdatePosition()
	{
		transform.position = new Vector3(XPos, YPos, ZPos);
		Vector3 scale = transform.localScale;
		scale.x = Mathf.Abs(scale.x) * Direction;
		transform.localScale = scale;
	}

	private void StartIdle()
	{
		behaviour = Behaviours.BH_IDLE;
		timer = UnityEngine.Random.Range(waitTimeMin, waitTimeMax);
		SetAnimation("idle");
	}

	/// <summary>
	/// With the chance EnemyCommon.probability[0] the enemy goes for the hero, otherwise to a room
	/// chosen at random.
	/// </summary>
	private void ChooseWalk(Hero hero)
	{
		if (hero.CurrentLocationID >= 0 && UnityEngine.Random.value < EnemyCommon.probability[0] && SetPath(hero.CurrentLocationID, hero.XPos - House.Rooms[hero.CurrentLocationID].WorldPositionX))
		{
			behaviour = Behaviours.BH_FOLLOW;
			Sounds.PlayEnemyStatePhrase("enemy_switch_state", true);
		}
		else if (SetPath(RandomRoom(-1), float.MinValue))
		{
			behaviour = Behaviours.BH_WALK;
		}
		else
		{
			StartIdle();
			return;
		}
		SetAnimation("walk");
		if (type == EnemyCommon.EnemyTypes.BED)
		{
			PlaySound("bed_wheel");
		}
	}

	/// <summary>
	/// A walking or standing enemy that finds the hero in its room searches it; the good twin
	/// swaps places with the hero instead.
	/// </summary>
	private bool MeetHero(Hero hero)
	{
		if (hero.CurrentLocationID != CurrentLocationID || hero.State == Hero.States.WAKE_UP || hero.IsTwinChanging)
		{
			return false;
		}
		if (IsGoodTwin())
		{
			if (hero.State != Hero.States.NORMAL)
			{
				return false;
			}
			World.logger.WriteLine(gameObject.name.ToUpper() + " swaps places with the hero.");
			hero.ChangeToTwin(this);
			behaviour = Behaviours.BH_CATCH;
			SetAnimation("idle");
			return true;
		}
		StartCheck(hero);
		return true;
	}

	private bool IsGoodTwin()
	{
		return type == EnemyCommon.EnemyTypes.TWIN && !isEvil;
	}

	/// <summary>
	/// The search of the hero's room: the fear eye wanders over it while the enemy itself is
	/// hidden (EnemyCommon.StartFearEye). Only one eye runs at a time; a hero already hiding sees
	/// none.
	/// </summary>
	private void StartCheck(Hero hero)
	{
		World.logger.WriteLine(gameObject.name.ToUpper() + " searches for the hero in room " + hero.CurrentLocationID.ToString(CultureInfo.InvariantCulture) + ".");
		behaviour = Behaviours.BH_CHECK;
		timer = searchTime;
		WasCheckingAnimCreated = true;
		NeedToTriggerCheckWarning = false;
		hero_search++;
		hero.IsSearching = true;
		SetAnimation("idle");
		if (EnemyCommon.fearEyeGO == null && !hero.IsHiding)
		{
			EnemyCommon.StartFearEye(this);
		}
		Sounds.PlayEnemyStatePhrase("enemy_meet_hero", true);
	}

	private void UpdateCheck(Hero hero, float dt)
	{
		if (NeedToTriggerCheckWarning)
		{
			NeedToTriggerCheckWarning = false;
			StartCheck(hero);
		}
		// A hero who has gone further than the next room is followed.
		if (RoomsTo(hero.CurrentLocationID) > 2)
		{
			EndCheck();
			WasCheckingAnimCreated = false;
			behaviour = Behaviours.BH_FOLLOW;
			SetPath(hero.CurrentLocationID, hero.XPos - House.Rooms[hero.CurrentLocationID].WorldPositionX);
			SetAnimation("walk");
			return;
		}
		timer -= dt;
		if (timer > 0f)
		{
			return;
		}
		bool hidden = hero.IsHiding || hero.ghostMode;
		EndCheck();
		if (hidden)
		{
			World.logger.WriteLine(gameObject.name.ToUpper() + " has not found the hero.");
			hero.HidAfterSearch = true;
			Leave(hero);
		}
		else
		{
			World.logger.WriteLine(gameObject.name.ToUpper() + " has found the hero.");
			WasCheckingAnimCreated = false;
			behaviour = Behaviours.BH_DIRECT_FOLLOW;
			timer = followTime;
			SetPath(hero.CurrentLocationID, hero.XPos - House.Rooms[hero.CurrentLocationID].WorldPositionX);
			SetAnimation("walk");
			Sounds.PlayEnemyStatePhrase("enemy_switch_state", true);
		}
	}

	private void EndCheck()
	{
		if (EnemyCommon.chaseObj == this)
		{
			EnemyCommon.StopFearEye();
		}
		if (behaviour == Behaviours.BH_CHECK && World.hero != null)
		{
			World.hero.IsSearching = false;
		}
	}

	/// <summary>
	/// The chase after a search: straight at the hero in the same room, along the path
	/// otherwise. Hiding or outlasting followTime ends it.
	/// </summary>
	private void UpdateDirectFollow(Hero hero, float dt)
	{
		if (hero.IsHiding || hero.ghostMode)
		{
			hero.HidAfterSearch = true;
			Leave(hero);
			return;
		}
		timer -= dt;
		if (timer <= 0f || hero.State == Hero.States.WAKE_UP)
		{
			Leave(hero);
			return;
		}
		float step = speed * EnemyCommon.enemyMoveSpeed * dt;
		if (hero.CurrentLocationID == CurrentLocationID)
		{
			float dx = hero.XPos - XPos;
			// A hero on a ladder is caught once off it (as the good twin meets a hero in the normal state only).
			if (Mathf.Abs(dx) <= catchDistance && hero.State == Hero.States.NORMAL)
			{
				Catch(hero);
				return;
			}
			Direction = dx > 0f ? 1 : -1;
			XPos += Direction * Math.Min(step, Mathf.Abs(dx));
			return;
		}
		if (hero.CurrentLocationID != lastHeroRoom && !SetPath(hero.CurrentLocationID, hero.XPos - House.Rooms[hero.CurrentLocationID].WorldPositionX))
		{
			Leave(hero);
			return;
		}
		MoveAlongPath(step, hero);
	}

	private void Catch(Hero hero)
	{
		World.logger.WriteLine(gameObject.name.ToUpper() + " caught the hero.");
		SetAnimation("idle");
		// A light under repair or a door being opened is let go first, as when the twin takes the hero's place
		// (Hero.ChangeToTwin); left on, the hero's next release or step would end it later and destroy whatever
		// effect the hero holds then (hiding under a table, so the hero could never come out).
		if (hero.IsRepairing)
			hero.RepairedLight();
		if (hero.CurrentDoorID != -1)
			hero.CancelOpeningDoor(true);
		if (type == EnemyCommon.EnemyTypes.GHOST)
		{
			hero.KickedByGhost();
			Leave(hero);
			return;
		}
		House.DreamTime(House.enemyCaughtHeroEffect);
		hero.HandleGhostCatch();
		hero.FadeTo(Layers.LAYER_AI, 0f, FadeTime);
		behaviour = Behaviours.BH_CATCH;
		timer = FadeTime;
	}

	/// <summary>
	/// Walks off to a room whose way does not lead through the hero's room; while still in the
	/// searched room it keeps checking (WasCheckingAnimCreated).
	/// </summary>
	private void Leave(Hero hero)
	{
		leaveRoom = CurrentLocationID;
		behaviour = Behaviours.BH_LEAVE;
		SetPath(RandomRoom(hero.CurrentLocationID), float.MinValue);
		SetAnimation("walk");
		Sounds.PlayEnemyStatePhrase("enemy_switch_state", true);
	}

	/// <summary>
	/// A random room other than this one whose way does not pass avoidRoom, or -1.
	/// </summary>
	private int RandomRoom(int avoidRoom)
	{
		List<Room> rooms = House.Rooms;
		int start = UnityEngine.Random.Range(0, rooms.Count);
		for (int i = 0; i < rooms.Count; i++)
		{
			int room = (start + i) % rooms.Count;
			if (room == CurrentLocationID || room == avoidRoom)
			{
				continue;
			}
			List<int> route = PathFinding.GetRoute(rooms, CurrentLocationID, room);
			if (route != null && route.IndexOf(avoidRoom) <= 0)
			{
				return room;
			}
		}
		return -1;
	}

	/// <summary>
	/// The number of rooms on the way to room, both ends counted; 0 when there is no way.
	/// </summary>
	private int RoomsTo(int room)
	{
		if (room < 0 || CurrentLocationID < 0)
		{
			return 0;
		}
		List<int> route = PathFinding.GetRoute(House.Rooms, CurrentLocationID, room);
		return route == null ? 0 : route.Count;
	}

	/// <summary>
	/// The way to localX in room (float.MinValue means the room's middle); without a way the
	/// path is cleared and false returned.
	/// </summary>
	private bool SetPath(int room, float localX)
	{
		if (room < 0 || PathFinding.GetRoute(House.Rooms, CurrentLocationID, room) == null)
		{
			path = null;
			return false;
		}
		if (localX == float.MinValue)
		{
			localX = House.Rooms[room].GetRoomLength() * 0.5f;
		}
		path = PathFinding.GetDestinationVectors(CurrentLocationID, XPos - House.Rooms[CurrentLocationID].WorldPositionX, room, localX, House.Rooms, PathWidth);
		pathIndex = 1;
		return true;
	}

	/// <summary>
	/// Walks step units along the path, room by room. A following enemy stops at the last point
	/// before the hero's room and searches it from there; the good twin walks in to meet the hero.
	/// Returns true at the end of the path.
	/// </summary>
	private bool MoveAlongPath(float step, Hero hero)
	{
		if (path == null)
		{
			return true;
		}
		while (step > 0f && pathIndex < path.Count)
		{
			HouseBuilder.RoomPoint point = path[pathIndex];
			if (point.roomID != CurrentLocationID)
			{
				if (behaviour == Behaviours.BH_FOLLOW && point.roomID == hero.CurrentLocationID && !IsGoodTwin())
				{
					StartCheck(hero);
					return false;
				}
				EnterRoom(point.roomID);
			}
			Room room = House.Rooms[point.roomID];
			float dx = room.WorldPositionX + point.localX - XPos;
			float dy = room.floor * HouseBuilder.FloorHeight - YPos;
			float length = Mathf.Sqrt(dx * dx + dy * dy);
			if (dx != 0f)
			{
				Direction = dx > 0f ? 1 : -1;
			}
			if (length <= step)
			{
				XPos += dx;
				YPos += dy;
				step -= length;
				pathIndex++;
				StepSound(length);
			}
			else
			{
				XPos += dx * step / length;
				YPos += dy * step / length;
				StepSound(step);
				step = 0f;
			}
		}
		return pathIndex >= path.Count;
	}

	/// <summary>
	/// Entering a lit room breaks its light when the settings say so (enemyBreaksLightOnRoomEnter).
	/// </summary>
	private void EnterRoom(int room)
	{
		bool changed = room != CurrentLocationID;
		CurrentLocationID = room;
		Room entered = House.Rooms[room];
		gameObject.layer = entered.layer;
		if (model != null)
		{
			model.layer = entered.layer;
		}
		if (House.enemyBreaksLightOnRoomEnter && entered.LightState == Room.LightStates.ON)
		{
			RoomLight.BreakRoomLight(room, enemyAudio);
		}
		if (changed && type == EnemyCommon.EnemyTypes.GHOST)
		{
			PlaySound("teleport");
		}
	}

	private void StepSound(float step)
	{
		if (type != EnemyCommon.EnemyTypes.SPIDER)
		{
			return;
		}
		stepAccumulator += step;
		if (stepAccumulator >= stepLength)
		{
			stepAccumulator = 0f;
			leftFoot = !leftFoot;
			PlaySound(leftFoot ? "spider_step_a" : "spider_step_b");
		}
	}

	/// <summary>
	/// Footprints walk in their direction from room to room and leave a print every stepLength;
	/// at the end of the floor they are gone.
	/// </summary>
	private void WalkFootprints(float dt)
	{
		while (prints.Count > 0 && Time.time >= printEnds[0])
		{
			UnityEngine.Object.Destroy(prints[0]);
			prints.RemoveAt(0);
			printEnds.RemoveAt(0);
		}
		// Gone from the house, the footprints stay until their last print has faded.
		if (behaviour == Behaviours.BH_DISAPPEAR)
		{
			if (prints.Count == 0)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
			return;
		}
		float step = speed * EnemyCommon.enemyMoveSpeed * dt;
		XPos += Direction * step;
		stepAccumulator += step;
		if (stepAccumulator >= stepLength)
		{
			stepAccumulator = 0f;
			LeavePrint();
		}
		Room room = House.Rooms[CurrentLocationID];
		if ((Direction == 1 && XPos > room.WorldPositionX + room.GetRoomLength()) || (Direction == -1 && XPos < room.WorldPositionX))
		{
			int next = Direction == 1 ? room.right_room : room.left_room;
			if (next == -1)
			{
				Destroy();
			}
			else
			{
				EnterRoom(next);
				YPos = House.Rooms[next].floor * HouseBuilder.FloorHeight;
			}
		}
	}

	private void LeavePrint()
	{
		Room room = House.Rooms[CurrentLocationID];
		string key = "footprints_" + (onCeiling ? "ceiling" : "floor") + "_" + (bigPrints ? "big" : "small");
		float y = onCeiling ? (room.floor + 1) * HouseBuilder.FloorHeight : room.floor * HouseBuilder.FloorHeight;
		GameObject print = UnityEngine.Object.Instantiate(House.Models[key], new Vector3(XPos, y, ZPos), transform.rotation) as GameObject;
		print.transform.parent = transform.parent;
		print.transform.localScale = new Vector3(Direction, 1f, leftFoot ? 1f : -1f);
		print.layer = room.layer;
		leftFoot = !leftFoot;
		prints.Add(print);
		printEnds.Add(Time.time + printLifeTime);
		PlaySound("footprints");
	}

	/// <summary>
	/// Fades the enemy, and the light it carries, in or out on its own layer.
	/// </summary>
	private void Show(bool visible)
	{
		Fade(Layers.LAYER_AI, visible ? 1f : 0f, FadeTime);
		if (enemyLightFade != null)
		{
			enemyLightFade.FadeTo(visible ? enemyLightIntensity : 0f, FadeTime);
		}
	}

	private void SetAnimation(string clip)
	{
		Animation animation = gameObject.animation;
		if (clip != animationName && animation != null && animation[clip] != null)
		{
			animation.CrossFade(clip);
			animationName = clip;
		}
	}

	/// <summary>
	/// Plays a single sound or, failing that, one from the set of that name.
	/// </summary>
	private void PlaySound(string name)
	{
		Sounds.Audio sound;
		if (Sounds.sounds.TryGetValue(name, out sound))
		{
			Sounds.play(enemyAudio, sound, -1f, true);
		}
		else if (Sounds.audioSets.ContainsKey(name))
		{
			Sounds.play(enemyAudio, Sounds.getRandomSound(name, null, null), -1f, true);
		}
	}
}

// The haunting from level 2 on: portals and their enemies, poltergeists, the girl, Midera, the corridor, the
// forest and dreams, reached behind the licence gate through the game's own flow.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class HauntTests : LoggedTests
{
	// A console command, given again while what it does has not happened (a poltergeist or dream needs
	// the hero free, and a phrase or the camera may hold the hero just then).
	static void Command(string line, Func<bool> done, Action again = null)
	{
		for (int i = 0; i < 10 && !done(); i++) {
			if (i > 0 && again != null)
				again();
			Play.Command(line);
		}
		Assert.True(done());
	}

	static Portal OpenPortal()
	{
		return PortalCommon.portalsArray.FirstOrDefault(p => p.states == Portal.States.SPAWN_MONSTER || p.states == Portal.States.IDLE);
	}

	// A new game (on level 2 unless said), begun again with another seed until the first portal to open brings a
	// monster, or none, as wanted (up to level 4 only one portal is open at a time).
	static Portal StartWithPortal(int visits, bool monster, int level = 2, int seed = 0)
	{
		for (int i = seed; i < seed + 10; i++) {
			Assert.True(Play.StartAt(level, visits, i));
			Assert.True(Play.Until(() => OpenPortal() != null, 90));
			if ((OpenPortal().enemyType != EnemyCommon.EnemyTypes.NONE) == monster)
				return OpenPortal();
		}
		throw new Exception("No such portal opened first.");
	}

	// The hero walks to the middle of the open portal's room and goes in with Use; toCorridor is the chance
	// that a portal leads to the corridor (Autosave keeps it), else it leads to the forest.
	static void Enter(Portal portal, float toCorridor)
	{
		Assert.True(Play.WalkTo(portal.CurrentLocationID, House.Rooms[portal.CurrentLocationID].GetRoomLength() / 2f));
		Corridor.portalToCorridorProbability = toCorridor;
		// A press the hero's latch takes (a button let go while the hero was held) is pressed again.
		for (int i = 0; i < 3 && World.gameState == World.States.HOUSE; i++) {
			Assert.True(Play.Until(() => Play.Ready() && portal.noMonsters, 10));
			Host.Press("Use");
			Play.Until(() => World.gameState != World.States.HOUSE, 2);
		}
	}

	[Theory]
	[InlineData(1f, World.States.CORRIDOR)]
	[InlineData(0f, World.States.FOREST)]
	public void EnteringAPortalLeadsToTheCorridorOrTheForest(float toCorridor, World.States location)
	{
		Enter(StartWithPortal(1, false), toCorridor);
		Assert.True(Play.Until(() => World.gameState == location, 10));
		Assert.True(Logged("Location is " + location));
	}

	[Fact]
	public void TheCorridorIsEvilOnceMideraHasComeAndWearsDownTheHerosSanity()
	{
		Enter(StartWithPortal(8, false), 1f);
		Assert.True(Play.Until(() => World.gameState == World.States.CORRIDOR && World.IsInputEnabled, 10));
		Assert.True(House.dreamNumber >= Midera.appearsAfterVisitHomeCount);
		Assert.True(Logged("EVIL_CORRIDOR started."));
		float sanity = World.hero.Insanity;
		Host.Axis("Horizontal", 1, 10);
		Host.Run(10);
		Assert.True(World.hero.Insanity > sanity);
	}

	// The hero walks into the room of an open portal and mends its light there (holding Action; held up
	// on the way, the hero tries again), which closes the portal.
	static bool Mend(Portal portal)
	{
		int room = portal.CurrentLocationID;
		if (!Play.WalkTo(room, House.Rooms[room].GetRoomLength() / 2f, 60))
			return false;
		for (int i = 0; i < 3 && House.Rooms[room].LightState != Room.LightStates.ON; i++) {
			Assert.True(Play.Until(() => Play.Ready() && portal.noMonsters, 10));
			Host.Hold("Action", 3.5f);
			Play.Until(() => House.Rooms[room].LightState == Room.LightStates.ON, 4);
		}
		return House.Rooms[room].LightState == Room.LightStates.ON;
	}

	[Fact]
	public void AnEnemyFromAPortalSearchesAndCatchesTheHero()
	{
		// After one visit home only the invalid is unlocked. It wanders, going for the hero now and then: a night
		// that dawns before it comes is begun again.
		float clock = 0f;
		bool caught = false;
		for (int i = 0; i < 3 && !caught; i++) {
			StartWithPortal(1, true, 2, i * 10);
			Play.Until(() => {
				caught = World.hero.State == Hero.States.WAKE_UP;
				if (caught || World.gameState != World.States.HOUSE)
					return true;
				clock = House.dawnTimeReversed;
				return false;
			}, 300);
		}
		Assert.True(caught);
		Assert.True(Logged("INVALID_0 started to seek hero."));
		Assert.True(Logged("INVALID_0 caught the hero."));
		Assert.True(House.dawnTimeReversed < clock - 0.15f || Logged("Hero has fallen asleep again."));
	}

	[Fact]
	public void AnEnemyLetsTheHeroBeFromTheDawnOn()
	{
		// A night that dawns before the invalid comes is begun again.
		for (int i = 0; i < 3 && !Logged("INVALID_0 started to seek hero."); i++) {
			StartWithPortal(1, true, 2, i * 10);
			Play.Until(() => Logged("INVALID_0 started to seek hero.") || World.gameState != World.States.HOUSE, 300);
		}
		Assert.Equal(World.States.HOUSE, World.gameState);
		Play.Command("dawn");
		int catches = Count("caught the hero.");
		// The diary of the dawn is left open a while.
		Assert.True(Play.Until(() => World.gameState == World.States.DIARY, 20));
		Host.Run(30);
		Assert.Equal(catches, Count("caught the hero."));
		Assert.Equal(1f, House.dawnTimeReversed);
	}

	// The light of the hero's room goes off by the hero's own switch. Facing a closed door in reach, Action opens
	// the door instead: a press that did not do it is tried again facing the other way.
	static void LightOff()
	{
		for (int i = 0; i < 10 && House.Rooms[World.hero.CurrentLocationID].LightState == Room.LightStates.ON; i++) {
			Assert.True(Play.Until(Play.Ready, 30));
			if (i % 2 == 1) {
				Host.Axis("Horizontal", -World.hero.Direction, 0.01f);
				Host.Frames(2);
			}
			Host.Press("Action");
			Host.Frames(2);
		}
		Assert.NotEqual(Room.LightStates.ON, House.Rooms[World.hero.CurrentLocationID].LightState);
	}

	[Fact]
	public void APoltergeistBallRollsAtTheHeroAndBursts()
	{
		Assert.True(Play.StartAt(2, 3));
		// Late enough in the night that the bump's loss of time in a dark room does not put the hero to
		// sleep, before the house's own poltergeists begin.
		Assert.True(Play.Until(() => House.dawnTimeReversed > -House.poltergeistEffectInDarkRoom / 100f + 0.01f, 60));
		LightOff();
		// The count of poltergeists the hero has put out (its 1st and 10th are achievements).
		int bumps = PoltergeistBase.forceCount;
		Command("ptg 2", () => PoltergeistCommon.poltergeists.Count == 1);
		Assert.True(Play.Until(() => PoltergeistBase.forceCount == bumps + 1, 20));
		Assert.True(Play.Until(() => PoltergeistCommon.poltergeists.Count == 0, 10));
		// A ball that finishes fading out under the in-game menu sleeps, and comes back after it.
		Command("ptg 2", () => PoltergeistCommon.poltergeists.Count == 1);
		PoltergeistBase ball = PoltergeistCommon.poltergeists[0];
		Assert.True(Play.Until(() => ball.stateAction == PoltergeistBase.Behaviours.DISAPPEAR, 30));
		Host.Press("Main Menu");
		Assert.True(Play.Until(() => World.gameState == World.States.MAIN_MENU && ball.stateAction != PoltergeistBase.Behaviours.DISAPPEAR, 10));
		Assert.True(Host.Click("Continue"));
		Assert.True(Play.Until(() => ball.visibility > 0f, 10));
	}

	[Fact]
	public void TheGirlShowsHerFaceToTheHeroWhoStaysByHer()
	{
		// She comes from the third visit home; no monster is about.
		StartWithPortal(3, false);
		Assert.True(Play.Until(() => House.Dashenka != null, 120));
		Dashenka girl = House.Dashenka;
		Host.Frames(2);
		Assert.True(Play.WalkTo(girl.CurrentLocationID, girl.XPos - House.Rooms[girl.CurrentLocationID].WorldPositionX));
		Achievements.ResetAchievements();
		bool achieved;
		// Driven away by the light before her face (a broken one mended), she is no achievement.
		LightOff();
		Assert.True(Play.Until(() => Logged("DASHENKA switched on WATCH."), 10));
		for (int i = 0; i < 5 && House.Rooms[World.hero.CurrentLocationID].LightState != Room.LightStates.ON; i++) {
			Assert.True(Play.Until(Play.Ready, 30));
			Host.Hold("Action", 3.5f);
			Play.Until(() => House.Rooms[World.hero.CurrentLocationID].LightState == Room.LightStates.ON, 4);
		}
		Assert.True(Play.Until(() => girl.visibility == 0f, 5));
		Host.Frame();
		Achievements.steam.Stats.GetAchievement("DASHENKA", out achieved);
		Assert.False(achieved);
		LightOff();
		Assert.True(Play.Until(() => Logged("DASHENKA switched on FACE."), 30));
		Assert.True(Play.Until(() => Logged("DASHENKA switched on SLEEP."), 10));
		Achievements.steam.Stats.GetAchievement("DASHENKA", out achieved);
		Assert.True(achieved);
	}

	[Fact]
	public void ADreamBeginsAndEnds()
	{
		Assert.True(Play.StartAt(2, 3));
		Command("dream 3", () => Play.Until(() => World.gameState == World.States.DREAM, 2));
		Assert.True(Logged("Play dream PHRENOLOGY."));
		// The console holds the dream for as long as it is open, and the dream goes on after it.
		Host.Key(KeyCode.BackQuote);
		Host.Run(60f);
		Host.Key(KeyCode.BackQuote);
		Host.Frames(2);
		Assert.False(Logged("DREAM finished."));
		Assert.True(Play.Until(() => Logged("DREAM finished."), 60));
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE, 10));
		Assert.True(Logged("Stop DREAM."));
	}

	[Fact]
	public void ADreamCutShortWithUseStillCountsAsSeen()
	{
		Assert.True(Play.StartAt(2, 3));
		Command("dream 5", () => Play.Until(() => World.gameState == World.States.DREAM, 2));
		Assert.True(Play.Until(() => !ScreenDarken.IsStarted, 5));
		Host.Press("Use");
		Assert.True(Play.Until(() => Logged("DREAM did NOT finished."), 2));
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE, 10));
		Assert.False(Logged("DREAM finished."));
		// A new game has seen no dream before.
		Assert.Equal(1, Dream.seenCount);
	}

	[Fact]
	public void ADreamInTheForestComesBackToTheForest()
	{
		Enter(StartWithPortal(1, false), 0f);
		Assert.True(Play.Until(() => World.gameState == World.States.FOREST && !ScreenDarken.IsStarted, 10));
		Host.Key(KeyCode.BackQuote);
		Host.Frames(2);
		Host.Type("dream 2\n");
		Assert.True(Play.Until(() => World.gameState == World.States.DREAM && !ScreenDarken.IsStarted, 5));
		Host.Press("Use");
		Assert.True(Play.Until(() => World.gameState == World.States.FOREST && !ScreenDarken.IsStarted, 10));
		Assert.True(Forest.FOREST_GAME_OBJECT != null);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void APressInTheForestMovesTheHeroOneRowDeeper()
	{
		Enter(StartWithPortal(1, false), 0f);
		Assert.True(Play.Until(() => World.gameState == World.States.FOREST && World.IsInputEnabled && !ScreenDarken.IsStarted, 10));
		// To and fro some steps from the girl of the next row, pressing Up now and then, until a passage between
		// the trees lets the hero in.
		int row = Forest.ACTIVE_LAYER;
		Transform girl = Forest.FOREST_GAME_OBJECT.transform.Find("Level" + (row == 1 ? 6 : row - 1)).Find("girl(Clone)");
		int side = 1;
		Assert.True(Play.Until(() => {
			float away = World.hero.XPos - girl.position.x;
			side = away > 6f ? -1 : away < -6f ? 1 : Mathf.Abs(away) < 3f ? (away > 0f ? 1 : -1) : side;
			Host.Axis("Horizontal", side, 0.2f);
			Host.Run(0.2f);
			if (Mathf.Abs(away) <= 6f)
				Host.Axis("Vertical", 1, 0.3f);
			Host.Run(0.3f);
			return Forest.ACTIVE_LAYER != row;
		}, 60));
		Assert.True(Play.Until(() => World.IN_CENTER, 5));
		Assert.Equal(row == 1 ? 6 : row - 1, Forest.ACTIVE_LAYER);
		// She flies away, and back on the row before she does not come again.
		Assert.True(Logged("Play single sound 'bird_fly_away'."));
		Host.Axis("Horizontal", 1, 1.5f);
		Host.Run(1.5f);
		Host.Axis("Vertical", -1, 0.1f);
		Assert.True(Play.Until(() => Forest.ACTIVE_LAYER == row && World.IN_CENTER, 5));
		Host.Axis("Horizontal", 1, 2f);
		Host.Run(3.5f);
		Assert.Equal(0f, girl.GetComponent<Visibility>().visibility);
		Assert.Empty(Host.Errors);
	}

	// Back from a dream the hero speaks of it, or has nothing to say (the phrase grows rarer with each dream), and
	// goes on at once.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void BackFromACorridorDreamDoorTheNextDoorOpensAtOnce(bool speaks)
	{
		// Every door of the corridor a dream door.
		Portal portal = StartWithPortal(1, false);
		World.settings["corridorDreamProbability"] = World.settings["doorDreamProbability"] = "100";
		Corridor.Init();
		Enter(portal, 1f);
		Assert.True(Play.Until(() => World.gameState == World.States.CORRIDOR && World.IsInputEnabled && !ScreenDarken.IsStarted, 10));
		// Right to a door, pressing Use on the way.
		Assert.True(Play.Until(() => {
			Host.Axis("Horizontal", 1, 0.3f);
			Host.Run(0.3f);
			Host.Press("Use");
			return World.gameState != World.States.CORRIDOR;
		}, 60));
		Assert.True(Play.Until(() => World.gameState == World.States.DREAM && !ScreenDarken.IsStarted, 5));
		Hero.IsTalkingEnabled = speaks;
		try {
			Host.Press("Use");
			Assert.True(Play.Until(() => World.gameState == World.States.CORRIDOR && Logged("Event AFTER_DREAM has occured."), 10));
			Assert.True(Play.Until(() => World.IsInputEnabled && !Hero.IsTalking, 15));
			Assert.Equal(speaks, Logged("Hero is speaking phrase 'replic_after_dream"));
		} finally {
			Hero.IsTalkingEnabled = true;
		}
		// At the door the hero stands at, one press.
		Host.Press("Use");
		Assert.True(Play.Until(() => World.gameState != World.States.CORRIDOR, 1));
	}

	[Fact]
	public void SeeingEveryDreamUnlocksTheirAchievement()
	{
		Assert.True(Play.StartAt(2, 3));
		Sounds.addDreamInMusicBox();
		Achievements.ResetAchievements();
		bool achieved = false;
		for (int i = 0; i < Dream.dreamsCount; i++) {
			Assert.False(achieved);
			// What a dream door of the corridor does: a dream of those not seen yet.
			Assert.True(Play.Until(Play.Ready, 30));
			ScreenDarken.DarkenScreen(ScreenDarken.Actions.BEGIN_DREAM);
			Assert.True(Play.Until(() => World.gameState == World.States.DREAM && !ScreenDarken.IsStarted, 5));
			// Use cuts a dream short once it takes input, else it ends by itself.
			Host.Press("Use");
			Assert.True(Play.Until(() => World.gameState == World.States.HOUSE, 60));
			Achievements.steam.Stats.GetAchievement("DREAM_ALL", out achieved);
		}
		Assert.True(achieved);
	}

	// An enemy of that type made where the hero stands, as a portal makes it (PortalCommon.SetPortals,
	// Portal.UpdateSpawnMonster).
	static EnemyBase Spawn(string name, float localX, string searchTime = null)
	{
		Dictionary<string, string> args = new Dictionary<string, string>();
		World.ReadFile("enemies/" + name, args);
		if (searchTime != null)
			args["searchTime"] = searchTime;
		House.AddModel(name, name == "twin" ? "Personage/Hero/HeroPrefab" : name == "ghost" ? "Personage/Ghost/GhostPrefab" : "Personage/Invalid/InvalidPrefab");
		int room = World.hero.CurrentLocationID;
		return EnemyCommon.Create(EnemyCommon.enemyTypes[name], room, House.Rooms[room].WorldPositionX + localX, args);
	}

	[Theory]
	[InlineData("invalid")]
	[InlineData("ghost")]
	[InlineData("twin")]
	public void EnemiesTreatTheHeroTheyFindEachInTheirWay(string name)
	{
		Assert.True(Play.StartAt(2, 1));
		// Autosave keeps the evil twin's chance; at 0 the twin is the good one.
		EnemyCommon.evilProbabilityCurrent = 0f;
		int room = World.hero.CurrentLocationID;
		float clock = House.dawnTimeReversed;
		EnemyBase enemy = Spawn(name, 0.3f);
		if (name == "twin") {
			Assert.True(Play.Until(() => Logged("swaps places with the hero"), 20));
			Assert.True(Play.Until(() => enemy == null && !World.hero.IsTwinChanging, 10));
			Assert.Equal(0.3f, World.hero.XPos - House.Rooms[room].WorldPositionX, 2);
			return;
		}
		Assert.True(Play.Until(() => enemy.behaviour == EnemyBase.Behaviours.BH_CHECK, 20));
		Assert.True(World.hero.IsSearching);
		Assert.True(Play.Until(() => enemy.behaviour == EnemyBase.Behaviours.BH_DIRECT_FOLLOW, 20));
		Assert.True(Play.Until(() => Logged("caught the hero"), 30));
		if (name == "ghost") {
			// Thrown into the next room, behind a shut door.
			Assert.NotEqual(room, World.hero.CurrentLocationID);
			Room to = House.Rooms[World.hero.CurrentLocationID];
			Assert.True(to.left_room == room ? !to.IsLeftDoorOpen : !House.Rooms[room].IsLeftDoorOpen);
		} else {
			Assert.Equal(Hero.States.WAKE_UP, World.hero.State);
			Assert.True(House.dawnTimeReversed < clock);
		}
	}

	[Fact]
	public void AHeroWhoRunsFromASearchIsFollowed()
	{
		Assert.True(Play.StartAt(12, 1));
		int room = World.hero.CurrentLocationID;
		EnemyBase enemy = Spawn("invalid", 0.3f, "40");
		Assert.True(Play.Until(() => enemy.behaviour == EnemyBase.Behaviours.BH_CHECK, 20));
		// Two rooms on, the hero is followed, and searched for again from the room before.
		int far = Enumerable.Range(0, House.Rooms.Count).First(r => PathFinding.GetRoute(House.Rooms, room, r).Count == 3);
		List<EnemyBase.Behaviours> seen = new List<EnemyBase.Behaviours>();
		Assert.True(Play.Until(() => {
			Play.WalkTo(far, House.Rooms[far].GetRoomLength() / 2f, 1f / 30);
			if (seen.Count == 0 || seen[seen.Count - 1] != enemy.behaviour)
				seen.Add(enemy.behaviour);
			return enemy.behaviour == EnemyBase.Behaviours.BH_CHECK && enemy.CurrentLocationID != room;
		}, 60));
		Assert.DoesNotContain(EnemyBase.Behaviours.BH_IDLE, seen);
	}

	[Fact]
	public void AGhostThrowsAHeroWhoTookTheLadderOnceOffIt()
	{
		// A ladder up to a room the ghost can throw the hero out of (one with a room beside it), on a night where no
		// phrase holds the hero as the search ends.
		Assert.True(Play.StartAt(12, 1, 3));
		Predicate<int> throwable = r => r != -1 && PathFinding.GetUpTracePoints(House.Rooms, r).Count >= 2;
		int room = Enumerable.Range(0, House.Rooms.Count).First(i => House.Rooms[i].upper_rooms.Any(r => throwable(r)));
		float stairs = House.Rooms[room].GetStairsXPosByArrayID(Array.FindIndex(House.Rooms[room].upper_rooms, throwable));
		Assert.True(Play.WalkTo(room, stairs));
		EnemyBase ghost = Spawn("ghost", stairs);
		Assert.True(Play.Until(() => ghost.behaviour == EnemyBase.Behaviours.BH_CHECK, 20));
		// Up the ladder as the search ends.
		Assert.True(Play.Until(() => ghost.behaviour != EnemyBase.Behaviours.BH_CHECK, 10));
		Host.Axis("Vertical", 1, 0.1f);
		Assert.True(Play.Until(() => Logged("caught the hero"), 30));
		int caughtIn = ghost.CurrentLocationID;
		Assert.True(Play.Until(() => World.hero.State == Hero.States.NORMAL, 10));
		Host.Run(3);
		Assert.Contains(World.hero.CurrentLocationID, new[] { House.Rooms[caughtIn].left_room, House.Rooms[caughtIn].right_room });
	}

	[Fact]
	public void AHiddenHeroIsNotFoundAndTheEnemyGoesAway()
	{
		// A big house, so that some room has a place to hide from the start.
		Assert.True(Play.StartAt(12, 6));
		int room = -1;
		float spot = 0f;
		foreach (int r in Enumerable.Range(0, House.Rooms.Count).OrderBy(r => PathFinding.GetRoute(House.Rooms, 0, r).Count)) {
			if (!House.Rooms[r].has_interior_objects)
				continue;
			foreach (RoomCommon.InteriorObject place in RoomCommon.GetPropertiesByID(r).InteriorObjects.Values) {
				if (place.RequiredStage <= House.Rooms[r].stage && room == -1) {
					room = r;
					spot = (place.MinPosX + place.MaxPosX) / 2f;
				}
			}
		}
		Assert.NotEqual(-1, room);
		Assert.True(Play.WalkTo(room, spot));
		LightOff();
		Assert.True(Play.Until(Play.Ready, 30));
		Host.Press("Use");
		Assert.True(Play.Until(() => World.hero.IsHiding, 5));
		EnemyBase enemy = Spawn("invalid", 0.5f);
		string name = enemy.name.ToUpper();
		Assert.True(Play.Until(() => Logged(name + " has not found the hero."), 30));
		Assert.True(World.hero.HidAfterSearch);
		Assert.Equal(EnemyBase.Behaviours.BH_LEAVE, enemy.behaviour);
		Assert.False(Logged(name + " caught the hero"));
	}

	[Fact]
	public void APortalClosesWhenTheLightOfItsRoomIsMended()
	{
		// Opening, the portal broke the light of its room in a lightning's flash.
		Portal portal = StartWithPortal(1, false);
		int room = portal.CurrentLocationID;
		Assert.Equal(Room.LightStates.BROKEN, House.Rooms[room].LightState);
		Assert.True(Logged("CAMERA switched on FLASH."));
		// Its plane follows the portal camera in one mesh.
		MeshFilter plane = GameObject.Find(portal.name + "_plane").GetComponent<MeshFilter>();
		Mesh mesh = plane.mesh;
		Host.Frame();
		Assert.Same(mesh, plane.mesh);
		Assert.True(Mend(portal));
		Assert.True(Logged(portal.name.ToUpper() + " was closed."));
		Assert.Equal(Portal.States.RESTORE, portal.states);
		Assert.Equal(-1, World.hero.CurrentPortalID);
		// Closing a portal the hero has seen is rewarded.
		bool achieved;
		Achievements.steam.Stats.GetAchievement("PORTAL_LIGHTED", out achieved);
		Assert.True(achieved);
		// With no portal open, the other broken lights are off again.
		Assert.DoesNotContain(House.Rooms, r => r.LightState == Room.LightStates.BROKEN);
	}

	[Theory]
	[InlineData(2)]
	[InlineData(3)]
	public void TheUnlockTableDecidesWhatAVisitHomeBrings(int visits)
	{
		Assert.True(Play.StartAt(2, visits));
		Assert.Equal(World.gameVariables["dashenka"] <= visits, House.girlDashenkaAvailable);
		Assert.Equal(World.gameVariables["box_man"] <= visits, House.Models.ContainsKey("box_man"));
		Assert.Equal(World.gameVariables["leaves_branches_ball_big"] <= visits, PoltergeistCommon.schedule.ContainsKey("leaves_branches_ball_big"));
		// A portal brings an unlocked enemy, or none.
		foreach (Portal portal in PortalCommon.portalsArray)
			Assert.True(portal.enemyType == EnemyCommon.EnemyTypes.NONE || World.enemyDistricts.Any(d => d.Value <= visits && EnemyCommon.enemyTypes[d.Key] == portal.enemyType));
	}

	[Fact]
	public void PoltergeistsKeepAPauseBetweenThem()
	{
		// Every poltergeist is unlocked after eight visits home, and from level 3 on they come more
		// often; no monster is about to hold the hero (one portal at a time up to level 4). Their times are
		// drawn, and portals about to change hold them back: a night that ends with fewer than two is begun again.
		// The house times of the frames in which poltergeists occur (each frame's check lets every one
		// that is due then occur).
		List<float> times = new List<float>();
		for (int i = 0; i < 3 && times.Count < 2; i++) {
			StartWithPortal(8, false, 4);
			times.Clear();
			int seen = Regex.Matches(log.ToString(), "Poltergeist [A-Z_0-9]+ has occured").Count;
			Play.Until(() => {
				int count = Regex.Matches(log.ToString(), "Poltergeist [A-Z_0-9]+ has occured").Count;
				if (count > seen)
					times.Add(House.levelTime);
				seen = count;
				return times.Count >= 3 || World.gameState != World.States.HOUSE;
			}, 200);
		}
		Assert.True(times.Count >= 2, string.Join(", ", times));
		for (int i = 1; i < times.Count; i++)
			Assert.True(times[i] - times[i - 1] > PoltergeistCommon.poltergeistsInterval, string.Join(", ", times));
	}

	[Fact]
	public void AStaticPoltergeistLeavesAStillHeroAndIsBumpedByAWalkingOne()
	{
		// At home, which poltergeists haunt from the third visit on, with half of its night gone.
		Assert.True(Play.StartAt(1, 3));
		House.dawnTimeReversed = 0.5f;
		// It shows on the side the hero does not face, given room there: the hero turns about if not.
		Action turn = () => {
			Play.Until(Play.Ready, 30);
			Host.Axis("Horizontal", -World.hero.Direction, 0.01f);
			Host.Frames(2);
		};
		Command("ptg 3", () => PoltergeistCommon.poltergeists.Count == 1, turn);
		Assert.True(Play.Until(() => Logged("Poltergeist BOX_MAN disappeared."), 20));
		Assert.False(Logged("Hero bumped into"));
		Command("ptg 3", () => PoltergeistCommon.poltergeists.Count == 1, turn);
		PoltergeistBase box = PoltergeistCommon.poltergeists.Single();
		int changes = Count("Time before the dawn has changed");
		Play.WalkTo(box.CurrentLocationID, box.XPos - House.Rooms[box.CurrentLocationID].WorldPositionX, 10);
		Assert.True(Logged("Hero bumped into BOX_MAN in room " + box.CurrentLocationID + "."));
		// The night clock moves by the poltergeist's effect.
		Assert.Equal(changes + 1, Count("Time before the dawn has changed"));
	}
}

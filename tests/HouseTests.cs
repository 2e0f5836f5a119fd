// The house as the player plays it: a new game's level, walking, ladders, lights, doors, the clock, hiding, the
// night clock's dawn and sleep; then the rules they rest on (the builder, the route, the lights, the settings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class HouseTests : LoggedTests
{
	static Hero Hero { get { return World.hero; } }
	static Room HeroRoom { get { return House.Rooms[World.hero.CurrentLocationID]; } }

	// The level has started and its first timed events (the wake-up, its movie and phrase) are over.
	static void Settle()
	{
		Assert.True(Play.Until(() => Play.Ready() && House.levelTime > 8f, 60));
	}

	// One press of a button once the hero takes input, repeated until done holds.
	static bool PressUntil(string button, Func<bool> done, float seconds = 10)
	{
		return Play.Until(() => {
			if (done())
				return true;
			if (Play.Ready()) {
				Host.Press(button);
				Host.Frames(2);
			}
			return done();
		}, seconds);
	}

	[Fact]
	public void WalkingThroughADoorwayEntersTheNextRoom()
	{
		Assert.True(Play.StartAt(1, 1));
		Settle();
		int from = Enumerable.Range(0, House.Rooms.Count).First(i => House.Rooms[i].right_room != -1);
		Room left = House.Rooms[from];
		int next = left.right_room;
		Assert.True(Play.WalkTo(from, left.GetRoomLength() - 1f));
		Assert.True(Play.Until(() => {
			if (Play.Ready())
				Host.Axis("Horizontal", 1, 0.01f);
			return Hero.CurrentLocationID == next;
		}, 30));
		Assert.InRange(Hero.XPos, House.Rooms[next].WorldPositionX, House.Rooms[next].WorldPositionX + 0.2f);
		// Back to the left the same way.
		Assert.True(Play.Until(() => {
			if (Play.Ready())
				Host.Axis("Horizontal", -1, 0.01f);
			return Hero.CurrentLocationID == from;
		}, 30));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ClimbingALadderReachesTheNextFloor()
	{
		Assert.True(Play.StartAt(1, 1));
		Settle();
		int room = Enumerable.Range(0, House.Rooms.Count).First(i => House.Rooms[i].upper_rooms.Any(r => r != -1));
		int slot = Array.FindIndex(House.Rooms[room].upper_rooms, r => r != -1);
		int upper = House.Rooms[room].upper_rooms[slot];
		Assert.True(Play.WalkTo(room, House.Rooms[room].GetStairsXPosByArrayID(slot)));
		float y = Hero.YPos;
		Assert.True(Play.Until(() => {
			if (Play.Ready())
				Host.Axis("Vertical", 1, 0.01f);
			return Hero.State == Hero.States.CLIMB_LADDER;
		}, 10));
		Assert.True(Play.Until(() => Hero.State == Hero.States.NORMAL, 10));
		Assert.Equal(upper, Hero.CurrentLocationID);
		Assert.Equal(y + 2.5f, Hero.YPos, 3);
		Assert.Equal(House.Rooms[room].WorldPositionX + House.Rooms[room].GetStairsXPosByArrayID(slot), Hero.XPos, 3);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheRoomLightGoesOffAndOnWithAction()
	{
		Assert.True(Play.StartAt(1, 1));
		Settle();
		int room = Hero.CurrentLocationID;
		Assert.Equal(Room.LightStates.ON, HeroRoom.LightState);
		Assert.True(PressUntil("Action", () => HeroRoom.LightState == Room.LightStates.OFF));
		Assert.True(Logged("Light in room " + room + " is OFF."));
		// The tutorial hint for a dark room shows at the bottom.
		Assert.True(Play.Until(() => Play.Shows("turn on the light"), 5));
		float clock = House.dawnTimeReversed;
		Assert.True(PressUntil("Action", () => HeroRoom.LightState == Room.LightStates.ON));
		// The hero's own switch moves the night clock by the level's effect.
		Assert.True(House.dawnTimeReversed - clock >= House.lightTurnOnPoltergeistEffect / 100f);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ABrokenLightIsRepairedWhileActionIsHeldAndLosesProgressOnRelease()
	{
		Assert.True(Play.StartAt(1, 1));
		Settle();
		Play.Command("break");
		Room room = HeroRoom;
		Assert.Equal(Room.LightStates.BROKEN, room.LightState);
		Assert.True(Play.Until(Play.Ready, 10));
		Host.Hold("Action", 1f);
		Host.Run(0.9f);
		Assert.InRange(room.light_level, 10f, 99f);
		Assert.NotNull(Hero.heroObject);
		Host.Run(0.3f);
		Assert.Equal(0f, room.light_level);
		Assert.True(Hero.heroObject == null);
		Assert.Equal(Room.LightStates.BROKEN, room.LightState);
		Host.Hold("Action", 5f);
		Assert.True(Play.Until(() => room.LightState == Room.LightStates.ON, 6));
		Assert.True(Logged("Hero repaired the light in room " + Hero.CurrentLocationID + "."));
		Assert.Empty(Host.Errors);
	}

	// Frames for seconds; false when the hero was not free in one of them.
	static bool RunFree(float seconds)
	{
		bool free = true;
		for (int i = 0; i < Math.Round(seconds * 30); i++) {
			Host.Frame();
			free &= Play.Ready();
		}
		return free;
	}

	// The hero walks to x in room and steps to the door on side; false when it was not free all the while.
	static bool ToDoor(int room, float x, int side)
	{
		Assert.True(Play.WalkTo(room, x));
		Host.Axis("Horizontal", side, 0.5f);
		return RunFree(0.6f);
	}

	// The hold over and the hero free, it lets go of the door (one press and its release).
	static void LetGo()
	{
		Host.Run(3f);
		Assert.True(Play.Until(Play.Ready, 30));
		Host.Press("Action");
		Host.Frames(3);
	}

	[Fact]
	public void APuzzleDoorOpensWhileActionIsHeld()
	{
		Assert.True(Play.StartAt(2, 1));
		Settle();
		int door = Enumerable.Range(0, House.Rooms.Count).First(i => !House.Rooms[i].IsLeftDoorOpen);
		int left = House.Rooms[door].left_room;
		// The door is approached from the side the hero can reach without it.
		List<int> route = PathFinding.GetRoute(House.Rooms, Hero.CurrentLocationID, left);
		bool fromRight = route.Count > 1 && route[route.Count - 2] == door;
		int room = fromRight ? door : left, side = fromRight ? -1 : 1;
		float x = fromRight ? 1.2f : House.Rooms[left].GetRoomLength() - 1.2f;
		// Held a moment the door gains, let go it loses it all; held on it opens. A try that something else broke
		// into (a portal's lightning, a phrase, an enemy: the hero was not free) tells nothing: the door is let go,
		// as a player lets go, and the try is made again.
		for (int i = 0; ; i++) {
			Assert.True(i < 5);
			bool free = ToDoor(room, x, side);
			Host.Hold("Action", 0.6f);
			free &= RunFree(0.5f);
			float gained = House.Rooms[door].power_level;
			free &= RunFree(0.3f);
			if (free) {
				Assert.InRange(gained, 5f, 99f);
				break;
			}
			LetGo();
		}
		Assert.Equal(0f, House.Rooms[door].power_level);
		Assert.False(House.Rooms[door].IsLeftDoorOpen);
		for (int i = 0; !House.Rooms[door].IsLeftDoorOpen; i++) {
			Assert.True(i < 5);
			bool free = ToDoor(room, x, side);
			Host.Hold("Action", 3f);
			// Held for 3 s by a free hero, it opens within 4.
			Assert.True(Play.Until(() => House.Rooms[door].IsLeftDoorOpen || !Play.Ready(), 4) || !free);
			if (!House.Rooms[door].IsLeftDoorOpen)
				LetGo();
		}
		Assert.True(Logged("Hero opened the door of room " + door + "."));
		int beyond = fromRight ? left : door;
		Assert.True(Play.Until(() => {
			if (Play.Ready())
				Host.Axis("Horizontal", side, 0.01f);
			return Hero.CurrentLocationID == beyond;
		}, 20));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void WindingTheClockGivesTheNightABonus()
	{
		Assert.True(Play.StartAt(1, 1));
		Settle();
		// On the first visit home the last room holds a clock and is lit.
		int room = House.Rooms.Count - 1;
		Assert.NotNull(House.Rooms[room].clock.clock_instance);
		Assert.True(Play.WalkTo(room, RoomCommon.GetPropertiesByID(room).ClockObjectXPos));
		Assert.True(PressUntil("Use", () => Hero.ClockWindUp != null));
		Assert.True(Logged("Hero winded up the CLOCK."));
		Assert.Equal(1, TimeEvent.eventCounts["clock_wind_up"].count);
		Assert.False(House.Rooms[room].interior_objects.ContainsKey("clock"));
		float clock = House.dawnTimeReversed;
		Assert.True(Play.Until(() => Hero.ClockWindUp == null, 5));
		// The bonus the clock drew when it was placed, with the night's own course meanwhile.
		float bonus = House.Rooms[room].clock.clock_arrow_move_start_value / 100f;
		Assert.InRange(bonus, House.clockTimeBonusMin / 100f, House.clockTimeBonusMax / 100f);
		Assert.InRange(House.dawnTimeReversed - clock, bonus, bonus + 0.01f);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheHeroHidesAndComesOut()
	{
		Assert.True(Play.StartAt(2, 1));
		Settle();
		// The first room of a dream house has a table to hide under, in the dark.
		string table = RoomCommon.GetPropertiesByID(0).InteriorObjects.Keys.First();
		RoomCommon.InteriorObject hide = RoomCommon.GetPropertiesByID(0).InteriorObjects[table];
		Assert.True(Play.WalkTo(0, (hide.MinPosX + hide.MaxPosX) / 2f));
		Assert.True(PressUntil("Action", () => House.Rooms[0].LightState != Room.LightStates.ON));
		Assert.True(PressUntil("Use", () => Hero.State == Hero.States.HIDE, 5));
		Assert.True(Logged("Hero hid IN in room 0."));
		// The hums to hide to are two of the four, drawn without repeats; a set drawn whole holds each file once.
		Assert.Equal(2, Sounds.audioSets["hide_hum"].Select(a => a.name).Distinct().Count());
		string meet = "ph_3_enemy_meet_hero_" + World.buildVersion;
		Assert.Equal(Enumerable.Range(1, 5).Select(i => meet + "_" + i), Sounds.audioSets[meet].Select(a => a.name).OrderBy(n => n));
		Assert.Equal(Room.LightStates.OFF, House.Rooms[0].LightState);
		Assert.Equal(House.levelTimeSpeedHide, House.levelTimeSpeed);
		Host.Press("Use");
		Assert.True(Play.Until(() => Hero.State == Hero.States.NORMAL, 5));
		Assert.True(Logged("Hero hid OUT in room 0."));
		Assert.Equal(House.levelTimeSpeedUsual, House.levelTimeSpeed);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TheFrontDoorOpensForTheNightAndLeadsThroughTheForestToADreamHouse()
	{
		// On the visit home that Midera comes at, the last one the timeline has a house drawn for (a new game
		// draws it: begun again until it is the third).
		for (int seed = 0; seed < 20; seed++)
			if (Play.StartAt(1, 3, seed) && Midera.appearsAfterVisitHomeCount == 3)
				break;
		Assert.Equal(3, Midera.appearsAfterVisitHomeCount);
		Assert.True(Play.Until(() => House.Rooms[HouseBuilder.finalDoorRoom].final_door_state == 1, 60));
		Assert.True(Play.WalkTo(HouseBuilder.finalDoorRoom, 1f));
		// Pushing on at the door: the hero speaks of it (once each time the hero comes to it), then goes out.
		Assert.True(Play.Until(() => {
			if (Play.Ready())
				Host.Axis("Horizontal", -1, 0.01f);
			return World.gameState != World.States.HOUSE;
		}, 60));
		Assert.True(Play.Until(() => World.gameState == World.States.FOREST, 10));
		// Right to the lit house (back left if it stands left of the start: a forest's houses lie within 100 of
		// it), and in with Use: the timeline walks from home to the dream house.
		Assert.True(Play.Until(() => World.IsInputEnabled && !ScreenDarken.IsStarted, 10));
		// Up tapped where no passage is takes the hero nowhere, and the press at the house below still counts.
		int row = Forest.ACTIVE_LAYER;
		Host.Axis("Horizontal", 1, 1f);
		Host.Run(1f);
		Host.Axis("Vertical", 1, 0.01f);
		Host.Frames(2);
		Assert.Equal(row, Forest.ACTIVE_LAYER);
		int side = 1;
		Assert.True(Play.Until(() => {
			side = World.hero.XPos > 110 ? -1 : side;
			Host.Axis("Horizontal", side, 0.01f);
			return Forest.NEAR_HOUSE;
		}, 300));
		Host.Press("Use");
		Assert.True(Play.Until(() => World.gameState == World.States.TIMELINE, 10));
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE && World.hero.State == Hero.States.WAKE_UP, 30));
		Assert.NotEqual(1, House.level);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void DawnInADreamHouseLeadsHomeThroughTheDiaryAndTheTimeline()
	{
		Assert.True(Play.StartAt(2, 1));
		Play.Command("dawn");
		Assert.True(Logged("Hero survived to sunrise."));
		Assert.Equal(1f, House.dawnTimeReversed);
		Assert.Equal(World.States.DAWN, World.gameState);
		Assert.True(Play.Until(() => World.gameState == World.States.DIARY, 20));
		// The diary page is turned away with a key.
		int frame = 0;
		Assert.True(Play.Until(() => {
			if (World.gameState == World.States.DIARY && ++frame % 15 == 0)
				Host.Press("Action");
			return World.gameState == World.States.TIMELINE;
		}, 20));
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE && House.level == 1, 30));
		Assert.True(Logged("Level 1 started."));
		Assert.Equal(2, House.dreamNumber);
		Assert.Equal(1, House.deathsCount);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void FallingAsleepRestartsTheLevelWithARoomFewer()
	{
		Assert.True(Play.StartAt(2, 1));
		int rooms = House.Rooms.Count;
		// Begun in a room whose broken light flickers, during a phrase: its end lets play go on behind the timeline,
		// where the house is gone.
		Play.Command("break");
		Assert.True(TimeEvent.PlayPhrase("dead_wake"));
		Assert.True(Play.Until(() => World.gameCamera.isOnTarget, 5));
		// What an enemy's catch costs the night; at the start of a dream house it is all of it.
		House.DreamTime(House.enemyCaughtHeroEffect);
		Assert.True(Logged("Hero has fallen asleep again."));
		Assert.Equal(HUD.ViewTypes.NOTHING, House.hud.viewState);
		Assert.True(Play.Until(() => World.gameState == World.States.TIMELINE, 5));
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE && Play.Ready(), 30));
		Assert.True(Logged("Restart level 2."));
		Assert.Equal(2, House.level);
		// A room fewer is asked of the builder, which may place fewer still within its attempts.
		Assert.True(Logged("Rooms count reduced to " + (rooms - 1) + "."));
		Assert.InRange(House.Rooms.Count, 1, rooms - 1);
		Assert.Equal(0f, House.dawnTimeReversed, 1);
		Assert.Empty(Host.Errors);
	}

	// Rooms joined by a doorway or a ladder.
	static IEnumerable<int> Neighbours(List<Room> rooms, int i)
	{
		return new[] { rooms[i].left_room, rooms[i].right_room }.Concat(rooms[i].upper_rooms).Concat(rooms[i].lower_rooms).Where(r => r != -1);
	}

	[Fact]
	public void TheHouseBuilderJoinsRoomsByItsRules()
	{
		Assert.True(Play.StartAt(2, 1));
		foreach (int seed in new[] { 1, 42, 1000 }) {
			foreach (int firstRoomType in new[] { 1, 2 }) {
				List<Room> rooms = HouseBuilder.BuildHouse(firstRoomType, 14, 2, seed);
				Assert.InRange(rooms.Count, 2, 14);
				Assert.Equal(firstRoomType == 1 ? "s1" : "b3", rooms[0].interior_name);
				// The first room only grows sideways.
				Assert.True(rooms[0].upper_rooms.Concat(rooms[0].lower_rooms).All(r => r == -1));
				for (int i = 0; i < rooms.Count; i++) {
					Room room = rooms[i];
					Assert.InRange(room.WorldPositionX, -15f, 15f - room.GetRoomLength());
					Assert.InRange(room.floor, -2, 7);
					Assert.DoesNotContain(rooms, other => other != room && other.floor == room.floor && other.WorldPositionX < room.WorldPositionX + room.GetRoomLength() && room.WorldPositionX < other.WorldPositionX + other.GetRoomLength());
					if (room.right_room != -1) {
						Room right = rooms[room.right_room];
						Assert.Equal(i, right.left_room);
						Assert.Equal(room.floor, right.floor);
						Assert.Equal(room.WorldPositionX + room.GetRoomLength(), right.WorldPositionX);
					}
					for (int slot = 0; slot < room.upper_rooms.Length; slot++) {
						if (room.upper_rooms[slot] == -1)
							continue;
						Room upper = rooms[room.upper_rooms[slot]];
						int other = Array.IndexOf(upper.lower_rooms, i);
						Assert.Equal(room.floor + 1, upper.floor);
						// Both ends of a ladder stand at one x.
						Assert.Equal(room.WorldPositionX + room.GetStairsXPosByArrayID(slot), upper.WorldPositionX + upper.GetStairsXPosByArrayID(other));
					}
				}
				Assert.Equal(Math.Min(2, rooms.Count(r => r.left_room != -1)), rooms.Count(r => !r.IsLeftDoorOpen));
				Assert.DoesNotContain(rooms, r => !r.IsLeftDoorOpen && r.left_room == -1);
				// The exit door is at the left end of the first room's floor.
				Assert.Equal(0, rooms[HouseBuilder.finalDoorRoom].final_door_state);
				Assert.Equal(-1, rooms[HouseBuilder.finalDoorRoom].left_room);
				Assert.Equal(0, rooms[HouseBuilder.finalDoorRoom].floor);
				// The same seed builds the same house.
				List<Room> again = HouseBuilder.BuildHouse(firstRoomType, 14, 2, seed);
				Assert.Equal(rooms.Select(r => r.WorldPositionX + "/" + r.floor + "/" + r.size), again.Select(r => r.WorldPositionX + "/" + r.floor + "/" + r.size));
			}
		}
	}

	[Fact]
	public void TheRouteBetweenRoomsIsAShortestChainOfJoinedRooms()
	{
		Assert.True(Play.StartAt(2, 1));
		List<Room> rooms = HouseBuilder.BuildHouse(2, 14, 0, 7);
		for (int start = 0; start < rooms.Count; start++) {
			// Breadth-first distances from start.
			int[] distance = Enumerable.Repeat(-1, rooms.Count).ToArray();
			Queue<int> queue = new Queue<int>(new[] { start });
			distance[start] = 0;
			while (queue.Count > 0) {
				int room = queue.Dequeue();
				foreach (int next in Neighbours(rooms, room).Where(n => distance[n] == -1)) {
					distance[next] = distance[room] + 1;
					queue.Enqueue(next);
				}
			}
			for (int finish = 0; finish < rooms.Count; finish++) {
				List<int> route = PathFinding.GetRoute(rooms, start, finish);
				Assert.Equal(start, route[0]);
				Assert.Equal(finish, route[route.Count - 1]);
				Assert.Equal(distance[finish], route.Count - 1);
				for (int i = 1; i < route.Count; i++)
					Assert.Contains(route[i], Neighbours(rooms, route[i - 1]));
			}
		}
		// A room cut off from the others has no route.
		int last = rooms.Count - 1;
		foreach (Room room in rooms) {
			if (room.left_room == last) room.left_room = -1;
			if (room.right_room == last) room.right_room = -1;
			for (int i = 0; i < room.upper_rooms.Length; i++) {
				if (room.upper_rooms[i] == last) room.upper_rooms[i] = -1;
				if (room.lower_rooms[i] == last) room.lower_rooms[i] = -1;
			}
		}
		Assert.Null(PathFinding.GetRoute(rooms, 0, last));
		// A standing point beyond the rooms to the right of it is taken to the left, into its own room, whichever
		// side the draw tries first (the house the point is in, as its callers give it).
		House.Rooms = rooms = HouseBuilder.BuildHouse(2, 14, 0, 4);
		Room wide = rooms.First(r => r.left_room != -1 && r.right_room != -1 && rooms[r.right_room].right_room == -1 && rooms[r.right_room].GetRoomLength() + 1f < r.GetRoomLength());
		float beyond = rooms[wide.right_room].GetRoomLength() + 0.3f;
		for (int i = 0; i < 8; i++) {
			HouseBuilder.RoomPoint point = PathFinding.GetPointForEnemyIntoBrick(rooms, new HouseBuilder.RoomPoint(rooms.IndexOf(wide), wide.GetRoomLength() - 0.2f), beyond, 0.1f);
			Assert.Equal(rooms.IndexOf(wide), point.roomID);
			Assert.Equal(wide.GetRoomLength() - 0.2f - beyond, point.localX, 3);
		}
	}

	[Fact]
	public void LightChangesMoveTheNightClockOnlyWhenTheHeroTurnsALightOn()
	{
		Assert.True(Play.StartAt(1, 1));
		Settle();
		int room = Hero.CurrentLocationID;
		Room lit = House.Rooms[room];
		float effect = House.lightTurnOnPoltergeistEffect / 100f;
		Assert.NotEqual(0f, effect);
		float clock = House.dawnTimeReversed;
		RoomLight.SetLightToRoom(room, Room.LightStates.UNDEFINED, false, true);
		Assert.Equal(Room.LightStates.OFF, lit.LightState);
		Assert.Equal(clock, House.dawnTimeReversed);
		RoomLight.SetLightToRoom(room, Room.LightStates.UNDEFINED, false, true);
		Assert.Equal(Room.LightStates.ON, lit.LightState);
		Assert.Equal(clock + effect, House.dawnTimeReversed, 4);
		// Setting the state it has already changes nothing.
		RoomLight.SetLightToRoom(room, Room.LightStates.ON, false, true);
		Assert.Equal(clock + effect, House.dawnTimeReversed, 4);
		// A light turned on by the house itself, or in vacation mode, costs nothing.
		RoomLight.SetLightToRoom(room, Room.LightStates.OFF);
		RoomLight.SetLightToRoom(room, Room.LightStates.ON);
		RoomLight.wasAlwaysLight = true;
		RoomLight.SetLightToRoom(room, Room.LightStates.OFF, false, true);
		RoomLight.SetLightToRoom(room, Room.LightStates.ON, false, true);
		RoomLight.wasAlwaysLight = false;
		Assert.Equal(clock + effect, House.dawnTimeReversed, 4);
		// A broken light starts its repair from nothing; breaking it again keeps the progress made.
		RoomLight.BreakRoomLight(room, Sounds.audioSource2);
		Assert.Equal(Room.LightStates.BROKEN, lit.LightState);
		Assert.Equal(0f, lit.light_level);
		Assert.False(RoomLight.RepairLightThatIsBroken(room, 60f));
		RoomLight.BreakRoomLight(room, Sounds.audioSource2);
		Assert.Equal(60f, lit.light_level);
		// A finished repair turns the light on as the hero's own switch does.
		Assert.True(RoomLight.RepairLightThatIsBroken(room, 50f));
		Assert.Equal(Room.LightStates.ON, lit.LightState);
		Assert.Equal(clock + 2 * effect, House.dawnTimeReversed, 4);
	}

	[Fact]
	public void RestartsTakeARoomAwayDownToTheLevelsMinimum()
	{
		Assert.True(Play.StartAt(2, 1));
		int min = Convert.ToInt32(World.IfUnknown(World.settings, "roomsMinCount2", "roomsMinCountDefault"));
		// Each restart asks the builder for a room fewer, never fewer than the minimum; the builder may place fewer
		// still within its attempts. The last restart begins at the minimum.
		for (bool atMin = false; !atMin; ) {
			int count = House.Rooms.Count;
			atMin = count <= min;
			// What the timeline does after the hero fell asleep.
			World.UnloadLocation(true);
			House.Restart(true);
			Assert.True(Play.Until(() => World.gameState == World.States.HOUSE, 5));
			int asked = Math.Max(count - 1, min);
			Assert.InRange(House.Rooms.Count, 1, asked);
			Assert.True(atMin || Logged("Rooms count reduced to " + asked + "."));
		}
		Assert.False(Logged("Rooms count reduced to " + (min - 1) + "."));
	}

	[Fact]
	public void PerLevelSettingsFallBackToTheDefaultKey()
	{
		Play.Boot();
		Play.BehindGate();
		Dictionary<string, string> settings = World.settings;
		Assert.Equal(settings["levelTimeSpeedUsual1"], World.IfUnknown(settings, "levelTimeSpeedUsual1", "levelTimeSpeedUsualDefault"));
		Assert.Equal(settings["levelTimeSpeedUsualDefault"], World.IfUnknown(settings, "levelTimeSpeedUsual2", "levelTimeSpeedUsualDefault"));
		// A fallback serves only when the default key is missing too.
		Dictionary<string, string> dict = new Dictionary<string, string> { { "keyDefault", "default" } };
		Assert.Equal("default", World.IfUnknown(dict, "key2", "keyDefault", "fallback"));
		Assert.Equal("fallback", World.IfUnknown(dict, "other2", "otherDefault", "fallback"));
		Assert.Equal(string.Empty, World.IfUnknown(settings, "loadLevelFile2", string.Empty, string.Empty));
		Assert.Throws<KeyNotFoundException>(() => World.IfUnknown(dict, "other2", "otherDefault"));
	}
}

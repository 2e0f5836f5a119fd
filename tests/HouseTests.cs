// The house as the player plays it: a new game's level, walking, ladders, lights, doors, the clock, hiding, the
// night clock's dawn and sleep; then the rules they rest on (the builder, the route, the lights, the settings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class HouseTests : IDisposable
{
	readonly TextWriter output = System.Console.Out;
	readonly StringWriter log = new StringWriter();

	public HouseTests()
	{
		// The game's log (Debug.Log) goes to standard output.
		System.Console.SetOut(log);
	}

	public void Dispose()
	{
		System.Console.SetOut(output);
	}

	bool Logged(string text)
	{
		return log.ToString().Contains(text);
	}

	static Hero Hero { get { return World.hero; } }
	static Room HeroRoom { get { return House.Rooms[World.hero.CurrentLocationID]; } }

	// The level has started and its first timed events (the wake-up, its movie and phrase) are over.
	static void Settle()
	{
		Assert.True(Play.Until(() => Play.Ready() && House.ࡑ > 8f, 60));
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
		int from = Enumerable.Range(0, House.Rooms.Count).First(i => House.Rooms[i].RightChildID != -1);
		Room left = House.Rooms[from];
		int next = left.RightChildID;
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
		Assert.NotNull(Hero.WakeUpObject);
		Host.Run(0.3f);
		Assert.Equal(0f, room.light_level);
		Assert.True(Hero.WakeUpObject == null);
		Assert.Equal(Room.LightStates.BROKEN, room.LightState);
		Host.Hold("Action", 5f);
		Assert.True(Play.Until(() => room.LightState == Room.LightStates.ON, 6));
		Assert.True(Logged("Hero repaired the light in room " + Hero.CurrentLocationID + "."));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void APuzzleDoorOpensWhileActionIsHeld()
	{
		Assert.True(Play.StartAt(2, 1));
		Settle();
		int door = Enumerable.Range(0, House.Rooms.Count).First(i => !House.Rooms[i].IsLeftDoorOpen);
		int left = House.Rooms[door].LeftChildID;
		// The door is approached from the side the hero can reach without it.
		List<int> route = PathFinding.GetRoute(House.Rooms, Hero.CurrentLocationID, left);
		bool fromRight = route.Count > 1 && route[route.Count - 2] == door;
		int room = fromRight ? door : left, side = fromRight ? -1 : 1;
		Assert.True(Play.WalkTo(room, fromRight ? 1.2f : House.Rooms[left].GetRoomLength() - 1.2f));
		Host.Axis("Horizontal", side, 0.5f);
		Host.Run(0.6f);
		Host.Hold("Action", 0.6f);
		Host.Run(0.5f);
		Assert.InRange(House.Rooms[door].power_level, 5f, 99f);
		Host.Run(0.3f);
		Assert.Equal(0f, House.Rooms[door].power_level);
		Assert.False(House.Rooms[door].IsLeftDoorOpen);
		Host.Hold("Action", 3f);
		Assert.True(Play.Until(() => House.Rooms[door].IsLeftDoorOpen, 4));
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
		Assert.True(House.dawnTimeReversed - clock >= House.clockTimeBonusMin / 100f);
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
		Assert.Equal(Room.LightStates.OFF, House.Rooms[0].LightState);
		Assert.Equal(House.levelTimeSpeedHide, House.levelTimeSpeed);
		Host.Press("Use");
		Assert.True(Play.Until(() => Hero.State == Hero.States.NORMAL, 5));
		Assert.True(Logged("Hero hid OUT in room 0."));
		Assert.Equal(House.levelTimeSpeedUsual, House.levelTimeSpeed);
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
		// What an enemy's catch costs the night; at the start of a dream house it is all of it.
		House.DreamTime(House.enemyCaughtHeroEffect);
		Assert.True(Logged("Hero has fallen asleep again."));
		Assert.Equal(HUD.ViewTypes.NOTHING, House.BackgroundObject.viewState);
		Assert.True(Play.Until(() => World.gameState == World.States.TIMELINE, 5));
		Assert.True(Play.Until(() => World.gameState == World.States.HOUSE && Play.Ready(), 30));
		Assert.True(Logged("Restart level 2."));
		Assert.Equal(2, House.level);
		Assert.Equal(rooms - 1, House.Rooms.Count);
		Assert.Equal(0f, House.dawnTimeReversed, 1);
		Assert.Empty(Host.Errors);
	}
}

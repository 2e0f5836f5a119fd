using System;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// The closed (puzzle) doors of the current house. A door belongs to the room on its right: it
/// is that room's left doorway. Its openness is kept in the room's power_level (0 closed, 100
/// open) and IsLeftDoorOpen; the door models are "door_right_N" and "door_left_N" (HouseBuilder).
/// </summary>
public class RoomDoor
{
	// Chance that a door the hero opens is a transfer door: once the hero is away it closes
	// another doorway instead (levels where House.playerAtHome is set, "transfer_doors").
	public static float transferDoorProbability;

	private static List<Room> doorRooms;
	private static List<int> openDoors;
	private static int transferDoor = -1;

	/// <summary>
	/// Adds value (percent) to the opening of the left door of a room while the hero holds
	/// "Action". Returns the door (room index) while it is opening, -1 when there is nothing to
	/// open or the door has just opened. The hero zeroes the progress when the button is released.
	/// </summary>
	public static int OpenPuzzleDoor(int roomIndex, float value)
	{
		Room room = House.Rooms[roomIndex];

		if (room.IsLeftDoorOpen || room.left_room == -1)
		{
			return -1;
		}

		Hero hero = World.hero;
		Sounds.Audio sound = Sounds.sounds["repair_door"];
		if (sound.audioClip != null && hero.Audio.clip != sound.audioClip)
		{
			Sounds.play(hero.Audio, sound, false, true, -1f, true);
		}

		room.power_level += value;
		if (room.power_level < 100f)
		{
			return roomIndex;
		}

		hero.Audio.clip = null;
		hero.Audio.loop = false;
		World.logger.WriteLine("Hero opened the door of room " + roomIndex.ToString(World.invariantCultureInfo) + ".");
		SetDoorOpen(roomIndex, true);

		if (House.playerAtHome && Random.value < transferDoorProbability)
		{
			transferDoor = roomIndex;
			UpdateVariables();
		}

		return -1;
	}

	/// <summary>
	/// Opens or closes the left door of a room, with its models and sound. Rooms without a left
	/// neighbour have no door.
	/// </summary>
	public static void SetDoorOpen(int roomIndex, bool open)
	{
		Room room = House.Rooms[roomIndex];

		if (room.left_room == -1 || room.IsLeftDoorOpen == open)
		{
			return;
		}

		room.IsLeftDoorOpen = open;
		room.power_level = open ? 100f : 0f;

		string index = roomIndex.ToString(World.invariantCultureInfo);
		if (open)
		{
			UnityEngine.Object.Destroy(HouseBuilder.doorsRoot.Find("door_right_" + index).gameObject);
			UnityEngine.Object.Destroy(HouseBuilder.doorsRoot.Find("door_left_" + index).gameObject);
			Sounds.play(Sounds.audioSource2, Sounds.getRandomSound("door_open", null, null), -1f, true);
			World.logger.WriteLine("Door of room " + index + " was opened.");
		}
		else
		{
			HouseBuilder.CreateClosedDoor(House.Rooms, roomIndex);
			Sounds.play(Sounds.audioSource2, Sounds.getRandomSound("door_close", null, null), -1f, true);
			World.logger.WriteLine("Door of room " + index + " was closed.");
		}
	}

	/// <summary>
	/// A portal opening in a room shuts each doorway of that room with the given probability.
	/// </summary>
	public static void UpdateRooms(List<Room> rooms, int roomIndex, float probability)
	{
		List<int> doors = new List<int>();

		if (rooms[roomIndex].left_room != -1)
		{
			doors.Add(roomIndex);
		}
		if (rooms[roomIndex].right_room != -1)
		{
			doors.Add(rooms[roomIndex].right_room);
		}

		foreach (int door in doors)
		{
			if (Random.value < probability)
			{
				SetDoorOpen(door, false);
			}
		}
	}

	/// <summary>
	/// Lists the open doorways of the current house.
	/// </summary>
	public static void UpdateVariables()
	{
		doorRooms = House.Rooms;
		openDoors = new List<int>();

		for (int i = 0; i < doorRooms.Count; i++)
		{
			if (doorRooms[i].left_room != -1 && doorRooms[i].IsLeftDoorOpen)
			{
				openDoors.Add(i);
			}
		}
	}

	/// <summary>
	/// Per frame in the house: a pending transfer door closes an open doorway away from the hero.
	/// </summary>
	public static void Update()
	{
		if (doorRooms != House.Rooms)
		{
			transferDoor = -1;
			UpdateVariables();
		}

		if (transferDoor == -1)
		{
			return;
		}

		int heroRoom = World.hero.CurrentLocationID;
		List<int> candidates = new List<int>();
		foreach (int door in openDoors)
		{
			if (door != transferDoor && door != heroRoom && doorRooms[door].left_room != heroRoom && doorRooms[door].IsLeftDoorOpen)
			{
				candidates.Add(door);
			}
		}

		if (candidates.Count > 0)
		{
			int target = candidates[Random.Range(0, candidates.Count)];
			World.logger.WriteLine("Door of room " + transferDoor.ToString(World.invariantCultureInfo) + " was transferred to room " + target.ToString(World.invariantCultureInfo) + ".");
			SetDoorOpen(target, false);
		}
		transferDoor = -1;
	}
}

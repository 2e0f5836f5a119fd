using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Catalogue of the interior types the rooms are built from (Settings/rooms), keyed by the
/// interior name a Room draws: s1, b3, us2, ub1, as1... It also holds the level's table of
/// starting light states (the file the settings' roomsLightFile names).
/// </summary>
public class RoomCommon
{
	public enum Stages
	{
		LOW,
		MEDIUM,
		HIGH,
		FULL
	}

	public class LightSource
	{
		public float range;
		public Color color;
		public float intensity;	// a broken light keeps half of it
		public string shadows;	// no, hard or soft
	}

	public class InteriorObject
	{
		public Stages RequiredStage;
		// Reach of the object, measured from the room's left edge.
		public float MinPosX;
		public float MaxPosX;
		// "stand" or "sit": the hide pose.
		public string PoseType;
		// Selection highlight prefab, House/Selection/<name>.
		public string SelectionName;
	}

	public class Poltergeist
	{
		// Empty when the interior has no animated poltergeist.
		public string TypeID = string.Empty;
		public Stages MinStageToOpen;
		public float MinPosX;
		public float MaxPosX;
	}

	public class Properties
	{
		// A reusable plain room: it stays in the interior pool and gets no furniture, so it never
		// grows and has no delayed light (IsMurmur).
		public bool IsReusable;
		public bool IsMurmur;
		public bool canDashenkaAppear;
		// Clock position: x from the room's left edge, and z.
		public float ClockObjectXPos;
		public float ClockObjectZPos;
		public Dictionary<Stages, float> DelayedLightTimes;
		public Dictionary<string, InteriorObject> InteriorObjects;
		public Poltergeist Poltergeist;
		public LightSource[] LightSources;

		// The number of light sources.
		public int LightCount { get { return LightSources.Length; } }
	}

	public static Dictionary<string, Properties> interiors;

	private static Dictionary<string, float> lightStates;
	private static bool lightStatesPending;

	/// <summary>
	/// Reads Settings/rooms. Must run at boot, before the first house is built.
	/// </summary>
	public static void Init()
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		World.ReadFile("rooms", data);

		interiors = new Dictionary<string, Properties>();
		foreach (string key in data["interiors"].Split(','))
		{
			Properties properties = new Properties();
			properties.IsReusable = Convert.ToBoolean(data[key + "_reusable"]);
			properties.IsMurmur = Convert.ToBoolean(data[key + "_murmur"]);
			properties.canDashenkaAppear = Convert.ToBoolean(data[key + "_dashenka"]);
			properties.ClockObjectXPos = Convert.ToSingle(data[key + "_clock_x"], World.invariantCultureInfo);
			properties.ClockObjectZPos = Convert.ToSingle(data[key + "_clock_z"], World.invariantCultureInfo);

			properties.DelayedLightTimes = new Dictionary<Stages, float>();
			properties.DelayedLightTimes[Stages.LOW] = Convert.ToSingle(data[key + "_delay_low"], World.invariantCultureInfo);
			properties.DelayedLightTimes[Stages.MEDIUM] = Convert.ToSingle(data[key + "_delay_medium"], World.invariantCultureInfo);

			properties.LightSources = new LightSource[Convert.ToInt32(data[key + "_lights"], World.invariantCultureInfo)];
			for (int i = 0; i < properties.LightSources.Length; i++)
			{
				string light = key + "_light" + i.ToString(World.invariantCultureInfo);
				properties.LightSources[i] = new LightSource();
				properties.LightSources[i].range = Convert.ToSingle(data[light + "_range"], World.invariantCultureInfo);
				properties.LightSources[i].color = Parsing.ParseStringToColor(data[light + "_color"]);
				properties.LightSources[i].intensity = Convert.ToSingle(data[light + "_intensity"], World.invariantCultureInfo);
				properties.LightSources[i].shadows = data[light + "_shadows"];
			}

			properties.InteriorObjects = new Dictionary<string, InteriorObject>();
			string objects;
			if (data.TryGetValue(key + "_objects", out objects))
			{
				foreach (string name in objects.Split(','))
				{
					string prefix = key + "_" + name;
					InteriorObject interiorObject = new InteriorObject();
					interiorObject.RequiredStage = (Stages)Enum.Parse(typeof(Stages), data[prefix + "_stage"]);
					interiorObject.MinPosX = Convert.ToSingle(data[prefix + "_min"], World.invariantCultureInfo);
					interiorObject.MaxPosX = Convert.ToSingle(data[prefix + "_max"], World.invariantCultureInfo);
					interiorObject.PoseType = data[prefix + "_pose"];
					interiorObject.SelectionName = data[prefix + "_selection"];
					properties.InteriorObjects[name] = interiorObject;
				}
			}

			properties.Poltergeist = new Poltergeist();
			string type;
			if (data.TryGetValue(key + "_poltergeist", out type))
			{
				properties.Poltergeist.TypeID = type;
				properties.Poltergeist.MinStageToOpen = (Stages)Enum.Parse(typeof(Stages), data[key + "_poltergeist_stage"]);
				properties.Poltergeist.MinPosX = Convert.ToSingle(data[key + "_poltergeist_min"], World.invariantCultureInfo);
				properties.Poltergeist.MaxPosX = Convert.ToSingle(data[key + "_poltergeist_max"], World.invariantCultureInfo);
			}

			interiors[key] = properties;
		}

		World.logger.WriteLine("Read ROOMS settings: " + interiors.Count.ToString(World.invariantCultureInfo) + " interiors.");
	}

	/// <summary>
	/// Reads the level's table of starting light states: weights light_on, light_off and
	/// light_broken. The next house built draws each room's light from it.
	/// </summary>
	public static void SetRoomLightStates(string file)
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		if (!World.ReadFile(file, data))
		{
			World.logger.WriteLine("There is no room light states file '" + file + "'.");
			return;
		}

		lightStates = new Dictionary<string, float>();
		lightStates[Room.LightStates.ON.ToString()] = Convert.ToSingle(data["light_on"], World.invariantCultureInfo);
		lightStates[Room.LightStates.OFF.ToString()] = Convert.ToSingle(data["light_off"], World.invariantCultureInfo);
		lightStates[Room.LightStates.BROKEN.ToString()] = Convert.ToSingle(data["light_broken"], World.invariantCultureInfo);
		lightStatesPending = true;
	}

	/// <summary>
	/// Properties of the interior of room roomId of the current house. The house builder asks for
	/// its first room before it creates any light, so the first look-up after a new light table
	/// is where the rooms of the new house get their starting light.
	/// </summary>
	public static Properties GetPropertiesByID(int roomId)
	{
		if (lightStatesPending)
		{
			lightStatesPending = false;
			foreach (Room room in House.Rooms)
			{
				room.LightState = (Room.LightStates)Enum.Parse(typeof(Room.LightStates), Parsing.AccumulateProbabilityString(lightStates));
				room.light_level = (room.LightState == Room.LightStates.BROKEN) ? 0f : 100f;
			}
		}
		return interiors[House.Rooms[roomId].interior_name];
	}
}

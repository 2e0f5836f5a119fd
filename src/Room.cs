/*
 * Models one room of the house: its place on the grid, links to its neighbours, the interior it
 * shows, and its light, poltergeist and clock state. A room is built either fresh, drawing an
 * interior from the shared pool, or from a save string, and both paths end in Initialize. The name
 * helpers turn floor, size, attic flag, neighbour links and interior_type into resource keys.
 * CreateInterior must run before AdvanceStage, which reveals the next furniture stage. CreateClock
 * builds the clock, and AddClockSelection registers its highlight in interior_objects so
 * HighlightInteriorObject can fade it. Most settings come from the static House, RoomCommon, World
 * and Sounds classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Room
{
	/// <summary>
	/// A new room starts as BROKEN. Initialize reads this state to seed light_level.
	/// </summary>
	public enum LightStates
	{
		UNDEFINED,
		ON,
		OFF,
		BROKEN
	}

	/// <summary>
	/// This is a struct stored by value in interior_objects. To change one of its fields, write the
	/// whole entry back. Its instance and visibility are references, so calls made on them through
	/// a copy still reach the live objects.
	/// </summary>
	public struct ActiveInteriorObject
	{
		public GameObject instance;

		public Visibility visibility;

		public string identifier;

		public float volume;

		/// <summary>
		/// Use state of the object; the clock's is created by AddClockSelection.
		/// </summary>
		public InteriorObjectState State;
	}

	public class InteriorObjectState
	{
		/// <summary>
		/// Starts true for each new state object. IsCanUse starts false.
		/// </summary>
		public bool CollisionObject = true;

		public bool IsCanUse;
	}

	public struct InteriorStageObjects
	{
		/// <summary>
		/// CreateInterior fills this with the MEDIUM, HIGH and FULL entries. AdvanceStage indexes
		/// it by the new stage.
		/// </summary>
		public Dictionary<RoomCommon.Stages, GameObject> object_variations;

		/// <summary>
		/// Only MEDIUM and HIGH get entries, added by AddStageVisibility. FULL has no Visibility of
		/// its own.
		/// </summary>
		public Dictionary<RoomCommon.Stages, Visibility> object_visibilities;

		public GameObject interior_dynamic;

		public Visibility interior_dynamic_visibility;
	}

	public struct PoltergeistObjects
	{
		public GameObject animated_object;

		public GameObject static_object;

		public Visibility animated_visibility;

		public Visibility static_visibility;

		/// <summary>
		/// SetPoltergeistActive only acts when this matches its animated argument. Initialize
		/// resets the struct, so this starts false.
		/// </summary>
		public bool animated;
	}

	public struct Clock
	{
		public GameObject clock_instance;

		public GameObject clock_selected;

		public GameObject clock_hour_hand;

		public GameObject clock_minute_hand;

		public Visibility clock_visibility;

		public Visibility hour_visibility;

		public Visibility minute_visibility;

		/// <summary>
		/// CreateClock sets this to a random value between House.clockTimeBonusMin and
		/// House.clockTimeBonusMax.
		/// </summary>
		public float clock_arrow_move_start_value;

		/// <summary>
		/// 1 or -1 as the clock faces (ClockWindUp turns the hands by it); CreateClock places it facing 1.
		/// </summary>
		public int _Placement;
	}

	public RoomCommon.Stages stage = RoomCommon.Stages.LOW;

	public float WorldPositionX;

	public int floor;

	public int size;

	public int left_room;

	public int right_room;

	/// <summary>
	/// Holds one slot per ceiling section: 2 for a small room (size 0) and 3 otherwise. Each slot
	/// is a room index, or -1 for no link. lower_rooms has the same length, and GetConnectedRooms
	/// relies on that.
	/// </summary>
	public int[] upper_rooms;

	public int[] lower_rooms;

	public bool attic;

	public int state;

	/// <summary>
	/// Stays -1 until a constructor or PickInterior sets it. GetInteriorKey and the name helpers
	/// append it as text.
	/// </summary>
	public int interior_type = -1;

	public LightStates LightState = LightStates.BROKEN;

	public bool IsLeftDoorOpen = true;

	/// <summary>
	/// Unity layer given to the furniture, dynamic objects and clock that this room instantiates.
	/// </summary>
	public int layer;

	public int final_door_state = -1;

	public int lower_index = -1;

	/// <summary>
	/// Parent transform for the clock and its selection copy. It must be set before CreateClock
	/// runs.
	/// </summary>
	public Transform root;

	public string interior_name;

	public Light[] lights;

	public Transform[] points;

	public GameObject wall_object;

	public GameObject light_off_object;

	public GameObject light_on_object;

	public float light_level;

	public float light_probability;

	public float power_level;

	public float timer;

	public List<string> floor_sounds;

	public float daylight;

	public bool has_interior_objects;

	public bool has_poltergeist;

	public bool poltergeist_activated;

	public bool visible = true;

	public bool reachable = true;

	public float event_time;

	public Clock clock;

	/// <summary>
	/// Key/value pairs read from the save string. A repeated key keeps its last value.
	/// </summary>
	public Dictionary<string, string> properties;

	public Dictionary<string, ActiveInteriorObject> interior_objects;

	public InteriorStageObjects stage_objects;

	public int ParentID = -1;

	public PoltergeistObjects poltergeist;

	public bool marked;

	/// <summary>
	/// Index of the portal open in this room, -1 for none.
	/// </summary>
	public int portalIndex = -1;

	/// <summary>
	/// Interaction mode: the room may roll for a poltergeist; it ends on a roll and comes back when
	/// the hero leaves the room.
	/// </summary>
	public bool IsInteraction = true;

	/// <summary>
	/// A portal piece shown in this room, destroyed when the hero leaves it (null when none).
	/// </summary>
	public GameObject _CurrentPortalPart;

	/// <summary>
	/// The left wall has its socle when no doorway is cut in it (no left neighbour).
	/// </summary>
	public bool haveSocle
	{
		get { return left_room == -1; }
	}

	/// <summary>
	/// Builds a new room with no neighbours. Every link starts at -1 and is filled in later by
	/// whoever wires the house.
	/// </summary>
	public Room(int room_size, float position_x = 0f, int floor_index = 0, string name = "")
	{
		size = room_size;
		WorldPositionX = position_x;
		floor = floor_index;
		left_room = -1;
		right_room = -1;
		// A small room has two vertical slots and any other size has three. The wall, floor and
		// ceiling names depend on this count.
		if (size == 0)
		{
			upper_rooms = new int[2] { -1, -1 };
			lower_rooms = new int[2] { -1, -1 };
		}
		else
		{
			upper_rooms = new int[3] { -1, -1, -1 };
			lower_rooms = new int[3] { -1, -1, -1 };
		}
		// Rooms on floor 0 and above get a daylight of 0.1. Underground floors get 0.
		if (floor >= 0)
		{
			daylight = 0.1f;
		}
		else
		{
			daylight = 0f;
		}
		// With no name given, the room draws an interior from the pool. Otherwise it keeps the
		// name it was given.
		if (name == string.Empty)
		{
			PickInterior();
		}
		else
		{
			interior_name = name;
			// The type is the last character's numeric value, so "ub3" gives 3. A last character
			// that is not a digit gives -1.
			interior_type = (int)char.GetNumericValue(interior_name[interior_name.Length - 1]);
		}
		// When House.level is 1 the room starts with all furniture shown; otherwise it starts at the
		// lowest stage and is revealed later.
		if (House.level == 1)
		{
			stage = RoomCommon.Stages.FULL;
		}
		else
		{
			stage = RoomCommon.Stages.LOW;
		}
		properties = new Dictionary<string, string>();
		interior_objects = new Dictionary<string, ActiveInteriorObject>();
		Initialize();
	}

	/// <summary>
	/// Rebuilds a room from its save string, "fields#properties". The fields are comma-separated:
	/// x, floor, size, attic, state, left, right, then alternating upper and lower links. For a
	/// small room that is indexes 7 to 10, giving upper = [7], [9] and lower = [8], [10]. All
	/// numbers are parsed with World.invariantCultureInfo.
	/// </summary>
	public Room(string data)
	{
		string[] parts = data.Split('#');
		string fieldText = parts[0];
		string propertyText = parts[1];
		string[] fields = fieldText.Split(',');
		WorldPositionX = Convert.ToSingle(fields[0], World.invariantCultureInfo);
		floor = Convert.ToInt32(fields[1], World.invariantCultureInfo);
		size = Convert.ToInt32(fields[2], World.invariantCultureInfo);
		attic = Convert.ToBoolean(fields[3], World.invariantCultureInfo);
		state = Convert.ToInt32(fields[4], World.invariantCultureInfo);
		left_room = Convert.ToInt32(fields[5], World.invariantCultureInfo);
		right_room = Convert.ToInt32(fields[6], World.invariantCultureInfo);
		// For a large room the links come from indexes 7 to 12: upper is [7], [9], [11] and lower
		// is [8], [10], [12].
		if (size == 0)
		{
			upper_rooms = new int[2]
			{
				Convert.ToInt32(fields[7], World.invariantCultureInfo),
				Convert.ToInt32(fields[9], World.invariantCultureInfo)
			};
			lower_rooms = new int[2]
			{
				Convert.ToInt32(fields[8], World.invariantCultureInfo),
				Convert.ToInt32(fields[10], World.invariantCultureInfo)
			};
		}
		else
		{
			upper_rooms = new int[3]
			{
				Convert.ToInt32(fields[7], World.invariantCultureInfo),
				Convert.ToInt32(fields[9], World.invariantCultureInfo),
				Convert.ToInt32(fields[11], World.invariantCultureInfo)
			};
			lower_rooms = new int[3]
			{
				Convert.ToInt32(fields[8], World.invariantCultureInfo),
				Convert.ToInt32(fields[10], World.invariantCultureInfo),
				Convert.ToInt32(fields[12], World.invariantCultureInfo)
			};
		}
		if (floor >= 0)
		{
			daylight = 0.1f;
		}
		else
		{
			daylight = 0f;
		}
		string[] propertyEntries = propertyText.Split(';');
		properties = new Dictionary<string, string>();
		interior_objects = new Dictionary<string, ActiveInteriorObject>();
		// Entries are read as key;value pairs. Stopping at Length - 1 drops a final unpaired
		// entry, such as the empty string after a trailing ';'.
		for (int i = 0; i < propertyEntries.Length - 1; i += 2)
		{
			properties[propertyEntries[i]] = propertyEntries[i + 1];
			if (propertyEntries[i] == "interior_type")
			{
				// The saved value is one less than the type, so a stored 2 gives interior_type 3.
				interior_type = Convert.ToInt32(propertyEntries[i + 1], World.invariantCultureInfo) + 1;
			}
			if (propertyEntries[i] == "light_probability")
			{
				// The saved value is a percentage, so 40 becomes 0.4.
				light_probability = Convert.ToInt32(propertyEntries[i + 1], World.invariantCultureInfo) * 0.01f;
			}
		}
		// If the save had no interior_type, the room draws a fresh interior. Otherwise it rebuilds
		// the name from its key, such as "ub3".
		if (interior_type == -1)
		{
			PickInterior();
		}
		else
		{
			interior_name = GetInteriorKey();
		}
		if (House.level == 1)
		{
			stage = RoomCommon.Stages.FULL;
		}
		else
		{
			stage = RoomCommon.Stages.LOW;
		}
		interior_objects = new Dictionary<string, ActiveInteriorObject>();
		Initialize();
	}

	/// <summary>
	/// Shared setup for both constructors. It sets the interior and poltergeist flags, creates
	/// empty slots for every interior object, and loads the floor sounds. It also seeds the light
	/// and power levels and, with chance House.clockLevelBeginProbability, picks a random event time.
	/// </summary>
	private void Initialize()
	{
		// interior_name must be a key in RoomCommon.interiors, or this lookup throws.
		if (RoomCommon.interiors[interior_name].InteriorObjects.Count != 0)
		{
			has_interior_objects = true;
		}
		if (House.poltergeistsEnabled && RoomCommon.interiors[interior_name].Poltergeist.TypeID != string.Empty)
		{
			has_poltergeist = true;
		}
		// Clears any poltergeist objects. CreateInterior expects the static ones to be assigned
		// again before it uses them.
		poltergeist = default(PoltergeistObjects);
		AddInteriorObjects(interior_objects, interior_name);
		InitFloorSounds();
		// Neither constructor changes LightState or IsLeftDoorOpen before this runs, so their
		// defaults give 0 here and 100 on the next line.
		light_level = ((LightState == LightStates.BROKEN) ? 0f : 100f);
		power_level = ((!IsLeftDoorOpen) ? 0f : 100f);
		// When the roll fails, event_time keeps its default of 0.
		if (UnityEngine.Random.value <= House.clockLevelBeginProbability)
		{
			event_time = UnityEngine.Random.Range(House.clockAppearTimeMin, House.clockAppearTimeMax);
		}
	}

	/// <summary>
	/// Adds a default slot, with a null instance, for each object the interior defines. Keys
	/// already present are left untouched.
	/// </summary>
	private void AddInteriorObjects(Dictionary<string, ActiveInteriorObject> objects, string name)
	{
		foreach (KeyValuePair<string, RoomCommon.InteriorObject> pair in RoomCommon.interiors[name].InteriorObjects)
		{
			if (!objects.ContainsKey(pair.Key))
			{
				objects[pair.Key] = default(ActiveInteriorObject);
			}
		}
	}

	/// <summary>
	/// An attic flag wins over an underground floor, then "s" or "b" follows by size. For example,
	/// a large room on floor -1 with type 2 gives "ub2". PickInterior passes with_type false to get
	/// "ub" alone.
	/// </summary>
	public string GetInteriorKey(bool with_type = true)
	{
		string text = string.Empty;
		if (attic)
		{
			text += "a";
		}
		else if (floor < 0)
		{
			text += "u";
		}
		text = ((size == 0) ? (text + "s") : (text + "b"));
		if (with_type)
		{
			text += interior_type.ToString(World.invariantCultureInfo);
		}
		return text;
	}

	/// <summary>
	/// Draws an interior matching this room's key from the shared pool House.RoomTypes. When RoomCommon.interiors
	/// marks that interior's IsReusable as false, it is taken out of the pool, so no other room can draw
	/// it.
	/// </summary>
	public void PickInterior()
	{
		interior_name = Parsing.AccumulateProbabilityString(House.RoomTypes, GetInteriorKey(with_type: false));
		if (!RoomCommon.interiors[interior_name].IsReusable)
		{
			House.RoomTypes.Remove(interior_name);
		}
		// Reads the type from the last digit of the name that was drawn, as the name-based
		// constructor does.
		interior_type = (int)char.GetNumericValue(interior_name[interior_name.Length - 1]);
	}

	private void InitFloorSounds()
	{
		floor_sounds = new List<string>();
		floor_sounds.Add("snd_floor_squeak_1");
		floor_sounds.Add("snd_floor_squeak_2");
		floor_sounds.Add("snd_floor_squeak_3");
		floor_sounds.Add("snd_floor_squeak_4");
		floor_sounds.Add("snd_floor_squeak_5");
		floor_sounds.Add("snd_floor_squeak_6");
		floor_sounds.Add("snd_floor_squeak_7");
	}

	public Vector3 GetPosition()
	{
		// The Y value is the floor's base height, so negative floors sit below 0. Z is fixed at 3.
		return new Vector3(WorldPositionX, floor * HouseBuilder.FloorHeight, 3f);
	}

	public float GetRoomLength()
	{
		if (size == 0)
		{
			return HouseBuilder.SmallRoomWidth;
		}
		return HouseBuilder.LargeRoomWidth;
	}

	public float GetCenterX()
	{
		// Treats WorldPositionX as the room's left edge. A room at x = 10 with width 8 has its
		// centre at 14.
		return WorldPositionX + GetRoomLength() * 0.5f;
	}

	public float GetYMinPosition()
	{
		return floor * HouseBuilder.FloorHeight;
	}

	/// <summary>
	/// Chooses the small or large stairs table by size. The index must be in range for that table.
	/// </summary>
	public float GetStairsXPosByArrayID(int index)
	{
		if (size == 0)
		{
			return HouseBuilder.smallRoomStairsX[index];
		}
		return HouseBuilder.largeRoomStairsX[index];
	}

	public bool HasUpperRooms()
	{
		for (int i = 0; i < upper_rooms.Length; i++)
		{
			if (upper_rooms[i] != -1)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Gives left, then right, then for each slot its upper and lower links, skipping -1. A room
	/// that fills several slots appears once per slot.
	/// </summary>
	public List<int> GetConnectedRooms(bool sides = true, bool vertical = true)
	{
		List<int> list = new List<int>();
		if (sides)
		{
			if (left_room != -1)
			{
				list.Add(left_room);
			}
			if (right_room != -1)
			{
				list.Add(right_room);
			}
		}
		if (vertical)
		{
			for (int i = 0; i < upper_rooms.Length; i++)
			{
				if (upper_rooms[i] != -1)
				{
					list.Add(upper_rooms[i]);
				}
				if (lower_rooms[i] != -1)
				{
					list.Add(lower_rooms[i]);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Checks both the side and vertical links, using the defaults of GetConnectedRooms.
	/// </summary>
	public bool IsConnectedTo(int room)
	{
		List<int> list = GetConnectedRooms();
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] == room)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// For the listed interiors the light sits at the left edge. For all others it sits at the room
	/// centre.
	/// </summary>
	public float GetLightX()
	{
		if (interior_name == "s1" || interior_name == "s2" || interior_name == "s3" || interior_name == "b4" || interior_name == "s4" || interior_name == "ub2" || interior_name == "ub3")
		{
			return WorldPositionX;
		}
		return WorldPositionX + GetRoomLength() * 0.5f;
	}

	/// <summary>
	/// Returns true whenever the interior and stage qualify, even if the animated flag does not
	/// match and nothing changes. Returns false only when the interior or stage does not qualify.
	/// </summary>
	public bool SetPoltergeistActive(bool active, bool animated = false)
	{
		if ((interior_name == "s1" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "s2" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "s3" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "b2" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "b5" && stage >= RoomCommon.Stages.LOW) || (interior_name == "us1" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "us2" && stage >= RoomCommon.Stages.HIGH) || (interior_name == "ub1" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "ub2" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "ub3" && stage >= RoomCommon.Stages.MEDIUM))
		{
			if (poltergeist.animated == animated)
			{
				if (poltergeist.animated_object != null)
				{
					poltergeist.animated_object.SetActive(active);
					if (active && interior_name != "s1")
					{
						if (interior_name == "b2")
						{
							// For b2, a VisibilityHandler is added on each activation to carry the
							// animated visibility.
							poltergeist.animated_visibility.SetVisibility(Visibility.Layers.LAYER_WORLD, 1f);
							VisibilityHandler visibilityHandler = poltergeist.animated_object.AddComponent<VisibilityHandler>();
							visibilityHandler.visibility = poltergeist.animated_visibility;
						}
						else if (interior_name == "us1" || interior_name == "us2" || interior_name == "ub2" || interior_name == "ub3")
						{
							poltergeist.animated_visibility.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 2f);
						}
						else
						{
							poltergeist.animated_visibility.SetVisibility(Visibility.Layers.LAYER_WORLD, 1f);
						}
					}
					if (active && Sounds.sounds.ContainsKey("poltergeist_" + interior_name))
					{
						Sounds.play(Sounds.audioSource2, Sounds.sounds["poltergeist_" + interior_name], -1f, true);
					}
					// The s1 poltergeist gets its own AudioSource on the animated object to play
					// the "fire_hum" sound.
					if (active && interior_name == "s1")
					{
						AudioSource audioSource = poltergeist.animated_object.AddComponent<AudioSource>();
						Sounds.play(audioSource, Sounds.sounds["fire_hum"], false, true, -1f, true);
					}
				}
				if (poltergeist.static_object != null)
				{
					// The static object is shown or hidden opposite to the animated one.
					poltergeist.static_object.SetActive(!active);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// On success, every entry in House.PoltergeistChances grows by House.invisibilityRate. The entry for this room's poltergeist
	/// is then reset to House.poltergeistEffect.
	/// </summary>
	public bool ActivatePoltergeist()
	{
		if (SetPoltergeistActive(active: true, animated: true))
		{
			for (int i = 0; i < House.PoltergeistChances.Count; i++)
			{
				// Reads each key by position instead of a foreach. Writing to the dictionary while
				// enumerating it would make the enumerator throw. For example, with a rate of 0.05
				// an entry at 0.3 becomes 0.35.
				string key = House.PoltergeistChances.Keys.ElementAt(i);
				House.PoltergeistChances[key] = House.PoltergeistChances[key] + House.invisibilityRate;
			}
			// The poltergeist that just fired is reset after the general increase, so it does not
			// also get the increase.
			House.PoltergeistChances[RoomCommon.interiors[interior_name].Poltergeist.TypeID] = House.poltergeistEffect;
			poltergeist_activated = true;
			World.logger.WriteLine("Animated poltergeist " + RoomCommon.interiors[interior_name].Poltergeist.TypeID.ToUpper() + " was activated.", false);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Fades an interior object in or out over one second. Unknown keys are ignored. With
	/// keep_state, the object's current active state is kept and only its lightness is refreshed.
	/// </summary>
	public void HighlightInteriorObject(string key, bool show, bool keep_state = false)
	{
		if (!interior_objects.ContainsKey(key))
		{
			return;
		}
		if (keep_state && interior_objects[key].instance != null)
		{
			show = interior_objects[key].instance.activeSelf;
		}
		if (interior_objects[key].instance != null)
		{
			// Starts a fade-out only for an active object that is being hidden. It is skipped when
			// the Visibility is already in CHANGE state with darkMultiplier 0. The object stays
			// active while it fades.
			if (interior_objects[key].instance.activeSelf && !show && (interior_objects[key].visibility.state != Visibility.VisibilityStates.CHANGE || interior_objects[key].visibility.darkMultiplier != 0f))
			{
				interior_objects[key].visibility.FadeTo(Visibility.Layers.LAYER_WORLD, 0f, 1f);
			}
			// A hidden object is activated first so that the fade-in can be seen.
			if (!interior_objects[key].instance.activeSelf && show)
			{
				interior_objects[key].instance.SetActive(value: true);
				if (interior_objects[key].visibility.state != Visibility.VisibilityStates.CHANGE || interior_objects[key].visibility.darkMultiplier != 1f)
				{
					interior_objects[key].visibility.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
				}
			}
			// Each shown object gets the lit lightness of 0.25 when the room light is ON, and
			// 0.075 otherwise. The early return keeps the dim value from overwriting the lit one.
			if (show)
			{
				if (LightState == LightStates.ON)
				{
					interior_objects[key].instance.renderer.material.SetFloat("_Lightness", 0.25f);
					return;
				}
				interior_objects[key].instance.renderer.material.SetFloat("_Lightness", 0.075f);
			}
		}
	}

	/// <summary>
	/// One digit marks each side neighbour, followed by the type. For example, a small room on
	/// floor 0 with only a left neighbour and type 2 gives "swall_10_2", or "swall_10_1" with
	/// default_variant.
	/// </summary>
	public string GetWallName(bool default_variant = false)
	{
		string text = string.Empty;
		if (floor < 0)
		{
			text += "u";
		}
		text = ((size == 0) ? (text + "swall") : (text + "bwall"));
		text += "_";
		text = ((left_room == -1) ? (text + "0") : (text + "1"));
		text = ((right_room == -1) ? (text + "0") : (text + "1"));
		text = ((!default_variant) ? (text + "_" + interior_type.ToString(World.invariantCultureInfo)) : (text + "_1"));
		return text;
	}

	public string GetFloorName(bool default_variant = false)
	{
		string text = string.Empty;
		if (floor < 0)
		{
			text += "u";
		}
		text = ((size == 0) ? (text + "sfloor") : (text + "bfloor"));
		text += "_";
		// One digit per lower slot. A large room with a room below only its middle slot and type 3
		// gives "bfloor_010_3".
		for (int i = 0; i < lower_rooms.Length; i++)
		{
			text = ((lower_rooms[i] == -1) ? (text + "0") : (text + "1"));
		}
		text = ((!default_variant) ? (text + "_" + interior_type.ToString(World.invariantCultureInfo)) : (text + "_1"));
		return text;
	}

	public string GetCeilingName(bool default_variant = false)
	{
		string text = string.Empty;
		if (floor < 0)
		{
			text += "u";
		}
		text = ((size == 0) ? (text + "sceling") : (text + "bceling"));
		text += "_";
		// One digit per upper slot, in the same way as GetFloorName. The prefix is spelled
		// "sceling" or "bceling".
		for (int i = 0; i < upper_rooms.Length; i++)
		{
			text = ((upper_rooms[i] == -1) ? (text + "0") : (text + "1"));
		}
		text = ((!default_variant) ? (text + "_" + interior_type.ToString(World.invariantCultureInfo)) : (text + "_1"));
		return text;
	}

	public string GetDoorwayName()
	{
		if (floor < 0)
		{
			return "doorway2";
		}
		return "doorway";
	}

	public string GetDoorName()
	{
		if (floor < 0)
		{
			return "door2";
		}
		return "door";
	}

	/// <summary>
	/// Attic rooms ignore interior_type. MEDIUM adds "_m", HIGH and later stages add "_f", and LOW
	/// adds nothing. For example, "ubfurniture2_m".
	/// </summary>
	public string GetFurnitureName(RoomCommon.Stages furniture_stage = RoomCommon.Stages.LOW)
	{
		string text = string.Empty;
		if (!attic)
		{
			if (floor < 0)
			{
				text += "u";
			}
			text = ((size == 0) ? (text + "sfurniture") : (text + "bfurniture"));
			text += interior_type.ToString(World.invariantCultureInfo);
		}
		else if (size == 0)
		{
			text += "sattic_furniture1";
		}
		else
		{
			text += "battic_furniture";
		}
		if (furniture_stage == RoomCommon.Stages.MEDIUM)
		{
			text += "_m";
		}
		else if (furniture_stage >= RoomCommon.Stages.HIGH)
		{
			text += "_f";
		}
		return text;
	}

	public string GetLightName(string mode)
	{
		string text = string.Empty;
		if (interior_name == "s1" || interior_name == "s2" || interior_name == "s3" || interior_name == "b4" || interior_name == "s4" || interior_name == "ub2" || interior_name == "ub3")
		{
			// Uses the LOW-stage furniture name. For example, interior "s2" with mode "on" gives
			// "sfurniture2_light_on_prefab".
			text = text + GetFurnitureName() + "_light_" + mode;
			if (mode == "on")
			{
				text += "_prefab";
			}
		}
		else
		{
			text = text + "room_light_" + mode;
		}
		return text;
	}

	/// <summary>
	/// A size other than 0 or 1 returns only the prefix.
	/// </summary>
	public string GetRoomName()
	{
		string text = string.Empty;
		if (attic)
		{
			text += "a";
		}
		else if (floor < 0)
		{
			text += "u";
		}
		if (size == 0)
		{
			text += "small_room";
		}
		else if (size == 1)
		{
			text += "big_room";
		}
		return text;
	}

	public void CreateInterior(int index, Transform parent)
	{
		stage_objects = default(InteriorStageObjects);
		stage_objects.object_variations = new Dictionary<RoomCommon.Stages, GameObject>();
		// All three variations are placed at the room's left edge on its floor base, with z 0. The
		// FULL entry is loaded from the LOW-stage furniture name, which has no suffix.
		stage_objects.object_variations[RoomCommon.Stages.MEDIUM] = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/" + GetFurnitureName(RoomCommon.Stages.MEDIUM)), new Vector3(WorldPositionX, floor * HouseBuilder.FloorHeight, 0f), World.identity) as GameObject;
		stage_objects.object_variations[RoomCommon.Stages.HIGH] = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/" + GetFurnitureName(RoomCommon.Stages.HIGH)), new Vector3(WorldPositionX, floor * HouseBuilder.FloorHeight, 0f), World.identity) as GameObject;
		stage_objects.object_variations[RoomCommon.Stages.FULL] = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/" + GetFurnitureName(RoomCommon.Stages.LOW)), new Vector3(WorldPositionX, floor * HouseBuilder.FloorHeight, 0f), World.identity) as GameObject;
		// This chained assignment gives all three variations the room's layer.
		stage_objects.object_variations[RoomCommon.Stages.FULL].layer = (stage_objects.object_variations[RoomCommon.Stages.HIGH].layer = (stage_objects.object_variations[RoomCommon.Stages.MEDIUM].layer = layer));
		stage_objects.object_variations[RoomCommon.Stages.MEDIUM].name = "interior_medium_" + index.ToString(World.invariantCultureInfo);
		stage_objects.object_variations[RoomCommon.Stages.HIGH].name = "interior_high_" + index.ToString(World.invariantCultureInfo);
		stage_objects.object_variations[RoomCommon.Stages.FULL].name = "interior_full_" + index.ToString(World.invariantCultureInfo);
		// Also a chained assignment: FULL and MEDIUM, then HIGH on the next line, all get the same
		// parent.
		stage_objects.object_variations[RoomCommon.Stages.FULL].transform.parent = (stage_objects.object_variations[RoomCommon.Stages.MEDIUM].transform.parent = parent);
		stage_objects.object_variations[RoomCommon.Stages.HIGH].transform.parent = parent;
		// The FULL object is active only when the room starts at HIGH or later. AddStageVisibility
		// makes only the MEDIUM or HIGH object matching the current stage visible.
		if (stage >= RoomCommon.Stages.HIGH)
		{
			stage_objects.object_variations[RoomCommon.Stages.FULL].SetActive(value: true);
		}
		else
		{
			stage_objects.object_variations[RoomCommon.Stages.FULL].SetActive(value: false);
		}
		stage_objects.object_visibilities = new Dictionary<RoomCommon.Stages, Visibility>();
		AddStageVisibility(index, RoomCommon.Stages.MEDIUM);
		AddStageVisibility(index, RoomCommon.Stages.HIGH);
		if (interior_name == "b1")
		{
			stage_objects.interior_dynamic = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/bfurnitures1_bird"), new Vector3(WorldPositionX, floor * HouseBuilder.FloorHeight, 0f), World.identity) as GameObject;
			stage_objects.interior_dynamic.name = "bird_" + index.ToString(World.invariantCultureInfo);
		}
		else if (interior_name == "s3")
		{
			stage_objects.interior_dynamic = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/sfurniture3_object"), new Vector3(WorldPositionX, floor * HouseBuilder.FloorHeight, 0f), World.identity) as GameObject;
			stage_objects.interior_dynamic.name = "radio_" + index.ToString(World.invariantCultureInfo);
		}
		else if (interior_name == "us2")
		{
			// The fan is placed at the MEDIUM variation's "fan" child, turned 180 degrees about Y,
			// and spun at a speed of 120 about its forward axis.
			stage_objects.interior_dynamic = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/usfurniture2_fan"), new Vector3(0f, 0f, 0f), Quaternion.AngleAxis(180f, new Vector3(0f, 1f, 0f))) as GameObject;
			stage_objects.interior_dynamic.transform.position = stage_objects.object_variations[RoomCommon.Stages.MEDIUM].transform.FindChild("fan").transform.position;
			stage_objects.interior_dynamic.name = "ventilator_" + index.ToString(World.invariantCultureInfo);
			SelfAxisRotate selfAxisRotate = stage_objects.interior_dynamic.AddComponent<SelfAxisRotate>();
			selfAxisRotate.direction = Vector3.forward;
			selfAxisRotate.speed = 120f;
		}
		if (stage_objects.interior_dynamic != null)
		{
			stage_objects.interior_dynamic.transform.parent = parent;
			stage_objects.interior_dynamic.layer = layer;
			stage_objects.interior_dynamic_visibility = stage_objects.interior_dynamic.AddComponent<Visibility>();
			stage_objects.interior_dynamic_visibility.Renderer = stage_objects.interior_dynamic.renderer;
			stage_objects.interior_dynamic_visibility.enableDeactivation = true;
			// Each dynamic object is visible at once only if the stage has reached its threshold:
			// HIGH for b1, MEDIUM for s3 and us2. Otherwise AdvanceStage fades it in later.
			if ((interior_name == "b1" && stage >= RoomCommon.Stages.HIGH) || (interior_name == "s3" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "us2" && stage >= RoomCommon.Stages.MEDIUM))
			{
				stage_objects.interior_dynamic_visibility.SetVisibility(Visibility.Layers.LAYER_WORLD, 1f);
			}
			else
			{
				stage_objects.interior_dynamic_visibility.SetVisibility(Visibility.Layers.LAYER_WORLD, 0f);
			}
		}
		if ((interior_name == "s1" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "s2" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "s3" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "ub1" && stage >= RoomCommon.Stages.MEDIUM))
		{
			// For these interiors, poltergeist.static_object and static_visibility must already be
			// assigned.
			poltergeist.static_object.SetActive(value: true);
			poltergeist.static_visibility.SetVisibility(Visibility.Layers.LAYER_WORLD, 1f);
		}
	}

	private void AddStageVisibility(int index, RoomCommon.Stages target_stage)
	{
		stage_objects.object_visibilities[target_stage] = stage_objects.object_variations[target_stage].AddComponent<Visibility>();
		stage_objects.object_visibilities[target_stage].Renderer = stage_objects.object_variations[target_stage].renderer;
		stage_objects.object_visibilities[target_stage].enableDeactivation = true;
		if (stage == target_stage)
		{
			stage_objects.object_visibilities[target_stage].SetVisibility(Visibility.Layers.LAYER_WORLD, 1f);
		}
		else
		{
			stage_objects.object_visibilities[target_stage].SetVisibility(Visibility.Layers.LAYER_WORLD, 0f);
		}
		// Stores the room index given to CreateInterior on the Visibility.
		stage_objects.object_visibilities[target_stage].startVisibility = index;
	}

	public void AdvanceStage(string sound)
	{
		// Requires CreateInterior to have filled object_variations for the new stage. When the
		// increment lands on HIGH, the HIGH object fades in and stage is then set to FULL, so
		// later checks treat the room as fully furnished.
		stage++;
		stage_objects.object_variations[stage].SetActive(value: true);
		stage_objects.object_visibilities[stage].FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
		if (stage == RoomCommon.Stages.HIGH)
		{
			stage = RoomCommon.Stages.FULL;
		}
		if ((interior_name == "b1" && stage >= RoomCommon.Stages.HIGH) || (interior_name == "s3" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "us2" && stage >= RoomCommon.Stages.MEDIUM))
		{
			stage_objects.interior_dynamic.SetActive(value: true);
			stage_objects.interior_dynamic_visibility.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
		}
		if ((interior_name == "s1" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "s2" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "s3" && stage >= RoomCommon.Stages.MEDIUM) || (interior_name == "ub1" && stage >= RoomCommon.Stages.MEDIUM))
		{
			poltergeist.static_object.SetActive(value: true);
			poltergeist.static_visibility.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
		}
		// The delayed-appear sound is replayed through World.hero and replaced with a new instance;
		// other sounds are played once.
		if (sound == "interior_delayed_appear")
		{
			// Plays the hero's stored sound, then stores a new random pick from the same group.
			// The clip that just played is passed to getRandomSound.
			Sounds.play(Sounds.audioSource2, World.hero.DelayedAppearSound, -1f, true);
			World.hero.DelayedAppearSound = Sounds.getRandomSound(sound, World.hero.DelayedAppearSound.audioClip);
		}
		else
		{
			Sounds.play(Sounds.audioSource2, Sounds.getRandomSound(sound, null), -1f, true);
		}
	}

	public void CreateClock(int index, float alpha = 0f, bool play_sound = true)
	{
		clock = default(Clock);
		// The position uses the interior's clock X offset from the left edge and its Z depth, at
		// the floor's base height.
		Vector3 position = new Vector3(WorldPositionX + RoomCommon.interiors[interior_name].ClockObjectXPos, floor * HouseBuilder.FloorHeight, RoomCommon.interiors[interior_name].ClockObjectZPos);
		clock.clock_instance = UnityEngine.Object.Instantiate(House.Models["clock"], position, World.identity) as GameObject;
		clock.clock_selected = UnityEngine.Object.Instantiate(House.Models["clock_selection"], position, World.identity) as GameObject;
		clock.clock_instance.name = "clock_" + index.ToString(World.invariantCultureInfo);
		clock.clock_selected.name = "clock_selection_" + index.ToString(World.invariantCultureInfo);
		// The selection copy starts inactive, has no shadows and uses the lit lightness of 0.25.
		// HighlightInteriorObject later shows it.
		clock.clock_selected.SetActive(value: false);
		Transform clockTransform = clock.clock_instance.transform;
		Transform selectionTransform = clock.clock_selected.transform;
		clockTransform.parent = (selectionTransform.parent = root);
		Renderer renderer = clock.clock_selected.renderer;
		renderer.receiveShadows = (renderer.castShadows = false);
		renderer.material.SetFloat("_Lightness", 0.25f);
		// The hands are found by child name on the clock model. Each gets its own Visibility so it
		// can fade with the body.
		clock.clock_hour_hand = clockTransform.Find("clock2_hour_hand").gameObject;
		clock.clock_minute_hand = clockTransform.Find("clock2_minute_hand").gameObject;
		clock.clock_instance.layer = layer;
		clock.clock_visibility = clock.clock_instance.AddComponent<Visibility>();
		clock.hour_visibility = clock.clock_hour_hand.AddComponent<Visibility>();
		clock.minute_visibility = clock.clock_minute_hand.AddComponent<Visibility>();
		clock.clock_visibility.Renderer = clock.clock_instance.renderer;
		clock.hour_visibility.Renderer = clock.clock_hour_hand.renderer;
		clock.minute_visibility.Renderer = clock.clock_minute_hand.renderer;
		clock.minute_visibility.find = (clock.hour_visibility.find = Shader.Find("Transparent/Diffuse"));
		clock.clock_visibility.SetVisibility(Visibility.Layers.LAYER_WORLD, alpha);
		clock.hour_visibility.SetVisibility(Visibility.Layers.LAYER_WORLD, alpha);
		clock.minute_visibility.SetVisibility(Visibility.Layers.LAYER_WORLD, alpha);
		clock.clock_visibility.destructionRenderer = true;
		clock.clock_visibility.endVisibility = index;
		// An alpha of 0 fades the clock in over one second. An alpha of 1 shows it at once and
		// registers the selection. Any other alpha does neither.
		if (alpha == 0f)
		{
			clock.clock_visibility.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
			clock.hour_visibility.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
			clock.minute_visibility.FadeTo(Visibility.Layers.LAYER_WORLD, 1f, 1f);
		}
		else if (alpha == 1f)
		{
			AddClockSelection();
		}
		clock._Placement = 1;
		clock.clock_arrow_move_start_value = UnityEngine.Random.Range(House.clockTimeBonusMin, House.clockTimeBonusMax);
		if (play_sound)
		{
			// Uses the same play-then-replace step for the delayed-appear sound as AdvanceStage.
			Sounds.play(Sounds.audioSource2, World.hero.DelayedAppearSound, -1f, true);
			World.hero.DelayedAppearSound = Sounds.getRandomSound("interior_delayed_appear", World.hero.DelayedAppearSound.audioClip);
		}
	}

	/// <summary>
	/// Registers the clock's selection highlight under the key "clock". It uses the
	/// Custom/Selection shader and starts at an alpha of 0, so it is invisible until
	/// HighlightInteriorObject fades it in.
	/// </summary>
	public void AddClockSelection()
	{
		ActiveInteriorObject selection = default(ActiveInteriorObject);
		selection.instance = clock.clock_selected;
		selection.visibility = selection.instance.AddComponent<Visibility>();
		selection.visibility.Renderer = selection.instance.renderer;
		// Sets both the find and lost shaders to Custom/Selection.
		selection.visibility.lost = (selection.visibility.find = Shader.Find("Custom/Selection"));
		selection.visibility.velocityFinal = 0.2f;
		selection.visibility.enableDeactivation = true;
		selection.visibility.alpha = 1f;
		selection.visibility.darkMultiplier = 0f;
		// Works out to 1 × 0 = 0, so the highlight starts invisible. This entry replaces any
		// earlier "clock" entry.
		selection.visibility.visibility = selection.visibility.alpha * selection.visibility.darkMultiplier;
		selection.State = new InteriorObjectState();
		interior_objects["clock"] = selection;
	}
}

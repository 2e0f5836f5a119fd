using System;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// Switches the room lights of the current house (ON, OFF, BROKEN) and applies what a change of
/// light does: the night clock, a portal closing in a lit room, poltergeists showing or hiding
/// and the girl's reaction. The light objects are the ones HouseBuilder creates per room:
/// "light_N" (the Lights), "light_on_N" and "light_off_N" (the lamp models).
/// </summary>
public class RoomLight
{
	// While true, light changes cost no night time (vacation mode).
	public static bool wasAlwaysLight;
	// True while the broken light of the hero's room flashes on.
	public static bool isFading;

	private static float flickerTime;

	/// <summary>
	/// Sets the light of a room. UNDEFINED toggles it between ON and OFF; BROKEN breaks it. A
	/// light the hero turns on moves the night clock by the level's turnLightEffect.
	/// </summary>
	public static void SetLightToRoom(int roomIndex, Room.LightStates lightState, bool silent = false, bool byHero = false)
	{
		Room room = House.Rooms[roomIndex];

		if (lightState == Room.LightStates.UNDEFINED)
		{
			lightState = (room.LightState == Room.LightStates.ON) ? Room.LightStates.OFF : Room.LightStates.ON;
		}
		if (lightState == Room.LightStates.BROKEN)
		{
			BreakRoomLight(roomIndex, Sounds.audioSource2);
			return;
		}
		if (room.LightState == lightState)
		{
			return;
		}

		// Leaving BROKEN gives the lamps their full intensity back and removes the sparks.
		if (room.LightState == Room.LightStates.BROKEN)
		{
			SetIntensity(roomIndex, 1f);
			foreach (Transform point in GetSparksPoints(roomIndex))
			{
				foreach (Transform sparks in point)
				{
					UnityEngine.Object.Destroy(sparks.gameObject);
				}
			}
		}

		bool wasLit = room.LightState == Room.LightStates.ON;
		room.LightState = lightState;
		room.light_level = 100f;
		ShowLight(roomIndex, lightState == Room.LightStates.ON);

		World.logger.WriteLine("Light in room " + roomIndex.ToString(World.invariantCultureInfo) + " is " + lightState.ToString() + ".");

		if (!silent)
		{
			Sounds.play(Sounds.audioSource2, Sounds.sounds[(lightState == Room.LightStates.ON) ? "light_turn_on" : "light_turn_off"], -1f, true);
		}

		if (lightState == Room.LightStates.ON)
		{
			if (byHero && !wasAlwaysLight)
			{
				House.DreamTime(House.lightTurnOnPoltergeistEffect);
			}
			if (PortalCommon.portalsArray != null)
			{
				PortalCommon.ClosePortal(roomIndex);
			}
		}

		OnLightChanged(roomIndex, wasLit);
	}

	/// <summary>
	/// Breaks the light of a room: the lamps go dark at half intensity, sparks start at the lamp
	/// and the repair progress starts from zero.
	/// </summary>
	public static void BreakRoomLight(int roomIndex, AudioSource source)
	{
		Room room = House.Rooms[roomIndex];

		if (room.LightState == Room.LightStates.BROKEN)
		{
			return;
		}

		bool wasLit = room.LightState == Room.LightStates.ON;
		room.LightState = Room.LightStates.BROKEN;
		room.light_level = 0f;
		ShowLight(roomIndex, false);
		SetIntensity(roomIndex, 0.5f);
		foreach (Transform point in GetSparksPoints(roomIndex))
		{
			GameObject sparks = UnityEngine.Object.Instantiate(House.Models["light_sparks"], point.position, Quaternion.identity) as GameObject;
			sparks.transform.parent = point;
		}

		World.logger.WriteLine("Light in room " + roomIndex.ToString(World.invariantCultureInfo) + " is BROKEN.");
		Sounds.play(source, Sounds.getRandomSound("light_break", null, null), -1f, true);

		if (World.hero != null && World.hero.CurrentLocationID == roomIndex)
		{
			ResetToLightSources();
		}

		OnLightChanged(roomIndex, wasLit);
	}

	/// <summary>
	/// Adds value (percent) to the repair of a broken light while the hero holds "Action". Returns
	/// true once the light is repaired (it then turns ON), false while progress remains. The
	/// hero zeroes the progress when the button is released.
	/// </summary>
	public static bool RepairLightThatIsBroken(int roomIndex, float value)
	{
		Room room = House.Rooms[roomIndex];

		if (room.LightState != Room.LightStates.BROKEN)
		{
			return true;
		}

		Hero hero = World.hero;
		if (hero.RepairLightSound.audioClip != null && hero.Audio.clip != hero.RepairLightSound.audioClip)
		{
			Sounds.play(hero.Audio, hero.RepairLightSound, false, true, -1f, true);
		}

		room.light_level += value;
		if (room.light_level < 100f)
		{
			return false;
		}

		hero.Audio.clip = null;
		World.logger.WriteLine("Hero repaired the light in room " + roomIndex.ToString(World.invariantCultureInfo) + ".");
		SetLightToRoom(roomIndex, Room.LightStates.ON, false, true);

		// A repaired light may show a clock to wind up.
		if (room.clock.clock_instance == null && Random.value <= House.clockRepairLightProbability)
		{
			room.CreateClock(roomIndex, 1f, true);
		}

		return true;
	}

	/// <summary>
	/// Starts the flicker of a broken light from dark. The hero calls it on entering a room with a
	/// broken light, as every room with an open portal is: the portal there shows itself (it hides
	/// again when the hero leaves, Portal.AlphaOut).
	/// </summary>
	public static void ResetToLightSources()
	{
		isFading = false;
		flickerTime = Random.Range(1f, 4f);

		int portalIndex = PortalCommon.GetPortalIDByRoomID(World.hero.CurrentLocationID);
		if (portalIndex != -1)
		{
			PortalCommon.portalsArray[portalIndex].SwitchRoomPhraseHappened();
		}
	}

	/// <summary>
	/// Called each frame while the hero is in a room with a broken light: the lamp flashes on for
	/// a moment now and then. Only a house whose lights stand flickers: behind the timeline or the
	/// diary the house is gone while the hero may still play on in it.
	/// </summary>
	public static void ToggleDarkness()
	{
		if (HouseBuilder.lightsRoot == null)
		{
			return;
		}
		flickerTime -= Time.deltaTime;
		if (flickerTime > 0f)
		{
			return;
		}

		isFading = !isFading;
		ShowLight(World.hero.CurrentLocationID, isFading);
		if (isFading)
		{
			flickerTime = Random.Range(0.05f, 0.25f);
			Sounds.play(Sounds.audioSource2, Sounds.getRandomSound("lamp_flicker", null, null), -1f, false);
		}
		else
		{
			flickerTime = Random.Range(1f, 4f);
		}
	}

	/// <summary>
	/// The lamp of the room answers a blow: a lit lamp flickers, a broken one sparks.
	/// </summary>
	public static void PlayEchoSound(int roomIndex, AudioSource source)
	{
		Room.LightStates lightState = House.Rooms[roomIndex].LightState;

		if (lightState == Room.LightStates.ON)
		{
			Sounds.play(source, Sounds.getRandomSound("lamp_flicker", null, null), -1f, true);
		}
		else if (lightState == Room.LightStates.BROKEN)
		{
			Sounds.play(source, Sounds.getRandomSound("lamp_sparks", null, null), -1f, true);
		}
	}

	// The poltergeists and the girl of the room answer the room turning lit or dark (a broken light
	// going off leaves it dark).
	private static void OnLightChanged(int roomIndex, bool wasLit)
	{
		if (wasLit == (House.Rooms[roomIndex].LightState == Room.LightStates.ON))
		{
			return;
		}

		PoltergeistCommon.CheckPoltergeistInRoom(roomIndex);

		if (House.Dashenka != null)
		{
			Dashenka.CheckForDashenka(roomIndex);
		}
	}

	private static void ShowLight(int roomIndex, bool on)
	{
		string index = roomIndex.ToString(World.invariantCultureInfo);

		foreach (Transform light in HouseBuilder.lightsRoot.Find("light_" + index))
		{
			light.light.enabled = on;
		}
		HouseBuilder.lightDevicesOnRoot.Find("light_on_" + index).renderer.enabled = on;
		HouseBuilder.lightDevicesOffRoot.Find("light_off_" + index).renderer.enabled = !on;
	}

	private static void SetIntensity(int roomIndex, float part)
	{
		RoomCommon.Properties properties = RoomCommon.GetPropertiesByID(roomIndex);
		Transform group = HouseBuilder.lightsRoot.Find("light_" + roomIndex.ToString(World.invariantCultureInfo));

		for (int i = 0; i < properties.LightSources.Length; i++)
		{
			group.GetChild(i).light.intensity = properties.LightSources[i].intensity * part;
		}
	}

	private static List<Transform> GetSparksPoints(int roomIndex)
	{
		Transform lightOn = HouseBuilder.lightDevicesOnRoot.Find("light_on_" + roomIndex.ToString(World.invariantCultureInfo));
		List<Transform> points = new List<Transform>();

		for (int i = 0; i < RoomCommon.GetPropertiesByID(roomIndex).LightSources.Length; i++)
		{
			points.Add(lightOn.Find("sparks" + (i + 1).ToString(World.invariantCultureInfo)));
		}
		return points;
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class PoltergeistCommon {

	public static Dictionary<string, string> probabilities;										// Probabilities of each possible poltergeist
	public static List<PoltergeistBase> poltergeists;											// Existing poltergeists
	private static float[] probabilityCoefficients;										// Poltergeists occurence probability coefficients
	public static Dictionary<string, PoltergeistCommon.Poltergeist> schedule;	// Next date and time of each possible poltergeist occurence
	public static Transform poltergeistsParent;														// Poletergeists parent
	public static float poltergeistsStartTime;															// Poltergeists min day
	public static float poltergeistsInterval;															// Pause between poltergeist occurences on different event
	public static float lightBreakTimeLeft;															// Time left until light is broken (delayed light breaking)
	public static float lastOccurrenceTime;															// Time of poltergeist's last occurence
	public static float nearestPortalTime;															// Time of portal's nearest occurence
	public static int occurredCount;																// Number of occured poltergeists
	public static int forceFirstMinSeconds;																// Min number of seconds to force first poltergeist occurence
	public static float forceTime;															// Time to force poltergeist occurence
	public static float forceTimeLeft;															// Time left until poltergeist occurence forcing (used only in LIGHT_TURN_OFF)
	public static float newRoomsTime;															// House time since new rooms are added (for poltergeists to appear VIP observers)
	public static int brokenLightRoom = -1;															// Current 'broken light' poltergeist room
	public static bool isPoltergeistTime;																// Is it time for a poltergeist?
	public static float animatedPoltergeistCooldown;									// Min house time between animated (interior) poltergeist activations
	public static int animatedPoltergeistMaxCount;										// Max number of animated poltergeists active at once
	public static float animatedPoltergeistMaxDelayTime;								// Max random delay before an animated poltergeist is activated
	public static int animatedPoltergeistCount;											// Number of animated poltergeists activated in this house
	public static float animatedPoltergeistStartTime;									// House time of the last animated poltergeist activation (cooldown start)
	public static float animatedPoltergeistEndTime;										// House time the activation timer was last reset
	public static bool animatedPoltergeistWasCreated;									// Cleared when a house starts
	
	// Possible poltergeists
	public enum Poltergeists {
		LIGHT_TURN_OFF,
		LIGHT_BREAK,
		THUNDER,
		SCARY_SOUND,
		LEAVES_BRANCHES_BALL_SMALL,
		LEAVES_BRANCHES_BALL_BIG,
		SACK_MAN,
		LEAVES_FACE,
		BOX_MAN,
		SPIDER,
		HIVE,
		MASKS,
		LEAVES_MAN_1,
		LEAVES_MAN_2,
		LEAVES_MAN_3,
		LEAVES_MAN_4,
		LEAVES_MAN_5
	}
	
	
	// Set probability coefficients of poltergeists
	public static void SetProbabilityCoefficients () {
		probabilityCoefficients = Parsing.ConvertStringToArrayFloat(World.settings["ptgProbCoef"]);
	}

	// Set poltergeist probabilities manualy (for testing)
	public static void SetProbabilities (string ptgs) {
		string[] ptgsArr = ptgs.Split(';');
		
		// Entries come in name;value pairs; a trailing unpaired name is ignored, and a name only
		// overrides when it is known and already unlocked for the current house value.
		for (int i = 0; i < ptgsArr.Length - 1; i += 2) {
			if (World.gameVariables.ContainsKey(ptgsArr[i]) && World.gameVariables[ptgsArr[i]] <= House.dreamNumber)
					probabilities[ptgsArr[i]] = ptgsArr[i + 1];
		}
	}

	// Calculate next occurence date of all poltergeists
	public static void CreatePoltergeistsVariation () {
		// Each probability string is "weight,minTime". Entries whose scaled weight is zero or
		// negative get no schedule entry at all, so they never fire.
		foreach (KeyValuePair<string, string> ptg in probabilities) {
			string[] ptgArr = ptg.Value.Split(',');
			// House.level is treated as 1-based; past the end of the coefficient table the last
			// coefficient is reused, so later values keep the final scaling.
			int probIndex = House.level - 1;
			if (probIndex >= probabilityCoefficients.Length)
				probIndex = probabilityCoefficients.Length - 1;
			// Example: weight "20" with coefficient 1.5 gives 30, which the Poltergeist
			// constructor turns into lambda 0.3.
			float weight = Convert.ToSingle(ptgArr[0], World.invariantCultureInfo) * probabilityCoefficients[probIndex];
			if (weight > 0f) {
				float minTime = Convert.ToSingle(ptgArr[1], World.invariantCultureInfo);
				schedule[ptg.Key] = new Poltergeist(ptg.Key, weight, minTime);
			}
		}
	}

	// Search for existing poltergeist by room number
	public static bool CheckPoltergeistInRoom (int r, bool exactBehaviour = false) {
		// Only the first non-disappearing poltergeist in room r is handled. The method returns
		// true only in exactBehaviour mode; the visibility update path always reports false.
		for (int i = 0; i < poltergeists.Count; i++) {
			if (poltergeists[i].CurrentLocationID == r && poltergeists[i].stateAction != PoltergeistBase.Behaviours.DISAPPEAR) {
				if (exactBehaviour)
					return true;

				if (House.Rooms[r].LightState == Room.LightStates.ON) {													// Make invisible
					// visibility equal to 1 is the fully visible state; only then is a full fade-out with map
					// and dialog refresh done, otherwise just a partial fade-out.
					if (poltergeists[i].visibility == 1f) {
						TimeEvent.Start(House.levelTime);																	// Update next time event
						poltergeists[i].DisappearModeOn(PoltergeistBase.disappearTimeMax, false, true);											// Fade out
						House.DreamTime(House.poltergeistsEffectOnLightTurnOn, true, true);														// Draw map ceiling
						if (World.gameState == World.States.HOUSE && House.throwOutOfPoltergeistRoom) {
							House.isPoltergeistRevealed = true;																	// Update dialog text
							World.gameCamera.MoveTo(poltergeists[i].XPos, poltergeists[i].YPos + 1.18f, GameCamera.StartPosZ, 1f, true, 1f, string.Empty);
						}
					}
					else
						poltergeists[i].DisappearModeOn(0.5f, false, false);														// Little fade out (from blink)
				} else
					poltergeists[i].AppearModeOn(PoltergeistBase.disappearTimeMax);															// Fade in
				break;
			}
		}
		return false;
	}

	// Find nearest portal occurence
	public static void UpdateVariables () {
		// float.MaxValue acts as "no portal pending"; only portals in GROW, BEFORE_OPEN or RESTORE
		// lower it to the soonest absolute house time.
		nearestPortalTime = float.MaxValue;

		for (int i = 0; i < PortalCommon.portalsArray.Count; i++) {
			if (PortalCommon.portalsArray[i].states == Portal.States.GROW) {
				if (House.levelTime + PortalCommon.portalsArray[i].timeToGrow < nearestPortalTime)
					nearestPortalTime = House.levelTime + PortalCommon.portalsArray[i].timeToGrow;
			}
			if (PortalCommon.portalsArray[i].states == Portal.States.BEFORE_OPEN) {
				if (House.levelTime + PortalCommon.portalsArray[i].timeToOpen < nearestPortalTime)
					nearestPortalTime = House.levelTime + PortalCommon.portalsArray[i].timeToOpen;
			}
			if (PortalCommon.portalsArray[i].states == Portal.States.RESTORE) {
				if (House.levelTime + PortalCommon.portalsArray[i].timeToClose < nearestPortalTime)
					nearestPortalTime = House.levelTime + PortalCommon.portalsArray[i].timeToClose;
			}
		}
	}
	
	// Update poltergeist probabilities
	public static void Update () {
		// Check if possible to create poltergeist
		if (House.levelTime > poltergeistsStartTime && (House.levelTime - lastOccurrenceTime > poltergeistsInterval) && (nearestPortalTime < House.levelTime || nearestPortalTime - House.levelTime > poltergeistsInterval) )
			isPoltergeistTime = true;
		else
			isPoltergeistTime = false;

		// ElementAt on a Dictionary walks the entries each call. Reassigning an existing key's
		// value below does not add or remove keys, so the count stays fixed during the loop.
		for (int i = 0; i < schedule.Count; i++) {
			// Countdown each poltergeist occurence time
			if (schedule.ElementAt(i).Value.nextTime <= House.levelTime) {
				// A due entry is rescheduled even when events are blocked or the event fails, so a
				// blocked poltergeist waits a whole new interval instead of firing as soon as it
				// is allowed.
				if (isPoltergeistTime) {
					// Start poltergeist occurence event
					bool poltergeistIsOccured = false;
					if (schedule.ElementAt(i).Key == "light_turn_off")
						poltergeistIsOccured = ChangeRoomLight(Room.LightStates.OFF);
					else if (schedule.ElementAt(i).Key == "light_break")
						poltergeistIsOccured = ChangeRoomLight(Room.LightStates.BROKEN);
					else if (schedule.ElementAt(i).Key == "thunder")
						poltergeistIsOccured = MakeThunder();
					else if (schedule.ElementAt(i).Key == "scary_sound")
						poltergeistIsOccured = PlayScarySound();
					else if (schedule.ElementAt(i).Key == "leaves_branches_ball_small" || schedule.ElementAt(i).Key == "leaves_branches_ball_big") {
						poltergeistIsOccured = CreateBallPoltergeist(schedule.ElementAt(i).Key);
					}
					else if (schedule.ElementAt(i).Key == "box_man" || schedule.ElementAt(i).Key == "hive" || schedule.ElementAt(i).Key == "leaves_face"
						|| schedule.ElementAt(i).Key == "leaves_man_1"  || schedule.ElementAt(i).Key == "leaves_man_2" || schedule.ElementAt(i).Key == "leaves_man_3"
						|| schedule.ElementAt(i).Key == "leaves_man_4"  || schedule.ElementAt(i).Key == "leaves_man_5" || schedule.ElementAt(i).Key == "masks"
						|| schedule.ElementAt(i).Key == "sack_man" || schedule.ElementAt(i).Key == "spider_ptg") {
						poltergeistIsOccured = CreateStaticPoltergeist(schedule.ElementAt(i).Key);
					}
					
					// Save time
					if (poltergeistIsOccured)
						lastOccurrenceTime = House.levelTime;
				}
				
				// Calculate new poltergeist occurence time and save
				Poltergeist ptg = schedule.ElementAt(i).Value;
				// Poltergeist is a struct, so the modified copy must be written back into the
				// dictionary or the new time is lost.
				float nextInterval = ptg.CalculateInterval();
				ptg.nextTime = House.levelTime + nextInterval;
				schedule[schedule.ElementAt(i).Key] = ptg;

				// Debug time to occur
				if (World.debugMode)
					World.logger.WriteLine("Poltergeist " + ptg.poltergeistName.ToUpper() + " will possibly occur in " + Mathf.Round(nextInterval).ToString(World.invariantCultureInfo) + " seconds.");
			}
		}

		// Count down LIGHT_BREAK poltergeist outro time
		if (lightBreakTimeLeft > 0f)
			lightBreakTimeLeft -= Time.deltaTime;
		else if (brokenLightRoom != -1) {
			RoomLight.BreakRoomLight(brokenLightRoom, Sounds.audioSource2);
			World.logger.WriteLine("Light was broken in room " + brokenLightRoom.ToString(World.invariantCultureInfo) + ".");
			brokenLightRoom = -1;
		}
	}
	
	
	// Make turn off or break last turned on light
	private static bool ChangeRoomLight (Room.LightStates lightState) {
		// Find room index with light turned on
		List<int> ligths = new List<int>();
		for (int i = 0; i < House.Rooms.Count; i++) {
			if (House.Rooms[i].LightState == Room.LightStates.ON)
				ligths.Add(i);
		}
		
		if (ligths.Count == 0) {
			World.logger.WriteLine("There are no rooms where light is turned on.");
			return false;
		}

		// Debug messages
		if (lightState == Room.LightStates.OFF)
			World.logger.WriteLine("Poltergeist LIGHT_TURN_OFF has occured.");
		else if (lightState == Room.LightStates.BROKEN)
			World.logger.WriteLine("Poltergeist LIGHT_BREAK has occured.");

		// Make light state change
		int lightRoomIndex = ligths[UnityEngine.Random.Range(0, ligths.Count)];
		// Turning off and breaking pick uniformly among rooms whose light is on; with none lit the
		// event fails and the caller does not record it.
		if (lightState == Room.LightStates.OFF) {
			RoomLight.SetLightToRoom(lightRoomIndex, lightState, false);
			World.logger.WriteLine("Light was turned off in room " + lightRoomIndex.ToString(World.invariantCultureInfo) + ".");
		}
		else if (lightState == Room.LightStates.BROKEN) {
			// Half of light breaks happen at once; the rest play the sound first and break when
			// the countdown in Update ends.
			if (UnityEngine.Random.value < 0.5f) {
				RoomLight.BreakRoomLight(lightRoomIndex, Sounds.audioSource2);
				World.logger.WriteLine("Light was broken in room " + lightRoomIndex.ToString(World.invariantCultureInfo) + ".");
			}
			else {
				// Gradually break light
				Sounds.Audio sfx = Sounds.getRandomSound("invasion");
				Sounds.play(Sounds.audioSource2, sfx, -1f, true);
				lightBreakTimeLeft = sfx.audioClip.length;
				brokenLightRoom = lightRoomIndex;
			}
		}
		
		return true;
	}

	// Make lightning thunder form the space
	private static bool MakeThunder () {
		if (Lightning.CallLightning(World.hero.CurrentLocationID, false))
			World.logger.WriteLine("Poltergeist THUNDER has occured.");
		// Reported as occurred even when the lightning call returns false, so the global pause is
		// still applied.
		return true;
	}

	// Play scary sound form the space
	private static bool PlayScarySound () {
		World.logger.WriteLine("Poltergeist SCARY_SOUND has occured.");
		Sounds.Audio scarySound;
		
		// Play with 'attacked by rats' audio (if hero is in 'rats' level)
		if (House.Rooms[World.hero.CurrentLocationID].interior_name == "ub2") {
			List<Sounds.Audio> extraSounds = new List<Sounds.Audio>();
			extraSounds.Add(Sounds.sounds["bathroom_rats"]);
			scarySound = Sounds.getRandomSound("scary_house", null, extraSounds);
		}
		else
			scarySound = Sounds.getRandomSound("scary_house");

		// Succeeds only when a clip was actually picked, so an empty sound pool does not count as
		// an event.
		if (scarySound.audioClip != null) {
			Sounds.play(Sounds.audioSource2, scarySound, -1f, true);
			return true;
		}
		return false;
	}
	
	// Scatter scary ball leaves and branches from the space
	public static bool CreateBallPoltergeist (string ballName) {
		if (World.hero.State == Hero.States.NORMAL) {
			float ball_distance;
			Poltergeists ptgEnum;
			if (ballName == "leaves_branches_ball_big") {
				ball_distance = 0.73f;
				ptgEnum = Poltergeists.LEAVES_BRANCHES_BALL_BIG;
			} else {
				ball_distance = 0.40f;
				ptgEnum = Poltergeists.LEAVES_BRANCHES_BALL_SMALL;
			}
		    
		    // Get room aray and one of valid point 'far enought' to spawn scary ball (enought to not scare the hero when appear)
			HouseBuilder.RoomPoint hero = new HouseBuilder.RoomPoint(World.hero.CurrentLocationID, World.hero.XPos - House.Rooms[World.hero.CurrentLocationID].WorldPositionX);
			// The search radius scales with the shared static spacing value; ball_distance doubles
			// as the ball's height above the floor.
			HouseBuilder.RoomPoint ballGhostPoint = PathFinding.GetPointForEnemyIntoBrick(House.Rooms, hero, 6f * PoltergeistStatic.distanceFromHero, ball_distance);
			// Unlike static poltergeists, this checks the hero's room, not the spawn room, for an
			// existing poltergeist.
			if (ballGhostPoint.roomID != -1 && !CheckPoltergeistInRoom(World.hero.CurrentLocationID, true)) {
				World.logger.WriteLine("Poltergeist " + ballName.ToUpper() + " has occured (room " + ballGhostPoint.roomID.ToString(World.invariantCultureInfo) + ").");				
				// The height is the floor index times the floor height.
				Vector3 pos = new Vector3(House.Rooms[ballGhostPoint.roomID].WorldPositionX + ballGhostPoint.localX, House.Rooms[ballGhostPoint.roomID].floor * HouseBuilder.FloorHeight + ball_distance, PoltergeistBase.spawnZ);																																			// Ball is situated at predefined distance from floor
				GameObject g = (GameObject)GameObject.Instantiate(House.Models[ballName], pos, Quaternion.AngleAxis(90f, new Vector3(1f, 0f, 0f)));
				g.transform.parent = poltergeistsParent;
				g.name = "ptg_ball";
				PoltergeistBall script = g.AddComponent<PoltergeistBall>();
				script.type = ptgEnum;
				script.radius = ball_distance;
				script.CurrentLocationID = ballGhostPoint.roomID;
				poltergeists.Add(script);
				return true;
			}
			if (World.debugMode)
				World.logger.WriteLine("Poltergeist " + ballName.ToUpper() + " has not occured because of lack of space (room " + ballGhostPoint.roomID.ToString(World.invariantCultureInfo) + ").");
		}
		else {
			if (World.debugMode)
				World.logger.WriteLine("Poltergeist " + ballName.ToUpper() + " has not occured because hero is not in NORMAL state.");
		}
		return false;
	}

	// Add static poltergeist on wall
	public static bool CreateStaticPoltergeist (string ptgName) {
		// Unknown names fall through as BOX_MAN with zero distance, which also makes the bump
		// check in PoltergeistStatic unreachable.
		float dist = 0f;
		Poltergeists ptgEnum = Poltergeists.BOX_MAN;
		if (ptgName == "box_man") {
			dist = 0.6f ;
			ptgEnum = Poltergeists.BOX_MAN;
		}
		else if (ptgName == "hive") {
			dist = 0.7f;
			ptgEnum = Poltergeists.HIVE;		
		}
		else if (ptgName == "leaves_face") {
			dist = 0.8f ;
			ptgEnum = Poltergeists.LEAVES_FACE;
		}
		else if (ptgName == "leaves_man_1") {
			dist = 0.5f ;
			ptgEnum = Poltergeists.LEAVES_MAN_1;
		}
		else if (ptgName == "leaves_man_2") {
			dist = 0.5f ;
			ptgEnum = Poltergeists.LEAVES_MAN_2;
		}
		else if (ptgName == "leaves_man_3") {
			dist = 0.8f ;
			ptgEnum = Poltergeists.LEAVES_MAN_3;
		}
		else if (ptgName == "leaves_man_4") {
			dist = 1f;
			ptgEnum = Poltergeists.LEAVES_MAN_4;
		}
		else if (ptgName == "leaves_man_5") {
			dist = 0.6f;
			ptgEnum = Poltergeists.LEAVES_MAN_5;
		}
		else if (ptgName == "masks") {
			dist = 0.9f;
			ptgEnum = Poltergeists.MASKS;
		}
		else if (ptgName == "sack_man") {
			dist = 0.7f;
			ptgEnum = Poltergeists.SACK_MAN;
		}
		else if (ptgName == "spider_ptg") {
			dist = 0.9f;
			ptgEnum = Poltergeists.SPIDER;
		}

		if (World.hero.State == Hero.States.NORMAL) {
		    // Get room aray and one of valid point near wall to align poltergeist mesh (do not align poltergeist in small forbidden room index zone)
			HouseBuilder.RoomPoint hero = new HouseBuilder.RoomPoint(World.hero.CurrentLocationID, World.hero.XPos - House.Rooms[World.hero.CurrentLocationID].WorldPositionX);
			// The hero's facing is negated so the spawn point is searched for on the side the hero
			// is not looking toward.
			HouseBuilder.RoomPoint staticGhostPoint = PathFinding.GetPointForEnemyIntoBrick(House.Rooms, hero, 6f * PoltergeistStatic.distanceFromHero, dist, -1 * World.hero.Direction);
			if (staticGhostPoint.roomID != -1 && !CheckPoltergeistInRoom(staticGhostPoint.roomID, true)) {
				World.logger.WriteLine("Poltergeist " + ptgName.ToUpper() + " has occured (room " + staticGhostPoint.roomID.ToString(World.invariantCultureInfo) + ").");
				Vector3 pos = new Vector3(House.Rooms[staticGhostPoint.roomID].WorldPositionX + staticGhostPoint.localX, House.Rooms[staticGhostPoint.roomID].floor * HouseBuilder.FloorHeight + PoltergeistStatic.floorOffset, PoltergeistBase.spawnZ);	// Static poltergeist is situated at predefined distance from floor
				GameObject g = (GameObject)GameObject.Instantiate(House.Models[ptgName], pos, World.identity);
				g.transform.parent = poltergeistsParent;
				g.name = ptgName;
				PoltergeistStatic script = g.AddComponent<PoltergeistStatic>();
				script.type = ptgEnum;
				script.CurrentLocationID = staticGhostPoint.roomID;
				script.radius = dist;
				poltergeists.Add(script);
				return true;
			}
			if (World.debugMode)
				World.logger.WriteLine("Poltergeist " + ptgName.ToUpper() + " has not occured because of lack of space (room " + staticGhostPoint.roomID.ToString(World.invariantCultureInfo) + ").");
		}
		else {
			if (World.debugMode)
				World.logger.WriteLine("Poltergeist " + ptgName.ToUpper() + " has not occured because hero is not in NORMAL state.");
		}
		return false;
	}
	
	
	
	// Poltergeist occurence probability parameters
	public struct Poltergeist {
		public string poltergeistName;	// Poltergeist name
		public float lambda;	// Coefficient in exponential poltergeist probability function (lambda)
		public float minInterval;		// Min number of seconds after poltergeist last occurence (to avoid poltergeist occured repeatedly)
		public float nextTime;		// Time of poltergeist next occurence

		/// <summary>
		/// The weight is divided by 100 for lambda; nextTime is zeroed first so CalculateInterval skips its minimum
		/// interval and the first delay can be short.
		/// </summary>
		public Poltergeist (string name, float weight, float minTime) {
			poltergeistName = name;
			lambda = weight / 100f;
			minInterval = minTime;
			nextTime = 0f;
			nextTime = CalculateInterval();

			if (World.debugMode)
				World.logger.WriteLine("Poltergeist " + poltergeistName.ToUpper() + " will possibly occur in " + Mathf.Round(nextTime).ToString(World.invariantCultureInfo) + " seconds.");
		}
		// Calculate poltergeist occurence interval
		public float CalculateInterval () {
			float interval = minInterval;
			
			// Resamples until the interval exceeds minInterval. For nextTime equal to 0, the single sample is kept.
			while (interval <= minInterval) {
				float i = 1.0f;
				// Random.value can return 1, which would make Log10(0) infinite; such values are
				// redrawn.
				while (i == 1.0f) {
					i = UnityEngine.Random.value;
				}
				// Inverse-CDF sampling with a base-10 log: with i = 0.9 and lambda = 0.3, interval is
				// -1 / -0.3, about 3.33 seconds. Zero lambda is excluded because CreatePoltergeistsVariation only builds
				// entries with a positive weight.
				interval = Mathf.Log10(1f - i) / -lambda;
				
				// Do not calculate minimum interval for the first poltergeist occurence
				if (nextTime == 0f) break;
			}
	
			return interval;
		}
	}

}

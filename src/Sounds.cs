/*
 * Loads the game's audio clips by category into shared static tables and plays them on several
 * AudioSources on the main camera. Initialize must run first: it creates the sources, reads the
 * sound property file and builds the lasting tables. createContent, createContent(category) or
 * createCorridorContent then rebuild the per-category tables through loadCategory.
 * changeVolumeTick moves audioSource1 and the aura source toward targets set by changeVolume and
 * changeAuraVolume, and starts a queued clip when a source fades to zero. The scheduler methods
 * count down shared timers and pick random clips, avoiding the previous pick. changeVolumeTick
 * measures real time since its last call and the schedulers subtract Time.deltaTime, so both
 * assume a call every frame.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class Sounds
{
	/// <summary>
	/// Single clips of the current category, by name. loadCategory replaces the whole dictionary,
	/// and addSound with cache true writes into it.
	/// </summary>
	public static Dictionary<string, Audio> sounds;
	/// <summary>
	/// Filled only in Initialize and never replaced by loadCategory, so these clips survive
	/// category changes.
	/// </summary>
	public static Dictionary<string, Audio> continuousSounds;
	/// <summary>
	/// Numbered sets and composite lists of the current category, keyed by set name. Each
	/// loadCategory replaces the whole dictionary.
	/// </summary>
	public static Dictionary<string, List<Audio>> audioSets;
	/// <summary>
	/// Built only in Initialize. getSoundByMood indexes it directly, so an unknown mood key throws.
	/// </summary>
	public static Dictionary<string, List<Audio>> moodAudioSets;
	/// <summary>
	/// Built only in the loadCategory branch for house levels other than 1, so getPairSound has
	/// pairs to draw from only after such a load.
	/// </summary>
	public static Dictionary<string, List<PairAudio>> pairAudioSets;
	/// <summary>
	/// Flat key/value pairs read from the "sounds" file. loadSound expects the keys
	/// "&lt;name&gt;_group", "&lt;name&gt;_file" and "&lt;name&gt;_volume" for every clip it loads.
	/// </summary>
	public static Dictionary<string, string> soundProperties;
	public static Dictionary<string, bool> checkSoundProperties;
	/// <summary>
	/// Highest file number of each phrase set, used as maxSound in addSoundSet. A size of 0 yields
	/// an empty set.
	/// </summary>
	private static Dictionary<string, int> soundSetSizes;
	private static Dictionary<string, int> soundSetPicks;
	/// <summary>
	/// The camera's own AudioSource. It carries the looping ambient that changeVolume fades and
	/// PlayBackGlobalAmbient replaces.
	/// </summary>
	public static AudioSource audioSource1;
	/// <summary>
	/// Second source that can fade, driven by changeAuraVolume and the aura half of
	/// changeVolumeTick.
	/// </summary>
	public static AudioSource auraAudioSource;
	public static AudioSource ambientAudioSource;
	/// <summary>
	/// clear sets its volume to 0 together with audioSource1 and the aura source.
	/// </summary>
	public static AudioSource radioEffectsAudioSource;
	/// <summary>
	/// Every call to the one-shot play overload sends its clip here through PlayOneShot.
	/// </summary>
	public static AudioSource audioSource2;
	/// <summary>
	/// PlayLongGlobalAmbient stays silent while this is set. clear only drops the reference.
	/// </summary>
	public static AudioSource musicAudioSource;
	/// <summary>
	/// clear drops this reference without destroying the component.
	/// </summary>
	public static AudioSource soundPlayDestroyAudioSource;
	public static AudioSource dashWalkingAudioSource;
	/// <summary>
	/// Loops the ticking clock: after the hero winds a clock, and in the first room of level 1.
	/// </summary>
	public static AudioSource ClockSound;
	public static Audio silentAudio;
	/// <summary>
	/// The clip meant to loop on audioSource1. createContent sets it to rooms_hum.
	/// </summary>
	public static Audio globalAmbientAudio;
	/// <summary>
	/// Volume change per second of the running fade, always positive. globalAmbientAudioSign gives
	/// the direction.
	/// </summary>
	private static float globalAmbientAudioSpeed;
	/// <summary>
	/// Seconds left in the running fade on audioSource1. changeVolumeTick counts it down by real
	/// time.
	/// </summary>
	private static float globalAmbientAudioChangingTime;
	/// <summary>
	/// The aura fields mirror the ambient fade fields and drive auraAudioSource in the same way.
	/// </summary>
	private static float auraAudioSpeed;
	private static float auraAudioChangingTime;
	/// <summary>
	/// Volume the fade ends on. changeVolumeTick snaps to it once the time runs out, which absorbs
	/// any overshoot from the last step.
	/// </summary>
	public static float endGlobalAmbientAudioVolume;
	public static float endAuraAudioVolume;
	/// <summary>
	/// 1 while rising, -1 while falling, 0 when no fade is waiting for its final snap.
	/// </summary>
	private static int globalAmbientAudioSign;
	private static int auraAudioSign;
	/// <summary>
	/// Clip to start on audioSource1 once it has faded to 0. A default value, with a null clip,
	/// means nothing is queued.
	/// </summary>
	public static Audio newGlobalAmbientAudio;
	public static Audio newAuraAudio;
	/// <summary>
	/// The hide hum the aura source plays while the hero hides, and plays again when the source has
	/// stopped; the end of the hide clears it.
	/// </summary>
	public static Audio BackgroundFadeSound;
	/// <summary>
	/// clear destroys each entry and its audioSource.
	/// </summary>
	public static List<SoundPlayDestroy> soundPlayDestroyObjects;
	/// <summary>
	/// Real time of the previous changeVolumeTick call. changeVolume also resets it, so a new fade
	/// does not count time that passed before it began.
	/// </summary>
	public static float globalAmbientLastFrameTime;
	/// <summary>
	/// Countdown in seconds shared by PlayKnockKnock, PlayAmbient and PlayLongGlobalAmbient.
	/// loadCategory seeds it, and the value -1 stops PlayKnockKnock for good.
	/// </summary>
	private static float globalAmbientAudioTime;
	/// <summary>
	/// Countdown for PlayBackGlobalAmbient, seeded only by the corridor load. PlayLongGlobalAmbient
	/// also uses the remaining value as a length limit.
	/// </summary>
	private static float longGlobalAmbientAudioTime;
	/// <summary>
	/// Last clip each scheduler played, passed to getRandomSound so the next pick differs whenever
	/// the set has more than one clip.
	/// </summary>
	private static AudioClip globalAmbientPrevAudioClip;
	private static AudioClip globalAmbientBackPrevAudioClip;
	private static AudioClip globalAmbientBehindPrevAudioClip;
	/// <summary>
	/// Same use for PlayEnemyStatePhrase.
	/// </summary>
	private static AudioClip enemyStateAudioClip;
	/// <summary>
	/// Real time of the last ambient sound or phrase. Phrases, and ambients played with
	/// onlyOneTime, wait 10 s after it.
	/// </summary>
	private static float lastFrequentRandomSoundPlay;
	/// <summary>
	/// Set to 3, 6 or 9 by loadCategory from House.dreamNumber; it is the digit in the phrase set
	/// names.
	/// </summary>
	public static int enemyPhraseNumber;
	/// <summary>
	/// Index into knock_knock of the next knock. loadCategory resets it to 0.
	/// </summary>
	private static int knockKnockSoundIndex;
	public static List<Audio> audioList1;
	public static List<Audio> audioList2;
	public static List<Audio> audioList3;
	public static List<Audio> audioList4;
	/// <summary>
	/// The schedulers' waits: 20 to 40 s, 120 to 240 s, and the 10 s phrase gap.
	/// </summary>
	private const float FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MIN = 20f;
	private const float FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MAX = 40f;
	private const float LONG_RANDOM_SOUND_EMIT_PERIOD_MIN = 120f;
	private const float LONG_RANDOM_SOUND_EMIT_PERIOD_MAX = 240f;
	private const float RANDOM_SOUND_EMIT_PERIOD = 10f;

	/// <summary>
	/// Must run before any other member. The sources are created first because clear sets their
	/// volumes and walks soundPlayDestroyObjects. soundProperties must be filled before addSound,
	/// which looks up each clip's entries there.
	/// </summary>
	public static void Initialize()
	{
		GameObject gameObject = Camera.main.gameObject;
		// audioSource1 is the camera's existing AudioSource. The other sources are added as new
		// components on the same object.
		audioSource1 = gameObject.audio;
		auraAudioSource = gameObject.AddComponent<AudioSource>();
		ambientAudioSource = gameObject.AddComponent<AudioSource>();
		radioEffectsAudioSource = gameObject.AddComponent<AudioSource>();
		audioSource2 = gameObject.AddComponent<AudioSource>();
		ClockSound = gameObject.AddComponent<AudioSource>();
		soundPlayDestroyObjects = new List<SoundPlayDestroy>();
		Sounds.enemyStateAudioClip = null;
		Sounds.globalAmbientBehindPrevAudioClip = null;
		Sounds.globalAmbientBackPrevAudioClip = null;
		Sounds.globalAmbientPrevAudioClip = null;
		Sounds.clear();
		Sounds.soundProperties = new Dictionary<string, string>();
		// The addSound and addSoundSet calls below depend on these entries being loaded.
		World.ReadFile("sounds", Sounds.soundProperties, string.Empty, false);
		Sounds.sounds = new Dictionary<string, Sounds.Audio>();
		Sounds.audioSets = new Dictionary<string, List<Sounds.Audio>>();
		Sounds.continuousSounds = new Dictionary<string, Sounds.Audio>();
		// Loaded with cache false, so they stay out of sounds, which loadCategory replaces;
		// continuousSounds keeps them.
		Sounds.continuousSounds["forest_crickets_hum"] = Sounds.addSound("forest_crickets_hum", 0f, false);
		Sounds.continuousSounds["timeline"] = Sounds.addSound("timeline", 0f, false);
		Sounds.moodAudioSets = new Dictionary<string, List<Sounds.Audio>>();
		// Nine sanity_grow clips, stored under the mood key click_aka_sanity.
		Sounds.moodAudioSets["click_aka_sanity"] = Sounds.addSoundSet("sanity_grow", 9, 0, 0f, false);
		// For example, ph_3_enemy_switch_state_RU with 118 lets addSoundSet draw from _1 to _118.
		Sounds.soundSetSizes = new Dictionary<string, int>
		{
			{
				"ph_3_enemy_meet_hero_EN",
				5
			},
			{
				"ph_6_enemy_meet_hero_EN",
				7
			},
			{
				"ph_3_enemy_switch_state_EN",
				48
			},
			{
				"ph_6_enemy_switch_state_EN",
				33
			},
			{
				"ph_3_interior_wait_EN",
				7
			},
			{
				"ph_6_interior_wait_EN",
				0
			},
			{
				"ph_3_repair_light_ghost_EN",
				4
			},
			{
				"ph_6_repair_light_ghost_EN",
				0
			},
			{
				"ph_3_enemy_meet_hero_RU",
				7
			},
			{
				"ph_6_enemy_meet_hero_RU",
				5
			},
			{
				"ph_3_enemy_switch_state_RU",
				118
			},
			{
				"ph_6_enemy_switch_state_RU",
				29
			},
			{
				"ph_3_interior_wait_RU",
				10
			},
			{
				"ph_6_interior_wait_RU",
				0
			},
			{
				"ph_3_repair_light_ghost_RU",
				4
			},
			{
				"ph_6_repair_light_ghost_RU",
				0
			},
			{
				"after_midera_EN",
				43
			},
			{
				"before_midera_EN",
				18
			},
			{
				"poltergeist_behind_EN",
				5
			},
			{
				"after_midera_RU",
				54
			},
			{
				"before_midera_RU",
				21
			},
			{
				"poltergeist_behind_RU",
				10
			}
		};
		// How many files to pick at random from each set, passed to addSoundSet as pickCount. A
		// value of 0 loads the whole set. The ph_9 keys exist only in this table, so ph_9 sizes
		// always come from the ph_3 and ph_6 entries of the first table.
		Sounds.soundSetPicks = new Dictionary<string, int>
		{
			{
				"ph_3_enemy_meet_hero_EN",
				5
			},
			{
				"ph_3_enemy_meet_hero_RU",
				5
			},
			{
				"ph_6_enemy_meet_hero_EN",
				5
			},
			{
				"ph_6_enemy_meet_hero_RU",
				5
			},
			{
				"ph_9_enemy_meet_hero_EN",
				3
			},
			{
				"ph_9_enemy_meet_hero_RU",
				3
			},
			{
				"ph_3_enemy_switch_state_EN",
				15
			},
			{
				"ph_3_enemy_switch_state_RU",
				15
			},
			{
				"ph_6_enemy_switch_state_EN",
				15
			},
			{
				"ph_6_enemy_switch_state_RU",
				15
			},
			{
				"ph_9_enemy_switch_state_EN",
				8
			},
			{
				"ph_9_enemy_switch_state_RU",
				8
			},
			{
				"ph_3_interior_wait_EN",
				7
			},
			{
				"ph_3_interior_wait_RU",
				7
			},
			{
				"ph_6_interior_wait_EN",
				0
			},
			{
				"ph_6_interior_wait_RU",
				0
			},
			{
				"ph_9_interior_wait_EN",
				7
			},
			{
				"ph_9_interior_wait_RU",
				7
			},
			{
				"ph_3_repair_light_ghost_EN",
				4
			},
			{
				"ph_3_repair_light_ghost_RU",
				4
			},
			{
				"ph_6_repair_light_ghost_EN",
				0
			},
			{
				"ph_6_repair_light_ghost_RU",
				0
			},
			{
				"ph_9_repair_light_ghost_EN",
				4
			},
			{
				"ph_9_repair_light_ghost_RU",
				4
			},
			{
				"after_midera_EN",
				20
			},
			{
				"before_midera_EN",
				10
			},
			{
				"poltergeist_behind_EN",
				5
			},
			{
				"after_midera_RU",
				20
			},
			{
				"before_midera_RU",
				11
			},
			{
				"poltergeist_behind_RU",
				5
			}
		};
	}

	/// <summary>
	/// Resets playback state. It zeroes three source volumes, drops the current and queued clips
	/// and any fade time, forgets the music, dash and destroy sources, and destroys every
	/// SoundPlayDestroy together with its source.
	/// </summary>
	private static void clear()
	{
		audioSource1.volume = (auraAudioSource.volume = (radioEffectsAudioSource.volume = 0f));
		globalAmbientAudio = (silentAudio = default(Audio));
		// Fade signs are not reset. If a fade was running, the next changeVolumeTick snaps the
		// volume to the old target, because the time is now 0 while the sign is still set.
		auraAudioChangingTime = (globalAmbientAudioChangingTime = 0f);
		newAuraAudio = (newGlobalAmbientAudio = default(Audio));
		musicAudioSource = null;
		dashWalkingAudioSource = null;
		soundPlayDestroyAudioSource = null;
		for (int i = 0; i < soundPlayDestroyObjects.Count; i++)
		{
			UnityEngine.Object.Destroy(soundPlayDestroyObjects[i].audioSource);
			UnityEngine.Object.Destroy(soundPlayDestroyObjects[i]);
		}
	}

	/// <summary>
	/// Rebuilds sounds and audioSets for one category, so the previous category's clips can no
	/// longer be reached through them. It also seeds the scheduler countdowns and, for the dream
	/// house, the enemy phrase number. Clips loaded here with cache false live only in the
	/// composite lists built here.
	/// </summary>
	private static void loadCategory(global::Sounds.Categories category)
	{
		World.logger.WriteLine("Load " + category.ToString() + " sounds.", false);
		Sounds.sounds = new Dictionary<string, Sounds.Audio>();
		Sounds.audioSets = new Dictionary<string, List<Sounds.Audio>>();
		// With the signs at 0, a running fade moves the volume by 0 each step. It then ends
		// without the final snap and without starting a queued clip.
		Sounds.globalAmbientAudioSign = 0;
		Sounds.auraAudioSign = 0;
		if (category == global::Sounds.Categories.HOUSE)
		{
			Sounds.addSound("basement_hum", 0f, true);
			Sounds.addSound("bathroom_hum", 0f, true);
			Sounds.addSound("bathroom_rats", 0f, true);
			Sounds.addSound("midera_roar_appear", 0f, true);
			Sounds.addSound("midera_roar_appear_pause", 0f, true);
			Sounds.addSound("camera_fly", 0f, true);
			Sounds.addSound("clock_wind_up", 0f, true);
			Sounds.addSound("diary_read", 0f, true);
			Sounds.addSound("door_open_close", 0f, true);
			Sounds.addSound("fire_hum", 0f, true);
			Sounds.addSound("gramophone_music_1", 0f, true);
			Sounds.addSound("hero_house_step_1a", 0f, true);
			Sounds.addSound("hero_house_step_1b", 0f, true);
			Sounds.addSound("ladder_approach", 0f, true);
			Sounds.addSound("ladder_climb", 0f, true);
			Sounds.addSound("light_turn_off", 0f, true);
			Sounds.addSound("light_turn_on", 0f, true);
			Sounds.addSound("new_room_clock", 0f, true);
			Sounds.addSound("poltergeist_s1", 0f, true);
			Sounds.addSound("poltergeist_s2", 0f, true);
			Sounds.addSound("poltergeist_s3", 0f, true);
			Sounds.addSound("poltergeist_b2", 0f, true);
			Sounds.addSound("poltergeist_b5", 0f, true);
			Sounds.addSound("poltergeist_us1", 0f, true);
			Sounds.addSound("poltergeist_us2", 0f, true);
			Sounds.addSound("poltergeist_ub1", 0f, true);
			Sounds.addSound("poltergeist_ub2", 0f, true);
			Sounds.addSound("poltergeist_ub3", 0f, true);
			Sounds.addSound("repair_door", 0f, true);
			Sounds.addSound("roof_hum", 0f, true);
			Sounds.addSound("rooms_hum", 0f, true);
			Sounds.addSound("ticking_clock", 0f, true);
			Sounds.addSound("ventilator_hum", 0f, true);
			Sounds.addSound("wake_up", 0f, true);
			Sounds.addSoundSet("midera_roar_zoom_out", 4, 0, 0f, true);
			// door_close (7, 4) loads four different clips drawn from door_close_1 to
			// door_close_7.
			Sounds.addSoundSet("door_close", 7, 4, 0f, true);
			Sounds.addSoundSet("door_open", 9, 5, 0f, true);
			Sounds.addSoundSet("floor_squeak", 7, 0, 0f, true);
			Sounds.addSoundSet("gramophone_music", 4, 2, 0f, true);
			Sounds.addSoundSet("invasion", 5, 0, 0f, true);
			Sounds.addSoundSet("knock_knock", 6, 0, 0f, true);
			Sounds.addSoundSet("lamp_flicker", 2, 0, 0f, true);
			Sounds.addSoundSet("lamp_sparks", 3, 0, 0f, true);
			Sounds.addSoundSet("light_break", 2, 0, 0f, true);
			Sounds.addSoundSet("poltergeist_disappear", 3, 0, 0f, true);
			Sounds.addSoundSet("radio_music", 6, 2, 0f, true);
			Sounds.addSoundSet("repair_light", 4, 0, 0f, true);
			Sounds.addSoundSet("thunder", 5, 0, 0f, true);
			// Level 1 loads the home set. Every other level loads the dream house set, with hide
			// pairs and phrase sets.
			if (House.level == 1)
			{
				Sounds.addSoundSet("murmur_home", 12, 0, 0f, true);
				// From the third visit poltergeists haunt home too (House.ChangeSettings): their sigh and violin, the
				// clock's losses.
				Sounds.addSound("clock_back_low", 0f, true);
				Sounds.addSound("dybovsky_sigh", 0f, true);
				Sounds.addSoundSet("clock_back", 6, 0, 0f, true);
				Sounds.addSoundSet("violin", 8, 0, 0f, true);
				if (House.dreamNumber == 3)
				{
					Sounds.addSound("diary_lost", 0f, true);
				}
				if (House.dreamNumber == Midera.appearsAfterVisitHomeCount)
				{
					Sounds.addSound("wake_midera_home", 0f, true);
				}
			}
			else
			{
				Sounds.addSound("bed_wheel", 0f, true);
				// The build version suffix picks the language file, e.g. bed_appeared_EN. The 30 s
				// delay is enforced when the clip is played through playContiniousSound.
				Sounds.addSound("bed_appeared_" + World.buildVersion, 30f, true);
				Sounds.addSound("clock_back_low", 0f, true);
				Sounds.addSound("dashenka_cry", 0f, true);
				Sounds.addSound("dybovsky_sigh", 0f, true);
				Sounds.addSound("fear_eye_hum", 0f, true);
				Sounds.addSound("portal_wind_hum", 0f, true);
				Sounds.addSound("spider_step_a", 0f, true);
				Sounds.addSound("spider_step_b", 0f, true);
				Sounds.addSound("spring_hide_" + World.buildVersion, 30f, true);
				Sounds.addSound("sunrise", 0f, true);
				Sounds.addSound("wake_midera_dreamhouse", 0f, true);
				Sounds.addSoundSet("clock_back", 6, 0, 0f, true);
				Sounds.addSoundSet("footprints", 4, 0, 0f, true);
				Sounds.addSoundSet("hide_hum", 4, 2, 0f, true);
				Sounds.addSoundSet("interior_delayed_appear", 6, 0, 0f, true);
				Sounds.addSoundSet("interior_immediate_appear", 6, 0, 0f, true);
				Sounds.addSoundSet("murmur_dreamhouse", 50, 20, 0f, true);
				Sounds.addSoundSet("spring_laugh", 4, 2, 0f, true);
				Sounds.addSoundSet("teleport", 2, 0, 0f, true);
				// Each of the four clips gets a 10 s delay, but playRandomSound checks only the
				// first clip's delay.
				Sounds.addSoundSet("twin_appeared_" + World.buildVersion, 4, 0, 10f, true);
				Sounds.addSoundSet("violin", 8, 0, 0f, true);
				// Before the visit count is reached, the before set is used, e.g. 10 of 18
				// before_midera_EN clips; from that count on, the after set is used.
				if (House.dreamNumber < Midera.appearsAfterVisitHomeCount)
				{
					string beforeMidera = "before_midera_" + World.buildVersion;
					Sounds.addSoundSet(beforeMidera, Sounds.soundSetSizes[beforeMidera], Sounds.soundSetPicks[beforeMidera], 0f, true);
				}
				else
				{
					string afterMidera = "after_midera_" + World.buildVersion;
					Sounds.addSoundSet(afterMidera, Sounds.soundSetSizes[afterMidera], Sounds.soundSetPicks[afterMidera], 0f, true);
				}
				string poltergeistBehind = "poltergeist_behind_" + World.buildVersion;
				Sounds.addSoundSet(poltergeistBehind, Sounds.soundSetSizes[poltergeistBehind], Sounds.soundSetPicks[poltergeistBehind], 0f, true);
				// A new table on each load, so pairs from an earlier load are dropped.
				Sounds.pairAudioSets = new Dictionary<string, List<Sounds.PairAudio>>();
				// pairAudio is a struct, so each Add stores a copy. Overwriting the variable for
				// the next pair leaves earlier entries unchanged.
				global::Sounds.PairAudio pairAudio = default(global::Sounds.PairAudio);
				List<global::Sounds.PairAudio> hidePairs = new List<Sounds.PairAudio>();
				pairAudio.sound = Sounds.loadSound("hide_in_1", 0f);
				pairAudio.secondarySound = Sounds.loadSound("hide_out_1", 0f);
				hidePairs.Add(pairAudio);
				pairAudio.sound = Sounds.loadSound("hide_in_2", 0f);
				pairAudio.secondarySound = Sounds.loadSound("hide_out_2", 0f);
				hidePairs.Add(pairAudio);
				pairAudio.sound = Sounds.loadSound("hide_in_3", 0f);
				pairAudio.secondarySound = Sounds.loadSound("hide_out_3", 0f);
				hidePairs.Add(pairAudio);
				pairAudio.sound = Sounds.loadSound("hide_in_4", 0f);
				pairAudio.secondarySound = Sounds.loadSound("hide_out_4", 0f);
				hidePairs.Add(pairAudio);
				Sounds.pairAudioSets["hide"] = hidePairs;
				// Apartments 1 to 3 use phrase set 3, apartments 4 to 6 use set 6, and all later
				// apartments use set 9. PlayEnemyStatePhrase builds its set name from this number.
				if (House.dreamNumber <= 3)
				{
					Sounds.enemyPhraseNumber = 3;
				}
				else if (House.dreamNumber <= 6)
				{
					Sounds.enemyPhraseNumber = 6;
				}
				else
				{
					Sounds.enemyPhraseNumber = 9;
				}
				// Set 9 has no files of its own. Each ph_9 key gets clips drawn from the ph_3 and
				// ph_6 sets, using the ph_9 pick count for both. For EN switch state that is 8 of
				// 48 plus 8 of 33, 16 clips. For interior wait, ph_6 has size 0, so its pick of 7
				// is clamped to 0 and only the 7 ph_3 clips remain.
				if (Sounds.enemyPhraseNumber == 9)
				{
					string switchState = "ph_9_enemy_switch_state_" + World.buildVersion;
					Sounds.audioSets[switchState] = new List<Sounds.Audio>();
					string switchState3 = "ph_3_enemy_switch_state_" + World.buildVersion;
					// cache false keeps the ph_3 and ph_6 lists out of audioSets, so only the
					// merged ph_9 list is registered.
					Sounds.audioSets[switchState].AddRange(Sounds.addSoundSet(switchState3, Sounds.soundSetSizes[switchState3], Sounds.soundSetPicks[switchState], 0f, false));
					string switchState6 = "ph_6_enemy_switch_state_" + World.buildVersion;
					Sounds.audioSets[switchState].AddRange(Sounds.addSoundSet(switchState6, Sounds.soundSetSizes[switchState6], Sounds.soundSetPicks[switchState], 0f, false));
					string meetHero = "ph_9_enemy_meet_hero_" + World.buildVersion;
					Sounds.audioSets[meetHero] = new List<Sounds.Audio>();
					string meetHero3 = "ph_3_enemy_meet_hero_" + World.buildVersion;
					Sounds.audioSets[meetHero].AddRange(Sounds.addSoundSet(meetHero3, Sounds.soundSetSizes[meetHero3], Sounds.soundSetPicks[meetHero], 0f, false));
					string meetHero6 = "ph_6_enemy_meet_hero_" + World.buildVersion;
					Sounds.audioSets[meetHero].AddRange(Sounds.addSoundSet(meetHero6, Sounds.soundSetSizes[meetHero6], Sounds.soundSetPicks[meetHero], 0f, false));
					string interiorWait = "ph_9_interior_wait_" + World.buildVersion;
					Sounds.audioSets[interiorWait] = new List<Sounds.Audio>();
					string interiorWait3 = "ph_3_interior_wait_" + World.buildVersion;
					Sounds.audioSets[interiorWait].AddRange(Sounds.addSoundSet(interiorWait3, Sounds.soundSetSizes[interiorWait3], Sounds.soundSetPicks[interiorWait], 0f, false));
					string interiorWait6 = "ph_6_interior_wait_" + World.buildVersion;
					Sounds.audioSets[interiorWait].AddRange(Sounds.addSoundSet(interiorWait6, Sounds.soundSetSizes[interiorWait6], Sounds.soundSetPicks[interiorWait], 0f, false));
					string repairLightGhost = "ph_9_repair_light_ghost_" + World.buildVersion;
					Sounds.audioSets[repairLightGhost] = new List<Sounds.Audio>();
					string repairLightGhost3 = "ph_3_repair_light_ghost_" + World.buildVersion;
					Sounds.audioSets[repairLightGhost].AddRange(Sounds.addSoundSet(repairLightGhost3, Sounds.soundSetSizes[repairLightGhost3], Sounds.soundSetPicks[repairLightGhost], 0f, false));
					string repairLightGhost6 = "ph_6_repair_light_ghost_" + World.buildVersion;
					Sounds.audioSets[repairLightGhost].AddRange(Sounds.addSoundSet(repairLightGhost6, Sounds.soundSetSizes[repairLightGhost6], Sounds.soundSetPicks[repairLightGhost], 0f, false));
				}
				else
				{
					// For example, dreamNumber 5 with EN builds ph_6_enemy_switch_state_EN and
					// loads 15 of its 33 clips.
					string switchState = "ph_" + Sounds.enemyPhraseNumber.ToString(World.invariantCultureInfo) + "_enemy_switch_state_" + World.buildVersion;
					Sounds.addSoundSet(switchState, Sounds.soundSetSizes[switchState], Sounds.soundSetPicks[switchState], 0f, true);
					string meetHero = "ph_" + Sounds.enemyPhraseNumber.ToString(World.invariantCultureInfo) + "_enemy_meet_hero_" + World.buildVersion;
					Sounds.addSoundSet(meetHero, Sounds.soundSetSizes[meetHero], Sounds.soundSetPicks[meetHero], 0f, true);
					string interiorWait = "ph_" + Sounds.enemyPhraseNumber.ToString(World.invariantCultureInfo) + "_interior_wait_" + World.buildVersion;
					// For set 6, interior_wait and repair_light_ghost have size 0 and register
					// empty lists. getRandomSound then returns a null clip, which
					// PlayEnemyStatePhrase skips.
					Sounds.addSoundSet(interiorWait, Sounds.soundSetSizes[interiorWait], Sounds.soundSetPicks[interiorWait], 0f, true);
					string repairLightGhost = "ph_" + Sounds.enemyPhraseNumber.ToString(World.invariantCultureInfo) + "_repair_light_ghost_" + World.buildVersion;
					Sounds.addSoundSet(repairLightGhost, Sounds.soundSetSizes[repairLightGhost], Sounds.soundSetPicks[repairLightGhost], 0f, true);
				}
			}
			// Composite set made of uncached clips plus entries shared with other sets. The
			// uncached clips exist only in this list.
			List<Sounds.Audio> scaryHouse = new List<Sounds.Audio>();
			scaryHouse.Add(Sounds.addSound("forest_knocking_2", 0f, false));
			// knock_knock was loaded whole and in order, so indices 4 and 5 are knock_knock_5 and
			// knock_knock_6.
			scaryHouse.Add(Sounds.audioSets["knock_knock"][4]);
			scaryHouse.Add(Sounds.audioSets["knock_knock"][5]);
			scaryHouse.Add(Sounds.addSound("metal_box", 0f, false));
			scaryHouse.Add(Sounds.addSound("sigh_male", 0f, false));
			scaryHouse.AddRange(Sounds.addSoundSet("door_close_scr", 3, 0, 0f, false));
			scaryHouse.AddRange(Sounds.addSoundSet("metal_falls", 2, 0, 0f, false));
			scaryHouse.AddRange(Sounds.addSoundSet("steps", 6, 0, 0f, false));
			scaryHouse.AddRange(Sounds.addSoundSet("window_knock", 3, 0, 0f, false));
			scaryHouse.AddRange(Sounds.addSoundSet("wood_squeak", 7, 0, 0f, false));
			Sounds.audioSets["scary_house"] = scaryHouse;
			List<Sounds.Audio> scaryForest = new List<Sounds.Audio>();
			scaryForest.Add(Sounds.addSound("midera_roar_forest", 0f, false));
			scaryForest.Add(Sounds.addSound("midera_roar_echo", 0f, false));
			scaryForest.AddRange(Sounds.addSoundSet("crow", 2, 0, 0f, false));
			scaryForest.AddRange(Sounds.addSoundSet("female_voice", 14, 0, 0f, false));
			scaryForest.AddRange(Sounds.addSoundSet("owl", 2, 0, 0f, false));
			scaryForest.AddRange(Sounds.addSoundSet("wood_squeak", 7, 0, 0f, false));
			Sounds.audioSets["scary_forest"] = scaryForest;
			// portal_open reuses knock_knock_2 instead of loading a file of its own.
			Sounds.sounds["portal_open"] = Sounds.audioSets["knock_knock"][1];
			// This fixed 20 s matches the spacing PlayKnockKnock uses when dreamNumber is 1.
			if (House.level == 1 && House.dreamNumber == 1)
			{
				Sounds.globalAmbientAudioTime = 20f;
			}
			else
			{
				Sounds.globalAmbientAudioTime = UnityEngine.Random.Range(FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MIN, FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MAX);
			}
			Sounds.knockKnockSoundIndex = 0;
		}
		else if (category == global::Sounds.Categories.FOREST)
		{
			Sounds.addSound("bird_fly_away", 0f, true);
			Sounds.addSound("door_open_close", 0f, true);
			Sounds.addSound("forest_house_hum", 0f, true);
			Sounds.addSound("hero_forest_multi_steps", 0f, true);
			Sounds.addSoundSet("alt_forest_step", 13, 0, 0f, true);
			Sounds.addSoundSet("bird", 4, 0, 0f, true);
			Sounds.addSoundSet("hero_forest_step", 4, 0, 0f, true);
			// The forest and corridor load all 50 murmur files, while the dream house draws 20 of
			// them.
			Sounds.addSoundSet("murmur_dreamhouse", 50, 0, 0f, true);
			Sounds.addSoundSet("poltergeist_disappear", 3, 0, 0f, true);
			List<Sounds.Audio> scaryForest = new List<Sounds.Audio>();
			scaryForest.Add(Sounds.addSound("midera_roar_forest", 0f, false));
			scaryForest.Add(Sounds.addSound("midera_roar_echo", 0f, false));
			scaryForest.AddRange(Sounds.addSoundSet("crow", 2, 0, 0f, false));
			scaryForest.AddRange(Sounds.addSoundSet("female_voice", 14, 0, 0f, false));
			scaryForest.AddRange(Sounds.addSoundSet("owl", 2, 0, 0f, false));
			scaryForest.AddRange(Sounds.addSoundSet("wood_squeak", 7, 0, 0f, false));
			Sounds.audioSets["scary_forest"] = scaryForest;
			Sounds.globalAmbientAudioTime = UnityEngine.Random.Range(FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MIN, FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MAX);
			// Must come after the dictionaries are rebuilt above, or its entries would be thrown
			// away with the old ones.
			Sounds.addDreamInMusicBox();
		}
		else if (category == global::Sounds.Categories.CORRIDOR)
		{
			Sounds.addSound("corridor_midera_came", 0f, true);
			Sounds.addSound("door_open_close", 0f, true);
			Sounds.addSound("hero_house_step_1a", 0f, true);
			Sounds.addSound("hero_house_step_1b", 0f, true);
			Sounds.addSoundSet("murmur_dreamhouse", 50, 0, 0f, true);
			Sounds.addSoundSet("poltergeist_disappear", 3, 0, 0f, true);
			// Any build version other than RU takes the EN branch.
			if (World.buildVersion == "RU")
			{
				Sounds.addSoundSet("winter_poem_RU", 1, 0, 0f, true);
			}
			else
			{
				Sounds.addSoundSet("winter_poem_EN", 2, 0, 0f, true);
			}
			List<Sounds.Audio> scaryCorridor = new List<Sounds.Audio>();
			scaryCorridor.Add(Sounds.addSound("midera_roar_echo", 0f, false));
			scaryCorridor.Add(Sounds.addSound("sigh_male", 0f, false));
			scaryCorridor.Add(Sounds.addSound("whisper", 0f, false));
			scaryCorridor.AddRange(Sounds.addSoundSet("midera_roar_corridor", 2, 0, 0f, false));
			Sounds.audioSets["scary_corridor"] = scaryCorridor;
			Sounds.audioSets["corridor_solo"] = new List<Sounds.Audio>();
			// corridor_solo holds either the piano and spring songs or a single wonder hum. With
			// one clip, getRandomSound returns that clip every time.
			if (Corridor.isEvil)
			{
				Sounds.audioSets["corridor_solo"].Add(Sounds.addSound("piano_play", 0f, false));
				Sounds.audioSets["corridor_solo"].AddRange(Sounds.addSoundSet("spring_song", 2, 0, 0f, false));
			}
			else
			{
				Sounds.audioSets["corridor_solo"].Add(Sounds.addSound("wonder_hum", 0f, false));
			}
			Sounds.globalAmbientAudioTime = UnityEngine.Random.Range(FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MIN, FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MAX);
			// The long countdown is seeded only here, so PlayBackGlobalAmbient gets a 120 to 240 s
			// wait only after a corridor load.
			Sounds.longGlobalAmbientAudioTime = UnityEngine.Random.Range(LONG_RANDOM_SOUND_EMIT_PERIOD_MIN, LONG_RANDOM_SOUND_EMIT_PERIOD_MAX);
			Sounds.addDreamInMusicBox();
		}
		else if (category == global::Sounds.Categories.CREDITS)
		{
			// No countdowns are seeded for the credits. The schedulers keep whatever values the
			// previous load left.
			Sounds.addSound("hero_forest_multi_steps", 0f, true);
			Sounds.addSoundSet("alt_forest_step", 13, 0, 0f, true);
			Sounds.addSoundSet("hero_forest_step", 4, 0, 0f, true);
			// The credits forest has the hero speak its phrase too (Forest.INITIALIZE), to this murmur.
			Sounds.addSoundSet("murmur_dreamhouse", 50, 0, 0f, true);
		}
	}

	/// <summary>
	/// Adds to whichever dictionaries are current, so it has to run after loadCategory has rebuilt
	/// them. loadCategory calls it at the end of the forest and corridor branches.
	/// </summary>
	public static void addDreamInMusicBox()
	{
		Sounds.addSound("dream_in", 0f, true);
		Sounds.addSoundSet("music_box", 5, 0, 0f, true);
	}

	private static global::Sounds.Audio loadSound(string audioFileName, float minPlayDelay = 0f)
	{
		global::Sounds.Audio result = default(global::Sounds.Audio);
		result.name = audioFileName;
		result.audioClip = (Resources.Load("Audio/" + Sounds.soundProperties[audioFileName + "_group"] + "/" + Sounds.soundProperties[audioFileName + "_file"]) as AudioClip);
		result.volume = Convert.ToSingle(Sounds.soundProperties[audioFileName + "_volume"], World.invariantCultureInfo);
		// Storing minus the delay lets the first play pass the delay check at once: with a 30 s
		// delay, at real time 5 the test is 5 + 30 > 30.
		result.timeFromLastPlay = -minPlayDelay;
		result.minPlaydDelay = minPlayDelay;
		if (result.audioClip == null)
		{
			Debug.Log("Audiofile '" + audioFileName + "' was not found.");
		}
		return result;
	}

	/// <summary>
	/// With cache false the clip is only returned, for callers that add it to a composite list.
	/// </summary>
	public static global::Sounds.Audio addSound(string soundName, float minPlayDelay = 0f, bool cache = true)
	{
		global::Sounds.Audio audio = Sounds.loadSound(soundName, minPlayDelay);
		if (cache)
		{
			Sounds.sounds[soundName] = audio;
		}
		return audio;
	}

	/// <summary>
	/// Loads a numbered set "&lt;name&gt;_1", "&lt;name&gt;_2", … and, when cache is true, stores
	/// it under audioSetName. If pickCount is 0, every file from 1 to maxSound is loaded.
	/// Otherwise only pickCount files are loaded, picked at random.
	/// </summary>
	private static List<global::Sounds.Audio> addSoundSet(string audioSetName, int maxSound, int pickCount = 0, float minPlayDelay = 0f, bool cache = true)
	{
		List<global::Sounds.Audio> list = new List<global::Sounds.Audio>();
		if (pickCount == 0)
		{
			for (int i = 1; i <= maxSound; i++)
			{
				list.Add(Sounds.loadSound(audioSetName + "_" + i.ToString(World.invariantCultureInfo), minPlayDelay));
			}
		}
		else
		{
			// Without this clamp, the draw loop below could never find an unused number once all
			// were taken. With maxSound 0 it turns any pick count into 0, so the set comes out
			// empty.
			if (pickCount > maxSound)
			{
				pickCount = maxSound;
			}
			HashSet<int> hashSet = new HashSet<int>();
			// 0 is marked as used so the while loop draws at least once, since fileNumber starts
			// at 0.
			hashSet.Add(0);
			for (int j = 0; j < pickCount; j++)
			{
				int fileNumber = 0;
				while (hashSet.Contains(fileNumber))
				{
					// The int overload of Random.Range excludes its upper bound, so the indices
					// drawn run from 1 to maxSound. For example, murmur_dreamhouse (50, 20)
					// loads 20 different clips drawn from _1 to _50.
					fileNumber = UnityEngine.Random.Range(1, maxSound + 1);
				}
				hashSet.Add(fileNumber);
				list.Add(Sounds.loadSound(audioSetName + "_" + fileNumber.ToString(World.invariantCultureInfo), minPlayDelay));
			}
		}
		if (cache)
		{
			// An existing set with the same name is replaced.
			Sounds.audioSets[audioSetName] = list;
		}
		return list;
	}

	/// <summary>
	/// Copies the named set, adds any extras, then draws until the clip differs from prevAudioClip.
	/// A missing set is logged. An empty set yields a default Audio with a null clip. A set with
	/// one clip returns that clip even if it matches prevAudioClip.
	/// </summary>
	public static global::Sounds.Audio getRandomSound(string audioSetName, AudioClip prevAudioClip = null, List<global::Sounds.Audio> secondAudioSet = null)
	{
		global::Sounds.Audio result = default(global::Sounds.Audio);
		if (Sounds.audioSets.ContainsKey(audioSetName))
		{
			List<global::Sounds.Audio> list = new List<global::Sounds.Audio>(Sounds.audioSets[audioSetName]);
			// scary_house also draws from invasion and door_open_close, which only the house
			// branch loads.
			if (audioSetName == "scary_house")
			{
				list.AddRange(Sounds.audioSets["invasion"]);
				list.Add(Sounds.sounds["door_open_close"]);
			}
			if (secondAudioSet != null)
			{
				list.AddRange(secondAudioSet);
			}
			if (list.Count > 0)
			{
				if (list.Count == 1)
				{
					result = list[0];
				}
				else
				{
					// Seeding with prevAudioClip forces at least one draw. With a null
					// prevAudioClip, the loop runs until a clip with a non-null AudioClip comes
					// up.
					result.audioClip = prevAudioClip;
					while (result.audioClip == prevAudioClip)
					{
						int index = UnityEngine.Random.Range(0, list.Count);
						result = list[index];
					}
				}
			}
		}
		else
		{
			World.logger.WriteLine("EXCEPTION: There is no audio set '" + audioSetName + "'", false);
		}
		return result;
	}

	/// <summary>
	/// Same picking rule as getRandomSound, without extras or logging. With one clip and no
	/// previous clip, it returns that clip directly.
	/// </summary>
	public static global::Sounds.Audio getSoundByMood(string moodType, AudioClip prevAudioClip = null)
	{
		List<global::Sounds.Audio> list = Sounds.moodAudioSets[moodType];
		global::Sounds.Audio result = default(global::Sounds.Audio);
		if (list.Count > 0)
		{
			if (list.Count == 1 && prevAudioClip == null)
			{
				result = list[0];
			}
			else
			{
				result.audioClip = prevAudioClip;
				while (result.audioClip == prevAudioClip)
				{
					int index = UnityEngine.Random.Range(0, list.Count);
					result = list[index];
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Draws one pair at random and returns its first sound. For hide, the matching second sound
	/// goes to World.hero.UnhideSound, so the in and out clips of a pair stay together.
	/// </summary>
	public static global::Sounds.Audio getPairSound(string pairName)
	{
		List<global::Sounds.PairAudio> list = Sounds.pairAudioSets[pairName];
		int index = UnityEngine.Random.Range(0, list.Count);
		global::Sounds.Audio sound = list[index].sound;
		if (pairName == "hide")
		{
			World.hero.UnhideSound = list[index].secondarySound;
		}
		return sound;
	}

	/// <summary>
	/// A volume of 0 or more overrides the clip's own volume, and the default -1 keeps the stored
	/// one. A null clip is logged instead of played.
	/// </summary>
	public static void play(AudioSource audioSource, global::Sounds.Audio sound, float volume = -1f, bool writeToLog = true)
	{
		if (sound.audioClip != null)
		{
			float playVolume;
			if (volume >= 0f)
			{
				playVolume = volume;
			}
			else
			{
				playVolume = sound.volume;
			}
			// The logged name is the clip's string form with its last 24 characters removed.
			string clipText = sound.audioClip.ToString();
			string clipName = clipText.Remove(clipText.Length - 24, 24);
			if (writeToLog)
			{
				World.logger.WriteLine("Play single sound '" + clipName + "'.", false);
			}
			Sounds.audioSource2.PlayOneShot(sound.audioClip, playVolume);
		}
		else
		{
			World.logger.WriteLine("EXCEPTION: AudioClip is null.", false);
		}
	}

	/// <summary>
	/// Assigns the clip to the given source and starts it at once. With changeWithFade,
	/// audioSource1 and auraAudioSource fade from their current volume to the target over 3 s while
	/// the clip already plays. For any other source with changeWithFade, the volume is left as it
	/// was.
	/// </summary>
	public static void play(AudioSource audioSource, global::Sounds.Audio sound, bool changeWithFade = false, bool isLooped = true, float volume = -1f, bool writeToLog = true)
	{
		audioSource.clip = sound.audioClip;
		audioSource.loop = isLooped;
		float playVolume;
		if (volume >= 0f)
		{
			playVolume = volume;
		}
		else
		{
			playVolume = sound.volume;
		}
		if (changeWithFade)
		{
			if (audioSource == Sounds.audioSource1)
			{
				Sounds.changeVolume(playVolume, default(global::Sounds.Audio), 3f);
			}
			else if (audioSource == Sounds.auraAudioSource)
			{
				Sounds.changeAuraVolume(playVolume, default(global::Sounds.Audio), 3f);
			}
		}
		else
		{
			audioSource.volume = playVolume;
		}
		string clipText = sound.audioClip.ToString();
		string clipName = clipText.Remove(clipText.Length - 24, 24);
		if (writeToLog)
		{
			World.logger.WriteLine("Play continuous sound '" + clipName + "'.", false);
		}
		audioSource.Play();
	}

	/// <summary>
	/// Plays a cached clip once, through the one-shot overload, only if more than its minPlaydDelay
	/// has passed since its last play. Audio is a struct, so the new time is written back into
	/// sounds; otherwise the next check would see the old time. For example, with a 30 s delay, a
	/// play at 5 s blocks further calls until after 35 s.
	/// </summary>
	public static void playContiniousSound(AudioSource audioSource, string soundName, float volume = -1f)
	{
		global::Sounds.Audio audio = Sounds.sounds[soundName];
		if (Time.realtimeSinceStartup - audio.timeFromLastPlay > audio.minPlaydDelay)
		{
			Sounds.play(audioSource, audio, volume, true);
			audio.timeFromLastPlay = Time.realtimeSinceStartup;
			Sounds.sounds[soundName] = audio;
		}
	}

	/// <summary>
	/// The delay check uses element 0 of the set. After a play, slot 0 of the set gets the new time.
	/// </summary>
	public static void playRandomSound(AudioSource audioSource, string audioSetName, float volume = -1f)
	{
		// No previous clip is passed, so the same clip can come up twice in a row.
		global::Sounds.Audio audio = Sounds.getRandomSound(audioSetName, null, null);
		if (Time.realtimeSinceStartup - Sounds.audioSets[audioSetName][0].timeFromLastPlay > Sounds.audioSets[audioSetName][0].minPlaydDelay)
		{
			Sounds.play(audioSource, audio, volume, true);
			audio = Sounds.audioSets[audioSetName][0];
			audio.timeFromLastPlay = Time.realtimeSinceStartup;
			Sounds.audioSets[audioSetName][0] = audio;
		}
	}

	/// <summary>
	/// House setup: loads the house category and starts rooms_hum looping on audioSource1, fading
	/// over 3 s to its own volume. It also plays wake_up once unless World.globalOption is set.
	/// </summary>
	public static void createContent()
	{
		Sounds.loadCategory(global::Sounds.Categories.HOUSE);
		Sounds.globalAmbientAudio = Sounds.sounds["rooms_hum"];
		Sounds.play(Sounds.audioSource1, Sounds.globalAmbientAudio, true, true, -1f, true);
		if (!World.globalOption)
		{
			Sounds.play(Sounds.audioSource2, Sounds.sounds["wake_up"], -1f, true);
		}
		// -10 makes the 10 s phrase gap already passed at any positive real time, so the first
		// phrase is not held back.
		Sounds.lastFrequentRandomSoundPlay = -RANDOM_SOUND_EMIT_PERIOD;
	}

	/// <summary>
	/// The crickets hum comes from continuousSounds, so it exists whichever category was loaded.
	/// </summary>
	public static void createContent(global::Sounds.Categories category)
	{
		Sounds.loadCategory(category);
		Sounds.play(Sounds.audioSource1, Sounds.continuousSounds["forest_crickets_hum"], true, true, -1f, true);
	}

	/// <summary>
	/// Only loads the corridor category; no ambient loop is started here.
	/// </summary>
	public static void createCorridorContent()
	{
		Sounds.loadCategory(global::Sounds.Categories.CORRIDOR);
	}

	/// <summary>
	/// Fades audioSource1 from its current volume to endVolume over changeTime seconds, and queues
	/// audio to start once the volume reaches 0. The speed is the volume gap divided by the time:
	/// 0.2 to 0.8 over 3 s gives 0.2 per second with sign 1. If the source is already at the target
	/// and the target is 0, the clip swap happens at once.
	/// </summary>
	public static void changeVolume(float endVolume, [Optional] global::Sounds.Audio audio, float changeTime = 3f)
	{
		// Stored even when no fade starts, so passing the default clears any clip queued earlier.
		Sounds.newGlobalAmbientAudio = audio;
		if (endVolume != Sounds.audioSource1.volume)
		{
			Sounds.endGlobalAmbientAudioVolume = endVolume;
			Sounds.globalAmbientAudioChangingTime = changeTime;
			if (Sounds.endGlobalAmbientAudioVolume > Sounds.audioSource1.volume)
			{
				Sounds.globalAmbientAudioSign = 1;
				Sounds.globalAmbientAudioSpeed = (Sounds.endGlobalAmbientAudioVolume - Sounds.audioSource1.volume) / Sounds.globalAmbientAudioChangingTime;
			}
			else
			{
				Sounds.globalAmbientAudioSign = -1;
				Sounds.globalAmbientAudioSpeed = (Sounds.audioSource1.volume - Sounds.endGlobalAmbientAudioVolume) / Sounds.globalAmbientAudioChangingTime;
			}
		}
		else if (endVolume == 0f)
		{
			Sounds.audioSource1.volume = 0f;
			Sounds.audioSource1.clip = null;
			if (Sounds.newGlobalAmbientAudio.audioClip != null)
			{
				Sounds.play(Sounds.audioSource1, Sounds.newGlobalAmbientAudio, true, true, -1f, true);
				Sounds.newGlobalAmbientAudio = default(global::Sounds.Audio);
			}
		}
		// Resetting the tick clock keeps the first step of the new fade from counting time that
		// passed before this call.
		Sounds.globalAmbientLastFrameTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Same fade logic for auraAudioSource. It does not reset globalAmbientLastFrameTime, so its
	/// first step uses the time since the last tick.
	/// </summary>
	public static void changeAuraVolume(float endVolume, [Optional] global::Sounds.Audio audio, float changeTime = 3f)
	{
		Sounds.newAuraAudio = audio;
		if (endVolume != Sounds.auraAudioSource.volume)
		{
			Sounds.endAuraAudioVolume = endVolume;
			Sounds.auraAudioChangingTime = changeTime;
			if (Sounds.endAuraAudioVolume > Sounds.auraAudioSource.volume)
			{
				Sounds.auraAudioSign = 1;
				Sounds.auraAudioSpeed = (Sounds.endAuraAudioVolume - Sounds.auraAudioSource.volume) / Sounds.auraAudioChangingTime;
			}
			else
			{
				Sounds.auraAudioSign = -1;
				Sounds.auraAudioSpeed = (Sounds.auraAudioSource.volume - Sounds.endAuraAudioVolume) / Sounds.auraAudioChangingTime;
			}
		}
		else if (endVolume == 0f)
		{
			Sounds.auraAudioSource.volume = 0f;
			Sounds.auraAudioSource.clip = null;
			if (Sounds.newAuraAudio.audioClip != null)
			{
				Sounds.play(Sounds.auraAudioSource, Sounds.newAuraAudio, true, true, -1f, true);
				Sounds.newAuraAudio = default(global::Sounds.Audio);
			}
		}
	}

	/// <summary>
	/// Advances both fades by the real time since the previous call, so it keeps working while
	/// Time.timeScale is 0. While time remains, the volume moves by sign × elapsed × speed. The
	/// call after the time runs out snaps to the target and clears the sign. A fade down that
	/// reaches 0 clears the clip and starts any queued clip, which fades in over 3 s.
	/// </summary>
	public static void changeVolumeTick()
	{
		float elapsed = Time.realtimeSinceStartup - Sounds.globalAmbientLastFrameTime;
		Sounds.globalAmbientLastFrameTime = Time.realtimeSinceStartup;
		if (Sounds.globalAmbientAudioChangingTime > 0f)
		{
			Sounds.globalAmbientAudioChangingTime -= elapsed;
			// For example, speed 0.2 with 0.016 s elapsed adds 0.0032. The last step may overshoot
			// slightly before the snap.
			Sounds.audioSource1.volume += Sounds.globalAmbientAudioSign * elapsed * Sounds.globalAmbientAudioSpeed;
		}
		else if (Sounds.globalAmbientAudioSign == 1)
		{
			Sounds.audioSource1.volume = Sounds.endGlobalAmbientAudioVolume;
			Sounds.globalAmbientAudioSign = 0;
		}
		else if (Sounds.globalAmbientAudioSign == -1)
		{
			Sounds.audioSource1.volume = Sounds.endGlobalAmbientAudioVolume;
			Sounds.globalAmbientAudioSign = 0;
			if (Sounds.audioSource1.volume == 0f)
			{
				Sounds.audioSource1.clip = null;
				if (Sounds.newGlobalAmbientAudio.audioClip != null)
				{
					Sounds.play(Sounds.audioSource1, Sounds.newGlobalAmbientAudio, true, true, -1f, true);
					Sounds.newGlobalAmbientAudio = default(global::Sounds.Audio);
				}
			}
		}
		if (Sounds.auraAudioChangingTime > 0f)
		{
			Sounds.auraAudioChangingTime -= elapsed;
			Sounds.auraAudioSource.volume += Sounds.auraAudioSign * elapsed * Sounds.auraAudioSpeed;
		}
		else if (Sounds.auraAudioSign == 1)
		{
			Sounds.auraAudioSource.volume = Sounds.endAuraAudioVolume;
			Sounds.auraAudioSign = 0;
		}
		else if (Sounds.auraAudioSign == -1)
		{
			Sounds.auraAudioSource.volume = Sounds.endAuraAudioVolume;
			if (Sounds.auraAudioSource.volume == 0f)
			{
				Sounds.auraAudioSource.clip = null;
			}
			Sounds.auraAudioSign = 0;
			// Only the queued clip reference is cleared here, not the whole queued Audio as in the
			// ambient branch.
			if (Sounds.auraAudioSource.volume == 0f && Sounds.newAuraAudio.audioClip != null)
			{
				Sounds.play(Sounds.auraAudioSource, Sounds.newAuraAudio, true, true, -1f, true);
				Sounds.newAuraAudio.audioClip = null;
			}
		}
	}

	/// <summary>
	/// Plays knock_knock on its own schedule. When dreamNumber is 1 it plays knocks 1, 3 and 4, 20
	/// s apart, then sets the countdown to -1 and stops. In later dreams it plays a random knock
	/// every 20 to 40 s.
	/// </summary>
	public static void PlayKnockKnock()
	{
		// globalAmbientAudioTime is shared with PlayAmbient and
		// PlayLongGlobalAmbient, so only one of these schedulers should run at a time.
		if (Sounds.globalAmbientAudioTime > 0f)
		{
			Sounds.globalAmbientAudioTime -= Time.deltaTime;
			return;
		}
		// Only the value set below is ever exactly -1. A countdown that runs past 0 lands on other
		// negative values and still plays.
		if (Sounds.globalAmbientAudioTime == -1f)
		{
			return;
		}
		World.logger.WriteLine("KNOCK-KNOCK_SOUND has occured.", false);
		global::Sounds.Audio audio = Sounds.audioSets["knock_knock"][Sounds.knockKnockSoundIndex];
		Sounds.play(Sounds.audioSource2, audio, -1f, true);
		if (House.dreamNumber == 1)
		{
			if (Sounds.knockKnockSoundIndex == 0)
			{
				Sounds.knockKnockSoundIndex = 2;
				Sounds.globalAmbientAudioTime = 20f;
			}
			else if (Sounds.knockKnockSoundIndex == 2)
			{
				Sounds.knockKnockSoundIndex = 3;
				Sounds.globalAmbientAudioTime = 20f;
			}
			else
			{
				Sounds.globalAmbientAudioTime = -1f;
			}
		}
		else
		{
			// The int overload of Random.Range excludes its upper bound, so any loaded knock can
			// come next.
			Sounds.knockKnockSoundIndex = UnityEngine.Random.Range(0, Sounds.audioSets["knock_knock"].Count);
			Sounds.globalAmbientAudioTime = UnityEngine.Random.Range(FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MIN, FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MAX);
		}
	}

	/// <summary>
	/// Each time the shared countdown runs out, plays a random clip of the set on audioSource2,
	/// avoiding the previous clip, then waits 20 to 40 s. With onlyOneTime it also waits 10 s after
	/// the last phrase or ambient sound, and the countdown does not move during that wait.
	/// </summary>
	public static void PlayAmbient(string audioSetName, bool onlyOneTime = false)
	{
		if (onlyOneTime && Time.realtimeSinceStartup - Sounds.lastFrequentRandomSoundPlay <= RANDOM_SOUND_EMIT_PERIOD)
		{
			return;
		}
		if (Sounds.globalAmbientAudioTime > 0f)
		{
			Sounds.globalAmbientAudioTime -= Time.deltaTime;
			return;
		}
		World.logger.WriteLine("RANDOM_SOUND has occured.", false);
		global::Sounds.Audio randomSound = Sounds.getRandomSound(audioSetName, Sounds.globalAmbientPrevAudioClip, null);
		Sounds.play(Sounds.audioSource2, randomSound, -1f, true);
		Sounds.globalAmbientAudioTime = UnityEngine.Random.Range(FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MIN, FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MAX);
		Sounds.globalAmbientPrevAudioClip = randomSound.audioClip;
		Sounds.lastFrequentRandomSoundPlay = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Shares the countdown with PlayAmbient but plays only while audioSource1 holds no clip and no
	/// music source is set. It also plays only a clip that ends at least 5 s before the long
	/// countdown: a 50 s clip with 120 s left plays, since 55 &lt; 120. The countdown is reset even
	/// when nothing played, so the next try comes 20 to 40 s later.
	/// </summary>
	public static void PlayLongGlobalAmbient(string audioSetName)
	{
		if (Sounds.globalAmbientAudioTime > 0f)
		{
			Sounds.globalAmbientAudioTime -= Time.deltaTime;
			return;
		}
		if (Sounds.audioSource1.clip == null && Sounds.musicAudioSource == null)
		{
			World.logger.WriteLine("RANDOM_SOUND has occured.", false);
			global::Sounds.Audio randomSound = Sounds.getRandomSound(audioSetName, Sounds.globalAmbientPrevAudioClip, null);
			if (randomSound.audioClip.length + 5f < Sounds.longGlobalAmbientAudioTime)
			{
				Sounds.play(Sounds.audioSource2, randomSound, -1f, true);
				Sounds.globalAmbientPrevAudioClip = randomSound.audioClip;
			}
		}
		Sounds.globalAmbientAudioTime = UnityEngine.Random.Range(FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MIN, FREQUENT_RANDOM_SOUND_EMIT_PERIOD_MAX);
	}

	/// <summary>
	/// Every 120 to 240 s, replaces audioSource1's clip with a random one from the set. The clip
	/// plays once, not looped, at its own volume and with no fade.
	/// </summary>
	public static void PlayBackGlobalAmbient(string audioSetName)
	{
		if (Sounds.longGlobalAmbientAudioTime > 0f)
		{
			Sounds.longGlobalAmbientAudioTime -= Time.deltaTime;
			return;
		}
		World.logger.WriteLine("LONG_RANDOM_SOUND has occured.", false);
		global::Sounds.Audio randomSound = Sounds.getRandomSound(audioSetName, Sounds.globalAmbientBackPrevAudioClip, null);
		Sounds.play(Sounds.audioSource1, randomSound, false, false, -1f, true);
		Sounds.globalAmbientBackPrevAudioClip = randomSound.audioClip;
		Sounds.longGlobalAmbientAudioTime = UnityEngine.Random.Range(LONG_RANDOM_SOUND_EMIT_PERIOD_MIN, LONG_RANDOM_SOUND_EMIT_PERIOD_MAX);
	}

	/// <summary>
	/// Each call has an even chance to try a phrase from the set named with the build version
	/// suffix, e.g. poltergeist_behind_EN. There is no timer, so how often it plays depends on how
	/// often it is called. A successful play sets lastFrequentRandomSoundPlay, which holds back
	/// other phrases for 10 s.
	/// </summary>
	public static void PlayBehindGlobalAmbient(string audioSetName)
	{
		if (UnityEngine.Random.value < 0.5f)
		{
			global::Sounds.Audio randomSound = Sounds.getRandomSound(audioSetName + "_" + World.buildVersion, Sounds.globalAmbientBehindPrevAudioClip, null);
			if (randomSound.audioClip != null)
			{
				World.logger.WriteLine("Play random phrase.", false);
				Sounds.play(Sounds.audioSource2, randomSound, -1f, true);
				Sounds.globalAmbientBehindPrevAudioClip = randomSound.audioClip;
				Sounds.lastFrequentRandomSoundPlay = Time.realtimeSinceStartup;
			}
		}
	}

	/// <summary>
	/// Plays at most one phrase per 10 s, from the set chosen by enemyPhraseNumber: 6 with
	/// enemy_switch_state and EN reads ph_6_enemy_switch_state_EN. An empty or missing set gives a
	/// null clip, and nothing plays. With writeToCustomLog outside debug mode, it also records a
	/// phrase event lasting the clip length plus 0.5 s.
	/// </summary>
	public static void PlayEnemyStatePhrase(string audioSetName, bool writeToCustomLog = false)
	{
		if (Time.realtimeSinceStartup - Sounds.lastFrequentRandomSoundPlay > RANDOM_SOUND_EMIT_PERIOD)
		{
			global::Sounds.Audio randomSound = Sounds.getRandomSound(string.Concat(new string[]
			{
				"ph_",
				Sounds.enemyPhraseNumber.ToString(World.invariantCultureInfo),
				"_",
				audioSetName,
				"_",
				World.buildVersion
			}), Sounds.enemyStateAudioClip, null);
			if (randomSound.audioClip != null)
			{
				World.logger.WriteLine("Play enemy state phrase.", false);
				Sounds.play(Sounds.audioSource2, randomSound, -1f, true);
				Sounds.enemyStateAudioClip = randomSound.audioClip;
				Sounds.lastFrequentRandomSoundPlay = Time.realtimeSinceStartup;
				if (writeToCustomLog && !World.debugMode)
				{
					TimeEvent.Start(House.levelTime);
					TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "mob_phrase", randomSound.audioClip.length + 0.5f, false, false, false);
				}
			}
		}
	}

	/// <summary>
	/// Plays a violin clip and sets detectHero under three conditions: the object's visibility is
	/// exactly 1, the hero is in NORMAL state, and the object is left of the hero with Direction -1
	/// or right of the hero with Direction 1. detectHero is never set back to false, so an earlier
	/// true stays.
	/// </summary>
	public static void checkViolin(Visibility invisibility, ref bool detectHero, string logText = "")
	{
		if (invisibility.visibility == 1f && World.hero.State == Hero.States.NORMAL && ((invisibility.XPos < World.hero.XPos && World.hero.Direction == -1) || (invisibility.XPos > World.hero.XPos && World.hero.Direction == 1)))
		{
			Sounds.play(Sounds.audioSource2, Sounds.getRandomSound("violin", null, null), -1f, true);
			detectHero = true;
			if (logText != string.Empty)
			{
				TimeEvent.Start(TimeEvent.EventTypes.PHRASE, logText, 3f, false, false, false);
			}
		}
	}

	/// <summary>
	/// Starts the ticking loop on ClockSound unless it is already playing.
	/// </summary>
	public static void PlayClock()
	{
		if (!Sounds.ClockSound.isPlaying)
		{
			Sounds.play(Sounds.ClockSound, Sounds.sounds["ticking_clock"], false, true, -1f, true);
		}
	}

	/// <summary>
	/// FindObjectsOfType returns only active loaded objects, so sources on inactive objects are not
	/// paused.
	/// </summary>
	public static void pauseAllSources()
	{
		World.logger.WriteLine("Pause all audio sources.", false);
		AudioSource[] array = UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		foreach (AudioSource audioSource in array)
		{
			audioSource.Pause();
		}
	}

	/// <summary>
	/// Any enabled source that is not playing gets Play, including sources that were stopped rather
	/// than paused.
	/// </summary>
	public static void playAllSources()
	{
		World.logger.WriteLine("Play all audio sources.", false);
		AudioSource[] array = UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		foreach (AudioSource audioSource in array)
		{
			if (!audioSource.isPlaying && audioSource.enabled)
			{
				audioSource.Play();
			}
		}
	}

	/// <summary>
	/// Clears every source's clip, then resets state through clear, which also destroys the
	/// SoundPlayDestroy objects and their sources.
	/// </summary>
	public static void stopAllSources()
	{
		World.logger.WriteLine("Stop all audio sources.", false);
		AudioSource[] array = UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		foreach (AudioSource audioSource in array)
		{
			audioSource.clip = null;
		}
		Sounds.clear();
	}

	/// <summary>
	/// Drops the category tables; continuousSounds, moodAudioSets and soundProperties stay.
	/// loadCategory builds sounds and audioSets again, but pairAudioSets comes back only with a
	/// dream house load.
	/// </summary>
	public static void unloadSounds()
	{
		World.logger.WriteLine("Unload all sounds.", false);
		Sounds.sounds = null;
		Sounds.audioSets = null;
		Sounds.pairAudioSets = null;
	}

	/// <summary>
	/// A value type: every read from a dictionary or list is a copy, so changed fields only stick
	/// when the copy is stored back, as playContiniousSound and playRandomSound do.
	/// </summary>
	public struct Audio
	{
		public Audio(string audioName, AudioClip audio, float audioVolume = 1f, float time = 0f, float delay = 0f)
		{
			this.name = audioName;
			this.audioClip = audio;
			this.volume = audioVolume;
			this.timeFromLastPlay = time;
			this.minPlaydDelay = delay;
		}

		public string name;

		public AudioClip audioClip;

		public float volume;

		/// <summary>
		/// Holds the real time of the last play, not an elapsed time. loadSound starts it at minus
		/// the delay.
		/// </summary>
		public float timeFromLastPlay;

		/// <summary>
		/// Minimum number of seconds between plays, checked by playContiniousSound and
		/// playRandomSound.
		/// </summary>
		public float minPlaydDelay;
	}

	/// <summary>
	/// Two linked clips. getPairSound returns sound and, for hide, hands secondarySound to the
	/// hero.
	/// </summary>
	public struct PairAudio
	{
		public global::Sounds.Audio sound;

		public global::Sounds.Audio secondarySound;
	}

	/// <summary>
	/// Chooses the branch of loadCategory. CREDITS loads the fewest sounds.
	/// </summary>
	public enum Categories
	{
		HOUSE,
		FOREST,
		CORRIDOR,
		CREDITS
	}
}

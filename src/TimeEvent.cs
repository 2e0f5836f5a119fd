/*
 * Loads a table of conditional character lines from the "phrases" file and runs a static queue of
 * timed game events: movies, phrases, tutorial hints and camera zooms. LoadPhrases must run first.
 * It fills phrases, builds the counterValues queues and sets the per-event show limits in
 * eventCounts. Start(float) or Clear must then create the queue before the other Start overloads
 * or Update touch it. Start queues an event if its limit is not reached, and Update fires each due
 * event once the hero is free. PlayPhrase filters the table by chance, play mode, house, portal
 * and counters, then picks one line at random. NextLevel and ResetAll restore per-level or all of
 * that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TimeEvent {
    /// <summary>
    /// One entry of the phrases table, assembled from every file key sharing the prefix before the
    /// first underscore. It is a value type, so any change must be written back into the dictionary
    /// to stick.
    /// </summary>
    public struct Phrase {
        public PhraseTypes type;

        /// <summary>
        /// Line names with weights, parsed with a scale of 100; PlayPhrase passes them to
        /// Parsing.AccumulateProbabilityString, whose result is the line name that gets played.
        /// </summary>
        public Dictionary<string, float> strings;

        /// <summary>
        /// Event name mapped to a chance on the 0-100 scale that PlayPhrase rolls against; REDUCE
        /// modes divide these in place after each play.
        /// </summary>
        public Dictionary<string, float> events;

        /// <summary>
        /// Play mode and value as loaded; for the REDUCE modes the value is the divisor applied to
        /// the event chances.
        /// </summary>
        public Playcount playcount;

        /// <summary>
        /// Working copy read by PlayPhrase; NextLevel (REDUCE_PER_LEVEL only) and ResetAll copy
        /// playcount.value back into it.
        /// </summary>
        public Playcount currentPlaycount;

        public PhraseHouse house;

        /// <summary>
        /// Minimum House.dreamNumber before the phrase may play; defaults to 1.
        /// </summary>
        public int visitHome;

        /// <summary>
        /// The phrase may play only when value equals the smallest value left in
        /// counterValues[name]; a value of -1 means no counter.
        /// </summary>
        public Counter counter;

        /// <summary>
        /// The phrase waits until the named counter's queue is empty or its smallest remaining
        /// value exceeds this value; -1 means no such wait.
        /// </summary>
        public Counter counterInit;

        public PortalTypes portal;

        /// <summary>
        /// Set on every play; blocks ONCE and ONCE_PER_LEVEL phrases from playing again until
        /// NextLevel (ONCE_PER_LEVEL) or ResetAll clears it.
        /// </summary>
        public bool played;
    }

    /// <summary>
    /// HERO lines are spoken by the hero and DIARY lines open a diary entry; a NONE phrase can
    /// still be chosen, which uses up that pick with nothing shown.
    /// </summary>
    public enum PhraseTypes {
        HERO,
        DIARY,
        NONE
    }

    public struct PhraseHouse {
        public HouseTypes type;

        public int[] houses;
    }

    /// <summary>
    /// OWN matches House.level 1, OTHER_ANY matches any level except 1, and OTHER matches only
    /// levels listed in houses.
    /// </summary>
    public enum HouseTypes {
        ANY,
        OWN,
        OTHER_ANY,
        OTHER
    }

    public struct Playcount {
        public PlaycountTypes type;
        public float value;
    }

    /// <summary>
    /// ONCE plays once until ResetAll; REDUCE can repeat, but each play divides its chances, e.g.
    /// value 2 turns a chance of 80 into 40, then 20. The _PER_LEVEL variants are also touched by
    /// NextLevel.
    /// </summary>
    public enum PlaycountTypes {
        ONCE,
        REDUCE,
        ONCE_PER_LEVEL,
        REDUCE_PER_LEVEL
    }

    /// <summary>
    /// Show limit for one event name. Start checks it when an event is queued, and Update raises
    /// count only when the event actually fires.
    /// </summary>
    public struct EventCount {
        public int maxCount;

        public int count;

        public EventCount(int maxCount) {
            this.maxCount = maxCount;
            count = 0;
        }
    }

    public struct Counter {
        public string name;

        public int value;

        public Counter(string name, int value) {
            this.name = name;
            this.value = value;
        }
    }

    public enum PortalTypes {
        ANY,
        NO_PORTAL,
        PORTAL
    }

    /// <summary>
    /// MOVIE plays a scene through Movie.Play, PHRASE goes through PlayPhrase, TUTORIAL sets the
    /// HUD tutorial type, and PHRASE_ZOOM flies the camera to a stored position.
    /// </summary>
    public enum EventTypes {
        MOVIE,
        PHRASE,
        TUTORIAL,
        PHRASE_ZOOM
    }

    /// <summary>
    /// A queued event. Its delay counts from lastEventTime, not from when it was queued, and force
    /// lets it fire while the hero's heroObject is shown.
    /// </summary>
    private struct DelayedEvent {
        public EventTypes type;

        public string name;

        public float delay;

        public Vector3 position;

        public bool force;

        public DelayedEvent(EventTypes type, string name, float delay = 0f, bool force = false) {
            this.type = type;
            this.name = name;
            this.delay = delay;
            position = Vector3.zero;
            this.force = force;
        }

        /// <summary>
        /// Positioned events always have force false, so they wait whenever heroObject is shown.
        /// </summary>
        public DelayedEvent(EventTypes type, string name, float delay, Vector3 position) {
            this.type = type;
            this.name = name;
            this.delay = delay;
            this.position = position;
            force = false;
        }
    }

    /// <summary>
    /// Pending events in queue order; it stays null until Start(float) or Clear creates it.
    /// </summary>
    private static System.Collections.Generic.List<DelayedEvent> delayedEvents;

    /// <summary>
    /// Time of the last fired event, on whatever clock the caller passes to Update. Delays count
    /// from it, so queued events form a chain: with lastEventTime 10 and delays 2 and 5, the first
    /// fires at 12 and the second then needs 17.
    /// </summary>
    public static float lastEventTime;

    /// <summary>
    /// Set when the chosen hero line is replic_wake_1; cleared only by ResetAll here.
    /// </summary>
    public static bool wakePhrasePlayed;

    /// <summary>
    /// Set when the chosen hero line is replic_enter_13; cleared only by ResetAll here.
    /// </summary>
    public static bool enterPhrasePlayed;

    public static bool first_phrase_on_midera_wake_played;

    /// <summary>
    /// While false, NextLevel gives both zoom-out tutorials a fresh limit of 10 shows.
    /// </summary>
    public static bool zoomOutTutorialShown;

    public static bool winterPoemPlayed;

    public static bool corridor_midera_came_music_played;

    // Set by the camera once Midera's first zoom-out roar has played; later roars are left to chance.
    public static bool mideraRoarPlayed;

    // The room that collapsed last when an interior became fully visible (-1: none yet).
    public static int lastRoomID = -1;

    // Hints run once the phrase and event tables are loaded (their show limits live in eventCounts).
    public static bool IsInitialized { get { return eventCounts != null; } }

    // Tutorial hints are on; each hint's own show limit still applies.
    public static bool AreTutorialsEnabled = true;

    /// <summary>
    /// Keyed by the phrase prefix taken from the file keys.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, Phrase> phrases;

    /// <summary>
    /// For each counter name, the ascending values of the phrases not yet played; the head of each
    /// list names the only value allowed to play next.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>> counterValues;

    /// <summary>
    /// Names not listed here have no show limit.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, EventCount> eventCounts;

    /// <summary>
    /// Counter names marked with _counter_type "reset"; NextLevel refills these from
    /// initialCounterValues.
    /// </summary>
    private static System.Collections.Generic.List<string> resettableCounters;

    /// <summary>
    /// Full copies of the reset counters' lists, taken by BuildCounters before any plays.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>> initialCounterValues;

    /// <summary>
    /// Each file key is "prefix_attribute". Helper keys such as _strings_type or _counter_name are
    /// read by their owning attribute's branch. Every key, including helper keys, still creates a
    /// default entry for its prefix.
    /// </summary>
    public static void LoadPhrases() {
        System.Collections.Generic.Dictionary<string, string> properties = new System.Collections.Generic.Dictionary<string, string>();
        World.ReadFile("phrases", properties, string.Empty, true, true);
        phrases = new System.Collections.Generic.Dictionary<string, Phrase>();
        resettableCounters = new System.Collections.Generic.List<string>();
        foreach (KeyValuePair<string, string> pair in properties) {
            // Splits at the first underscore only, so "p12_counter_name" gives key "p12" and
            // attribute "counter_name".
            string[] splits = pair.Key.Split(new char[] {
                '_'
            }, 2);
            string key = splits[0];
            string attribute = splits[1];
            Phrase phrase;
            if (phrases.ContainsKey(key)) {
                phrase = phrases[key];
            }
            else {
                // Defaults for a new prefix: hero type, ONCE mode, any house, visitHome 1, no
                // counter and any portal state.
                phrase = default(Phrase);
                phrase.strings = new Dictionary<string, float>();
                phrase.type = PhraseTypes.HERO;
                phrase.currentPlaycount = phrase.playcount = default(Playcount);
                phrase.currentPlaycount.type = (phrase.playcount.type = PlaycountTypes.ONCE);
                phrase.house = default(PhraseHouse);
                phrase.house.type = HouseTypes.ANY;
                phrase.visitHome = 1;
                phrase.counterInit = phrase.counter = default(Counter);
                // -1 is the marker that every check uses for "no counter".
                phrase.counterInit.value = (phrase.counter.value = -1);
                phrase.portal = PortalTypes.ANY;
                phrase.played = false;
            }

            if (attribute == "strings") {
                // "none" makes the phrase a silent choice; strings stays as the empty dictionary.
                if (pair.Value == "none") {
                    phrase.type = PhraseTypes.NONE;
                }
                else {
                    phrase.strings = Parsing.ParseDictionaryValues(pair.Value, 100f);
                    string stringsType = string.Empty;
                    // A missing type defaults to hero; an unknown value leaves the type unchanged.
                    if (!properties.TryGetValue(key + "_strings_type", out stringsType)) {
                        stringsType = "hero";
                    }

                    if (stringsType == "hero") {
                        phrase.type = PhraseTypes.HERO;
                    }
                    else if (stringsType == "diary") {
                        phrase.type = PhraseTypes.DIARY;
                    }
                }
            }
            else if (attribute == "events") {
                phrase.events = Parsing.ParseDictionaryValues(pair.Value, 100f);
            }
            else if (attribute == "playcount") {
                string playcountType = string.Empty;
                // A missing type defaults to ONCE; an unknown value leaves the mode unchanged.
                if (!properties.TryGetValue(key + "_playcount_type", out playcountType)) {
                    playcountType = "once";
                }

                if (playcountType == "once") {
                    phrase.playcount.type = PlaycountTypes.ONCE;
                }
                else if (playcountType == "reduce") {
                    phrase.playcount.type = PlaycountTypes.REDUCE;
                }
                else if (playcountType == "once_per_level") {
                    phrase.playcount.type = PlaycountTypes.ONCE_PER_LEVEL;
                }
                else if (playcountType == "reduce_per_level") {
                    phrase.playcount.type = PlaycountTypes.REDUCE_PER_LEVEL;
                }

                // Invariant culture makes "0.5" parse the same under any system locale.
                phrase.playcount.value = Convert.ToSingle(pair.Value, World.invariantCultureInfo);
                // Keeps the working copy equal to the loaded mode and value from the start.
                phrase.currentPlaycount = phrase.playcount;
            }
            else if (attribute == "house") {
                phrase.house.houses = Parsing.ConvertStringToArrayInt(pair.Value);
                string houseType = string.Empty;
                if (!properties.TryGetValue(key + "_house_type", out houseType)) {
                    houseType = "any";
                }

                if (houseType == "any") {
                    phrase.house.type = HouseTypes.ANY;
                }
                else if (houseType == "my") {
                    phrase.house.type = HouseTypes.OWN;
                }
                else if (houseType == "other") {
                    // For "other", a list of exactly [0] means any level except 1 rather than a
                    // listed level.
                    if (phrase.house.houses.Length == 1 && phrase.house.houses[0] == 0) {
                        phrase.house.type = HouseTypes.OTHER_ANY;
                    }
                    else {
                        phrase.house.type = HouseTypes.OTHER;
                    }
                }
            }
            else if (attribute == "visit_home") {
                phrase.visitHome = Convert.ToInt32(pair.Value, World.invariantCultureInfo);
            }
            else if (attribute == "counter") {
                string counterName = string.Empty;
                if (!properties.TryGetValue(key + "_counter_name", out counterName)) {
                    // Without a name the counter value stays -1, so the phrase behaves as if it
                    // had no counter.
                    Debug.Log("EXCEPTION: property '" + key + "_counter' doesn't have attribute 'name' (phrases.xml).");
                }
                else {
                    phrase.counter.name = counterName;
                    phrase.counter.value = Convert.ToInt32(pair.Value, World.invariantCultureInfo);
                    string counterInitText = string.Empty;
                    if (properties.TryGetValue(key + "_counter_init", out counterInitText)) {
                        // Expects "name:value", e.g. "a:3" gives name "a" and value 3.
                        string[] array = counterInitText.Split(':');
                        phrase.counterInit.name = array[0];
                        phrase.counterInit.value = Convert.ToInt32(array[1], World.invariantCultureInfo);
                    }

                    string counterType;
                    // Each matching phrase adds its counter name, so a name can appear more than
                    // once.
                    if (properties.TryGetValue(key + "_counter_type", out counterType) && counterType == "reset") {
                        resettableCounters.Add(phrase.counter.name);
                    }
                }
            }
            else if (attribute == "portal") {
                string portalType = string.Empty;
                if (!properties.TryGetValue(key + "_portal_type", out portalType)) {
                    portalType = "any";
                }

                if (portalType == "any") {
                    phrase.portal = PortalTypes.ANY;
                }
                else if (portalType == "noportal") {
                    phrase.portal = PortalTypes.NO_PORTAL;
                }
                else if (portalType == "portal") {
                    phrase.portal = PortalTypes.PORTAL;
                }
            }

            // Written back because phrase is a struct copy.
            phrases[key] = phrase;
        }

        // Must run after the loop, once every phrase's counter is known.
        BuildCounters();
        eventCounts = new System.Collections.Generic.Dictionary<string, EventCount>();
        eventCounts["clock_wind_up"] = new EventCount(3);
        eventCounts["forest_insanity"] = new EventCount(1);
        eventCounts["open_transfer_door"] = new EventCount(2);
        eventCounts["repair_light_with_ghost"] = new EventCount(1);
        eventCounts["sanity_30_percent"] = new EventCount(1);
        eventCounts["sanity_70_percent"] = new EventCount(1);
        eventCounts["tutorial_clock"] = new EventCount(2);
        eventCounts["tutorial_forest_ver_move"] = new EventCount(3);
        eventCounts["tutorial_forest_house"] = new EventCount(3);
        eventCounts["tutorial_hide"] = new EventCount(2);
        eventCounts["tutorial_interior"] = new EventCount(2);
        eventCounts["tutorial_open_door"] = new EventCount(2);
        eventCounts["tutorial_open_door_progress"] = new EventCount(2);
        eventCounts["tutorial_portal"] = new EventCount(2);
        eventCounts["tutorial_repair_light"] = new EventCount(2);
        eventCounts["tutorial_repair_light_progress"] = new EventCount(2);
        eventCounts["tutorial_turn_on_light"] = new EventCount(2);
        eventCounts["tutorial_zoom_out_win"] = new EventCount(10);
        eventCounts["tutorial_zoom_out_mac"] = new EventCount(10);
    }

    /// <summary>
    /// Gathers each phrase's counter value under its name and sorts ascending: values 3, 1, 2
    /// become [1, 2, 3], so the phrase with value 1 plays first. It then snapshots the reset
    /// counters.
    /// </summary>
    private static void BuildCounters() {
        counterValues = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>>();
        foreach (KeyValuePair<string, Phrase> keyValuePair in phrases) {
            if (keyValuePair.Value.counter.value != -1) {
                if (!counterValues.ContainsKey(keyValuePair.Value.counter.name)) {
                    counterValues[keyValuePair.Value.counter.name] = new System.Collections.Generic.List<int>();
                }

                counterValues[keyValuePair.Value.counter.name].Add(keyValuePair.Value.counter.value);
            }
        }

        foreach (KeyValuePair<string, System.Collections.Generic.List<int>> counter in counterValues) {
            counter.Value.Sort();
        }

        initialCounterValues = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<int>>();
        foreach (string key in resettableCounters) {
            initialCounterValues[key] = new System.Collections.Generic.List<int>(counterValues[key]);
        }
    }

    /// <summary>
    /// Returns false when the event's show limit is reached. resetTime restarts the delay from the
    /// current clock of the active state. replace first drops every queued event of the same type,
    /// whatever its name.
    /// </summary>
    public static bool Start(EventTypes type, string name, float delay = 0f, bool force = false, bool resetTime = false, bool replace = false) {
        if (resetTime) {
            if (World.gameState == World.States.CORRIDOR) {
                lastEventTime = Corridor.corridorTime;
            }
            else if (World.gameState == World.States.FOREST) {
                lastEventTime = Forest.PLAY_TIME;
            }
            else if (World.gameState == World.States.HOUSE) {
                lastEventTime = House.levelTime;
            }
        }

        if (!eventCounts.ContainsKey(name) || (eventCounts.ContainsKey(name) && eventCounts[name].count < eventCounts[name].maxCount)) {
            if (replace) {
                for (int i = 0; i < delayedEvents.Count; i++) {
                    if (delayedEvents[i].type == type) {
                        delayedEvents.RemoveAt(i);
                        // Steps back so the element shifted into slot i after RemoveAt is not
                        // skipped.
                        i--;
                    }
                }
            }

            delayedEvents.Add(new DelayedEvent(type, name, delay, force));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same limit and resetTime rules for positioned events, without replace or force.
    /// </summary>
    public static bool Start(EventTypes type, string name, float delay, Vector3 position, bool resetTime = false) {
        if (resetTime) {
            if (World.gameState == World.States.CORRIDOR) {
                lastEventTime = Corridor.corridorTime;
            }
            else if (World.gameState == World.States.FOREST) {
                lastEventTime = Forest.PLAY_TIME;
            }
            else if (World.gameState == World.States.HOUSE) {
                lastEventTime = House.levelTime;
            }
        }

        if (!eventCounts.ContainsKey(name) || (eventCounts.ContainsKey(name) && eventCounts[name].count < eventCounts[name].maxCount)) {
            delayedEvents.Add(new DelayedEvent(type, name, delay, position));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a fresh, empty queue with time as the base for delays; any pending events are
    /// dropped.
    /// </summary>
    public static void Start(float time) {
        delayedEvents = new System.Collections.Generic.List<DelayedEvent>();
        lastEventTime = time;
    }

    /// <summary>
    /// Walks the whole queue on each call. A due event that is blocked stays queued and is retried
    /// on later calls.
    /// </summary>
    public static void Update(float time) {
        for (int i = 0; i < delayedEvents.Count; i++) {
            // Not yet due relative to the last fired event.
            if (!(time >= lastEventTime + delayedEvents[i].delay)) {
                continue;
            }

            // While the hero's heroObject is shown, only forced events may fire.
            if (World.hero.heroObject != null) {
                if (!delayedEvents[i].force) {
                    continue;
                }
            }

            // Waits while the hero is busy or the screen is darkening.
            if (World.hero.State != Hero.States.NORMAL || World.hero.ClockWindUp != null || Hero.IsTalking || World.hero.IsTwinChanging || ScreenDarken.IsStarted) {
                continue;
            }

            World.logger.WriteLine("Event " + delayedEvents[i].name.ToUpper() + " has occured.", false);
            if (delayedEvents[i].type == EventTypes.MOVIE) {
                // The event name is looked up in Movie.AllScenesNames to find the scene.
                Movie.Play(Movie.AllScenesNames[delayedEvents[i].name], false);
            }
            else if (delayedEvents[i].type == EventTypes.PHRASE) {
                PlayPhrase(delayedEvents[i].name);
            }
            else if (delayedEvents[i].type == EventTypes.TUTORIAL) {
                // In any state other than house or forest nothing is shown, but the event is still
                // counted and removed.
                if (World.gameState == World.States.HOUSE) {
                    House.hud.SetTutorialType(delayedEvents[i].name);
                }
                else if (World.gameState == World.States.FOREST) {
                    Forest.HUD_CONTROLLER.SetTutorialType(delayedEvents[i].name);
                }
            }
            else if (delayedEvents[i].type == EventTypes.PHRASE_ZOOM) {
                // Passed to MoveTo as the flight duration argument.
                float spentTime = 0.5f;
                // The room_added zoom uses 3 instead of 0.5 while House.dreamNumber is below Midera.appearsAfterVisitHomeCount.
                if (delayedEvents[i].name == "room_added" && House.dreamNumber < Midera.appearsAfterVisitHomeCount) {
                    spentTime = 3f;
                }

                if (World.gameState == World.States.HOUSE) {
                    House.hud.viewState = HUD.ViewTypes.NOTHING;
                }

                House.Rooms[World.hero.CurrentLocationID].HighlightInteriorObject(World.hero.ClockObjectName, false, false);
                World.gameCamera.MoveTo(delayedEvents[i].position.x, delayedEvents[i].position.y, delayedEvents[i].position.z, spentTime, true, 2f, delayedEvents[i].name);
                Sounds.play(Sounds.audioSource2, Sounds.sounds["camera_fly"], -1f, true);
            }

            // The count rises only after the event has really fired.
            if (eventCounts.ContainsKey(delayedEvents[i].name)) {
                EventCount value = eventCounts[delayedEvents[i].name];
                value.count++;
                eventCounts[delayedEvents[i].name] = value;
            }

            // Removal with i-- keeps the walk correct; the new lastEventTime makes every other
            // event wait its full delay again from now.
            delayedEvents.RemoveAt(i);
            i--;
            lastEventTime = time;
        }
    }

    /// <summary>
    /// Returns true if a phrase was chosen, including a NONE phrase, and false if no phrase
    /// qualified.
    /// </summary>
    public static bool PlayPhrase(string eventName) {
        System.Collections.Generic.Dictionary<string, string> candidates = new System.Collections.Generic.Dictionary<string, string>();
        // A single roll is shared by all phrases: a roll of 37 admits a phrase whose chance for
        // this event is 50 but not one whose chance is 30.
        float roll = UnityEngine.Random.value * 100f;
        foreach (KeyValuePair<string, Phrase> keyValuePair in phrases) {
            Phrase phrase = keyValuePair.Value;
            if (!phrase.events.ContainsKey(eventName) || !(roll <= phrase.events[eventName])) {
                continue;
            }

            // NONE phrases skip the play-mode, house, portal and counter checks.
            if (phrase.type == PhraseTypes.NONE) {
                candidates[keyValuePair.Key] = "none";
                continue;
            }

            // Phrases in a REDUCE mode may repeat; every other mode is excluded once played.
            if (phrase.currentPlaycount.type != PlaycountTypes.REDUCE && phrase.currentPlaycount.type != PlaycountTypes.REDUCE_PER_LEVEL) {
                if (phrase.played) {
                    continue;
                }

                PlaycountTypes playcountType = phrase.currentPlaycount.type;
                if (playcountType != PlaycountTypes.ONCE && playcountType != PlaycountTypes.ONCE_PER_LEVEL) {
                    continue;
                }
            }

            // For example, OTHER with houses [2, 3] passes only on levels 2 and 3, and visitHome 2
            // also needs dreamNumber of at least 2.
            if ((phrase.house.type != HouseTypes.ANY && !(phrase.house.type == HouseTypes.OWN && House.level == 1) && !(phrase.house.type == HouseTypes.OTHER_ANY && House.level != 1) && !(phrase.house.type == HouseTypes.OTHER && Array.IndexOf(phrase.house.houses, House.level) != -1)) || phrase.visitHome > House.dreamNumber) {
                continue;
            }

            int portalCount = PortalCommon.CountPortals();
            // NO_PORTAL needs a result of 0 from PortalCommon.CountPortals and PORTAL needs a non-zero one.
            if (phrase.portal != PortalTypes.ANY && (phrase.portal != PortalTypes.NO_PORTAL || portalCount != 0) && (phrase.portal != PortalTypes.PORTAL || portalCount == 0)) {
                continue;
            }

            if (phrase.counter.value != -1) {
                // Only the phrase holding the head value of its counter queue passes; all others
                // wait their turn.
                if (counterValues[phrase.counter.name].Count > 0 && phrase.counter.value == counterValues[phrase.counter.name][0]) {
                    if (phrase.counterInit.value == -1) {
                        candidates[keyValuePair.Key] = Parsing.AccumulateProbabilityString(phrase.strings, string.Empty);
                    }
                }
                else {
                    continue;
                }
            }

            if (phrase.counterInit.value != -1) {
                // With counterInit "a:3", a queue [5, 7] lets the phrase through but [2, 5] does
                // not; if counter "a" does not exist at all, the phrase never qualifies.
                if (counterValues.ContainsKey(phrase.counterInit.name) && (counterValues[phrase.counterInit.name].Count == 0 || phrase.counterInit.value < counterValues[phrase.counterInit.name][0])) {
                    candidates[keyValuePair.Key] = Parsing.AccumulateProbabilityString(phrase.strings, string.Empty);
                }
            }
            else {
                candidates[keyValuePair.Key] = Parsing.AccumulateProbabilityString(phrase.strings, string.Empty);
            }
        }

        if (candidates.Count != 0) {
            // Choice is uniform among candidates; the chances only decide who takes part.
            string chosenKey = candidates.Keys.ElementAt(UnityEngine.Random.Range(0, candidates.Count));
            Phrase chosenPhrase = phrases[chosenKey];
            if (chosenPhrase.currentPlaycount.type == PlaycountTypes.REDUCE || chosenPhrase.currentPlaycount.type == PlaycountTypes.REDUCE_PER_LEVEL) {
                for (int j = 0; j < chosenPhrase.events.Count; j++) {
                    // events is a reference type shared with the stored Phrase, so these writes
                    // change the stored chances even though chosenPhrase is a struct copy.
                    string key = chosenPhrase.events.Keys.ElementAt(j);
                    chosenPhrase.events[key] /= chosenPhrase.currentPlaycount.value;
                }
            }

            // Written back because chosenPhrase is a struct copy.
            chosenPhrase.played = true;
            phrases[chosenKey] = chosenPhrase;
            if (phrases[chosenKey].counter.value != -1) {
                // Popping the head lets the phrase with the next counter value become eligible.
                counterValues[phrases[chosenKey].counter.name].RemoveAt(0);
            }

            if (chosenPhrase.type == PhraseTypes.HERO) {
                // Plays the chosen line with the current language appended to its name.
                World.hero.Talk(candidates[chosenKey] + "_" + World.LanguageToUse);
                if (candidates[chosenKey] == "replic_wake_1") {
                    wakePhrasePlayed = true;
                }
                else if (candidates[chosenKey] == "replic_enter_13") {
                    enterPhrasePlayed = true;
                }
            }
            else if (chosenPhrase.type == PhraseTypes.DIARY) {
                // During a screen darken the diary entry carries the next-level timeline action.
                if (World.gameState == World.States.SCREEN_DARKEN) {
                    Diary.New(candidates[chosenKey] + "_" + World.LanguageToUse, ScreenDarken.Actions.NEXT_LEVEL_TIMELINE);
                }
                else {
                    Diary.New(candidates[chosenKey] + "_" + World.LanguageToUse, ScreenDarken.Actions.NONE);
                }
            }
            else if (chosenPhrase.type == PhraseTypes.NONE) {
                World.logger.WriteLine("Phrase was skipped over.", false);
            }

            return true;
        }

        // When nothing qualifies during a next-level diary darken, the timeline is shown anyway so
        // the level change continues.
        if (World.gameState == World.States.SCREEN_DARKEN && ScreenDarken.Action == ScreenDarken.Actions.NEXT_LEVEL_DIARY) {
            Timeline.Show(ScreenDarken.Actions.NEXT_LEVEL);
        }
        else {
            World.logger.WriteLine("There are no phrases to play.", false);
        }

        return false;
    }

    /// <summary>
    /// Empties the queue and zeroes lastEventTime, then restores per-level state; ONCE phrases stay
    /// played.
    /// </summary>
    public static void NextLevel() {
        Clear();
        int index = 0;
        while (index < phrases.Count) {
            if (phrases[phrases.Keys.ElementAt(index)].currentPlaycount.type == PlaycountTypes.REDUCE_PER_LEVEL) {
                Phrase phrase = phrases[phrases.Keys.ElementAt(index)];
                Playcount playcount = phrase.currentPlaycount;
                playcount.value = phrases[phrases.Keys.ElementAt(index)].playcount.value;
                phrase.currentPlaycount = playcount;
                phrases[phrases.Keys.ElementAt(index)] = phrase;
            }

            if (phrases[phrases.Keys.ElementAt(index)].currentPlaycount.type == PlaycountTypes.ONCE_PER_LEVEL) {
                Phrase phrase = phrases[phrases.Keys.ElementAt(index)];
                phrase.played = false;
                phrases[phrases.Keys.ElementAt(index)] = phrase;
            }

            index++;
        }

        // Only counters marked "reset" get their full queues back; the others keep their consumed
        // values.
        foreach (KeyValuePair<string, System.Collections.Generic.List<int>> keyValuePair in initialCounterValues) {
            counterValues[keyValuePair.Key] = new System.Collections.Generic.List<int>(keyValuePair.Value);
        }

        if (!zoomOutTutorialShown) {
            eventCounts["tutorial_zoom_out_win"] = new EventCount(10);
            eventCounts["tutorial_zoom_out_mac"] = new EventCount(10);
        }
    }

    /// <summary>
    /// Clears every played flag, restores each working playcount value, zeroes all event counts,
    /// rebuilds every counter queue in full and clears the story flags. The event queue is left as
    /// it is.
    /// </summary>
    public static void ResetAll() {
        for (int i = 0; i < phrases.Count; i++) {
            Phrase phrase = phrases[phrases.Keys.ElementAt(i)];
            phrase.played = false;
            Playcount playcount = phrase.currentPlaycount;
            playcount.value = phrase.playcount.value;
            phrase.currentPlaycount = playcount;
            phrases[phrases.Keys.ElementAt(i)] = phrase;
        }

        for (int j = 0; j < eventCounts.Count; j++) {
            EventCount value = eventCounts[eventCounts.Keys.ElementAt(j)];
            value.count = 0;
            eventCounts[eventCounts.Keys.ElementAt(j)] = value;
        }

        BuildCounters();
        enterPhrasePlayed = false;
        wakePhrasePlayed = false;
        first_phrase_on_midera_wake_played = false;
        winterPoemPlayed = zoomOutTutorialShown = false;
        mideraRoarPlayed = corridor_midera_came_music_played = false;
    }

    /// <summary>
    /// Same effect as Start(float) with a time of 0.
    /// </summary>
    public static void Clear() {
        delayedEvents = new System.Collections.Generic.List<DelayedEvent>();
        lastEventTime = 0f;
    }
}

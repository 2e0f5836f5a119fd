/*
 * Saves and restores a run's progress in one PlayerPrefs string under the key "Autosave". Save
 * gathers static state from House, TimeEvent, Diary, enemies, Timeline, Corridor, Forest and Dream
 * into string pairs, formatted with the invariant culture. It writes them as Base64 tokens, each
 * ending in ";": first World.magic, then key and value in turn. Load checks the magic token,
 * rebuilds the dictionary, assigns every field back and calls House.Restart. A missing key, a
 * wrong magic value or any exception sends the player to the menu through BreakLoading.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;


public class Autosave
{
    /// <summary>
    /// The PlayerPrefs key read and written by Save and Load, also named in their log lines.
    /// </summary>
    public const string AUTOSAVE = "Autosave";

    /// <summary>
    /// save level params to base64-string
    /// </summary>
    public static void Save()
    {
        // log
        World.logger.WriteLine("Try to save level parameters to key 'Autosave'.");

        // The stored string is written only after every value has been built, so an exception
        // while gathering state leaves the previous autosave untouched.
        try {
            // convert data to dictionary
            Dictionary<string, string> game_data = new Dictionary<string, string>();

            // level number and previous
            game_data["current_level"] = House.level.ToString(World.invariantCultureInfo);
            // Each key here must match the key Load reads; several keys differ from their field
            // names, as here where "extra_rooms_count" holds deathsCount.
            game_data["previous_level"] = House.previous_level.ToString(World.invariantCultureInfo);

            // level constructor fields
            game_data["prev_rooms_count"] = House.disposableRandomRooms.ToString(World.invariantCultureInfo);
            game_data["extra_rooms_count"] = House.deathsCount.ToString(World.invariantCultureInfo);
            game_data["visit_home_count"] = House.dreamNumber.ToString(World.invariantCultureInfo);
            game_data["home_level_time"] = House.dawnTime.ToString(World.invariantCultureInfo);
            // random seed snapshots
            foreach (KeyValuePair<int, int> seed_snapshot in House.houseSeed)
            {
                // One entry per level in houseSeed, for example "house_3_random_seed". Load reads
                // levels 1 to LEVELS_MAX_COUNT, so each of those levels must be present here.
                game_data["house_" + seed_snapshot.Key.ToString(World.invariantCultureInfo) + "_random_seed"] = seed_snapshot.Value.ToString(World.invariantCultureInfo);
            }

            // phrases flags
            foreach (KeyValuePair<string, TimeEvent.Phrase> cur_phrase_time in TimeEvent.phrases)
            {
                // Two entries per phrase, its played flag and its play count value, keyed by the
                // phrase's dictionary key.
                game_data["phrase_" + cur_phrase_time.Key + "_played"] = cur_phrase_time.Value.played.ToString(World.invariantCultureInfo);
                game_data["phrase_" + cur_phrase_time.Key + "_playcount_val"] = 
                    cur_phrase_time.Value.currentPlaycount.value.ToString(World.invariantCultureInfo);
            }

            // event occures flags
            foreach (KeyValuePair<string, TimeEvent.EventCount> cur_event in TimeEvent.eventCounts)
            {
                game_data["event_" + cur_event.Key + "_occured_count"] = cur_event.Value.count.ToString(World.invariantCultureInfo);
            }

            // counters
            foreach (KeyValuePair<string, List<int>> cur_phraseloop_counter in TimeEvent.counterValues)
            {
                // Each counter list is flattened to one string by Parsing and split again on load
                // by the matching Parsing method.
                game_data["phrase_counter_" + cur_phraseloop_counter.Key] = Parsing.ConvertListIntToString(cur_phraseloop_counter.Value);
            }

            // this bools
            game_data["first_phrase_on_home_wake_played"] = TimeEvent.wakePhrasePlayed.ToString(World.invariantCultureInfo);
            game_data["first_phrase_on_home_room_played"] = TimeEvent.enterPhrasePlayed.ToString(World.invariantCultureInfo);
            game_data["first_phrase_on_midera_wake_played"] = TimeEvent.first_phrase_on_midera_wake_played.ToString(World.invariantCultureInfo);
            game_data["winter_poem_played"] = TimeEvent.winterPoemPlayed.ToString(World.invariantCultureInfo);
            game_data["corridor_midera_came_music_played"] = TimeEvent.corridor_midera_came_music_played.ToString(World.invariantCultureInfo);
            game_data["manual_zoom_out"] = TimeEvent.zoomOutTutorialShown.ToString(World.invariantCultureInfo);
            game_data["manual_zoom_out_on_midera"] = TimeEvent.mideraRoarPlayed.ToString(World.invariantCultureInfo);
            game_data["diary_enabled"] = Diary.isEnabled.ToString(World.invariantCultureInfo);
            game_data["diary_child_pages_count"] = Diary.totalPaperNum.ToString(World.invariantCultureInfo);

            // Enemy and Midera tuning values are saved as they stand so the restored run keeps its
            // current difficulty.
            game_data["evil_twin_probability"] = EnemyCommon.evilProbabilityCurrent.ToString(World.invariantCultureInfo);
            game_data["midera_appears_after_return_home_count"] = Midera.appearsAfterVisitHomeCount.ToString(World.invariantCultureInfo);
            game_data["midera_movement_rate"] = Midera.movementRate.ToString(World.invariantCultureInfo);

            // timeline
            game_data["house_length"] = string.Empty;
            // The timeline lists are stored as parallel strings where each value is followed by a
            // comma; two houses at 1.5 and 3 give "1.5,3,". Index i of each house string belongs
            // to the same house.
            game_data["house_angles"] = string.Empty;
            game_data["house_textures"] = string.Empty;
            game_data["eye_length"] = string.Empty;
            game_data["eye_textures"] = string.Empty;
            {
                // house linepoints
                for (int i = 0; i < Timeline.Houses.Count; ++i)
                {
                    // Position, ExtraAngle and TextureIndex are appended in the same loop, so the
                    // three house strings always hold the same number of values.
                    game_data["house_length"] += Timeline.Houses[i].Position.ToString(World.invariantCultureInfo) + ",";
                    game_data["house_angles"] += Timeline.Houses[i].ExtraAngle.ToString(World.invariantCultureInfo) + ",";
                    game_data["house_textures"] += Timeline.Houses[i].TextureIndex.ToString(World.invariantCultureInfo) + ",";
				}

                // eye linepoints
                for (int i = 0; i < Timeline.Eyes.Count; ++i)
                {
                    // Eyes store no angle; Load rebuilds them with an angle of 0.
                    game_data["eye_length"] += Timeline.Eyes[i].Position.ToString(World.invariantCultureInfo) + ",";
                    game_data["eye_textures"] += Timeline.Eyes[i].TextureIndex.ToString(World.invariantCultureInfo) + ",";
                }

                // hero house params
                game_data["hero_house_number"] = Timeline.CurrentIndex.ToString(World.invariantCultureInfo);
                
                // corridor params
                game_data["portal_to_corridor_probability"] = Corridor.portalToCorridorProbability.ToString(World.invariantCultureInfo);
                game_data["corridor_sanity_damage_speed"] = Corridor.sanityDamageSpeed.ToString(World.invariantCultureInfo);

                // forest params
                game_data["forest_sanity_damage_speed"] = Forest.environment_damage_speed.ToString(World.invariantCultureInfo);

                // hero cycling parameters
                game_data["seen_dreams_count"] = Dream.seenCount.ToString(World.invariantCultureInfo);
                // The Dream index list is stored with the same list-to-string conversion as the
                // phrase counters.
                game_data["unseen_dreams"] = Parsing.ConvertListIntToString(Dream.indexList);
                game_data["poltergeist_bump_count"] = PoltergeistBase.forceCount.ToString(World.invariantCultureInfo);
                game_data["hero_search_count"] = EnemyBase.hero_search.ToString(World.invariantCultureInfo);

                // add data to format string
                string pref_string = string.Empty;

                // encode magic first to base64
                byte[] magic_bytes_array = Encoding.UTF8.GetBytes(World.magic);
                // The magic token comes first so Load can reject data written in another format
                // before it reads any field.
                pref_string += Convert.ToBase64String(magic_bytes_array);
                pref_string += ";";

                // encode data to base64
                foreach (KeyValuePair<string, string> cur_data in game_data)
                {
                    byte[] cur_key = Encoding.UTF8.GetBytes(cur_data.Key);
                    // Base64 output never contains ";", so the separator cannot appear inside a
                    // token even when a key or value holds commas or semicolons. An empty value,
                    // such as a timeline with no houses, becomes an empty token.
                    pref_string += Convert.ToBase64String(cur_key);
                    pref_string += ";";
                    byte[] cur_val = Encoding.UTF8.GetBytes(cur_data.Value);
                    pref_string += Convert.ToBase64String(cur_val);
                    pref_string += ";";
                }

                // save in playerPref
                PlayerPrefs.SetString(AUTOSAVE, pref_string);
                // PlayerPrefs.Save writes to disk right away instead of waiting for the
                // application to quit.
                PlayerPrefs.Save();

                // log
                World.logger.WriteLine("Level parameters were successfully saved.");
            }
        }
        catch (Exception e)
        {
            // Failures are only logged; the caller gets no signal that the save did not happen.
            World.logger.WriteLine("EXCEPTION: an error occured while trying to save current game properties.");
            World.logger.WriteLine(e.Message);
        }
    }


    /// <summary>
    /// load level params from base64-string to created game state
    /// </summary>
    public static void Load()
    {
        // log
        World.logger.WriteLine("Try to load level parameters from key 'Autosave'.");

        // check key exists
        if (!PlayerPrefs.HasKey(AUTOSAVE))
        {
            // With no autosave there is nothing to restore, so loading is abandoned and the menu
            // is shown.
            World.logger.WriteLine("There is no key 'Autosave' in the player preferences.");
            BreakLoading();
            return;
        }

        // Any exception in the parse or the assignments below lands in the catch and calls
        // BreakLoading. Fields assigned before the failure keep their new values.
        try
        {
            // try to get save data
            string pref_string = PlayerPrefs.GetString(AUTOSAVE);

            // convert data to dictionary
            Dictionary<string, string> game_data = new Dictionary<string, string>();

            // split string to collections
            string[] decode_data = pref_string.Split(new string[] { ";" }, StringSplitOptions.None);

            // decode first magic bytes
            byte[] magic_base64 = Convert.FromBase64String(decode_data[0]);
            // If the string is empty or not valid Base64, FromBase64String throws and the catch
            // handles it.
            string magic_str = Encoding.UTF8.GetString(magic_base64);
            if (magic_str != World.magic)
            {
                World.logger.WriteLine("Saved data is incompatible with the current game version.");
                BreakLoading();
                return;
            }
            
            // convert collections from base64 to dict 
            for (int i = 1; i < decode_data.Length - 1; i += 2)
            {
                byte[] key_base64 = Convert.FromBase64String(decode_data[i]);
                string key_str = Encoding.UTF8.GetString(key_base64);
                byte[] val_base64 = Convert.FromBase64String(decode_data[i + 1]);
                string val_str = Encoding.UTF8.GetString(val_base64);
                game_data[key_str] = val_str;
            }
            
            // level number and previous
            House.level = House.nextLevel = System.Convert.ToInt32(game_data["current_level"], World.invariantCultureInfo);
            House.previous_level = System.Convert.ToInt32(game_data["previous_level"], World.invariantCultureInfo);

            // level constructor fields
            House.disposableRandomRooms = System.Convert.ToInt32(game_data["prev_rooms_count"], World.invariantCultureInfo);
            House.deathsCount = System.Convert.ToInt32(game_data["extra_rooms_count"], World.invariantCultureInfo);
            House.dreamNumber = System.Convert.ToInt32(game_data["visit_home_count"], World.invariantCultureInfo);
            House.dawnTime = System.Convert.ToSingle(game_data["home_level_time"], World.invariantCultureInfo);

            // random seed snapshots
            for (int cur_lvl = 1; cur_lvl <= House.LEVELS_MAX_COUNT; ++cur_lvl)
            {
                // Seeds are looked up for every level up to LEVELS_MAX_COUNT, not only for the
                // keys found in the save, so a save missing any level fails the whole load.
                House.houseSeed[cur_lvl] = 
                    Convert.ToInt32(game_data["house_" + cur_lvl.ToString(World.invariantCultureInfo) + "_random_seed"], World.invariantCultureInfo);
            }

            // phrases flags
            for (int cur_phrase_event = 0; cur_phrase_event < TimeEvent.phrases.Count; ++cur_phrase_event)
            {
                // Keys come from the phrases the game has defined now, not from the save. A phrase
                // added since the save was written has no entry, and the lookup throws.
                var cur_phrase = TimeEvent.phrases[TimeEvent.phrases.Keys.ElementAt(cur_phrase_event)];
                cur_phrase.played = Convert.ToBoolean(game_data["phrase_" + TimeEvent.phrases.Keys.ElementAt(cur_phrase_event) + "_played"], World.invariantCultureInfo);
                cur_phrase.currentPlaycount.value = Convert.ToSingle(game_data["phrase_" + TimeEvent.phrases.Keys.ElementAt(cur_phrase_event) + "_playcount_val"], World.invariantCultureInfo);
                // The modified copy is written back so the change holds even if Phrase is a value
                // type. Keys are fetched by position instead of with foreach, because reassigning
                // an entry during a foreach over the same dictionary can invalidate its
                // enumerator.
                TimeEvent.phrases[TimeEvent.phrases.Keys.ElementAt(cur_phrase_event)] = cur_phrase;
            }

            // event occures flags
            for (int cur_event = 0; cur_event < TimeEvent.eventCounts.Count; ++cur_event)
            {
                var cur_e = TimeEvent.eventCounts[TimeEvent.eventCounts.Keys.ElementAt(cur_event)];
                cur_e.count = Convert.ToInt32(game_data["event_" + TimeEvent.eventCounts.Keys.ElementAt(cur_event) + "_occured_count"], World.invariantCultureInfo);                
                // Same copy, change and write-back pattern as for phrases, for each event count
                // the game defines now.
                TimeEvent.eventCounts[TimeEvent.eventCounts.Keys.ElementAt(cur_event)] = cur_e;
            }

            // counters
            for (int cur_phlp_cnt = 0; cur_phlp_cnt < TimeEvent.counterValues.Count; ++cur_phlp_cnt)
            {
                string cur_phlp_cnt_key = "phrase_counter_" + TimeEvent.counterValues.Keys.ElementAt(cur_phlp_cnt);
                string cur_phlp_cnt_val = game_data[cur_phlp_cnt_key];
                // Each counter list is replaced by a new list parsed from the saved string.
                TimeEvent.counterValues[TimeEvent.counterValues.Keys.ElementAt(cur_phlp_cnt)] = Parsing.ConvertStringToListInt(cur_phlp_cnt_val);
            }

            // this bools
            TimeEvent.wakePhrasePlayed = Convert.ToBoolean(game_data["first_phrase_on_home_wake_played"], World.invariantCultureInfo);
            TimeEvent.enterPhrasePlayed = Convert.ToBoolean(game_data["first_phrase_on_home_room_played"], World.invariantCultureInfo);
            TimeEvent.first_phrase_on_midera_wake_played = Convert.ToBoolean(game_data["first_phrase_on_midera_wake_played"], World.invariantCultureInfo);
            TimeEvent.winterPoemPlayed = Convert.ToBoolean(game_data["winter_poem_played"], World.invariantCultureInfo);
            TimeEvent.corridor_midera_came_music_played = Convert.ToBoolean(game_data["corridor_midera_came_music_played"], World.invariantCultureInfo);
            TimeEvent.zoomOutTutorialShown = Convert.ToBoolean(game_data["manual_zoom_out"], World.invariantCultureInfo);
            TimeEvent.mideraRoarPlayed = Convert.ToBoolean(game_data["manual_zoom_out_on_midera"], World.invariantCultureInfo);
            Diary.isEnabled = Convert.ToBoolean(game_data["diary_enabled"], World.invariantCultureInfo);
            Diary.totalPaperNum = System.Convert.ToInt32(game_data["diary_child_pages_count"], World.invariantCultureInfo);

            EnemyCommon.evilProbabilityCurrent = Convert.ToSingle(game_data["evil_twin_probability"], World.invariantCultureInfo);
            Midera.appearsAfterVisitHomeCount = System.Convert.ToInt32(game_data["midera_appears_after_return_home_count"], World.invariantCultureInfo);
            Midera.movementRate = System.Convert.ToSingle(game_data["midera_movement_rate"], World.invariantCultureInfo);

            // timeline
            // convert string to array by comma separator and parse to array float
            // parse types of linepoints
            float[] house_length = Parsing.ConvertStringToArrayFloat(game_data["house_length"]);
            float[] house_angles = Parsing.ConvertStringToArrayFloat(game_data["house_angles"]);
            int[] house_textures = Parsing.ConvertStringToArrayInt(game_data["house_textures"]);
            float[] eye_length = Parsing.ConvertStringToArrayFloat(game_data["eye_length"]);
            int[] eye_textures = Parsing.ConvertStringToArrayInt(game_data["eye_textures"]);

            // restore lists
            Timeline.Houses = new List<Timeline.LinePoint>();
            Timeline.Eyes = new List<Timeline.LinePoint>();

            // fill house list
            for (int i = 0; i < house_length.Length; ++i)
            {
                Timeline.LinePoint cur_linepoint = new Timeline.LinePoint(house_length[i], Timeline.LinePointTypes.HOUSE, house_angles[i], house_textures[i]);
                Timeline.Houses.Add(cur_linepoint);
            }
            
            // fill eye list
            for (int i = 0; i < eye_length.Length; ++i)
            {
                // Eyes are rebuilt with type EYE and an extra angle of 0, the value Save does not
                // store.
                Timeline.LinePoint cur_linepoint = new Timeline.LinePoint(eye_length[i], Timeline.LinePointTypes.EYE, 0, eye_textures[i]);
                Timeline.Eyes.Add(cur_linepoint);
            }

            // hero house params
            Timeline.CurrentIndex = Convert.ToInt32(game_data["hero_house_number"], World.invariantCultureInfo);

            // corridor params
            Corridor.portalToCorridorProbability = Convert.ToSingle(game_data["portal_to_corridor_probability"], World.invariantCultureInfo);
            Corridor.sanityDamageSpeed = Convert.ToSingle(game_data["corridor_sanity_damage_speed"], World.invariantCultureInfo);

            // forest params
            Forest.environment_damage_speed = Convert.ToSingle(game_data["forest_sanity_damage_speed"], World.invariantCultureInfo);

            // hero cycling parameters
            Dream.seenCount = Convert.ToInt32(game_data["seen_dreams_count"], World.invariantCultureInfo);
            Dream.indexList = Parsing.ConvertStringToListInt(game_data["unseen_dreams"]);
            PoltergeistBase.forceCount = Convert.ToInt32(game_data["poltergeist_bump_count"], World.invariantCultureInfo);
            EnemyBase.hero_search = Convert.ToInt32(game_data["hero_search_count"], World.invariantCultureInfo);

            // log
            World.logger.WriteLine("Level parameters were successfully loaded.");

            // springing up state
            House.Restart(false, true);
        }
        catch (Exception e)
        {
            World.logger.WriteLine("EXCEPTION: an error occured while trying to load game properties.");
            World.logger.WriteLine(e.Message);
            // A corrupt or incomplete save ends on the menu, the same way as a missing one.
            BreakLoading();
        }
    }

    /// <summary>
    /// Shared exit for every failed load. It clears World.housePreload, resumes the world and shows
    /// a message before loading the menu.
    /// </summary>
    private static void BreakLoading()
    {
        World.logger.WriteLine("Break the loading and return to the menu.");
        World.housePreload = false;
        World.Resume(-1f);
        World.DisplayMessageAndLoadMenu();
    }
}

/*
 * Keeps a table of tutorial hints and picks which one is shown. Each hint has a localized text, a
 * step count and an on-screen size scaled to the screen height. StartTutorial only records a
 * request in the private current hint, and setHiden resets it to NONE. setTutorial then applies
 * any change: it starts a timed event for the new hint or clears the HUD hints. init must run
 * before any other member, because they all read the table it fills.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Tutorial {
    public enum TutorialTypes {
        NONE,
        OPEN_DOOR,
        OPEN_DOOR_PROGRESS,
        TURN_ON_LIGHT,
        REPAIR_LIGHT,
        REPAIR_LIGHT_PROGRESS,
        INTERIOR,
        CLOCK,
        HIDE,
        PORTAL,
        ZOOM_OUT_WIN,
        ZOOM_OUT_MAC,
        FOREST_VER_MOVE,
        FOREST_HOUSE
    }

    /// <summary>
    /// The name gets a "tutorial_" prefix, and the text is looked up under that name plus "_" and
    /// the current language. StartTutorial treats steps as a priority.
    /// </summary>
    public struct TutorialStruct {
        public string name;
        public string text;
        public int steps;
        public Vector2 initSize;
        public Vector2 size;
        public bool animation;
        public TutorialStruct(string n, int s, Vector2 i, bool a = false) {
            if (n != string.Empty) {
                name = "tutorial_" + n;
                text = World.texts[name + "_" + World.LanguageToUse];
            } else
                text = name = string.Empty;
            steps = s;
            size = initSize = i;
            animation = a;
            adaptSize();
        }

        public void adaptSize() {
            // A zero initSize means the hint has no image. Returning early also avoids dividing by
            // initSize.y.
            if (initSize == Vector2.zero) {
                size = Vector2.zero;
                return;
            }
            // This keeps the aspect ratio against the 900-pixel reference height. For example,
            // (128,256) on a 1800-pixel screen gives a height of 256*1800/900 = 512 and a width of
            // 512*128/256 = 256.
            float _height = initSize.y * Screen.height / _actualHeight;
            float _width = _height * initSize.x / initSize.y;
            size = new Vector2(_width, _height);
        }
    }
    const float _actualHeight = 900;
    static TutorialTypes tut;
    public static TutorialTypes lastTut;
    public static Dictionary<TutorialTypes, TutorialStruct> tutStruct;

    static Tutorial() {
    }

    public static void init() {
        tutStruct = new Dictionary<TutorialTypes, TutorialStruct>();
        tutStruct[TutorialTypes.FOREST_VER_MOVE] = new TutorialStruct("forest_ver_move", 1, Vector2.zero);
        tutStruct[TutorialTypes.FOREST_HOUSE] = new TutorialStruct("forest_house", 2, Vector2.zero);
        tutStruct[TutorialTypes.ZOOM_OUT_WIN] = new TutorialStruct("zoom_out_win", 6, Vector2.zero);
        tutStruct[TutorialTypes.ZOOM_OUT_MAC] = new TutorialStruct("zoom_out_mac", 6, Vector2.zero);
        tutStruct[TutorialTypes.CLOCK] = new TutorialStruct("clock", 5, Vector2.zero);
        tutStruct[TutorialTypes.OPEN_DOOR] = new TutorialStruct("open_door", 4, new Vector2(256, 256));
        tutStruct[TutorialTypes.PORTAL] = new TutorialStruct("portal", 3, Vector2.zero);
        tutStruct[TutorialTypes.TURN_ON_LIGHT] = new TutorialStruct("turn_on_light", 2, new Vector2(256, 256));
        tutStruct[TutorialTypes.REPAIR_LIGHT] = new TutorialStruct("repair_light", 2, new Vector2(256, 256));
        tutStruct[TutorialTypes.HIDE] = new TutorialStruct("hide", 1, new Vector2(256, 256));
        // The NONE entry must exist because StartTutorial reads the entry for the current hint
        // even when it is NONE. Its 0 steps let any hint with steps replace it.
        tutStruct[TutorialTypes.NONE] = new TutorialStruct(string.Empty, 0, Vector2.zero);
        tutStruct[TutorialTypes.INTERIOR] = new TutorialStruct("interior", 2, new Vector2(128, 256));
        tutStruct[TutorialTypes.OPEN_DOOR_PROGRESS] = new TutorialStruct("open_door_progress", 5, new Vector2(128, 256), true);
        tutStruct[TutorialTypes.REPAIR_LIGHT_PROGRESS] = new TutorialStruct("repair_light_progress", 5, new Vector2(128, 256), true);
    }
    public static void setTextSize() {
        for (int i = 0; i < tutStruct.Count; i++) {
            // The indexer returns a copy of the struct, so the resized copy has to be stored back
            // under the same key.
            TutorialStruct _tut = tutStruct[tutStruct.Keys.ElementAt(i)];
            _tut.adaptSize();
            tutStruct[tutStruct.Keys.ElementAt(i)] = _tut;
        }
    }

    public static void setHiden() {
        // This only marks the hint as hidden. The HUD hints are removed by the next setTutorial
        // call.
        tut = TutorialTypes.NONE;
    }

    public static void StartTutorial(TutorialTypes t) {
        // A hint can be requested again while it is the last one applied, even after its event
        // count reaches maxCount. Otherwise it is allowed only while its count is below maxCount.
        if (lastTut == t || TimeEvent.eventCounts[tutStruct[t].name].count < TimeEvent.eventCounts[tutStruct[t].name].maxCount) {
            TutorialStruct _t = tutStruct[tut];
            // Only a strictly higher step count replaces the current hint. With OPEN_DOOR (4)
            // current, CLOCK (5) takes over, but TURN_ON_LIGHT (2) and another 4-step hint do not.
            if (_t.steps < tutStruct[t].steps)
                tut = t;
        }
    }

    public static void setTutorial() {
        // Runs only on a change, so the timed event starts once per hint and closing a hint clears
        // the current scene's HUD hint once.
        if (lastTut != tut) {
            lastTut = tut;
            if (lastTut != TutorialTypes.NONE)
                TimeEvent.Start(TimeEvent.EventTypes.TUTORIAL, tutStruct[lastTut].name, 0, tutStruct[lastTut].animation);
            else if (World.gameState == World.States.HOUSE)
                House.hud.DeleteHints();
            else if (World.gameState == World.States.FOREST)
                Forest.HUD_CONTROLLER.DeleteHints();
        }
    }
}

/*
 * Shows a diary page as a paused overlay. New reads the text for a key, counts child pages toward
 * achievements, pauses the world unless the page leads into the next level, and creates the Diary
 * component with the page. The component's Update then polls input until Use or Action calls
 * Close. Close either darkens the screen into the next level or destroys the diary and returns to
 * the house. The statics gameObject, diaryInst, _key and _nextAction carry the open page from New
 * to Close.
 */
using UnityEngine;
using System;

public class Diary : MonoBehaviour
{

    private enum States { RUN, STOP };

    private States _state;
    private bool itsFirstCycle;
    private float startTime;
    public static GameObject gameObject;
    public static Diary diaryInst;
    public static bool isEnabled;
    private static string _key;
    public string paper;
    public static int totalPaperNum;
    private static ScreenDarken.Actions _nextAction;

    static Diary()
    {
    }

    /// <summary>
    /// The diary is enabled only when World.DIARY_ENABLED is set.
    /// </summary>
    public static void InitStatic()
    {
        isEnabled = false;
        if (World.DIARY_ENABLED)
        {
            isEnabled = true;
        }
    }

    private void Awake()
    {
        Init();
    }

    private void Update()
    {
        Cycle();
    }

    /// <summary>
    /// Awake runs this, so each new diary starts its one-second guard from the moment it is
    /// created.
    /// </summary>
    private void Init()
    {
        _state = Diary.States.RUN;
        itsFirstCycle = true;
        startTime = Time.realtimeSinceStartup;
    }

    private void Cycle()
    {
        if (_state == Diary.States.RUN) RUN();
        return;
    }

    private void RUN()
    {
        // prevent accidental closing the diary
        if ((Time.realtimeSinceStartup - startTime > 1.0f) && !World.logger.enabled && World.gameState == World.States.DIARY)
        {
            // On the first cycle past the guard, a key still held from opening the page blocks
            // closing until every key is released.
            if (itsFirstCycle)
            {
                if (!Input.anyKey) itsFirstCycle = false;
                else return;
            }

            if (Input.GetButtonDown("Use") || Input.GetButtonDown("Action"))
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Opens the diary page for key. Returns false without any state change if World.texts has no
    /// such key.
    /// </summary>
    public static bool New(string key, ScreenDarken.Actions nextAction = ScreenDarken.Actions.NONE)
    {
        if (World.texts.ContainsKey(key))
        {
            // child_page_end pages open normally but are not counted. The counts are matched
            // exactly, so each achievement is requested once, when the fifth page makes
            // totalPaperNum 5, for example.
            if (key.StartsWith("child_page") && !key.StartsWith("child_page_end"))
            {
                totalPaperNum ++;

                if (totalPaperNum == 1)
                {
                    Achievements.UnlockAchievement("DIARY");
                }
                else if (totalPaperNum == 5)
                {
                    Achievements.UnlockAchievement("DIARY_5");
                }
                else if (totalPaperNum == 10)
                {
                    Achievements.UnlockAchievement("DIARY_ALL");
                }
            }

            World.logger.WriteLine("Open DIARY.");
            _key = key;

            _nextAction = nextAction;
            // A page that leads to the next level keeps the world running and turns off the black
            // background.
            if (_nextAction == ScreenDarken.Actions.NEXT_LEVEL_TIMELINE)
            {
                World.gameCamera.AssignForBlackBackground(false);
                World.Pause(false);
            }
            else
            {
                World.Pause(true);
            }

            gameObject = new GameObject("Diary");
            diaryInst = gameObject.AddComponent<Diary>();
            diaryInst.ShowPaper(key);
            House.hud.SetViewModeForDiary();

            Sounds.play(Sounds.radioEffectsAudioSource, Sounds.sounds["diary_read"], false, true);

            World.gameState = World.States.DIARY;

            return true;
        }
        else
        {
            World.logger.WriteLine("There is no property '" + key + "' in strings.xml.");
            return false;
        }
    }

    public void ShowPaper(string key)
    {
        World.logger.WriteLine("Show diary entry '" + key + "'.");
        paper = World.texts[key];
    }

    public static void Close()
    {
        World.logger.WriteLine("Close DIARY.");

        // STOP ends input polling. In the next-level case the diary object is left in place while
        // the screen darkens.
        diaryInst._state = Diary.States.STOP;
        if (_nextAction == ScreenDarken.Actions.NEXT_LEVEL_TIMELINE)
        {
            ScreenDarken.DarkenScreen(_nextAction);
        }
        else
        {
            GameObject.Destroy(gameObject);
            House.hud.TransitionToHouse(false);
            Input.ResetInputAxes();
            World.Resume(-1);
            World.gameState = World.States.HOUSE;
            // The closing phrase is skipped only for child pages on level 1.
            if (House.level != 1 || !_key.StartsWith("child_page"))
            {
                TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "diary_close", 0, false, false, false);
            }

            Sounds.radioEffectsAudioSource.clip = null;
            Sounds.radioEffectsAudioSource.volume = 0.0f;
        }
    }
}

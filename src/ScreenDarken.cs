/*
 * Draws a full-screen black overlay that fades in, runs a queued scene change once the screen is
 * fully black, holds black briefly, then fades back out and destroys itself. DarkenScreen saves
 * the current game state, switches the world to SCREEN_DARKEN, lowers audio for most actions,
 * pauses the world and spawns the overlay object. Update measures real time, so the fade keeps
 * running while the world is paused. At full black it destroys the saved state's objects and
 * dispatches Action. InitializeTexture must run before any overlay is drawn.
 */
using System;

using UnityEngine;

public class ScreenDarken : MonoBehaviour
{
  /* Constants */
  private const float FADE_IN_TIME = 1.0f;
  /// <summary>
  /// This is the hold at full black before fading back; the fade back itself also takes
  /// FADE_IN_TIME.
  /// </summary>
  private const float FADE_OUT_TIME = 0.3f;
  /* Declarations */
  public enum Actions
  {
    NONE,
    DISCLAIMER, MAIN_MENU, NEW_GAME, LOAD_LEVEL, CREDITS,
    RESTART_LEVEL_TIMELINE, RESTART_LEVEL, NEXT_LEVEL_DIARY, NEXT_LEVEL_TIMELINE,
    NEXT_LEVEL, GO_TO_HOUSE_TIMELINE, GO_TO_HOUSE, GO_TO_CORRIDOR, CHANGE_CORRIDOR, GO_TO_FOREST,
    BEGIN_DREAM, END_DREAM
  }
  /// <summary>
  /// Each overlay reads this static when it reaches full black, so the latest DarkenScreen call
  /// decides the action.
  /// </summary>
  public static Actions Action;
  public static GameObject Parent;
  public static ScreenDarken Darken;
  public static bool IsDestroyed = false, IsStarted = false;
  // Set by the console while it is open (Console.Switch), cleared when it closes.
  public static bool useScreenDarken = false;
  private static World.States CurrentStateBackup;
  private static int DreamNumberBackup;
  /// <summary>
  /// Stays null until InitializeTexture runs.
  /// </summary>
  private static Texture2D Black;
  /* Internal Variables */
  private float CurrentTime;
  /// <summary>
  /// Seconds left in the hold at black; while positive, Update only counts it down.
  /// </summary>
  private float ExtraTime;
  private float StartTime;
  /// <summary>
  /// The alpha that OnGUI draws with, from 0 (clear) to 1 (black).
  /// </summary>
  private float Transparency;
  private float LastTransparency;
  /// <summary>
  /// The target alpha: 1 while fading in, 0 while fading back.
  /// </summary>
  private float Multiplier;
  /* Events */
  public static void InitializeTexture()
  {
    /* Create and save a black texture */
    Black = new Texture2D(1, 1);
    Black.SetPixel(0, 0, Color.black);
    Black.Apply();
  }
  // <summary>
  // First event: initializes variables
  // </summary>
  void Awake()
  {
    ExtraTime = CurrentTime = 0.0f;
    LastTransparency = Transparency = 0.0f;
    Multiplier = 1.0f;
  }
  // <summary>
  // Second event: sets looping variables and global variables
  // </summary>
  void Start()
  {
    StartTime = Time.realtimeSinceStartup;
    IsDestroyed = false;
    IsStarted = true;
  }
  // <summary>
  // Every loop
  // </summary>
  void Update()
  {
    // Real time is used because DarkenScreen pauses the world while the overlay runs.
    float DeltaTime = Time.realtimeSinceStartup - StartTime;
    StartTime = Time.realtimeSinceStartup;
    if (!IsDestroyed)
    {
      if (ExtraTime <= 0.0f)
      {
        CurrentTime = CurrentTime + DeltaTime;
        // Example: 0.5 s into a fade gives Percentage 0.5, so Transparency is 0 + (1 - 0) * 0.5 =
        // 0.5 when fading in and 1 + (0 - 1) * 0.5 = 0.5 when fading back.
        float Percentage = CurrentTime / FADE_IN_TIME;
        if (Percentage >= 1.0f)
        {
          Transparency = Multiplier;
          // This holds only at the end of the fade-in, because Multiplier is 1 only then.
          if (Transparency == 1.0)
          {
            // Starts the hold at black, then restarts the clock for a fade from 1 back to 0.
            ExtraTime = FADE_OUT_TIME;
            CurrentTime = 0.0f;
            LastTransparency = 1.0f;
            Multiplier = 0.0f;

            // CurrentStateBackup is the state saved in DarkenScreen, before it became SCREEN_DARKEN.
            if (CurrentStateBackup == World.States.DISCLAIMER)
              UnityEngine.Object.Destroy(Disclaimer.gameObj);
            else if (CurrentStateBackup == World.States.MAIN_MENU)
              UnityEngine.Object.Destroy(MainMenu.MainMenuObject);
            else if (CurrentStateBackup == World.States.TIMELINE)
              UnityEngine.Object.Destroy(Timeline.TimelineObject);
            else if (CurrentStateBackup == World.States.DIARY)
              UnityEngine.Object.Destroy(Diary.gameObject);
            else if (CurrentStateBackup == World.States.FOREST && Forest.ShouldTearDown)
            {
              RenderSettings.fog = false;
              RenderSettings.ambientLight = World.ambientLight;
              UnityEngine.Object.Destroy(World.Sky);
              UnityEngine.Object.Destroy(Forest.FOREST_GAME_OBJECT);
            }

            // Matches DarkenScreen, which leaves audio playing for CHANGE_CORRIDOR.
            if (Action != Actions.CHANGE_CORRIDOR)
              Sounds.stopAllSources();

            // Exactly one action runs, while the screen is fully black.
            if (Action == Actions.DISCLAIMER)
              World.LoadDisclaimer();
            else if (Action == Actions.MAIN_MENU)
              World.LoadMainMenu();
            else if (Action == Actions.NEW_GAME)
              World.LoadLevel();
            else if (Action == Actions.LOAD_LEVEL)
              Autosave.Load();
            else if (Action == Actions.CREDITS)
              Forest.LoadForest(true);
            else if (Action == Actions.RESTART_LEVEL_TIMELINE)
              Timeline.Show(Actions.RESTART_LEVEL);
            else if (Action == Actions.RESTART_LEVEL)
              House.Restart(true, false);
            else if (Action == Actions.NEXT_LEVEL_DIARY)
              TimeEvent.PlayPhrase("sunrise_diary");
            else if (Action == Actions.NEXT_LEVEL_TIMELINE)
              Timeline.Show(Actions.NEXT_LEVEL);
            else if (Action == Actions.NEXT_LEVEL)
              House.Restart(false, false);
            else if (Action == Actions.GO_TO_HOUSE_TIMELINE)
              Timeline.Show(Actions.GO_TO_HOUSE);
            else if (Action == Actions.GO_TO_HOUSE)
              House.Restart(false, false);
            else if (Action == Actions.CHANGE_CORRIDOR)
              Corridor.ChangeCorridor();
            else if (Action == Actions.GO_TO_CORRIDOR)
              Corridor.LoadCorridor();
            else if (Action == Actions.GO_TO_FOREST)
              Forest.LoadForest(false);
            else if (Action == Actions.BEGIN_DREAM)
              Dream.Play(CurrentStateBackup, DreamNumberBackup);
            else if (Action == Actions.END_DREAM)
              Dream.StopDream();
          }
          else
          {
            // Set before Destroy because the object survives until the end of the frame, and this
            // flag stops further work.
            // An older overlay still fading out leaves the shared flags to the newest (Parent).
            if (Parent == gameObject)
              IsDestroyed = true;
            // For these actions the world is not resumed here.
            if (Action != Actions.NEW_GAME && Action != Actions.LOAD_LEVEL && Action != Actions.RESTART_LEVEL_TIMELINE &&
              Action != Actions.NEXT_LEVEL_DIARY && Action != Actions.NEXT_LEVEL_TIMELINE && Action != Actions.NEXT_LEVEL &&
              Action != Actions.GO_TO_HOUSE_TIMELINE && Action != Actions.GO_TO_HOUSE && Action != Actions.BEGIN_DREAM)
            {
              World.Resume(-1.0f);
            }
            
            UnityEngine.Object.Destroy(this.gameObject);
          }
        }
        else Transparency = LastTransparency + (Multiplier - LastTransparency) * Percentage;
        // Audio volume is ticked on each frame of the fade-in.
        if (Multiplier == 1.0f)
          Sounds.changeVolumeTick();
      }
      else ExtraTime -= DeltaTime;
    }
  }
  // <summary>
  // Called when the UI is rendered
  // </summary>
  void OnGUI()
  {
    // A depth of -1 draws the overlay in front of GUI elements with a higher depth.
    GUI.depth = -1;
    GUI.color = new Color(1.0f, 1.0f, 1.0F, Transparency);
    GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Black);
  }
  void OnDestroy()
  {
    // Only the newest overlay clears the flag, so an older one finishing late does not reset it.
    if (Parent == gameObject)
      IsStarted = false;
  }
  /* Public Functions */
  public static void DarkenScreen(Actions ActionToDo)
  {
    World.logger.WriteLine("Darken the screen before " + ActionToDo + ".", false);
    CurrentStateBackup = World.gameState;
    // The state is saved first, because Update uses it at full black to choose which objects to
    // destroy.
    World.gameState = World.States.SCREEN_DARKEN;

    Action = ActionToDo;
    // BEGIN_DREAM resets the dream number. SetDreamNumber must be called after DarkenScreen, and before
    // the screen is black, to take effect.
    if (Action == Actions.BEGIN_DREAM)
      DreamNumberBackup = -1;
    else if (Action == Actions.GO_TO_CORRIDOR || Action == Actions.GO_TO_FOREST || Action == Actions.NEXT_LEVEL)
    {
      // Before these actions leave the house, the current level is kept as the previous one.
      House.previous_level = House.level;
      if (House.level == 1)
        House.ChangeBeforeExitToMap();
    }
    if (Action != Actions.CHANGE_CORRIDOR)
    {
      // Audio is faded out for every action except CHANGE_CORRIDOR, which keeps playing.
      Sounds.changeVolume(0.0f, default(Sounds.Audio), 1.0f);
      Sounds.changeAuraVolume(0.0f, default(Sounds.Audio), 1.0f);
    }
    // Parent always refers to the newest overlay, which the instance checks against its own
    // object.
    Parent = new GameObject("ScreenDarken");
    Parent.AddComponent<ScreenDarken>();
    // END_DREAM leaves the parent object and the isMovementForTutorialLocked flag untouched.
    if (Action != Actions.END_DREAM)
    {
      World.Pause(false);
      World.gameCamera.isMovementForTutorialLocked = true;
    }
  }
  /* Auxiliary Functions */
  public static void SetDreamNumber(int Value)
  {
    // This takes effect only between DarkenScreen and full black, because BEGIN_DREAM resets the
    // number in DarkenScreen.
    DreamNumberBackup = Value;
  }
}

/*
 * Runs the lifecycle that all poltergeists share: they fade in (APPEAR), then ROLL for both ball
 * types or WATCH for the rest, then fade out (DISAPPEAR). After that, a poltergeist is destroyed
 * in the house state, or otherwise sleeps and appears again. A subclass such as the ball calls
 * CommonInAwake from Awake and runs the protected behaviour methods each frame. Each transition
 * waits for visibility, moved by FadeTo, to reach exactly 1 or 0. The timing values are static, so
 * all poltergeists share them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class PoltergeistBase : Personage
{
    
  public PoltergeistCommon.Poltergeists type;
  
  public enum Behaviours
  {
    APPEAR = 0,
    ROLL = 1,
    WATCH = 2,
    STOP = 3,
    DISAPPEAR = 4,
    SLEEP = 5
  }
  public Behaviours stateAction;
  
  //-------------------- Start lifecycle
  public static float disappearTimeMax;
  public static float checkTime;
  public static float sleepTime;
  public static float poltergeistNoMovableEntryDelay; // House sets it to 20 s with the level settings
  
  protected float time;
  protected float timeout;
  
  protected float sleepTimeLeft;
      
  /// <summary>
  /// currentCoordX is the hero's X at the last frame. Subclasses add each frame's hero movement to
  /// heroTravel and compare the total with minHeroTravel when the time window ends.
  /// </summary>
  protected float currentCoordX;
  protected float heroTravel;
  protected float minHeroTravel;
  
  public static float sanityDamage;
  /// <summary>
  /// Static, so player hits on all poltergeists add up to one count.
  /// </summary>
  public static int forceCount;
  
  /// <summary>
  /// DisappearModeOn sets both flags. They are read only once visibility reaches 0, to pick the
  /// phrase.
  /// </summary>
  private bool byPlayerForce;
  private bool showDisappearingPhrase;
  
  public static float spawnZ = 1.4f;

  protected void CommonInAwake()
  {
    transformBase = base.transform;
    
    Renderer = GetComponent<Renderer>();
    
    //Координаты призрака
    XPos = transformBase.position.x;
    YPos = transformBase.position.y;
    ZPos = transformBase.position.z;
    
    //Отключить тени
    Renderer.castShadows = false;
    Renderer.receiveShadows = false;

    //Прозрачность фантома определяется игровыми параметрами
    darkMultiplier = 1f;
    
    //Изначльное состояние - невидимость
    alpha = 0f;

    //Real visibility
    visibility = alpha*darkMultiplier;

    if (visibility == 0f)
    {
      AlwaysInvisible();
    }

    startVisibility = -1;
    endVisibility = -1;
    
    // This seeds the travel baseline with the hero's position. Otherwise the first window would
    // add the hero's whole distance from zero.
    currentCoordX = World.hero.XPos;
  }
  
  public void AppearModeOn(float lastDisappearTime)
  {
    FadeTo(Visibility.Layers.LAYER_AI, 1f, lastDisappearTime);
    
    stateAction = Behaviours.APPEAR;
  }
  
  protected void AppearBehaviour()
  {
    // Exact comparison; this relies on UpdateVisibilty landing exactly on 1.
    if (visibility == 1f)
    {
      WatchModeOn();
      
      // Logging, phrases and sounds happen only in the house state.
      if (World.gameState == World.States.HOUSE)
      {
        World.logger.WriteLine("Poltergeist " + gameObject.name.ToUpper() + " appeared.", false);
        
        if (CurrentLocationID == World.hero.CurrentLocationID)
        {
          TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "ghost_appeared");
          
          // The poltergeist is behind the hero when it lies opposite his facing. For example, it
          // sits at a larger X while Direction is -1.
          if ((XPos > World.hero.XPos && World.hero.Direction == -1) ||
              (XPos < World.hero.XPos && World.hero.Direction == 1))
          {
            //Behind player
            if (EnemyCommon.enemies.Count > 0)
            {
              Sounds.PlayBehindGlobalAmbient("poltergeist_behind");
            }
          }
        }
        
        // Half the time, and only when no portal is open, the player sighs.
        if (UnityEngine.Random.value <= 0.5f)
        {
          if (PortalCommon.CountPortals() == 0)
          {
            Sounds.play(Sounds.audioSource2, Sounds.sounds["dybovsky_sigh"], -1f, true);
          }
        }
      }
    }
  }

  protected void WatchModeOn()
  {
    // Only the two ball types roll; every other type watches.
    if (type == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_SMALL
        || type == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_BIG)
    {
      stateAction = Behaviours.ROLL;
    }
    
    else
    {
      stateAction = Behaviours.WATCH;
    }
  }
  
  public void DisappearModeOn(float lastDisappearTime, bool byPlayer = false, bool showPhrase = true)
  {
    byPlayerForce = byPlayer;
    showDisappearingPhrase = showPhrase;
    
    FadeTo(Visibility.Layers.LAYER_AI, 0f, lastDisappearTime);
    stateAction = Behaviours.DISAPPEAR;
  }
  
  protected void DisappearBehaviour()
  {
    // Unity's Destroy takes effect after the current frame, so the phrase check below still reads
    // this object's fields.
    if (visibility == 0f)
    {      
      //Really delte object
      if (World.gameState == World.States.HOUSE)
      {
        World.logger.WriteLine("Poltergeist " + gameObject.name.ToUpper() + " disappeared.", false);
        PoltergeistCommon.poltergeists.Remove(this);
        Destroy(gameObject);
      }
      
      else
      {        
        SleepModeOn();
      }
      
      // A phrase plays only if the hero is in the same room.
      if (showDisappearingPhrase && World.gameState == World.States.HOUSE && CurrentLocationID == World.hero.CurrentLocationID)
      {
        if (byPlayerForce)
        {
          TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "ghost_player_disappeared");
        }
        
        else
        {
          TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "ghost_disappeared");
        }
      }
    }
  }
  
  private void SleepModeOn()
  {
    if (World.gameState == World.States.HOUSE)
    {
      World.logger.WriteLine("Poltergeist " + gameObject.name.ToUpper() + " switched on SLEEP.", false);
    }
    
    // Each poltergeist counts down its own copy of the shared sleepTime.
    sleepTimeLeft = PoltergeistBase.sleepTime;
    stateAction = Behaviours.SLEEP;
  }
  
  protected void SleepBehaviour()
  {
    if (sleepTimeLeft > 0f)
    {
      sleepTimeLeft -= Time.deltaTime;
    }

    else
    {
      //Reset current coords
      currentCoordX = World.hero.XPos; //Remember for new check list

      //Statics type is default one
      if (type == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_SMALL || type == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_BIG)
      {
        timeout = PoltergeistBall.ballDisappearTime;
        AppearModeOn(PoltergeistBall.disappearTime);
      }
      
      else
      {
        timeout = PoltergeistStatic.lifeTime;
        AppearModeOn(PoltergeistStatic.defaultFadeTime);
      }

    }
  }
  
  /// <summary>
  /// The dream effect depends on whether the poltergeist's room is lit.
  /// </summary>
  protected void DisappearStaticByFlashLight()
  {
    if (House.Rooms[CurrentLocationID].LightState == Room.LightStates.ON)
    {
      House.DreamTime(House.poltergeistEffectInLightRoom,
                     true, //force mix
                     true); //now
    }
    
    else
    {
      House.DreamTime(House.poltergeistEffectInDarkRoom,
                     true, //force mix
                     true); //now
    }
  }
}

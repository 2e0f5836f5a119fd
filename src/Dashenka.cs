using UnityEngine;
using System;
using System.Collections.Generic;

public class Dashenka : Personage
{
  private const float DISTANCE = 2f;
  private const float AIM = 1.2f; //local precision
  
  private enum Behaviours
  {
    ABSENT = 0,
    APPEAR = 1,
    WATCH = 2,
    FACE = 3,
    DISAPPEAR = 4,
    SLEEP = 5
  }
  private Behaviours behaviour;

  //Params
  private static float showingTimeMin;
  private static float showingTimeMax;
  private static float showFaceTimeMax;
  private static float showFaceProbability;
  private static float showFaceTime;
  private static float sleepTimeMin;
  private static float sleepTimeMax;
  
  //Internal variables
  private AudioSource actionAudio;
  private SoundFade actionFade;
  private static float showingTime; //it goes to zero. Dashenka starts showing
  private float watchTime; //it goes to zero. Behaviour changes to FACE
  private float faceTime; //it goes to zero. Behaviour changes to DISAPPEAR
  private float sleepTime; //it goes to zero. Behaviour changes to ABSENT
  
  public bool hitDiary; //Hit the diary mode  
  public bool nextHideTrusik;
  
  
  //Params setter
  public static void LoadParams()
  {
    //Создать таблицу переменных
    Dictionary<string, string> tempParams = 
      new Dictionary<string, string>();
    
    World.ReadFile("poltergeists/dashenka", tempParams, string.Empty, false);
    
    showingTimeMin = Convert.ToSingle(tempParams["dashenkaStartTimeMin"], World.invariantCultureInfo);
    showingTimeMax = Convert.ToSingle(tempParams["dashenkaStartTimeMax"], World.invariantCultureInfo);
    showFaceTimeMax = Convert.ToSingle(tempParams["dashenkaActionTime"], World.invariantCultureInfo);
    // Stored as a fraction, e.g. 25 in data gives 0.25.
    showFaceProbability = Convert.ToSingle(tempParams["dashenkaShowFaceProbability"], World.invariantCultureInfo) / 100f;
    showFaceTime = Convert.ToSingle(tempParams["dashenkaShowFaceTime"], World.invariantCultureInfo);
    sleepTimeMin = Convert.ToSingle(tempParams["dashenkaSleepTimeMin"], World.invariantCultureInfo);
    sleepTimeMax = Convert.ToSingle(tempParams["dashenkaSleepTimeMax"], World.invariantCultureInfo);
    
    if (World.ForFootage)
    {
      //Per world params;
      showFaceProbability = 0f; //Never show face.
    }
  }
  
  //Lifecycle methods
  public static void CreatePoint()
  {
    // The delay is static, so it is shared by the whole class and counted down by UpdateDashenka
    // until the object is created.
    showingTime = UnityEngine.Random.Range(showingTimeMin, showingTimeMax);
    
    if (World.ForFootage) //tests
    {
      showingTime = 5f;
    }
  }
  
  public static void UpdateDashenka()
  {
    if (showingTime > 0f) //Wait until start
    {
      showingTime -= Time.deltaTime;
    }
    
    else //start
    {
      // CreateDashenka runs on every call once showingTime has reached zero or below, because
      // nothing here resets the timer.
      CreateDashenka();
    }
  }
    
  private static void CreateDashenka()
  {    
    World.logger.WriteLine("Create DASHENKA object.", false);
    //Instantiate prefab >> put on scene >> get script
    GameObject dashenkaObject = UnityEngine.Object.Instantiate(House.Models["dashenka"],
                                                               Vector3.zero,
                                                               World.identity)
                                                               as GameObject;
    dashenkaObject.transform.parent = House.tEnvironment;
    dashenkaObject.name = "dashenka";
    
    House.Dashenka = dashenkaObject.AddComponent<Dashenka>();
  }
  
  public static void CheckForDashenka(int currentRoom)
  {
    // Does nothing while a disappearance that ends in the diary hit or in sleep is pending, or
    // while she sleeps, so that outcome is not overwritten.
    if (!House.Dashenka.nextHideTrusik && !House.Dashenka.hitDiary && House.Dashenka.behaviour != Behaviours.SLEEP)
    {
      if (House.Dashenka.CurrentLocationID == currentRoom)
      {
        
        if (House.Rooms[currentRoom].LightState == Room.LightStates.ON)
        {
          // Light on in her room: she fades out and returns to ABSENT without sleeping or
          // triggering the diary.
          House.Dashenka.DisappearModeOn(false, false);
        }
        
        else
        {
          // Dark room: she fades in and plays the cry, whatever state she was in.
          House.Dashenka.AppearModeOn();
        }
      }
    }
  }
  
  private void Awake()
  {
    //Assign components
    transformBase = base.transform;
    Renderer = GetComponent<Renderer>();
    
    Renderer.castShadows = false;
    Renderer.receiveShadows = false;
    
    darkMultiplier = 1f;
    alpha = 0f;
    visibility = alpha*darkMultiplier;
    
    // Always true here, since visibility starts at 0.
    if (visibility == 0f)
    {
      AlwaysInvisible();
    }
    
    //Appearing sound source
    actionAudio = base.gameObject.AddComponent<AudioSource>();
    actionAudio.volume = 0.0f;
    
    actionFade = base.gameObject.AddComponent<SoundFade>();
    actionFade.src = actionAudio;
    actionFade.clip = Sounds.sounds["dashenka_cry"];
    
    CurrentLocationID = -1;
    hitDiary = false;
    nextHideTrusik = false;
    
  }
  
  private void Start()
  {
    SetRoom(); //First time appear
  }
  
  //This function sets room, based on params only
  private void SetRoom()
  {
    World.logger.WriteLine("Change DASHENKA room.", false);
    
    //Reset face at the start
    Renderer.material.mainTextureOffset = new Vector2(0f, 0f);
    
    List<int> appearRooms = new List<int>();
    for (int rId = 0; rId < House.Rooms.Count; rId++)
    {
      if (RoomCommon.GetPropertiesByID(rId).canDashenkaAppear)
      {
        appearRooms.Add(rId);
      }
    }

    int newRId = CurrentLocationID;
    // Loops until a room other than the current one is drawn, so the ghost never stays put. With
    // no other eligible room this never exits: one room in total, or one candidate while the ghost
    // already holds it.
    while (newRId == CurrentLocationID) //New room should be again
    {
      // With fewer than two flagged rooms the draw falls back to any room in the house, flagged or
      // not.
      if (appearRooms.Count > 1)
      {
        newRId = appearRooms[UnityEngine.Random.Range(0, appearRooms.Count)];
      }

      else //If params are crazy, then catch it
      {
        newRId = UnityEngine.Random.Range(0, House.Rooms.Count);
      }
    }
    CurrentLocationID = newRId; //First apearation

    //Randomize coords against room coords
    float randomDeltaX;
    // The ghost stands 0.6 units inside either the left or the right wall, chosen with even odds.
    if (UnityEngine.Random.value <= 0.5f)
    {
      randomDeltaX = 0.6f;
    }

    else
    {
      randomDeltaX = House.Rooms[CurrentLocationID].GetRoomLength() - 0.6f;
    }

    XPos = House.Rooms[CurrentLocationID].WorldPositionX + randomDeltaX;

    // Height comes from the room's floor times 2.5, so rooms that share a floor share a ghost
    // height.
    YPos = House.Rooms[CurrentLocationID].floor * HouseBuilder.FloorHeight;
    ZPos = Dashenka.DISTANCE;

    transformBase.position = new Vector3(XPos, YPos, ZPos);
    gameObject.layer = House.Rooms[CurrentLocationID].layer;

    if (World.debugMode)
    {
      World.logger.WriteLine(name.ToUpper() + " appeared in room " +
                         CurrentLocationID.ToString(World.invariantCultureInfo) + ".", false);
    }

    //Next state works if room light is on
    if (House.Rooms[CurrentLocationID].LightState == Room.LightStates.ON)
    {
      // In a lit room the ghost waits unseen in ABSENT. CheckForDashenka starts her appearance
      // once the player is in her room and it is dark.
      behaviour = Behaviours.ABSENT;
    }
    
    else
    {
      // In a dark room she starts fading in at once.
      AppearModeOn();
    }
  }

  private void Update()
  {
    //Время жизни призрака от его появления до его исчезновения

    //Появился
    if (behaviour == Behaviours.APPEAR)
    {
      AppearBehaviour();
    }

    //Наблюдает
    if (behaviour == Behaviours.WATCH)
    {
      WatchBehaviour();
    }

    if (behaviour == Behaviours.FACE)
    {
      FaceBehaviour();
    }

    if (behaviour == Behaviours.DISAPPEAR)
    {
      DisappearBehaviour();
    }
    
    if (behaviour == Behaviours.SLEEP)
    {
      SleepBehaviour();
    }

    if (state == VisibilityStates.CHANGE)
    {
      UpdateVisibilty();
    }
  }
  
  private void AppearModeOn()
  {
    // Fade in to full visibility over one second.
    FadeTo(Visibility.Layers.LAYER_AI, 1f, 1f);
    
    actionFade.Fade(Sounds.sounds["dashenka_cry"].volume, 1f);
    
    behaviour = Behaviours.APPEAR; //Done!
  }
  
  private void AppearBehaviour()
  {
    // Exact comparison; this relies on UpdateVisibilty landing exactly on 1.
    if(visibility == 1f)
    {
      WatchModeOn();
    }
  }
  
  private void WatchModeOn()
  {
    World.logger.WriteLine(name.ToUpper() + " switched on WATCH.", false);
    
    watchTime = showFaceTimeMax;
    behaviour = Behaviours.WATCH;
  }
  
  private void WatchBehaviour()
  {
    //Dashenka in a same room with player
    if (CurrentLocationID == World.hero.CurrentLocationID)
    {
      //In watch mode, you can't see dashenka, because she wants you see her
      if (Mathf.Abs(XPos - World.hero.XPos) < Dashenka.AIM) //Dashenka in field of view
      {
        if (watchTime > 0f)
        {
          watchTime -= Time.deltaTime;
        }
        
        else
        {
          // If the diary is inactive she always shows her face. If it is active she shows it with
          // showFaceProbability, and otherwise hits the diary.
          if (!Diary.isEnabled || UnityEngine.Random.value <= showFaceProbability)
          {
            FaceModeOn();
          }
          
          else
          {
            DisappearModeOn(true, false); //Show hitting of the diary
          }
        }
      }
      
      else
      {
        watchTime = showFaceTimeMax; //Start count again
      }
    }
  }
  
  private void FaceModeOn()
  {
    World.logger.WriteLine(name.ToUpper() + " switched on FACE.", false);
    
    behaviour = Behaviours.FACE;
    
    //Set facial expression
    Renderer.material.mainTextureOffset = new Vector2(0.5f, 0f);
    
    faceTime = showFaceTime;
    
    //Кладём фоновые звуки
    actionAudio.clip = null;
    House.DreamTime(House.dashenkaEffect,
                   true, //force mix
                   true); //now
  }
  
  private void FaceBehaviour()
  {
    if (faceTime > 0f)
    {
      faceTime -= Time.deltaTime;
    }

    else
    {
      // Only this path sets nextHideTrusik, so only a shown face leads to the achievement and to
      // SLEEP.
      DisappearModeOn(false, true); //Show happened
    }
  }
  
  private void DisappearModeOn(bool hitDiaryMode = false, bool triggerAchievement = false)
  {
    hitDiary = hitDiaryMode;
    nextHideTrusik = triggerAchievement;
    
    actionFade.Fade(0f, 1f);
    
    FadeTo(Visibility.Layers.LAYER_AI, 0f, 1f);
    behaviour = Behaviours.DISAPPEAR;
  }
  
  private void DisappearBehaviour()
  {
    // Outcomes are decided once fully faded out. The diary hit removes the ghost for good, a shown
    // face leads to the achievement, sleep and then a new room, and anything else returns her to
    // ABSENT in the same room.
    if (visibility == 0f)
    {
      if (nextHideTrusik)
      {
        Achievements.UnlockAchievement("DASHENKA");
      }
      
      if (hitDiary)
      {
        TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "dashenka_diary");
        House.girlDashenkaAvailable = false;
        Destroy(gameObject);
      }
      
      else if (nextHideTrusik)
      {
        SleepModeOn();
      }
      
      else
      {
        behaviour = Behaviours.ABSENT;
      }
      
      // Flags are cleared so CheckForDashenka can react again.
      hitDiary = false;
      nextHideTrusik = false;
    }
  }
  
  private void SleepModeOn()
  {
    World.logger.WriteLine(name.ToUpper() + " switched on SLEEP.", false);
    
    sleepTime = UnityEngine.Random.Range(sleepTimeMin, sleepTimeMax);
    
    behaviour = Behaviours.SLEEP;
  }

  private void SleepBehaviour()
  {
    if (sleepTime > 0f)
    {
      sleepTime -= Time.deltaTime;
    }

    else
    {
      // Picking a new room also resets the face frame.
      SetRoom();  
    }
  }
}

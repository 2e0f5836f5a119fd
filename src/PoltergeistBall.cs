using UnityEngine;
using System.Collections.Generic;

public class PoltergeistBall : PoltergeistBase
{
  public SelfAxisRotate ball;
  
  public float radius;

  private float targetCoordX;
  private int targetRoom;
  private List<HouseBuilder.RoomPoint> pathToPlayer;
  private int pathIndex;
  
  public enum States
  {
    AI_MOVE = 0,
    AI_FINISHED = 1
  }
  public States state = States.AI_FINISHED;
  
  private float rollSpeed = 0.5f;
  private bool releaseBallSound;
  private float stopTime;
  
  //Lifecycle functions
  public static float distanceFromHero;
  public static float disappearTime;
  public static float ballDisappearTime;  
  public static float ballStopTime;
  
  //-------------------- Start initialisation
  private void Awake()
  {
    CommonInAwake();
    ball = base.gameObject.AddComponent<SelfAxisRotate>();
    
    timeout = ballDisappearTime;
  }
  
  private void Start()
  {
    if (XPos < World.hero.XPos)
    {
      Direction = 1;
      ball.direction = Vector3.down;
    }
    
    else
    {
      Direction = -1;
      ball.direction = Vector3.up;
    }
    
    gameObject.layer = House.Rooms[CurrentLocationID].layer;
    
    //Determine speed of motion
    ball.speed = rollSpeed / radius * Mathf.Rad2Deg;
    
    if (House.Rooms[CurrentLocationID].LightState == Room.LightStates.ON)
    {
      // In a lit room the ball stays invisible and starts rolling at once.
      SetVisibility(Visibility.Layers.LAYER_AI, 0f);
      WatchModeOn();
    }
    
    else
    {
      AppearModeOn(disappearTime);
    }
    
    time = PoltergeistBase.checkTime;
    
    //Set/reset speed of poltergeist
    minHeroTravel = 6f * PoltergeistBall.distanceFromHero;    
    
    //Set other room for catch behaviour
    ShuffleRooms();
  }
  
  public void RollToRoom(int roomId)
  {
    //Change rooms behind otherside wall
    CurrentLocationID = roomId;
    gameObject.layer = House.Rooms[CurrentLocationID].layer;
    
    if (House.Rooms[CurrentLocationID].LightState == Room.LightStates.ON)
    {
      FadeTo(Visibility.Layers.LAYER_AI, 0f, disappearTime);
    }
    
    else
    {
      AppearModeOn(disappearTime);
    }
    
    if (Direction == 1) //Roll right
    {
      // pathIndex follows the ball along pathToPlayer, moving up when rolling right and down when
      // rolling left. This assumes the path is ordered left to right.
      pathIndex++;
    }
    
    else //Roll lefr
    {
      pathIndex--;
    }
    
    releaseBallSound = false;
    
  }
  
  private void ShuffleRooms()
  {
    //Trace a way to player
    pathToPlayer = PathFinding.GetUpTracePoints(House.Rooms, CurrentLocationID);
    pathIndex = PathFinding.GetRoomIndex(new HouseBuilder.RoomPoint(CurrentLocationID, 0f), pathToPlayer);    
  }
  
  //-------------------- End initialisation
  
  private void Update()
  {    
    //Время жизни призрака от его появления до его исчезновения
    if (stateAction == Behaviours.APPEAR)
    {
      AppearBehaviour();
      MoveToPlayer();
    }
    
    if (stateAction == Behaviours.ROLL)
    {
      rollBehaviour();
      MoveToPlayer();
    }
    
    if (stateAction == Behaviours.STOP)
    {
      StopBehaviour();
    }
    
    if (stateAction == Behaviours.DISAPPEAR)
    {
      DisappearBehaviour();
      MoveToPlayer();
    }
    
    if (stateAction == Behaviours.SLEEP)
    {
      SleepBehaviour();
    }
    
    if (state == States.AI_MOVE)
    {
      MoveByForcep();
    }
    
    if (base.state == VisibilityStates.CHANGE)
    {
      UpdateVisibilty();
    }
    
    //Stop ball roll
    if (!releaseBallSound &&
        House.Rooms[CurrentLocationID].LightState != Room.LightStates.ON &&
        CurrentLocationID == World.hero.CurrentLocationID)
    {
      // Plays the roll sound once per room, only in the player's room and only when that room is
      // dark. RollToRoom re-arms it.
      Sounds.checkViolin(this, ref releaseBallSound);
    }
  }  

  
  private void rollBehaviour()
  {
    if (time > 0f)
    {
      time -= Time.deltaTime;
      
      // Sums how far the player moved during checkTime. Once the window ends, a total above zero
      // but below minHeroTravel (6 × distanceFromHero) stops the ball.
      heroTravel += Mathf.Abs(currentCoordX - World.hero.XPos);
      currentCoordX = World.hero.XPos; //Remember for new check list
    } 
    
    else if (heroTravel > 0f && heroTravel < minHeroTravel)
    {
      StopPoltergeist();
    }
    
    //Smash this poltergeist for a failed hit
    if (visibility >= 0.5f && World.hero.IsOnLocation && !World.hero.IsHiding &&
        House.Rooms[World.hero.CurrentLocationID].floor == House.Rooms[CurrentLocationID].floor &&
        Mathf.Abs(XPos - World.hero.XPos) < radius - 0.1f) //about distance to hit
    {
      if (House.Rooms[CurrentLocationID].LightState != Room.LightStates.ON)
      {
        Sounds.play(Sounds.audioSource2, Sounds.getRandomSound("poltergeist_disappear", null, null), -1f, true); //Player hits a poltergeist
      }
      
      DisappearStaticByFlashLight();
      // forceCount is static, so the 1st and 10th achievements count banishments across all
      // poltergeists.
      forceCount++;
      
      if (forceCount == 1)
      {
        Achievements.UnlockAchievement("POYAVLYASHKA");
        
      }
      
      else if (forceCount == 10)
      {
        Achievements.UnlockAchievement("POYAVLYASHKA_10");
      }
      
      DisappearModeOn(PoltergeistBase.disappearTimeMax, true, true);
    }

    if (timeout > 0f)
    {
      timeout -= Time.deltaTime;
    }
    
    else
    {
      DisappearModeOn(disappearTime);
    }
  }
  
  private void MoveToPlayer()
  {
    if (state == States.AI_FINISHED && stateAction != Behaviours.STOP)
    {
      float limitWidthPoint;
      
      //Определить желаемую комнату 
      if (Direction == 1)
      {
        // Target point for rolling right is radius short of the room's right wall. Past it, the
        // ball heads for the next room on the path.
        limitWidthPoint = House.Rooms[CurrentLocationID].WorldPositionX + House.Rooms[CurrentLocationID].GetRoomLength() - radius;
        
        if (XPos < limitWidthPoint) //Находимся в текущей комнате
        {
          targetRoom = CurrentLocationID;
        }

        else if (pathIndex != pathToPlayer.Count - 1) //Исключить выход за границы пути
        {
          targetRoom = pathToPlayer[pathIndex + 1].roomID; //Двигаемся к той комнате, которую нам укажет путь
        }

        else //Мы прибыли.
        {
          // At the end of the path, the ball fades out while still moving.
          DisappearModeOn(disappearTime);
        }
      }

      else //Direction == -1
      {
        limitWidthPoint = House.Rooms[CurrentLocationID].WorldPositionX + radius;

        if (XPos > limitWidthPoint) //Находимся в текущей комнате
        {
          targetRoom = CurrentLocationID;
        }

        else if (pathIndex != 0) 
        {
          targetRoom = pathToPlayer[pathIndex - 1].roomID; //Двигаемся к той комнате, которую нам укажет путь
        }

        else //Мы прибыли.
        {
          DisappearModeOn(disappearTime);
        }

      }
      
      //Если мы не собирается до конца исчезать
      if (stateAction != Behaviours.DISAPPEAR)
      {
        //Определить желаемую точку в этой комнате
        if (Direction == 1)
        {
          targetCoordX = House.Rooms[targetRoom].WorldPositionX + House.Rooms[targetRoom].GetRoomLength() - radius;
        }
        
        else
        {
          targetCoordX = House.Rooms[targetRoom].WorldPositionX + radius;
        }
      }
      
      else
      {
        if (Direction == 1)
        {
          // While disappearing the target is far outside the house, so the ball keeps rolling
          // until it is removed.
          targetCoordX = 1000f;
        }
        
        else
        {
          targetCoordX = -1000f;
        }
      }
      
      // Movement is planned once and then carried out by MoveByForcep until the target is reached,
      // which sets AI_FINISHED again.
      state = States.AI_MOVE; //saving spend resource
    }
  }
  
  private void StopPoltergeist()
  {
    Destroy(ball);
    stopTime = ballStopTime;
    
    state = States.AI_FINISHED;
    stateAction = Behaviours.STOP;
  }
  
  private void StopBehaviour()
  {
    //Do nothing and wait for destroy soon
    if (stopTime > 0f)
    {
      // Each ball counts down its own copy of the shared ballStopTime.
      stopTime -= Time.deltaTime;
    }

    else
    {
      DisappearModeOn(disappearTime);
    }
  }
  
  private void MoveByForcep()
  {
    //Двигаемся.
    XPos += Direction * Time.deltaTime * rollSpeed;
    
    // The ball changes room as soon as its X enters the target room's span.
    if (XPos >= House.Rooms[targetRoom].WorldPositionX &&
        XPos <= House.Rooms[targetRoom].WorldPositionX + House.Rooms[targetRoom].GetRoomLength() &&
        CurrentLocationID != targetRoom)
    {
      RollToRoom(targetRoom);
    }

    //Предел движения.
    if ((Direction == 1 && XPos > targetCoordX)
        ||
        (Direction == -1 && XPos < targetCoordX))
    {
      // Clamped so the ball never overshoots the target point.
      XPos = targetCoordX;
      state = States.AI_FINISHED;
    }
    
    
    transformBase.position = new Vector3(XPos, YPos, ZPos);   
  }
}

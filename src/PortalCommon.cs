/*
 * Creates the level's portals from their description files and serves as the shared registry that
 * rooms, the hero and the portals query. SetPortals appends to portalsArray, which must already
 * exist, and the other methods reach its entries through each room's portalIndex. CountPortals
 * treats BEFORE_OPEN, SPAWN_MONSTER and IDLE as active; that count gates opening against
 * maxPortalsOpened and drives BreakLights, while GetPortalIDByRoomID and FindNearbyPortal accept
 * only SPAWN_MONSTER and IDLE. GetRandomRoom places an opening portal, and ClosePortal ends one
 * and grants the closing reward.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
public class PortalCommon
{
  /// <summary>
  /// Parent transform for portal objects and for the camera and plane each opened portal creates.
  /// </summary>
  public static Transform portals;
  public static List<Portal> portalsArray;
  /// <summary>
  /// Upper bound on portals counted active by CountPortals.
  /// </summary>
  public static int maxPortalsOpened;
  public static string[] portalFiles;
  
  public static void SetPortals()
  {
    World.logger.WriteLine("Read PORTAL settings.", false);
    List<string> enemyList = new List<string>();
    // Enemies eligible for "any": districts numbered at most the current dream whose name
    // EnemyCommon knows.
    if(portalFiles.Length > 0)
    {
      foreach(KeyValuePair<string, int> pair in World.enemyDistricts)
      {
        if(EnemyCommon.enemyTypes.ContainsKey(pair.Key) && pair.Value <= House.dreamNumber)
        {
          enemyList.Add(pair.Key);
        }
      }
	}
    for(int i = 0; i < portalFiles.Length; i++)
    {
      Dictionary<string, string> description = new Dictionary<string, string>();
      // A file that fails to read is skipped and gives no portal.
      if(World.ReadFile("portals/" + portalFiles[i], description, string.Empty, false))
      {
        float growMin = Convert.ToSingle(description["portalGrowTimeMin"], World.invariantCultureInfo);
        float growMax = Convert.ToSingle(description["portalGrowTimeMax"], World.invariantCultureInfo);
        string[] enemies = description["portalEnemies"].Split(',');
        // The int overload of Random.Range excludes its maximum, so each listed name is equally
        // likely.
        string enemyName = enemies[UnityEngine.Random.Range(0, enemies.Length)];
        Dictionary<string, string> enemyDesc = new Dictionary<string, string>();
        if(enemyName == "any")
        {
          if(enemyList.Count > 0)
          {
            int index = UnityEngine.Random.Range(0, enemyList.Count);
            enemyName = enemyList[index];
          }
          else
          {
            // none_strict, listed directly or reached when no enemy is eligible, creates no portal
            // at all; plain none creates a portal that opens without spawning.
            enemyName = "none_strict";
          }
        }
        if(enemyName != "none_strict")
        {
          GameObject portalObj = (GameObject)GameObject.Instantiate(House.Models["portal"], new Vector3(0, 0, 0), Quaternion.AngleAxis(180, new Vector3(0, 1, 0)));
          portalObj.transform.parent = portals;
          // Parked far below the house until BeforeOpen places it in a room.
          portalObj.transform.position = new Vector3(0, -1000, 0);
          portalObj.name = "portal_" + (i + 1).ToString(World.invariantCultureInfo);
          Portal portal = portalObj.AddComponent<Portal>();
          // Each portal gets its own X offset, 100 for the first file and 200 for the second,
          // which Portal subtracts when building its quad and enemy.
          portal.roomStartPosX = 100 * (i + 1);
          portal.portalIndex = i;
          portal.growTime = UnityEngine.Random.Range(growMin, growMax);
          portal.breakLightTime = Convert.ToSingle(description["portalBreakLightTime"], World.invariantCultureInfo);
          portal.spawnMonsterTimeMin = Convert.ToSingle(description["portalSpawnMonsterTimeMin"], World.invariantCultureInfo);
          portal.spawnMonsterTimeMax = Convert.ToSingle(description["portalSpawnMonsterTimeMax"], World.invariantCultureInfo);
          portal.restoreTimeMin = Convert.ToSingle(description["portalRestoreTimeMin"], World.invariantCultureInfo);
          portal.restoreTimeMax = Convert.ToSingle(description["portalRestoreTimeMax"], World.invariantCultureInfo);
          portal.smoke = Convert.ToBoolean(description["portalSmoke"], World.invariantCultureInfo);
          
          // Registers the prefab the spawned enemy will need; footprints needs four models under
          // their own names.
          if(enemyName == "invalid") House.AddModel(enemyName, "Personage/Invalid/InvalidPrefab");
          else if(enemyName == "ghost") House.AddModel(enemyName, "Personage/Ghost/GhostPrefab");
          else if(enemyName == "spider") House.AddModel(enemyName, "Personage/Spiderman/SpidermanPrefab");
          else if(enemyName == "candles") House.AddModel(enemyName, "Personage/Candles/CandlesPrefab");
          else if(enemyName == "twin") House.AddModel(enemyName, "Personage/Hero/HeroPrefab");
          else if(enemyName == "bed") House.AddModel(enemyName, "Personage/Bed/creepy_bed");
          else if(enemyName == "footprints")
          {
            House.AddModel("footprints_ceiling_small", "Personage/Footprints/footprints_ceiling_s");
            House.AddModel("footprints_ceiling_big", "Personage/Footprints/footprints_ceiling_b");
            House.AddModel("footprints_floor_small", "Personage/Footprints/footprints_floor_s");
            House.AddModel("footprints_floor_big", "Personage/Footprints/footprints_floor_b");
          }
          
          if(enemyName == "none")
          {
            portal.enemyType = EnemyCommon.EnemyTypes.NONE;
          }
          else
          {
            // Non-none names must be keys in EnemyCommon.enemyTypes or the lookup throws.
            World.ReadFile("enemies/" + enemyName, enemyDesc, string.Empty, false);
            portal.enemyType = EnemyCommon.enemyTypes[enemyName];
          }
          portal.enemyDesc = enemyDesc;
          portalsArray.Add(portal);
          if(World.debugMode) World.logger.WriteLine(portalFiles[i] + " -- " + enemyName, false);
        }
        else World.logger.WriteLine("Portal '" + portalFiles[i] + "' will NOT open because there are no enemies for it to spawn.", false);
      }
    }
    if(World.debugMode) World.logger.WriteLine("Portals count is " + portalsArray.Count  + ".", false);
  }
  
  /// <summary>
  /// Closes the portal in the given room only when it is active, then rewards the hero only when
  /// the portal had fully opened and its fade-in had completed.
  /// </summary>
  public static void ClosePortal(int roomIndex)
  {
    int portalIndex = House.Rooms[roomIndex].portalIndex;
    if(portalIndex != -1)
    {
      if(portalsArray[portalIndex].states == Portal.States.BEFORE_OPEN
        || portalsArray[portalIndex].states == Portal.States.SPAWN_MONSTER
        || portalsArray[portalIndex].states == Portal.States.IDLE)
      {
        TimeEvent.Start(House.levelTime);
        // Close calls Restore, which sets the state to RESTORE, so the state is read before.
        Portal.States state = portalsArray[portalIndex].states;
        portalsArray[portalIndex].Close(House.enemyDiesAfterPortalWasClosed);
          
        // A BEFORE_OPEN portal has not built its plane, so closing it earns nothing.
        if(state != Portal.States.BEFORE_OPEN)
        {
          if(portalsArray[portalIndex].noMonsters)
          {
            House.DreamTime(House.portalClosedHeroEffect, true, true);
            Achievements.UnlockAchievement("PORTAL_LIGHTED");
            if(World.gameState == World.States.HOUSE) World.gameCamera.SwitchOnShake(0.7f, 0.05f, 0.4f, 0.1f, 0.15f);
          }
        }
      }
    }
  }
  
  /// <summary>
  /// Room 0 is never chosen. Free rooms other than the hero's that are size 0 with no upper rooms,
  /// or size 1 with upper_rooms[1] at -1, are preferred; otherwise any free room may be drawn, the
  /// hero's included, and -1 means none is free. E.g. free rooms 2 and 5 with only 5 qualifying
  /// always give 5.
  /// </summary>
  public static int GetRandomRoom(List<Room> rooms)
  {
    List<int> roomIndexList = new List<int>();
    int result = -1;
    for(int i = 1; i < rooms.Count; i ++)
    {
      if(rooms[i].portalIndex == -1) roomIndexList.Add(i);
    }
    List<int> zeroDoorsRoomIndexList = new List<int>();
    for(int j = 0; j < roomIndexList.Count; j ++)
    {
      if(roomIndexList[j] != World.hero.CurrentLocationID)
      {
        if((rooms[roomIndexList[j]].size == 0 && !rooms[roomIndexList[j]].HasUpperRooms())
          || (rooms[roomIndexList[j]].size == 1 && rooms[roomIndexList[j]].upper_rooms[1] == -1))
        {
          zeroDoorsRoomIndexList.Add(roomIndexList[j]);
        }
      }
    }
    if(zeroDoorsRoomIndexList.Count != 0)
      result = zeroDoorsRoomIndexList[UnityEngine.Random.Range(0, zeroDoorsRoomIndexList.Count)];
    else if(roomIndexList.Count != 0)
      result = roomIndexList[UnityEngine.Random.Range(0, roomIndexList.Count)];
    return result;
  }
  
  public static int CountPortals()
  {
    int count = 0;
    for(int i = 0; i < portalsArray.Count; i ++)
    {
      if(portalsArray[i].states == Portal.States.BEFORE_OPEN
        || portalsArray[i].states == Portal.States.SPAWN_MONSTER
        || portalsArray[i].states == Portal.States.IDLE)
      {
        count ++;
      }
    }
    return count;
  }
  
  /// <summary>
  /// Acts only when no portal is active: every room whose light is BROKEN is set to OFF.
  /// </summary>
  public static void BreakLights()
  {
    if(CountPortals() == 0)
    {
      for(int i = 0; i < House.Rooms.Count; i ++)
      {
        if(House.Rooms[i].LightState == Room.LightStates.BROKEN)
        {
          RoomLight.SetLightToRoom(i, Room.LightStates.OFF, false, false);
        }
      }
    }
  }
  
  /// <summary>
  /// BEFORE_OPEN portals are not returned, so a room whose portal is still opening reads as having
  /// none.
  /// </summary>
  public static int GetPortalIDByRoomID(int roomIndex)
  {
    int portalIndex = House.Rooms[roomIndex].portalIndex;
    if(portalIndex != -1)
    {
      if(portalsArray[portalIndex].states == Portal.States.SPAWN_MONSTER
        || portalsArray[portalIndex].states == Portal.States.IDLE)
      {
        return portalIndex;
      }
    }
    return -1;
  }
  
  public static int FindNearbyPortal(int roomIndex)
  {
    // Returns the first connected room with an open portal, in GetConnectedRooms order, or -1.
    List<int> nearbyRooms = House.Rooms[roomIndex].GetConnectedRooms(true, false);
    foreach(int nearbyRoom in nearbyRooms)
    {
      // The value returned below is a portal index into portalsArray, not a room index.
      int j = GetPortalIDByRoomID(nearbyRoom);
      if(j != -1)
      {
        return j;
      }
    }
    return -1;
  }
}

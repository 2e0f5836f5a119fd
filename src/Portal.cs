/*
 * Drives one portal through a timed cycle: a grow countdown, a pre-open phase that picks a room
 * and breaks its light, an optional monster spawn, an idle open phase, and a restore countdown
 * that leads to the next opening attempt. Update dispatches on the states field each unpaused
 * frame, then advances the plane's alpha fade, re-projects the plane and animates the eye blink.
 * When the portal opens, UpdatePlane builds a camera that renders into a texture and a quad that
 * shows it, and SetQuadPosition refreshes that quad every frame. PortalCommon caps how many
 * portals may be active at once and closes them through Close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Portal : Personage
{
  /// <summary>
  /// OPEN counts down to the next blink; BLINK plays one close-then-reopen cycle.
  /// </summary>
  private enum EyeStates { OPEN, BLINK };
  /// <summary>
  /// GROW leads to BEFORE_OPEN (or RESTORE when the cap is full), BEFORE_OPEN to SPAWN_MONSTER or
  /// IDLE, and RESTORE back to BEFORE_OPEN; PortalCommon counts BEFORE_OPEN, SPAWN_MONSTER and IDLE
  /// as active.
  /// </summary>
  public enum States { GROW, BEFORE_OPEN, SPAWN_MONSTER, RESTORE, IDLE };
  public Portal.States states;
  private Portal.EyeStates eyeStates;
  public float roomStartPosX;
  /// <summary>
  /// Written into the chosen room's portalIndex by BeforeOpen, which is how PortalCommon finds this
  /// portal from a room.
  /// </summary>
  public int portalIndex;
  public Dictionary<string, string> enemyDesc;
  public EnemyCommon.EnemyTypes enemyType;
  private EnemyBase enemyRef;
  /// <summary>
  /// Fade direction: 1 fades the plane in, -1 fades it out, 0 leaves alpha alone.
  /// </summary>
  private int updatePlaneAlpha;
  /// <summary>
  /// Alpha change per second, set to 1 by Awake, so a full fade from 0 to 1 takes one second.
  /// </summary>
  private float updatePlaneAlphaInc;
  /// <summary>
  /// Duration of the current fade; the fade ends when updatePlaneAlphaInterpolator, the seconds
  /// elapsed in it, reaches this.
  /// </summary>
  private float updatePlaneAlphaTime;
  private float updatePlaneAlphaInterpolator;
  public float spawnMonsterTimeMin;
  public float spawnMonsterTimeMax;
  public float restoreTimeMin;
  public float restoreTimeMax;
  public float growTime;
  public float spawnMonsterTime;
  /// <summary>
  /// These countdowns drop by Time.deltaTime in the state updates, and each phase ends on the first
  /// frame its value is at or below zero.
  /// </summary>
  public float timeToRestore;
  public float breakLightTime;
  public float timeToGrow;
  public float timeToOpen;
  public float timeToSpawn;
  public float timeToClose;
  /// <summary>
  /// Cleared when the portal starts opening and set again by Close.
  /// </summary>
  public bool touch = true;
  private GameObject cameraObj;
  private GameObject quadObj;
  private GameObject smokeRef;
  private Camera portalCam;
  private MeshFilter portalMesh;
  private Material portalMaterial;
  private RenderTexture renderTexture;
  private Renderer portalRenderer;
  
  /// <summary>
  /// Becomes true only when a fade-in completes, and false when a fade-out completes or a new plane
  /// is built; ClosePortal reads it to decide the closing reward.
  /// </summary>
  public bool noMonsters;
  
  private float timeToBreakLight;
  private float timeToBlink;
  /// <summary>
  /// Elapsed time in the current half of a blink; each half lasts blinkTime.
  /// </summary>
  private float blinks;
  private float blinkTime = 0.1f;
  /// <summary>
  /// True during the closing half of a blink, false during the reopening half.
  /// </summary>
  private bool blinkState = true;
  private Vector3[] corners;
  public bool smoke;
  
  public static float distFromWalls = 3 - 0.05f;

  
  private void Awake()
  {
    transformBase = base.transform;
    portalRenderer = base.renderer;
    darkMultiplier = 1;
    alpha = 0;
    // visibility is alpha scaled by darkMultiplier; every alpha change below recomputes it so the two
    // stay in step.
    visibility = alpha * darkMultiplier;
    lost = find = Shader.Find("Custom/Portal");
    updatePlaneAlpha = 0;
    updatePlaneAlphaTime = 1;
    // With updatePlaneAlphaTime at 1 this is 1 alpha per second; later fades derive their
    // durations from this rate.
    updatePlaneAlphaInc = 1 / updatePlaneAlphaTime;
  }
  
  private void Start()
  {
    // The grow countdown ends breakLightTime early because BeforeOpen then waits breakLightTime
    // more, so the portal opens growTime seconds in: growTime 20 and breakLightTime 5 give 15 here
    // plus 5 later.
    timeToGrow = growTime - breakLightTime;
    timeToRestore = breakLightTime + 1;
		if (World.debugMode) World.logger.WriteLine(name.ToUpper() + " will open in " + Mathf.Round(timeToGrow + breakLightTime)  + " seconds.", false);
    PoltergeistCommon.UpdateVariables();
  }
  
  private void SetQuadPosition()
  {
    // Returns early until UpdatePlane has created the portal camera.
    if(cameraObj == null) return;
	// Viewport points run 0..1 across the camera's view, so they serve directly as texture
	// coordinates into the camera's render texture.
	Vector3 cornerA = portalCam.WorldToViewportPoint(transform.Find("1").transform.position);
	Vector3 cornerB = portalCam.WorldToViewportPoint(transform.Find("2").transform.position);
	// Child "4" feeds vertex 2 (bottom right) and child "3" feeds vertex 3 (bottom left), matching
	// the vertex order below.
	Vector3 cornerC = portalCam.WorldToViewportPoint(transform.Find("4").transform.position);
	Vector3 cornerD = portalCam.WorldToViewportPoint(transform.Find("3").transform.position);
	// The quad sits at XPos minus roomStartPosX, the same offset UpdatePlane and the spawned enemy
	// use.
	float X = XPos - roomStartPosX;
	float Y = YPos;
	float Z = ZPos;

	
	// The plane's mesh is filled again every frame so the UVs follow the portal camera's view of
	// the corners; uv holds the projected corners, uv1 the plain 0..1 square.
	Mesh mesh = portalMesh.mesh;
	Vector3[] vertices = new Vector3[4];
	// Corners go top left, top right, bottom right, bottom left around a 2.64 by 2.2 rectangle;
	// triangles 0,1,3 and 1,2,3 split it along the 1-3 diagonal.
	vertices[0] = new Vector3(X - 1.32f, Y + 1.1f, Z);
	vertices[1] = new Vector3(X + 1.32f, Y + 1.1f, Z);
	vertices[2] = new Vector3(X + 1.32f, Y - 1.1f, Z);
	vertices[3] = new Vector3(X - 1.32f, Y - 1.1f, Z);
	mesh.vertices = vertices;
	mesh.triangles = new int[]{0, 1, 3, 1, 2, 3};
	
	Vector2[] uvs = new Vector2[4];
	uvs[0] = new Vector2(cornerA.x, cornerA.y);
	uvs[1] = new Vector2(cornerB.x, cornerB.y);
	uvs[2] = new Vector2(cornerC.x, cornerC.y);
	uvs[3] = new Vector2(cornerD.x, cornerD.y);

	Vector2[] uv2s = new Vector2[4];
	uv2s[0] = new Vector2(0, 1);
	uv2s[1] = new Vector2(1, 1);
	uv2s[2] = new Vector2(1, 0);
	uv2s[3] = new Vector2(0, 0);
	 
	 
	mesh.uv = uvs;
	mesh.uv1 = uv2s;

	mesh.RecalculateNormals();
	 
	portalMesh.mesh = mesh;
	
	// Direction from the quad centre to the game camera; the portal's rotation becomes the inverse
	// of the rotation that looks along it.
	Vector3 camPos = World.gameCamera.thisTransform.position - new Vector3(X, Y, Z);
	camPos.Normalize();

	base.transform.rotation = Quaternion.Inverse(Quaternion.LookRotation(camPos));
  }
 
  private void Update()
  {
    if(!World.paused)
    {
      // The state checks are separate ifs, so a transition also runs the new state's update in the
      // same frame: Grow entering BEFORE_OPEN runs UpdateBeforeOpen, and Grow falling back to
      // RESTORE runs UpdateRestore.
      if(states == States.GROW) Grow();
      if(states == States.BEFORE_OPEN) UpdateBeforeOpen();
      if(states == States.SPAWN_MONSTER) UpdateSpawnMonster();
      if(states == States.RESTORE) UpdateRestore();
      
      if(updatePlaneAlpha == 1) UpdateAlphaIn();
      else if(updatePlaneAlpha == -1) UpdateAlphaOut();
      
      // Skipped before UpdatePlane creates the camera and again after Close destroys it.
      if(cameraObj != null) SetQuadPosition();
      
      // The eye animates only once the portal is open.
      if(states == States.SPAWN_MONSTER || states == States.IDLE) if(eyeStates == EyeStates.OPEN) UpdateOpenedEye();
      if(states == States.SPAWN_MONSTER || states == States.IDLE) if(eyeStates == EyeStates.BLINK) UpdateBlinkEye();
    }
    // Runs even while paused.
    if(state == VisibilityStates.CHANGE && Renderer != null) UpdateVisibilty();
  }
  
  private void Grow()
  {
    // On level 1, dream 1 the countdown advances only while RoomLight.isFading. On expiry the
    // portal opens only if fewer than maxPortalsOpened portals are active; otherwise it waits out
    // a restore period and tries again.
    if(House.level != 1 || House.dreamNumber != 1 || RoomLight.isFading)
    {
      if(timeToGrow > 0) timeToGrow -= Time.deltaTime;
      else
      {
        if(PortalCommon.CountPortals() < PortalCommon.maxPortalsOpened)
        {
          BeforeOpen();
        }
        else
        {
          Restore();
        }
      }
    }
  }
  
  private void BeforeOpen()
  {
    World.logger.WriteLine(name.ToUpper() + " switched on BEFORE_OPEN.", false);
    
    // -1 means no free room; the portal then goes to RESTORE and retries later.
    int roomIndex = PortalCommon.GetRandomRoom(House.Rooms);
    if(roomIndex != -1)
    {
      CurrentLocationID = roomIndex;
      XPos = House.Rooms[CurrentLocationID].GetCenterX() + roomStartPosX;
      // Centred on the room's storey: floor 2 gives 2.5 floor heights.
      YPos = HouseBuilder.FloorHeight * (House.Rooms[CurrentLocationID].floor + 0.5f);
      ZPos = distFromWalls;
      transformBase.position = new Vector3(XPos, YPos, ZPos);
      gameObject.SetActive(true);
      // Marks the room as taken so GetRandomRoom skips it and ClosePortal can reach this portal.
      House.Rooms[CurrentLocationID].portalIndex = portalIndex;
      // If growTime was no longer than breakLightTime, timeToGrow started at or below zero, so the
      // whole growTime is spent here; growTime is then raised past breakLightTime so later
      // openings wait breakLightTime. E.g. growTime 3 and breakLightTime 5 wait 3 seconds and set
      // growTime to 6.
      if(growTime <= breakLightTime)
      {
        timeToOpen = growTime;
        growTime = breakLightTime + 1;
      }
      else timeToOpen = breakLightTime;
      
      // An already broken light is left as is; lightning and the state change happen either way.
      if(House.Rooms[CurrentLocationID].LightState != Room.LightStates.BROKEN)
      {
        RoomLight.BreakRoomLight(CurrentLocationID, Sounds.audioSource2);
        PoltergeistCommon.lastOccurrenceTime = House.levelTime;
		if (World.debugMode) World.logger.WriteLine(name.ToUpper() + " will open in " + Mathf.Round(timeToOpen) + " seconds. Light was broken in room " + CurrentLocationID.ToString(World.invariantCultureInfo) + ".", false);
      }
      else
      {
		if (World.debugMode) World.logger.WriteLine(name.ToUpper() + " will open in " + Mathf.Round(timeToOpen) + " seconds. Light was already broken in room " + CurrentLocationID.ToString(World.invariantCultureInfo) + ".", false);
      }
      Lightning.CallLightning(CurrentLocationID, true);
      
      touch = false;
      states = States.BEFORE_OPEN;
      PoltergeistCommon.UpdateVariables();
    }
    else
    {
	  World.logger.WriteLine("There are no available rooms for " + name.ToUpper() + ".", false);
      Restore();
    }
  }
  
  /// <summary>
  /// UpdatePlane runs once, since GoIdle or Spawn leave BEFORE_OPEN in the same call.
  /// </summary>
  private void UpdateBeforeOpen()
  {
    if(timeToOpen > 0) timeToOpen -= Time.deltaTime;
    else
    {
      World.logger.WriteLine(name.ToUpper() + " opened in room " + CurrentLocationID.ToString(World.invariantCultureInfo) + ".", false);
      if(enemyType == EnemyCommon.EnemyTypes.NONE) GoIdle();
      else Spawn();
      
      UpdatePlane();
    }
  }
  
  /// <summary>
  /// Builds the visible opening each time the portal opens: the eye is set fully open and a new
  /// render texture, camera, quad and material are made, since Close destroys the previous camera
  /// and quad.
  /// </summary>
  private void UpdatePlane()
  {
    Material material = portalRenderer.materials[2];
    material.SetFloat("_OpenedAmount", 1);
    portalRenderer.materials[2] = material;
    
    Destroy(renderTexture);
    // The previous texture is destroyed first so repeated openings do not accumulate textures.
    renderTexture = new RenderTexture(512, 512, 0);
    renderTexture.isPowerOfTwo = true;
    
    cameraObj = new GameObject(gameObject.name + "_camera");
    cameraObj.transform.parent = PortalCommon.portals;
    // 13 units behind the portal along Z with a narrow square view; depth -10 renders it before
    // cameras of higher depth, and only into the texture.
    cameraObj.transform.localPosition = transform.localPosition + new Vector3(0, 0, -13);
    portalCam = cameraObj.AddComponent<Camera>();
    portalCam.depth = -10;
    portalCam.aspect = 1;
    portalCam.fieldOfView = 15;
    portalCam.targetTexture = renderTexture;
    
    quadObj = new GameObject(gameObject.name + "_plane");
    quadObj.transform.parent = PortalCommon.portals;
    portalMesh = quadObj.AddComponent<MeshFilter>();
    MeshRenderer portalPlaneRenderer = (MeshRenderer)quadObj.AddComponent(typeof(MeshRenderer));
    Renderer = quadObj.renderer;
    // Hidden until the hero is in this room; SwitchRoomPhraseHappened enables it and starts the
    // fade-in.
    Renderer.enabled = false;
    
	float X = XPos - roomStartPosX;
	float Y = YPos;
	float Z = ZPos;

	
	Mesh mesh = new Mesh();
	Vector3[] vertices = new Vector3[4];
	
	vertices[0] = new Vector3(X - 1.32f, Y + 1.1f, Z);
	vertices[1] = new Vector3(X + 1.32f, Y + 1.1f, Z);
	vertices[2] = new Vector3(X + 1.32f, Y - 1.1f, Z);
	vertices[3] = new Vector3(X - 1.32f, Y - 1.1f, Z);
	mesh.vertices = vertices;
	mesh.triangles = new int[]{0, 1, 3, 1, 2, 3};
	
	Vector2[] uvs = new Vector2[4];
	// Plain 0..1 UVs only until the first SetQuadPosition call replaces them with projected
	// corners.
	uvs[0] = new Vector2(0, 1);
	uvs[1] = new Vector2(1, 1);
	uvs[2] = new Vector2(1, 0);
	uvs[3] = new Vector2(0, 0);
	
	mesh.uv = uvs;
	mesh.RecalculateNormals();
	
	portalMesh.mesh = mesh;
	
	Destroy(portalMaterial);
	portalMaterial = new Material(Shader.Find("Custom/Portal"));
	portalMaterial.mainTexture = renderTexture;
	Texture2D portalAlphaTexture = Resources.Load("Portals/breach_cut1") as Texture2D;
	if(portalAlphaTexture == null) print("NULL");
	portalMaterial.SetTexture("_AlphaTex", portalAlphaTexture);
	portalPlaneRenderer.material = portalMaterial;
	portalMaterial.SetFloat("_Alpha", alpha);

    
    if(smoke)
    {
      smokeRef = (GameObject)GameObject.Instantiate(House.Models["portal_smoke"], Vector3.zero, Quaternion.identity);
      smokeRef.transform.parent = transformBase.Find("particle1");
      smokeRef.transform.localPosition = Vector3.zero;
      smokeRef.transform.localRotation = Quaternion.identity;
    }
    
    noMonsters = false;
    // If the hero is already here the fade-in starts at once.
    if(World.hero.CurrentLocationID == CurrentLocationID) SwitchRoomPhraseHappened();
    if(!World.sandboxMode)
    {
      RoomDoor.UpdateRooms(House.Rooms, CurrentLocationID, 0.8f);
      RoomDoor.UpdateVariables();
    }
    // The int overload of Random.Range excludes its maximum, so the first blink comes after 5 to 9
    // whole seconds.
    timeToBlink = UnityEngine.Random.Range(5, 10);
    PoltergeistCommon.lastOccurrenceTime = House.levelTime;
	
	Sounds.play(Sounds.audioSource2, Sounds.sounds["portal_open"], -1, true);
  }
  
  /// <summary>
  /// Starts a fade-in from the current alpha, lasting the remaining distance at the fixed rate:
  /// alpha 0.4 gives 0.6 seconds. It uses the renderer and material that UpdatePlane creates.
  /// </summary>
  public void SwitchRoomPhraseHappened()
  {
    Renderer.enabled = true;
    updatePlaneAlphaTime = (1 - alpha) / updatePlaneAlphaInc;
    updatePlaneAlphaInterpolator = 0;
    updatePlaneAlpha = 1;
  }
  
  private void UpdateAlphaIn()
  {
    if(updatePlaneAlphaInterpolator < updatePlaneAlphaTime)
    {
      updatePlaneAlphaInterpolator += Time.deltaTime;
      // A fixed rate, so alpha reaches 1 at the end of the fade, where the else branch sets it.
      alpha += Time.deltaTime * updatePlaneAlphaInc;
      visibility = alpha * darkMultiplier;
      portalMaterial.SetFloat("_Alpha", alpha);
    }
    else
    {
      // Snaps to exactly 1, discarding the last frame's overshoot or shortfall, and marks the
      // fade-in complete for ClosePortal.
      alpha = 1;
      visibility = alpha * darkMultiplier;
      portalMaterial.SetFloat("_Alpha", alpha);
      updatePlaneAlpha = 0;
      noMonsters = true;
    }
  }
  
  private void Spawn()
  {
    World.logger.WriteLine(name.ToUpper() + " switched on SPAWN.", false);
    // With floats Random.Range includes both ends, so the delay lies between spawnMonsterTimeMin
    // and spawnMonsterTimeMax inclusive.
    timeToSpawn = spawnMonsterTime = UnityEngine.Random.Range(spawnMonsterTimeMin, spawnMonsterTimeMax);
    states = States.SPAWN_MONSTER;
	if (World.debugMode) World.logger.WriteLine(name.ToUpper() + " will spawn monster " + enemyType.ToString().ToUpper() + " in " + Mathf.Round(timeToSpawn) + " seconds.", false);
  }
  
  private void UpdateSpawnMonster()
  {
    if(timeToSpawn > 0) timeToSpawn -= Time.deltaTime;
    else
    {
      enemyRef = EnemyCommon.Create(enemyType, CurrentLocationID, XPos - roomStartPosX, enemyDesc);
      GoIdle();
    }
  }
  
  private void GoIdle()
  {
    World.logger.WriteLine(name.ToUpper() + " switched on IDLE.", false);
    states = States.IDLE;
  }
  
  /// <summary>
  /// Restore runs before BreakLights so this portal is already out of the active count; if it was
  /// the last active one, broken lights are reset. The render texture and material stay until the
  /// next UpdatePlane replaces them.
  /// </summary>
  public void Close(bool destroyMonster)
  {
    touch = true;
    World.logger.WriteLine(name.ToUpper() + " was closed.", false);
    GameObject.Destroy(cameraObj);
    GameObject.Destroy(quadObj);
    // The caller decides whether the enemy dies; ClosePortal passes
    // House.enemyDiesAfterPortalWasClosed.
    if(destroyMonster && enemyRef != null) enemyRef.Destroy();
    House.Rooms[CurrentLocationID].portalIndex = -1;
    World.hero.CurrentPortalID = -1;
    if(smoke)GameObject.Destroy(smokeRef);
    Restore();
    PortalCommon.BreakLights();
  }
  
  private void Restore()
  {
    World.logger.WriteLine(name.ToUpper() + " switched on RESTORE.", false);
    timeToRestore = UnityEngine.Random.Range(restoreTimeMin, restoreTimeMax);
    // BeforeOpen later adds breakLightTime, so an opening that follows takes timeToRestore seconds
    // in all: 12 and 5 give 7 then 5. A period shorter than breakLightTime is used whole, so 3 and
    // 5 give 3 then 5, 8 in all.
    if(timeToRestore < breakLightTime) timeToClose = timeToRestore;
    else timeToClose = timeToRestore - breakLightTime;
    states = States.RESTORE;
    PoltergeistCommon.UpdateVariables();
	if (World.debugMode) World.logger.WriteLine(name.ToUpper() + " will restore in " + Mathf.Round(timeToRestore).ToString(World.invariantCultureInfo) + " seconds.", false);
  }
  
  private void UpdateRestore()
  {
    if(timeToClose > 0) timeToClose -= Time.deltaTime;
    else
    {
      // With the cap still full, Restore draws a new period and the portal keeps waiting.
      if(PortalCommon.CountPortals() < PortalCommon.maxPortalsOpened)
        BeforeOpen();
      else
        Restore();
    }
  }
  
  public void AlphaOut()
  {
    // The fade-out lasts alpha at the fixed rate: alpha 0.4 gives 0.4 seconds.
    updatePlaneAlphaTime = alpha / updatePlaneAlphaInc;
    updatePlaneAlphaInterpolator = 0;
    updatePlaneAlpha = -1;
  }
  
  private void UpdateAlphaOut()
  {
    if(updatePlaneAlphaInterpolator < updatePlaneAlphaTime)
    {
      updatePlaneAlphaInterpolator += Time.deltaTime;
      alpha -= Time.deltaTime * updatePlaneAlphaInc;
      visibility = alpha * darkMultiplier;
      portalMaterial.SetFloat("_Alpha", alpha);
    }
    else
    {
      // Hides the quad and clears the completed fade-in flag.
      Renderer.enabled = false;
      alpha = 0;
      visibility = alpha * darkMultiplier;
      portalMaterial.SetFloat("_Alpha", alpha);
      updatePlaneAlpha = 0;
      noMonsters = false;
    }
  }
  
  private void UpdateOpenedEye()
  {
    if(timeToBlink > 0) timeToBlink -= Time.deltaTime;
    else
    {
      blinks = 0;
      eyeStates = EyeStates.BLINK;
    }
  }
  
  private void UpdateBlinkEye()
  { 
    // One blink is two halves of blinkTime on material 2's _OpenedAmount: it falls from 1 to 0
    // while blinkState is true, then rises back; 0.05 s into the first half gives 0.5.
    if(blinks < blinkTime)
    {
      blinks += Time.deltaTime;
      Material material = portalRenderer.materials[2];
      
      float openedAmount = 0;
      if(blinkState)openedAmount = 1 - (blinks / blinkTime);
      else openedAmount = blinks / blinkTime;
      
      material.SetFloat("_OpenedAmount", openedAmount);
      portalRenderer.materials[2] = material;
    }
    else
    {
      if(blinkState)
      {
        blinkState = false;
        // Restarts the timer for the reopening half.
        blinks = 0;
      }
      else
      {
        blinkState = true;
        // After both halves the eye returns to OPEN with a new 5 to 9 second wait.
        timeToBlink = UnityEngine.Random.Range(5, 10);
        eyeStates = EyeStates.OPEN;
      }
    }
  }
}

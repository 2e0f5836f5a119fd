/*
 * Positions a Unity camera each frame for several scene modes: an orbit on the start menu, a
 * zoomable view of the house, hard-follow views in the corridor and forest, a black background,
 * and a lightning-flash mode. The AssignFor methods set projection, background and start position
 * and reset both move machines. Update then calls BasicCameraMove, which dispatches on
 * cameraState. Two separate machines can override that position. cameraMoveState runs MoveTo,
 * arrival, an optional wait and MoveBack back to the saved start point.
 * cameraFollowTargetMoveState runs CloseUpFocus, a fly-in and then following. posX, posY and posZ
 * hold the logical position that each step writes to the transform.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Awake reads the Camera and the GrayscaleEffect with GetComponent and uses both at once, so both
/// components must be on the same GameObject.
/// </summary>
public class GameCamera : MonoBehaviour
{
    /// <summary>
    /// Shared by cameraMoveState and cameraFollowTargetMoveState. In the follow machine
    /// MOVE_TO_SCENE means flying toward the close-up target, and FOLLOW_TARGET is only used there.
    /// </summary>
    public enum CameraMoveStates
    {
        MOVE_TO_SCENE, // going right up to the scene or up to the target
        STILL, // doesn't change its position
        WAIT, // waits on one place
        FOLLOW_TARGET,
        MOVE_TO_INITIAL // back to the initial position
    }

    /// <summary>
    /// Selects which branch of BasicCameraMove runs. SwitchOnFlash sets FLASH only for flashes with
    /// a camera flight, and OnFlash or OnMoveBack later put it back to a scene state.
    /// </summary>
    private enum States
    {
        START_MENU,
        NEW_GAME,
        HOUSE,
        CORRIDOR,
        FOREST,
        BLACK_BG,
        FLASH // flash moment
    }

    /// <summary>
    /// Added to the hero's Y wherever the camera frames the hero: house start, zoom, corridor,
    /// forest and the reset target of MoveBack.
    /// </summary>
    public const float CAMERA_Z_COEF = 1.18f;
    public const float START_MENU_Z = -500f;
    /// <summary>
    /// Awake assigns this to ZoomedOutPosZ, so the fully zoomed-out house camera sits at Z = -35.
    /// </summary>
    private const float START_MENU_Y = -35f;
    private const float ROTATION_SPEED = 2f;
    /// <summary>
    /// Rate per second at which wasZoomed chases zoomCoef, so a full zoom from 0 to 1 takes one
    /// second.
    /// </summary>
    private const float ZOOM_SPEED = 1f;
    /// <summary>
    /// Rate used while HeroMovementEvent forces a zoom-in, so a full return takes about 0.29 s.
    /// </summary>
    private const float ZOOM_MAX_SPEED = 3.5f;
    /// <summary>
    /// Extra height above the hero's head used only in the forest; the corridor uses 0.
    /// </summary>
    private const float FOREST_SHIFT = 0.82f;
    private const float ORTHOGRAPHIC_SIZE = 3.55f;
    /// <summary>
    /// Used by StartMenuMove as an angular speed of 16 degrees per second, so one orbit takes 22.5
    /// s.
    /// </summary>
    private const float START_MENU_FOV = 16f;
    private const float HOUSE_INITIAL_FOV = 3f;
    private const float BRIGHTNESS_THRESHOLD = 5f;
    private const float FADE_TIME = 1.5f;

    /// <summary>
    /// While true, BasicCameraMove does nothing at all, scripted moves included. Every AssignFor
    /// method clears it.
    /// </summary>
    public bool isMovementForTutorialLocked;
    public Camera thisCamera;
    public Transform thisTransform;
    private GrayscaleEffect grayscaleEffect;

    // camera Z when zoomed in and zoomed out (HOUSE)
    public static float StartPosZ;
    /// <summary>
    /// Set once in Awake; AssignForHouse uses it to derive ZoomedOutPosY.
    /// </summary>
    public static float ZoomedOutPosZ;
    public static float ZoomedOutPosY;
    /// <summary>
    /// Height added above a target's Y for close-ups and flash flights. Awake sets it to 1.26.
    /// </summary>
    public static float FocusOffsetY;

    /// <summary>
    /// posX, posY and posZ are the camera's logical position. Each mover reads and writes these
    /// fields rather than the transform, then copies them to the transform.
    /// </summary>
    public float posZ;
    /// <summary>
    /// Zoom fraction from 0 (at StartPosZ) to 1 (at ZoomedOutPosZ). Because posZ is linear in
    /// wasZoomed, it equals wasZoomed.
    /// </summary>
    public float zoomValue;
    public float posX;
    /// <summary>
    /// X at the moment a zoom-out began; zoomed X blends from it toward 0.
    /// </summary>
    public float zoomBasePosX;
    public float posY;
    /// <summary>
    /// posZ from the previous zoom step, compared to detect the frame the camera returns fully in.
    /// </summary>
    public float lastPosZ;

    /// <summary>
    /// Constant height offset above the hero's head: 0 in the corridor, FOREST_SHIFT in the forest.
    /// </summary>
    private float corridorTickX;
    /// <summary>
    /// Target zoom from 0 to 1, taken from the wheel or the Zoom axis and clamped each frame.
    /// </summary>
    private float zoomCoef;
    /// <summary>
    /// Current zoom, eased linearly toward zoomCoef.
    /// </summary>
    private float wasZoomed;
    /// <summary>
    /// True while zoomValue is below 0.3; it arms the roar so the roar is considered at most once
    /// per crossing above 0.3.
    /// </summary>
    private bool shiftToMideraIsDownside;

    /// <summary>
    /// Building bounds and their aspect-fitted size, filled by
    /// CalculateWallPosFromOutsideWallToOutsideWall.
    /// </summary>
    private static float centerY_of_all_building;
    private static float width_of_all_building;
    private static float height_of_all_building;
    private static float wallWidth;
    private static float wallHeight;

    /// <summary>
    /// Half the horizontal view width at the zoomed-in distance; used as the margin from room
    /// walls.
    /// </summary>
    private float horizontalViewBorder;
    /// <summary>
    /// When set, the zoom target is forced to 0 at ZOOM_MAX_SPEED. It is cleared once the camera is
    /// back at StartPosZ.
    /// </summary>
    public bool HeroMovementEvent;
    /// <summary>
    /// Realtime stamp of the last scripted step, so MoveTo, MoveBack and flash timing run on real
    /// time.
    /// </summary>
    public float prevTime;
    private float rotationTick;

    /// <summary>
    /// Start point of the current MoveTo. It becomes the end point of the following MoveBack unless
    /// MoveBack is reset.
    /// </summary>
    private float scenePointX_was;
    private float scenePointY_was;
    private float scenePointZ_was;
    private float scenePointX;
    private float scenePointY;
    private float scenePointZ;
    /// <summary>
    /// Depth of the extra pull-back applied mid-flight in OnMoveToScene. MoveTo sets it to 0 each
    /// call.
    /// </summary>
    private float movementLockOnPosZ;
    private float movementTick;
    private float waitingTime;

    /// <summary>
    /// When set, arriving from a "room_added" move plays the roar once and sets waitingTime to the
    /// clip length.
    /// </summary>
    public bool playRoarOnRoomAdded;
    /// <summary>
    /// Shake settings from SwitchOnShake. The Sin and Cos values fix one random direction for the
    /// whole shake.
    /// </summary>
    public bool isShakeOn;
    private float SinForShake;
    private float CosForShake;
    private float shakeTick;
    private float shakeDuration;
    private float shakeDecay;
    private float shakeAmplitude;
    private float shakePeriod;
    private float shakeAmplitude2;
    private float shakePeriod2;

    /// <summary>
    /// isFlashMove marks a flash that flies the camera to a room. isFlashActive marks a flash
    /// played in place while in HOUSE.
    /// </summary>
    private bool isFlashMove;
    private bool isFlashActive;
    private float flashPosX;
    private float flashPosY;
    private List<float> currentLightningEffect;
    private float flashTick;

    /// <summary>
    /// While true, the house zoom, shake and in-place flash branch is skipped.
    /// </summary>
    public bool isCloseUp;
    /// <summary>
    /// Set when a MoveTo ends while the world is paused; cleared by MoveBack while paused.
    /// </summary>
    public bool isOnTarget;
    private float closeUpTick;
    private float closeUpTime;
    private float closeUpStartX;
    private float closeUpStartY;
    private float closeUpStartZ;
    /// <summary>
    /// A value of -1 means follow with no time limit; a positive value counts down in seconds.
    /// </summary>
    private float followTimeLeft;
    private float followTime;
    private float followOffsetY;
    private TransformBase objectOnCamera;

    /// <summary>
    /// Random wandering keeps chaining new MoveTo flights inside movementRandomizerIndex's room
    /// around randomMoveTarget.
    /// </summary>
    public bool isMovementRandom;
    private int movementRandomizerIndex;
    private Personage randomMoveTarget;
    private float zoomUp;

    private GameCamera.States cameraState = GameCamera.States.BLACK_BG;
    public GameCamera.CameraMoveStates cameraMoveState = GameCamera.CameraMoveStates.STILL;
    public GameCamera.CameraMoveStates cameraFollowTargetMoveState = GameCamera.CameraMoveStates.STILL;
    /// <summary>
    /// Duration in seconds of the current MoveTo or MoveBack flight.
    /// </summary>
    private float movementSlide = 0.5f;
    /// <summary>
    /// Phrase id played when the camera finishes moving back. MoveTo only stores it while it is
    /// empty, so the first pending id wins until OnMoveBack clears it.
    /// </summary>
    private string eventAfterCameraMove = string.Empty;

    /// <summary>
    /// Close-up distance, nearer than StartPosZ (-2.95).
    /// </summary>
    private float closeUpPosZ = -2f;

    // for color reasons
    private static Color greenWallpaperColor = new Color(0.13725491f, 0.29411766f, 0.22745098f);
    private static Color blackColor = Color.black;
    private static Color forestColor = new Color(0.49019608f, 0.49019608f, 0.49019608f);
    private static Color lightningSpotColor = new Color(0.78431374f, 0.9411765f, 1f);

    // initial state declaration function
    void Awake()
    {
        // Zoomed-in house distance; also the Z that MoveBack returns to when reset.
        StartPosZ = -2.95f;
        ZoomedOutPosZ = START_MENU_Y;

        thisTransform = transform;        // assigning for more optimal work
        grayscaleEffect = GetComponent<GrayscaleEffect>();
        grayscaleEffect.enabled = false;
        thisCamera = GetComponent<Camera>();

        thisCamera.transparencySortMode = TransparencySortMode.Orthographic;          // IMPORTANT for proper rendering of same Z objects

        FocusOffsetY = 1.26f;

        // Converts the vertical field of view to a horizontal one with hFOV =
        // 2·atan(tan(vFOV/2)·aspect). It then takes the half-width visible at distance
        // |StartPosZ|. For example, with 60° and 16:9, tan30°·1.778 ≈ 1.026, so the border is
        // 2.95·1.026 ≈ 3.03. The camera's field of view at Awake is used.
        float fovToRad = thisCamera.fieldOfView * Mathf.Deg2Rad;
        float horizontal_fovToRad = 2 * Mathf.Atan(Mathf.Tan(fovToRad / 2) * thisCamera.aspect);
        float horizontal_FOV = Mathf.Rad2Deg * horizontal_fovToRad;
        horizontalViewBorder = Mathf.Abs(0f - StartPosZ) * Mathf.Tan(horizontal_FOV / 2 * Mathf.Deg2Rad);

        playRoarOnRoomAdded = false;
    }

    void Update()
    {
        // While an overlay is up, prevTime keeps moving forward. When the overlay closes,
        // realtime-based moves do not jump ahead by the time it was shown.
        if (World.OverlayUp)
        {
            prevTime = Time.realtimeSinceStartup;
            return;
        }
        BasicCameraMove();
    }

    public void AssignForStartMenu()
    {
        World.logger.WriteLine("CAMERA switched on START_MENU.");
        grayscaleEffect.enabled = false;
        thisCamera.orthographic = false;
        thisCamera.backgroundColor = Color.black;
        rotationTick = 0f;
        posZ = StartPosZ;
        cameraState = GameCamera.States.START_MENU;
        cameraMoveState = GameCamera.CameraMoveStates.STILL;
        cameraFollowTargetMoveState = GameCamera.CameraMoveStates.STILL;
        isMovementForTutorialLocked = false;
    }

    private void StartMenuMove()
    {
        // Orbits a circle of radius 1.5 centred at (3, 5) at the current posZ. rotationTick
        // advances in radians.
        posX = 3f + 1.5f * Mathf.Cos(rotationTick);
        posY = 5f + 1.5f * Mathf.Sin(rotationTick);
        thisTransform.position = new Vector3(posX, posY, posZ);
        rotationTick += START_MENU_FOV * Mathf.Deg2Rad * Time.deltaTime;
    }

    // function that choses the way camera movement should be calculated, using functions below
    private void BasicCameraMove()
    {
        if (isMovementForTutorialLocked == false) // if not locked
        {
            // House zoom, shake and in-place flash need the HOUSE state, no close-up and an
            // unpaused world.
            if (cameraState == GameCamera.States.HOUSE && !isCloseUp && !World.paused)
            {
                // The zoom only runs when no scripted flight is moving the camera, since both
                // write posX, posY and posZ.
                if (World.gameState == World.States.HOUSE && cameraMoveState == GameCamera.CameraMoveStates.STILL)
                {
                    if (World.hero.State == Hero.States.NORMAL || World.hero.State == Hero.States.CLIMB_LADDER || World.hero.isLadderTutorialActive)
                        OnZoomHouse(); // moving playing in house and getting to zoom
                }

                // Shake runs after the zoom in the same frame, so its offset is added to the
                // position the zoom just set.
                if (isShakeOn) // if shake is active
                    OnShakeActive();

                if (isFlashActive)
                    OnFlash();
            }

            if (cameraState == GameCamera.States.CORRIDOR || cameraState == GameCamera.States.FOREST)
            {
                if (!World.paused)
                    OnCorridorOrForest();
            }

            // if it's Start Menu
            if (cameraState == GameCamera.States.START_MENU)
                StartMenuMove();
            // depending on how we're moving
            if (cameraMoveState == GameCamera.CameraMoveStates.MOVE_TO_SCENE)
                OnMoveToScene();
            // Scripted moves are checked after the scene handlers, so in a frame where both run
            // the scripted position is written last.
            if (cameraMoveState == GameCamera.CameraMoveStates.WAIT)
                OnWait();
            if (cameraMoveState == GameCamera.CameraMoveStates.MOVE_TO_INITIAL)
                OnMoveBack();
            // depending on our target
            if (cameraFollowTargetMoveState == GameCamera.CameraMoveStates.MOVE_TO_SCENE)
                MoveToTarget();
            if (cameraFollowTargetMoveState == GameCamera.CameraMoveStates.FOLLOW_TARGET)
                FollowTarget();

            // Reached only in FLASH state, which skips the HOUSE branch, so OnFlash is not called
            // through both paths under one state.
            if (cameraState == GameCamera.States.FLASH)
                OnFlash();

            // This runs even when World.paused skips the house and corridor branches above.
            if (Hero.IsTalking && World.paused)
                World.hero.UpdateScreenBubbleSpeech();
        }
    }

    public void CalculateWallPosFromOutsideWallToOutsideWall()
    {
        // The arithmetic below treats the array as min X, min Y, max X and max Y of all rooms.
        float[] rises_width_height = HouseBuilder.GetHouseBounds(House.Rooms);

        centerY_of_all_building = (rises_width_height[1] + rises_width_height[3]) / 2;

        width_of_all_building = rises_width_height[2] - rises_width_height[0];
        height_of_all_building = rises_width_height[3] - rises_width_height[1];

        wallWidth = width_of_all_building;

        // The width never drops below 20 units, even for a small house.
        if (wallWidth < 20f)
            wallWidth = 20f;

        // Fits the bounds to the screen aspect. For example, a width of 30 at aspect 1.6 gives a
        // height of 18.75. If the building is 25 tall instead, the height becomes 25 and the width
        // 40.
        wallHeight = wallWidth / thisCamera.aspect;

        if (wallHeight < height_of_all_building)
        {
            wallHeight = height_of_all_building;
            wallWidth = wallHeight * thisCamera.aspect;
        }
    }

    public void AssignForHouse() // used only at the start of the game and only ones
    {
        World.logger.WriteLine("CAMERA switched on HOUSE.");
        thisCamera.fieldOfView = 45f;
        thisCamera.orthographic = false;
        thisCamera.backgroundColor = greenWallpaperColor;
        isShakeOn = false;

        // calculating range for camera movement (in HOUSE)
        CalculateWallPosFromOutsideWallToOutsideWall();

        // Half the visible height at Z = -35 with a 45° field of view is 35·tan22.5° ≈ 14.5.
        // Subtracting half the building height and 1 places the bottom of the view 1 unit below
        // the building. For a 10-tall building centred at 5, halfHeight = 8.5, ZoomedOutPosY =
        // 13.5 and the view bottom is -1.
        float halfHeight = -ZoomedOutPosZ * Mathf.Tan(thisCamera.fieldOfView * 0.50f * Mathf.Deg2Rad) - height_of_all_building * 0.5f - 1;

        ZoomedOutPosY = centerY_of_all_building + halfHeight;

        // The camera starts fully zoomed in, with no pending zoom.
        zoomCoef = wasZoomed = 0f;

        // setting values
        posX = World.hero.XPos;
        posY = World.hero.YPos + CAMERA_Z_COEF;
        posZ = StartPosZ;
        zoomBasePosX = posX;
        lastPosZ = posZ;

        thisTransform.position = new Vector3(posX, posY, posZ);
        zoomUp = 0f;

        // The grayscale effect is on only for house level 1.
        if (House.level == 1)
            grayscaleEffect.enabled = true;
        else
            grayscaleEffect.enabled = false;

        cameraState = GameCamera.States.HOUSE;
        cameraMoveState = GameCamera.CameraMoveStates.STILL;
        cameraFollowTargetMoveState = GameCamera.CameraMoveStates.STILL;
        isMovementForTutorialLocked = false;
        // The roar is armed because the camera starts below the 0.3 zoom threshold.
        shiftToMideraIsDownside = true;
        FallInWall();
    }

    private void OnZoomHouse()
    {
        // The wheel path runs whenever the wheel moves or the Zoom axis and its last value are
        // both 0; scrolling toward you raises zoomCoef. Otherwise the Zoom axis may only raise the
        // target while its button is held and only lower it when released. zoomUp keeps the
        // previous frame's axis value for these tests.
        if (Input.GetAxis("Mouse ScrollWheel") != 0 || (Input.GetAxis("Zoom") == 0 && zoomUp == 0))
            zoomCoef -= Input.GetAxis("Mouse ScrollWheel"); // mouse wheel
        else if ((Input.GetButton("Zoom") == true && (Input.GetAxis("Zoom") > zoomCoef || zoomUp > zoomCoef)) || (Input.GetButton("Zoom") == false && (Input.GetAxis("Zoom") < zoomCoef || zoomUp < zoomCoef))) // change zooming button - keyboard
        {
            zoomCoef = Input.GetAxis("Zoom");
        }
        zoomUp = Input.GetAxis("Zoom");

        if (zoomCoef > 1)
            zoomCoef = 1;
        else if (zoomCoef < 0)
            zoomCoef = 0;
        float zoom_speed = ZOOM_SPEED;
        // A hero movement event overrides any input and zooms back in fast.
        if (HeroMovementEvent)
        {
            zoomCoef = 0;
            zoom_speed = ZOOM_MAX_SPEED;
        }
        // Moves wasZoomed linearly toward zoomCoef without overshooting. For example, going from 0
        // to 1 at ZOOM_SPEED takes one second.
        if (wasZoomed > zoomCoef) // if back again
        {
            wasZoomed -= zoom_speed * Time.deltaTime;
            if (wasZoomed < zoomCoef)
                wasZoomed = zoomCoef;
        }
        else if (wasZoomed < zoomCoef) // if running to max zoom
        {
            wasZoomed += zoom_speed * Time.deltaTime;
            if (wasZoomed > zoomCoef)
                wasZoomed = zoomCoef;
        }

        lastPosZ = posZ;
        // While zoomed out, X blends from zoomBasePosX toward 0 and reaches 0 at full zoom. While
        // fully in, zoomBasePosX tracks X so the next zoom-out starts from the current view.
        if (posZ != StartPosZ)
            posX = zoomBasePosX + (0 - zoomBasePosX) * wasZoomed;
        else
        {
            zoomBasePosX = posX;
            // Direction 0 follows the hero, except on a ladder. Direction 2 centres on the room
            // with a short flight. Directions 1 and -1 leave X alone; FallInWall sets it.
            int direction = GetCamDirection();
            if (direction == 0)
            {
                if (World.hero.State != Hero.States.CLIMB_LADDER)
                    posX = World.hero.XPos + (0 - World.hero.XPos) * wasZoomed;
            }
            else if (direction == 2)
            {
                float destPosX = House.Rooms[World.hero.CurrentLocationID].GetCenterX();
                if (posX != destPosX)
                    MoveTo(destPosX, posY, posZ, 0.25f, false, 0, string.Empty);
            }
        }
        // Blends from head height to ZoomedOutPosY, with a dip of up to 2.5 at mid-zoom from the
        // sine term. For example, with hero Y 0 and ZoomedOutPosY 13.5, at wasZoomed 0.5 the
        // result is 1.18 + 6.16 − 2.5 = 4.84.
        posY = World.hero.YPos + CAMERA_Z_COEF + (ZoomedOutPosY - (World.hero.YPos + CAMERA_Z_COEF)) * wasZoomed - 2.5f * Mathf.Sin(Mathf.PI * wasZoomed);
        posZ = StartPosZ + (ZoomedOutPosZ - StartPosZ) * wasZoomed;
        // On the frame the camera arrives back fully in, the forced zoom ends and FallInWall
        // re-aligns X to the walls.
        if (posZ == StartPosZ)
        {
            HeroMovementEvent = false;
            if (lastPosZ != posZ)
                FallInWall();
        }

        thisTransform.position = new Vector3(posX, posY, posZ);

        zoomValue = (posZ - StartPosZ) / (ZoomedOutPosZ - StartPosZ);

        // The zoom-out tutorial flag is set once the view is 10% out.
        if (!TimeEvent.zoomOutTutorialShown && zoomValue >= 0.1f)
            TimeEvent.zoomOutTutorialShown = true;

        // The roar is only considered while House.dreamNumber is below
        // Midera.appearsAfterVisitHomeCount. Crossing 0.3 outward disarms it, and dropping below
        // 0.3 re-arms it.
        if (House.dreamNumber < Midera.appearsAfterVisitHomeCount)
        {
            // MIDERA ROAR
            if (shiftToMideraIsDownside == true)
            {
                if (zoomValue >= 0.3f)
                {
                    shiftToMideraIsDownside = false;
                    // The roar is skipped while another SoundPlayDestroy source is registered. The
                    // first roar always plays; later ones play with a 25% chance.
                    if (Sounds.soundPlayDestroyAudioSource == null)
                    {
                        if (TimeEvent.mideraRoarPlayed == false || UnityEngine.Random.value <= 0.25f)
                        {
                            // The component is added to the camera's GameObject and registered in
                            // Sounds, so the static source slot blocks overlapping roars.
                            SoundPlayDestroy soundPlayDestroy = World.gameCamera.gameObject.AddComponent<SoundPlayDestroy>();

                            if (TimeEvent.mideraRoarPlayed == false)
                                soundPlayDestroy.clip = Sounds.sounds["midera_roar_appear_pause"];
                            else
                                soundPlayDestroy.clip = Sounds.getRandomSound("midera_roar_zoom_out");

                            Sounds.soundPlayDestroyAudioSource = soundPlayDestroy.audioSource;
                            Sounds.soundPlayDestroyObjects.Add(soundPlayDestroy);

                            TimeEvent.mideraRoarPlayed = true;
                        }
                    }
                }
            }
            else
            {
                if (zoomValue < 0.3f)
                    shiftToMideraIsDownside = true;
            }
        }
    }

    // to understand if we're on near wall
    private int GetCamDirection()
    {
        // Returns 0 away from both walls, 1 near the right wall and -1 near the left, each only if
        // that side has a neighbour and an open door. It returns 2 when both hold. Both door
        // checks read IsLeftDoorOpen of the room on the right of that door. For example, with a
        // room length of 10 and a border of 3, an offset of 8 passes the right test.
        int direction = 0;
        float heroOffsetX = World.hero.XPos - House.Rooms[World.hero.CurrentLocationID].WorldPositionX;
        float leftBorder = horizontalViewBorder;
        float rightBorder = House.Rooms[World.hero.CurrentLocationID].GetRoomLength() - leftBorder;

        if (heroOffsetX >= rightBorder && House.Rooms[World.hero.CurrentLocationID].right_room != -1 && House.Rooms[House.Rooms[World.hero.CurrentLocationID].right_room].IsLeftDoorOpen)
            direction = 1;
        if (heroOffsetX <= leftBorder && House.Rooms[World.hero.CurrentLocationID].left_room != -1 && House.Rooms[World.hero.CurrentLocationID].IsLeftDoorOpen)
        {
            if (direction == 1)
                direction = 2;
            else
                direction = -1;
        }

        return direction;
    }

    // fall in wall in case we zoom not getting to ScenePoint
    public void FallInWall()
    {
        // Only acts when fully zoomed in. It targets the hero's X, the wall limit on the open
        // side, or the room centre for direction 2. The 0.25 s flight does not pause the world and
        // ends in STILL, not in a move back.
        if (posZ == StartPosZ)
        {
            int direction = GetCamDirection();
            float destPosX;
            if (direction == 0)
                destPosX = World.hero.XPos;
            else if (direction == 1)
                destPosX = House.Rooms[World.hero.CurrentLocationID].WorldPositionX + House.Rooms[World.hero.CurrentLocationID].GetRoomLength() - horizontalViewBorder;
            else if (direction == -1)
                destPosX = House.Rooms[World.hero.CurrentLocationID].WorldPositionX + horizontalViewBorder;
            else
                destPosX = House.Rooms[World.hero.CurrentLocationID].GetCenterX();

            if (posX != destPosX)
                MoveTo(destPosX, posY, posZ, 0.25f, false, 0, string.Empty);
        }
    }

    public void AssignForBlackBackground(bool isForOrthographicTutorial = false)
    {
        World.logger.WriteLine("CAMERA switched on BLACK_BG.");
        posX = 0f;
        posY = START_MENU_Z;
        posZ = -5f;
        thisTransform.position = new Vector3(posX, posY, posY);
        thisCamera.backgroundColor = Color.black;
        grayscaleEffect.enabled = false;
        // The orthographic tutorial view uses a fixed size of 3.55.
        if (isForOrthographicTutorial)
        {
            thisCamera.orthographic = true;
            thisCamera.orthographicSize = ORTHOGRAPHIC_SIZE;
        }
        else
        {
            thisCamera.orthographic = false;
        }

        cameraState = GameCamera.States.BLACK_BG;
        cameraMoveState = GameCamera.CameraMoveStates.STILL;
        cameraFollowTargetMoveState = GameCamera.CameraMoveStates.STILL;
        isMovementForTutorialLocked = false;
    }

    public void AssignForCorridor()
    {
        World.logger.WriteLine("CAMERA switched on CORRIDOR.");
        thisCamera.backgroundColor = blackColor;
        // also setting smaller fieldOfView
        thisCamera.fieldOfView = 30;
        thisCamera.orthographic = false;
        corridorTickX = 0;
        posX = World.hero.XPos;
        posY = World.hero.YPos + CAMERA_Z_COEF + corridorTickX;
        // Corridor distance; the forest uses -8.5 with a slightly wider field of view.
        posZ = -4.5f;
        thisTransform.position = new Vector3(posX, posY, posZ);
        grayscaleEffect.enabled = false;
        cameraState = GameCamera.States.CORRIDOR;
        cameraMoveState = GameCamera.CameraMoveStates.STILL;
        cameraFollowTargetMoveState = GameCamera.CameraMoveStates.STILL;
        isMovementForTutorialLocked = false;
    }

    public void AssignForForest()
    {
        World.logger.WriteLine("CAMERA switched on FOREST.");
        thisCamera.backgroundColor = forestColor;
        // also setting smaller fieldOfView
        thisCamera.orthographic = false;
        thisCamera.fieldOfView = 32;
        corridorTickX = FOREST_SHIFT;
        posX = World.hero.XPos;
        posY = World.hero.YPos + CAMERA_Z_COEF + corridorTickX;
        posZ = -8.5f;
        thisTransform.position = new Vector3(posX, posY, posZ);
        grayscaleEffect.enabled = false;
        cameraState = GameCamera.States.FOREST;
        cameraMoveState = GameCamera.CameraMoveStates.STILL;
        cameraFollowTargetMoveState = GameCamera.CameraMoveStates.STILL;
        isMovementForTutorialLocked = false;
    }

    private void OnCorridorOrForest() // shifting on a bit above to see nearer head
    {
        // Snaps to the hero every frame with no easing; Z stays as AssignForCorridor or
        // AssignForForest set it.
        posX = World.hero.XPos;
        posY = World.hero.YPos + CAMERA_Z_COEF + corridorTickX;
        thisTransform.position = new Vector3(posX, posY, posZ);
    }

    public void MoveTo(float targetPosX, float targetPosY, float targetPosZ, float spentTime, bool shouldStopHero = true, float waitTime = 0, string teId = "")
    {
        World.logger.WriteLine("CAMERA switched on FLY.");
        // Pauses the world only when asked; house re-alignment and random wandering pass false.
        if (shouldStopHero)
            World.Pause(false);
        // The flight starts from the logical position, not the transform, so any shake offset
        // already folded into posX and posY is kept.
        scenePointX_was = posX;
        scenePointY_was = posY;
        scenePointZ_was = posZ;
        scenePointX = targetPosX;
        scenePointY = targetPosY;
        scenePointZ = targetPosZ;
        movementTick = 0;
        movementSlide = spentTime;
        waitingTime = waitTime;
        movementLockOnPosZ = 0; // def
        if (eventAfterCameraMove == string.Empty)
        {
            eventAfterCameraMove = teId;
            // "room_added" adds a 10-unit pull-back mid-flight while House.dreamNumber is below
            // Midera.appearsAfterVisitHomeCount. "main_door_opened" opens the door, lights the
            // room and plays its sound at once, at the start of the flight.
            if (eventAfterCameraMove == "room_added")
            {
                if (House.dreamNumber < Midera.appearsAfterVisitHomeCount)
                    movementLockOnPosZ = 10f;
            }
            else if (eventAfterCameraMove == "main_door_opened")
            {
                HouseBuilder.OpenFinalDoor(House.Rooms);
                RoomLight.SetLightToRoom(HouseBuilder.finalDoorRoom, Room.LightStates.ON, false, false);
                Sounds.play(Sounds.audioSource2, Sounds.getRandomSound("door_open"), -1, true);
            }
        }
        cameraMoveState = GameCamera.CameraMoveStates.MOVE_TO_SCENE;
        // prevTime is reset so the first step measures time from this call.
        prevTime = Time.realtimeSinceStartup;
    }

    // going to target point, then waiting there if needed
    private void OnMoveToScene()
    {
        // Uses real time, so Time.timeScale does not affect the flight.
        float timer = Time.realtimeSinceStartup - prevTime;
        prevTime = Time.realtimeSinceStartup;
        movementTick += timer;
        float coef = movementTick / movementSlide;
        if (coef >= 1)
        {
            posX = scenePointX;
            posY = scenePointY; // setting values on place
            posZ = scenePointZ;
            lastPosZ = posZ;
            thisTransform.position = new Vector3(posX, posY, posZ);
            // isOnTarget is only set true for flights that end while the world is paused.
            if (World.paused)
                isOnTarget = true;
            if (waitingTime > 0)
                cameraMoveState = GameCamera.CameraMoveStates.WAIT;
            else
                cameraMoveState = GameCamera.CameraMoveStates.STILL;
            // During wandering, each arrival immediately starts the next random flight.
            if (isMovementRandom)
                RandomMovement(movementRandomizerIndex); // continue random camera wandering
            if (eventAfterCameraMove == "room_added" && playRoarOnRoomAdded)
            {
                waitingTime = Sounds.sounds["midera_roar_appear"].audioClip.length;
                Sounds.play(Sounds.audioSource2, Sounds.sounds["midera_roar_appear"], -1, true);
                // The flag is cleared so the roar plays only once.
                playRoarOnRoomAdded = false;
            }
        }
        else
        {
            posX = (scenePointX_was + (scenePointX - scenePointX_was) * coef);
            posY = (scenePointY_was + (scenePointY - scenePointY_was) * coef);
            // The pull-back term lock·(1 − cos(2π·t/T)) is 0 at both ends and 2·lock halfway. For
            // example, with lock 10 and T 1.5 s, Z at 0.75 s is the straight-line value minus 20.
            posZ = (scenePointZ_was + (scenePointZ - scenePointZ_was) * coef - movementLockOnPosZ * (1 - Mathf.Cos((2f * Mathf.PI / movementSlide) * movementTick)));
            thisTransform.position = new Vector3(posX, posY, posZ);

            if (isMovementRandom)
            {
                // During wandering, if the hero comes within a sixth of the target's room length
                // of it, the camera switches to an endless close-up. For example, in a room 12
                // long that distance is 2.
                float deltaX = Mathf.Abs(World.hero.XPos - randomMoveTarget.XPos);
                float controlDistance = House.Rooms[randomMoveTarget.CurrentLocationID].GetRoomLength() / 6;
                if (deltaX < controlDistance)
                    CloseUpFocus(randomMoveTarget, 1, -1);
            }
        }
        // The fear eye follows the camera's X and Y at its own Z.
        if (EnemyCommon.fearEyeTransform != null)
            EnemyCommon.fearEyeTransform.position = new Vector3(posX, posY, EnemyCommon.fearEyeZ);
    }

    private void OnWait()
    {
        float timer = Time.realtimeSinceStartup - prevTime;
        prevTime = Time.realtimeSinceStartup;
        // Counts the wait down in real time, then returns over 0.5 s.
        if (waitingTime > 0)
            waitingTime -= timer;
        else
            MoveBack(0.5f);
        // In the last second of a wait after "room_added", the newest room (the last in
        // House.Rooms) is lit. The LightState check makes the light and clock sound happen once.
        if (eventAfterCameraMove == "room_added" && waitingTime <= 1f)
        {
            int newRoomIndex = House.Rooms.Count - 1;
            if (House.Rooms[newRoomIndex].LightState != Room.LightStates.ON)
            {
                RoomLight.SetLightToRoom(newRoomIndex, Room.LightStates.ON, false, false);
                Sounds.play(Sounds.audioSource2, Sounds.sounds["new_room_clock"], -1, true);
            }
        }
    }

    // if hero enters another scene or it's the end of MOVE_TO function
    public void MoveBack(float spentTime = 0.5f, bool resetValues = false)
    {
        World.logger.WriteLine("CAMERA switched on MOVE_BACK.");
        movementTick = 0;
        movementSlide = spentTime;

        // With resetValues, the return target becomes the default framing (hero X, head height,
        // StartPosZ), the current position becomes the start, and close-up, follow and wandering
        // are cancelled. Without it, the camera returns to where the last MoveTo began.
        if (resetValues)
        {
            scenePointX_was = World.hero.XPos;
            scenePointY_was = World.hero.YPos + CAMERA_Z_COEF;
            scenePointZ_was = StartPosZ;
            scenePointX = posX;
            scenePointY = posY;
            scenePointZ = posZ;
            isCloseUp = false;
            cameraFollowTargetMoveState = GameCamera.CameraMoveStates.STILL;
            isMovementRandom = false;
        }

        if (World.paused)
            isOnTarget = false;

        prevTime = Time.realtimeSinceStartup;
        cameraMoveState = GameCamera.CameraMoveStates.MOVE_TO_INITIAL;
    }

    private void OnMoveBack()
    {
        movementTick += Time.realtimeSinceStartup - prevTime;
        prevTime = Time.realtimeSinceStartup;
        float coef = movementTick / movementSlide;
        // On arrival the world resumes and cameraState is rebuilt from World.gameState. This is
        // how FLASH returns to HOUSE after a flash flight.
        if (coef >= 1) // last movement during MoveBack
        {
            posX = scenePointX_was;
            posY = scenePointY_was; // setting values on place
            posZ = scenePointZ_was;
            lastPosZ = posZ;
            thisTransform.position = new Vector3(posX, posY, posZ);
            if (World.paused)
                World.hero.StopTalking();
            World.Resume();
            cameraMoveState = GameCamera.CameraMoveStates.STILL;
            if (World.gameState == World.States.HOUSE) // house
            {
                cameraState = GameCamera.States.HOUSE;
                House.hud.viewState = HUD.ViewTypes.ALL;
            }
            else if (World.gameState == World.States.CORRIDOR)
                cameraState = GameCamera.States.CORRIDOR;
            else if (World.gameState == World.States.FOREST)
                cameraState = GameCamera.States.FOREST;
            // A revealed poltergeist throws the hero out instead of re-aligning the camera.
            if (House.isPoltergeistRevealed)
            {
                House.isPoltergeistRevealed = false;
                World.logger.WriteLine("Hero was thrown out of room " + World.hero.CurrentLocationID.ToString(World.invariantCultureInfo) + " because of REVEALED POLTERGEIST.");
                World.hero.KickedByGhost();
            }
            else
                FallInWall();
            if (isFlashMove)
            {
                if (World.isFromCorridorFast == false)
                    TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "thunder");
                isFlashMove = false;
            }
            // The stored phrase plays once, then is cleared so the next MoveTo can store a new
            // one.
            if (eventAfterCameraMove != string.Empty)
            {
                TimeEvent.PlayPhrase(eventAfterCameraMove);
                eventAfterCameraMove = string.Empty; // preventing from using again
            }
        }
        else
        {
            // The flight runs backward from the MoveTo target with no pull-back.
            posX = scenePointX + (scenePointX_was - scenePointX) * coef;
            posY = scenePointY + (scenePointY_was - scenePointY) * coef;
            posZ = scenePointZ + (scenePointZ_was - scenePointZ) * coef;
            thisTransform.position = new Vector3(posX, posY, posZ);
        }
    }

    public void CloseUpFocus(TransformBase target, float movementTime, float followDuration = -1)
    {
        World.logger.WriteLine("CAMERA switched on CLOSE_UP.");
        objectOnCamera = target;
        float enemyOffsetY = 0;
        // For enemies, heightOffset is subtracted from the focus height.
        if (objectOnCamera is EnemyBase)
            enemyOffsetY = (objectOnCamera as EnemyBase).heightOffset;
        followOffsetY = FocusOffsetY - enemyOffsetY;
        closeUpTick = 0;
        closeUpTime = movementTime;
        followTime = followDuration;
        closeUpStartX = posX;
        closeUpStartY = posY;
        closeUpStartZ = posZ;
        isCloseUp = true;
        // The scripted-move machine is stopped so only the follow machine writes the position.
        // isCloseUp also blocks the house zoom.
        cameraFollowTargetMoveState = GameCamera.CameraMoveStates.MOVE_TO_SCENE;
        cameraMoveState = GameCamera.CameraMoveStates.STILL;
    }

    private void MoveToTarget()
    {
        // Uses scaled Time.deltaTime, unlike MoveTo, so the fly-in slows or stops with
        // Time.timeScale. The target's position is read each frame, so a moving target is tracked.
        closeUpTick += Time.deltaTime;
        float coef = closeUpTick / closeUpTime; // = 1 after sliding
        if (coef >= 1)
        {
            posX = objectOnCamera.XPos;
            posY = objectOnCamera.YPos + followOffsetY;
            posZ = closeUpPosZ;
            lastPosZ = posZ;
            thisTransform.position = new Vector3(posX, posY, posZ);
            followTimeLeft = followTime;
            cameraFollowTargetMoveState = GameCamera.CameraMoveStates.FOLLOW_TARGET;
        }
        else
        {
            posX = closeUpStartX + (objectOnCamera.XPos - closeUpStartX) * coef;
            posY = closeUpStartY + (objectOnCamera.YPos + followOffsetY - closeUpStartY) * coef;
            posZ = closeUpStartZ + (closeUpPosZ - closeUpStartZ) * coef;
            thisTransform.position = new Vector3(posX, posY, posZ);
            // During wandering, if the hero moves more than a sixth of the room length away from
            // the target, the close-up is dropped and wandering resumes.
            if (isMovementRandom)
            {
                float deltaX = Mathf.Abs(World.hero.XPos - randomMoveTarget.XPos);
                float controlDistance = House.Rooms[randomMoveTarget.CurrentLocationID].GetRoomLength() / 6;
                if (deltaX > controlDistance)
                    RandomMovement(movementRandomizerIndex);
            }
        }
        if (EnemyCommon.fearEyeTransform != null)
            EnemyCommon.fearEyeTransform.position = new Vector3(posX, posY, EnemyCommon.fearEyeZ);
    }

    private void FollowTarget()
    {
        // With -1 it follows forever. Once a positive time runs out, isCloseUp is cleared so the
        // house branch runs again, while the follow state stays set and the position stops
        // updating.
        if (followTimeLeft > 0 || followTimeLeft == -1)
        {
            if (followTimeLeft > 0)
                followTimeLeft -= Time.deltaTime;
            posX = objectOnCamera.XPos;
            posY = objectOnCamera.YPos + followOffsetY;
            thisTransform.position = new Vector3(posX, posY, posZ);
            if (isMovementRandom)
            {
                float deltaX = Mathf.Abs(World.hero.XPos - randomMoveTarget.XPos);
                float controlDistance = House.Rooms[randomMoveTarget.CurrentLocationID].GetRoomLength() / 6;
                if (deltaX > controlDistance)
                    RandomMovement(movementRandomizerIndex);
            }
        }
        else
        {
            isCloseUp = false;
        }
        if (EnemyCommon.fearEyeTransform != null)
            EnemyCommon.fearEyeTransform.position = new Vector3(posX, posY, EnemyCommon.fearEyeZ);
    }

    public void SwitchOnFlash(int wantedRoom, int thunderOrder, bool shouldMove)
    {
        World.logger.WriteLine("CAMERA switched on FLASH.");
        flashTick = 0;
        isFlashMove = shouldMove;
        if (isFlashMove)
        {
            // The flight aims at the room's centre at floor height plus FocusOffsetY, over 1.5 s
            // with the world paused. The HUD is hidden and audio is paused.
            flashPosX = House.Rooms[wantedRoom].WorldPositionX + House.Rooms[wantedRoom].GetRoomLength() / 2;
            flashPosY = House.Rooms[wantedRoom].floor * HouseBuilder.FloorHeight + FocusOffsetY;
            House.hud.viewState = HUD.ViewTypes.NOTHING;
            House.Rooms[World.hero.CurrentLocationID].HighlightInteriorObject(World.hero.ClockObjectName, false, false); // unlighting all and setting new light
            MoveTo(flashPosX, flashPosY, StartPosZ, 1.5f, true, 0, string.Empty);
            Sounds.audioSource1.Pause(); // pausing all
            Sounds.audioSource2.Pause();
            World.hero.Audio.Pause();
            Sounds.play(Sounds.audioSource2, Sounds.sounds["camera_fly"], -1, true);
            // Set after MoveTo because MoveTo resets it to 0; it gives a 5-unit pull-back.
            movementLockOnPosZ = 5;
            // FLASH skips the HOUSE branch during the flight, so the zoom cannot fight it.
            cameraState = GameCamera.States.FLASH;
        }
        else
            isFlashActive = true;

        House.dayLightTransform.eulerAngles = House.dayLightAngles;
        // thunderOrder counts from 1 into Lightning.frames.
        currentLightningEffect = Lightning.frames[thunderOrder - 1];
        Sounds.play(Sounds.audioSource2, Sounds.getRandomSound("thunder"), -1, true);

        prevTime = Time.realtimeSinceStartup;
    }

    private void OnFlash()
    {
        // The frame index is elapsed seconds times the frame count, so the whole list plays across
        // one second of flashTick. For example, with 20 frames at 0.33 s the index is 6.6, giving
        // intensity f[6] + 0.6·(f[7] − f[6]).
        float speed = flashTick * currentLightningEffect.Count;
        flashTick += Time.realtimeSinceStartup - prevTime;
        prevTime = Time.realtimeSinceStartup;

        int int_spot = (int)speed; // integer and fractional index
        float fr_spot = speed - int_spot;

        if (int_spot + 1 < currentLightningEffect.Count)
        {
            House.dayLight.color = lightningSpotColor;
            House.dayLight.intensity = currentLightningEffect[int_spot] + fr_spot * (currentLightningEffect[int_spot + 1] - currentLightningEffect[int_spot]);
        }
        else
        {
            // After the last frame the light angle, colour and intensity are restored. A flight
            // flash then moves back; an in-place flash just ends.
            cameraState = GameCamera.States.HOUSE;
            House.dayLightTransform.eulerAngles = House.dayLightAngles2;
            House.dayLight.color = House.dayLightStartColor;
            House.dayLight.intensity = House.dayLightStartIntensity;
            if (isFlashMove)
                MoveBack();
            else
                isFlashActive = false;
        }
    }

    public void SwitchOnShake(float decay, float amplitude, float period, float amplitude2 = 0, float period2 = 0)
    {
        World.logger.WriteLine("CAMERA switched on SHAKE.");
        shakeDecay = decay;
        shakeAmplitude = amplitude;
        shakePeriod = period;
        shakeAmplitude2 = amplitude2;
        shakePeriod2 = period2;
        // The shake lasts three decay constants, by which time the exp(−t/decay) envelope is about
        // 5% (e^−3 ≈ 0.05).
        shakeDuration = 3 * shakeDecay;
        shakeTick = 0;
        float angleForShake = UnityEngine.Random.Range(0, 2 * Mathf.PI);
        SinForShake = Mathf.Sin(angleForShake);
        CosForShake = Mathf.Cos(angleForShake);
        isShakeOn = true;
    }

    private void OnShakeActive()
    {
        if (shakeTick < shakeDuration)
        {
            shakeTick += Time.deltaTime;
            float periodP;
            // The offset shrinks with zoom distance d = StartPosZ − posZ, which is 0 fully in and
            // 32.05 fully out. The two-tone formula divides by d/5 + 1 (7.41 fully out). The
            // single-tone formula divides by d + 1 (33.05 fully out).
            if (shakePeriod2 != 0)
                periodP = Mathf.Exp(-shakeTick / shakeDecay) * (shakeAmplitude * Mathf.Sin(shakeTick / shakePeriod * 2 * Mathf.PI) + shakeAmplitude2 * Mathf.Sin(shakeTick / shakePeriod2 * 2 * Mathf.PI)) * (1 / ((-posZ + StartPosZ) / 5 + 1));
            else
                periodP = Mathf.Exp(-shakeTick / shakeDecay) * (shakeAmplitude * Mathf.Sin(shakeTick / shakePeriod * 2 * Mathf.PI)) * (1 / (-posZ + StartPosZ + 1));
            // This frame's offset is added to posX and posY along the fixed random direction.
            posX += periodP * CosForShake;
            posY += periodP * SinForShake;
            thisTransform.position = new Vector3(posX, posY, posZ);
        }
        else
        {
            isShakeOn = false;
            // After the shake, X is re-aligned to the walls if fully zoomed in.
            FallInWall(); // every posX-essential action
        }
    }

    public void StartRandomCameraWander(int roomIndex, Personage target)
    {
        World.logger.WriteLine("CAMERA switched on RANDOM_WANDER.");
        // roomIndex bounds every random point; target is the character checked for distance from
        // the hero.
        isMovementRandom = true;
        movementRandomizerIndex = roomIndex;
        randomMoveTarget = target;
        RandomMovement(roomIndex);
    }

    private void RandomMovement(int sector)
    {
        // Any close-up is dropped so the follow machine no longer overrides the flight.
        isCloseUp = false;
        cameraFollowTargetMoveState = GameCamera.CameraMoveStates.STILL;
        float random_x, random_y;
        float minX = House.Rooms[sector].WorldPositionX;
        float maxX = House.Rooms[sector].WorldPositionX + House.Rooms[sector].GetRoomLength();
        // Picks a point 0.5 inside the room's walls, floor and ceiling, then flies there in 3 s at
        // close-up depth without pausing. Arrival calls this again, so wandering continues until a
        // close-up or a reset MoveBack.
        random_x = UnityEngine.Random.Range(minX + 0.5f, maxX - 0.5f);
        float minY = House.Rooms[sector].floor * HouseBuilder.FloorHeight;
        float maxY = (House.Rooms[sector].floor + 1) * HouseBuilder.FloorHeight;
        random_y = UnityEngine.Random.Range(minY + 0.5f, maxY - 0.5f);
        MoveTo(random_x, random_y, closeUpPosZ, 3, false, 0, string.Empty);
    }
}

/*
 * Shows an animated map overlay between levels: a background, house and eye markers placed along a
 * fixed curved path, and a hero sprite that moves from one marker to the next. InitPath must run
 * before InitPoints, because each LinePoint samples the path when it is built. InitPoints must run
 * before Show, because Awake indexes the static Houses and Eyes lists; those lists outlive each
 * overlay, and Awake extends or moves their last entries. Show sets the static action and spin
 * mode before adding the component, since Awake reads them during that call. Update then steps
 * through a delay, a zoom-in, the hero's walk or spin and a wait, until Hide passes the stored
 * action to ScreenDarken; Initialize converts path coordinates to pixels for the current zoom and
 * OnGUI draws them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Map screen with the path of levels, shown between levels. Used as main overlay screen.
/// </summary>
public class Timeline : GUIBase
{
    /// <summary>
    /// Size the background is drawn at, in map units; Initialize multiplies both by
    /// GUIBase.screenScaleH, and offsetX and offsetY below are their halves (1374 / 2 = 687, 900 /
    /// 2 = 450).
    /// </summary>
    private const float MapWidth = 1374f;
    private const float MapHeight = 900f;
    private const float HouseWidth = 64f;
    private const float HousePivotY = 105f;
    private const float HouseScale = 0.5f;
    private const float HeroWidth = 64f;
    private const float EyePivotY = 32f;
    private const float EyeScale = 0.4f;
    /// <summary>
    /// The pivot constants are offsets inside each sprite, multiplied by that sprite's scale in
    /// Initialize, so the sprite point (PivotX, pivot Y) lands on its marker and every rotation
    /// turns around it.
    /// </summary>
    private const float PivotX = 64f;
    private const float HeroPivotY = 128f;
    private const float HeroScale = 0.3f;
    private const float HeroOffset = 15f;
    /// <summary>
    /// Awake loads resources numbered 1 to these counts, and LinePoint draws its random
    /// TextureIndex from the same range, so every index it picks has an array slot.
    /// </summary>
    private const int HouseTextureCount = 8;
    private const int DreamTextureCount = 8;
    private const float MoveDuration = 1.5f;
    private const float ZoomGain = 0.5f;
    private const float FlyDuration = 1f;
    private const float ShowDuration = 5f;
    /// <summary>
    /// The first extra level puts its eye at 0.43 + 0.025 = 0.455 and its house at 0.43 + 0.05 =
    /// 0.48, past the last regular house at 0.4.
    /// </summary>
    private const float ExtraPointStep = 0.025f;
    private const float ExtraPathStart = 0.415f;
    private const float ExtraLevelsStart = 0.43f;
    /// <summary>
    /// Equals 1 + ZoomGain, so the value set when the fly ends matches where the ramp in UpdateFly
    /// is heading.
    /// </summary>
    private const float MaxZoom = 1.5f;
    /// <summary>
    /// 120 degrees per second for 3 seconds is close to one full turn, slightly less, because the
    /// frame that crosses 3 seconds ends the spin without turning.
    /// </summary>
    private const float SpinDuration = 3f;
    private const float SpinSpeed = 120f;
    private const float SpinOffset = 15f;

    /// <summary>
    /// Overwritten with a new GameObject on every Show.
    /// </summary>
    public static GameObject TimelineObject;

    private States state;

    /// <summary>
    /// Static and shared by all instances and by LinePoint; positions along the path are fractions
    /// of these normalized lengths.
    /// </summary>
    private static Vector2[] pathPoints;
    private static float[] segmentLengths;

    private Vector2 mapPosition;
    private Vector2 mapSize;

    private static Vector2 houseSize;
    private static Vector2 eyeSize;
    private static Vector2 heroSize;

    private Vector2 heroDrawSize;

    private Texture2D backTexture;
    private Texture2D heroTexture;
    private Texture2D[] houseTextures;
    private Texture2D[] dreamTextures;

    /// <summary>
    /// Starts at 1 in Awake, rises to MaxZoom during FLY, and scales everything Initialize
    /// computes.
    /// </summary>
    private float zoom;
    private float appearDelay;
    private float flyTime;
    private float showTimer;
    /// <summary>
    /// Holds the previous Time.realtimeSinceStartup reading; each state handler takes its delta
    /// from it and then resets it, so the overlay's timing ignores Time.timeScale.
    /// </summary>
    private float lastTime;
    private float moveTime;

    private Vector2 heroPathPosition;
    private Vector2 heroDrawPosition;
    private Vector2 heroPivot;

    private float heroAngle;
    /// <summary>
    /// Path fractions from 0 to 1, as taken by GetPosition.
    /// </summary>
    private float heroProgress;
    private float startProgress;
    private float targetProgress;

    /// <summary>
    /// spinCenter is in map units, spinCenterScreen in pixels, and spinAngle is in degrees around
    /// that centre.
    /// </summary>
    private Vector2 spinCenter;
    private Vector2 spinCenterScreen;
    private float spinAngle;

    /// <summary>
    /// Static so that Show can set them before the component exists.
    /// </summary>
    private static ScreenDarken.Actions action;
    private static bool spinMode;

    /// <summary>
    /// Static, so markers persist across overlays; InitPoints rebuilds them and resets
    /// CurrentIndex.
    /// </summary>
    public static List<LinePoint> Houses;
    public static List<LinePoint> Eyes;
    public static int CurrentIndex;

    /// <summary>
    /// Set on entering NORMAL, so a key still held from earlier must be released before a new press
    /// can close the overlay.
    /// </summary>
    private bool waitKeyRelease;

    private static float offsetX = 687f;
    private static float offsetY = 450f;
    /// <summary>
    /// 0.43 + 0.57 = 1, so a movementRate of 1 puts an extra house at the very end of the path.
    /// </summary>
    private static float extraLevelStep = 0.57f;

    public static void InitPath()
    {
        // Given in map units from the background's top-left corner; the loop below re-centres
        // them.
        pathPoints = new Vector2[]
        {
            new Vector2(841.4045f, 644.6335f),
            new Vector2(817.3638f, 647.7158f),
            new Vector2(793.4087f, 650.2672f),
            new Vector2(769.5836f, 652.5012f),
            new Vector2(745.7549f, 653.7771f),
            new Vector2(721.6549f, 653.4471f),
            new Vector2(697.7296f, 651.7449f),
            new Vector2(674.2311f, 648.7327f),
            new Vector2(651.4741f, 644.2759f),
            new Vector2(629.999f, 638.312f),
            new Vector2(609.3811f, 630.6865f),
            new Vector2(589.5708f, 621.3152f),
            new Vector2(569.9832f, 609.9255f),
            new Vector2(549.3906f, 596.0806f),
            new Vector2(529.6717f, 580.1887f),
            new Vector2(511.9098f, 562.6066f),
            new Vector2(497.2627f, 543.0519f),
            new Vector2(487.7201f, 520.9733f),
            new Vector2(481.869f, 497.533f),
            new Vector2(478.9583f, 473.5103f),
            new Vector2(478.9911f, 449.5018f),
            new Vector2(481.6848f, 426.3955f),
            new Vector2(487.1447f, 404.0971f),
            new Vector2(495.3811f, 382.708f),
            new Vector2(506.3983f, 362.5294f),
            new Vector2(520.2932f, 343.7668f),
            new Vector2(536.7974f, 326.8086f),
            new Vector2(555.5657f, 311.913f),
            new Vector2(576.9262f, 299.6754f),
            new Vector2(601.6213f, 290.9893f),
            new Vector2(628.0636f, 285.2181f),
            new Vector2(655.2538f, 282.032f),
            new Vector2(682.17f, 281.4039f),
            new Vector2(707.1906f, 283.1512f),
            new Vector2(731.1148f, 287.4107f),
            new Vector2(754.2425f, 294.1655f),
            new Vector2(776.4509f, 303.6952f),
            new Vector2(797.9056f, 316.5823f),
            new Vector2(818.0414f, 331.9018f),
            new Vector2(836.3771f, 349.0242f),
            new Vector2(852.8257f, 367.6454f),
            new Vector2(867.413f, 387.3286f),
            new Vector2(879.3194f, 407.8427f),
            new Vector2(887.8999f, 428.7393f),
            new Vector2(892.6576f, 450.2325f),
            new Vector2(892.9955f, 473.0847f),
            new Vector2(888.5687f, 495.2031f),
            new Vector2(878.3569f, 514.915f),
            new Vector2(863.7886f, 531.7234f),
            new Vector2(845.7028f, 544.3179f),
            new Vector2(824.8475f, 553.4664f),
            new Vector2(802.1151f, 559.355f),
            new Vector2(777.9126f, 562.4194f),
            new Vector2(752.2603f, 563.8026f),
            new Vector2(727.2102f, 561.5691f),
            new Vector2(705.1215f, 552.9938f),
            new Vector2(685.0934f, 541.59f),
            new Vector2(666.8446f, 530.5146f),
            new Vector2(650.8749f, 518.1111f),
            new Vector2(637.3411f, 503.9264f),
            new Vector2(626.9901f, 487.5063f),
            new Vector2(620.3049f, 466.9954f),
            new Vector2(618.2342f, 446.1443f),
            new Vector2(622.0381f, 427.8484f),
            new Vector2(631.2654f, 412.8177f),
            new Vector2(647.1681f, 403.2943f),
            new Vector2(665.897f, 397.5757f),
            new Vector2(684.0217f, 394.789f),
            new Vector2(701.5377f, 394.6872f),
            new Vector2(716.9467f, 396.6629f),
            new Vector2(731.2991f, 400.9232f),
            new Vector2(745.2153f, 407.4731f),
            new Vector2(758.4885f, 416.3109f)
        };

        for (int i = 0; i < pathPoints.Length; i++)
        {
            // Subtracting half the map size makes each point relative to the map centre, which
            // Initialize relies on when it adds half the screen size.
            pathPoints[i].x -= offsetX;
            pathPoints[i].y -= offsetY;
        }

        float totalLength = 0f;
        // There is one segment per pair of neighbouring points, so the array holds Length - 1
        // entries.
        segmentLengths = new float[pathPoints.Length - 1];
        for (int i = 0; i < segmentLengths.Length; i++)
        {
            float dx = pathPoints[i].x - pathPoints[i + 1].x;
            float dy = pathPoints[i].y - pathPoints[i + 1].y;
            segmentLengths[i] = Mathf.Sqrt(dx * dx + dy * dy);
            totalLength += segmentLengths[i];
        }
        for (int i = 0; i < segmentLengths.Length; i++)
        {
            // After this the lengths sum to 1, so a position is a fraction of total arc length; a
            // 25-unit segment on a 1000-unit path becomes 0.025.
            segmentLengths[i] /= totalLength;
        }

        houseSize = new Vector2(128f, 128f);
        // PivotX (64) serves as the height here, so eyes are drawn twice as wide as they are tall.
        eyeSize = new Vector2(128f, PivotX);
        heroSize = new Vector2(128f, 128f);
    }

    public static void InitPoints()
    {
        // Spreads the regular markers over 0 to 0.4 in equal steps. With a count of 3, step = 0.4
        // / 5 = 0.08: houses sit at 0.08, 0.24 and 0.40, and eyes at 0.16 and 0.32.
        float step = EyeScale / (Midera.appearsAfterVisitHomeCount * 2 - 1);
        Houses = new List<LinePoint>();
        Eyes = new List<LinePoint>();
        for (int i = 0; i < Midera.appearsAfterVisitHomeCount * 2; i += 2)
        {
            // i is always even, so this is exactly i / 2.
            int level = Mathf.RoundToInt(i / 2f);
            float angle;
            // The last house always keeps angle 0; each other house is turned 180 degrees on a
            // coin flip, which LinePoint adds to its path angle.
            if (level == Midera.appearsAfterVisitHomeCount - 1 || 0.5f <= Random.value)
            {
                angle = 0f;
            }
            else
            {
                angle = 180f;
            }
            Houses.Add(new LinePoint(step * (i + 1), LinePointTypes.HOUSE, angle, -1));
            // Eyes go only between houses, so a count of N gives N - 1 eyes, and eye k lies
            // between house k and house k + 1.
            if (level < Midera.appearsAfterVisitHomeCount - 1)
            {
                Eyes.Add(new LinePoint(step * (i + 2), LinePointTypes.EYE, 0f, -1));
            }
        }
        CurrentIndex = 0;
    }

    /// <summary>
    /// Walks the cumulative normalized lengths to the first segment whose end reaches the position,
    /// then interpolates inside it; a position past the summed lengths returns the last point.
    /// </summary>
    private static Vector2 GetPosition(float position)
    {
        if (position == 0f)
        {
            return pathPoints[0];
        }
        if (position == 1f)
        {
            return pathPoints[pathPoints.Length - 1];
        }
        float sum = 0f;
        for (int i = 0; i < segmentLengths.Length; i++)
        {
            sum += segmentLengths[i];
            if (sum >= position)
            {
                Vector2 from = pathPoints[i];
                Vector2 to = pathPoints[i + 1];
                // sum - position is the part of segment i still ahead, so t is the fraction
                // already covered. With a segment of 0.02 ending at sum 0.10, position 0.09 gives
                // t = 1 - 0.01 / 0.02 = 0.5, which is the midpoint.
                float t = 1f - (sum - position) / segmentLengths[i];
                return from + (to - from) * t;
            }
        }
        return pathPoints[pathPoints.Length - 1];
    }

    private static float GetAngle(float position)
    {
        Vector2 normal = GetNormal(position);
        // Dividing radians by PI and multiplying by 360 gives twice the normal's direction in
        // degrees; every caller in this file halves it. A normal of (0, 1) gives 180, which halves
        // to 90.
        return Mathf.Atan2(normal.y, normal.x) / Mathf.PI * 360f;
    }

    /// <summary>
    /// Blends the normals of the previous and current segments by the fraction covered, so an angle
    /// changes continuously across a corner. At the end of segment i - 1 and the start of segment
    /// i, both give segment i - 1's normal. The blend is not renormalized, so its length can be
    /// below 1 where the path bends.
    /// </summary>
    private static Vector2 GetNormal(float position)
    {
        // Within the first segment there is no earlier segment to blend from.
        if (position < segmentLengths[0])
        {
            return Normal(pathPoints[0], pathPoints[1]);
        }
        if (position == 1f)
        {
            return Normal(pathPoints[pathPoints.Length - 2], pathPoints[pathPoints.Length - 1]);
        }
        float sum = 0f;
        for (int i = 0; i < segmentLengths.Length; i++)
        {
            sum += segmentLengths[i];
            if (sum >= position)
            {
                Vector2 previous = pathPoints[i - 1 >= 0 ? i - 1 : 0];
                Vector2 current = pathPoints[i <= pathPoints.Length - 1 ? i : pathPoints.Length - 1];
                Vector2 next = pathPoints[i + 1 <= pathPoints.Length - 1 ? i + 1 : pathPoints.Length - 1];
                Vector2 normalFrom = Normal(previous, current);
                Vector2 normalTo = Normal(current, next);
                float t = 1f - (sum - position) / segmentLengths[i];
                return normalFrom + (normalTo - normalFrom) * t;
            }
        }
        return Normal(pathPoints[pathPoints.Length - 2], pathPoints[pathPoints.Length - 1]);
    }

    private static Vector2 Normal(Vector2 from, Vector2 to)
    {
        // Perpendicular to the direction from from to to, rescaled to unit length; from (0, 0) to
        // (1, 0) gives (0, -1).
        Vector2 normal = new Vector2(to.y - from.y, from.x - to.x);
        normal.Normalize();
        return normal;
    }

    private void Awake()
    {
        // Runs inside AddComponent in Show, after that call has set action and spinMode.
        state = States.APPEAR;
        appearDelay = 0.5f;
        zoom = 1f;
        backTexture = Resources.Load("Map/headmap_back") as Texture2D;
        heroTexture = Resources.Load("Map/headmap_hero") as Texture2D;
        houseTextures = new Texture2D[HouseTextureCount];
        dreamTextures = new Texture2D[DreamTextureCount];
        for (int i = 0; i < HouseTextureCount; i++)
        {
            int number = i + 1;
            // Invariant formatting yields the names headmap_house1 to headmap_house8 whatever the
            // system culture is.
            houseTextures[i] = Resources.Load("Map/headmap_house" + number.ToString(World.invariantCultureInfo)) as Texture2D;
        }
        for (int i = 0; i < DreamTextureCount; i++)
        {
            int number = i + 1;
            dreamTextures[i] = Resources.Load("Map/headmap_dream" + number.ToString(World.invariantCultureInfo)) as Texture2D;
        }

        // Spin mode leaves the marker lists as they are; path mode adds or moves markers for
        // levels past the regular ones.
        if (!spinMode)
        {
            // The first extra level uses fixed positions, 0.48 for the house and 0.455 for the
            // eye.
            if (House.dreamNumber == Midera.appearsAfterVisitHomeCount && action == ScreenDarken.Actions.GO_TO_HOUSE)
            {
                Houses.Add(new LinePoint(ExtraLevelsStart + 2f * ExtraPointStep, LinePointTypes.HOUSE, 0f, -1));
                Eyes.Add(new LinePoint(ExtraLevelsStart + ExtraPointStep, LinePointTypes.EYE, 0f, -1));
            }
            else if (House.dreamNumber > Midera.appearsAfterVisitHomeCount)
            {
                // For instance, a movementRate of 0.5 gives 0.43 + 0.5 × 0.57 = 0.715.
                float position = ExtraLevelsStart + Midera.movementRate * extraLevelStep;
                if (action == ScreenDarken.Actions.GO_TO_HOUSE)
                {
                    // Keeps the new house at least 0.05 past the last one: with the last house at
                    // 0.48 and a computed 0.45, the house goes to 0.53.
                    if (position - Houses[Houses.Count - 1].Position < 0.05f)
                    {
                        position = Houses[Houses.Count - 1].Position + 0.05f;
                    }
                    float angle;
                    if (0.5f <= Random.value)
                    {
                        angle = 0f;
                    }
                    else
                    {
                        angle = 180f;
                    }
                    Houses.Add(new LinePoint(position, LinePointTypes.HOUSE, angle, -1));
                    // The new eye sits midway between the new house and the one before it.
                    Eyes.Add(new LinePoint((Houses[Houses.Count - 1].Position + Houses[Houses.Count - 2].Position) / 2f, LinePointTypes.EYE, 0f, -1));
                }
                else if (action == ScreenDarken.Actions.NEXT_LEVEL)
                {
                    // The next level moves the newest house instead of adding one, keeping the
                    // 0.05 gap from the house before it.
                    if (position - Houses[Houses.Count - 2].Position < 0.05f)
                    {
                        position = Houses[Houses.Count - 2].Position + 0.05f;
                    }
                    // LinePoint is a struct, so the list indexer returns a copy. It is edited,
                    // Refresh recomputes its path point and angle, and it is written back; without
                    // the write-back the change would be lost.
                    LinePoint point = Houses[Houses.Count - 1];
                    point.Position = position;
                    point.Refresh();
                    Houses[Houses.Count - 1] = point;

                    point = Eyes[Eyes.Count - 1];
                    point.Position = (Houses[Houses.Count - 1].Position + Houses[Houses.Count - 2].Position) / 2f;
                    point.Refresh();
                    Eyes[Eyes.Count - 1] = point;
                }
            }
        }

        // The start is the marker the hero stands on now. House.nextLevel picks whether that is a house or
        // an eye. Spin mode inverts the choice.
        if (!spinMode)
        {
            if (House.nextLevel == 1)
            {
                heroProgress = startProgress = Eyes[CurrentIndex].Position;
            }
            else
            {
                heroProgress = startProgress = Houses[CurrentIndex].Position;
            }
        }
        else
        {
            if (House.nextLevel == 1)
            {
                heroProgress = startProgress = Houses[CurrentIndex].Position;
            }
            else
            {
                heroProgress = startProgress = Eyes[CurrentIndex].Position;
            }
            // In spin mode the hero circles its start marker. The angle starts at the path
            // normal's direction minus 180 degrees.
            spinCenter = GetPosition(startProgress);
            spinAngle = GetAngle(heroProgress) / 2f - 180f;
        }

        // The constructor leaves Texture null. Textures are reloaded on each Awake and assigned
        // here from the stored TextureIndex, so a marker keeps the same picture across overlays.
        for (int i = 0; i < Houses.Count; i++)
        {
            LinePoint point = Houses[i];
            point.Texture = houseTextures[point.TextureIndex];
            Houses[i] = point;
        }
        for (int i = 0; i < Eyes.Count; i++)
        {
            LinePoint point = Eyes[i];
            point.Texture = dreamTextures[point.TextureIndex];
            Eyes[i] = point;
        }

        AdjustToCurrentResolution();
    }

    private void Start()
    {
        // Awake runs before this and Update runs after it, so the first delta is measured from
        // here.
        lastTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// These are separate ifs rather than else-ifs, so when a handler switches state, the next
    /// handler runs in the same frame. DISAPPEAR has no handler, so the animation stops there.
    /// </summary>
    private void Update()
    {
        if (state == States.APPEAR)
        {
            UpdateAppear();
        }
        if (state == States.FLY)
        {
            UpdateFly();
        }
        if (state == States.HERO_MOVE)
        {
            UpdateHeroMove();
        }
        if (state == States.NORMAL)
        {
            UpdateNormal();
        }
        AdjustToCurrentResolution();
    }

    /// <summary>
    /// Recomputes every pixel position and size from path coordinates, the screen size and zoom.
    /// </summary>
    protected override void Initialize()
    {
        // Scaling GUIBase.screenScaleH by zoom first makes every size below grow with the zoom.
        GUIBase.screenScaleH *= zoom;
        // Pixels per map unit. With a 1080-pixel-high screen and zoom 1.5, 1080 / 900 × 1.5 = 1.8,
        // so map point (100, -50) lands 180 pixels right of and 90 pixels above the screen centre.
        float scale = Screen.height / MapHeight * zoom;
        mapSize.x = GUIBase.screenScaleH * MapWidth;
        mapSize.y = GUIBase.screenScaleH * MapHeight;
        // Centres the background on the screen, matching the centre-relative path points.
        mapPosition.x = GUIBase.halfScreenWidth - mapSize.x / 2f;
        mapPosition.y = GUIBase.halfScreenHeight - mapSize.y / 2f;

        float houseScale = HouseScale * GUIBase.screenScaleH;
        float housePivotX = PivotX * houseScale;
        float housePivotY = HousePivotY * houseScale;
        for (int i = 0; i < Houses.Count; i++)
        {
            LinePoint point = Houses[i];
            point.Pivot = new Vector2(point.PathPoint.x * scale + GUIBase.halfScreenWidth, point.PathPoint.y * scale + GUIBase.halfScreenHeight);
            // The top-left corner is the pivot minus the scaled sprite pivot, so RotateAroundPivot
            // in OnGUI turns the sprite about the marker.
            point.DrawPosition = new Vector2(point.Pivot.x - housePivotX, point.Pivot.y - housePivotY);
            // Both sides come from houseSize.x, so houses are drawn square.
            point.Size = new Vector2(houseSize.x * houseScale, houseSize.x * houseScale);
            Houses[i] = point;
        }

        float eyeScale = EyeScale * GUIBase.screenScaleH;
        float eyePivotX = PivotX * eyeScale;
        float eyePivotY = EyePivotY * eyeScale;
        for (int i = 0; i < Eyes.Count; i++)
        {
            LinePoint point = Eyes[i];
            point.Pivot = new Vector2(point.PathPoint.x * scale + GUIBase.halfScreenWidth, point.PathPoint.y * scale + GUIBase.halfScreenHeight);
            point.DrawPosition = new Vector2(point.Pivot.x - eyePivotX, point.Pivot.y - eyePivotY);
            point.Size = new Vector2(eyeSize.x * eyeScale, eyeSize.y * eyeScale);
            Eyes[i] = point;
        }

        float heroScale = HeroScale * GUIBase.screenScaleH;
        float heroPivotX = PivotX * heroScale;
        float heroPivotY = HeroPivotY * heroScale;
        heroDrawSize.x = heroSize.x * heroScale;
        heroDrawSize.y = heroSize.x * heroScale;
        if (!spinMode)
        {
            // The hero's angle comes from the same halved path angle as the markers, using -90
            // where markers use +90.
            heroAngle = GetAngle(heroProgress) / 2f - 90f;
            // Moves the hero 15 map units along the negative normal, so it stands beside the path
            // rather than on a marker.
            heroPathPosition = GetPosition(heroProgress) - GetNormal(heroProgress) * HeroOffset;
            heroPivot = new Vector2(heroPathPosition.x * scale + GUIBase.halfScreenWidth, heroPathPosition.y * scale + GUIBase.halfScreenHeight);
        }
        else
        {
            heroAngle = spinAngle + 90f;
            spinCenterScreen = new Vector2(spinCenter.x * scale + GUIBase.halfScreenWidth, spinCenter.y * scale + GUIBase.halfScreenHeight);
            // Puts the hero on a circle of radius HeroOffset × screenScaleH pixels around the spin
            // centre, at spinAngle; heroAngle follows spinAngle, so the sprite turns as it
            // circles.
            heroPivot.x = spinCenterScreen.x + HeroOffset * GUIBase.screenScaleH * Mathf.Cos(spinAngle * Mathf.Deg2Rad);
            heroPivot.y = spinCenterScreen.y + HeroOffset * GUIBase.screenScaleH * Mathf.Sin(spinAngle * Mathf.Deg2Rad);
        }
        heroDrawPosition = new Vector2(heroPivot.x - heroPivotX, heroPivot.y - heroPivotY);
    }

    private void UpdateAppear()
    {
        // Waits 0.5 seconds of real time. StartFly then switches state, and UpdateFly runs in the
        // same frame.
        if (appearDelay > 0f)
        {
            float delta = Time.realtimeSinceStartup - lastTime;
            lastTime = Time.realtimeSinceStartup;
            appearDelay -= delta;
        }
        else
        {
            StartFly();
        }
    }

    private void StartFly()
    {
        state = States.FLY;
        flyTime = 0f;
    }

    private void UpdateFly()
    {
        float delta = Time.realtimeSinceStartup - lastTime;
        lastTime = Time.realtimeSinceStartup;
        flyTime += delta;
        // The fraction of the fly that has elapsed; 0.4 seconds in gives t = 0.4 and a zoom of 1 +
        // 0.5 × 0.4 = 1.2.
        float t = flyTime / FlyDuration;
        if (t >= 1f)
        {
            zoom = MaxZoom;
            StartHeroMove();
        }
        else
        {
            zoom = 1f + ZoomGain * t;
        }
    }

    private void StartHeroMove()
    {
        state = States.HERO_MOVE;
        moveTime = 0f;
        // The index follows House.dreamNumber. Going to or restarting a house targets the marker before it;
        // the next level targets the marker at that index.
        if (action == ScreenDarken.Actions.GO_TO_HOUSE || action == ScreenDarken.Actions.RESTART_LEVEL)
        {
            CurrentIndex = House.dreamNumber - 1;
        }
        else if (action == ScreenDarken.Actions.NEXT_LEVEL)
        {
            CurrentIndex = House.dreamNumber;
        }
        // In path mode the target is the other kind of marker from the start chosen in Awake: a
        // nextLevel of 1 starts on an eye and ends on a house. In spin mode the start and target
        // are the same kind.
        if (House.nextLevel == 1)
        {
            targetProgress = Houses[CurrentIndex].Position;
        }
        else
        {
            targetProgress = Eyes[CurrentIndex].Position;
        }
        if (spinMode)
        {
            // The spin moves to the target marker. heroProgress is not changed in spin mode.
            spinCenter = GetPosition(targetProgress);
        }
    }

    private void UpdateHeroMove()
    {
        float delta = Time.realtimeSinceStartup - lastTime;
        lastTime = Time.realtimeSinceStartup;
        moveTime += delta;
        if (spinMode)
        {
            if (moveTime < SpinDuration)
            {
                spinAngle -= SpinSpeed * delta;
            }
            else
            {
                SetNormal();
            }
        }
        else
        {
            float t = moveTime / MoveDuration;
            if (t >= 1f)
            {
                // Snapping to the target makes the last frame land exactly on the marker, whatever
                // the size of the final delta.
                heroProgress = targetProgress;
                SetNormal();
            }
            else
            {
                // Because positions are arc-length fractions, the hero moves at constant speed
                // along the path; going from 0.16 to 0.24, 0.75 seconds in gives t = 0.5 and a
                // progress of 0.20.
                heroProgress = startProgress + (targetProgress - startProgress) * t;
            }
        }
    }

    private void SetNormal()
    {
        state = States.NORMAL;
        waitKeyRelease = true;
        // Five seconds of real time before the overlay closes by itself.
        showTimer = ShowDuration;
    }

    private void UpdateNormal()
    {
        float delta = Time.realtimeSinceStartup - lastTime;
        lastTime = Time.realtimeSinceStartup;
        // The auto-close timer runs only while World.testMode is false. Key presses are handled
        // separately below.
        if (!World.testMode)
        {
            if (showTimer > 0f)
            {
                showTimer -= delta;
            }
            else
            {
                Hide();
            }
        }
        // Key input closes the overlay only while the logger is disabled and the game is still in
        // the timeline state.
        if (!World.logger.enabled && World.gameState == World.States.TIMELINE)
        {
            if (waitKeyRelease)
            {
                if (!Input.anyKey)
                {
                    waitKeyRelease = false;
                }
            }
            else if (Input.anyKeyDown && !Input.GetKeyDown(KeyCode.Tab))
            {
                Hide();
            }
        }
    }

    /// <summary>
    /// Draws the background, then the houses, then the eyes, then the hero, so later sprites cover
    /// earlier ones. Each rotation is undone right after its draw so it does not carry over to the
    /// next sprite.
    /// </summary>
    private void OnGUI()
    {
        GUI.DrawTexture(new Rect(mapPosition.x, mapPosition.y, mapSize.x, mapSize.y), backTexture);
        for (int i = 0; i < Houses.Count; i++)
        {
            LinePoint point = Houses[i];
            GUIUtility.RotateAroundPivot(point.Angle, point.Pivot);
            GUI.DrawTexture(new Rect(point.DrawPosition.x, point.DrawPosition.y, point.Size.x, point.Size.y), point.Texture);
            GUIUtility.RotateAroundPivot(-point.Angle, point.Pivot);
        }
        for (int i = 0; i < Eyes.Count; i++)
        {
            LinePoint point = Eyes[i];
            GUIUtility.RotateAroundPivot(point.Angle, point.Pivot);
            GUI.DrawTexture(new Rect(point.DrawPosition.x, point.DrawPosition.y, point.Size.x, point.Size.y), point.Texture);
            GUIUtility.RotateAroundPivot(-point.Angle, point.Pivot);
        }
        GUIUtility.RotateAroundPivot(heroAngle, heroPivot);
        GUI.DrawTexture(new Rect(heroDrawPosition.x, heroDrawPosition.y, heroDrawSize.x, heroDrawSize.y), heroTexture);
        GUIUtility.RotateAroundPivot(-heroAngle, heroPivot);
    }

    /// <summary>
    /// Static entry point. It sets action and spinMode before creating the GameObject, because
    /// AddComponent runs Awake immediately, and Awake reads both.
    /// </summary>
    public static void Show(ScreenDarken.Actions nextAction)
    {
        World.logger.WriteLine("Show TIMELINE.", false);
        World.gameState = World.States.TIMELINE;
        action = nextAction;
        // Restart always spins in place. Going to a house spins unless it is left from home (House.level 1):
        // that and every other action walks along the path.
        spinMode = false;
        bool restart;
        if (action == ScreenDarken.Actions.RESTART_LEVEL)
        {
            spinMode = true;
            restart = true;
        }
        else
        {
            restart = false;
            if (action == ScreenDarken.Actions.GO_TO_HOUSE && House.level != 1)
            {
                spinMode = true;
            }
        }
        // The restart flag is true only for RESTART_LEVEL.
        World.UnloadLocation(restart);
        World.gameCamera.AssignForBlackBackground(false);
        TimelineObject = new GameObject("Timeline");
        TimelineObject.AddComponent<Timeline>();
        Sounds.play(Sounds.radioEffectsAudioSource, Sounds.continuousSounds["timeline"], false, true, -1f, true);
    }

    /// <summary>
    /// Entering DISAPPEAR stops all state handlers. The action stored by Show goes on to
    /// ScreenDarken.DarkenScreen.
    /// </summary>
    private void Hide()
    {
        World.logger.WriteLine("Hide TIMELINE.", false);
        state = States.DISAPPEAR;
        ScreenDarken.DarkenScreen(action);
    }

    /// <summary>
    /// A marker on the path. Position is its path fraction; PathPoint and Angle are cached from
    /// that fraction; Pivot, DrawPosition and Size are pixel values filled in by Initialize;
    /// Texture is filled in by Awake.
    /// </summary>
    public struct LinePoint
    {
        public float Position;
        public float ExtraAngle;
        public float PathAngle;
        public float Angle;
        public Vector2 PathPoint;
        public Vector2 DrawPosition;
        public Vector2 Pivot;
        public int TextureIndex;
        public Texture2D Texture;
        public Vector2 Size;

        /// <summary>
        /// Samples the path, so InitPath must already have run. A textureIndex of -1 picks at
        /// random; Random.Range with int bounds excludes the maximum, so the index falls in 0 to 7.
        /// </summary>
        public LinePoint(float position, LinePointTypes type, float extraAngle = 0f, int textureIndex = -1)
        {
            Position = position;
            ExtraAngle = extraAngle;
            PathPoint = Timeline.GetPosition(Position);
            // The path angle is halved, as with every use of GetAngle, and turned 90 degrees;
            // ExtraAngle (0 or 180) is added on top.
            PathAngle = Timeline.GetAngle(Position) / 2f + 90f;
            Angle = PathAngle + ExtraAngle;
            if (textureIndex == -1)
            {
                if (type == LinePointTypes.HOUSE)
                {
                    TextureIndex = Random.Range(0, HouseTextureCount);
                }
                else
                {
                    TextureIndex = Random.Range(0, DreamTextureCount);
                }
            }
            else
            {
                TextureIndex = textureIndex;
            }
            // A struct constructor must assign every field. The pixel fields stay zero until
            // Initialize runs.
            DrawPosition = Pivot = default(Vector2);
            Texture = null;
            Size = default(Vector2);
        }

        /// <summary>
        /// Call after changing Position. ExtraAngle and TextureIndex are kept.
        /// </summary>
        public void Refresh()
        {
            PathPoint = Timeline.GetPosition(Position);
            PathAngle = Timeline.GetAngle(Position) / 2f + 90f;
            Angle = PathAngle + ExtraAngle;
        }
    }

    /// <summary>
    /// The type only chooses which texture range the constructor picks from.
    /// </summary>
    public enum LinePointTypes
    {
        HOUSE = 0,
        EYE = 1,
    }

    /// <summary>
    /// Update moves through these states in the order listed and never goes back.
    /// </summary>
    private enum States
    {
        APPEAR = 0,
        FLY = 1,
        HERO_MOVE = 2,
        NORMAL = 3,
        DISAPPEAR = 4,
    }
}

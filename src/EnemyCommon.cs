/*
 * Keeps the house's enemies in the static enemies list and builds them. Create instantiates the
 * model for a type on the floor of a room, names it by type and list position, parents it under
 * root, adds an EnemyBase configured by SetParams and appends it. Init fills the name-to-type
 * table and reads the twin and speed settings, and the lookup methods scan the list in order.
 * StartFearEye and StopFearEye manage one shared eye object with a point light, tied to the
 * Personage held in chaseObj.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EnemyCommon
{
    public enum EnemyTypes
    {
        INVALID,
        GHOST,
        SPIDER,
        CANDLES,
        TWIN,
        BED,
        FOOTPRINTS,
        NONE
    }

    /// <summary>
    /// Most types share one placement: y is the room's floor times HouseBuilder.FloorHeight and z
    /// is 1.55. The name suffix is enemies.Count before the add, counted over all types, so a ghost
    /// created when three enemies exist is named "ghost_3". Returns null for NONE.
    /// </summary>
    public static EnemyBase Create(EnemyTypes _type, int _houseIndex, float x, Dictionary<string, string> args)
    {
        GameObject gameObject;
        if (_type == EnemyTypes.INVALID)
        {
            gameObject = UnityEngine.Object.Instantiate(House.Models["invalid"], new Vector3(x, House.Rooms[_houseIndex].floor * HouseBuilder.FloorHeight, 1.55f), Quaternion.AngleAxis(180, new Vector3(0, 1, 0))) as GameObject;
            gameObject.name = "invalid_" + enemies.Count;
            gameObject.transform.parent = root;

            var inv = gameObject.AddComponent<EnemyBase>();
            inv.SetParams(EnemyTypes.INVALID, _houseIndex, args);
            enemies.Add(inv);

            return inv;
        }
        else if (_type == EnemyTypes.GHOST)
        {
            gameObject = UnityEngine.Object.Instantiate(House.Models["ghost"], new Vector3(x, House.Rooms[_houseIndex].floor * HouseBuilder.FloorHeight, 1.55f), Quaternion.AngleAxis(180, new Vector3(0, 1, 0))) as GameObject;
            gameObject.name = "ghost_" + enemies.Count;
            gameObject.transform.parent = root;

            var g = gameObject.AddComponent<EnemyBase>();
            g.SetParams(EnemyTypes.GHOST, _houseIndex, args);
            enemies.Add(g);

            return g;
        }
        else if (_type == EnemyTypes.SPIDER)
        {
            // The spider is created unrotated and then given the same 180-degree turn about Y as a
            // local rotation; the bed keeps World.identity.
            gameObject = UnityEngine.Object.Instantiate(House.Models["spider"], new Vector3(x, House.Rooms[_houseIndex].floor * HouseBuilder.FloorHeight, 1.55f), World.identity) as GameObject;
            gameObject.transform.localRotation = Quaternion.AngleAxis(180, new Vector3(0, 1, 0));
            gameObject.name = "spider_" + enemies.Count;
            gameObject.transform.parent = root;

            var s = gameObject.AddComponent<EnemyBase>();
            s.SetParams(EnemyTypes.SPIDER, _houseIndex, args);
            enemies.Add(s);

            return s;
        }
        else if (_type == EnemyTypes.CANDLES)
        {
            gameObject = UnityEngine.Object.Instantiate(House.Models["candles"], new Vector3(x, House.Rooms[_houseIndex].floor * HouseBuilder.FloorHeight, 1.55f), Quaternion.AngleAxis(180, new Vector3(0, 1, 0))) as GameObject;
            gameObject.name = "candles_" + enemies.Count;
            gameObject.transform.parent = root;

            var c = gameObject.AddComponent<EnemyBase>();
            c.SetParams(EnemyTypes.CANDLES, _houseIndex, args);
            enemies.Add(c);

            return c;
        }
        else if (_type == EnemyTypes.TWIN)
        {
            gameObject = UnityEngine.Object.Instantiate(House.Models["twin"], new Vector3(x, House.Rooms[_houseIndex].floor * HouseBuilder.FloorHeight, 1.55f), Quaternion.AngleAxis(180, new Vector3(0, 1, 0))) as GameObject;
            gameObject.name = "twin_";
            gameObject.transform.parent = root;

            var t = gameObject.AddComponent<EnemyBase>();
            t.SetParams(EnemyTypes.TWIN, _houseIndex, args);
            // The name is finished after SetParams and reads isEvil at that point, so a good twin
            // created when two enemies exist is named "twin_good_2".
            if (t.isEvil) gameObject.name += "evil_";
            else gameObject.name += "good_";
            gameObject.name += enemies.Count;
            enemies.Add(t);

            return t;
        }
        else if (_type == EnemyTypes.BED)
        {
            gameObject = UnityEngine.Object.Instantiate(House.Models["bed"], new Vector3(x, House.Rooms[_houseIndex].floor * HouseBuilder.FloorHeight, 1.55f), World.identity) as GameObject;
            gameObject.name = "bed_" + enemies.Count;
            gameObject.transform.parent = root;

            var bed = gameObject.AddComponent<EnemyBase>();
            bed.SetParams(EnemyTypes.BED, _houseIndex, args);
            enemies.Add(bed);

            return bed;
        }
        else if (_type == EnemyTypes.FOOTPRINTS)
        {
            gameObject = new GameObject("footprints_" + enemies.Count);

            int dir;
            // Footprints ignore x. On a coin flip they start at the room's left edge heading right
            // (1), or at its right edge, WorldPositionX plus the room length, heading left (-1).
            // For a room at 20 with length 8, these are 20 and 28.
            if (UnityEngine.Random.value <= 0.5f)
            {
                dir = 1;
                x = House.Rooms[_houseIndex].WorldPositionX;
            }
            else
            {
                dir = -1;
                x = House.Rooms[_houseIndex].WorldPositionX + House.Rooms[_houseIndex].GetRoomLength();
            }

            var transform = gameObject.transform;
            transform.position = new Vector3(x, House.Rooms[_houseIndex].floor * HouseBuilder.FloorHeight, 1.5f);
            transform.parent = root;

            var foot = gameObject.AddComponent<EnemyBase>();
            foot.Direction = dir;
            foot.SetParams(EnemyTypes.FOOTPRINTS, _houseIndex, args);
            enemies.Add(foot);
            return foot;
        }

        return null;
    }

    public static void Init()
    {
        enemyTypes = new Dictionary<string, EnemyTypes>();
        enemyTypes["invalid"] = EnemyTypes.INVALID;
        enemyTypes["ghost"] = EnemyTypes.GHOST;
        enemyTypes["spider"] = EnemyTypes.SPIDER;
        enemyTypes["candles"] = EnemyTypes.CANDLES;
        enemyTypes["twin"] = EnemyTypes.TWIN;
        enemyTypes["bed"] = EnemyTypes.BED;
        enemyTypes["footprints"] = EnemyTypes.FOOTPRINTS;

        probability = new Dictionary<int, float>();
        probability[0] = 0.5625f;
        probability[1] = 0.95f;

        // The config values are percentages. A config value of 30 becomes 0.30. Parsing uses
        // World.invariantCultureInfo, so the decimal separator does not depend on the machine's locale.
        evilProbabilityBegin = Convert.ToSingle(World.settings["evilTwinProbabilityBegin"], World.invariantCultureInfo) / 100;
        evilProbabilityEnd = Convert.ToSingle(World.settings["evilTwinProbabilityEnd"], World.invariantCultureInfo) / 100;
        evilProbabilityCount = Convert.ToInt32(World.settings["evilTwinProbabilityCount"], World.invariantCultureInfo);
        // House.StartLevel sets enemyMoveSpeed between these two by the dream number.
        enemyMinMoveSpeed = Convert.ToSingle(World.settings["enemyMinMoveSpeed"], World.invariantCultureInfo);
        enemyMaxMoveSpeed = Convert.ToSingle(World.settings["enemyMaxMoveSpeed"], World.invariantCultureInfo);
    }

    public static void InitCurrentTwin()
    {
        // Restarts the evil-twin chance from the configured begin value.
        evilProbabilityCurrent = evilProbabilityBegin;
    }

    public static int GetIndexByHouse(int houseIndex)
    {
        // Rooms are checked in the order GetConnectedRooms returns them, and the first room
        // holding an enemy wins; -1 means none of them has one.
        var list = House.Rooms[houseIndex].GetConnectedRooms(true, false);
        foreach (var id in list)
        {
            var index = GetIndexById(id);
            if (index != -1) return index;
        }

        return -1;
    }

    public static int GetIndexById(int id)
    {
        // Returns a position in enemies, not an id; -1 when no enemy is in the room.
        for (int i = 0; i < enemies.Count; i++)
        {
            if (id == enemies[i].CurrentLocationID) return i;
        }

        return -1;
    }

    public static EnemyBase GetCloser(int houseIndex, float dist)
    {
        var list = new List<EnemyBase>();

        for (int i = 0; i < enemies.Count; i++)
        {
            // Entries whose GameObject has been destroyed compare equal to null and are skipped.
            if (enemies[i].gameObject != null)
            {
                var id = enemies[i].CurrentLocationID;
                // current is the enemy's distance from the left edge of its own room.
                var current = Mathf.Abs(enemies[i].XPos - House.Rooms[id].WorldPositionX);
                // An enemy qualifies if it is in the room left of houseIndex heading left within
                // the first dist fraction of that room, or in the room to the right heading right
                // within the last dist fraction. With room length 10 and dist 0.2, that is current
                // at most 2 or at least 8.
                if ((enemies[i].Direction == -1 && House.Rooms[houseIndex].left_room == id && current <= House.Rooms[id].GetRoomLength() * dist)
                    || (enemies[i].Direction == 1 && House.Rooms[houseIndex].right_room == id && current >= House.Rooms[id].GetRoomLength() - House.Rooms[id].GetRoomLength() * dist))
                {
                    list.Add(enemies[i]);
                }
            }
        }

        // Only the first match in list order is returned.
        if (list.Count == 0) return null;
        return list[0];
    }

    public static float GetPlayer()
    {
        // Starts at 0, so the result is the largest playerPos, or 0 when the list is empty or
        // every value is negative.
        var p = 0f;

        for (int i = 0; i < enemies.Count; i++)
        {
            if (p < enemies[i].playerPos) p = enemies[i].playerPos;
        }

        return p;
    }

    public static void OnPause()
    {
        for (int i = 0; i < enemies.Count; i++)
        {
            enemies[i].Pause(true);
        }
    }

    public static bool IsPlayerFollowing()
    {
        for (int i = 0; i < enemies.Count; i++)
        {
            if (enemies[i].behaviour == EnemyBase.Behaviours.BH_FOLLOW || enemies[i].behaviour == EnemyBase.Behaviours.BH_DIRECT_FOLLOW) return true;
        }

        return false;
    }

    public static void StartFearEye(Personage player)
    {
        World.logger.WriteLine("Run FEAR_EYE.");

        // Only one eye exists at a time; a call while fearEyeGO is set does nothing, not even a
        // change of chaseObj.
        if (fearEyeGO == null)
        {
            chaseObj = player;
            // The passed Personage becomes chaseObj and is hidden on the AI visibility layer while
            // the eye is shown; StopFearEye sets that layer back to 1.
            chaseObj.SetVisibility(Visibility.Layers.LAYER_AI, 0.0f);

            fearEyeGO = UnityEngine.Object.Instantiate(House.Models["fear_eye"], new Vector3(0f, 0f, fearEyeZ), Quaternion.AngleAxis(180, new Vector3(0, 1, 0))) as GameObject;
            fearEyeTransform = fearEyeGO.transform;
            fearEyeTransform.parent = root;

            fearEyeVisibility = fearEyeGO.AddComponent<Visibility>();
            fearEyeVisibility.Renderer = fearEyeGO.renderer;
            // Both the lost and find shaders are Transparent/Diffuse.
            fearEyeVisibility.lost = fearEyeVisibility.find = Shader.Find("Transparent/Diffuse");
            fearEyeVisibility.enableDeactivation = true;
            fearEyeVisibility.alpha = 1.0f;
            fearEyeVisibility.darkMultiplier = 0.0f;
            // visibility is kept as alpha times darkMultiplier, so with darkMultiplier at 0 the eye starts fully
            // faded.
            fearEyeVisibility.visibility = fearEyeVisibility.alpha * fearEyeVisibility.darkMultiplier;
            fearEyeVisibility.FadeTo(Visibility.Layers.LAYER_WORLD, 1.0f, 1.0f);

            var lightGO = new GameObject("lightPoint");
            var light = lightGO.AddComponent<Light>();
            light.type = LightType.Point;
            light.range = 4;
            // A green point light sits 0.3 above the eye and 1.5 toward -Z from it, starting dark;
            // LightFade brings it to 1 over a second.
            light.color = new Color(0f, 158f / 255, 72f / 255);
            light.intensity = 0.0f;
            light.shadows = LightShadows.Hard;
            light.shadowStrength = 0.7f;
            lightGO.transform.parent = fearEyeTransform;
            lightGO.transform.localPosition = new Vector3(0f, 0.3f, -1.5f);

            fearEyeLF = lightGO.AddComponent<LightFade>();
            fearEyeLF.FadeTo(1.0f, 1.0f);

            // The camera starts a random wander from the hero's room; StopFearEye moves it back
            // and sets HeroMovementEvent.
            World.gameCamera.StartRandomCameraWander(World.hero.CurrentLocationID, player);

            World.logger.WriteLine(player.gameObject.name.ToUpper() + " started to seek hero.");
        }
    }

    public static void StopFearEye()
    {
        World.logger.WriteLine("Stop FEAR_EYE.");

        if (fearEyeGO != null)
        {
            // The chaser is made visible again only if it and its GameObject still exist.
            if (chaseObj != null && chaseObj.gameObject != null) chaseObj.SetVisibility(Visibility.Layers.LAYER_AI, 1.0f);
            chaseObj = null;
            fearEyeVisibility.SetVisibility(Visibility.Layers.LAYER_WORLD, 0.0f);
            fearEyeLF.FadeTo(0f, 1.0f);
            World.gameCamera.MoveBack(0.5f, true);
            World.gameCamera.HeroMovementEvent = true;
            World.logger.WriteLine("FEAR EYE has stopped.");
        }
    }

    /// <summary>
    /// The hero hides from the enemy that searches the room: its fear eye stops.
    /// </summary>
    public static void StopFearEyeOf(EnemyBase enemy)
    {
        if (chaseObj == enemy) StopFearEye();
    }

    public static GameObject fearEyeGO;
    /// <summary>
    /// The number of names in EnemyTypes, INVALID and NONE included, which is 8.
    /// </summary>
    public static int enemyTypesLen = Enum.GetNames(typeof(EnemyTypes)).Length;
    public static Personage chaseObj;
    public static Transform fearEyeTransform;
    private static Visibility fearEyeVisibility;
    private static LightFade fearEyeLF;
    /// <summary>
    /// The z of the eye; enemies are placed at 1.55 and footprints at 1.5.
    /// </summary>
    public static float fearEyeZ = -0.05f;
    /// <summary>
    /// The parent transform for every object Create makes and for the fear eye.
    /// </summary>
    public static Transform root;
    public static Dictionary<string, EnemyTypes> enemyTypes;
    public static Dictionary<int, float> probability;
    /// <summary>
    /// Create appends to this list; list positions are what GetIndexById and GetIndexByHouse
    /// return.
    /// </summary>
    public static List<EnemyBase> enemies;
    public static float evilProbabilityBegin;
    /// <summary>
    /// Set from evilProbabilityBegin by InitCurrentTwin.
    /// </summary>
    public static float evilProbabilityCurrent;
    public static float evilProbabilityEnd;
    public static int evilProbabilityCount;
    public static float enemyMoveSpeed;
    public static float enemyMinMoveSpeed;
    public static float enemyMaxMoveSpeed;
}

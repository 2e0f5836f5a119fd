/*
 * Generates a random house as a list of rooms linked by doors and stairs, turns that list into
 * Unity scene objects, and saves or loads it as a text level. BuildHouse grows the list from room
 * 0 with a seeded System.Random: each candidate comes from CreateBuildRoom and must pass
 * CanPlaceRoom. It then closes random doors and picks the exit room, and ParseSource picks the
 * exit the same way for a loaded list. GetHouse must run after one of them: it assigns indoor
 * layers, builds each room's shell, furniture, stairs, doorways, lights and the exit door, then
 * adds roofs, outdoor walls and undersides from merged x-segments per floor. The static roots,
 * finalDoor and finalDoorRoom it fills are what SetAllLights, CreateClosedDoor and OpenFinalDoor
 * use later.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class HouseBuilder
{
    /// <summary>
    /// A point on a trace through the house. roomID indexes the room list and localX is the
    /// constructor's second argument, 0 by default. PathFinding.GetDynamicTracePoints returns lists
    /// of these, and SetFinalDoorRoom and AssignRoomLayers read only roomID.
    /// </summary>
    public struct RoomPoint
    {
        /// <summary>
        /// Index of room in the list.
        /// </summary>
        public int roomID;
        public float localX;

        public RoomPoint(int a_Index, float a_fStep = 0)
        {
            roomID = a_Index;
            localX = a_fStep;
        }
    }

    /// <summary>
    /// An x-interval [posX, endPosX] on one floor, used for roof, outdoor wall and underside
    /// pieces. Segments made from rooms start with both end flags false. SubtractSegment sets a
    /// flag on a side where a cutter was removed or touched. The flags then choose plain or attic
    /// walls and the digits in GetRoofName and GetBottomName.
    /// </summary>
    public struct RoomSegment
    {
        /// <summary>
        /// Index of the room this segment is from (if it is a wall).
        /// </summary>
        public int roomID;
        /// <summary>
        /// Floor or level (y) coordinate of the room the segment is from (if it is a wall).
        /// </summary>
        public int floor;
        /// <summary>
        /// Start of segment (2D, x coordinate).
        /// </summary>
        public float posX;
        /// <summary>
        /// End of segment (2D, x coordinate).
        /// </summary>
        public float endPosX;
        /// <summary>
        /// Whether the top part of the segment's ends is to be cleared (eg. for attic windows).
        /// </summary>
        public bool hasLeftSide;
        /// <summary>
        /// Whether the bottom part of the segment's ends is to be cleared (eg. for attic windows).
        /// </summary>
        public bool hasRightSide;

    }

    public struct RoomLeftDoor
    {
        public int aex; 
        public int aey;

    }

    /// <summary>
    /// Points at a stair slot in a parent room. The constructor sets every index other than parent
    /// to -1, so parentLadder must be given a real slot before GetStairsXPos is used.
    /// </summary>
    public struct RoomLadder
    {
        public int parent;
        public int parentLadder;
        public int afa;
        public int afb;

        public RoomLadder(int a_Parent)
        {
            parent = a_Parent;
            parentLadder = afa = afb = -1;
        }

        public float GetStairsXPos(List<Room> a_rooms)
        {
            return a_rooms[parent].GetStairsXPosByArrayID(parentLadder);
        }
    }

    /// <summary>
    /// UP, RIGHT, DOWN and LEFT carry the same values 0 to 3 as the placement types in
    /// CreateBuildRoom (0 above, 1 right, 2 below, 3 left). GetLadderDirection returns only UP,
    /// DOWN or NONE.
    /// </summary>
    public enum Direction
    {
        NONE = -1,
        UP = 0,
        RIGHT = 1,
        DOWN = 2,
        LEFT = 3
    }

    /// <summary>
    /// A candidate room from CreateBuildRoom before BuildHouse accepts it. Type is its side of the
    /// parent (0 above, 1 right, 2 below, 3 left), Size 0 is small and 1 large, and X is its world
    /// left edge. ParentLadder and NewLadder are the stair slots in the parent and the new room
    /// that a vertical link joins.
    /// </summary>
    private struct BuildRoom
    {
        public int Type;
        public int Size;
        public int Floor;
        public float X;
        public int ParentLadder;
        public int NewLadder;

        public BuildRoom(int a_Type, int a_Size, int a_Floor, float a_x, int a_HInx, int a_VInx)
        {
            Type = a_Type;
            Size = a_Size;
            Floor = a_Floor;
            X = a_x;
            ParentLadder = a_HInx;
            NewLadder = a_VInx;
        }
    }

    public const float adj = 30.0f;
    public const int adk = 2;
    public const int adl = 9;
    public const float adm = 3.0f;
    /// <summary>
    /// Wherever a width is chosen from a size, size 0 uses SmallRoomWidth (3) and size 1 uses
    /// LargeRoomWidth (6).
    /// </summary>
    public const float LargeRoomWidth = 6.0f;
    /// <summary>
    /// Floor n sits at y = n * FloorHeight, so floor 2 is at 5 and floor -1 at -2.5.
    /// </summary>
    public const float FloorHeight = 2.5f;
    public const float ࡔ = 0.0f;
    public const float SmallRoomWidth = 3.0f;
    private const float SmallPieceQuarters = 4.0f;
    private const float LargePieceQuarters = 8.0f;
    private const float QuartersPerUnit = 4.0f;
    /// <summary>
    /// Widest single roof or underside prefab, in quarters of SmallRoomWidth. Each quarter is 0.75,
    /// so 8 quarters make 6 units, one LargeRoomWidth, and that is why extra pieces step by
    /// LargeRoomWidth.
    /// </summary>
    private const float MaxPieceQuarters = 8.0f;
    public const float ࢵ = 1.0f;
    public const float adq = 0.5f;

    /// <summary>
    /// GetHouse points these at its groups. SetAllLights finds lights by name under them and
    /// CreateClosedDoor puts doors under doorsRoot, so both need GetHouse to have run.
    /// </summary>
    public static Transform lightsRoot;
    public static Transform lightDevicesOnRoot;
    public static Transform lightDevicesOffRoot;
    public static Transform doorsRoot;
    public static Transform interiorsRoot;
    public static Transform clocksRoot;
    public static Transform adt;
    public static Transform adu;
    public static Transform ࡎ;
    public static Transform ࠏ;

    /// <summary>
    /// The exit door currently in the scene: GetHouse creates the closed one, and OpenFinalDoor
    /// destroys it and keeps the open one here.
    /// </summary>
    private static GameObject finalDoor;

    /// <summary>
    /// Top floor + 1, written by GetHouse from GetFloorCount.
    /// </summary>
    public static int FloorsCount;
    /// <summary>
    /// Written by SetFinalDoorRoom. GetHouse and OpenFinalDoor both place the exit door in this
    /// room.
    /// </summary>
    public static int finalDoorRoom;
    /// <summary>
    /// A room reachable from room 0 in the house last set up (GetRandomReachableRoom).
    /// </summary>
    public static int randomReachableRoom;

    /// <summary>
    /// Created in BuildHouse and shared with CreateBuildRoom, so the room layout and the door
    /// closing both follow the seed. It must exist before CreateBuildRoom is called.
    /// </summary>
    public static System.Random systemRandom;

    /// <summary>
    /// Local x of each stair slot: two slots in a small room, three in a large one. CreateBuildRoom
    /// indexes these with a random slot so that vertically linked rooms share a stair x.
    /// </summary>
    public static float[] smallRoomStairsX = new float[] { 0.75f, 2.25f };
    public static float[] largeRoomStairsX = new float[] { 0.75f, 3.0f, 5.25f };

    /// <summary>
    /// Grows a house from room 0 until roomCount rooms exist or roomCount * 10 attempts have
    /// passed, so fewer rooms may come back. With roomCount 1 or less the loop never runs. An
    /// accepted room is linked in both directions, in itself and in its parent. After the loop,
    /// random doors are closed and SetFinalDoorRoom picks the exit room.
    /// </summary>
    public static List<Room> BuildHouse(int firstRoomType, int roomCount, int closedDoors, int seed)
    {
        List<Room> rooms = new List<Room>();

        // firstRoomType 1 starts with a small room (size 0) with interior s1; any other value
        // starts with a large room with interior b3.
        if (firstRoomType == 1)
        {
            rooms.Add(new Room(0, 0.0f, 0, "s1"));
        } else
        {
            rooms.Add(new Room(1, 0.0f, 0, "b3"));
        }

        rooms[0].stage = RoomCommon.Stages.FULL;

        int attempt = 1;
        int maxAttempts = roomCount * 10;
        // attempt is still 1 here, so the generator is seeded with seed + 1. The same seed gives
        // the same layout, as long as House.level and House.dreamNumber, which CreateBuildRoom
        // reads, are also the same.
        systemRandom = new System.Random(seed + attempt);

        while (rooms.Count < roomCount && attempt <= maxAttempts)
        {
            // The isolated list is rebuilt on every attempt, and parents are drawn from it first.
            // Picks are removed from this local copy, so the retry below cannot choose the same
            // room twice.
            List<int> isolated = GetIsolatedRooms(rooms);

            int parent; // parent to connect new room to
            if (isolated.Count > 0)
            {
                int pick = systemRandom.Next(0, isolated.Count);
                parent = isolated[pick];
                isolated.RemoveAt(pick);
            } else
            {
                // No isolated room is left, so any room can be the parent, room 0 included.
                parent = systemRandom.Next(0, rooms.Count);
            }

            HouseBuilder.BuildRoom candidate = CreateBuildRoom(rooms, parent);
            bool fits = false;

            // If the first candidate overlaps another room, one retry is made. It uses another
            // isolated room if any remain, otherwise a random parent from 1 up, so room 0 is never
            // used for the retry. With one room and nothing isolated there is no retry, and the
            // attempt is simply spent.
            if (CanPlaceRoom(rooms, candidate.X, candidate.Floor, candidate.Size))
            {
                fits = true;
            } else if (isolated.Count > 0) {
                int retryPick = systemRandom.Next(0, isolated.Count);
                parent = isolated[retryPick];
                isolated.RemoveAt(retryPick);
                candidate = CreateBuildRoom(rooms, parent);
                if (CanPlaceRoom(rooms, candidate.X, candidate.Floor, candidate.Size))
                {
                    fits = true;
                }
            } else if (rooms.Count >= 2)
            {
                parent = systemRandom.Next(1, rooms.Count);
                candidate = CreateBuildRoom(rooms, parent);
                if (CanPlaceRoom(rooms, candidate.X, candidate.Floor, candidate.Size))
                {
                    fits = true;
                }
            }

            if (fits)
            {
                #region ADD_ROOM
                float width;
                if (candidate.Size == 0)
                {
                    width = HouseBuilder.SmallRoomWidth;
                } else
                {
                    width = HouseBuilder.LargeRoomWidth;
                }

                // Bounds check on the whole room: a large room at X = 10 ends at 16 and is
                // dropped, while a small one at 12 ends at 15 and is kept. Floors must lie from -2
                // to 7. A dropped candidate still uses up its attempt.
                if (candidate.X >= -15.0f && (candidate.X + width) <= 15.0f && candidate.Floor >= -2 && candidate.Floor < 8)
                {
                    // Right after Add the new room's index is rooms.Count - 1, and every link
                    // below relies on that.
                    rooms.Add(new Room(candidate.Size, candidate.X, candidate.Floor, string.Empty));
                    // Type 0 puts the new room above: its lower slot NewLadder points down to the
                    // parent, and the parent's upper slot ParentLadder points up to it. Type 2
                    // mirrors this. Types 1 and 3 set the door links left_room and right_room
                    // instead.
                    switch (candidate.Type)
                    {
                        case 0:
                            rooms[rooms.Count - 1].lower_rooms[candidate.NewLadder] = parent;
                            rooms[parent].upper_rooms[candidate.ParentLadder] = rooms.Count - 1;
                            break;
                        case 1:
                            rooms[rooms.Count - 1].left_room = parent;
                            rooms[parent].right_room = rooms.Count - 1;
                            break;
                        case 2:
                            rooms[rooms.Count - 1].upper_rooms[candidate.NewLadder] = parent;
                            rooms[parent].lower_rooms[candidate.ParentLadder] = rooms.Count - 1;
                            break;
                        case 3:
                            rooms[rooms.Count - 1].right_room = parent;
                            rooms[parent].left_room = rooms.Count - 1;
                            break;
                        default:
                            break;
                    }
                }
                #endregion
            }

            // Counted for every attempt, placed or not, which keeps the loop within roomCount * 10
            // steps.
            attempt++;
        }

        #region CLOSE_OFF
        // Only rooms with a left neighbour (left_room != -1) are candidates for a closed door.
        // closedDoors is capped at the number of candidates, and each room can be picked at most
        // once because it is removed from the list after the pick.
        List<int> doorRooms = new List<int>();
        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].left_room != -1)
            {
                doorRooms.Add(i);
            }
        }
        if (closedDoors > doorRooms.Count)
        {
            closedDoors = doorRooms.Count;
        }
        for (int j = 0; j < closedDoors; j++)
        {
            int doorPick = systemRandom.Next(0, doorRooms.Count);
            int roomIndex = doorRooms[doorPick];
            rooms[roomIndex].IsLeftDoorOpen = false;
            // Besides closing the door, a closed-off room gets power_level 0.
            rooms[roomIndex].power_level = 0.0f;
            doorRooms.RemoveAt(doorPick);
        }
        #endregion
        // Called only after all rooms exist, because the floor-0 trace it reads depends on the
        // whole layout.
        SetFinalDoorRoom(rooms);

        return rooms;
    }

    /// <summary>
    /// Draws a random size and side for a room next to parent and works out its floor and left
    /// edge. It does not check overlap or bounds; BuildHouse does that. The draws come in a fixed
    /// order: size, side, then the two stair slots for a vertical link. Keeping that order keeps
    /// layouts reproducible from the seed.
    /// </summary>
    private static HouseBuilder.BuildRoom CreateBuildRoom(List<Room> rooms, int parent)
    {
        int floor = 0;
        int parentLadder = 0;
        int newLadder = 0;
        float position = 0.0f;

        int size;
        // Size 0 is chosen with probability 0.5, lowered to 0.3 when House.level is not 1 and
        // House.dreamNumber is 1.
        float smallChance = 0.5f;
        if (House.level != 1 && House.dreamNumber == 1)
        {
            smallChance = 0.3f;
        }
        if (systemRandom.NextDouble() <= smallChance)
        {
            size = 0;
        } else {
            size = 1;
        }

        int type; // 0: above, 1: right, 2: below, 3: left
        double roll = systemRandom.NextDouble();
        // Room 0 only gets side neighbours, left or right at 50/50. For other parents: a roll of
        // 0.9 and up goes above (10%), 0.8 to 0.9 below (10%), 0.4 to 0.8 right (40%), and under
        // 0.4 left (40%).
        if (parent == 0)
        {
            if (roll <= 0.5)
            {
                type = 1;
            } else { 
                type = 3;
            }
        } else { 
            if (roll >= 0.9)
            {
                type = 0;
            } else if (roll >= 0.8) {
                type = 2;
            } else if (roll >= 0.4) {
                type = 1;
            } else {
                type = 3;
            }
        }

        // The left edge is chosen so both stair slots share one world x: parent stair x minus new
        // stair x plus parent x. Example: a large parent at 0 with slot 1 (3.0) and a small new
        // room with slot 0 (0.75) give 2.25, and the new stair then lands at 2.25 + 0.75 = 3.0.
        if (type == 0 || type == 2)
        {
            if (rooms[parent].size == 0)
            {
                parentLadder = systemRandom.Next(0, 2);
                position = smallRoomStairsX[parentLadder];
            } else { 
                parentLadder = systemRandom.Next(0, 3);
                position = largeRoomStairsX[parentLadder];
            }
            
            if (size == 0)
            {
                newLadder = systemRandom.Next(0, 2);
                position -= smallRoomStairsX[newLadder];
            } else {
                newLadder = systemRandom.Next(0, 3);
                position -= largeRoomStairsX[newLadder];
            }
            
            position += rooms[parent].WorldPositionX;

            if (type == 0)
            {
                floor = rooms[parent].floor + 1;
            } else { 
                floor = rooms[parent].floor - 1;
            }
        } else if (type == 1) {
            // A right neighbour starts exactly where the parent ends, so CanPlaceRoom's edge
            // tolerance lets it fit.
            position = rooms[parent].WorldPositionX + rooms[parent].GetRoomLength();
            floor = rooms[parent].floor;
        } else if (type == 3) {
            // A left neighbour ends where the parent starts, so its left edge is the parent's x
            // minus its own width. A large room left of a room at 0 starts at -6.
            if (size == 0)
            {
                position = rooms[parent].WorldPositionX - SmallRoomWidth;
            } else { 
                position = rooms[parent].WorldPositionX - LargeRoomWidth;
            }
            floor = rooms[parent].floor;
        }

        return new BuildRoom(type, size, floor, position, parentLadder, newLadder);
    }

    /// <summary>
    /// Collects indices of rooms from 1 up whose GetConnectedRooms(false, true) list is empty. Room 0 is always
    /// skipped.
    /// </summary>
    private static List<int> GetIsolatedRooms(List<Room> rooms)
    {
        List<int> result = new List<int>();
        // Starting at 1 keeps room 0 out of the list, so it is never preferred as a parent.
        for (int i = 1; i < rooms.Count; i++)
        {
            if (rooms[i].GetConnectedRooms(false, true).Count == 0)
            {
                result.Add(i);
            }
        }
        return result;
    }

    /// <summary>
    /// Puts the exit door in the first room returned by PathFinding.GetDynamicTracePoints for floor 0, and stores its
    /// index in finalDoorRoom. The rest of the builder relies on finalDoorRoom being set.
    /// </summary>
    private static void SetFinalDoorRoom(List<Room> rooms)
    {
        List<RoomPoint> path = PathFinding.GetDynamicTracePoints(rooms, 0);
        // Indexes path[0], so the floor-0 trace must contain at least one room.
        finalDoorRoom = path[0].roomID;
        // The state is 0 here and becomes 1 in OpenFinalDoor.
        rooms[finalDoorRoom].final_door_state = 0;
    }

    /// <summary>
    /// Swaps the closed exit door for the open one, with a looping ambient sound. It needs
    /// finalDoor and finalDoorRoom from an earlier build.
    /// </summary>
    public static void OpenFinalDoor(List<Room> rooms)
    {
        GameObject.Destroy(finalDoor);
        // The open door is placed like the closed one in GetHouse: at the exit room's left edge
        // and floor height, under its interior root, on its layer.
        finalDoor = GameObject.Instantiate(Resources.Load("House/Entrance/out_door_open"), new UnityEngine.Vector3(rooms[finalDoorRoom].WorldPositionX, rooms[finalDoorRoom].floor * FloorHeight, 0.0f), World.identity) as GameObject;
        finalDoor.name = "final_door";
        finalDoor.transform.parent = rooms[finalDoorRoom].root;
        finalDoor.layer = rooms[finalDoorRoom].layer;

        AudioSource asComponent = finalDoor.AddComponent<AudioSource>();
        // Clip and volume come from the forest_crickets_hum entry of Sounds.continuousSounds,
        // which must exist.
        asComponent.clip = Sounds.continuousSounds["forest_crickets_hum"].audioClip;
        asComponent.volume = Sounds.continuousSounds["forest_crickets_hum"].volume;
        asComponent.loop = true;

        rooms[finalDoorRoom].final_door_state = 1;
    }

    /// <summary>
    /// A house of one large room at x 0 on floor 0, with no links and an empty interior name. It
    /// does not call SetFinalDoorRoom.
    /// </summary>
    public static List<Room> CreateSingleRoomHouse()
    {
        List<Room> rooms = new List<Room>();
        rooms.Add(new Room(1, 0.0f, 0, string.Empty));
        return rooms;
    }

    /// <summary>
    /// Builds the scene for rooms under a new House object and returns it. It needs finalDoorRoom
    /// from BuildHouse or ParseSource, and roof segments from the caller. It writes root, layer,
    /// lights, points and the light objects into each Room, and points the static root fields at
    /// the new groups.
    /// </summary>
    public static UnityEngine.GameObject GetHouse(List<Room> rooms, List<RoomSegment> roofSegments)
    {
        GameObject house = new GameObject("House");
        GameObject indoorWalls = new GameObject("IndoorWalls");
        GameObject floors = new GameObject("Floors");
        GameObject ceilings = new GameObject("Ceilings");
        GameObject interiors = new GameObject("Interiors");
        GameObject doorways = new GameObject("Doorways");
        GameObject doors = new GameObject("Doors");
        GameObject ladders = new GameObject("Ladders");
        GameObject atticsRoofs = new GameObject("AtticsRoofs");
        GameObject armour = new GameObject("Armour");
        GameObject lights = new GameObject("Lights");
        GameObject lightDevicesOn = new GameObject("LightDevicesOn");
        GameObject lightDevicesOff = new GameObject("LightDevicesOff");
        GameObject roofs = new GameObject("Roofs");
        GameObject outdoorWalls = new GameObject("OutdoorWalls");
        GameObject bottomFloors = new GameObject("BottomFloors");
        GameObject clocks = new GameObject("Clocks");

        // Only these six groups are kept in static fields for later lookups; the other groups are
        // reachable only through the returned house.
        lightsRoot = lights.transform;
        lightDevicesOnRoot = lightDevicesOn.transform;
        lightDevicesOffRoot = lightDevicesOff.transform;
        doorsRoot = doors.transform;
        interiorsRoot = interiors.transform;
        clocksRoot = clocks.transform;

        indoorWalls.transform.parent = house.transform;
        atticsRoofs.transform.parent = house.transform;
        floors.transform.parent = house.transform;
        ceilings.transform.parent = house.transform;
        ladders.transform.parent = house.transform;
        doorways.transform.parent = house.transform;
        armour.transform.parent = house.transform;
        roofs.transform.parent = house.transform;
        outdoorWalls.transform.parent = house.transform;
        bottomFloors.transform.parent = house.transform;
        interiorsRoot.parent = house.transform;
        doorsRoot.parent = house.transform;
        lightsRoot.parent = house.transform;
        lightDevicesOnRoot.parent = house.transform;
        lightDevicesOffRoot.parent = house.transform;
        clocksRoot.parent = house.transform;

        // Must come before the loop: walls, doors and lights read layer, and a ladder top or left
        // doorway reads the layer of the neighbouring room.
        AssignRoomLayers(rooms);
        // The floors of this house, 0 to the top (the hero's roof hum on the two top floors).
        FloorsCount = GetFloorCount(rooms);

        GameObject obj;

        #region room_and_object_building
        string root = "House/";
        for (int roomIndex = 0; roomIndex < rooms.Count; roomIndex++)
        {
            // Properties are looked up by room index and supply InteriorObjects, LightCount and
            // LightSources for the sections below.
            RoomCommon.Properties properties = RoomCommon.GetPropertiesByID(roomIndex);

            #region rooms
            // Walls, floor and ceiling all sit at the room's left edge and floor height, on the
            // room's layer, with shadow casting off. Their prefab names come from the Room.
            obj = GameObject.Instantiate(Resources.Load(root + "Room/" + rooms[roomIndex].GetWallName(false)), new Vector3(rooms[roomIndex].WorldPositionX, rooms[roomIndex].floor * FloorHeight, 0.0f), World.identity) as GameObject;
            obj.transform.parent = indoorWalls.transform;
            obj.layer = rooms[roomIndex].layer;
            obj.name = "walls_" + roomIndex.ToString(World.invariantCultureInfo);
            obj.renderer.castShadows = false;

            obj = GameObject.Instantiate(Resources.Load(root + "Room/" + rooms[roomIndex].GetFloorName(false)), new Vector3(rooms[roomIndex].WorldPositionX, rooms[roomIndex].floor * FloorHeight, 0.0f), World.identity) as GameObject;
            obj.transform.parent = floors.transform;
            obj.layer = rooms[roomIndex].layer;
            obj.name = "floor_" + roomIndex.ToString(World.invariantCultureInfo);
            obj.renderer.castShadows = false;

            obj = GameObject.Instantiate(Resources.Load(root + "Room/" + rooms[roomIndex].GetCeilingName(false)), new Vector3(rooms[roomIndex].WorldPositionX, rooms[roomIndex].floor * FloorHeight, 0.0f), World.identity) as GameObject;
            obj.transform.parent = ceilings.transform;
            obj.layer = rooms[roomIndex].layer;
            obj.name = "ceiling_" + roomIndex.ToString(World.invariantCultureInfo);
            obj.renderer.castShadows = false;
            #endregion

            #region interiors
            // Each room gets its own interior_N group. Furniture, selections and the exit door are
            // parented to it, so it has to exist before any of them.
            GameObject interior = new GameObject("interior_" + roomIndex.ToString(World.invariantCultureInfo));
            rooms[roomIndex].root = interior.transform;
            rooms[roomIndex].root.parent = interiorsRoot;

            // The interior name chooses poltergeist furniture. Some names get both a resting
            // (inactive) and a scare (active) variant, others only the scare variant. ub2 shifts
            // its piece 4.8 units right of the room's left edge.
            if (rooms[roomIndex].interior_name == "s1")
            {
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/sfurniture1_nofear1", false, true, 0.0f);
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/sfurniture1_fear1", true, true, 0.0f);
            } else if(rooms[roomIndex].interior_name == "s2") {
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/sfurniture2_nofear", false, true, 0.0f);
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/sfurniture2_fear", true, true, 0.0f);
            } else if(rooms[roomIndex].interior_name == "s3") {
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/sfurniture3_nofear", false, true, 0.0f);
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/sfurniture3_fear", true, true, 0.0f);
            } else if(rooms[roomIndex].interior_name == "b2") {
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/bfurniture2_fear", true, true, 0.0f);
            } else if(rooms[roomIndex].interior_name == "b5") {
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/bfurniture5_fear", true, true, 0.0f);
            } else if(rooms[roomIndex].interior_name == "us1") {
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/usfurniture1_fear", true, true, 0.0f);
            } else if(rooms[roomIndex].interior_name == "us2") {
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/usfurniture2_fear", true, true, 0.0f);
            } else if(rooms[roomIndex].interior_name == "ub1") {
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/ubfurniture1_nofear", false, true, 0.0f);
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/ubfurniture1_fear", true, true, 0.0f);
            }
            else if (rooms[roomIndex].interior_name == "ub2")
            {
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/ubfurniture2_whale_tale", true, true, 4.8f);
            } else if(rooms[roomIndex].interior_name == "ub3") {
                SpawnPoltergeistObject(rooms, roomIndex, root + "Furniture/ubfurniture3_fear", true, true, 0.0f);
            }

            // Rooms whose properties do not set IsReusable get their regular interior through CreateInterior. This
            // runs after root exists, because CreateInterior takes it as the parent.
            RoomCommon.Properties roomProperties = RoomCommon.GetPropertiesByID(roomIndex);
            if (!roomProperties.IsReusable)
            {
                rooms[roomIndex].CreateInterior(roomIndex, rooms[roomIndex].root);
            }
            #endregion

            #region selection_objects
            foreach (KeyValuePair<string, RoomCommon.InteriorObject> pair in properties.InteriorObjects)
            {
                Room.ActiveInteriorObject activeObject = rooms[roomIndex].interior_objects[pair.Key];

                // A selection highlight is created only once for each interior object.
                // ActiveInteriorObject is a struct, so the changed copy has to be written back
                // into interior_objects at the end.
                if (activeObject.instance == null)
                {
                    GameObject selection = GameObject.Instantiate(Resources.Load(root + "Selection/" + pair.Value.SelectionName), new Vector3(rooms[roomIndex].WorldPositionX, rooms[roomIndex].floor * FloorHeight, 0.0f), World.identity) as GameObject;
                    selection.transform.parent = rooms[roomIndex].root;
                    selection.name = pair.Key + "_selection_" + roomIndex.ToString(World.invariantCultureInfo);
                    Renderer selectionRenderer = selection.renderer;
                    selection.renderer.receiveShadows = selection.renderer.castShadows = false;
                    selectionRenderer.material.SetFloat("_Lightness", 0.25f);

                    Room.ActiveInteriorObject interiorObject = rooms[roomIndex].interior_objects[pair.Key];
                    interiorObject.visibility = selection.AddComponent<Visibility>();
                    interiorObject.visibility.Renderer = selectionRenderer;
                    interiorObject.visibility.lost = interiorObject.visibility.find = Shader.Find("Custom/Selection");
                    interiorObject.visibility.velocityFinal = 0.2f;
                    interiorObject.visibility.enableDeactivation = true;
                    interiorObject.visibility.alpha = 1.0f;
                    interiorObject.visibility.darkMultiplier = 0.0f;
                    interiorObject.visibility.visibility = interiorObject.visibility.alpha * interiorObject.visibility.darkMultiplier;
                    interiorObject.instance = selection;
                    interiorObject.instance.SetActive(false);

                    rooms[roomIndex].interior_objects[pair.Key] = interiorObject;
                }
            }
            #endregion

            #region ladders
            // Each filled upper slot gives a bottom piece on this room's layer and a top piece on
            // the upper room's layer, both at that slot's stair x. Only the lower room builds a
            // stair, so no stair is built twice.
            for (int ladder = 0; ladder < rooms[roomIndex].upper_rooms.Length; ladder++)
            {
                if (rooms[roomIndex].upper_rooms[ladder] != -1)
                {
                    obj = GameObject.Instantiate(Resources.Load(root + "Stairs/stair_bottom"), new Vector3(rooms[roomIndex].WorldPositionX + rooms[roomIndex].GetStairsXPosByArrayID(ladder), rooms[roomIndex].floor * FloorHeight, 0.0f), World.identity) as GameObject;
                    obj.transform.parent = ladders.transform;
                    obj.layer = rooms[roomIndex].layer;
                    obj.renderer.receiveShadows = false;

                    obj = GameObject.Instantiate(Resources.Load(root + "Stairs/stair_top"), new Vector3(rooms[roomIndex].WorldPositionX + rooms[roomIndex].GetStairsXPosByArrayID(ladder), rooms[roomIndex].floor * FloorHeight, 0.0f), World.identity) as GameObject;
                    obj.transform.parent = ladders.transform;
                    obj.layer = rooms[rooms[roomIndex].upper_rooms[ladder]].layer;
                    obj.renderer.receiveShadows = false;
                }
            }
            #endregion

            #region interior_level_connections
            // Only the room that owns the left-hand link builds the doorway pair, so a shared
            // opening is never built twice. The left half takes the layer of the left neighbour.
            if (rooms[roomIndex].left_room != -1)
            {
                obj = GameObject.Instantiate(Resources.Load(root + "Doors/" + rooms[roomIndex].GetDoorwayName() + "_right"), new Vector3(rooms[roomIndex].WorldPositionX, rooms[roomIndex].floor * FloorHeight, 0.0f), World.identity) as GameObject;
                obj.name = "right_doorway_" + roomIndex.ToString(World.invariantCultureInfo);
                obj.transform.parent = doorways.transform;
                obj.layer = rooms[roomIndex].layer;
                obj.renderer.castShadows = false;

                obj = GameObject.Instantiate(Resources.Load(root + "Doors/" + rooms[roomIndex].GetDoorwayName()+ "_left"), new Vector3(rooms[roomIndex].WorldPositionX, rooms[roomIndex].floor * FloorHeight, 0.0f), World.identity) as GameObject;
                obj.name = "left_doorway_" + roomIndex.ToString(World.invariantCultureInfo);
                obj.transform.parent = doorways.transform;
                obj.layer = rooms[rooms[roomIndex].left_room].layer;
                obj.renderer.castShadows = false;

                // Closed doors exist only where a doorway pair was just built, so the left_room
                // that CreateClosedDoor reads is never -1 here.
                if (!rooms[roomIndex].IsLeftDoorOpen)
                {
                    CreateClosedDoor(rooms, roomIndex);
                }
            }
            #endregion

            #region lights
            // Uses Unity's global random, not systemRandom, so the lights turned on differ between builds
            // of the same seed.
            if (UnityEngine.Random.value < rooms[roomIndex].light_probability)
            {
                rooms[roomIndex].LightState = Room.LightStates.ON;
            }

            // Both light device objects are always created, and only the renderer that matches
            // LightState stays enabled. SetAllLights later switches rooms by toggling these
            // renderers.
            rooms[roomIndex].light_off_object = GameObject.Instantiate(Resources.Load(root + "Furniture/" + rooms[roomIndex].GetLightName("off")), new Vector3(rooms[roomIndex].GetLightX(), rooms[roomIndex].floor * FloorHeight, 0.0f), World.identity) as GameObject;
            rooms[roomIndex].light_off_object.transform.parent = lightDevicesOffRoot;
            rooms[roomIndex].light_off_object.name = "light_off_" + roomIndex.ToString(World.invariantCultureInfo);
            rooms[roomIndex].light_off_object.layer = rooms[roomIndex].layer;
            rooms[roomIndex].light_off_object.renderer.receiveShadows = false;
            rooms[roomIndex].light_off_object.renderer.castShadows = true;
            if (rooms[roomIndex].LightState == Room.LightStates.ON)
            {
                rooms[roomIndex].light_off_object.renderer.enabled = false;
            }

            rooms[roomIndex].light_on_object = GameObject.Instantiate(Resources.Load(root + "Furniture/" + rooms[roomIndex].GetLightName("on")), new Vector3(rooms[roomIndex].GetLightX(), rooms[roomIndex].floor * FloorHeight, 0.0f), World.identity) as GameObject;
            rooms[roomIndex].light_on_object.transform.parent = lightDevicesOnRoot;
            rooms[roomIndex].light_on_object.name = "light_on_" + roomIndex.ToString(World.invariantCultureInfo);
            rooms[roomIndex].light_on_object.renderer.receiveShadows = rooms[roomIndex].light_on_object.renderer.castShadows = false;
            // OFF and BROKEN both hide the lit device, so a broken light looks switched off.
            if (rooms[roomIndex].LightState == Room.LightStates.OFF || rooms[roomIndex].LightState == Room.LightStates.BROKEN)
            {
                rooms[roomIndex].light_on_object.renderer.enabled = false;
            }

            // The group is named light_N because SetAllLights looks it up under lightsRoot by
            // exactly that name.
            GameObject lightGroup = new GameObject("light_" + roomIndex.ToString(World.invariantCultureInfo));
            Transform lightGroupTransform = lightGroup.transform;
            lightGroupTransform.parent = lightsRoot;
            
            // One Light and one sparks transform per light slot. The "on" prefab must contain
            // children named light1..lightN and sparks1..sparksN for N = properties.LightCount.
            rooms[roomIndex].lights = new Light[properties.LightCount];
            rooms[roomIndex].points = new Transform[properties.LightCount];

            for (int lightIndex = 0; lightIndex < properties.LightCount; lightIndex++)
            {
                Transform lightPoint = rooms[roomIndex].light_on_object.transform.Find("light" + (lightIndex + 1).ToString(World.invariantCultureInfo));
                Transform sparks = rooms[roomIndex].light_on_object.transform.Find("sparks" + (lightIndex + 1).ToString(World.invariantCultureInfo));
                lightPoint.gameObject.layer = rooms[roomIndex].layer;
                #region light_creation
                GameObject lightObject = new GameObject("light_" + roomIndex.ToString(World.invariantCultureInfo) + "_" + lightIndex.ToString(World.invariantCultureInfo));
                Transform lightTransform = lightObject.transform;
                // The world position is set before parenting, and Unity keeps a world position
                // when the parent changes, so the light stays on its point.
                lightTransform.position = lightPoint.position;
                lightTransform.parent = lightGroupTransform;

                Light light = lightObject.AddComponent<Light>();
                light.range = properties.LightSources[lightIndex].range;
                light.color = properties.LightSources[lightIndex].color;
                light.intensity = properties.LightSources[lightIndex].intensity;

                // A shadows string other than no, hard or soft leaves the Light's default shadow
                // setting.
                if (properties.LightSources[lightIndex].shadows == "no")
                {
                    light.shadows = LightShadows.None;
                } else if(properties.LightSources[lightIndex].shadows == "hard") {
                    light.shadows = LightShadows.Hard;
                } else if(properties.LightSources[lightIndex].shadows == "soft") {
                    light.shadows = LightShadows.Soft;
                }
                light.shadowStrength = 0.8f;
                light.renderMode = LightRenderMode.ForcePixel;

                // Unity's default culling mask includes every layer. The four indoor layer bits
                // are removed and the room's own layer is added back, so a light reaches its
                // room's indoor layer and all non-indoor layers. The & 31 keeps each shift within
                // a 32-bit mask.
                light.cullingMask -= 1 << (LayerMask.NameToLayer("Indoors0_0") & 31);
                light.cullingMask -= 1 << (LayerMask.NameToLayer("Indoors0_1") & 31);
                light.cullingMask -= 1 << (LayerMask.NameToLayer("Indoors1_0") & 31);
                light.cullingMask -= 1 << (LayerMask.NameToLayer("Indoors1_1") & 31);
                light.cullingMask += 1 << (rooms[roomIndex].layer & 31);
                if (rooms[roomIndex].LightState == Room.LightStates.OFF)
                {
                    light.enabled = false;
                }
                if (rooms[roomIndex].LightState == Room.LightStates.BROKEN)
                {
                    light.enabled = false;
                    // A broken light is created off with half intensity, for example 1.2 becomes
                    // 0.6, so switching it on later gives a dimmer light.
                    light.intensity = properties.LightSources[lightIndex].intensity / 2.0f;
                }
                rooms[roomIndex].lights[lightIndex] = light;
                // points holds the sparks transform for each light slot, in the same order as
                // lights.
                rooms[roomIndex].points[lightIndex] = sparks;
                #endregion
            }
            #endregion
        }
        #endregion

        #region doors
        // This is the closed exit door. OpenFinalDoor replaces it with the open version.
        finalDoor = GameObject.Instantiate(Resources.Load(root + "Entrance/out_door"), new Vector3(rooms[finalDoorRoom].WorldPositionX, rooms[finalDoorRoom].floor * FloorHeight, 0.0f), World.identity) as GameObject;
        finalDoor.name = "final_door";
        finalDoor.transform.parent = rooms[finalDoorRoom].root;
        finalDoor.layer = rooms[finalDoorRoom].layer;
        finalDoor.renderer.castShadows = false;
        #endregion

        #region rooftops
        for (int s = 0; s < roofSegments.Count; s++)
        {
            // Width in quarters of SmallRoomWidth, rounded to nearest: a 9-unit segment gives 9 /
            // 3 * 4 = 12, a 6-unit one gives 8. Up to 8 quarters, one roofN_ab prefab covers the
            // segment, placed at posX one floor up.
            int quarters = (int)(((roofSegments[s].endPosX - roofSegments[s].posX) / SmallRoomWidth) * 4.0f + 0.5f); // round
            if (quarters <= MaxPieceQuarters)
            {
                obj = GameObject.Instantiate(Resources.Load(root + "Roof/" + GetRoofName(roofSegments[s], quarters)), new Vector3(roofSegments[s].posX, (roofSegments[s].floor + 1) * FloorHeight, 0.0f), World.identity) as GameObject;
                obj.transform.parent = roofs.transform;
                obj.layer = LayerMask.NameToLayer("Roof");
                obj.renderer.receiveShadows = obj.renderer.castShadows = false;
            } else {
                // wide segment, gotta make it from multiple roofs
                RoomSegment firstPart = default(RoomSegment);

                // A wider segment becomes three kinds of piece: a first 8-quarter piece that keeps
                // the segment's left flag and always has its right flag set, middle roof8_00
                // pieces, and a last piece with its left flag set. Only the outer ends use the
                // segment's own flags.
                firstPart.hasLeftSide = roofSegments[s].hasLeftSide;
                firstPart.hasRightSide = true;
                obj = GameObject.Instantiate(Resources.Load(root + "Roof/" + GetRoofName(firstPart, MaxPieceQuarters)), new Vector3(roofSegments[s].posX, (roofSegments[s].floor + 1) * FloorHeight, 0.0f), World.identity) as GameObject;
                obj.transform.parent = roofs.transform;
                obj.layer = LayerMask.NameToLayer("Roof");
                obj.renderer.receiveShadows = obj.renderer.castShadows = false;

                // Example: 20 quarters (15 units) give 20 / 8 = 2.5, floored to 2, so one middle
                // piece and a last piece of 4. 16 quarters give 2 with remainder 0, so there is no
                // middle piece and the last piece has 8.
                int middleCount = Mathf.FloorToInt(quarters / MaxPieceQuarters) - 1;
                int lastQuarters = quarters % 8;
                if (lastQuarters == 0)
                {
                    middleCount--;
                    lastQuarters = 8;
                }

                int piece;
                for (piece = 1; piece <= middleCount; piece++)
                {
                    // Piece k starts k * 6 units right of posX, because 8 quarters are one
                    // LargeRoomWidth.
                    obj = GameObject.Instantiate(Resources.Load(root + "Roof/roof8_00"), new Vector3(roofSegments[s].posX + piece * LargeRoomWidth, (roofSegments[s].floor + 1) * FloorHeight, 0.0f), World.identity) as GameObject;
                    obj.transform.parent = roofs.transform;
                    obj.layer = LayerMask.NameToLayer("Roof");
                    obj.renderer.receiveShadows = obj.renderer.castShadows = false;
                }

                RoomSegment lastPart = default(RoomSegment);

                lastPart.floor = roofSegments[s].floor;
                lastPart.hasLeftSide = true;

                lastPart.hasRightSide = roofSegments[s].hasRightSide;

                // After the loop, piece is middleCount + 1, so the last piece follows the middle
                // ones. For 20 quarters it starts at posX + 12.
                obj = GameObject.Instantiate(Resources.Load(root + "Roof/" + GetRoofName(lastPart, lastQuarters)), new Vector3(roofSegments[s].posX + piece * LargeRoomWidth, (lastPart.floor + 1) * FloorHeight, 0.0f), World.identity) as GameObject;
                obj.transform.parent = roofs.transform;
                obj.layer = LayerMask.NameToLayer("Roof");
                obj.renderer.receiveShadows = obj.renderer.castShadows = false;
            }
        }
        #endregion

        #region outdoor_walls
        // There is one list per floor from 0 up, and each segment gets a wall piece at each end.
        // Rooms below floor 0 have no segments here.
        List<List<RoomSegment>> wallSegments = GetOutdoorWallSegments(rooms);
        for (int floor = 0; floor < wallSegments.Count; floor++)
        {
            List<RoomSegment> floorSegments = wallSegments[floor];
            for (int s = 0; s < floorSegments.Count; s++)
            {
                string wallName;
                // hasLeftSide is set where the outline meets an attic room, and then the attic
                // wall prefab is used on that end.
                if (!floorSegments[s].hasLeftSide)
                {
                    wallName = "wall_outdoor";
                } else {
                    wallName = "wall_attic_outdoor";
                }

                obj = GameObject.Instantiate(Resources.Load(root + "WallOutdoor/" + wallName), new Vector3(floorSegments[s].posX, floorSegments[s].floor * FloorHeight, 0.0f), World.identity) as GameObject;
                obj.transform.parent = outdoorWalls.transform;
                obj.layer = LayerMask.NameToLayer("Roof");
                obj.renderer.receiveShadows = obj.renderer.castShadows = false;
                if (wallName == "wall_attic_outdoor")
                {
                    // The attic prefab has a child of the same name, which is moved to the Roof
                    // layer along with its parent.
                    obj.transform.FindChild(wallName).gameObject.layer = LayerMask.NameToLayer("Roof");
                }

                if (!floorSegments[s].hasRightSide)
                {
                    wallName = "wall_outdoor";
                } else { 
                    wallName = "wall_attic_outdoor";
                }

                obj = GameObject.Instantiate(Resources.Load(root + "WallOutdoor/" + wallName), new Vector3(floorSegments[s].endPosX, floorSegments[s].floor * FloorHeight, 0.0f), World.identity) as GameObject;
                // The right end uses the same prefabs mirrored by an x scale of -1 and is placed
                // at endPosX instead of posX.
                obj.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
                obj.transform.parent = outdoorWalls.transform;
                obj.layer = LayerMask.NameToLayer("Roof");
                obj.renderer.receiveShadows = obj.renderer.castShadows = false;
                if (wallName == "wall_attic_outdoor")
                {
                    obj.transform.FindChild(wallName).gameObject.layer = LayerMask.NameToLayer("Roof");
                }
            }
        }
        #endregion

        #region bottom_floors
        // Underside pieces are split the same way as roofs. Only floors above 0 can have any,
        // because GetBottomSegments skips floor 0.
        List<RoomSegment> bottomSegments = GetBottomSegments(rooms);
        for (int s = 0; s < bottomSegments.Count; s++)
        {
            // Quarters are rounded as for roofs, but underside pieces sit at floor * FloorHeight,
            // while roofs use floor + 1.
            int quarters = (int)(((bottomSegments[s].endPosX - bottomSegments[s].posX) / SmallRoomWidth) * 4.0f + 0.5f); // round
            if (quarters <= MaxPieceQuarters)
            {
                obj = GameObject.Instantiate(Resources.Load(root + "Bottom/" + GetBottomName(bottomSegments[s], quarters)), new Vector3(bottomSegments[s].posX, bottomSegments[s].floor * FloorHeight, 0.0f), World.identity) as GameObject;
                obj.transform.parent = bottomFloors.transform;
                obj.renderer.receiveShadows = obj.renderer.castShadows = false;
            } else {
                RoomSegment firstPart = default(RoomSegment);

                firstPart.hasLeftSide = bottomSegments[s].hasLeftSide;
                firstPart.hasRightSide = true;
                // Split exactly like a wide roof, with bottomN_ab prefabs, and left on the layer
                // the prefab has rather than Roof.
                obj = GameObject.Instantiate(Resources.Load(root + "Bottom/" + GetBottomName(firstPart, MaxPieceQuarters)), new Vector3(bottomSegments[s].posX, bottomSegments[s].floor * FloorHeight, 0.0f), World.identity) as GameObject;
                obj.transform.parent = bottomFloors.transform;
                obj.renderer.receiveShadows = obj.renderer.castShadows = false;

                int middleCount = Mathf.FloorToInt(quarters / MaxPieceQuarters) - 1;
                int lastQuarters = quarters % 8;
                if (lastQuarters == 0)
                {
                    middleCount--;
                    lastQuarters = 8;
                }

                int piece;
                for (piece = 1; piece <= middleCount; piece++)
                {
                    obj = GameObject.Instantiate(Resources.Load(root + "Bottom/bottom8_00"), new Vector3(bottomSegments[s].posX + piece * LargeRoomWidth, bottomSegments[s].floor * FloorHeight, 0.0f), World.identity) as GameObject;
                    obj.transform.parent = bottomFloors.transform;
                    obj.renderer.receiveShadows = obj.renderer.castShadows = false;
                }

                RoomSegment lastPart = default(RoomSegment);

                lastPart.floor = bottomSegments[s].floor;
                lastPart.hasLeftSide = true;

                lastPart.hasRightSide = bottomSegments[s].hasRightSide;

                obj = GameObject.Instantiate(Resources.Load(root + "Bottom/" + GetBottomName(lastPart, lastQuarters)), new Vector3(bottomSegments[s].posX + piece * LargeRoomWidth, lastPart.floor * FloorHeight, 0.0f), World.identity) as GameObject;
                obj.transform.parent = bottomFloors.transform;
                obj.renderer.receiveShadows = obj.renderer.castShadows = false;
            }
        }
        #endregion

        return house;
    }

    /// <summary>
    /// Places both halves of a closed door, offset in z to 1.87. The left half takes the left
    /// neighbour's layer, so left_room must not be -1. Returns the left half.
    /// </summary>
    public static GameObject CreateClosedDoor(List<Room> rooms, int index)
    {
        GameObject door = GameObject.Instantiate(Resources.Load("House/Doors/" + rooms[index].GetDoorName() + "_right"), new Vector3(rooms[index].WorldPositionX, rooms[index].floor * FloorHeight, 1.87f), World.identity) as GameObject;
        door.name = "door_right_" + index.ToString(World.invariantCultureInfo);
        door.transform.parent = doorsRoot;
        door.layer = rooms[index].layer;
        door.renderer.castShadows = false;
        door = GameObject.Instantiate(Resources.Load("House/Doors/" + rooms[index].GetDoorName()+ "_left"), new Vector3(rooms[index].WorldPositionX, rooms[index].floor * FloorHeight, 1.87f), World.identity) as GameObject;
        door.name = "door_left_" + index.ToString(World.invariantCultureInfo);
        door.transform.parent = doorsRoot;
        door.layer = rooms[rooms[index].left_room].layer;
        door.renderer.castShadows = false;
        return door;
    }

    /// <summary>
    /// Creates a hidden furniture variant in the room. The active variant is stored as the scare
    /// object and the inactive one as its resting version. animated is stored in poltergeist.animated.
    /// </summary>
    private static void SpawnPoltergeistObject(List<Room> rooms, int index, string resource, bool active, bool animated = false, float offset = 0.0f)
    {
        // The offset moves only x, so a piece can stand away from the room's left edge while
        // keeping the floor height.
        GameObject obj = GameObject.Instantiate(Resources.Load(resource), new Vector3(rooms[index].WorldPositionX + offset, rooms[index].floor * FloorHeight, 0.0f), World.identity) as GameObject;
        Transform objTransform = obj.transform;
        objTransform.parent = rooms[index].root;
        obj.layer = rooms[index].layer;

        string roomName = rooms[index].interior_name;
        // The active variant becomes animated_object. For s1 it gets a dark red light of range 1
        // on its first child and keeps its default visibility. Every other active variant starts
        // at world visibility 0, and b2 also uses Unlit/Transparent as its find shader.
        if (active)
        {
            obj.name = "poltergeist_" + index.ToString(World.invariantCultureInfo) + "_active";
            rooms[index].poltergeist.animated_object = obj;
            rooms[index].poltergeist.animated_visibility = obj.AddComponent<Visibility>();
            rooms[index].poltergeist.animated_visibility.Renderer = obj.renderer;
            if (roomName == "s1")
            {
                GameObject child = objTransform.GetChild(0).gameObject;
                Light light = child.AddComponent<Light>();
                light.range = 1.0f;
                light.color = new Color(0.4627451f, 0.03137255f, 0.03137255f, 1);
            } else {
                rooms[index].poltergeist.animated_visibility.SetVisibility(Visibility.Layers.LAYER_WORLD, 0);
                if (roomName == "b2")
                {
                    rooms[index].poltergeist.animated_visibility.find = Shader.Find("Unlit/Transparent");
                }
            }
        } else {
            // The inactive variant becomes static_object, starts at world visibility 0, and is
            // allowed to deactivate itself.
            obj.name = "poltergeist_" + index.ToString(World.invariantCultureInfo) + "_inactive";
            rooms[index].poltergeist.static_object = obj;
            rooms[index].poltergeist.static_visibility = obj.AddComponent<Visibility>();
            rooms[index].poltergeist.static_visibility.Renderer = obj.renderer;
            rooms[index].poltergeist.static_visibility.enableDeactivation = true;
            rooms[index].poltergeist.static_visibility.SetVisibility(Visibility.Layers.LAYER_WORLD, 0);
        }
        // Both variants start deactivated. animated is written on every call, so the last call for
        // a room decides its value.
        obj.SetActive(false);
        rooms[index].poltergeist.animated = animated;
    }

    /// <summary>
    /// Returns false if the span [x, x + width] of a size 0 or size 1 room overlaps any room on the
    /// same floor, except ignoredRoom. Both ends are pulled in by 0.001 so rooms that only share an
    /// edge still fit. With a room at [0, 3], a small room at 3 gives start 3.001 and end 5.999,
    /// and none of the tests below is true.
    /// </summary>
    public static bool CanPlaceRoom(List<Room> rooms, float x, int floor, int size, int ignoredRoom = -1)
    {
        float start = x + 0.001f;
        float end;
        
        if (size == 0)
        {
            end = x + SmallRoomWidth - 0.001f;
        } else {
            end = x + LargeRoomWidth - 0.001f;
        }

        for (int i = 0; i < rooms.Count; i++)
        {
            if (i != ignoredRoom && rooms[i].floor == floor)
            {
                float left = rooms[i].WorldPositionX;
                float right = rooms[i].WorldPositionX + rooms[i].GetRoomLength();

                // The tests are: the other room's left edge lies inside the new span, its right
                // edge lies inside, or it covers the whole new span.
                if ((left >= start && left <= end) || ((right < end && right > start) || (left <= start && right >= end)))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns {left x, bottom y, right x, top y} over all rooms, with top one FloorHeight above
    /// the highest floor's y. It needs at least one room. Example: a room at [0, 6] on floor 0 and
    /// one at [-3, 0] on floor 1 give {-3, 0, 6, 5}.
    /// </summary>
    public static float[] GetHouseBounds(List<Room> rooms)
    {
        float[] bounds = new float[4];
        bounds[0] = rooms[0].WorldPositionX;
        bounds[1] = rooms[0].floor * FloorHeight;
        bounds[2] = rooms[0].WorldPositionX + rooms[0].GetRoomLength();
        bounds[3] = rooms[0].floor * FloorHeight + FloorHeight;
        for (int i = 1; i < rooms.Count; i++)
        {
            if (rooms[i].WorldPositionX < bounds[0])
            {
                bounds[0] = rooms[i].WorldPositionX;
            }
            if (rooms[i].floor * FloorHeight < bounds[1])
            {
                bounds[1] = rooms[i].floor * FloorHeight;
            }
            if (rooms[i].WorldPositionX + rooms[i].GetRoomLength() > bounds[2])
            {
                bounds[2] = rooms[i].WorldPositionX + rooms[i].GetRoomLength();
            }
            if (rooms[i].floor * FloorHeight + FloorHeight > bounds[3])
            {
                bounds[3] = rooms[i].floor * FloorHeight + FloorHeight;
            }
        }
        return bounds;
    }

    /// <summary>
    /// Removes every cutter interval from the segments and returns a new list. Because the segments
    /// are structs, the input list's entries are not changed. A segment is replaced by the pieces
    /// of the first cutter that changes it, and the same index is then examined again, so each
    /// piece is checked against all cutters. A fully covered segment disappears.
    /// </summary>
    public static List<RoomSegment> SubstractFromAInSegments(List<RoomSegment> segments, List<RoomSegment> cutters, bool clearEnds = true)
    {
        List<RoomSegment> result = new List<RoomSegment>(segments);
        for (int i = 0; i < result.Count; i++) 
        {
            for (int j = 0; j < cutters.Count; j++)
            {
                List<RoomSegment> parts = SubtractSegment(result[i], cutters[j], clearEnds);

                if (parts.Count == 1)
                {
                    // A single piece equal to the segment means nothing changed. Touching already
                    // counts in SubtractSegment, so without this check a cutter that only touches
                    // would be applied again forever.
                    if (parts[0].posX == result[i].posX && parts[0].endPosX == result[i].endPosX && parts[0].hasLeftSide == result[i].hasLeftSide && parts[0].hasRightSide == result[i].hasRightSide)
                    {
                        continue;
                    }
                }

                // Stepping i back and breaking makes the outer loop resume at the first new piece,
                // with j starting again at 0.
                result.RemoveAt(i);
                result.InsertRange(i, parts);
                i--;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Cuts cutter out of segment when they touch, and shared endpoints count. A cutter inside
    /// leaves two pieces, one over the left part leaves the right rest, one over the right part
    /// leaves the left rest, and one covering everything leaves nothing. Sides made by the cut take
    /// clearEnds; other sides keep the segment's flags.
    /// </summary>
    private static List<RoomSegment> SubtractSegment(RoomSegment segment, RoomSegment cutter, bool clearEnds = true)
    {
        List<RoomSegment> result = new List<RoomSegment>();

        if (SegmentsTouch(segment, cutter))
        {
            //b:full
            if (segment.posX < cutter.posX && cutter.endPosX < segment.endPosX)
            {
                RoomSegment left;
                left = default(RoomSegment);
                left.posX = segment.posX;
                left.endPosX = cutter.posX;
                left.hasLeftSide = segment.hasLeftSide;
                left.hasRightSide = clearEnds;
                left.floor = segment.floor;
                result.Add(left);

                RoomSegment right;
                right = default(RoomSegment);
                right.posX = cutter.endPosX;
                right.endPosX = segment.endPosX;
                right.hasLeftSide = clearEnds;
                right.hasRightSide = segment.hasRightSide;
                right.floor = segment.floor;
                result.Add(right);
            } else if(cutter.posX <= segment.posX && cutter.endPosX < segment.endPosX) {
            //b:top only
                RoomSegment rightOnly;
                rightOnly = default(RoomSegment);
                rightOnly.posX = cutter.endPosX;
                rightOnly.endPosX = segment.endPosX;
                rightOnly.hasLeftSide = clearEnds;
                rightOnly.hasRightSide = segment.hasRightSide;
                rightOnly.floor = segment.floor;
                result.Add(rightOnly);
            } else if(segment.posX < cutter.posX && segment.endPosX <= cutter.endPosX) {
            //b:bot only
                RoomSegment leftOnly;
                leftOnly = default(RoomSegment);
                leftOnly.posX = segment.posX;
                leftOnly.endPosX = cutter.posX;
                leftOnly.hasLeftSide = segment.hasLeftSide;
                leftOnly.hasRightSide = clearEnds;
                leftOnly.floor = segment.floor;
                result.Add(leftOnly);
            }
        } else { 
            result.Add(segment);
        }
        return result;
    }

    /// <summary>
    /// Joins touching segments in place in the given list and returns that same list. After each
    /// merge the joined span replaces i, j is removed and i steps back by one. So [0, 3], [3, 9],
    /// [9, 12] become [0, 9], [9, 12] and then [0, 12]. Merged spans take i's floor and have both
    /// end flags false.
    /// </summary>
    private static List<RoomSegment> MergeSegments(List<RoomSegment> segments)
    {
        for (int i = 0; i < segments.Count; i++)
        {
            for (int j = 0; j < segments.Count; j++)
            {
                if (i == j)
                {
                    continue;
                }
                if (SegmentsTouch(segments[i], segments[j]))
                {
                    RoomSegment merged;
                    merged = default(RoomSegment);
                    merged.floor = segments[i].floor;
                    if (segments[i].posX < segments[j].posX)
                    {
                        merged.posX = segments[i].posX;
                    } else {
                        merged.posX = segments[j].posX;
                    }
                    if (segments[i].endPosX < segments[j].endPosX)
                    {
                        merged.endPosX = segments[j].endPosX;
                    } else {
                        merged.endPosX = segments[i].endPosX;
                    }
                    merged.hasLeftSide = false;
                    merged.hasRightSide = false;
                    segments[i] = merged;
                    segments.RemoveAt(j);
                    i--;
                    break;
                }
            }
        }
        return segments;
    }

    private static bool SegmentsTouch(RoomSegment first, RoomSegment second)
    {
        // Closed test: [0, 3] and [3, 6] touch because they share 3.
        return first.endPosX >= second.posX && second.endPosX >= first.posX;
    }

    private static bool SegmentsOverlap(RoomSegment first, RoomSegment second)
    {
        // Open test: [0, 3] and [3, 6] do not overlap, while [0, 3] and [2, 6] do.
        return first.endPosX > second.posX && second.endPosX > first.posX;
    }

    /// <summary>
    /// One unmerged segment per room on the floor, with roomID set and both end flags false.
    /// </summary>
    private static List<RoomSegment> GetFloorSegments(List<Room> rooms, int floor)
    {
        List<RoomSegment> result = new List<RoomSegment>();
        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].floor == floor)
            {
                RoomSegment segment;
                segment = default(RoomSegment);
                segment.roomID = i;
                segment.posX = rooms[i].WorldPositionX;
                segment.endPosX = rooms[i].WorldPositionX + rooms[i].GetRoomLength();
                segment.hasLeftSide = segment.hasRightSide = false;
                result.Add(segment);
            }
        }
        return result;
    }

    /// <summary>
    /// Merged room spans of any single floor, including floors below 0, which the per-floor lists
    /// skip.
    /// </summary>
    public static List<RoomSegment> CreateFromRooms(List<Room> rooms, int floor)
    {
        List<RoomSegment> segments = GetFloorSegments(rooms, floor);
        segments = MergeSegments(segments);
        return segments;
    }

    public static List<int> GetRoomsOnFloor(List<Room> rooms, int floor)
    {
        List<int> result = new List<int>();
        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].floor == floor)
            {
                result.Add(i);
            }
        }
        return result;
    }

    /// <summary>
    /// Room spans grouped by floor, with the list index equal to the floor, for floors 0 to the
    /// top. Rooms below floor 0 are skipped, so underground floors get no roof, wall or underside
    /// pieces. A floor with no rooms keeps an empty list.
    /// </summary>
    private static List<List<RoomSegment>> GetSegmentsByFloor(List<Room> rooms)
    {
        List<List<RoomSegment>> result = new List<List<RoomSegment>>();
        int floorCount = GetFloorCount(rooms);

        for (int i = 0; i < floorCount; i++)
        {
            result.Add(new List<RoomSegment>());
        }
        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].floor < 0)
            {
                continue;
            }

            RoomSegment segment;
            segment = default(RoomSegment);
            segment.roomID = i;
            segment.posX = rooms[i].WorldPositionX;
            segment.endPosX = rooms[i].WorldPositionX + rooms[i].GetRoomLength();
            segment.hasLeftSide = segment.hasRightSide = false;
            segment.floor = rooms[i].floor;
            result[rooms[i].floor].Add(segment);
        }
        return result;
    }

    public static List<List<RoomSegment>> GetMergedSegmentsByFloor(List<Room> rooms)
    {
        List<List<RoomSegment>> result = GetSegmentsByFloor(rooms);
        for (int i = 0; i < result.Count; i++)
        {
            result[i] = MergeSegments(result[i]);
        }
        return result;
    }

    /// <summary>
    /// For each floor, the merged outline minus attic spans with clearEnds true. So an outer end
    /// that meets an attic gets the attic wall in GetHouse. The attic and floor lists both have one
    /// entry per floor from 0 up, so the indices match.
    /// </summary>
    public static List<List<RoomSegment>> GetOutdoorWallSegments(List<Room> rooms)
    {
        List<List<RoomSegment>> floors = GetMergedSegmentsByFloor(rooms);
        List<List<RoomSegment>> attics = GetAtticSegments(rooms);

        for (int i = 0; i < attics.Count; i++)
        {
            floors[i] = SubstractFromAInSegments(floors[i], attics[i]);
        }
        return floors;
    }

    /// <summary>
    /// A roof goes where a floor has nothing above it: each floor's outline minus the next floor's
    /// outline, then minus attic rooms with clearEnds false. Example: floor 0 [0, 12] and floor 1
    /// [3, 9] give roofs [0, 3] and [9, 12] at floor 0 and [3, 9] at floor 1. Each segment keeps
    /// its floor for its height.
    /// </summary>
    public static List<RoomSegment> GetRoofSegments(List<Room> rooms)
    {
        List<List<RoomSegment>> floors = GetMergedSegmentsByFloor(rooms);
        
        for (int i = 0; i < floors.Count - 1; i++)
        {
            floors[i] = SubstractFromAInSegments(floors[i], floors[i + 1]);
        }
        List<List<RoomSegment>> attics = GetAtticSegments(rooms);

        for (int j = 0; j < attics.Count; j++)
        {
            floors[j] = SubstractFromAInSegments(floors[j], attics[j], false);
        }

        List<RoomSegment> result = new List<RoomSegment>();
        for (int k = 0; k < floors.Count; k++)
        {
            result.AddRange(floors[k]);
        }
        return result;
    }

    /// <summary>
    /// Attic rooms grouped by floor. An end flag is true when another room on that floor touches
    /// that side exactly, found by geometry through GetLeftAdjacentRoom and GetRightAdjacentRoom,
    /// whether or not a door links the two rooms.
    /// </summary>
    private static List<List<RoomSegment>> GetAtticSegments(List<Room> rooms)
    {
        List<List<RoomSegment>> result = new List<List<RoomSegment>>();
        int floorCount = HouseBuilder.GetFloorCount(rooms);

        for (int i = 0; i < floorCount; i++)
        {
            result.Add(new List<RoomSegment>());
        }
        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].attic)
            {
                RoomSegment segment;
                segment = default(RoomSegment);
                segment.posX = rooms[i].WorldPositionX;
                segment.endPosX = rooms[i].WorldPositionX + rooms[i].GetRoomLength();
                segment.floor = rooms[i].floor;
                if (HouseBuilder.GetLeftAdjacentRoom(rooms, i) != -1)
                {
                    segment.hasLeftSide = true;
                } else {
                    segment.hasLeftSide = false;
                }
                if (HouseBuilder.GetRightAdjacentRoom(rooms, i) != -1)
                {
                    segment.hasRightSide = true;
                } else { 
                    segment.hasRightSide = false;
                }
                result[rooms[i].floor].Add(segment);
            }
        }

        return result;
    }

    /// <summary>
    /// Underside pieces go where a floor sticks out over empty space: floor i's outline minus the
    /// outdoor wall segments of floor i - 1. Example: floor 0 [0, 6] and floor 1 [-3, 6] give one
    /// piece [-3, 0] whose right flag is set by the cut.
    /// </summary>
    public static List<RoomSegment> GetBottomSegments(List<Room> rooms)
    {
        List<List<RoomSegment>> floors = GetMergedSegmentsByFloor(rooms);
        List<List<RoomSegment>> walls = GetOutdoorWallSegments(rooms);

        for (int i = floors.Count - 1; i > 0; i--)
        {
            floors[i] = SubstractFromAInSegments(floors[i], walls[i - 1]);
        }

        List<RoomSegment> result = new List<RoomSegment>();
        for (int j = 1; j < floors.Count; j++)
        {
            result.AddRange(floors[j]);
        }
        return result;
    }

    /// <summary>
    /// Builds prefab names such as "roof8_01". A digit 0 means the end flag is set. quarters is
    /// formatted with World.invariantCultureInfo.
    /// </summary>
    private static string GetRoofName(RoomSegment segment, float quarters)
    {
        string name = "roof";
        name = name + quarters.ToString(World.invariantCultureInfo) + "_";
        if (segment.hasLeftSide)
        {
            name += "0";
        } else {
            name += "1";
        }
        if (segment.hasRightSide)
        {
            name += "0";
        } else { 
            name += "1";
        }
        return name;
    }

    private static string GetBottomName(RoomSegment segment, float quarters)
    {
        // Same scheme as GetRoofName with a bottom prefix, so an 8-quarter segment with only its
        // right flag set gives bottom8_10.
        string name = "bottom";
        name = name + quarters.ToString(World.invariantCultureInfo) + "_";
        if (segment.hasLeftSide)
        {
            name += "0";
        } else {
            name += "1";
        }
        if (segment.hasRightSide)
        {
            name += "0";
        } else {
            name += "1";
        } 
        return name;
    }

    /// <summary>
    /// Highest floor + 1, counted from floor 0 even if no room is there. Floors -1, 0 and 2 give 3,
    /// and underground floors never raise it.
    /// </summary>
    public static int GetFloorCount(List<Room> rooms)
    {
        int top = 0;
        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].floor > top)
            {
                top = rooms[i].floor;
            }
        }

        return top + 1;
    }

    /// <summary>
    /// Depth of the lowest floor as a positive number: a lowest floor of -2 gives 2, and no rooms
    /// below 0 gives 0.
    /// </summary>
    public static int GetUndergroundFloorCount(List<Room> rooms)
    {
        int lowest = 0;
        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].floor < lowest)
            {
                lowest = rooms[i].floor;
            }
        }
        return -lowest;
    }

    /// <summary>
    /// Breadth-first search over doors and ladders. Afterwards marked is false for every room that can
    /// be reached from start and true for all others.
    /// </summary>
    public static void FindReachableRooms(List<Room> rooms, int start)
    {
        int i;
        for (i = 0; i < rooms.Count; i++)
        {
            rooms[i].marked = true;
        }

        Queue<PathFinding.PathRoom> queue = new Queue<PathFinding.PathRoom>();
        PathFinding.PathRoom first;

        // leaf holds the room a step came from, and -2 marks the start.
        first.root = start;
        first.leaf = -2;
        queue.Enqueue(first);

        while (queue.Count != 0)
        {
            PathFinding.PathRoom current = queue.Dequeue();
            // Clearing marked on each visit is what the link checks below test, so rooms already
            // visited are not queued from later rooms.
            rooms[current.root].marked = false;
            PathFinding.PathRoom next;
            next.root = -1;
            next.leaf = current.root;

            next.root = rooms[current.root].left_room;
            if (next.root != -1 && rooms[next.root].marked)
            {
                queue.Enqueue(next);
            }

            next.root = rooms[current.root].right_room;
            if (next.root != -1 && rooms[next.root].marked)
            {
                queue.Enqueue(next);
            }

            for (int up = 0; up < rooms[current.root].upper_rooms.Length; up++)
            {
                next.root = rooms[current.root].upper_rooms[up];
                if (next.root != -1 && rooms[next.root].marked)
                {
                    queue.Enqueue(next);
                }
            }

            for (int down = 0; down < rooms[current.root].lower_rooms.Length; down++)
            {
                next.root = rooms[current.root].lower_rooms[down];
                if (next.root != -1 && rooms[next.root].marked)
                {
                    queue.Enqueue(next);
                }
            }
        }
    }

    /// <summary>
    /// Runs FindReachableRooms from room 0, then scans all rooms from a random index, wrapping
    /// around, and returns the first reachable one. With 5 rooms and offset 3 the order is 3, 4, 0,
    /// 1, 2. Room 0 reaches itself, so for a non-empty list the result is never -1. It uses Unity's
    /// random, not systemRandom, and leaves marked set in every room.
    /// </summary>
    public static int GetRandomReachableRoom(List<Room> rooms)
    {
        HouseBuilder.FindReachableRooms(rooms, 0);
        int offset = UnityEngine.Random.Range(0, rooms.Count);

        for (int i = 0; i < rooms.Count; i++)
        {
            if (! rooms[(offset + i) % rooms.Count].marked)
            {
                return ((offset + i) % rooms.Count);
            }
        }
        return -1;
    }

    /// <summary>
    /// Finds a neighbour by geometry, not by links: the first room on the same floor whose right
    /// edge equals this room's x exactly. Edges built from the widths 3 and 6 meet exactly; a large
    /// room at -6 ends at 0.
    /// </summary>
    public static int GetLeftAdjacentRoom(List<Room> rooms, int index)
    {
        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].floor == rooms[index].floor && rooms[i].WorldPositionX + rooms[i].GetRoomLength() == rooms[index].WorldPositionX)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The mirror of GetLeftAdjacentRoom: the first room on the same floor whose left edge equals
    /// this room's right edge exactly.
    /// </summary>
    public static int GetRightAdjacentRoom(List<Room> rooms, int index)
    {
        for (int i = 0; i < rooms.Count; i++)
        {
            if (rooms[i].floor == rooms[index].floor && rooms[index].WorldPositionX + rooms[index].GetRoomLength() == rooms[i].WorldPositionX)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The first room above index by its stairs, or -1.
    /// </summary>
    public static int GetUpRoom(List<Room> rooms, int index)
    {
        for (int i = 0; i < rooms[index].upper_rooms.Length; i++)
        {
            if (rooms[index].upper_rooms[i] != -1)
            {
                return rooms[index].upper_rooms[i];
            }
        }
        return -1;
    }

    /// <summary>
    /// The first room below index by its stairs, or -1.
    /// </summary>
    public static int GetDownRoom(List<Room> rooms, int index)
    {
        for (int i = 0; i < rooms[index].lower_rooms.Length; i++)
        {
            if (rooms[index].lower_rooms[i] != -1)
            {
                return rooms[index].lower_rooms[i];
            }
        }
        return -1;
    }

    /// <summary>
    /// Follows only the left links, then the right links from where that chain ended, to find to on
    /// the same row of doors.
    /// </summary>
    public static bool AreConnectedByDoors(List<Room> rooms, int from, int to)
    {
        if (from == to)
        {
            return true;
        }

        // Walking left first reaches the row's leftmost room, so the right walk then covers the
        // whole row. A to on another floor or beyond a -1 link gives false.
        int current = from;
        while (rooms[current].left_room != -1)
        {
            current = rooms[current].left_room;
            if (current == to)
            {
                return true;
            }
        }
        while (rooms[current].right_room != -1)
        {
            current = rooms[current].right_room;
            if (current == to)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns UP if toRoom is linked through an upper slot whose stair world x is within tolerance
    /// of x, and DOWN in the same way for a lower slot; otherwise NONE. Only the first slot that
    /// links to toRoom is checked on each side. Example: toRoom on upper slot 1 of a large room at
    /// 0 has its stair at 3.0, so x = 3.2 with tolerance 0.25 gives UP and tolerance 0.1 gives
    /// NONE.
    /// </summary>
    public static HouseBuilder.Direction GetLadderDirection(List<Room> rooms, int fromRoom, float x, int toRoom, float tolerance)
    {
        if (fromRoom == toRoom)
        {
            return HouseBuilder.Direction.NONE;
        }

        for (int i = 0; i < rooms[fromRoom].upper_rooms.Length; i++)
        {
            if (rooms[fromRoom].upper_rooms[i] == toRoom)
            {
                float upDistance = Mathf.Abs(rooms[fromRoom].WorldPositionX + rooms[fromRoom].GetStairsXPosByArrayID(i) - x);

                if (upDistance <= tolerance)
                {
                    return HouseBuilder.Direction.UP;
                }
                break;
            }
        }

        for (int j = 0; j < rooms[fromRoom].lower_rooms.Length; j++)
        {
            if (rooms[fromRoom].lower_rooms[j] == toRoom)
            {
                float downDistance = Mathf.Abs(rooms[fromRoom].WorldPositionX + rooms[fromRoom].GetStairsXPosByArrayID(j) - x);
                
                if (downDistance <= tolerance)
                {
                    return HouseBuilder.Direction.DOWN;
                }
                break;
            }
        }
        return HouseBuilder.Direction.NONE;
    }

    /// <summary>
    /// Switches all room lights together. It needs the objects created by GetHouse and finds them by name.
    /// </summary>
    public static void SetAllLights(List<Room> rooms, bool on)
    {
        for (int i = 0; i < rooms.Count; i++)
        {
            if (on)
            {
                Transform group = lightsRoot.Find("light_" + i.ToString(World.invariantCultureInfo));
                foreach (Transform child in group)
                {
                    child.light.enabled = true;
                }
                lightDevicesOnRoot.Find("light_on_" + i.ToString(World.invariantCultureInfo)).renderer.enabled = true;
                lightDevicesOffRoot.Find("light_off_" + i.ToString(World.invariantCultureInfo)).renderer.enabled = false;
                // LightState becomes ON or OFF even for rooms that were BROKEN. A broken light
                // switched on keeps the half intensity it was created with.
                rooms[i].LightState = Room.LightStates.ON;
            } else {
                Transform group = lightsRoot.Find("light_" + i.ToString(World.invariantCultureInfo));
                foreach (Transform child in group)
                {
                    child.light.enabled = false;
                }
                lightDevicesOnRoot.Find("light_on_" + i.ToString(World.invariantCultureInfo)).renderer.enabled = false;
                lightDevicesOffRoot.Find("light_off_" + i.ToString(World.invariantCultureInfo)).renderer.enabled = true;
                rooms[i].LightState = Room.LightStates.OFF;
            }
        }
    }

    public static bool SaveHouse(ref List<Room> rooms, string fileName)
    {
        string filePath = string.Empty;
        string directory = string.Empty;

        directory = Application.dataPath + "/Levels/";

        try
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            filePath = directory + fileName + ".txt";
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
                World.logger.WriteLine("File '" + fileName + "' will be rewritten.", false);
            }

            StreamWriter writer = File.CreateText(filePath);
            string line = string.Empty;

            foreach (KeyValuePair<string, string> pair in House.levelVariables)
            {
                line += pair.Key + ";" + pair.Value + ";";
            }
            writer.WriteLine(line);
            line = string.Empty;

            foreach (KeyValuePair<string, string> pair in PoltergeistCommon.probabilities)
            {
                line += pair.Key + ";" + pair.Value + ";";
            }
            writer.WriteLine(line);

            for (int i = 0; i < rooms.Count; i++)
            {
                // The columns Room(string) reads: x, floor, size, attic, state, left, right, then the
                // upper and lower links; the interior (type - 1) and the light chance (%) go with the properties.
                rooms[i].properties["interior_type"] = (rooms[i].interior_type - 1).ToString(World.invariantCultureInfo);
                // Rounded to a whole percent: 0.35 is stored as 35.
                rooms[i].properties["light_probability"] = Mathf.RoundToInt(rooms[i].light_probability * 100f).ToString(World.invariantCultureInfo);
                string roomLine = rooms[i].WorldPositionX.ToString(World.invariantCultureInfo) + "," + rooms[i].floor.ToString(World.invariantCultureInfo) + "," + rooms[i].size.ToString(World.invariantCultureInfo)
                    + "," + rooms[i].attic.ToString(World.invariantCultureInfo) + "," + rooms[i].state.ToString(World.invariantCultureInfo)
                    + "," + rooms[i].left_room.ToString(World.invariantCultureInfo) + "," + rooms[i].right_room.ToString(World.invariantCultureInfo);
                // Upper and lower slots are interleaved as up0,down0,up1,down1, one pair for each
                // upper slot.
                for (int j = 0; j < rooms[i].upper_rooms.Length; j++)
                {
                    roomLine = roomLine + "," + rooms[i].upper_rooms[j];
                    roomLine = roomLine + "," + rooms[i].lower_rooms[j];
                }
                // The # separates the comma fields from the key;value; properties that follow.
                roomLine += "#";
                foreach (KeyValuePair<string, string> property in rooms[i].properties)
                {
                    roomLine += property.Key + ";" + property.Value + ";";
                }
                writer.WriteLine(roomLine);
            }
            writer.Close();
            World.logger.WriteLine("Level properties were saved to file '" + fileName + "'.", false);
            return true;
        } catch (Exception e)
        {
            World.logger.WriteLine("EXCEPTION: an error occured while trying to write level properties to file '" + fileName + "'.", false);
            World.logger.WriteLine(e.Message, false);
        }
        return false;
    }

    public static bool ParseSource(ref List<Room> rooms, string fileName)
    {
        World.logger.WriteLine("Try to load level settings from file '" + fileName + "'.", false);

        string filePath = Application.dataPath + "/Levels/" + fileName + ".txt";

        try
        {
            // An empty name is refused before the disk and Resources lookups.
            if (fileName == string.Empty)
            {
                World.logger.WriteLine("File was not set.", false);
                return false;
            }

            string text;
            if (System.IO.File.Exists(filePath))
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    text = reader.ReadToEnd();
                }
            } else {
                TextAsset asset = Resources.Load("Levels/" + fileName) as TextAsset;
                if (!asset)
                {
                    World.logger.WriteLine("File '" + fileName + "' does not exist.", false);
                    return false;
                }
                text = asset.text;
            }

            rooms = new List<Room> ();
            using (StringReader stringReader = new StringReader(text))
            {
                string houseLine = stringReader.ReadLine();
                string poltergeistLine = stringReader.ReadLine();
                House.Setup(houseLine, poltergeistLine);
                string roomLine;
                while ((roomLine = stringReader.ReadLine()) != null)
                {
                    rooms.Add(new Room(roomLine));
                }
            }
            // A loaded house needs its exit door room as a built one does.
            SetFinalDoorRoom(rooms);
            World.logger.WriteLine("Level properties were loaded from file '" + fileName + "'.", false);
            return true;
        } catch (Exception e)
        {
            World.logger.WriteLine("EXCEPTION: an error occured while trying to load level properties from file '" + fileName + "'.", false);
            World.logger.WriteLine(e.Message, false);
        }
        return false;
    }

    /// <summary>
    /// Gives every room one of four indoor layers, Indoors{f}_{r}. f alternates with floor parity,
    /// and r alternates along the floor's trace from PathFinding.GetDynamicTracePoints. With the
    /// light culling masks in GetHouse, a light never reaches rooms on the adjacent floors or the
    /// rooms next to its own in the trace. Rooms missing from every trace keep their old layer.
    /// </summary>
    private static void AssignRoomLayers(List<Room> rooms)
    {
        int lowest = GetUndergroundFloorCount(rooms);
        int floorCount = GetFloorCount(rooms);
        int floorLayerCount = 2;
        int roomLayerCount = 2;

        for (int floor = -lowest; floor < floorCount; floor++)
        {
            int floorLayer;
            if (floor >= 0)
            {
                floorLayer = floor % floorLayerCount;
            } else {
                // C# % keeps the sign, so -1 % 2 is -1. Adding floorLayerCount first maps floor -1
                // to 1 and floor -2 to 0.
                floorLayer = (floor + floorLayerCount) % floorLayerCount;
            }

            List<RoomPoint> path = PathFinding.GetDynamicTracePoints(rooms, floor);
            for (int i = 0; i < path.Count; i++)
            {
                // Example: the third room of floor 2's trace gets i = 2, so r = 0 and the layer
                // Indoors0_0.
                int roomLayer = i % roomLayerCount;
                string layerName = "Indoors" + floorLayer.ToString(World.invariantCultureInfo) + "_" + roomLayer.ToString(World.invariantCultureInfo);
                rooms[path[i].roomID].layer = LayerMask.NameToLayer(layerName);
            }
        }
    }
}

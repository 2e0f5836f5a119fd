/*
 * Finds routes through rooms linked left, right and up and down by stairs, and turns them into
 * waypoints. GetRoute runs a breadth-first search over those links and uses each Room's ParentID
 * as both visited mark and back pointer, so it overwrites ParentID on every room in the list.
 * GetDestinationVectors turns the room sequence into room-local stops at stairs and shared edges.
 * The remaining methods walk a row of rooms through left_room and right_room, or through the up
 * and down links, and pick entry points into that row for the hero or an enemy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PathFinding
{
    /// <summary>
    /// Queue entry: root is the room to visit and leaf the room it was reached from.
    /// </summary>
    public struct PathRoom
    {
        public int root, leaf;
    }
    /// <summary>
    /// World X of the stairs last used by GetDestinationVectors. 1000 means none, and the value
    /// goes back to 1000 after any sideways step.
    /// </summary>
    static float tempPointX;

    /// <summary>
    /// Returns room indices from start to finish inclusive, or null when finish cannot be reached.
    /// If start equals finish, the list has one element. ParentID -1 means unvisited, so every room
    /// is reset first.
    /// </summary>
    public static List<int> GetRoute(List<Room> list, int start, int finish)
    {
        for (int i = 0; i < list.Count; i++) list[i].ParentID = -1;
        Queue<PathRoom> q = new Queue<PathRoom>();
        // Leaf -2 marks the start as visited without pointing at a real room. The walk back stops
        // at start before reading that value.
        PathRoom start_path = new PathRoom() { root = start, leaf = -2 };
        PathRoom finish_path = new PathRoom() { root = finish };
        q.Enqueue(start_path);
        while (q.Count != 0)
        {
            PathRoom current_room = q.Dequeue();
            // The parent is written on dequeue, not on enqueue, so a room queued twice before it
            // is dequeued keeps the link of its first dequeue, the nearest; later ones are skipped.
            if (list[current_room.root].ParentID != -1) continue;
            list[current_room.root].ParentID = current_room.leaf;
            PathRoom next_room = new PathRoom();
            if (current_room.root == finish_path.root)
            {
                // Follows ParentID links back from finish to start, then reverses: for the path 0,
                // 3, 5 the links give 5, 3, 0, which reverses to 0, 3, 5.
                List<int> rooms = new List<int>();
                int p = current_room.root;
                rooms.Add(p);
                while (p != start_path.root)
                {
                    p = list[p].ParentID;
                    rooms.Add(p);
                }
                rooms.Reverse();
                return rooms;
            }
            next_room.root = -1;
            next_room.leaf = current_room.root;
            next_room.root = list[current_room.root].left_room;
            // Rooms already dequeued are not queued again, and -1 in a link means no neighbour.
            // One PathRoom value is reused for every neighbour; this works because Enqueue stores
            // a copy of the struct.
            if (next_room.root != -1 && list[next_room.root].ParentID == -1) q.Enqueue(next_room);
            next_room.root = list[current_room.root].right_room;
            if (next_room.root != -1 && list[next_room.root].ParentID == -1) q.Enqueue(next_room);
            for (int i = 0; i < list[current_room.root].upper_rooms.Length; i++)
            {
                next_room.root = list[current_room.root].upper_rooms[i];
                if (next_room.root != -1 && list[next_room.root].ParentID == -1) q.Enqueue(next_room);
            }
            for (int i = 0; i < list[current_room.root].lower_rooms.Length; i++)
            {
                next_room.root = list[current_room.root].lower_rooms[i];
                if (next_room.root != -1 && list[next_room.root].ParentID == -1) q.Enqueue(next_room);
            }
        }
        // The queue ran dry without reaching finish.
        return null;
    }

    /// <summary>
    /// Builds the waypoints for walking from roomX in roomID to targetX in targetID. It starts with
    /// the current position, adds stops for each step of GetRoute's room sequence and ends with the
    /// target. Each RoomPoint is a room index plus an X local to that room; adding the room's
    /// WorldPositionX gives world X.
    /// </summary>
    public static List<HouseBuilder.RoomPoint> GetDestinationVectors(int roomID, float roomX, int targetID, float targetX, List<Room> list, float width)
    {
        List<int> rooms = GetRoute(list, roomID, targetID);
        List<HouseBuilder.RoomPoint> points = new List<HouseBuilder.RoomPoint>();
        // Reset on each call so the first stairs are never taken as a repeat.
        tempPointX = 1000.0f;
        HouseBuilder.RoomPoint point = new HouseBuilder.RoomPoint();
        point.localX = roomX;
        point.roomID = roomID;
        points.Add(point);
        // One RoomPoint value is edited and added again and again. List.Add stores a copy, so
        // later edits leave earlier points unchanged.
        for (int i = 0; i < rooms.Count - 1; i++)
        {
            if (list[rooms[i]].floor < list[rooms[i + 1]].floor)  //Provera unutrasnjeg komsija
            {
                // Among the upper_rooms entries that lead to the next room, keeps the stairs whose
                // X is closest to the last waypoint. minMagnitude 1000 acts as infinity; with no
                // match, X stays 0.
                float oldPointX = 0.0f;
                float minMagnitude = 1000.0f;
                for (int j = 0; j < list[rooms[i]].upper_rooms.Length; j++)
                {
                    if (list[rooms[i]].upper_rooms[j] == rooms[i + 1])
                    {
                        float newPointX = list[rooms[i]].GetStairsXPosByArrayID(j);
                        float magnitude = Mathf.Abs(points[points.Count - 1].localX - newPointX);
                        if (magnitude < minMagnitude)
                        {
                            minMagnitude = magnitude;
                            oldPointX = newPointX;
                        }
                    }
                }
                point.localX = oldPointX;
                point.roomID = rooms[i];
                // absYpos is the last waypoint in world X. neighborPoint is the chosen stairs'
                // world X plus width.
                float absYpos = list[points[points.Count - 1].roomID].WorldPositionX + points[points.Count - 1].localX;
                float neighborPoint = list[point.roomID].WorldPositionX + point.localX + width;

                // If these stairs sit at the same world X as the previous floor change, the last
                // local X is kept, so going through several floors on one stair column does not
                // shift the path sideways.
                if (tempPointX == list[point.roomID].WorldPositionX + point.localX)
                {
                    point.localX = points[points.Count - 1].localX;
                }
                else if (absYpos < neighborPoint)
                {
                    // Otherwise the stop moves by width toward the walker. With stairs at world 5,
                    // width 0.5 and the last point at world 2, 2 is less than 5.5, so the stop
                    // becomes world 5.5. From world 7 it becomes 4.5. At exactly 5.5 it stays at
                    // 5.
                    point.localX = point.localX + width;
                }
                else if (absYpos > neighborPoint)
                {
                    point.localX = point.localX - width;
                }

                // Records the unshifted stairs world X for the repeat test at the next floor
                // change.
                tempPointX = list[point.roomID].WorldPositionX + oldPointX;
                points.Add(point);
                // Two points are added: the stop in the current room, then the same world X
                // expressed locally in the next room. For example, world 5.5 in a room starting at
                // world 4 gives local 1.5.
                float endPointX = list[point.roomID].WorldPositionX + point.localX;
                point.roomID = rooms[i + 1];
                point.localX = endPointX - list[point.roomID].WorldPositionX;
                points.Add(point);
            }
            // Going down mirrors the climb above but searches lower_rooms. The stairs X still
            // comes from GetStairsXPosByArrayID with the lower_rooms index.
            if (list[rooms[i]].floor > list[rooms[i + 1]].floor)  //Provera spoljasnjeg komsije
            {
                float oldPointX = 0.0f;
                float minMagnitude = 1000.0f;
                for (int j = 0; j < list[rooms[i]].lower_rooms.Length; j++)
                {
                    if (list[rooms[i]].lower_rooms[j] == rooms[i + 1])
                    {
                        float newPointX = list[rooms[i]].GetStairsXPosByArrayID(j);
                        float magnitude = Mathf.Abs(points[points.Count - 1].localX - newPointX);
                        if (magnitude < minMagnitude)
                        {
                            minMagnitude = magnitude;
                            oldPointX = newPointX;
                        }
                    }
                }
                point.localX = oldPointX;
                point.roomID = rooms[i];
                float absYpos = list[points[points.Count - 1].roomID].WorldPositionX + points[points.Count - 1].localX;
                float neighborPoint = list[point.roomID].WorldPositionX + point.localX + width;

                if (tempPointX == list[point.roomID].WorldPositionX + point.localX)
                {
                    point.localX = points[points.Count - 1].localX;
                }
                else if (absYpos < neighborPoint)
                {
                    point.localX = point.localX + width;
                }
                else if (absYpos > neighborPoint)
                {
                    point.localX = point.localX - width;
                }

                tempPointX = list[point.roomID].WorldPositionX + oldPointX;
                points.Add(point);
                float endPointX = list[point.roomID].WorldPositionX + point.localX;
                point.roomID = rooms[i + 1];
                point.localX = endPointX - list[point.roomID].WorldPositionX;
                points.Add(point);
            }
            // A sideways step stops at the shared edge, at local X equal to the room length for
            // the right neighbour or 0 for the left, and clears the stairs memory.
            if (list[rooms[i]].right_room == rooms[i + 1])
            {
                point.localX = list[rooms[i]].GetRoomLength();
                point.roomID = rooms[i];
                points.Add(point);
                tempPointX = 1000.0f;
            }
            if (list[rooms[i]].left_room == rooms[i + 1])
            {
                point.localX = 0.0f;
                point.roomID = rooms[i];
                points.Add(point);
                tempPointX = 1000.0f;
            }
        }
        // The target is appended last, even when it repeats the final edge point.
        point.roomID = targetID;
        point.localX = targetX;
        points.Add(point);
        return points;
    }

    /// <summary>
    /// Goes to the leftmost room by following left_room, then lists every room rightward, all at
    /// local X 0.
    /// </summary>
    public static List<HouseBuilder.RoomPoint> GetUpTracePoints(List<Room> list, int roomID)
    {
        List<HouseBuilder.RoomPoint> points = new List<HouseBuilder.RoomPoint>();
        int root = roomID;
        while (list[root].left_room != -1) root = list[root].left_room;
        // The result runs left to right, so a room's index in it equals the number of rooms to its
        // left.
        points.Add(new HouseBuilder.RoomPoint(root, 0.0f));
        while (list[root].right_room != -1)
        {
            root = list[root].right_room;
            points.Add(new HouseBuilder.RoomPoint(root, 0.0f));
        }
        return points;
    }

    /// <summary>
    /// Same idea along the up/down direction: climbs to the top room, then lists rooms downward.
    /// The list parameter is unused; House.Rooms is read instead.
    /// </summary>
    public static List<int> GetUpTraceRooms(List<Room> list, int roomID)
    {
        List<int> rooms = new List<int>();
        int root = roomID;
        while (HouseBuilder.GetUpRoom(House.Rooms, root) != -1) root = HouseBuilder.GetUpRoom(House.Rooms, root);
        rooms.Add(root);
        while (HouseBuilder.GetDownRoom(House.Rooms, root) != -1)
        {
            root = HouseBuilder.GetDownRoom(House.Rooms, root);
            rooms.Add(root);
        }
        return rooms;
    }

    /// <summary>
    /// Splits the sub-rooms into left-to-right chains. Each pass starts at the remaining room with
    /// the smallest world X and follows right_room. Rooms that are reached but not in roomList
    /// are still added to the chain.
    /// </summary>
    public static List<List<int>> GetDynamicTraceofBrokenRoom(List<Room> list, int roomIDOnBrick)
    {
        List<int> roomList = HouseBuilder.GetRoomsOnFloor(list, roomIDOnBrick);
        List<List<int>> listOfRooms = new List<List<int>>();

        // Each pass removes at least its starting room, which comes from roomList, so the loop
        // ends once every room has been placed in a chain.
        while (roomList.Count > 0)
        {
            // Linear scan for the smallest WorldPositionX; on a tie the earlier entry in roomList
            // wins.
            int subRoomID = roomList[0];
            for (int i = 1; i < roomList.Count; i++)
            {
                if (list[roomList[i]].WorldPositionX < list[subRoomID].WorldPositionX) subRoomID = roomList[i];
            }
            List<int> rooms = new List<int>();
            rooms.Add(subRoomID);
            // List.Remove drops the first matching entry and does nothing when the room is absent.
            roomList.Remove(subRoomID);
            while (list[subRoomID].right_room != -1)
            {
                subRoomID = list[subRoomID].right_room;
                rooms.Add(subRoomID);
                roomList.Remove(subRoomID);
            }
            listOfRooms.Add(rooms);
        }
        return listOfRooms;
    }

    /// <summary>
    /// Flattens the chains from GetDynamicTraceofBrokenRoom into one list in chain order, each
    /// point at local X 0.
    /// </summary>
    public static List<HouseBuilder.RoomPoint> GetDynamicTracePoints(List<Room> list, int roomIDOnBrick)
    {
        List<List<int>> listOfRooms = GetDynamicTraceofBrokenRoom(list, roomIDOnBrick);
        List<HouseBuilder.RoomPoint> points = new List<HouseBuilder.RoomPoint>();
        for (int k = 0; k < listOfRooms.Count; k++)
        {
            List<int> rooms = listOfRooms[k];
            for (int i = 0; i < rooms.Count; i++)
            {
                points.Add(new HouseBuilder.RoomPoint(rooms[i], 0.0f));
            }
        }
        return points;
    }

    /// <summary>
    /// Returns the index of the first point with a matching roomID, or -1. The point's localX is
    /// ignored.
    /// </summary>
    public static int GetRoomIndex(HouseBuilder.RoomPoint point, List<HouseBuilder.RoomPoint> points)
    {
        int roomID = point.roomID;
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].roomID == roomID) return i;
        }
        return -1;
    }

    /// <summary>
    /// Picks an entry point at one end of the row that holds roomID: the end with more rooms
    /// between it and roomID, or either end with equal odds when both sides match. Example: in a
    /// row of five with roomID at index 1, back is 1 and front is 3, so the rightmost room is
    /// chosen. Here localX holds a world coordinate, WorldPositionX plus length minus offset, not a
    /// room-local one. roomID stays -1 if roomID is not found in the row.
    /// </summary>
    public static HouseBuilder.RoomPoint GetPointForHeroIntoBrick(List<Room> list, int roomID, float offset)
    {
        HouseBuilder.RoomPoint point = new HouseBuilder.RoomPoint();
        point.roomID = -1;
        List<HouseBuilder.RoomPoint> points = GetUpTracePoints(list, roomID);
        int rootIndex = GetRoomIndex(new HouseBuilder.RoomPoint(roomID, 0.0f), points);
        if (rootIndex != -1)
        {
            int backIndex = rootIndex;
            // Number of rooms to the right of roomID; backIndex is the number to its left.
            int frontIndex = points.Count - (rootIndex + 1);

            if (backIndex > frontIndex)
            {
                point.roomID = points[0].roomID;
                point.localX = list[point.roomID].WorldPositionX + offset;
            }
            else if (backIndex < frontIndex)
            {
                point.roomID = points[points.Count - 1].roomID;
                point.localX = list[point.roomID].WorldPositionX + list[point.roomID].GetRoomLength() - offset;
            }
            else if (backIndex == frontIndex)
            {
                if (UnityEngine.Random.value >= 0.5f)
                {
                    point.roomID = points[0].roomID;
                    point.localX = list[point.roomID].WorldPositionX + offset;
                }
                else
                {
                    point.roomID = points[points.Count - 1].roomID;
                    point.localX = list[point.roomID].WorldPositionX + list[point.roomID].GetRoomLength() - offset;
                }
            }
        }
        return point;
    }

    /// <summary>
    /// Moves an enemy by offset from point along its row, crossing into neighbouring rooms. Returns
    /// the room-local result, or roomID -1 when no valid spot exists. side 1 adds offset and walks
    /// toward later rooms through right_room, -1 subtracts it and walks toward earlier rooms, and 0
    /// lets the code choose. offsetBefore is the gap from room edges that the checks below enforce.
    /// </summary>
    public static HouseBuilder.RoomPoint GetPointForEnemyIntoBrick(List<Room> rooms, HouseBuilder.RoomPoint point, float offset, float offsetBefore, int side = 0)
    {
        //side 1-levo, 0-nasumicno, -1-desno
        HouseBuilder.RoomPoint translatePoint = new HouseBuilder.RoomPoint(-1, 0.0f);
        // pointLocal starts as a copy of the -1 point and stays -1 until a room for the target is
        // found.
        HouseBuilder.RoomPoint pointLocal = translatePoint;
        List<HouseBuilder.RoomPoint> points = GetUpTracePoints(rooms, point.roomID);
        int rootIndex = GetRoomIndex(new HouseBuilder.RoomPoint(point.roomID, 0.0f), points);
        // Original index, restored when the search flips direction.
        int backupIndexL = rootIndex;
        // Remembers whether the side was random, since only then may the search flip direction, once.
        int indexTest = side;
        //definisanje strane ako strana nije prevashodno odredjena
        if (side == 0)
        {
            // With no left room, side 1 is chosen; with no right room, -1. With both or neither, a
            // coin flip decides.
            if (rooms[point.roomID].left_room == -1 && rooms[point.roomID].right_room != -1) side = 1;
            else if (rooms[point.roomID].left_room != -1 && rooms[point.roomID].right_room == -1) side = -1;
            else
            {
                if (UnityEngine.Random.value < 0.5f)
                {
                    side = 1;
                }
                else side = -1;
            }
        }
        // Target in world X. For example, a room at world 10 with localX 3 and offset 2 gives 15
        // for side 1 and 11 for -1.
        float pointX;
        if (side == 1)
        {
            pointX = rooms[point.roomID].WorldPositionX + point.localX + offset;
        }
        else
        {
            pointX = rooms[point.roomID].WorldPositionX + point.localX - offset;
        }
        // A one-room row skips the walk and leaves the decision to the checks after the loop.
        if (points.Count > 1)
        {
            HouseBuilder.RoomPoint lastTracePoint = point;
            // Steps room by room while pointX lies past the current room's far edge. Example: a
            // room at 10 with length 4 and pointX 15 gives 14 <= 15, so the walk moves on. If the
            // next room is at 14 with length 4, local X is 1, and 18 <= 15 fails, which ends the
            // loop.
            while ((side == 1 && rooms[lastTracePoint.roomID].WorldPositionX + rooms[lastTracePoint.roomID].GetRoomLength() <= pointX) ||
                    (side == -1 && rooms[lastTracePoint.roomID].WorldPositionX >= pointX))
            {
                if (side == 1)
                {
                    if (rootIndex != points.Count - 1)
                    {
                        rootIndex++;
                        lastTracePoint = points[rootIndex];
                        pointLocal.roomID = lastTracePoint.roomID;
                        float delta = pointX - rooms[lastTracePoint.roomID].WorldPositionX;
                        // Caps the local X at offsetBefore short of the room's right end; length 4
                        // with offsetBefore 0.5 caps it at 3.5.
                        if (delta > rooms[pointLocal.roomID].GetRoomLength() - offsetBefore)
                            delta = rooms[pointLocal.roomID].GetRoomLength() - offsetBefore;
                        pointLocal.localX = delta;
                    }
                    else if (indexTest == 0 && rooms[point.roomID].left_room != -1)
                    {
                        // At the last room, a randomly chosen side flips to -1 once and restarts
                        // from the original point. indexTest then blocks a second flip.
                        side = -1;
                        indexTest = side;
                        rootIndex = backupIndexL;
                        pointX = rooms[point.roomID].WorldPositionX + point.localX - offset;
                        lastTracePoint = point;
                        pointLocal = new HouseBuilder.RoomPoint(-1, 0.0f);
                    }
                    else
                    {
                        // No room is left in this direction, so the walk stops and the checks
                        // below decide.
                        pointLocal = new HouseBuilder.RoomPoint(-1, 0.0f);
                        break;
                    }
                }
                else if (side == -1)
                {
                    if (rootIndex != 0)
                    {
                        rootIndex--;
                        lastTracePoint = points[rootIndex];
                        pointLocal.roomID = lastTracePoint.roomID;
                        float delta = pointX - rooms[lastTracePoint.roomID].WorldPositionX;
                        // Mirror of the right-hand cap: local X stays at least offsetBefore from
                        // the room's left end.
                        if (delta < offsetBefore) delta = offsetBefore;
                        pointLocal.localX = delta;
                    }
                    else if (indexTest == 0 && rooms[point.roomID].right_room != -1)
                    {
                        side = 1;
                        indexTest = side;
                        rootIndex = backupIndexL;
                        pointX = rooms[point.roomID].WorldPositionX + point.localX + offset;
                        lastTracePoint = point;
                        pointLocal = new HouseBuilder.RoomPoint(-1, 0.0f);
                    }
                    else
                    {
                        pointLocal = new HouseBuilder.RoomPoint(-1, 0.0f);
                        break;
                    }
                }
            }
        }
        // Fallback when no neighbour was chosen. The original room is used if the target stays
        // offsetBefore inside its far edge, or if that room is not the end of the row in the
        // chosen direction. Example: room at 10, length 4, offsetBefore 0.5, side 1 and pointX 13
        // give 13.5 >= 13, so the result is local X 3 in that room.
        if (pointLocal.roomID == -1)
        {
            if ((side == 1 &&
                (rooms[point.roomID].WorldPositionX + rooms[point.roomID].GetRoomLength() - offsetBefore >= pointX ||
                (points.Count > 1 && point.roomID != points[points.Count - 1].roomID))) ||
                (side == -1 &&
                (rooms[point.roomID].WorldPositionX + offsetBefore <= pointX ||
                (points.Count > 1 && point.roomID != points[0].roomID))))
            {
                pointLocal.roomID = point.roomID;
                pointLocal.localX = pointX - rooms[point.roomID].WorldPositionX;
            }
        }
        // Final filter: a point past the room length is never returned. A point is also rejected
        // if it is closer than offsetBefore to the left edge of a room without a socle, or to the
        // right edge when the right neighbour has no socle.
        if (pointLocal.roomID != -1 && pointLocal.localX <= House.Rooms[pointLocal.roomID].GetRoomLength())
        {
            if (!rooms[pointLocal.roomID].haveSocle && pointLocal.localX < offsetBefore)
            {
                pointLocal = new HouseBuilder.RoomPoint(-1, 0.0f);
            }
            else if (rooms[pointLocal.roomID].right_room != -1 &&
            !rooms[rooms[pointLocal.roomID].right_room].haveSocle
            && House.Rooms[pointLocal.roomID].GetRoomLength() - pointLocal.localX < offsetBefore)
            {
                pointLocal = new HouseBuilder.RoomPoint(-1, 0.0f);
            }
            else
            {
                translatePoint = pointLocal;
            }
        }
        return translatePoint;
    }
}

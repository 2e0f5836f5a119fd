/*
 * Builds the flat ground strip at floor level. It takes the spans left after the rooms, or the
 * whole base span when spaces are hidden, and appends one horizontal quad per span at y=0, running
 * from z=0 to z=3. The material is loaded per level.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroundTopPlanes : GroundSpacesBase
{
	void Awake()
	{
		Initialize();
		// Loads the material from Resources by level number. For level 2 this is
		// "Materials/Ground/2".
		mr.material = Resources.Load("Materials/Ground/" + House.level) as Material;
	}

	/// <summary>
	/// Create from spaces segments
	/// </summary>
	/// <param name="rooms">
	/// A <see cref="List<Room>"/>
	/// </param>
	override protected void CreateFromSpacesSegments(List<Room> rooms, bool hideSpaces)
	{
		List<HouseBuilder.RoomSegment> combinedSegments = new List<HouseBuilder.RoomSegment>();
		if (!hideSpaces) {
			List<HouseBuilder.RoomSegment> newSegementsA = HouseBuilder.CreateFromRooms(rooms, 0);
			combinedSegments = HouseBuilder.SubstractFromAInSegments(segments, newSegementsA, true);
		} else {
			combinedSegments.Add(segments[0]);
		}

		for (int j = 0; j < combinedSegments.Count; j++) {
			float x, y;
			// left bottom
			x = combinedSegments[j].posX;
			// Here the local y names the world Z depth; the quad lies in the XZ plane at height 0.
			y = 0;
			vertices.Add(new Vector3(x, 0, y));
			// UVs are the raw x and depth values, so the texture repeats once per world unit: a
			// span from -15 to 15 spans 30 repeats across.
			uvs.Add(new Vector2(x, y));
			
			// left top
			y = 3;
			vertices.Add(new Vector3(x, 0, y));
			uvs.Add(new Vector2(x, y));
			
			// rigth top
			x = combinedSegments[j].endPosX;
			vertices.Add(new Vector3(x, 0, y));
			uvs.Add(new Vector2(x, y));
			
			// rigth bottom
			y = 0;
			vertices.Add(new Vector3(x, 0, y));
			uvs.Add(new Vector2(x, y));
		}
	}
}

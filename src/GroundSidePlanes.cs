/*
 * Builds the vertical ground faces below the floor in two stacked depth bands. For each band it
 * takes the spans left after the rooms, or only the base span when spaces are hidden, and appends
 * one quad per span to the shared vertex and UV lists, which the base class turns into a mesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroundSidePlanes : GroundSpacesBase
{
	private const float sideMuliplier = 6;
	private const float deepMuliplier = 10;
	
	void Awake()
	{
		Initialize();
		// Takes the second material of the object named "terrain", so that object must exist and
		// have at least two materials when this component wakes.
		mr.material = GameObject.Find("terrain").GetComponent<MeshRenderer>().materials[1];
	}
	
	/// <summary>
	/// Create from spaces segments
	/// </summary>
	/// <param name="rooms">
	/// A <see cref="List<Room>"/>
	/// </param>
	override protected void CreateFromSpacesSegments(List<Room> rooms, bool hideSpaces)
	{
		// mult 1 covers y from -FloorHeight up to 0, and mult 2 covers -2*FloorHeight up to
		// -FloorHeight.
		for (int mult = 1; mult <= 2; mult++) {
			List<HouseBuilder.RoomSegment> combinedSegments = new List<HouseBuilder.RoomSegment>();
			if (!hideSpaces) {
				List<HouseBuilder.RoomSegment> newSegementsA = HouseBuilder.CreateFromRooms(rooms, -mult);
				combinedSegments = HouseBuilder.SubstractFromAInSegments(segments, newSegementsA, true);
			} else {
				// Hidden spaces skip the room subtraction, so each band becomes a single
				// full-width quad.
				combinedSegments.Add(segments[0]);
			}
			for (int j = 0; j < combinedSegments.Count; j++) {
				float x, y;
				// left bottom
				x = combinedSegments[j].posX;
				y = -mult * HouseBuilder.FloorHeight;
				vertices.Add(new Vector3(x, y, 0));
				// U is measured from the base span's left end and divided by 6, so for -15..15 the
				// value x=-15 gives 0 and x=15 gives 5. V is y divided by 10.
				uvs.Add(new Vector2((x - segments[0].posX) / sideMuliplier, y / deepMuliplier));

				// left top
				y += HouseBuilder.FloorHeight;
				vertices.Add(new Vector3(x, y, 0));
				uvs.Add(new Vector2((x - segments[0].posX) / sideMuliplier, y / deepMuliplier));

				// rigth top
				x = combinedSegments[j].endPosX;
				vertices.Add(new Vector3(x, y, 0));
				uvs.Add(new Vector2((x - segments[0].posX) / sideMuliplier, y / deepMuliplier));

				// rigth bottom
				y = -mult * HouseBuilder.FloorHeight;
				vertices.Add(new Vector3(x, y, 0));
				uvs.Add(new Vector2((x - segments[0].posX) / sideMuliplier, y / deepMuliplier));
			}
		}
	}
}

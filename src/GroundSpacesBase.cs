/*
 * Holds the mesh state shared by the ground builders. Initialize adds the mesh components and
 * seeds one base span from -15 to 15. A subclass then fills the vertex and UV lists in
 * CreateFromSpacesSegments, and DrawGroundSegments builds triangles from them. SetMesh runs those
 * two steps in that order, so Initialize must run first.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class GroundSpacesBase : MonoBehaviour
{
	private MeshFilter mf;
	protected MeshRenderer mr;
	/// <summary>
	/// The base span set up in Initialize. Subclasses subtract room spans from it and use its left
	/// end as a UV origin.
	/// </summary>
	protected List<HouseBuilder.RoomSegment> segments;
	protected List<Vector3> vertices;
	protected List<Vector2> uvs;
	
	protected void Initialize()
	{
		mf = gameObject.AddComponent<MeshFilter>();
		mr = gameObject.AddComponent<MeshRenderer>();
		
		segments = new List<HouseBuilder.RoomSegment>();
		
		HouseBuilder.RoomSegment segment = new HouseBuilder.RoomSegment();
		segment.posX = -15;
		segment.endPosX = -segment.posX;
		segment.hasLeftSide = segment.hasRightSide = false;
		segments.Add(segment);
		
		vertices = new List<Vector3>();
		uvs = new List<Vector2>();
	}
	
	protected void DrawGroundSegments(bool invertTriangles = false)
	{
		Mesh mesh = new Mesh();
		mf.mesh = mesh;

		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		// Each run of four vertices becomes one quad made of two triangles. Integer division drops
		// any leftover vertices, so 10 vertices give only 2 quads.
		int[] tris = new int[(vertices.Count / 4) * 6];
		for (int q = 0; q < (vertices.Count / 4); q++) {
			// The quad's vertices are ordered left-bottom, left-top, right-top, right-bottom, and
			// split along the 0–2 diagonal. With 8 vertices the indices are
			// 0,1,2,0,2,3,4,5,6,4,6,7.
			tris[q * 6] = (q * 4);
			tris[q * 6 + 1] = tris[q * 6] + 1;
			tris[q * 6 + 2] = tris[q * 6] + 2;
			tris[q * 6 + 3] = tris[q * 6];
			tris[q * 6 + 4] = tris[q * 6] + 2;
			tris[q * 6 + 5] = tris[q * 6] + 3;
		}
		mesh.triangles = tris;
		
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		mesh.Optimize();
	}
	
	/// <summary>
	/// Create
	/// </summary>
	/// <param name="spaceRooms">
	/// A <see cref="List<Room>"/>
	/// </param>
	public void SetMesh(List<Room> spaceRooms, bool hideSpaces = false)
	{
		// The lists are filled before drawing because the mesh copies them into arrays when it is
		// built.
		CreateFromSpacesSegments(spaceRooms, hideSpaces);
		DrawGroundSegments();
	}
	
	/// <summary>
	/// Create from spaces segments
	/// </summary>
	/// <param name="rooms">
	/// A <see cref="List<Room>"/>
	/// </param>
	protected abstract void CreateFromSpacesSegments(List<Room> rooms, bool hideSpaces);
}

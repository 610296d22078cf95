/*
 * Keeps a pool of coloured square quads, or spots, in a single mesh whose vertex, UV and triangle
 * arrays grow in blocks of 500 quads. Each spot's index chooses its four-vertex slot, and a
 * negative index collapses that slot to a point. UpdateMesh renumbers the live spots into
 * consecutive slots 1..n, uploads the vertices and colours, and recomputes the bounds. Removed
 * spot objects wait in a second list for reuse until the next UpdateMesh clears that list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class MulticolorMarker : MonoBehaviour
{
	public class Spot
	{
		public Vector3 pos;
		public float scale;
		public Color32 color;
		public int index;			// active spot has 1-base index, inactive spot has 1-based index negated

		/// <summary>
		/// Corners are written bottom-left, top-left, top-right, bottom-right, matching the UV and
		/// triangle layout set up in Resize. A negative index moves all four corners onto pos,
		/// making the quad degenerate so it is not seen.
		/// </summary>
		public void Update(Vector3[] vertices, Color32[] colors32)
		{
			if (index > 0)
			{
				var id = 4 * (index - 1);
				var vi0 = id + 0;
				var vi1 = id + 1;
				var vi2 = id + 2;
				var vi3 = id + 3;
				var right = Vector3.right * scale;
				var up = Vector3.up * scale;
				vertices[vi0] = pos - right - up;
				vertices[vi1] = pos - right + up;
				vertices[vi2] = pos + right + up;
				vertices[vi3] = pos + right - up;
				colors32[vi0] = colors32[vi1] = colors32[vi2] = colors32[vi3] = color;
			}
			else
			{
				var id = 4 * (-index - 1);
				var vi0 = id + 0;
				var vi1 = id + 1;
				var vi2 = id + 2;
				var vi3 = id + 3;
				vertices[vi0] = vertices[vi1] = vertices[vi2] = vertices[vi3] = pos;
			}

		}
	}

	public IEnumerable<Spot> Spots
	{
		get
		{
			foreach (var spot in spots)
				if (spot.index > 0)
					yield return spot;
		}
	}

	/// <summary>
	/// Counts every node in the live list, including any whose index happens to be negative.
	/// </summary>
	public int SpotsCount
	{
		get
		{
			return spots.Count;
		}
	}

	Mesh mesh;
	LinkedList<Spot> spots = new LinkedList<Spot>();
	LinkedList<Spot> removed_spots = new LinkedList<Spot>();

	int capacity = 0;
	int capacity_increment = 500;

	Vector3[] vertices;
	Color32[] colors32;
	Vector2[] uv;
	int[] triangles;

	void Awake()
	{
		if (GetComponent<Renderer>() == null)
		{
			gameObject.AddComponent<MeshRenderer>();
		}
		var mf = GetComponent<MeshFilter>();
		if (mf == null)
		{
			mf = gameObject.AddComponent<MeshFilter>();
		}

		mesh = new Mesh();
		mf.sharedMesh = mesh;

		Resize(capacity_increment);
	}
	/// <summary>
	/// UVs and the triangle pair (0,1,2),(0,2,3) are filled in only for the new slots. Vertices are
	/// uploaded through UpdateMesh before the triangles are assigned, because triangles that refer
	/// to vertices not yet in the mesh are rejected.
	/// </summary>
	void Resize(int new_capacity)
	{
		if (capacity == new_capacity)
			return;

		int new_total_vertex_capacity = new_capacity * 4;
		int new_total_poly_capacity = new_capacity * 2;
		Array.Resize(ref vertices, new_total_vertex_capacity);
		Array.Resize(ref colors32, new_total_vertex_capacity);
		Array.Resize(ref uv, new_total_vertex_capacity);
		Array.Resize(ref triangles, new_total_poly_capacity * 3);

		mesh.Clear();

		var uv00 = new Vector2(0, 0);
		var uv01 = new Vector2(0, 1);
		var uv11 = new Vector2(1, 1);
		var uv10 = new Vector2(1, 0);
		for (int i = capacity; i < new_capacity; i++)
		{
			var vi = 4 * i;
			var vi0 = vi + 0;
			var vi1 = vi + 1;
			var vi2 = vi + 2;
			var vi3 = vi + 3;
			uv[vi0] = uv00;
			uv[vi1] = uv01;
			uv[vi2] = uv11;
			uv[vi3] = uv10;

			var ti = 6 * i;
			var ti1 = ti + 3;
			triangles[ti + 0] = vi0;
			triangles[ti + 1] = vi1;
			triangles[ti + 2] = vi2;
			triangles[ti1 + 0] = vi0;
			triangles[ti1 + 1] = vi2;
			triangles[ti1 + 2] = vi3;
		}

		UpdateMesh();
		mesh.uv = uv;
		mesh.triangles = triangles;
		capacity = new_capacity;
	}

	public void UpdateMesh()
	{
		foreach (var s in spots)
			s.Update(vertices, colors32);

		// Compaction below renumbers the slots, so recycling removed spots afterwards would refer
		// to stale positions.
		removed_spots.Clear();
		// Each spot first collapses its old slot, then is written into slot 1..n. With spots 1 and
		// 3 left after removing 2, slots 1 and 3 collapse, then slots 1 and 2 are rewritten, so
		// nothing stays visible in slot 3.
		foreach (var s in spots)
		{
			s.index = -s.index;
			s.Update(vertices, colors32);
		}

		{
			int i = 1;
			foreach (var s in spots)
			{
				s.index = i;
				s.Update(vertices, colors32);
				i++;
			}
		}

		mesh.vertices = vertices;
		mesh.colors32 = colors32;

		// update bounds
		{
			// Despite its name, this flag becomes true once the bounds have been seeded from the
			// first quad visited, after which later corners are encapsulated. With no spots, empty
			// bounds at the origin are assigned.
			bool first = false;
			var bounds = new Bounds();
			for (var n = spots.Last; n != null; n = n.Previous)
			{
				var i = n.Value.index;
				if (i < 0)
					break;
				var i0 = 4 * (i - 1);
				var i1 = i0 + 1;
				var i2 = i1 + 1;
				var i3 = i2 + 1;
				if (first)
				{
					bounds.Encapsulate(vertices[i0]);
					bounds.Encapsulate(vertices[i1]);
					bounds.Encapsulate(vertices[i2]);
					bounds.Encapsulate(vertices[i3]);
				}
				else
				{
					bounds = new Bounds(vertices[i0], Vector3.zero);
					bounds.Encapsulate(vertices[i1]);
					bounds.Encapsulate(vertices[i2]);
					bounds.Encapsulate(vertices[i3]);
					first = true;
				}
			}
			mesh.bounds = bounds;
		}
	}

	public LinkedListNode<Spot> AddSpot(Vector3 pos, float scale, bool update_mesh = true)
	{
		return AddSpot(pos, scale, Color.white, update_mesh);
	}

	/// <summary>
	/// A removed spot is reused if one is waiting, so its index is restored to positive. Otherwise
	/// a new spot takes the slot equal to the new count. Capacity grows once the count reaches it,
	/// leaving at least one free slot.
	/// </summary>
	public LinkedListNode<Spot> AddSpot(Vector3 pos, float scale, Color32 color, bool update_mesh = true)
	{
		var node = removed_spots.First;
		if (node != null && node.Value.index < 0)
		{
			node.Value.index = -node.Value.index;
			removed_spots.Remove(node);
			spots.AddLast(node);
		}
		else
		{
			node = spots.AddLast(new Spot());
			node.Value.index = spots.Count;
		}

		node.Value.pos = pos;
		node.Value.scale = scale;
		node.Value.color = color;

		if (spots.Count >= capacity)
		{
			Resize(capacity + capacity_increment);
		}

		// Passing false lets many spots be added in a batch before a single UpdateMesh.
		if (update_mesh)
		{
			UpdateMesh();
		}
		return node;
	}

	public void RemoveSpot(LinkedListNode<Spot> node, bool update_mesh = true)
	{
		// Negating the index before Update collapses the spot's slot at once, even if update_mesh
		// is false.
		node.Value.index = -node.Value.index;
		spots.Remove(node);
		removed_spots.AddFirst(node);

		node.Value.Update(vertices, colors32);
		if (update_mesh)
		{
			UpdateMesh();
		}
	}
}

/*
 * Builds a dynamic mesh of camera-facing quads, one per stored trail point, on the object's
 * MeshFilter. Start must run first because it creates the segment list and the mesh. AddSegment
 * appends points and fills gaps with interpolated ones. Rebuild then regenerates every quad,
 * optionally wobbling each one along a sine wave using its random per-segment phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MarkerTrail : MonoBehaviour
{
	public List<TrailSegment> segments;

	private Mesh mesh;
	/// <summary>
	/// Segment count at the last Rebuild. While the count stays the same, only the vertex positions
	/// are re-uploaded.
	/// </summary>
	private int last_count;

	void Start()
	{
		segments = new List<TrailSegment>();
		var mf = GetComponent<MeshFilter>();
		if (mf == null)
			mf = gameObject.AddComponent<MeshFilter>();

		mesh = mf.mesh;
		if (mesh == null)
		{
			mesh = new Mesh();
			mf.mesh = mesh;
		}
		mesh.MarkDynamic();
	}

	public class TrailSegment
	{
		public Vector3 pos;
		public float size;
		public Vector2 phase;

		public TrailSegment(Vector3 pos, float size)
		{
			this.pos = pos;
			this.size = size;
			// A random phase per axis in [0, 2π) makes each quad wobble out of step with the
			// others.
			this.phase = new Vector2(Random.value, Random.value) * Mathf.PI * 2f;
		}

		public void AddSprite(List<Vector3> vertices, List<Vector2> uv, List<int> triangles, float phase, float amplitude)
		{
			// The offset along each axis is sin(own phase + shared phase) × amplitude × size, so
			// with amplitude 0 the quad stays centred on pos.
			Vector3 offset = new Vector3(Mathf.Sin(this.phase.x + phase), Mathf.Sin(this.phase.y + phase), 0f) * amplitude * size;

			int vertex_base = vertices.Count;

			vertices.Add(pos + new Vector3(-size, -size, 0f) + offset);
			uv.Add(new Vector2(0f, 0f));
			vertices.Add(pos + new Vector3(size, -size, 0f) + offset);
			uv.Add(new Vector2(1f, 0f));
			vertices.Add(pos + new Vector3(-size, size, 0f) + offset);
			uv.Add(new Vector2(0f, 1f));
			vertices.Add(pos + new Vector3(size, size, 0f) + offset);
			uv.Add(new Vector2(1f, 1f));

			triangles.Add(vertex_base + 1);
			triangles.Add(vertex_base + 0);
			triangles.Add(vertex_base + 2);
			triangles.Add(vertex_base + 2);
			triangles.Add(vertex_base + 3);
			triangles.Add(vertex_base + 1);
		}
	}

	public float min_shift = 0.1f;

	public void AddSegment(Vector3 pos, float size, bool interpolate = true)
	{
		pos.z = 0f;

		if (segments.Count > 0 && interpolate != false)
		{
			var last = segments[segments.Count - 1];
			var dist = (pos - last.pos).magnitude;

			// n counts how many spacings of size × min_shift fit in the gap. With distance 1, size
			// 0.5 and min_shift 0.1, n is 20, so 20 points are added at t = 0.05 to 1, the last
			// one exactly at pos. A move shorter than one spacing adds nothing.
			var n = dist / (size * min_shift);
			if (n < 1f)
				return;

			int steps = Mathf.RoundToInt(n);
			for (int i = 0; i < steps; i++)
			{
				float t = (i + 1) / (float)steps;
				segments.Add(new TrailSegment(Vector3.Lerp(last.pos, pos, t), Mathf.Lerp(last.size, size, t)));
			}
		}
		else
		{
			segments.Add(new TrailSegment(pos, size));
		}
	}

	public void Rebuild(float phase = 0f, float amplitude = 0f)
	{
		// The mesh is cleared only when the quad count changed, so that assigning arrays of a new
		// length is accepted.
		if (segments.Count != last_count)
			mesh.Clear();

		if (segments.Count == 0)
			{ last_count = 0; return; }

		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> triangles = new List<int>();
		foreach (TrailSegment segment in segments)
		{
			segment.AddSprite(vertices, uv, triangles, phase, amplitude);
		}

		mesh.vertices = vertices.ToArray();
		// UVs and triangles depend only on the segment count, so they are re-sent only when it
		// changed.
		if (segments.Count != last_count)
		{
			mesh.uv = uv.ToArray();
			mesh.triangles = triangles.ToArray();
		}

		last_count = segments.Count;
	}
}

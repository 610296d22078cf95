/*
 * Models one pipe or balloon segment in a chain: each of its two ends can be linked to an end of
 * another Pipe, and the public Connect overloads keep both sides of a link in step. Build runs
 * four steps in a fixed order. DetectDirection settles the flow direction; Initialize fills
 * drops_data, from skinned mesh vertex rings for pipes or from neighbour ends plus the authored
 * drops for balloons. CreatePathPoints turns the drops into spline samples whose w carries a
 * distance accumulated across pipes through ref arguments, and balloons then get a quad mesh of
 * water drops. The material produced along the way is then driven by SetAbsoluteProgress,
 * SetWaterParams, SetPipeColorization and SetWave.
 */
using System.Collections.Generic;
using UnityEngine;

using System;

using Beldero.Utils;

[ExecuteInEditMode]
public class Pipe : MonoBehaviour
{
    /// <summary>
    /// One end of a pipe: id is 0 or 1, pipe and side name the linked end on another Pipe, and free
    /// marks ends that UpdateEnd may treat as the fixed reference. Gizmos draw free ends more
    /// opaque than linked ones.
    /// </summary>
    [Serializable]
	public class PipeEnd
    {
        public int id;
        public Transform tfm;

        public float dropScale;
        public float dropSize;
        public Pipe pipe;
        public int side = -1;
        public bool free = true;
        public float inflation;

        /// <summary>
        /// Resolves the linked PipeEnd through the other pipe's GetEnd, so it yields null when
        /// unlinked or when side is neither 0 nor 1.
        /// </summary>
        public PipeEnd GetEnd()
        {
            return pipe == null ? null : pipe.GetEnd(side);
        }

        /// <summary>
        /// Reassigns the id and clears the transform, drop sizes and link, leaving the end free.
        /// </summary>
        public void Reset(int id)
        {
            this.id = id;
            tfm = null;
            dropScale = 0;
            dropSize = 0;
            pipe = null;
            side = 0;
            free = true;
        }

        /// <summary>
        /// Allocates when given null, so a caller can write the result straight back into end0 or
        /// end1.
        /// </summary>
        public static PipeEnd Reset(PipeEnd pipe_end, int id)
        {
            if (pipe_end == null)
            {
                pipe_end = new PipeEnd();
            }
            
            pipe_end.Reset(id);

            return pipe_end;
        }
    }

    /// <summary>
    /// GetEnd maps id 0 to end0 and id 1 to end1; other ids give null.
    /// </summary>
    public PipeEnd end0;
    public PipeEnd end1;

	/// <summary>
	/// Switches most methods: balloons take end positions and radii from drops_data (x, y local
	/// position, z radius), while pipes use end transforms and a SkinnedMeshRenderer.
	/// </summary>
	public bool isBallon;
    public bool isLinear;

    /// <summary>
    /// Calculated drops data of the pipe.
    /// Should be fixed up manually for the balloon type pipes
    /// </summary>
    public Vector3[] drops_data;

    public Material WaterMaterial;

    /// <summary>
    /// When set, Initialize replaces the SkinnedMeshRenderer with a static MeshFilter and
    /// MeshRenderer holding the baked vertices.
    /// </summary>
    public bool BakeVertices = true;
    public float InflationScale = 1;
    public float WaterZOffset = 1;

    // User set start offset.
    public float ManualStartOffset;
    // User set finish offset.
    public float ManualFinishOffset;

    /// <summary>
    /// 0 - any
    /// 1 - from tfm0 to tfm1
    /// else - from tfm1 to tfm0
    /// </summary>
    public int flow_direction;

    /// <summary>
    /// Length along the pipe. For pipes it is the world distance between ring centres; for balloons
    /// it is the world length of the resampled drop path. SetAbsoluteProgress divides the inflation
    /// length by it.
    /// </summary>
    public float final_distance;
    public bool AutoManualSegment = true;
    /// <summary>
    /// Accumulated distances written by CreatePathPoints, marking where the drops taken from
    /// neighbour ends stop and start again.
    /// </summary>
    public float ManualSegmentStart = -1;
    public float ManualSegmentFinish = -1;

    /// <summary>
    /// Spline samples: xyz are local drop values, with z keeping radius or half width, and w is the
    /// running 2D world distance along the chain.
    /// </summary>
    public List<Vector4> path_points;

    /// <summary>
    /// Set by Initialize for balloons when a neighbour's end drop was added at the front or back of
    /// drops_data.
    /// </summary>
    bool exclude_first_point;
    bool exclude_last_point;
    /// <summary>
    /// Balloons only: the path after SimplifyPath, which CreateWaterDrops reads.
    /// </summary>
    List<Vector4> simplified_points;
    GameObject water_drops_obj;


    public PipeEnd GetEnd(int id)
    {
        return id == 0 ? end0 : (id == 1 ? end1 : null);
    }

    /// <summary>
    /// Updates only this pipe's end. With disconnect_prev, the previously linked pipe is first told
    /// to drop its link back, and it is passed false so the call does not bounce back here. A null
    /// pipe forces side to -1, and an unchanged link returns early so repeated calls stop.
    /// </summary>
    void Connect(int id, Pipe pipe, int side, bool disconnect_prev)
    {
        if (pipe == null)
        {
            side = -1;
        }

        var endI = GetEnd(id);
        if (endI == null) {
            return;
        }

        if (endI.pipe == pipe && endI.side == side)
        {
            return;
        }

        if (disconnect_prev && endI.pipe != null)
        {
            endI.pipe.Connect(endI.side, null, -1, false);
        }

		endI.pipe = pipe;
		endI.side = side;
    }

    /// <summary>
    /// Links both directions, so pipe must be non-null here.
    /// </summary>
    public void Connect(int id, Pipe pipe, int side)
    {
        Connect(id, pipe, side, true);
        pipe.Connect(side, this, id, true);
    }

    /// <summary>
    /// Keeps a dst_side of 0 or 1 as given; otherwise it picks the destination end that is nearer
    /// in world space to src. Example: d0 = 2.0 and d1 = 3.5 choose 0, while a tie chooses 1.
    /// </summary>
    int NearestSide(PipeEnd src, Pipe dst_pipe, int dst_side = -1)
    {
        if (dst_side < 0 || dst_side > 1)
        {
            var d0 = (GetEndPosition(src.id, true) - dst_pipe.GetEndPosition(0, true)).magnitude;
            var d1 = (GetEndPosition(src.id, true) - dst_pipe.GetEndPosition(1, true)).magnitude;

            dst_side = d0 < d1 ? 0 : 1;
        }

        return dst_side;
    }

    /// <summary>
    /// Returns -1 when the link is already as asked, otherwise the destination side used (-1 for a
    /// disconnect). apply_dst and apply_src let a caller update only one side. The destination
    /// detaches its own previous partner only when src was linked to a different pipe before.
    /// </summary>
    public int Connect(PipeEnd src, Pipe dst_pipe, int dst_side = -1, bool apply_src = true, bool apply_dst = true)
    {
        if (dst_pipe == null)
        {
            dst_side = -1;
        }

        if (src.pipe == dst_pipe && src.side == dst_side)
        {
            return -1;
        }

        if (dst_pipe != null)
        {
            dst_side = NearestSide(src, dst_pipe, dst_side);

            Debug.Log("Connected: " + this.name + "[" + src.id + "] to " + dst_pipe.name + "[" + dst_side + "]");

            if (apply_dst)
            {
				dst_pipe.Connect(dst_side, this, src.id, src.pipe != dst_pipe);
			}
        }
        else if (src.pipe != null)
        {
            Debug.Log("Disconnected: " + this.name + "[" + src.id + "] from " + src.pipe.name + "[" + src.side + "]");

            if (apply_dst)
            {
				src.pipe.Connect(src.side, null, -1, false);
			}
		}

		if (apply_src)
		{
			Connect(src.id, dst_pipe, dst_side, true);
		}

		return dst_side;
    }

    /// <summary>
    /// Chooses which of this pipe's ends to link by comparing each end's distance to its nearest
    /// (or the given) destination side. Example: end0 is 1.2 from side 1 and end1 is 4.0 from side
    /// 0, so end0 links to side 1 and 0 is returned. Returns -1 for null or for a link that is
    /// already in place.
    /// </summary>
    public int Connect(Pipe dst_pipe, int dst_side = -1)
    {
        if (dst_pipe == null)
        {
            return -1;
        }

        int d0_side = NearestSide(end0, dst_pipe, dst_side);
        int d1_side = NearestSide(end1, dst_pipe, dst_side);

        var d0 = (GetEndPosition(0, true) - dst_pipe.GetEndPosition(d0_side, true)).magnitude;
        var d1 = (GetEndPosition(1, true) - dst_pipe.GetEndPosition(d1_side, true)).magnitude;

        var src_end = d0 < d1 ? end0 : end1;
        var dst_endI = dst_pipe.GetEnd(d0 < d1 ? d0_side : d1_side);

        if (src_end.pipe == dst_pipe && src_end.side == dst_endI.id)
        {
            return -1;
        }

        Connect(src_end.id, dst_pipe, dst_endI.id);

        return src_end.id;
    }

    /// <summary>
    /// Each call also clears the link stored on the partner pipe.
    /// </summary>
    public void DisconnectAll()
    {
        Connect(0, null, -1, true);
        Connect(1, null, -1, true);
    }

    /// <summary>
    /// Balloons use the xy of the first or last drop with z set to 0, so drops_data must be
    /// non-empty. Pipes use the end transform's localPosition, and toWorld maps the result through
    /// this pipe's transform.
    /// </summary>
    public Vector3 GetEndPosition(int id, bool toWorld = false)
    {
		var position = Vector3.zero;
        
		if (isBallon)
        {
            var s_d = drops_data[id == 0 ? 0 : drops_data.Length - 1];
            position = new Vector3(s_d.x, s_d.y, 0);
        }
        else
        {
            position = GetEnd(id).tfm.localPosition;
        }

		if (toWorld)
		{
			position = transform.TransformPoint(position);
		}

		return position;
    }

    /// <summary>
    /// Puts the end transform at the inverse bind pose of the first or last bone. It needs the
    /// SkinnedMeshRenderer, which Initialize removes when BakeVertices is set.
    /// </summary>
    public void ResetEndTransform(int id)
    {
		if (isBallon)
		{
			return;
		}

        var skinned_mesh = GetComponent<SkinnedMeshRenderer>();
        var mesh = skinned_mesh.sharedMesh;
        var bindposes = mesh.bindposes;
        var bindpose = bindposes[id == 0 ? 0 : bindposes.Length - 1].inverse;

        var tfm = GetEnd(id).tfm;

        tfm.localPosition = bindpose.ExtractPosition();
        tfm.localRotation = bindpose.ExtractRotation();
        tfm.localScale = bindpose.ExtractScale();
    }

    public PipeEnd hangingEnd
    {
        get { return GetEnd(hangingEndID); }
    }

    /// <summary>
    /// Id of the only unlinked end; -1 when both ends or neither end are linked.
    /// </summary>
    public int hangingEndID
    {
        get
        {
            bool free0 = end0.pipe == null;
            bool free1 = end1.pipe == null;

            if (free0 == free1)
            {
                return -1;
            }
            else if (free0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }

    public PipeEnd linkedEnd
    {
        get { return GetEnd(linkedEndID); }
    }

    /// <summary>
    /// Mirror of hangingEndID: the id of the only linked end, else -1.
    /// </summary>
    public int linkedEndID
    {
        get
        {
            bool has0 = end0.pipe != null;
            bool has1 = end1.pipe != null;

            if (has0 == has1)
            {
                return -1;
            }
            else if (has0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }

    /// <summary>
    /// Only the sign of flow_direction is tested, so any positive value behaves like 1; 0 gives
    /// null.
    /// </summary>
    public PipeEnd flowEnd0
    {
        get
        {
            return flow_direction == 0 ? null : (flow_direction > 0 ? end0 : end1);
        }
    }

    public PipeEnd flowEnd1
    {
        get
        {
            return flow_direction == 0 ? null : (flow_direction > 0 ? end1 : end0);
        }
    }

    public float ProgressMin
    { get { return path_points[0].w; } }

    public float ProgressMax
    { get { return path_points[path_points.Count - 1].w; } }

    /// <summary>
    /// Reads back the _FillAmount that SetAbsoluteProgress wrote; 0 until a material exists.
    /// </summary>
    public float ProgressRelative
    {
        get
        {
            var activeMaterial = ActiveMaterial;
            if (activeMaterial == null)
            {
                return 0;
            }

            return activeMaterial.GetFloat("_FillAmount");
        }
    }

    /// <summary>
    /// Mathf.Lerp clamps the fill to 0..1. Example: ProgressMin 10, ProgressMax 30 and a fill of
    /// 0.25 give 15.
    /// </summary>
    public float Progress
    {
        get
        {
            return Mathf.Lerp(ProgressMin, ProgressMax, ProgressRelative);
        }
    }


    /// <summary>
    /// The gizmo matrix is restored to identity so later gizmo drawing is unaffected.
    /// </summary>
    void OnDrawGizmos()
    {
        if (isBallon)
        {
            DrawEndGizmo_Ballon(end0, Color.black);
            DrawEndGizmo_Ballon(end1, Color.white);
            Gizmos.matrix = Matrix4x4.identity;
        }
        else
        {
            DrawEndGizmo_Pipe(end0, Color.black);
            DrawEndGizmo_Pipe(end1, Color.white);
            Gizmos.matrix = Matrix4x4.identity;
        }
    }

    /// <summary>
    /// Draws a sphere at the first or last drop with radius z, in the pipe's local space.
    /// </summary>
    void DrawEndGizmo_Ballon(PipeEnd endI, Color color)
    {
        if (endI == null) { return; }

        var local_data = drops_data[endI.id == 0 ? 0 : drops_data.Length - 1];

        var p = new Vector3(local_data.x, local_data.y, 0);
        var r = local_data.z;

        Gizmos.matrix = transform.localToWorldMatrix;

        color.a = endI.free ? 0.25f : 0.125f;
        Gizmos.color = color;
        Gizmos.DrawSphere(p, r);

        color.a = endI.free ? 0.5f : 0.25f;
        Gizmos.color = color;
        Gizmos.DrawWireSphere(p, r);
    }

    /// <summary>
    /// Draws a cube of edge dropSize at the end transform.
    /// </summary>
    void DrawEndGizmo_Pipe(PipeEnd endI, Color color)
    {
        if (endI == null || endI.tfm == null) { return; }

        Gizmos.matrix = endI.tfm.localToWorldMatrix;

        color.a = endI.free ? 0.25f : 0.125f;
        Gizmos.color = color;
        Gizmos.DrawCube(Vector3.zero, Vector3.one * endI.dropSize);

        color.a = endI.free ? 0.5f : 0.25f;
        Gizmos.color = color;
        Gizmos.DrawWireCube(Vector3.zero, Vector3.one * endI.dropSize);
    }

    /// <summary>
    /// Snaps a linked, non-free end onto the free end of a non-balloon neighbour, matching its
    /// position, its up axis and its width. The signs flip the up axis when both ids are equal: id
    /// 0 to side 0 gives -1 times 1. Example: a neighbour width of 0.6 against a dropSize of 0.4
    /// gives an x scale of 1.5. Each property is written only when it differs.
    /// </summary>
    void UpdateEnd(PipeEnd endI)
    {
        if (endI == null || endI.tfm == null) { return; }
        if (endI.free) { return; }
        if (endI.pipe != null && endI.pipe.isBallon) { return; }

        var dst_endI = endI.GetEnd();
        if (dst_endI == null) { return; }
        if (!dst_endI.free) { return; }

        var dst_tfm = dst_endI.tfm;
        if (dst_tfm == null) { return; }

        var local_pos = transform.InverseTransformPoint(dst_tfm.position);

        var s_x = endI.side == 0 ? -1 : 1;
        var s_y = endI.id == 0 ? 1 : -1;

        var local_y = transform.InverseTransformDirection(dst_tfm.up * s_x) * s_y;
        var local_rot = Quaternion.LookRotation(Vector3.forward, local_y);

        var dst_size = CalcOtherDropSize(dst_endI);
        var scale = dst_size / endI.dropSize;
        var local_scale = new Vector3(scale, endI.tfm.localScale.y, endI.tfm.localScale.z);

		if (local_pos != endI.tfm.localPosition)
		{
            endI.tfm.localPosition = local_pos;
        }
        if (local_rot != endI.tfm.localRotation)
		{ 
			endI.tfm.localRotation = local_rot;
        }
        if (local_scale != endI.tfm.localScale)
		{ 
			endI.tfm.localScale = local_scale;
        }
    }

    /// <summary>
    /// Measures another end's drop width, dropSize along its local x, in this pipe's local space,
    /// so both transforms' scales count. Example: dropSize 0.4 under a world x scale of 2, seen by
    /// an unscaled pipe, gives 0.8.
    /// </summary>
    float CalcOtherDropSize(PipeEnd dst_end)
    {
        var p0 = dst_end.tfm.TransformPoint(Vector3.left * dst_end.dropSize * 0.5f);
        var p1 = dst_end.tfm.TransformPoint(Vector3.right * dst_end.dropSize * 0.5f);

        var l0 = transform.InverseTransformPoint(p0);
        var l1 = transform.InverseTransformPoint(p1);

        return (l1 - l0).magnitude;
    }

    /// <summary>
    /// The order is required. The direction feeds the colour encoding and the inflation ends,
    /// Initialize fills drops_data and the exclusion flags, and those feed CreatePathPoints, whose
    /// output CreateWaterDrops reads. accum_dist and accum_last_p carry the running distance on to
    /// the next pipe built.
    /// </summary>
    public void Build(double spatial_resolution, ref double accum_dist, ref Vector3 accum_last_p)
    {
        DetectDirection();
        Initialize();
        CreatePathPoints(spatial_resolution, ref accum_dist, ref accum_last_p);
        CreateWaterDrops(spatial_resolution);
    }

    /// <summary>
    /// A nonzero direction is kept. Otherwise it comes from a neighbour that already has a
    /// direction (end0 gives 1, end1 gives -1), and failing that from the hanging end. It stays 0
    /// when there is no clue.
    /// </summary>
    void DetectDirection()
    {
        if (flow_direction != 0) { return; }

        if (end0.pipe != null && end0.pipe.flow_direction != 0)
        {
            flow_direction = 1;
        }
        else if (end1.pipe != null && end1.pipe.flow_direction != 0)
        {
            flow_direction = -1;
        }
        else if (hangingEndID != -1)
        {
            flow_direction = hangingEndID == 0 ? 1 : -1;
        }
    }

    /// <summary>
    /// Appends the linked end's position in this local space, with z set to half its measured
    /// width, matching the xy-plus-radius layout of balloon drops. Returns false when the end is
    /// unlinked or linked to a balloon.
    /// </summary>
    bool AddDropData(List<Vector3> drops_data_ext, PipeEnd endI)
    {
        if (endI.pipe == null) { return false; }
        if (endI.pipe.isBallon) { return false; }

        var dst_endI = endI.GetEnd();
        var p = dst_endI.tfm.position;

        p = transform.InverseTransformPoint(p);
        p.z = CalcOtherDropSize(dst_endI) * 0.5f;
        
        drops_data_ext.Add(p);

        return true;
    }

    public void Initialize()
    {
		// Balloons wrap the authored drops with the neighbours' end drops and record which ones
		// were added.
		if (isBallon)
        {
			var drops_data_ext = new List<Vector3>();

            exclude_first_point = AddDropData(drops_data_ext, end0);

			foreach (var p in drops_data)
            {
				drops_data_ext.Add(p);
            }

            exclude_last_point = AddDropData(drops_data_ext, end1);

            drops_data = drops_data_ext.ToArray();
        }
        else
        {
            var skinned_mesh = GetComponent<SkinnedMeshRenderer>();
            var mesh = skinned_mesh.sharedMesh;

            // Vertices are handled as world-space rings of n = 7, as the InverseTransformPoint and
            // worldToLocal uses below show. Each ring's centre is the midpoint of its first and
            // last vertex.
            var vertices = skinned_mesh.SkinnedVertices(true, 2);

            int n = 7;

            drops_data = new Vector3[vertices.Length / n];
            final_distance = 0;

            float[] distances = new float[vertices.Length];
            var p_d = Vector3.zero;
            // Accumulates centre-to-centre distance, gives every vertex its ring's distance, and
            // stores the centre in local space with z set to the local half width (centre to first
            // vertex).
            for (int i = 0; i < vertices.Length; i += n)
            {
                var p0 = vertices[i + 0];
                var p1 = vertices[i + (n - 1)];
                var p = (p0 + p1) * 0.5f;

                if (i > 0)
                {
                    var m = p - p_d;
                    var d = m.magnitude;
                    final_distance += d;
                }

                for(int j = 0; j < n; j++)
                {
                    distances[i + j] = final_distance;
                }

                var local_p = transform.InverseTransformPoint(p);

                var local_m = transform.InverseTransformPoint(p0) - local_p;

                local_p.z = local_m.magnitude;

                drops_data[i / n] = local_p;

                p_d = p;
            }

            var old_colors = GetMeshColors(mesh, distances.Length);
            var new_colors = new Color[old_colors.Length];

            // RGB encodes the distance normalised to 0..1, reversed for negative flow, and keeps
            // the old alpha. Example: a ring 3 along a 12 long pipe gives 0.25, or 0.75 when the
            // flow is reversed.
            for (int i = 0; i < distances.Length; i++)
            {
                var v = distances[i] / final_distance;
                if (flow_direction < 0)
                {
                    v = 1 - v;
                }

                var c = (Color)(v).EncodeFloatRGBA();

                c.a = old_colors[i].a;
                new_colors[i] = c;
            }

            var new_mesh = mesh.CopyMesh();

            new_mesh.colors = new_colors;

            var old_uv = mesh.uv;
            var new_uv3 = new Vector2[vertices.Length];

            // Every vertex of a ring gets the mean of the ring's first and last uv in uv3.
            for (int i = 0; i < vertices.Length; i += n)
            {
				var uv0 = old_uv[i];
				var uv1 = old_uv[i + (n - 1)];

				new_uv3[i + 0] = new_uv3[i + 1] = new_uv3[i + 2] = new_uv3[i + 3] = new_uv3[i + 4] = new_uv3[i + 5] = new_uv3[i + 6] = (uv0 + uv1) * 0.5f;
            }

            new_mesh.uv3 = new_uv3;

            // A new Material copied from the shared one, so the per-pipe float values stay on this
            // pipe.
            var material = new Material(skinned_mesh.sharedMaterial);

            material.SetFloat("_InflationScale", InflationScale);
            // Inflation follows the flow: _InflateEnd0 comes from the flow start, falling back to
            // end0 and end1 when the direction is 0.
            material.SetFloat("_InflateEnd0", (flowEnd0 ?? end0).inflation);
            material.SetFloat("_InflateEnd1", (flowEnd1 ?? end1).inflation);

            // Bakes the vertices into local space and swaps the skinned renderer for static
            // components.
            if (BakeVertices)
            {
                var w2l = transform.worldToLocalMatrix;

                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = w2l.MultiplyPoint3x4(vertices[i]);
                }

                new_mesh.vertices = vertices;
                new_mesh.RecalculateBounds();

                DestroyImmediate(skinned_mesh);

                var mesh_filter = gameObject.AddComponent<MeshFilter>();
                mesh_filter.sharedMesh = new_mesh;

                var mesh_renderer = gameObject.AddComponent<MeshRenderer>();
                mesh_renderer.sharedMaterial = material;
            }
            else
            {
                skinned_mesh.sharedMesh = new_mesh;
                skinned_mesh.sharedMaterial = material;
            }

            ActiveMaterial = material;
        }
    }

	/// <summary>
	/// When mesh.colors is shorter than vcount (for example empty), the array is grown and filled
	/// from colors32 from that point on. Entries beyond colors32 keep the default colour.
	/// </summary>
	Color[] GetMeshColors(Mesh mesh, int vcount = -1)
	{
		if (vcount < 0)
		{
			vcount = mesh.vertexCount;
		}

		var colors = mesh.colors;

		if (colors.Length < vcount)
		{
			var n = colors.Length;

			Array.Resize(ref colors, vcount);

			var colors32 = mesh.colors32;
			for (var i = n; i < colors32.Length; i++)
			{
				colors[i] = colors32[i];
			}
		}

		return colors;
	}

	/// <summary>
	/// Walks the drops in flow order with a four-drop window (previous, current, next, after next),
	/// clamped at the array ends, and samples the spline across each step.
	/// </summary>
	public void CreatePathPoints(double spatial_resolution, ref double accum_dist, ref Vector3 accum_last_p)
    {
        var tfm = transform;
        var data = drops_data;
        if (data.Length == 0) { return; }

        path_points = new List<Vector4>();

        var spl = new SplineInterpolator(isLinear ? SplineType.Linear : SplineType.Bezier);
        
        // Any accumulated distance at or below the smallest positive float counts as zero, so the
        // first sample of the chain adds no distance.
        bool is_first_pipe = accum_dist <= 1.401298464324817E-45f;

		int start_index, finish_index;
		int delta, off0, off1, off2, off3;

		// The offsets point the window along the flow, so a negative direction walks from the last
		// drop backwards.
		if (flow_direction >= 0)
        {
            start_index = 0;
            finish_index = data.Length - 1;
            delta = 1;
            off0 = -1;
            off1 = 0;
            off2 = 1;
            off3 = 2;
        }
		else
		{
			start_index = data.Length - 1;
			finish_index = 0;
			delta = -1;
			off0 = 1;
			off1 = 0;
			off2 = -1;
			off3 = -2;
		}
		// auto_finish_index is one step in from the start when the first drop came from a
		// neighbour, and auto_start_index is one step back from the end likewise. If an index is
		// never visited, the default values set below remain.
		int auto_finish_index = exclude_first_point ? start_index + delta : start_index;
		int auto_start_index = exclude_last_point ? finish_index - delta : finish_index;

		ManualSegmentStart = (float)accum_dist;
		ManualSegmentFinish = (float)(accum_dist + (spatial_resolution * 0.25f));

		var splits_idxs = new List<int>();
		splits_idxs.Add(0);

		Vector3
			p0, lp0,
			p1, lp1,
			p2, lp2,
			p3, lp3
		;

		p0 = p1 = p2 = p3 = lp0 = lp1 = lp2 = lp3 = Vector3.zero;

		int last_index = data.Length - 1;
		// The finish index is never visited itself; the last drop only enters through the window.
		// After the first step, the window shifts by one and loads a single new drop.
		for (int i = start_index; i != finish_index; i += delta)
		{
			// flatten the points and switch to world locations

			if (i == start_index)
            {
				lp0 = data[Mathf.Clamp(i + off0, 0, last_index)];
				lp1 = data[Mathf.Clamp(i + off1, 0, last_index)];
				lp2 = data[Mathf.Clamp(i + off2, 0, last_index)];
				lp3 = data[Mathf.Clamp(i + off3, 0, last_index)];

				p0 = tfm.TransformPoint(lp0.To2D().To3D());
				p1 = tfm.TransformPoint(lp1.To2D().To3D());
				p2 = tfm.TransformPoint(lp2.To2D().To3D());
                p3 = tfm.TransformPoint(lp3.To2D().To3D());
            }
            else
			{
				lp0 = lp1; lp1 = lp2; lp2 = lp3;

				lp3 = data[Mathf.Clamp(i + off3, 0, last_index)];

				p0 = p1; p1 = p2; p2 = p3;

				p3 = tfm.TransformPoint(lp3.To2D().To3D());
            }

			// check that that's the manual area start / finish points
			if (i == auto_finish_index)
			{
                ManualSegmentStart = (float)accum_dist;
			}
			if (i == auto_start_index)
			{
                ManualSegmentFinish = (float)accum_dist;
			}

			// calc spatial resolution for the current ball segment
			float v;
			{
                // The sample count follows the window's polyline length over 0.95 of the
                // resolution, with at least 5. Example: a length of 2.0 at resolution 0.1 gives
                // 21.05, rounded up to 22.
                float d0 = (p1 - p0).magnitude;
                float d1 = (p2 - p1).magnitude;
                float d2 = (p3 - p2).magnitude;

                v = d0 + d1 + d2;
            }

			int n = Mathf.CeilToInt(v / (float)(spatial_resolution * 0.95));
            n = Mathf.Max(n, 5);

            // At auto_start_index one extra sample at u = 1 is taken.
            int start = i != auto_start_index ? 0 : 1;
            for (int j = 0; j < n + start; j++)
			{
				float u = (float)j / n;
                var m = spl[u];
				
                // p blends the unflattened local drops, so z keeps the radius; p3d blends the
                // flattened world points and is used only for distance, measured in xy.
                var p = lp0 * m.x + lp1 * m.y + lp2 * m.z + lp3 * m.w;
				var p3d = p0 * m.x + p1 * m.y + p2 * m.z + p3 * m.w;

				if (is_first_pipe)
                {
                    accum_last_p = p3d;
                    is_first_pipe = false;
                }

                accum_dist += ((Vector2)p3d - (Vector2)accum_last_p).magnitude;

                path_points.Add(new Vector4(p.x, p.y, p.z, (float)accum_dist));

                accum_last_p = p3d;
            }

            // Records the last sample of each step so simplification can run per step.
            splits_idxs.Add(path_points.Count - 1);
        }

		// Neighbouring ranges share a boundary index, and SimplifyPath adds i0 only to an empty
		// list, so each shared point is kept once.
		if (isBallon)
        {
            simplified_points = new List<Vector4>();
			float epsilon = (float)spatial_resolution * 0.5f;

            for (int i = 0; i < splits_idxs.Count - 1; i++)
            {
                SimplifyPath(path_points, simplified_points, epsilon, splits_idxs[i], splits_idxs[i + 1]);
            }
		}
    }

    /// <summary>
    /// Recursive simplification in the manner of Ramer–Douglas–Peucker, on xy only. It splits at
    /// the point farthest from the chord when that point lies beyond epsilon, otherwise it keeps
    /// just the range's end. Example: (0,0), (1,0.3), (2,0) with epsilon 0.25 keep the middle
    /// point. When the ends coincide, dir is zero and only the ends are kept.
    /// </summary>
    static void SimplifyPath(List<Vector4> points, List<Vector4> kept_points, float epsilon, int i0 = 0, int i1 = -1)
    {
        if (i1 < 0)
        {
            i1 = points.Count - 1;
        }

        float max_dist = 0;
        int index = -1;

        var p0 = points[i0].To3D(); p0.z = 0;
        var p1 = points[i1].To3D(); p1.z = 0;

        var dir = (p1 - p0).normalized;

        for (int i = i0 + 1; i < i1; i++)
        {
            var p = points[i].To3D(); p.z = 0;
            var p2 = p - p0;

            var dist = Vector3.Cross(p2, dir).magnitude;

            if (dist > max_dist)
            {
                index = i;
                max_dist = dist;
            }
        }

        if (max_dist > epsilon && index != -1)
        {
            SimplifyPath(points, kept_points, epsilon, i0, index);
            SimplifyPath(points, kept_points, epsilon, index, i1);
        }
        else
        {
            if (kept_points.Count == 0)
            { kept_points.Add(points[i0]); }
            kept_points.Add(points[i1]);
        }
    }

    public void CreateWaterDrops(double spatial_resolution)
	{
		// Balloons only: resamples the simplified path, recomputes final_distance in world space,
		// and emits one quad per sample on a child object offset along forward by WaterZOffset.
		if (isBallon)
        {
            water_drops_obj = new GameObject("water_drops");
            var waterDrops = water_drops_obj.transform;

            waterDrops.ResetToParent(transform);
            waterDrops.localPosition += Vector3.forward * WaterZOffset;

            var waterDropsFilter = water_drops_obj.EnsureComponent<MeshFilter>();
            var waterDropsRender = water_drops_obj.EnsureComponent<MeshRenderer>();

            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var colors = new List<Color>();
            var triangles = new List<int>();

            float fromProgress = ProgressMin;
            float toProgress = ProgressMax;
            float progress_range = toProgress - fromProgress;
            progress_range = progress_range > Mathf.Epsilon ? 1 / progress_range : 1;

            var simplified_points_l = simplified_points;
            var path_points_l = new List<Vector4>();

            final_distance = 0;

            int last_i = simplified_points_l.Count - 1;

            Vector3 last_v = Vector3.zero;
            for (int i = 0; i < last_i; i++)
            {
                int i0 = i;
                int i1 = i + 1;

                var v0 = simplified_points_l[i0];
                var v1 = simplified_points_l[i1];

                // The step is the larger of a fifth of the smaller radius and the resolution.
                // Example: radii 0.5 and 1.0 at resolution 0.05 give a step of 0.1, so a segment
                // 0.35 long gets n = 4.
                float rs = Mathf.Min(Mathf.Abs(v0.z), Mathf.Abs(v1.z));
				float rss = Mathf.Max(rs * 0.2f, (float)spatial_resolution);
                var d = (v1 - v0).To2D();
                int n = Mathf.CeilToInt(d.magnitude / rss);
                n = Mathf.Max(n, 1);

                // Only the final segment includes u = 1; the others stop one step short so shared
                // endpoints are not repeated.
                int lastStep = i1 >= last_i ? n : (n - 1);
                for (int j = 0; j <= lastStep; j++)
                {
                    float u = (float)j / n;
                    var p = Vector4.Lerp(v0, v1, u);

                    var q = transform.TransformPoint(new Vector3(p.x, p.y, 0));

                    if (path_points_l.Count > 0)
                    {
                        final_distance += (q - last_v).magnitude;
                    }

                    p.w = final_distance;

                    path_points_l.Add(p);
                    last_v = q;
                }
            }

            // Normalises distances to 0..1; for zero length the factor is 1 and w stays 0.
            float fdi = final_distance > float.Epsilon ? 1.0f / final_distance : 1;

            for (int i = 0; i < path_points_l.Count; i++)
            {
                var p = path_points_l[i];

                float w = p.w * fdi;

                int index_vertices = vertices.Count;

                // A square of half size z around the sample, with the normalised distance stored
                // in the vertex z, a random colour shared by its four vertices, and two triangles.
                var v0 = new Vector3(p.x - p.z, p.y - p.z, w);
                var v1 = new Vector3(p.x - p.z, p.y + p.z, w);
                var v2 = new Vector3(p.x + p.z, p.y + p.z, w);
                var v3 = new Vector3(p.x + p.z, p.y - p.z, w);

                var uv0 = new Vector2(0, 0);
                var uv1 = new Vector2(0, 1);
                var uv2 = new Vector2(1, 1);
                var uv3 = new Vector2(1, 0);

                var color = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));

				vertices.Add(v0); vertices.Add(v1); vertices.Add(v2); vertices.Add(v3);
				uvs.Add(uv0); uvs.Add(uv1); uvs.Add(uv2); uvs.Add(uv3);
                colors.Add(color); colors.Add(color); colors.Add(color); colors.Add(color);

				triangles.Add(index_vertices + 0); triangles.Add(index_vertices + 1); triangles.Add(index_vertices + 2);
				triangles.Add(index_vertices + 0); triangles.Add(index_vertices + 2); triangles.Add(index_vertices + 3);
			}

            var mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.colors = colors.ToArray();
            mesh.triangles = triangles.ToArray();
			mesh.RecalculateBounds();

			waterDropsFilter.sharedMesh = mesh;

            var material = new Material(WaterMaterial);
            waterDropsRender.sharedMaterial = material;

            ActiveMaterial = material;
        }
    }

    /// <summary>
    /// Set by Initialize for pipes and by CreateWaterDrops for balloons; the setters below do
    /// nothing while it is null.
    /// </summary>
    Material ActiveMaterial;

    /// <summary>
    /// Tiling is the inverse of scale: a scale of 4 gives 0.25.
    /// </summary>
    public void SetWaterParams(Texture water_frame, float scale, Color color)
    {
        var activeMaterial = ActiveMaterial;
        if (activeMaterial == null) { return; }

        activeMaterial.SetTexture("_WaterTex", water_frame);
        activeMaterial.SetTextureScale("_WaterTex", Vector2.one * (1 / scale));
        activeMaterial.color = color;
    }

    /// <summary>
    /// Maps an absolute distance onto ProgressMin..ProgressMax, using a factor of 1 for a near-zero
    /// range, and the fade length onto final_distance. Example: min 10, max 30 and progress 15 give
    /// 0.25, and an inflation length of 2 over a distance of 20 gives 0.1. The fill counts as
    /// partial strictly between 0 and 1 plus the fade, so 1.05 with a 0.1 fade is still partial.
    /// </summary>
    public void SetAbsoluteProgress(float progress, float InflationLength)
    {
        var activeMaterial = ActiveMaterial;
        if (activeMaterial == null) { return; }

		float fromProgress = ProgressMin;
		float toProgress = ProgressMax;

		float progress_range = toProgress - fromProgress;
		progress_range = progress_range > Mathf.Epsilon ? 1 / progress_range : 1;

        float relative_progress = (progress - fromProgress) * progress_range;
        float inflationLengthRelative = InflationLength / final_distance;

        activeMaterial.SetFloat("_FillAmount", relative_progress);
		activeMaterial.SetFloat("_FillFade", inflationLengthRelative);

		if (relative_progress <= 0 || relative_progress >= 1 + inflationLengthRelative)
        {
			activeMaterial.DisableKeyword("PARTIALLY_FILLED");
			activeMaterial.EnableKeyword("NOT_PARTIALLY_FILLED");
        }
        else
        {
			activeMaterial.EnableKeyword("PARTIALLY_FILLED");
			activeMaterial.DisableKeyword("NOT_PARTIALLY_FILLED");
        }
    }

	/// <summary>
	/// Pipes only; balloons return at once.
	/// </summary>
	public void SetPipeColorization(float colorization)
	{
        if (isBallon)
        {
            return;
        }

		var activeMaterial = ActiveMaterial;
		if (activeMaterial == null) { return; }

		activeMaterial.SetFloat("_Colorization", colorization);
	}

    /// <summary>
    /// Balloons only. An amplitude of 0 or less turns the wave keyword off.
    /// </summary>
    public void SetWave(float ampl, float phase)
    {
        if (!isBallon)
        {
            return;
        }

		var activeMaterial = ActiveMaterial;
		if (activeMaterial == null) { return; }

		activeMaterial.SetFloat("_WaveAmpl", ampl);
		activeMaterial.SetFloat("_WavePhase", phase);

        if (ampl <= 0)
        {
			activeMaterial.DisableKeyword("WAVE_ON");
			activeMaterial.EnableKeyword("WAVE_OFF");
        }
        else
        {
			activeMaterial.EnableKeyword("WAVE_ON");
			activeMaterial.DisableKeyword("WAVE_OFF");
        }
    }
}

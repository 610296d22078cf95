// Part of the Unity engine stand-in: replaces UnityEngine.Mesh, MeshFilter and Sprite (geometry data kept and copied as Unity does; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Getters return copies, setters copy in; a channel whose length differs from the vertex count is refused.
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        Vector2[] m_UV2 = new Vector2[0];
        Vector2[] m_UV3 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh()
        {
        }

        public int vertexCount
        {
            get { return m_Vertices.Length; }
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                var v = value ?? new Vector3[0];
                if (v.Length != m_Vertices.Length)
                {
                    // Unity resizes the other channels with the vertex buffer.
                    Array.Resize(ref m_Normals, m_Normals.Length == 0 ? 0 : v.Length);
                    Array.Resize(ref m_UV, m_UV.Length == 0 ? 0 : v.Length);
                    Array.Resize(ref m_UV2, m_UV2.Length == 0 ? 0 : v.Length);
                    Array.Resize(ref m_UV3, m_UV3.Length == 0 ? 0 : v.Length);
                    Array.Resize(ref m_Colors, m_Colors.Length == 0 ? 0 : v.Length);
                }
                m_Vertices = (Vector3[])v.Clone();
            }
        }

        T[] Channel<T>(T[] value, string name)
        {
            if (value == null || value.Length == 0)
            {
                return new T[0];
            }
            if (value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + name + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return null;
            }
            return (T[])value.Clone();
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = Channel(value, "normals") ?? m_Normals; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = Channel(value, "uv") ?? m_UV; }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])m_UV2.Clone(); }
            set { m_UV2 = Channel(value, "uv2") ?? m_UV2; }
        }

        public Vector2[] uv3
        {
            get { return (Vector2[])m_UV3.Clone(); }
            set { m_UV3 = Channel(value, "uv3") ?? m_UV3; }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = Channel(value, "colors") ?? m_Colors; }
        }

        public Color32[] colors32
        {
            get { return Array.ConvertAll(m_Colors, c => (Color32)c); }
            set
            {
                var c = Channel(value, "colors32");
                if (c != null)
                {
                    m_Colors = Array.ConvertAll(c, x => (Color)x);
                }
            }
        }

        public Matrix4x4[] bindposes
        {
            get { return (Matrix4x4[])m_Bindposes.Clone(); }
            set { m_Bindposes = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone(); }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0)
                {
                    return;
                }
                while (m_SubMeshes.Count < value)
                {
                    m_SubMeshes.Add(new int[0]);
                }
                if (m_SubMeshes.Count > value)
                {
                    m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
                }
            }
        }

        // All submeshes' triangles; setting makes one submesh and recalculates the bounds.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var t in m_SubMeshes)
                {
                    all.AddRange(t);
                }
                return all.ToArray();
            }
            set
            {
                if (CheckIndices(value))
                {
                    m_SubMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() };
                    RecalculateBounds();
                }
            }
        }

        bool CheckIndices(int[] t)
        {
            if (t == null)
            {
                return true;
            }
            if (t.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in t)
            {
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            }
            return true;
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            }
            return (int[])m_SubMeshes[submesh].Clone();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            SetTriangles(triangles, submesh, true);
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (CheckIndices(triangles))
            {
                m_SubMeshes[submesh] = (int[])(triangles ?? new int[0]).Clone();
                if (calculateBounds)
                {
                    RecalculateBounds();
                }
            }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices)
            {
                b.Encapsulate(v);
            }
            m_Bounds = b;
        }

        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var t in m_SubMeshes)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    var f = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
                    n[t[i]] += f;
                    n[t[i + 1]] += f;
                    n[t[i + 2]] += f;
                }
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            m_Normals = n;
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_UV = new Vector2[0];
            m_UV2 = new Vector2[0];
            m_UV3 = new Vector2[0];
            m_Colors = new Color[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = default(Bounds);
        }

        // A hint to the GPU upload in Unity; the data stays as it is.
        public void MarkDynamic()
        {
        }

        // World-space triangles for the mesh collider (first hit of the ray, with its uv).
        internal bool Raycast(Matrix4x4 toWorld, Ray ray, float maxDistance, out float distance, out Vector2 uv, out Vector3 normal)
        {
            distance = float.MaxValue;
            uv = Vector2.zero;
            normal = Vector3.zero;
            bool hit = false;
            var w = new Vector3[m_Vertices.Length];
            for (int i = 0; i < w.Length; i++)
            {
                w[i] = toWorld.MultiplyPoint3x4(m_Vertices[i]);
            }
            foreach (var t in m_SubMeshes)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = w[t[i]], e1 = w[t[i + 1]] - a, e2 = w[t[i + 2]] - a;
                    var p = Vector3.Cross(ray.direction, e2);
                    float det = Vector3.Dot(e1, p);
                    if (det < 1e-12f)
                    {
                        continue;
                    }
                    var s = ray.origin - a;
                    float bu = Vector3.Dot(s, p) / det;
                    var q = Vector3.Cross(s, e1);
                    float bv = Vector3.Dot(ray.direction, q) / det;
                    float d = Vector3.Dot(e2, q) / det;
                    if (bu < 0f || bv < 0f || bu + bv > 1f || d < 0f || d > maxDistance || d >= distance)
                    {
                        continue;
                    }
                    hit = true;
                    distance = d;
                    normal = Vector3.Cross(e1, e2).normalized;
                    if (m_UV.Length == m_Vertices.Length)
                    {
                        uv = m_UV[t[i]] * (1f - bu - bv) + m_UV[t[i + 1]] * bu + m_UV[t[i + 2]] * bv;
                    }
                }
            }
            return hit;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_OwnsMesh;

        internal override void AfterClone(Object original)
        {
            m_OwnsMesh = false;
        }

        public Mesh sharedMesh
        {
            get { return m_Mesh ? m_Mesh : null; }
            set
            {
                m_Mesh = value;
                m_OwnsMesh = false;
            }
        }

        // The filter's own copy, made on first access (Unity's instance semantics).
        public Mesh mesh
        {
            get
            {
                if (!m_OwnsMesh || !m_Mesh)
                {
                    var copy = m_Mesh ? Instantiate(m_Mesh) : new Mesh();
                    copy.name = m_Mesh ? m_Mesh.name + " Instance" : "";
                    m_Mesh = copy;
                    m_OwnsMesh = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_OwnsMesh = true;
            }
        }
    }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit;

        Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        // pivot is normalized to the rect, as Unity takes it; Sprite.pivot answers in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture is null)
            {
                Debug.LogError("Sprite.Create: texture is null");
                return null;
            }
            if (rect.xMin < 0f || rect.yMin < 0f || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite: the rect is outside the texture.");
                return null;
            }
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit,
                m_Name = texture.name
            };
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        public Rect rect
        {
            get { return m_Rect; }
        }

        public Rect textureRect
        {
            get { return m_Rect; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
        }

        public float pixelsPerUnit
        {
            get { return m_PixelsPerUnit; }
        }

        // Local units: the rect around the pivot, scaled by pixelsPerUnit.
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
                var center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }
}

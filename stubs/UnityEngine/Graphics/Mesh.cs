// Part of the Unity engine stand-in: replaces UnityEngine.Mesh, MeshFilter and Sprite (geometry data kept and copied as Unity does; nothing is drawn).
using System;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }

        public int boneIndex1 { get; set; }

        public int boneIndex2 { get; set; }

        public int boneIndex3 { get; set; }

        public float weight0 { get; set; }

        public float weight1 { get; set; }

        public float weight2 { get; set; }

        public float weight3 { get; set; }
    }

    // Getters return copies, setters copy in; a channel whose length differs from the vertex count is refused.
    public sealed class Mesh : Object
    {
        /// <summary>
        /// Unity's Mesh also stores normals, tangents, further uv channels and submeshes, while
        /// this stub keeps only these channels and one index list. As a result, only these are
        /// resized when the vertex count changes, and only these are cleared by Clear.
        /// </summary>
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        Vector2[] m_UV3 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        BoneWeight[] m_BoneWeights = new BoneWeight[0];
        int[] m_Triangles = new int[0];
        Bounds m_Bounds;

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
                foreach (int i in m_Triangles)
                {
                    if (i >= v.Length)
                    {
                        Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                        return;
                    }
                }
                if (v.Length != m_Vertices.Length)
                {
                    // Unity resizes the other channels with the vertex buffer.
                    Array.Resize(ref m_UV, m_UV.Length == 0 ? 0 : v.Length);
                    Array.Resize(ref m_UV3, m_UV3.Length == 0 ? 0 : v.Length);
                    Array.Resize(ref m_Colors, m_Colors.Length == 0 ? 0 : v.Length);
                    Array.Resize(ref m_BoneWeights, m_BoneWeights.Length == 0 ? 0 : v.Length);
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

        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = Channel(value, "uv") ?? m_UV; }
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

        public BoneWeight[] boneWeights
        {
            get { return (BoneWeight[])m_BoneWeights.Clone(); }
            set { m_BoneWeights = Channel(value, "boneWeights") ?? m_BoneWeights; }
        }

        // Setting recalculates the bounds, as in Unity.
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                if (CheckIndices(value))
                {
                    m_Triangles = (int[])(value ?? new int[0]).Clone();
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

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_UV = new Vector2[0];
            m_UV3 = new Vector2[0];
            m_Colors = new Color[0];
            m_BoneWeights = new BoneWeight[0];
            m_Triangles = new int[0];
            m_Bounds = default(Bounds);
        }

        // A hint to the GPU upload in Unity; the data stays as it is.
        public void MarkDynamic()
        {
        }

        // The mesh collider's query: the nearest front face (Unity's winding) hit by the ray, with its uv.
        internal bool Raycast(Matrix4x4 toWorld, Ray ray, float maxDistance, out float distance, out Vector2 uv)
        {
            distance = float.PositiveInfinity;
            uv = Vector2.zero;
            bool hit = false;
            var w = Array.ConvertAll(m_Vertices, v => toWorld.MultiplyPoint3x4(v));
            var t = m_Triangles;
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
                var q = Vector3.Cross(s, e1);
                float bu = Vector3.Dot(s, p) / det, bv = Vector3.Dot(ray.direction, q) / det, d = Vector3.Dot(e2, q) / det;
                if (bu < 0f || bv < 0f || bu + bv > 1f || d < 0f || d > maxDistance || d >= distance)
                {
                    continue;
                }
                distance = d;
                hit = true;
                if (m_UV.Length == m_Vertices.Length)
                {
                    uv = m_UV[t[i]] * (1f - bu - bv) + m_UV[t[i + 1]] * bu + m_UV[t[i + 2]] * bv;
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

        // The corners of the rect in local units around the pivot (Unity's full-rect sprite mesh).
        public Vector2[] vertices
        {
            // Unity's Sprite.Create defaults to a tight mesh traced around the opaque pixels,
            // which can have more vertices than this. This stub always gives just the four rect
            // corners, top pair first.
            get
            {
                float x0 = -m_Pivot.x / m_PixelsPerUnit, y0 = -m_Pivot.y / m_PixelsPerUnit;
                float x1 = x0 + m_Rect.width / m_PixelsPerUnit, y1 = y0 + m_Rect.height / m_PixelsPerUnit;
                return new[] { new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x0, y0), new Vector2(x1, y0) };
            }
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

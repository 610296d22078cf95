// Part of the Unity engine stand-in: replaces UnityEngine.UIVertex and UnityEngine.UI.VertexHelper (vertex and index lists of a UI mesh).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero,
            normal = Vector3.back,
            tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255),
            uv0 = Vector4.zero,
            uv1 = Vector4.zero
        };
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount
        {
            get { return m_Vertices.Count; }
        }

        public int currentIndexCount
        {
            get { return m_Indices.Count; }
        }

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position;
            v.color = color;
            v.uv0 = uv0;
            m_Vertices.Add(v);
        }

        public void AddVert(UIVertex v)
        {
            m_Vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        // Four vertices as two triangles (0,1,2) and (2,3,0).
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = m_Vertices.Count;
            for (int i = 0; i < 4; i++)
            {
                m_Vertices.Add(verts[i]);
            }
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = m_Vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Vertices[i] = vertex;
        }

        public void FillMesh(Mesh mesh)
        {
            if (m_Vertices.Count >= 65000)
            {
                throw new ArgumentException("Mesh can not have more than 65000 vertices");
            }
            // Only positions, colours and uv0 reach the mesh here, unlike Unity's FillMesh, which
            // also copies normals, tangents and the other UV channels.
            int n = m_Vertices.Count;
            var positions = new Vector3[n];
            var colors = new Color32[n];
            var uv = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                positions[i] = m_Vertices[i].position;
                colors[i] = m_Vertices[i].color;
                uv[i] = m_Vertices[i].uv0;
            }
            mesh.Clear();
            mesh.vertices = positions;
            mesh.colors32 = colors;
            mesh.uv = uv;
            mesh.triangles = m_Indices.ToArray();
            mesh.RecalculateBounds();
        }

        public void Dispose()
        {
            Clear();
        }

        internal UIVertex[] Vertices()
        {
            return m_Vertices.ToArray();
        }

        internal int[] Indices()
        {
            return m_Indices.ToArray();
        }
    }
}

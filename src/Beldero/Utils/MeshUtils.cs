// Mesh helpers: flat quads for sprites and tiles, copies, skinned vertex positions, and bounds of the vertices of
// mesh, skinned, sprite and UI objects in a given space.
using UnityEngine;

namespace Beldero.Utils
{
    public static class MeshUtils
    {
        // A quad over the rect (corners min, top-left, max, bottom-right) with uvs 0..1; a dynamic mesh expects its
        // vertices to be rewritten often.
        public static Mesh SpriteMesh(Rect r, bool dynamic = true)
        {
            var mesh = new Mesh();
            if (dynamic)
            {
                mesh.MarkDynamic();
            }
            mesh.SetSpriteMesh(null, r);
            return mesh;
        }

        // Makes the mesh a quad: vertices over verts at depth z, uvs over uvs (the sprite's texture area when a
        // sprite is given, else 0..1 when uvs is empty), optional vertex colour, bounds over bounds when given.
        public static Mesh SetSpriteMesh(this Mesh mesh, Sprite sprite, Rect verts, float z = 0f, Rect uvs = default(Rect), Color? color = null, Rect bounds = default(Rect))
        {
            if (sprite != null && sprite.texture != null)
            {
                var tr = sprite.textureRect;
                uvs = new Rect(tr.x / sprite.texture.width, tr.y / sprite.texture.height, tr.width / sprite.texture.width, tr.height / sprite.texture.height);
            }
            else if (uvs == default(Rect))
            {
                uvs = new Rect(0f, 0f, 1f, 1f);
            }
            mesh.Clear();
            mesh.vertices = new[]
            {
                new Vector3(verts.xMin, verts.yMin, z), new Vector3(verts.xMin, verts.yMax, z),
                new Vector3(verts.xMax, verts.yMax, z), new Vector3(verts.xMax, verts.yMin, z)
            };
            mesh.uv = new[]
            {
                new Vector2(uvs.xMin, uvs.yMin), new Vector2(uvs.xMin, uvs.yMax),
                new Vector2(uvs.xMax, uvs.yMax), new Vector2(uvs.xMax, uvs.yMin)
            };
            if (color.HasValue)
            {
                mesh.colors = new[] { color.Value, color.Value, color.Value, color.Value };
            }
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            if (bounds == default(Rect))
            {
                mesh.RecalculateBounds();
            }
            else
            {
                mesh.bounds = new Bounds(new Vector3(bounds.center.x, bounds.center.y, z), new Vector3(bounds.width, bounds.height, 0f));
            }
            return mesh;
        }

        // A separate copy of the mesh's data.
        public static Mesh CopyMesh(this Mesh mesh)
        {
            return Object.Instantiate(mesh);
        }

        // The current vertex positions of the skinned mesh (in world space, or the renderer's local space), blending
        // at most `bones` bone weights per vertex (all four when bones is below 1).
        public static Vector3[] SkinnedVertices(this SkinnedMeshRenderer smr, bool world_space = true, int bones = 4)
        {
            var mesh = smr.sharedMesh;
            var vertices = mesh.vertices;
            var weights = mesh.boneWeights;
            var bindposes = mesh.bindposes;
            var boneTfms = smr.bones;
            if (weights.Length != vertices.Length || boneTfms.Length == 0)
            {
                var l2w = smr.transform.localToWorldMatrix;
                for (int i = 0; i < vertices.Length && world_space; i++)
                {
                    vertices[i] = l2w.MultiplyPoint3x4(vertices[i]);
                }
                return vertices;
            }
            var skin = new Matrix4x4[boneTfms.Length];
            for (int b = 0; b < skin.Length; b++)
            {
                skin[b] = boneTfms[b] != null ? boneTfms[b].localToWorldMatrix * bindposes[b] : smr.transform.localToWorldMatrix;
            }
            int n = bones < 1 || bones > 4 ? 4 : bones;
            var w2l = smr.transform.worldToLocalMatrix;
            var index = new int[4];
            var weight = new float[4];
            for (int i = 0; i < vertices.Length; i++)
            {
                var bw = weights[i];
                index[0] = bw.boneIndex0; index[1] = bw.boneIndex1; index[2] = bw.boneIndex2; index[3] = bw.boneIndex3;
                weight[0] = bw.weight0; weight[1] = bw.weight1; weight[2] = bw.weight2; weight[3] = bw.weight3;
                float total = 0f;
                var p = Vector3.zero;
                for (int k = 0; k < n; k++)
                {
                    if (weight[k] > 0f)
                    {
                        p += skin[index[k]].MultiplyPoint3x4(vertices[i]) * weight[k];
                        total += weight[k];
                    }
                }
                p = total > 0f ? p / total : smr.transform.localToWorldMatrix.MultiplyPoint3x4(vertices[i]);
                vertices[i] = world_space ? p : w2l.MultiplyPoint3x4(p);
            }
            return vertices;
        }

        public static void UpdateBounds(MeshFilter filter, Matrix4x4 matrix, ref Bounds bounds, ref int count, bool use_verts = true)
        {
            var mesh = filter.sharedMesh;
            if (mesh == null)
            {
                return;
            }
            var m = matrix * filter.transform.localToWorldMatrix;
            if (use_verts)
            {
                Add(mesh.vertices, m, ref bounds, ref count);
            }
            else
            {
                AddCorners(mesh.bounds, m, ref bounds, ref count);
            }
        }

        public static void UpdateBounds(SkinnedMeshRenderer smr, Matrix4x4 matrix, ref Bounds bounds, ref int count, bool use_verts = true, int bones = 4)
        {
            if (use_verts && smr.sharedMesh != null)
            {
                Add(smr.SkinnedVertices(true, bones), matrix, ref bounds, ref count);
            }
            else
            {
                AddCorners(smr.bounds, matrix, ref bounds, ref count);
            }
        }

        public static void UpdateBounds(SpriteRenderer sr, Matrix4x4 matrix, ref Bounds bounds, ref int count, bool use_verts = true)
        {
            var sprite = sr.sprite;
            if (sprite == null)
            {
                return;
            }
            var m = matrix * sr.transform.localToWorldMatrix;
            if (use_verts)
            {
                var v2 = sprite.vertices;
                var v3 = new Vector3[v2.Length];
                for (int i = 0; i < v2.Length; i++)
                {
                    v3[i] = v2[i];
                }
                Add(v3, m, ref bounds, ref count);
            }
            else
            {
                AddCorners(sprite.bounds, m, ref bounds, ref count);
            }
        }

        public static void UpdateBounds(RectTransform rtfm, Matrix4x4 matrix, ref Bounds bounds, ref int count)
        {
            var r = rtfm.rect;
            var corners = new Vector3[] { new Vector3(r.xMin, r.yMin), new Vector3(r.xMin, r.yMax), new Vector3(r.xMax, r.yMax), new Vector3(r.xMax, r.yMin) };
            Add(corners, matrix * rtfm.localToWorldMatrix, ref bounds, ref count);
        }

        static void AddCorners(Bounds b, Matrix4x4 m, ref Bounds bounds, ref int count)
        {
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                corners[i] = b.vertex(i & 1, (i >> 1) & 1, (i >> 2) & 1);
            }
            Add(corners, m, ref bounds, ref count);
        }

        // Grows the bounds by the transformed points; the first point of all (count 0) starts them.
        static void Add(Vector3[] points, Matrix4x4 m, ref Bounds bounds, ref int count)
        {
            foreach (var point in points)
            {
                var p = m.MultiplyPoint3x4(point);
                if (count == 0)
                {
                    bounds = new Bounds(p, Vector3.zero);
                }
                else
                {
                    bounds.Encapsulate(p);
                }
                count++;
            }
        }
    }
}

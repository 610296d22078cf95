// Part of the Unity engine stand-in: replaces UnityEngine.Collider, BoxCollider, MeshCollider, RaycastHit and Physics (ray queries against the colliders' real shapes; no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;

        public float distance { get; internal set; }

        public Vector2 textureCoord { get; internal set; }

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Transform transform
        {
            get { return m_Collider ? m_Collider.transform : null; }
        }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        bool m_Enabled = true;

        internal Collider()
        {
            all.Add(this);
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        internal bool Active
        {
            get { return m_Enabled && !destroyed && !(m_GameObject is null) && !m_GameObject.isAsset && m_GameObject.activeInHierarchy; }
        }

        // The world axis-aligned box around the shape; empty while disabled, as in Unity.
        public Bounds bounds
        {
            get
            {
                Bounds local;
                return Active && LocalBounds(out local) ? Renderer.TransformBounds(local, transform.localToWorldMatrix) : default(Bounds);
            }
        }

        internal virtual bool LocalBounds(out Bounds local)
        {
            local = default(Bounds);
            return false;
        }

        // This collider only; a ray that starts inside the shape does not hit it.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!Active || !Intersect(ray, maxDistance, ref hitInfo))
            {
                return false;
            }
            hitInfo.m_Collider = this;
            return true;
        }

        // The box shape: the ray in the box's own space against its local bounds (exact under rotation and scale).
        internal virtual bool Intersect(Ray ray, float maxDistance, ref RaycastHit hit)
        {
            Bounds b;
            if (!LocalBounds(out b))
            {
                return false;
            }
            var toLocal = transform.worldToLocalMatrix;
            var o = toLocal.MultiplyPoint3x4(ray.origin);
            var d = toLocal.MultiplyVector(ray.direction);
            Vector3 lo = b.min, hi = b.max;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            if (tmin < 0f || tmin > tmax || tmin > maxDistance)
            {
                return false;
            }
            hit.distance = tmin;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override bool LocalBounds(out Bounds local)
        {
            local = new Bounds(center, size);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh m_Mesh;

        // Takes the mesh of the object's MeshFilter when added, as Unity does.
        public MeshCollider()
        {
            var filter = m_GameObject is null ? null : m_GameObject.GetComponent<MeshFilter>();
            m_Mesh = filter ? filter.sharedMesh : null;
        }

        public Mesh sharedMesh
        {
            get { return m_Mesh ? m_Mesh : null; }
            set { m_Mesh = value; }
        }

        internal override bool LocalBounds(out Bounds local)
        {
            local = m_Mesh ? m_Mesh.bounds : default(Bounds);
            return m_Mesh;
        }

        // The mesh's front faces (Unity's winding), with the texture coordinate of the hit.
        internal override bool Intersect(Ray ray, float maxDistance, ref RaycastHit hit)
        {
            float distance;
            Vector2 uv;
            if (!m_Mesh || !m_Mesh.Raycast(transform.localToWorldMatrix, ray, maxDistance, out distance, out uv))
            {
                return false;
            }
            hit.distance = distance;
            hit.textureCoord = uv;
            return true;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        // The nearest hit among the enabled colliders of active objects whose layer is in the mask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            Collider.all.RemoveAll(c => c.destroyed);
            foreach (var c in Collider.all.ToArray())
            {
                RaycastHit h;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out h, maxDistance) && (!found || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }
    }
}

// Part of the Unity engine stand-in: replaces UnityEngine.Collider2D, BoxCollider2D, CircleCollider2D, RaycastHit2D and Physics2D (queries against the shapes; no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// This hit carries only the collider, its transform and the distance; Unity's RaycastHit2D
    /// also reports point, normal, fraction, centroid and rigidbody, which this stub lacks.
    /// </summary>
    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;

        public float distance { get; internal set; }

        public Collider2D collider
        {
            get { return m_Collider; }
        }

        public Transform transform
        {
            get { return m_Collider ? m_Collider.transform : null; }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.m_Collider;
        }
    }

    // 2D shapes live in the XY plane at the transform's z; the transform acts through its position, its rotation
    // about z and its lossy scale in x and y, as in Unity's 2D physics.
    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();

        internal Collider2D()
        {
            all.Add(this);
        }

        public Vector2 offset { get; set; }

        internal bool Active
        {
            get { return isActiveAndEnabled && !destroyed; }
        }

        internal Vector2 ToWorld(Vector2 local)
        {
            var t = transform;
            var s = t.lossyScale;
            float a = t.eulerAngles.z * Mathf.Deg2Rad;
            float x = local.x * s.x, y = local.y * s.y;
            var p = t.position;
            return new Vector2(p.x + x * (float)Math.Cos(a) - y * (float)Math.Sin(a), p.y + x * (float)Math.Sin(a) + y * (float)Math.Cos(a));
        }

        internal Vector2 ToLocal(Vector2 world)
        {
            var t = transform;
            var s = t.lossyScale;
            float a = -t.eulerAngles.z * Mathf.Deg2Rad;
            var p = t.position;
            float dx = world.x - p.x, dy = world.y - p.y;
            float x = dx * (float)Math.Cos(a) - dy * (float)Math.Sin(a), y = dx * (float)Math.Sin(a) + dy * (float)Math.Cos(a);
            return new Vector2(s.x == 0f ? float.PositiveInfinity : x / s.x, s.y == 0f ? float.PositiveInfinity : y / s.y);
        }

        /// <summary>
        /// The base shape contains no point and its cast never hits, so a collider type without its
        /// own override is missed by every query; Unity's polygon, capsule, edge and composite
        /// colliders are absent from this stub.
        /// </summary>
        internal virtual bool Contains(Vector2 point)
        {
            return false;
        }

        // Distance along the unit direction to where the segment enters the shape (0 when it starts inside).
        internal virtual bool Cast(Vector2 origin, Vector2 direction, float maxDistance, out float distance)
        {
            distance = 0f;
            return false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public float edgeRadius { get; set; }

        Vector2 Half
        {
            get { return new Vector2(Math.Abs(size.x) * 0.5f + edgeRadius, Math.Abs(size.y) * 0.5f + edgeRadius); }
        }

        // The rectangle grown by edgeRadius with rounded corners (a ray from outside meets its square outline).
        internal override bool Contains(Vector2 point)
        {
            var p = ToLocal(point) - offset;
            float dx = Math.Max(Math.Abs(p.x) - Math.Abs(size.x) * 0.5f, 0f), dy = Math.Max(Math.Abs(p.y) - Math.Abs(size.y) * 0.5f, 0f);
            return dx * dx + dy * dy <= edgeRadius * edgeRadius + 1e-9f;
        }

        internal override bool Cast(Vector2 origin, Vector2 direction, float maxDistance, out float distance)
        {
            distance = 0f;
            if (Contains(origin))
            {
                return true;
            }
            var o = ToLocal(origin) - offset;
            var d = ToLocal(origin + direction) - offset - o;
            var h = Half;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (Math.Abs(o[i]) > h[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            if (tmin < 0f || tmin > tmax || tmin > maxDistance)
            {
                return false;
            }
            distance = tmin;
            return true;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        Vector2 Center
        {
            get { return ToWorld(offset); }
        }

        // Unity scales the radius by the larger of the x and y scales.
        float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }

        internal override bool Contains(Vector2 point)
        {
            float r = WorldRadius;
            return (point - Center).sqrMagnitude <= r * r;
        }

        internal override bool Cast(Vector2 origin, Vector2 direction, float maxDistance, out float distance)
        {
            distance = 0f;
            if (Contains(origin))
            {
                return true;
            }
            var m = origin - Center;
            float r = WorldRadius;
            float b = Vector2.Dot(m, direction), c = m.sqrMagnitude - r * r;
            float disc = b * b - c;
            if (b > 0f || disc < 0f)
            {
                return false;
            }
            distance = -b - (float)Math.Sqrt(disc);
            return distance <= maxDistance;
        }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static List<Collider2D> Candidates(int layerMask)
        {
            Collider2D.all.RemoveAll(c => c.destroyed);
            return Collider2D.all.FindAll(c => c.Active && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers);
        }

        // The nearest shape along the ray; a zero direction finds a shape containing the origin.
        // A ray that starts inside a shape hits it at distance 0 (Unity's queriesStartInColliders).
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var best = default(RaycastHit2D);
            var dir = direction.normalized;
            foreach (var c in Candidates(layerMask))
            {
                float d = 0f;
                if ((dir == Vector2.zero ? c.Contains(origin) : c.Cast(origin, dir, distance, out d)) && (!best || d < best.distance))
                {
                    best = new RaycastHit2D { m_Collider = c, distance = d };
                }
            }
            return best;
        }

        // A 3D ray against the 2D shapes, each in the plane z = its transform's z: the nearest one along the ray.
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance, int layerMask)
        {
            var best = default(RaycastHit2D);
            var o = ray.origin;
            var d = ray.direction;
            if (Math.Abs(d.z) < 1e-12f)
            {
                return best;
            }
            foreach (var c in Candidates(layerMask))
            {
                float t = (c.transform.position.z - o.z) / d.z;
                if (t < 0f || t > distance || (best && t >= best.distance))
                {
                    continue;
                }
                var p = ray.GetPoint(t);
                if (c.Contains(new Vector2(p.x, p.y)))
                {
                    best = new RaycastHit2D { m_Collider = c, distance = t };
                }
            }
            return best;
        }
    }
}

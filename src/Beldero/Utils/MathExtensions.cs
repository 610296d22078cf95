// Small value helpers on engine types: colour alpha, 2D/3D vector conversion, component-wise maths, rect and
// bounds conversion, float packing into a colour, and the parts of a transform matrix.
using UnityEngine;

namespace Beldero.Utils
{
    public static class MathExtensions
    {
        public static Color SetA(this Color c, float a)
        {
            c.a = a;
            return c;
        }

        public static Color32 SetA(this Color32 c, byte a)
        {
            c.a = a;
            return c;
        }

        public static Vector2 To2D(this Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static Vector2 To2D(this Vector4 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static Vector3 To3D(this Vector2 v)
        {
            return new Vector3(v.x, v.y, 0f);
        }

        public static Vector3 To3D(this Vector4 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }

        public static Vector2 Mul(this Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }

        public static Vector2 Div(this Vector2 a, Vector2 b)
        {
            return new Vector2(a.x / b.x, a.y / b.y);
        }

        public static Vector2 min(this Rect r)
        {
            return r.min;
        }

        public static Vector2 size(this Rect r)
        {
            return r.size;
        }

        // The rect as flat bounds in the z = 0 plane.
        public static Bounds ToBounds(this Rect r)
        {
            return new Bounds(new Vector3(r.center.x, r.center.y, 0f), new Vector3(r.width, r.height, 0f));
        }

        // The x-y extent of the bounds.
        public static Rect ToRect(this Bounds b)
        {
            return new Rect(b.min.x, b.min.y, b.size.x, b.size.y);
        }

        // A corner: 0 takes the minimum and 1 the maximum of each axis.
        public static Vector3 vertex(this Bounds b, int x, int y, int z)
        {
            Vector3 min = b.min, max = b.max;
            return new Vector3(x == 0 ? min.x : max.x, y == 0 ? min.y : max.y, z == 0 ? min.z : max.z);
        }

        // A value in [0, 1) packed into four 8-bit channels (the shaders' DecodeFloatRGBA reverses it).
        public static Vector4 EncodeFloatRGBA(this float v)
        {
            var enc = new Vector4(1f, 255f, 65025f, 16581375f) * v;
            enc = new Vector4(enc.x - Mathf.Floor(enc.x), enc.y - Mathf.Floor(enc.y), enc.z - Mathf.Floor(enc.z), enc.w - Mathf.Floor(enc.w));
            return enc - new Vector4(enc.y, enc.z, enc.w, 0f) / 255f;
        }

        public static Vector3 ExtractPosition(this Matrix4x4 m)
        {
            return new Vector3(m.m03, m.m13, m.m23);
        }

        public static Quaternion ExtractRotation(this Matrix4x4 m)
        {
            return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
        }

        public static Vector3 ExtractScale(this Matrix4x4 m)
        {
            return new Vector3(m.GetColumn(0).magnitude, m.GetColumn(1).magnitude, m.GetColumn(2).magnitude);
        }
    }
}

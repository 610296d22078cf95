/*
 * Colour held as hue, saturation, value and alpha, each meant to lie in 0..1, with hue as a
 * fraction of a full turn. It converts implicitly to and from Color and Color32; the Color32
 * conversions pass through Color.
 */
using System;
using UnityEngine;

namespace Beldero.Utils
{
    [System.Serializable]
    public struct ColorHSV
    {
        public float h;
        public float s;
        public float v;
        public float a;

        public ColorHSV (float h, float s, float v, float a = 1)
        {
            this.h = h;
            this.s = s;
            this.v = v;
            this.a = a;
        }

        public void Sanitize ()
        {
            // hue
            h = (h % 1f + 1f) % 1f;

            // saturation
            s = Mathf.Clamp01 (s);
            
            // value
            v = Mathf.Clamp01(v);

            // alpha
            a = Mathf.Clamp01 (a);
        }

        public static implicit operator ColorHSV (Color c)
        {
            float min = Mathf.Min(Mathf.Min(c.r, c.g), c.b);
            float max = Mathf.Max(Mathf.Max(c.r, c.g), c.b);
            float delta = max - min;

            float vv = max;

            // Grey input has no defined hue, so hue and saturation are set to zero.
            if (delta == 0f)
            {
                return new ColorHSV(0f, 0f, vv, c.a);
            }

            float ss = delta / max;
            float hh;

            // Each primary sits at the centre of its own hue range, at 0, 1/3 or 2/3; pure red
            // (1,0,0) gives delta 1, s 1 and hue 0, and pure green gives 1/3.
            if (c.r == max)
            {
                hh = (c.g - c.b) / (6f * delta);
            }
            else if (c.g == max)
            {
                hh = 1f / 3f + (c.b - c.r) / (6f * delta);
            }
            else
            {
                hh = 2f / 3f + (c.r - c.g) / (6f * delta);
            }
            hh = (hh % 1f + 1f) % 1f;

            return new ColorHSV(hh, ss, vv, c.a);
        }

        public static implicit operator ColorHSV (Color32 c)
        {
            return (Color) c;
        }

        public static implicit operator Color (ColorHSV c)
        {
            float s = Mathf.Clamp01 (c.s);
            float v = Mathf.Clamp01 (c.v);

            // Saturation and value are clamped here; alpha passes through unclamped.
            if (s == 0f)
            {
                return new Color (v, v, v, c.a);
            }

            float h = (c.h % 1f + 1f) % 1f;
            float h6 = h * 6f;

            // hi picks one of six sectors. For example, h 0.5 gives h6 3, hi 3 and fraction 0, so
            // y equals v and the result is cyan: ((1-s)v, v, v).
            int hi = Mathf.FloorToInt (h6);

            float x = v * (1f - s);
            float y = v * (1f - s * (h6 - hi));
            float z = v * (1f - s * (1 - (h6 - hi)));

            switch (hi)
            {
                case 1:
                    return new Color (y, v, x, c.a);
                case 2:
                    return new Color (x, v, z, c.a);
                case 3:
                    return new Color (x, y, v, c.a);
                case 4:
                    return new Color (z, x, v, c.a);
                case 5:
                    return new Color (v, x, y, c.a);
                default:
                    return new Color (v, z, x, c.a);
            }
        }

        public static implicit operator Color32 (ColorHSV c)
        {
            return (Color32) (Color) c;
        }
    }
}

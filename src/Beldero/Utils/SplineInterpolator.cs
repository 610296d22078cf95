using System;
using UnityEngine;

namespace Beldero.Utils
{
    // Weights of four window points p0..p3 for a point at u (0..1) on the segment p1..p2.
    public class SplineInterpolator
    {
        private readonly SplineType _type;

        public SplineInterpolator(SplineType type)
        {
            _type = type;
        }

        public Vector4 this[float u]
        {
            get
            {
                switch (_type)
                {
                    case SplineType.Linear:
                        return new Vector4(0f, 1f - u, u, 0f);
                    case SplineType.Bezier:
                        // cubic Bezier from p1 to p2 with control points p1+(p2-p0)/6 and p2-(p3-p1)/6
                        float v = 1f - u;
                        float b0 = v * v * v, b1 = 3f * u * v * v, b2 = 3f * u * u * v, b3 = u * u * u;
                        return new Vector4(-b1 / 6f, b0 + b1 + b2 / 6f, b1 / 6f + b2 + b3, -b2 / 6f);
                    default:
                        throw new NotSupportedException("spline type " + _type);
                }
            }
        }
    }
}

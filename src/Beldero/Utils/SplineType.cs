/*
 * Five spline kinds valued 0 to 4; the default value is Linear.
 */
namespace Beldero.Utils
{
    public enum SplineType
    {
		Linear,
		Cubic,
		Catmull,
		Hermite,
		Bezier,
	}
}

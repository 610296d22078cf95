/*
 * Sums Vector2 values component-wise, optionally weighted. Get(scale) returns a scaled copy and
 * leaves the running total unchanged, and Reset zeroes it.
 */
using UnityEngine;

namespace Beldero.Utils {
public class Vector2Accumulator : Accumulator<Vector2> {
	private Vector2 v;

	public				Vector2Accumulator()	{ }
	public override void	Reset()					{ v=new Vector2(); }

	public override void	Add(Vector2 value, float weight)	{ v.x += value.x*weight; v.y += value.y*weight; }
	public override void	Add(Vector2 value)					{ v.x += value.x; v.y += value.y; }
	public override void	Sub(Vector2 value)					{ v.x -= value.x; v.y -= value.y; }
	public override Vector2	Get()								{ return v; }
	public override Vector2	Get(float scale)					{ Vector2 vv=v; vv.x *= scale; vv.y *= scale; return vv; }
}
}

/*
 * Sums pixel values of one type, optionally weighted, and reads the total back as it is or scaled,
 * for example by the reciprocal of the weight sum to get an average. Sub lets a caller slide a
 * window by adding the entering sample and subtracting the leaving one. Create picks a concrete
 * accumulator from T with a chain of type checks. Scalar types share one double sum that is
 * rounded and clamped on the way out, while vector and colour types keep float components. Each
 * instance holds a running total, so Reset comes before every new sum.
 */
using System;
using UnityEngine;

namespace Beldero.Utils {
	// Weighted sum of pixel values for resampling and box blurs; Create picks the one for T.
	public abstract class Accumulator<T> {
		public abstract void Reset();
		public abstract void Add(T value, float weight);
		public abstract void Add(T value);
		public abstract void Sub(T value);
		public abstract T Get();
		public abstract T Get(float scale);

		/// <summary>
		/// T is matched at run time, so an accumulator for an unlisted type only fails when Create
		/// is called, not at compile time.
		/// </summary>
		public static Accumulator<T> Create() {
			var t = typeof(T);
			// The (object) cast on the innermost branch gives the whole conditional chain the type
			// object, so branches of unrelated accumulator classes can share one expression.
			object a =
				t == typeof(byte) ? new ByteAccumulator() :
				t == typeof(sbyte) ? new SByteAccumulator() :
				t == typeof(ushort) ? new UShortAccumulator() :
				t == typeof(short) ? new ShortAccumulator() :
				t == typeof(uint) ? new UIntAccumulator() :
				t == typeof(int) ? new IntAccumulator() :
				t == typeof(ulong) ? new ULongAccumulator() :
				t == typeof(long) ? new LongAccumulator() :
				t == typeof(float) ? new FloatAccumulator() :
				t == typeof(double) ? new DoubleAccumulator() :
				t == typeof(Vector2) ? new Vector2Accumulator() :
				t == typeof(Vector3) ? new Vector3Accumulator() :
				t == typeof(Vector4) ? new Vector4Accumulator() :
				t == typeof(Color) ? new ColorAccumulator() :
				t == typeof(Color32) ? (object)new Color32Accumulator() : null;
			// An unsupported T throws here, so callers learn of it on creation rather than on
			// their first Add.
			if (a == null) throw new NotSupportedException("No accumulator for " + t.Name);
			// The cast cannot fail for a non-null result, because each branch was chosen by
			// typeof(T).
			return (Accumulator<T>)a;
		}
	}

	// Scalars sum in double; integer types round and clamp to their range on Get.
	public abstract class ScalarAccumulator<T> : Accumulator<T> {
		/// <summary>
		/// Summing in double lets integer totals go past the type's range mid-sum without wrapping,
		/// e.g. three bytes of 200 hold 600 until Get scales them.
		/// </summary>
		protected double v;
		protected abstract double In(T value);
		protected abstract T Out(double value);
		public override void Reset() { v = 0; }
		public override void Add(T value, float weight) { v += In(value) * weight; }
		public override void Add(T value) { v += In(value); }
		/// <summary>
		/// Subtraction undoes an earlier unweighted Add, as a box blur's moving window needs.
		/// </summary>
		public override void Sub(T value) { v -= In(value); }
		public override T Get() { return Out(v); }
		/// <summary>
		/// Example: bytes 100, 101 and 102 sum to 303, and Get(1f/3) gives Out(101.0), so 101.
		/// </summary>
		public override T Get(float scale) { return Out(v * scale); }
		/// <summary>
		/// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4; then the clamp
		/// applies, e.g. 300.4 gives 300, then 255 for a byte.
		/// </summary>
		protected static double R(double x, double min, double max) { return Math.Max(min, Math.Min(max, Math.Round(x))); }
	}

	public class ByteAccumulator : ScalarAccumulator<byte> {
		protected override double In(byte x) { return x; }
		protected override byte Out(double x) { return (byte)R(x, byte.MinValue, byte.MaxValue); }
	}
	public class SByteAccumulator : ScalarAccumulator<sbyte> {
		protected override double In(sbyte x) { return x; }
		protected override sbyte Out(double x) { return (sbyte)R(x, sbyte.MinValue, sbyte.MaxValue); }
	}
	public class UShortAccumulator : ScalarAccumulator<ushort> {
		protected override double In(ushort x) { return x; }
		protected override ushort Out(double x) { return (ushort)R(x, ushort.MinValue, ushort.MaxValue); }
	}
	public class ShortAccumulator : ScalarAccumulator<short> {
		protected override double In(short x) { return x; }
		protected override short Out(double x) { return (short)R(x, short.MinValue, short.MaxValue); }
	}
	public class UIntAccumulator : ScalarAccumulator<uint> {
		protected override double In(uint x) { return x; }
		protected override uint Out(double x) { return (uint)R(x, uint.MinValue, uint.MaxValue); }
	}
	public class IntAccumulator : ScalarAccumulator<int> {
		protected override double In(int x) { return x; }
		protected override int Out(double x) { return (int)R(x, int.MinValue, int.MaxValue); }
	}
	public class ULongAccumulator : ScalarAccumulator<ulong> {
		protected override double In(ulong x) { return x; }
		/// <summary>
		/// ulong.MaxValue as a double rounds up to 2^64, which a cast to ulong cannot hold, so any
		/// sum at or above it returns MaxValue directly instead of going through R.
		/// </summary>
		protected override ulong Out(double x) { return x >= ulong.MaxValue ? ulong.MaxValue : (ulong)R(x, 0, ulong.MaxValue); }
	}
	public class LongAccumulator : ScalarAccumulator<long> {
		protected override double In(long x) { return x; }
		/// <summary>
		/// Likewise long.MaxValue becomes 2^63 as a double; long.MinValue is exactly representable,
		/// so only the top needs this check.
		/// </summary>
		protected override long Out(double x) { return x >= long.MaxValue ? long.MaxValue : (long)R(x, long.MinValue, long.MaxValue); }
	}
	public class FloatAccumulator : ScalarAccumulator<float> {
		protected override double In(float x) { return x; }
		/// <summary>
		/// Floats are neither rounded nor clamped, only narrowed from double.
		/// </summary>
		protected override float Out(double x) { return (float)x; }
	}
	public class DoubleAccumulator : ScalarAccumulator<double> {
		protected override double In(double x) { return x; }
		protected override double Out(double x) { return x; }
	}

	public class Vector3Accumulator : Accumulator<Vector3> {
		Vector3 v;
		public override void Reset() { v = Vector3.zero; }
		public override void Add(Vector3 value, float weight) { v += value * weight; }
		public override void Add(Vector3 value) { v += value; }
		public override void Sub(Vector3 value) { v -= value; }
		public override Vector3 Get() { return v; }
		public override Vector3 Get(float scale) { return v * scale; }
	}

	public class Vector4Accumulator : Accumulator<Vector4> {
		Vector4 v;
		public override void Reset() { v = Vector4.zero; }
		public override void Add(Vector4 value, float weight) { v += value * weight; }
		public override void Add(Vector4 value) { v += value; }
		public override void Sub(Vector4 value) { v -= value; }
		public override Vector4 Get() { return v; }
		public override Vector4 Get(float scale) { return v * scale; }
	}

	public class ColorAccumulator : Accumulator<Color> {
		Vector4 v;
		public override void Reset() { v = Vector4.zero; }
		/// <summary>
		/// A Color is summed as a Vector4 of r, g, b and a without clamping, so weights that do not
		/// sum to 1 can give channels outside 0..1.
		/// </summary>
		public override void Add(Color value, float weight) { v += (Vector4)value * weight; }
		public override void Add(Color value) { v += (Vector4)value; }
		public override void Sub(Color value) { v -= (Vector4)value; }
		public override Color Get() { return v; }
		public override Color Get(float scale) { return v * scale; }
	}

	public class Color32Accumulator : Accumulator<Color32> {
		float r, g, b, a;
		public override void Reset() { r = g = b = a = 0; }
		/// <summary>
		/// Channels are read as 0..255 values and summed in floats.
		/// </summary>
		public override void Add(Color32 c, float w) { r += c.r * w; g += c.g * w; b += c.b * w; a += c.a * w; }
		public override void Add(Color32 c) { r += c.r; g += c.g; b += c.b; a += c.a; }
		public override void Sub(Color32 c) { r -= c.r; g -= c.g; b -= c.b; a -= c.a; }
		public override Color32 Get() { return Get(1f); }
		/// <summary>
		/// Each channel is rounded and clamped to 0..255 only here, e.g. an r total of 510 at scale
		/// 0.5 gives 255.
		/// </summary>
		public override Color32 Get(float s) { return new Color32(B(r * s), B(g * s), B(b * s), B(a * s)); }
		static byte B(float x) { return (byte)Mathf.Clamp(Mathf.RoundToInt(x), 0, 255); }
	}
}

/*
 * Equality and hashing use both components, so two coordinates with the same x and y are the same
 * dictionary key; conversions to and from Vector2 are explicit.
 */
using System;
using UnityEngine;

namespace Beldero.Utils {
	// Integer pixel/tile coordinate; a value key for dictionaries of tiles.
	[Serializable]
	public struct Vector2i : IEquatable<Vector2i> {
		public int x, y;

		public Vector2i(int x, int y) { this.x = x; this.y = y; }

		public int sqrMagnitude { get { return x * x + y * y; } }

		/// <summary>
		/// Rounds to nearest, with halves going to the even integer, e.g. (2.5, -0.4) becomes (2,
		/// 0).
		/// </summary>
		public static explicit operator Vector2i(Vector2 v) { return new Vector2i(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y)); }
		public static explicit operator Vector2(Vector2i v) { return new Vector2(v.x, v.y); }

		public bool Equals(Vector2i o) { return x == o.x && y == o.y; }
		public override bool Equals(object o) { return o is Vector2i && Equals((Vector2i)o); }
		/// <summary>
		/// The products wrap on overflow in the default unchecked context.
		/// </summary>
		public override int GetHashCode() { return x * 73856093 ^ y * 19349663; }
		public static bool operator ==(Vector2i a, Vector2i b) { return a.x == b.x && a.y == b.y; }
		public static bool operator !=(Vector2i a, Vector2i b) { return !(a == b); }
		public override string ToString() { return "(" + x + ", " + y + ")"; }
	}
}

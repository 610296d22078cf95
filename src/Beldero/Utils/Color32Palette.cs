using UnityEngine;

namespace Beldero.Utils {
	// Byte versions of ColorPalette's reductions: the nearest colour a 4444 or 565 texture can hold.
	public static class Color32Palette {
		static byte Q(byte v, int bits) {
			int max = (1 << bits) - 1;
			return (byte)((v * max + 127) / 255 * 255 / max);
		}

		public static Color32 RGBA4444(Color32 c) { return new Color32(Q(c.r, 4), Q(c.g, 4), Q(c.b, 4), Q(c.a, 4)); }
		public static Color32 RGB565(Color32 c) { return new Color32(Q(c.r, 5), Q(c.g, 6), Q(c.b, 5), 255); }
	}
}

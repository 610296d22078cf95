using UnityEngine;

namespace Beldero.Utils
{
	public class ColorPalette
	{
		static float	Color4_factor = 15;
		static float	Color5_factor = 31;
		static float	Color6_factor = 63;

		private Color[] palette;
		private int palette_size;

		public			ColorPalette(Color[] palette) { this.palette=palette; palette_size=palette.Length; }

		public Color	FindRGBA(Color c) { // COMPARES AREA BETWEEN COLORS (RGBA SPACE), FINDS CLOSEST COLOR IN COLOR PALETTE & RETURNS IT
			float	min=5; // initialize it to something == 'max + 1'
			Color	clr=c;

			for(int i=0; i<palette_size; i++) {
				Color	p=palette[i];
				float		dr=c.r-p.r, dg=c.g-p.g, db=c.b-p.b, da=c.a-p.a;
				float	ds=dr*dr + dg*dg + db*db + da*da;
				if (ds < min) {
					min = ds;
					clr = p;
				}
			}
			return clr;
		}
		public Color	FindRGB(Color c) { // SAME AS 'FindRGBA(Color c)', BUT WITHOUT ALPHA
			float	min=5; // initialize it to something == 'max + 1'
			Color	clr=c;

			for(int i=0; i<palette_size; i++) {
				Color	p=palette[i];
				float		dr=c.r-p.r, dg=c.g-p.g, db=c.b-p.b;
				float	ds=dr*dr + dg*dg + db*db;
				if (ds < min) {
					min = ds;
					clr = p;
				}
			}
			return clr;
		}

		public static Color	RGBA4444(Color c) {
			c.r = (int)(c.r * Color4_factor + .5f) / Color4_factor;
			c.g = (int)(c.g * Color4_factor + .5f) / Color4_factor;
			c.b = (int)(c.b * Color4_factor + .5f) / Color4_factor;
			c.a = (int)(c.a * Color4_factor + .5f) / Color4_factor;
			return c;
		}
		public static Color	RGB565(Color c) {
			c.r = (int)(c.r * Color5_factor + .5f) / Color5_factor;
			c.g = (int)(c.g * Color6_factor + .5f) / Color6_factor;
			c.b = (int)(c.b * Color5_factor + .5f) / Color5_factor;
			c.a = 1;
			return c;
		}
	}
}

/*
 * Extension methods for Pixmap<T> images and Unity textures. Color and Color32 pixmaps are
 * resampled here through the static MagicKernel tables, which each call refills and then reads at
 * once. The other element types are forwarded to generic overloads together with a type-matched
 * accumulator. Distance transforms come in three forms: vector offsets spread by neighbour sweeps,
 * and exact squared distances for int and float built from per-column and per-row lower envelopes
 * of parabolas. The remaining methods crop by alpha, flood fill, apply Floyd–Steinberg dithering
 * toward 16-bit formats, upload to Texture2D, and pack or unpack Color32 pixels as raw bytes in
 * several TextureFormat layouts.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace Beldero.Utils {
	public static class GraphicsExtensions {
		// Textures
		public static Vector2 size(this Texture tex) {
			// Texture size in pixels as a float vector, width in x and height in y.
			return new Vector2(tex.width, tex.height);
		}

		//Color Pixmap resampling
		public static Pixmap<Color> Resampled(this Pixmap<Color> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			// When the check (which may adjust w_new and h_new through ref) reports no size
			// change, a copy is returned, so the result never aliases the source.
			if(pixmap._AspectSizeSame(ref w_new, ref h_new, keep_aspect)) {
				return pixmap.Copy();
			}
			// CalcKernels fills the static kx, ky, wx and wy tables that the loops below read. It
			// must run first, and any later call with other sizes overwrites them.
			MagicKernel.CalcKernels(pixmap.w, pixmap.h, w_new, h_new);

			Pixmap<Color> dst = new Pixmap<Color>(w_new, h_new);

			Color c;
			int i = 0;

			// Destination pixels are produced in row-major order, so the running index i matches x
			// + j * w_new without a multiply.
			for (int j = 0; j < h_new; j++) {
				MagicKernel.KernelInfo kyi = MagicKernel.ky[j];
				for (int x = 0; x < w_new; x++) {
					MagicKernel.KernelInfo kxi = MagicKernel.kx[x];
					c = default(Color);

					// The filter is separable. Each source row v in the kernel's range [min, max]
					// is first weighted horizontally by wx, then that row sum is scaled by wy. ki
					// is the starting offset of this output pixel's weights within wx or wy.
					for (int v = kyi.min, kiy = kyi.ki; v <= kyi.max; v++, kiy++) {
						float wy = MagicKernel.wy[kiy];
						Color sum = default(Color);
						for (int u = kxi.min, kix = kxi.ki; u <= kxi.max; u++, kix++) {
							float wx = MagicKernel.wx[kix];

							// sample from corresponding position in source image
							Color p = pixmap.pixels[u + v * pixmap.w];
							sum.r += p.r * wx;
							sum.g += p.g * wx;
							sum.b += p.b * wx;
							sum.a += p.a * wx;
						}
						c.r += sum.r * wy;
						c.g += sum.g * wy;
						c.b += sum.b * wy;
						c.a += sum.a * wy;
					}
					dst.pixels[i] = c;
					i++;
				}
			}
			return dst;
		}
		/// <summary>
		/// In-place form. The pixel array and size fields of the same Pixmap object are replaced
		/// with those of a freshly resampled image.
		/// </summary>
		public static void Resample(this Pixmap<Color> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			if(pixmap._AspectSizeSame(ref w_new, ref h_new, keep_aspect)) {
				return;
			}
			// keep_aspect is left out here because w_new and h_new already hold whatever the ref
			// call above left in them.
			Pixmap<Color> res = Resampled(pixmap, w_new, h_new);
			pixmap.pixels = res.pixels;
			pixmap.w = res.w;
			pixmap.h = res.h;
		}

		// Color32 Pixmap resampling
		public static Pixmap<Color32> Resampled(this Pixmap<Color32> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			// Same separable kernel loop as the Color overload. Byte channels are accumulated in a
			// float Color so that fractional weights keep their precision until the end.
			if (pixmap._AspectSizeSame(ref w_new, ref h_new, keep_aspect)) {
				return pixmap.Copy();
			}
			MagicKernel.CalcKernels(pixmap.w, pixmap.h, w_new, h_new);

			Pixmap<Color32> dst = new Pixmap<Color32>(w_new, h_new);

			Color32 c_32 = default(Color32);
			Color c_64 = default(Color);
			int i = 0;

			for (int j = 0; j < h_new; j++) {
				MagicKernel.KernelInfo kyi = MagicKernel.ky[j];
				for (int x = 0; x < w_new; x++) {
					MagicKernel.KernelInfo kxi = MagicKernel.kx[x];
					c_64 = default(Color);

					for (int v = kyi.min, kiy = kyi.ki; v <= kyi.max; v++, kiy++) {
						float wy = MagicKernel.wy[kiy];
						Color sum = default(Color);
						for (int u = kxi.min, kix = kxi.ki; u <= kxi.max; u++, kix++) {
							float wx = MagicKernel.wx[kix];

							// sample from corresponding position in source image
							Color32 p = pixmap.pixels[u + v * pixmap.w];
							sum.r += p.r * wx;
							sum.g += p.g * wx;
							sum.b += p.b * wx;
							sum.a += p.a * wx;
						}
						c_64.r += sum.r * wy;
						c_64.g += sum.g * wy;
						c_64.b += sum.b * wy;
						c_64.a += sum.a * wy;
					}
					// The cast truncates instead of rounding, so an accumulated 127.9 becomes 127.
					c_32.r = (byte)c_64.r;
					c_32.g = (byte)c_64.g;
					c_32.b = (byte)c_64.b;
					c_32.a = (byte)c_64.a;
					dst.pixels[i] = c_32;
					i++;
				}
			}
			return dst;
		}
		public static void Resample(this Pixmap<Color32> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			if (pixmap._AspectSizeSame(ref w_new, ref h_new, keep_aspect)) {
				return;
			}
			Pixmap<Color32> res = Resampled(pixmap, w_new, h_new);
			pixmap.pixels = res.pixels;
			pixmap.w = res.w;
			pixmap.h = res.h;
		}

		// byte Pixmap resampling
		public static Pixmap<byte> Resampled(this Pixmap<byte> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			// Each remaining element type forwards to the generic Resampled or Resample overload,
			// passing a new accumulator instance that matches the element type.
			return pixmap.Resampled(new ByteAccumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<byte> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new ByteAccumulator(), w_new, h_new, keep_aspect);
		}

		// sbyte Pixmap resampling
		public static Pixmap<sbyte> Resampled(this Pixmap<sbyte> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new SByteAccumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<sbyte> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new SByteAccumulator(), w_new, h_new, keep_aspect);
		}

		// ushort Pixmap resampling
		public static Pixmap<ushort> Resampled(this Pixmap<ushort> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new UShortAccumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<ushort> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new UShortAccumulator(), w_new, h_new, keep_aspect);
		}

		// short Pixmap resampling
		public static Pixmap<short> Resampled(this Pixmap<short> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new ShortAccumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<short> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new ShortAccumulator(), w_new, h_new, keep_aspect);
		}

		// uint Pixmap resampling
		public static Pixmap<uint> Resampled(this Pixmap<uint> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new UIntAccumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<uint> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new UIntAccumulator(), w_new, h_new, keep_aspect);
		}

		// int Pixmap resampling
		public static Pixmap<int> Resampled(this Pixmap<int> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new IntAccumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<int> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new IntAccumulator(), w_new, h_new, keep_aspect);
		}

		// ulong Pixmap resampling
		public static Pixmap<ulong> Resampled(this Pixmap<ulong> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new ULongAccumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<ulong> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new ULongAccumulator(), w_new, h_new, keep_aspect);
		}

		// long Pixmap resampling
		public static Pixmap<long> Resampled(this Pixmap<long> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new LongAccumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<long> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new LongAccumulator(), w_new, h_new, keep_aspect);
		}

		// float Pixmap resampling
		public static Pixmap<float> Resampled(this Pixmap<float> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new FloatAccumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<float> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new FloatAccumulator(), w_new, h_new, keep_aspect);
		}

		// double Pixmap resampling
		public static Pixmap<double> Resampled(this Pixmap<double> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new DoubleAccumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<double> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new DoubleAccumulator(), w_new, h_new, keep_aspect);
		}

		// Vector4 Pixmap resampling
		public static Pixmap<Vector4> Resampled(this Pixmap<Vector4> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new Vector4Accumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<Vector4> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new Vector4Accumulator(), w_new, h_new, keep_aspect);
		}

		// Vector3 Pixmap resampling
		public static Pixmap<Vector3> Resampled(this Pixmap<Vector3> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new Vector3Accumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<Vector3> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new Vector3Accumulator(), w_new, h_new, keep_aspect);
		}

		// Vector2 Pixmap resampling
		public static Pixmap<Vector2> Resampled(this Pixmap<Vector2> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			return pixmap.Resampled(new Vector2Accumulator(), w_new, h_new, keep_aspect);
		}
		public static void Resample(this Pixmap<Vector2> pixmap, int w_new, int h_new, bool keep_aspect = false) {
			pixmap.Resample(new Vector2Accumulator(), w_new, h_new, keep_aspect);
		}

		// Color Pixmap cropping
		public static Pixmap<Color> Crop(this Pixmap<Color> pixmap, float level = 0f) {
			// Passes the generic Crop a predicate that is true only where alpha is strictly
			// greater than level.
			return pixmap.Crop((Color c) => c.a > level);
		}
		// Color32 Pixmap cropping
		public static Pixmap<Color32> Crop(this Pixmap<Color32> pixmap, byte level = 0) {
			return pixmap.Crop((Color32 c) => c.a > level);
		}

		/// <summary>
		/// Runs the vector transform on the offsets already stored in df_pixmap. The null pixmap
		/// means the predicate is never called, and int only fills the unused type parameter.
		/// </summary>
		public static void DistanceTransform(this Pixmap<Vector2i> df_pixmap) {
			df_pixmap.DistanceTransform<int>(null, null);
		}
		/// <summary>
		/// Each cell ends up holding the offset from that cell to its nearest seed, chosen by
		/// squared length among neighbours. This takes a top-down pass with left, up, up-left and
		/// up-right neighbours plus a right-to-left sweep, then a bottom-up mirror of both.
		/// </summary>
		public static void DistanceTransform<T>(this Pixmap<Vector2i> df_pixmap, Pixmap<T> pixmap, Predicate<T> predicate, int ofsX = 0, int ofsY = 0) {
			int w = df_pixmap.w;
			int h = df_pixmap.h;
			Vector2i[] dfs = df_pixmap.pixels;
			Vector2i point_Zero = new Vector2i(0, 0);
			// point_Max stands for "no seed yet". Its components are three times the grid size,
			// larger than any real offset (at most w-1, h-1), so any reachable offset beats it.
			Vector2i point_Max = new Vector2i(w * 3, h * 3);

			bool has_pixmap = pixmap != null;
			bool same_size = has_pixmap;
			T[] image = null;
			int pixmap_w = 0, pixmap_h = 0;
			if (has_pixmap) {
				pixmap_w = pixmap.w;
				pixmap_h = pixmap.h;
				image = pixmap.pixels;
				// The direct index shortcut is used only when the source has the same size and
				// there is no offset. Otherwise every lookup is bounds-checked.
				same_size &= pixmap_w == w && pixmap_h == h;
				same_size &= (ofsX == 0 && ofsY == 0);
			}

			int wm1 = w - 1;
			int hm1 = h - 1;

			// Forward pass
			for (int y = 0; y < h; y++) {
				// Row y's cells are initialised inside this loop just before use, so neighbours
				// above are always from finished rows.
				bool has_yup = y > 0;
				int w_strip = y * w;
				for (int x = 0; x < w; x++) {
					bool has_xp = x > 0;
					bool has_xn = x < wm1;

					int i = x + w_strip;
					Vector2i df;
					if (has_pixmap) {
						// compute df(x, y) if not previously available
						if (same_size) {
							// Pixels matching the predicate become seeds with offset zero; all
							// others start as far away.
							df = predicate(image[i]) ? point_Zero : point_Max;
						} else {
							int new_x = x - ofsX;
							int new_y = y - ofsY;
							// Source pixels are read at (x - ofsX, y - ofsY). Positions outside
							// the source pixmap are never seeds.
							if (new_x >= 0 && new_x < pixmap_w && new_y >= 0 && new_y < pixmap_h) {
								df = predicate(image[new_x + new_y * pixmap_w]) ? point_Zero : point_Max;
							} else {
								df = point_Max;
							}
						}
					} else {
						// Without a source, any preset zero offset is kept as a seed and every
						// nonzero value is reset to point_Max.
						df = dfs[i];
						if (df.x != 0 || df.y != 0) df = point_Max;
					}

					// update df(x, y) with minimum if needed
					Vector2i dfP;
					// Offsets point from cell to seed, so inheriting from the left neighbour
					// subtracts one from x. Example with one row of width 3 and a seed at x=0:
					// cell 1 takes (0,0) shifted to (-1,0), and cell 2 gets (-2,0), squared length
					// 4.
					if (has_xp) {
						dfP = dfs[i - 1]; dfP.x--;
						if (dfP.sqrMagnitude < df.sqrMagnitude) df = dfP;
					}
					if (has_yup) {
						dfP = dfs[i - w]; dfP.y--;
						if (dfP.sqrMagnitude < df.sqrMagnitude) df = dfP;
					}
					if (has_xp && has_yup) {
						dfP = dfs[i - 1 - w]; dfP.x--; dfP.y--;
						if (dfP.sqrMagnitude < df.sqrMagnitude) df = dfP;
					}
					if (has_xn && has_yup) {
						dfP = dfs[i + 1 - w]; dfP.x++; dfP.y--;
						if (dfP.sqrMagnitude < df.sqrMagnitude) df = dfP;
					}
					dfs[i] = df;
				}
				// This right-to-left sweep lets seeds to the right reach cells earlier in the same
				// row, which the left-to-right loop cannot do.
				for (int x = wm1; x >= 0; x--) {
					bool has_xn = x < wm1;
					int i = x + w_strip;

					Vector2i df = dfs[i];
					if (has_xn) {
						Vector2i dfN = dfs[i + 1]; dfN.x++;
						if (dfN.sqrMagnitude < df.sqrMagnitude) df = dfN;
					}
					dfs[i] = df;
				}
			}

			// Backward pass
			for (int y = hm1; y >= 0; y--) {
				// Mirror of the forward pass. It propagates from below and from the right, so
				// seeds below a cell also reach it.
				bool has_ydn = y < hm1;
				int w_strip = y * w;
				for (int x = wm1; x >= 0; x--) {
					// In this pass has_xp marks the existence of a right neighbour and has_xn a
					// left one, the reverse of their meaning in the forward pass.
					bool has_xp = x < wm1;
					bool has_xn = x > 0;
					int i = x + w_strip;

					Vector2i df = dfs[i];
					if (has_xp) {
						Vector2i dfN = dfs[i + 1]; dfN.x++;
						if (dfN.sqrMagnitude < df.sqrMagnitude) df = dfN;
					}
					if (has_ydn) {
						Vector2i dfN = dfs[i + w]; dfN.y++;
						if (dfN.sqrMagnitude < df.sqrMagnitude) df = dfN;
					}
					if (has_xp && has_ydn) {
						Vector2i dfN = dfs[i + 1 + w]; dfN.x++; dfN.y++;
						if (dfN.sqrMagnitude < df.sqrMagnitude) df = dfN;
					}
					if (has_xn && has_ydn) {
						Vector2i dfN = dfs[i - 1 + w]; dfN.x--; dfN.y++;
						if (dfN.sqrMagnitude < df.sqrMagnitude) df = dfN;
					}
					dfs[i] = df;
				}
				// Final left-to-right sweep on each row, so seeds to the left that arrived through
				// the backward pass spread along it.
				for (int x = 0; x < w; x++) {
					bool has_xn = x > 0;
					int i = x + w_strip;

					Vector2i df = dfs[i];
					if (has_xn) {
						Vector2i dfP = dfs[i - 1]; dfP.x--;
						if (dfP.sqrMagnitude < df.sqrMagnitude) df = dfP;
					}
					dfs[i] = df;
				}
			}
		}
		/// <summary>
		/// conversion gives each pixel's initial squared distance: 0 for a seed, any value of 0 or
		/// more is used as given, and a negative value means "far". Indexing uses df.count, so
		/// pixmap needs at least that many pixels.
		/// </summary>
		public static void DistanceTransform<T>(this Pixmap<int> df, Pixmap<T> pixmap, Func<T, int> conversion) {
			T[] data = pixmap.pixels;
			int[] data_df = df.pixels;
			int n = df.count;
			// A value larger than any squared distance inside the grid, used for "far" pixels. For
			// w=4, h=3 it is 25 + 16 + 1 = 42.
			int MAX_SQR_DIST = (df.w + 1) * (df.w + 1) + (df.h + 1) * (df.h + 1) + 1;
			for (int i = 0; i < n; i++) {
				int val = conversion(data[i]);
				data_df[i] = val < 0 ? MAX_SQR_DIST : val;
			}
			df.DistanceTransform();
		}
		/// <summary>
		/// Replaces each value with its exact squared Euclidean distance, taking stored values as
		/// initial squared distances. Columns are solved by two linear sweeps, then each row by a
		/// lower envelope of parabolas.
		/// </summary>
		public static void DistanceTransform(this Pixmap<int> im) {
			int h = im.h;
			int w = im.w;
			int[] data = im.pixels;
			int n = im.count;
			int i, j, k, a, b;
			// column distance
			for (i = 0; i < w; i++) {
				// Downward sweep. Consecutive squares differ by odd numbers (1, 3, 5…), so j grows
				// by 2 while cells keep improving and resets to 1 otherwise. Example column
				// [0,M,M,M,0] becomes [0,1,4,9,0].
				for (j = 1, k = i + w; k < n; k += w) {
					a = data[k - w] + j;
					if (data[k] > a) {
						data[k] = a;
						j += 2;
					} else {
						j = 1;
					}
				}
				// After the downward loop k is one row past the end, so stepping back two rows
				// starts at the second-to-last cell. For h=1 it goes negative and the loop is
				// skipped. Continuing the example, the upward sweep gives [0,1,4,1,0].
				for (j = 1, k -= w + w; k >= 0; k -= w) {
					b = data[k + w] + j;
					if (data[k] > b) {
						data[k] = b;
						j += 2;
					} else {
						j = 1;
					}
				}
			}
			// row distance
			int[] g = new int[w], ls = new int[w], dt = new int[w];
			// g holds the apex column of each parabola on the envelope stack, and ls holds the
			// first column where it is the lowest. q is the top index, and r and s cache g[q] and
			// ls[q].
			for (int o = 0, l = 0; o < h; o++, l += w) {
				// ls[0] is set to 0 once here and is never changed, so the bottom segment always
				// starts at column 0.
				ls[0] = g[0] = 0;
				int q = 0, r = 0, s = 0;
				for (int x = 1; x < w; x++) {
					int back_val = data[x + l];
					// Pops the top parabola while the new one, with its apex at x and height
					// back_val, is already lower at s, the start of the top segment. In that case
					// the top segment is hidden entirely.
					while ((s - r) * (s - r) + data[r + l] > (s - x) * (s - x) + back_val) {
						if (--q == -1) break;
						r = g[q];
						s = ls[q];
					}
					// Every earlier parabola was hidden, so x becomes the only one, covering the
					// row from column 0.
					if (q == -1) {
						q = 0;
						g[0] = r = x;
						s = ls[0];
					} else {
						// First integer column after where the new parabola meets the top one.
						// Integer division truncates the intersection before 1 is added.
						int new_s = 1 + (x * x + back_val - (r * r + data[r + l])) / (2 * (x - r));
						// An intersection at or past the row end means the new parabola never wins
						// inside the row, so it is not pushed.
						if (new_s < w) {
							q++;
							g[q] = r = x;
							ls[q] = s = new_s;
						}
					}
				}

				// The row is copied because the fill below overwrites data while the parabola
				// heights are still needed from dt.
				Array.Copy(data, l, dt, 0, w);
				// The row is filled right to left, stepping down the stack whenever x reaches the
				// start s of the current segment. The break happens at x == 0, after the last
				// write.
				for (int x = w - 1; x != -1; x--) {
					data[x + l] = (x - r) * (x - r) + dt[r];
					if (x == s) {
						if (--q == -1) break;
						r = g[q];
						s = ls[q];
					}
				}
			}
		}
		/// <summary>
		/// Negative values mark "far" pixels. A NaN also fails the &gt;= 0 test, so it is treated
		/// as far too.
		/// </summary>
		public static void DistanceTransform<T>(this Pixmap<float> df, Pixmap<T> pixmap, Func<T, float> conversion) {
			T[] data = pixmap.pixels;
			float[] data_df = df.pixels;
			int n = df.count;
			float MAX_SQR_DIST = (df.w + 1) * (df.w + 1) + (df.h + 1) * (df.h + 1) + 1;
			for (int i = 0; i < n; i++) {
				float val = conversion(data[i]);
				data_df[i] = val >= 0 ? val : MAX_SQR_DIST;
			}
			df.DistanceTransform();
		}
		/// <summary>
		/// The float form of the exact squared Euclidean transform. The same one-dimensional
		/// lower-envelope algorithm runs on every column and then on every row.
		/// </summary>
		public static void DistanceTransform(this Pixmap<float> im) {
			int w = im.w;
			int h = im.h;
			int maxdim = Mathf.Max(w, h);

			float[] data = im.pixels;
			// dt, v and z are shared by the column and row passes, so they are sized for the
			// longer side. z needs one extra slot for the boundary after the last parabola.
			float[] dt = new float[maxdim];
			int[] v = new int[maxdim];
			float[] z = new float[maxdim + 1];

			// column distance
			for (int i = 0; i < w; i++) {
				int k;
				int index = i;
				for (k = 0; k < h; ++k) {
					// The column is gathered into dt first because results are written back into
					// data in place.
					dt[k] = data[index];
					index += w;
				}
				int N = h;
				v[0] = 0;
				// v lists the apex positions of the envelope parabolas, and z[k]..z[k+1] is the
				// range where parabola k is lowest. The values ±1e20 stand in for infinite bounds.
				z[0] = -1e20f;
				z[1] = 1e20f;
				k = 0;

				for (int q = 1; q < N; ++q) {
					float s = q * q + dt[q];
					// div_s is where the parabola at q meets the one at v[k]. If that point is not
					// past z[k], parabola k never wins, so it is popped and the test repeats. At
					// k=0 the -1e20 bound normally ends the loop.
					while (true) {
						int v_k = v[k];
						float sub_s = s - (v_k * v_k + dt[v_k]);
						float div_s = sub_s / (2 * (q - v_k));
						if (div_s > z[k]) {
							++k;
							v[k] = q;
							z[k] = div_s;
							z[k + 1] = 1e20f;
							break;
						}
						--k;
					}
				}
				k = 0;
				index = i;
				// Walks q forward, advancing k to the parabola whose range covers q, and writes
				// its value (q - v)^2 + dt[v].
				for (int q = 0; q < N; ++q) {
					while (z[k + 1] < q) ++k;
					int v_k = v[k];
					int dist_q = q - v_k;
					data[index] = dist_q * dist_q + dt[v_k];
					index += w;
				}
			}

			// row distance
			for (int j = 0; j < h; j++) {
				int k;
				int index = j * w;
				// The row is copied into dt for the same reason as the column: data is overwritten
				// in place.
				System.Array.Copy(data, index, dt, 0, w);
				int N = w;
				v[0] = 0;
				z[0] = -1e20f;
				z[1] = 1e20f;
				k = 0;

				for (int q = 1; q < N; ++q) {
					float s = q * q + dt[q];
					while (true) {
						int v_k = v[k];
						float sub_s = s - (v_k * v_k + dt[v_k]);
						float div_s = sub_s / (2 * (q - v_k));
						if (div_s > z[k]) {
							++k;
							v[k] = q;
							z[k] = div_s;
							z[k + 1] = 1e20f;
							break;
						}
						--k;
					}
				}
				k = 0;
				for (int q = 0; q < N; ++q) {
					while (z[k + 1] < q) ++k;
					int v_k = v[k];
					int dist_q = q - v_k;
					data[q + index] = dist_q * dist_q + dt[v_k];
				}
			}
		}

		// Color Pixmap FloodFill
		public static void FloodFill(this Pixmap<Color> pixmap, int sx, int sy, Color replacement) {
			// Pixels are considered the same region only when all four float channels are exactly
			// equal.
			pixmap.FloodFill(sx, sy, replacement, (c0, c1) => c0.r == c1.r && c0.g == c1.g && c0.b == c1.b && c0.a == c1.a);
		}

		// Color32 Pixmap FloodFill
		public static void FloodFill(this Pixmap<Color32> pixmap, int sx, int sy, Color32 replacement) {
			pixmap.FloodFill(sx, sy, replacement, (c0, c1) => c0.r == c1.r && c0.g == c1.g && c0.b == c1.b && c0.a == c1.a);
		}

		// Color Pixmap to Texture conversion
		public static Texture2D ToTexture(this Pixmap<Color> pixmap, Texture tex) {
			return pixmap.ToTexture(tex, false);
		}
		public static Texture2D ToTexture(this Pixmap<Color> pixmap, Texture tex, bool mipmap) {
			// The cast throws if tex is not a Texture2D. The whole pixel array is uploaded, so the
			// texture should match the pixmap's width and height.
			Texture2D ret = (Texture2D)tex;
			ret.SetPixels(pixmap.pixels);
			ret.Apply(mipmap);
			return ret;
		}
		public static Texture2D ToTexture(this Pixmap<Color> pixmap, bool mipmap = false) {
			// A new RGBA32 texture with point filtering and clamped wrapping, so texels are
			// neither blended nor repeated when sampled.
			Texture2D ret = new Texture2D(pixmap.w, pixmap.h, TextureFormat.RGBA32, mipmap);
			ret.filterMode = FilterMode.Point;
			ret.wrapMode = TextureWrapMode.Clamp;
			return pixmap.ToTexture(ret, mipmap);
		}

		// Color Pixmap FloydSteinberg
		public static void FloydSteinberg(this Pixmap<Color> pixmap, TextureFormat format) {
			// Only the 4444 and 565 formats select a quantizer. For any other format the pixmap is
			// left untouched.
			if (format == TextureFormat.RGBA4444 || format == TextureFormat.ARGB4444) {
				pixmap.FloydSteinberg(ColorPalette.RGBA4444);
				return;
			}
			if (format == TextureFormat.RGB565) {
				pixmap.FloydSteinberg(ColorPalette.RGB565);
				return;
			}
			return;
		}
		public static void FloydSteinberg(this Pixmap<Color> pixmap, Func<Color, Color> palette_converter) {
			int w = pixmap.w;
			int h = pixmap.h;
			Color[] im = pixmap.pixels;
			int wm1 = w - 1;
			int hm1 = h - 1;

			// Neighbour offsets and weights of Floyd–Steinberg: 7/16 to the right, 3/16
			// below-left, 5/16 below and 1/16 below-right. Rows are scanned left to right each
			// time.
			int offset7 = 1;
			int offset3 = w - 1;
			int offset5 = w;
			int offset1 = w + 1;

			float frac7 = ((float)7) / 16f;
			float frac3 = ((float)3) / 16f;
			float frac5 = ((float)5) / 16f;
			float frac1 = ((float)1) / 16f;

			for (int y = 0; y < h; y++) {
				bool has_next_row = y < hm1;

				for (int x = 0; x < w; x++) {
					bool has_next_col = x < wm1;
					int i = x + y * w;

					// Each pixel is replaced by its quantized value, and the difference from the
					// value before quantizing (which already carries earlier error) is spread
					// forward.
					Color oldp = im[i];
					Color newp = palette_converter(oldp);
					im[i] = newp;

					float quant_error_r = oldp.r - newp.r;
					float quant_error_g = oldp.g - newp.g;
					float quant_error_b = oldp.b - newp.b;
					float quant_error_a = oldp.a - newp.a;

					// Neighbours outside the image are skipped, and their share of the error is
					// simply dropped.
					if (has_next_col) {
						FloydSteinberg_AddError(im, i + offset7, frac7, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
						if (has_next_row) {
							if (x > 0) {
								FloydSteinberg_AddError(im, i + offset3, frac3, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
							}
							FloydSteinberg_AddError(im, i + offset5, frac5, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
							FloydSteinberg_AddError(im, i + offset1, frac1, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
						}
					} else {
						if (has_next_row) {
							if (x > 0) {
								FloydSteinberg_AddError(im, i + offset3, frac3, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
							}
							FloydSteinberg_AddError(im, i + offset5, frac5, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
						}
					}
				}
			}
		}
		/// <summary>
		/// Float channels are not clamped, so they may leave 0..1 and the converter receives them
		/// as they are.
		/// </summary>
		private static void FloydSteinberg_AddError(Color[] pixels, int i, float f, float dr, float dg, float db, float da) {
			Color p = pixels[i];
			p.r += dr * f;
			p.g += dg * f;
			p.b += db * f;
			p.a += da * f;
			pixels[i] = p;
		}

		// Color32 Pixmap to Texture conversion
		public static Texture2D ToTexture(this Pixmap<Color32> pixmap, Texture tex) {
			return pixmap.ToTexture(tex, false);
		}
		public static Texture2D ToTexture(this Pixmap<Color32> pixmap, Texture tex, bool mipmap) {
			Texture2D ret = (Texture2D)tex;
			ret.SetPixels32(pixmap.pixels);
			ret.Apply(mipmap);
			return ret;
		}
		public static Texture2D ToTexture(this Pixmap<Color32> pixmap, bool mipmap = false) {
			Texture2D ret = new Texture2D(pixmap.w, pixmap.h, TextureFormat.RGBA32, mipmap);
			ret.filterMode = FilterMode.Point;
			ret.wrapMode = TextureWrapMode.Clamp;
			return pixmap.ToTexture(ret, mipmap);
		}

		// Color32 Pixmap FloydSteinberg
		public static void FloydSteinberg(this Pixmap<Color32> pixmap, TextureFormat format) {
			if (format == TextureFormat.RGBA4444 || format == TextureFormat.ARGB4444) {
				pixmap.FloydSteinberg(Color32Palette.RGBA4444);
				return;
			}
			if (format == TextureFormat.RGB565) {
				pixmap.FloydSteinberg(Color32Palette.RGB565);
				return;
			}
			return;
		}
		public static void FloydSteinberg(this Pixmap<Color32> pixmap, Func<Color32, Color32> palette_converter) {
			int w = pixmap.w;
			int h = pixmap.h;
			UnityEngine.Color32[] im = pixmap.pixels;
			int wm1 = w - 1;
			int hm1 = h - 1;

			int offset7 = 1;
			int offset3 = w - 1;
			int offset5 = w;
			int offset1 = w + 1;

			float frac7 = ((float)7) / 16f;
			float frac3 = ((float)3) / 16f;
			float frac5 = ((float)5) / 16f;
			float frac1 = ((float)1) / 16f;

			for (int y = 0; y < h; y++) {
				bool has_next_row = y < hm1;

				for (int x = 0; x < w; x++) {
					bool has_next_col = x < wm1;
					int i = x + y * w;

					Color32 oldp = im[i];
					Color32 newp = palette_converter(oldp);
					im[i] = newp;

					// The error is a signed int, since the quantized value may be above or below
					// the original.
					int quant_error_r = oldp.r - newp.r;
					int quant_error_g = oldp.g - newp.g;
					int quant_error_b = oldp.b - newp.b;
					int quant_error_a = oldp.a - newp.a;

					if (has_next_col) {
						FloydSteinberg_AddError(im, i + offset7, frac7, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
						if (has_next_row) {
							if (x > 0) {
								FloydSteinberg_AddError(im, i + offset3, frac3, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
							}
							FloydSteinberg_AddError(im, i + offset5, frac5, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
							FloydSteinberg_AddError(im, i + offset1, frac1, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
						}
					} else {
						if (has_next_row) {
							if (x > 0) {
								FloydSteinberg_AddError(im, i + offset3, frac3, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
							}
							FloydSteinberg_AddError(im, i + offset5, frac5, quant_error_r, quant_error_g, quant_error_b, quant_error_a);
						}
					}
				}
			}
		}
		private static void FloydSteinberg_AddError(Color32[] pixels, int i, float f, int dr, int dg, int db, int da) {
			Color32 p = pixels[i];
			// The 0.5 rounds to nearest before clamping to 0..255. Example: 100 with error -9 at
			// 7/16 gives 100 - 3.9375 + 0.5 = 96.56, stored as 96.
			p.r = (byte)Mathf.Clamp(p.r + dr * f + 0.5f, 0f, 255f);
			p.g = (byte)Mathf.Clamp(p.g + dg * f + 0.5f, 0f, 255f);
			p.b = (byte)Mathf.Clamp(p.b + db * f + 0.5f, 0f, 255f);
			p.a = (byte)Mathf.Clamp(p.a + da * f + 0.5f, 0f, 255f);
			pixels[i] = p;
		}

		// Color32 Pixmap to bytes conversions
		public static byte[] ToBytes(this Pixmap<Color32> pixmap, TextureFormat format) {
			return pixmap.ToBytes(null, format);
		}
		public static byte[] ToBytes(this Pixmap<Color32> pixmap, byte[] data, TextureFormat format) {
			return pixmap.ToBytes(data, 0, format);
		}
		public static byte[] ToBytes(this Pixmap<Color32> pixmap, byte[] data = null, int offset = 0, TextureFormat format = TextureFormat.RGBA32) {
			Color32[] colors = pixmap.pixels;
			int n = pixmap.count;
			int j = offset;

			switch (format) {
				case TextureFormat.RGBA32: {
					// When no buffer is given, one of n times the format's bytes per pixel is
					// allocated. Otherwise writing starts at offset, and the same array is
					// returned.
					if (data == null) data = new byte[n * 4];
					// Color32 lays out its bytes as r, g, b, a in memory, so the pinned array can
					// be block-copied straight into RGBA32 order.
					GCHandle gch = GCHandle.Alloc(colors, GCHandleType.Pinned);
					Marshal.Copy(gch.AddrOfPinnedObject(), data, j, n * 4);
					gch.Free();
					return data;
				}
				case TextureFormat.ARGB32: {
					if (data == null) data = new byte[n * 4];
					for (int i = 0; i < n; i++) {
						Color32 c = colors[i];
						data[j++] = c.a;
						data[j++] = c.r;
						data[j++] = c.g;
						data[j++] = c.b;
					}
					return data;
				}
				case TextureFormat.BGRA32: {
					if (data == null) data = new byte[n * 4];
					for (int i = 0; i < n; i++) {
						Color32 c = colors[i];
						data[j++] = c.b;
						data[j++] = c.g;
						data[j++] = c.r;
						data[j++] = c.a;
					}
					return data;
				}
				case TextureFormat.RGB24: {
					if (data == null) data = new byte[n * 3];
					for (int i = 0; i < n; i++) {
						Color32 c = colors[i];
						data[j++] = c.r;
						data[j++] = c.g;
						data[j++] = c.b;
					}
					return data;
				}
				case TextureFormat.Alpha8: {
					if (data == null) data = new byte[n];
					for (int i = 0; i < n; i++) {
						Color32 c = colors[i];
						data[j++] = c.a;
					}
					return data;
				}
				case TextureFormat.RGBA4444: {
					if (data == null) data = new byte[n * 2];
					for (int i = 0; i < n; i++) {
						Color32 c = colors[i];
						// Channels are scaled to 4 bits with truncation (255→15, 254→14). Low byte
						// first, so the 16-bit value is r<<12 | g<<8 | b<<4 | a.
						data[j++] = (byte)((((c.b * 15) / 255) << 4) | ((c.a * 15) / 255));
						data[j++] = (byte)((((c.r * 15) / 255) << 4) | ((c.g * 15) / 255));
					}
					return data;
				}
				case TextureFormat.ARGB4444: {
					if (data == null) data = new byte[n * 2];
					for (int i = 0; i < n; i++) {
						Color32 c = colors[i];
						data[j++] = (byte)((((c.g * 15) / 255) << 4) | ((c.b * 15) / 255));
						data[j++] = (byte)((((c.a * 15) / 255) << 4) | ((c.r * 15) / 255));
					}
					return data;
				}
				case TextureFormat.RGB565: {
					if (data == null) data = new byte[n * 2];
					for (int i = 0; i < n; i++) {
						Color32 c = colors[i];
						// Red and blue get 5 bits and green 6, written low byte first. Example:
						// pure red (255,0,0) gives 0xF800, written as bytes 0x00, 0xF8.
						int c565 = ( ((c.r *31) / 255) << 11 ) | ( ((c.g *63) / 255) << 5 ) | ((c.b *31) / 255);
						data[j++] = (byte)(c565 & 0xFF);
						data[j++] = (byte)(c565 >> 8);
					}
					return data;
				}
				default: {
					// Any format without a packing case throws.
					throw new ArgumentException("Pixmap<Color32>.ToBytes(): " + format + " not supported");
				}
			}
		}

		// Color32 Pixmap from bytes conversions
		public static void FromBytes(this Pixmap<Color32> pixmap, byte[] data, TextureFormat format) {
			pixmap.FromBytes(data, 0, format);
		}
		public static void FromBytes(this Pixmap<Color32> pixmap, byte[] data, int offset = 0, TextureFormat format = TextureFormat.RGBA32) {
			Color32[] colors = pixmap.pixels;
			int n = pixmap.count;
			int k = offset;
			// tmp_col is reused for every pixel, so fields a format doesn't write keep their start
			// values. RGB24 therefore yields alpha 255, and Alpha8 yields black with the given
			// alpha.
			Color32 tmp_col = new Color32(0, 0, 0, 0xFF);
			switch (format) {
				case TextureFormat.RGBA32: {
					// Copies n*4 bytes from data at offset directly into the pinned Color32 array,
					// relying on its r, g, b, a byte order.
					GCHandle gch = GCHandle.Alloc(pixmap.pixels, GCHandleType.Pinned);
					Marshal.Copy(data, k, gch.AddrOfPinnedObject(), n * 4);
					gch.Free();
					break;
				}
				case TextureFormat.ARGB32: {
					for (int i = 0; i < n; i++) {
						tmp_col.a = data[k++];
						tmp_col.r = data[k++];
						tmp_col.g = data[k++];
						tmp_col.b = data[k++];
						colors[i] = tmp_col;
					}
					break;
				}
				case TextureFormat.BGRA32: {
					for (int i = 0; i < n; i++) {
						tmp_col.b = data[k++];
						tmp_col.g = data[k++];
						tmp_col.r = data[k++];
						tmp_col.a = data[k++];
						colors[i] = tmp_col;
					}
					break;
				}
				case TextureFormat.RGB24: {
					for (int i = 0; i < n; i++) {
						tmp_col.r = data[k++];
						tmp_col.g = data[k++];
						tmp_col.b = data[k++];
						colors[i] = tmp_col;
					}
					break;
				}
				case TextureFormat.Alpha8: {
					for (int i = 0; i < n; i++) {
						tmp_col.a = data[k++];
						colors[i] = tmp_col;
					}
					break;
				}
				case TextureFormat.RGBA4444: {
					for (int i = 0; i < n; i++) {
						byte bg = data[k++];
						byte ra = data[k++];
						// Multiplying by 255 and dividing by 15 is exactly ×17, so nibble 15
						// becomes 255 and 8 becomes 136.
						tmp_col.b = (byte)(((bg >> 4) * 255) / 15);
						tmp_col.a = (byte)(((bg & 15) * 255) / 15);
						tmp_col.r = (byte)(((ra >> 4) * 255) / 15);
						tmp_col.g = (byte)(((ra & 15) * 255) / 15);
						colors[i] = tmp_col;
					}
					break;
				}
				case TextureFormat.ARGB4444: {
					for (int i = 0; i < n; i++) {
						byte gb = data[k++];
						byte ar = data[k++];
						tmp_col.g = (byte)(((gb >> 4) * 255) / 15);
						tmp_col.b = (byte)(((gb & 15) * 255) / 15);
						tmp_col.a = (byte)(((ar >> 4) * 255) / 15);
						tmp_col.r = (byte)(((ar & 15) * 255) / 15);
						colors[i] = tmp_col;
					}
					break;
				}
				case TextureFormat.RGB565: {
					for (int i = 0; i < n; i++) {
						// C# evaluates operands left to right, so the first byte read is the low
						// byte, matching the order ToBytes writes.
						int c565 = data[k++] | (data[k++] << 8);
						// Fields are widened with truncation. A 5-bit red of 31 becomes 255, and
						// 16 becomes 131.
						tmp_col.r = (byte)((((c565 & (31 << 11)) >> 11) * 255) / 31);
						tmp_col.g = (byte)((((c565 & (63 << 5)) >> 5) * 255) / 63);
						tmp_col.b = (byte)((((c565 & (31)) >> 0) * 255) / 31);
						colors[i] = tmp_col;
					}
					break;
				}
				default: {
					throw new ArgumentException("Pixmap<Color32>.FromBytes(): " + format + " not supported");
				}
			}
		}
	}
}

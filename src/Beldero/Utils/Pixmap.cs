/*
 * Stores a width-by-height grid of any element type in one flat row-major array, where cell (x, y)
 * sits at index x + y*w, and builds image operations on top of it. Most methods walk that array
 * directly: fills, per-cell transforms, scans with optional early exit, perimeter walks, resizing,
 * blits and masked painting, cropping, distance fields, thinning, circle and triangle painting,
 * box blurs and flood fills. Region overloads of Apply, Scan and ScanPerimeter clamp their
 * rectangle to the grid, while the indexer and ToIndex do no bounds checks. Copy, Convert,
 * Extract, Crop, Skeleton, the field builders and the -ed methods return new pixmaps, while
 * Resize, Resample and Blur swap a new array into this one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Beldero.Utils {
	
	/// <summary>
	/// Setting width or height only changes how indices map onto pixels; the array is not
	/// reallocated, so keeping w*h equal to its length is left to the caller.
	/// </summary>
	public class Pixmap<T> {
		/// <summary>
		/// Row-major storage; the default constructor leaves it null.
		/// </summary>
		public T[] pixels;
		public int w;
		public int h;

		/// <summary>
		/// count is 0 here, so the fill, apply and scan loops do nothing until pixels and the size
		/// are assigned.
		/// </summary>
		public Pixmap() : this(null as T[], 0, 0) { }
		/// <summary>
		/// Every cell starts as default(T).
		/// </summary>
		public Pixmap(int w, int h) : this(new T[w*h], w, h) { }
		public Pixmap(int w, int h, T value) {
			this.w = w;
			this.h = h;
			this.pixels = new T[w*h];
			this.Fill(value);
		}
		/// <summary>
		/// Keeps the given array reference rather than copying it, so writes through the pixmap
		/// also show up in the caller's array.
		/// </summary>
		public Pixmap(T[] pixels, int w, int h) {
			this.w = w;
			this.h = h;
			this.pixels = pixels;
		}

		public Vector2i size { get { return new Vector2i(w, h); } }
		public int count { get { return w*h; } }
		public int width { get { return w; } set { w = value; } }
		public int height { get { return h; } set { h = value; } }

		/// <summary>
		/// There is no bounds check, so an x off the row lands in a neighbouring row instead of
		/// throwing: on a 4-wide map [4,0] is index 4, the same cell as [0,1].
		/// </summary>
		public T this[int x, int y] { get { return pixels[x+y*w]; } set { pixels[x+y*w] = value; } }
		/// <summary>
		/// Bounds-checked read that returns outside for any coordinate off the grid; Set below
		/// silently ignores writes off the grid.
		/// </summary>
		public T Get(int x, int y, T outside) { return (x < 0 || x >= w || y < 0 || y >= h) ? outside : pixels[x+y*w]; }
		public void Set(int x, int y, T value) {if(0 <= x && x < w && 0 <= y && y < h) pixels[x+y*w] = value;}

		public int ToIndex(int x, int y) { return x + y * w; }
		public int ToIndex(Vector2i p) {  return p.x + p.y * w;  }
		/// <summary>
		/// Inverse of ToIndex: with w=4, i=9 gives x=1 and y=(9-1)/4=2.
		/// </summary>
		public Vector2i ToPoint(int i) { int x = i % w; int y = (i-x) / w; return new Vector2i(x, y); }
		public void ToPoint(int i, out int x, out int y) { x = i % w; y = (i-x) / w; }

		/// <summary>
		/// The copy gets its own array. Array.Copy copies element values, so reference-type cells
		/// still point to the same objects.
		/// </summary>
		public Pixmap<T> Copy() {
			var p = new Pixmap<T>(w, h);
			Array.Copy(pixels, p.pixels, count);
			return p;
		}

		public void Clear() {
			Fill(default(T));
		}

		public void Fill(T v) {
			for (int i = 0, e = count; i < e; ++i) {
				pixels[i] = v;
			}
		}

		/// <summary>
		/// filler receives the flat index.
		/// </summary>
		public void Fill(Func<int, T> filler) {
			for (int i = 0, e = count; i < e; ++i) {
				pixels[i] = filler(i);
			}
		}

		/// <summary>
		/// filler receives x and y; rows form the outer loop, so the index advances through the
		/// array in order.
		/// </summary>
		public void Fill(Func<int, int, T> filler) {
			for (int y = 0; y < h; y ++) {
				int yw = y * w;
				for (int x = 0; x < w; ++x) {
					int i = x + yw;
					pixels[i] = filler(x, y);
				}
			}
		}

		/// <summary>
		/// Produces a same-sized pixmap of another element type and leaves this one unchanged.
		/// </summary>
		public Pixmap<T2> Convert<T2>(Func<T, T2> converter) {
			Pixmap<T2> new_pixmap = new Pixmap<T2>(w, h);
			for (int i = 0, e = count; i < e; ++i) {
				new_pixmap.pixels[i] = converter(pixels[i]);
			}
			return new_pixmap;
		}

		public Pixmap<T2> Convert<T2>(Func<int, T, T2> converter) {
			Pixmap<T2> new_pixmap = new Pixmap<T2>(w, h);
			for (int i = 0, e = count; i < e; ++i) {
				new_pixmap.pixels[i] = converter(i, pixels[i]);
			}
			return new_pixmap;
		}

		public Pixmap<T2> Convert<T2>(Func<int, int, T, T2> converter) {
			Pixmap<T2> new_pixmap = new Pixmap<T2>(w, h);
			for (int y = 0; y < h; ++y) {
				int yw = y * w;
				for (int x = 0; x < w; ++x) {
					int i = x + yw;
					new_pixmap.pixels[i] = converter(x, y, pixels[i]);
				}
			}
			return new_pixmap;
		}
		
		/// <summary>
		/// The output has the region's size, and output cell (x,y) maps to source (x+rx, y+ry). The
		/// converter always receives the source coordinates, plus outside whenever they are off
		/// this grid. For example, a region starting at (-1,-1) makes output (0,0) call
		/// converter(-1,-1,outside).
		/// </summary>
		public Pixmap<T2> Convert<T2>(Func<int, int, T, T2> converter, IntRect region, T outside) {
			int rx = region.xMinAbs, ry = region.yMinAbs;
			int rw = region.wAbs, rh = region.hAbs;
			Pixmap<T2> new_pixmap = new Pixmap<T2>(rw, rh);
			for (int y = 0; y < rh; ++y) {
				int yy = y + ry;
				int yyw = yy * w;
				int yrw = y * rw;
				for (int x = 0; x < rw; ++x) {
					int xx = x + rx;
					int i = xx + yyw;
					int ri = x + yrw;
					if (0 <= xx && xx < w && 0 <= yy && yy < h) {
						new_pixmap.pixels[ri] = converter(xx, yy, pixels[i]);
					} else {
						new_pixmap.pixels[ri] = converter(xx, yy, outside);
					}
				}
			}
			return new_pixmap;
		}

		public void Apply(Func<T, T> filter) {
			for (int i = 0, e = count; i < e; ++i) {
				pixels[i] = filter(pixels[i]);
			}
		}

		public void Apply(Func<int, T, T> filter) {
			for (int i = 0, e = count; i < e; ++i) {
				pixels[i] = filter(i, pixels[i]);
			}
		}

		public void Apply(Func<int, int, T, T> filter) {
			for (int y = 0; y < h; ++y) {
				int yw = y * w;
				for (int x = 0; x < w; ++x) {
					int i = x + yw;
					pixels[i] = filter(x, y, pixels[i]);
				}
			}
		}

		/// <summary>
		/// The region is clamped to [0,w) by [0,h), with the maxima treated as exclusive. Parts off
		/// the grid are skipped rather than visited, and a region wholly off the grid does nothing.
		/// </summary>
		public void Apply(Func<int, int, T, T> filter, IntRect region) {
			int rx0 = Mathf.Max(0, region.xMinAbs), ry0 = Mathf.Max(0, region.yMinAbs);
			int rx1 = Mathf.Min(w, region.xMaxAbs), ry1 = Mathf.Min(h, region.yMaxAbs);
			for (int y = ry0; y < ry1; ++y) {
				int yw = y * w;
				for (int x = rx0; x < rx1; ++x) {
					int i = x + yw;
					pixels[i] = filter(x, y, pixels[i]);
				}
			}
		}

		public void Scan(Action<T> scanner) {
			for (int i = 0, e = count; i < e; ++i) {
				scanner(pixels[i]);
			}
		}

		public void Scan(Action<int, T> scanner) {
			for (int i = 0, e = count; i < e; ++i) {
				scanner(i, pixels[i]);
			}
		}

		public void Scan(Action<int, int, T> scanner) {
			for (int y = 0; y < h; ++y) {
				int yw = y * w;
				for (int x = 0; x < w; ++x) {
					int i = x + yw;
					scanner(x, y, pixels[i]);
				}
			}
		}

		public void Scan(Action<int, int, T> scanner, IntRect region) {
			int rx0 = Mathf.Max(0, region.xMinAbs), ry0 = Mathf.Max(0, region.yMinAbs);
			int rx1 = Mathf.Min(w, region.xMaxAbs), ry1 = Mathf.Min(h, region.yMaxAbs);
			for (int y = ry0; y < ry1; ++y) {
				int yw = y * w;
				for (int x = rx0; x < rx1; ++x) {
					int i = x + yw;
					scanner(x, y, pixels[i]);
				}
			}
		}

		/// <summary>
		/// Returns cmp at the first cell whose scanner result equals cmp, and !cmp if none does.
		/// With cmp=true this is an any-match test; with cmp=false it is an all-match test. An
		/// empty map returns !cmp.
		/// </summary>
		public bool Scan(Func<T, bool> scanner, bool cmp) {
			for (int i = 0, e = count; i < e; ++i) {
				if (scanner(pixels[i]) == cmp) return cmp;
			}
			return !cmp;
		}

		public bool Scan(Func<int, T, bool> scanner, bool cmp) {
			for (int i = 0, e = count; i < e; ++i) {
				if (scanner(i, pixels[i]) == cmp) return cmp;
			}
			return !cmp;
		}

		public bool Scan(Func<int, int, T, bool> scanner, bool cmp) {
			for (int y = 0; y < h; ++y) {
				int yw = y * w;
				for (int x = 0; x < w; ++x) {
					int i = x + yw;
					if (scanner(x, y, pixels[i]) == cmp) return cmp;
				}
			}
			return !cmp;
		}

		public bool Scan(Func<int, int, T, bool> scanner, IntRect region, bool cmp) {
			int rx0 = Mathf.Max(0, region.xMinAbs), ry0 = Mathf.Max(0, region.yMinAbs);
			int rx1 = Mathf.Min(w, region.xMaxAbs), ry1 = Mathf.Min(h, region.yMaxAbs);
			for (int y = ry0; y < ry1; ++y) {
				int yw = y * w;
				for (int x = rx0; x < rx1; ++x) {
					int i = x + yw;
					if (scanner(x, y, pixels[i]) == cmp) return cmp;
				}
			}
			return !cmp;
		}

		/// <summary>
		/// Visits the top row, then the bottom row, then the left and right columns without their
		/// end cells. On maps at least 2x2 each border cell is visited once. With h=1 the single
		/// row is visited twice, and with w=1 the interior column is visited twice.
		/// </summary>
		public void ScanPerimeter(Action<T> scanner) {
			int i = 0, y = 0;
			// scan top
			for (y = 0, i = 0; i < w; i++) {
				scanner(pixels[i + y * w]);
			}
			// scan bottom
			for (y = h - 1, i = 0; i < w; i++) {
				scanner(pixels[i + y * w]);
			}
			// scan left
			for (i = 0, y = 1; y < h - 1; y++) {
				scanner(pixels[i + y * w]);
			}
			// scan right
			for (i = w - 1, y = 1; y < h - 1; y++) {
				scanner(pixels[i + y * w]);
			}
		}

		public void ScanPerimeter(Action<int, int, T> scanner) {
			int i = 0, y = 0;
			// scan top
			for (y = 0, i = 0; i < w; i++) {
				scanner(i, y, pixels[i + y * w]);
			}
			// scan bottom
			for (y = h - 1, i = 0; i < w; i++) {
				scanner(i, y, pixels[i + y * w]);
			}
			// scan left
			for (i = 0, y = 1; y < h - 1; y++) {
				scanner(i, y, pixels[i + y * w]);
			}
			// scan right
			for (i = w - 1, y = 1; y < h - 1; y++) {
				scanner(i, y, pixels[i + y * w]);
			}
		}

		/// <summary>
		/// Walks the border of the clamped region, using the exclusive maxima, so the bottom row is
		/// ry1-1 and the right column is rx1-1.
		/// </summary>
		public void ScanPerimeter(Action<int, int, T> scanner, IntRect region) {
			int rx0 = Mathf.Max(0, region.xMinAbs), ry0 = Mathf.Max(0, region.yMinAbs);
			int rx1 = Mathf.Min(w, region.xMaxAbs), ry1 = Mathf.Min(h, region.yMaxAbs);
			int x, y;
			// scan top
			for (y = ry0, x = rx0; x < rx1; x++) {
				scanner(x, y, pixels[x + y * w]);
			}
			// scan bottom
			for (y = ry1 - 1, x = rx0; x < rx1; x++) {
				scanner(x, y, pixels[x + y * w]);
			}
			// scan left
			for (x = rx0, y = ry0 + 1; y < ry1 - 1; y++) {
				scanner(x, y, pixels[x + y * w]);
			}
			// scan right
			for (x = rx1 - 1, y = ry0 + 1; y < ry1 - 1; y++) {
				scanner(x, y, pixels[x + y * w]);
			}
		}

		/// <summary>
		/// Same visiting order as the visitor form, stopping at the first result equal to cmp.
		/// </summary>
		public bool ScanPerimeter(Func<T, bool> scanner, bool cmp) {
			int i = 0, y = 0;
			// scan top
			for (y = 0, i = 0; i < w; i++) {
				if (scanner(pixels[i + y * w]) == cmp) return cmp;
			}
			// scan bottom
			for (y = h - 1, i = 0; i < w; i++) {
				if (scanner(pixels[i + y * w]) == cmp) return cmp;
			}
			// scan left
			for (i = 0, y = 1; y < h - 1; y++) {
				if (scanner(pixels[i + y * w]) == cmp) return cmp;
			}
			// scan right
			for (i = w - 1, y = 1; y < h - 1; y++) {
				if (scanner(pixels[i + y * w]) == cmp) return cmp;
			}
			return !cmp;
		}

		public bool ScanPerimeter(Func<int, int, T, bool> scanner, bool cmp) {
			int i = 0, y = 0;
			// scan top
			for (y = 0, i = 0; i < w; i++) {
				if (scanner(i, y, pixels[i + y * w]) == cmp) return cmp;
			}
			// scan bottom
			for (y = h - 1, i = 0; i < w; i++) {
				if (scanner(i, y, pixels[i + y * w]) == cmp) return cmp;
			}
			// scan left
			for (i = 0, y = 1; y < h - 1; y++) {
				if (scanner(i, y, pixels[i + y * w]) == cmp) return cmp;
			}
			// scan right
			for (i = w - 1, y = 1; y < h - 1; y++) {
				if (scanner(i, y, pixels[i + y * w]) == cmp) return cmp;
			}
			return !cmp;
		}

		public bool ScanPerimeter(Func<int, int, T, bool> scanner, IntRect region, bool cmp) {
			int rx0 = Mathf.Max(0, region.xMinAbs), ry0 = Mathf.Max(0, region.yMinAbs);
			int rx1 = Mathf.Min(w, region.xMaxAbs), ry1 = Mathf.Min(h, region.yMaxAbs);
			int x, y;
			// scan top
			for (y = ry0, x = rx0; x < rx1; x++) {
				if (scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			}
			// scan bottom
			for (y = ry1 - 1, x = rx0; x < rx1; x++) {
				if (scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			}
			// scan left
			for (x = rx0, y = ry0 + 1; y < ry1 - 1; y++) {
				if (scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			}
			// scan right
			for (x = rx1 - 1, y = ry0 + 1; y < ry1 - 1; y++) {
				if (scanner(x, y, pixels[x + y * w]) == cmp) return cmp;
			}
			return !cmp;
		}

		/// <summary>
		/// With keep_aspect set, the requested size is shrunk through the refs to the largest size
		/// that fits inside it at this map's aspect ratio. For example, 100x50 asked for 50x50
		/// gives ratio min(0.5,1)=0.5 and 50x25. Returns true when the final size equals the
		/// current one, so callers can skip the work.
		/// </summary>
		public bool _AspectSizeSame(ref int w_new, ref int h_new, bool keep_aspect = false) {
			if (keep_aspect) {
				float ratio = Mathf.Min((float)w_new / (float)w, (float)h_new / (float)h);
				w_new = (int)(w * ratio);
				h_new = (int)(h * ratio);
			}
			return (w_new == w && h_new == h);
		}

		/// <summary>
		/// Nearest-neighbour scaling: destination (dx,dy) takes source (dx*w/w_new, dy*h/h_new)
		/// with integer division. For example, with w=4 and w_new=2, dx=1 samples source column 2.
		/// Returns a copy when the size is unchanged.
		/// </summary>
		public Pixmap<T> Resized(int w_new, int h_new, bool keep_aspect = false) {
			if (_AspectSizeSame(ref w_new, ref h_new, keep_aspect))
				return this.Copy();
			var p = new Pixmap<T>(w_new, h_new);
			var p_pixels = p.pixels;
			for (int dy = 0; dy < h_new; ++dy) {
				int dyw = dy * w_new;
				// Offset of the sampled source row, computed once per destination row.
				int sy = (dy * h / h_new) * w;
				for (int dx = 0; dx < w_new; ++dx) {
					int di = dx + dyw;
					int si = (dx * w / w_new) + sy;
					p_pixels[di] = pixels[si];
				}
			}
			return p;
		}

		/// <summary>
		/// The aspect-adjusted size is worked out here and passed to Resized without keep_aspect,
		/// so the adjustment is not applied twice. This map then adopts the new array and size.
		/// </summary>
		public void Resize(int w_new, int h_new, bool keep_aspect = false) {
			if (_AspectSizeSame(ref w_new, ref h_new, keep_aspect))
				return;
			var p = this.Resized(w_new, h_new);
			this.pixels = p.pixels;
			this.w = p.w;
			this.h = p.h;
		}

		/// <summary>
		/// For each destination cell, the accumulator is reset and fed every source cell in the x
		/// and y kernel spans, weighted by wx*wy; its result becomes the cell. The spans and
		/// weights are read from MagicKernel's tables, which CalcKernels fills for this source and
		/// target size before the loop.
		/// </summary>
		public Pixmap<T> Resampled(Accumulator<T> accumulator, int w_new, int h_new, bool keep_aspect = false) {
			if (_AspectSizeSame(ref w_new, ref h_new, keep_aspect))
				return this.Copy();
			MagicKernel.CalcKernels(w, h, w_new, h_new);
			var p = new Pixmap<T>(w_new, h_new);
			// dst walks the output in row-major order, matching the y-then-x loops.
			int dst = 0;
			for (int y = 0; y < h_new; ++y) {
				MagicKernel.KernelInfo ky = MagicKernel.ky[y];
				for (int x = 0; x < w_new; ++x) {
					MagicKernel.KernelInfo kx = MagicKernel.kx[x];
					accumulator.Reset();
					for (int kys = ky.min, kyi = ky.ki; kys <= ky.max; ++kys, ++kyi) {
						float kyw = MagicKernel.wy[kyi];
						for (int kxs = kx.min, kxi = kx.ki; kxs <= kx.max; ++kxs, ++kxi) {
							float kxw = MagicKernel.wx[kxi];
							accumulator.Add(pixels[kxs + kys * w], kxw * kyw);
						}
					}
					p.pixels[dst] = accumulator.Get();
					++dst;
				}
			}
			return p;
		}

		/// <summary>
		/// Same pattern as Resize: the adjusted size is checked here, then Resampled runs without
		/// keep_aspect.
		/// </summary>
		public void Resample(Accumulator<T> accumulator, int w_new, int h_new, bool keep_aspect = false) {
			if (_AspectSizeSame(ref w_new, ref h_new, keep_aspect))
				return;
			var p = this.Resampled(accumulator, w_new, h_new);
			this.pixels = p.pixels;
			this.w = p.w;
			this.h = p.h;
		}

		/// <summary>
		/// Copies pixmap into this map with its top-left corner at (x,y), clipped to both maps. ts
		/// and te bound the target span and ss is the matching source start. Each row is one
		/// Array.Copy of copy_length cells. Example: a 3x3 source at (-1,0) on a 4x4 target gives
		/// ts_x=0, te_x=2 and ss_x=1, so source columns 1..2 land in target columns 0..1.
		/// </summary>
		public void Blit(Pixmap<T> pixmap, int x, int y) {
			int pixmap_w = pixmap.w;
			int pixmap_h = pixmap.h;
			int ts_x = Mathf.Max(x, 0);
			int ts_y = Mathf.Max(y, 0);
			int te_x = Mathf.Min(x+pixmap_w, w);
			int te_y = Mathf.Min(y+pixmap_h, h);
			int ss_x = ts_x - x;
			int ss_y = ts_y - y;
			int se_y = ss_y + (te_y - ts_y);
			int src = ss_x + ss_y * pixmap_w;
			int dst = ts_x + ts_y * w;
			int copy_length = te_x - ts_x;
			// src_end is the source offset of the first row past the clipped rows; each loop step
			// advances one row in each map.
			int src_end = ss_x + se_y * pixmap_w;
			while (src < src_end) {
				Array.Copy(pixmap.pixels, src, pixels, dst, copy_length);
				src += pixmap_w;
				dst += this.w;
			}
		}

		/// <summary>
		/// operation gets the source cell and the current destination cell, and its result replaces
		/// the destination cell. Clipping and skipmap handling come from Paint.
		/// </summary>
		public void Blend<T2>(Pixmap<T2> dst, int ofsX, int ofsY, Func<T, T2, T2> operation, uint[] skipmap = null) {
			var dst_pixels = dst.pixels;
			Paint(dst, ofsX, ofsY, (si, di) => dst_pixels[di] = operation(pixels[si], dst_pixels[di]), skipmap);
		}

		/// <summary>
		/// Walks the overlap of this map placed at (ofsX,ofsY) inside dst and calls operation with
		/// the source and destination flat indices; Paint never touches cells itself.
		/// </summary>
		public void Paint<T2>(Pixmap<T2> dst, int ofsX, int ofsY, Action<int, int> operation, uint[] skipmap = null) {
			int dw = dst.w, dh = dst.h;
			int ts_x = Mathf.Max(0, ofsX);
			int ts_y = Mathf.Max(0, ofsY);
			int te_x = Mathf.Min(dw, ofsX+w);
			int te_y = Mathf.Min(dh, ofsY+h);
			// Each skipmap entry is looked up by source index and steers the walk. 0 paints the
			// cell, 1 skips it, uint.MaxValue ends the whole walk, and any other value is read as
			// a pair of jumps.
			if (skipmap != null) {
				for (int y = ts_y; y < te_y; ++y) {
					int dyw = y * dw;
					// Chosen so that x + syw equals the source index (y-ofsY)*w + (x-ofsX) for
					// destination column x.
					int syw = (y-ofsY)*w - ofsX;
					for (int x = ts_x; x < te_x; ++x) {
						int si = x+syw;
						uint skip = skipmap[si];
						switch (skip) {
						default:
							// The low half is a signed column jump and the high half a signed row
							// jump; for example, 0x00010003 moves 3 columns right and 1 row down.
							int skip_from = (short)(skip & 0xffff);
							int skip_y    = (short)(skip >> 16);
							x += skip_from;
							if (skip_y != 0) {
								y += skip_y;
								// A row jump past the clipped rows finishes the walk; otherwise
								// both row offsets are rebuilt for the new row.
								if (y >= te_y) return;
								dyw = y*dw;
								syw = (y-ofsY)*w - ofsX;
							}
							// This break leaves only the switch. If x is past the row end, the
							// loop's own test then ends the row. Otherwise x is clamped to the row
							// start and decremented, so the loop's ++x lands exactly on the jump
							// target.
							if (x >= te_x) break;
							if (x < ts_x) x = ts_x;
							--x;
							break;
						case 0:
							operation(si, x+dyw);
							break;
						case 1:
							break;
						// Stops painting entirely, not just this row.
						case uint.MaxValue:
							return;
						}
					}
				}
			} else {
				for (int y = ts_y; y < te_y; ++y) {
					int dyw = y * dw;
					int syw = (y-ofsY)*w - ofsX;
					for (int x = ts_x; x < te_x; ++x) {
						operation(x + syw, x + dyw);
					}
				}
			}
		}

		/// <summary>
		/// The padding overloads build a rect at minus the padding, widened by both paddings; for
		/// example, Extract(2) on a 4x4 map asks for rect (-2,-2,8,8).
		/// </summary>
		public Pixmap<T> Extract(int dr) { return Extract(new IntRect(-dr, -dr, w+(dr + dr), h+(dr + dr))); }
		public Pixmap<T> Extract(int dr, T background) { return Extract(new IntRect(-dr, -dr, w+(dr + dr), h+(dr + dr)), background); }
		public Pixmap<T> Extract(int dx, int dy) { return Extract(new IntRect(-dx, -dy, w+(dx + dx), h+(dy + dy))); }
		public Pixmap<T> Extract(int dx, int dy, T background) { return Extract(new IntRect(-dx, -dy, w+(dx + dx), h+(dy + dy)), background); }
		public Pixmap<T> Extract(int dx0, int dy0, int dx1, int dy1) { return Extract(new IntRect(-dx0, -dy0, w+(dx0 + dx1), h+(dy0 + dy1))); }
		public Pixmap<T> Extract(int dx0, int dy0, int dx1, int dy1, T background) { return Extract(new IntRect(-dx0, -dy0, w+(dx0 + dx1), h+(dy0 + dy1)), background); }
		/// <summary>
		/// The result has the rect's size and holds default(T). This map is blitted at the negated
		/// rect origin, so rect cells not covered by this map keep the default.
		/// </summary>
		public Pixmap<T> Extract(IntRect rect) {
			var p = new Pixmap<T>(rect.wAbs, rect.hAbs);
			p.Blit(this, -rect.xMinAbs, -rect.yMinAbs);
			return p;
		}
		/// <summary>
		/// Same as above, but cells not covered by this map hold background.
		/// </summary>
		public Pixmap<T> Extract(IntRect rect, T background) {
			var p = new Pixmap<T>(rect.wAbs, rect.hAbs, background);
			p.Blit(this, -rect.xMinAbs, -rect.yMinAbs);
			return p;
		}

		/// <summary>
		/// Four passes narrow the search. First comes the first match in top-down row order, then
		/// the last match searched upward but only below the recorded yMax. Then come the columns
		/// left of xMin and right of xMax, searched only within the recorded row range. Each hit
		/// goes to r.Encapsulate, and later passes read r's current bounds. If nothing matches,
		/// Encapsulate is never called and the result is default(IntRect) with xMax and yMax each
		/// raised by one.
		/// </summary>
		public IntRect CropRect(Predicate<T> predicate) {
			IntRect r = default(IntRect);
			for (int y = 0; y < h; ++y) {
				int yw = y * w;
				for (int x = 0; x < w; ++x) {
					if (predicate(pixels[x + yw])) {
						r.Encapsulate(x, y);
						goto BreakScanTop;
					}
				}
			}
			BreakScanTop:
			{
				// Stops above the row the top pass recorded, since rows above it have already been
				// searched.
				int y0 = r.yMax;
				for (int y = h-1; y > y0; --y) {
					int yw = y * w;
					for (int x = w-1; x >= 0; --x) {
						if (predicate(pixels[x + yw])) {
							r.Encapsulate(x, y);
							goto BreakScanBottom;
						}
					}
				}
				BreakScanBottom:;
			}
			{
				int x0 = r.xMin;
				int y0 = r.yMin;
				int y1 = r.yMax;
				// Only columns left of the current minimum are tested, and each pass stops at its
				// first hit.
				for (int x = 0; x < x0; ++x) {
					for (int y = y1; y > y0; --y) {
						if (predicate(pixels[x + y * w])) {
							r.Encapsulate(x, y);
							goto BreakScanLeft;
						}
					}
				}
				BreakScanLeft:;
			}
			{
				int x0 = r.xMax;
				int y0 = r.yMin;
				int y1 = r.yMax;
				for (int x = w-1; x > x0; --x) {
					for (int y = y0; y < y1; ++y) {
						if (predicate(pixels[x + y * w])) {
							r.Encapsulate(x, y);
							goto BreakScanRight;
						}
					}
				}
				BreakScanRight:;
			}
			// Moves both maxima one cell outward before the rect is used.
			r.xMax += 1;
			r.yMax += 1;
			return r;
		}

		public Pixmap<T> Crop(Predicate<T> predicate) {
			return Extract(CropRect(predicate));
		}
		
		/// <summary>
		/// Allocates a same-sized result and lets GraphicsExtensions.DistanceTransform fill it from
		/// this map, passing the predicate or conversion through.
		/// </summary>
		public Pixmap<Vector2i> DistanceField(Predicate<T> predicate) {
			var dfield = new Pixmap<Vector2i>(w, h);
			GraphicsExtensions.DistanceTransform(dfield, this, predicate);
			return dfield;
		}

		public Pixmap<int> DistanceField(Func<T, int> conversion) {
			var dfield = new Pixmap<int>(w, h);
			GraphicsExtensions.DistanceTransform(dfield, this, conversion);
			return dfield;
		}

		public Pixmap<float> DistanceField(Func<T, float> conversion) {
			var dfield = new Pixmap<float>(w, h);
			GraphicsExtensions.DistanceTransform(dfield, this, conversion);
			return dfield;
		}

		/// <summary>
		/// The fields are computed at a working size of at least the source size, scaled by
		/// scale*quality, and the result is resampled to scale*size when that differs. Two distance
		/// fields are built with the predicate's 0/-1 encodings swapped. Each cell becomes
		/// sqrt(pos) - max(sqrt(neg)-1, 0), times norm. Example: w=64, scale=0.5 and quality=2 give
		/// a final width of 32 and a working width of 64, so norm=1 and only the final step
		/// resizes.
		/// </summary>
		public Pixmap<float> SignedDistanceField(Predicate<T> predicate, float scale = 1, float quality = 1) {
			int x_neww = (int)Mathf.RoundToInt(w * scale);
			int x_newh = (int)Mathf.RoundToInt(h * scale);
			int r_neww = Mathf.Max((int)Mathf.RoundToInt(x_neww * quality), w);
			int r_newh = Mathf.Max((int)Mathf.RoundToInt(x_newh * quality), h);
			// normalization scale - make distance sizes (somewhat) independent to resizing scale and quality
			float norm = (((float)w / (float)r_neww) + ((float)h / (float)r_newh)) * 0.5f;
			// Resampling happens only when the working size differs; otherwise this map is read
			// directly and stays unchanged.
			var src = (r_neww != w || r_newh != h) ? this.Resampled(Accumulator<T>.Create(), r_neww, r_newh) : this;
			var df_pos = src.DistanceField((T value) => predicate(value) ? 0 : -1);
			var df_neg = src.DistanceField((T value) => predicate(value) ? -1 : 0);
			var dfield = new Pixmap<float>(r_neww, r_newh);
			dfield.Fill((int i) => (Mathf.Sqrt(df_pos.pixels[i]) - Mathf.Max(Mathf.Sqrt(df_neg.pixels[i]) - 1, 0)) * norm);
			if (x_neww != r_neww || x_newh != r_newh)
				dfield.Resample(Accumulator<float>.Create(), x_neww, x_newh);
			return dfield;
		}

		/// <summary>
		/// Thins a 0/1 copy of the predicate. dst holds the state read during a pass and tmp
		/// collects that pass's results, which are copied back at the end. magic_src lists the
		/// indices of set cells and shrinks as they clear. Passes alternate between two rule sets
		/// and stop when a pass changes nothing or max_iterations is reached; a negative limit
		/// means unbounded.
		/// </summary>
		public Pixmap<byte> Skeleton(Predicate<T> predicate, bool trim = true, int max_iterations = -1) {
			// https://rosettacode.org/wiki/Zhang-Suen_thinning_algorithm
			var dst = new Pixmap<byte>(w, h);
			var tmp = new Pixmap<byte>(w, h);
			// Prepare reference array and correction buffer
			var magic_src = new int[w * h];
			int magic_count = 0;
			for (int i = 0, e = count; i < e; ++i) {
				byte value = (byte)(predicate(pixels[i]) ? 1 : 0);
				dst.pixels[i] = value;
				tmp.pixels[i] = value;
				if (value != 0) {
					magic_src[magic_count] = i;
					magic_count ++;
				}
			}
			if (max_iterations < 0)
				max_iterations = int.MaxValue;
			bool even_odd = false;
			bool diff = true;
			for (int iterations = 0; diff && iterations < max_iterations; iterations ++) {
				// reset update flag - if there are no further changes after iteration
				// finish thinning
				diff = false;
				// iterate over the correction array
				for (int i = magic_count - 1; i >= 0; i --) {
					// The list is walked backwards, so removing entry i with Array.Copy shifts
					// only entries already visited this pass.
					int k = magic_src[i];
					int x = k % w;
					int y = (k-x) / w;
					var b1 = dst[x, y];
					// if pixel is already false - remove from the correction array
					if (b1 == 0) {
						tmp[x, y] = b1;
						if (magic_count > 0) {
							Array.Copy(magic_src, i+1, magic_src, i, magic_count - i - 1);
							--magic_count;
						}
						continue;
					}
					// get neighbouring pixels
					byte
						Pre = dst.Get(x-1, y  , 0),
						Pne = dst.Get(x-1, y+1, 0),
						Pno = dst.Get(x  , y+1, 0),
						Pse = dst.Get(x+1, y+1, 0),
						Psw = dst.Get(x+1, y  , 0),
						Pnw = dst.Get(x+1, y-1, 0),
						Pow = dst.Get(x  , y-1, 0),
						Pew = dst.Get(x-1, y-1, 0);
					// A is the number of transitions from white to black, i.e.,
					// the number of adjacent neighbour pairs that read 01.
					// B is the sum of the neighbours.
					bool b2, b3, b4, b5;
					// b2 requires between 2 and 6 set neighbours; b3 requires exactly one 0-to-1
					// step going round the eight neighbours in the listed order.
					int sum_pi = Pre + Pne + Pno + Pse + Psw + Pnw + Pow + Pew;
					b2 = 1 < sum_pi && sum_pi < 7;
					sum_pi = 0;
					if (Pne - Pre == 1) sum_pi ++;
					if (Pno - Pne == 1) sum_pi ++;
					if (Pse - Pno == 1) sum_pi ++;
					if (Psw - Pse == 1) sum_pi ++;
					if (Pnw - Psw == 1) sum_pi ++;
					if (Pow - Pnw == 1) sum_pi ++;
					if (Pew - Pow == 1) sum_pi ++;
					if (Pre - Pew == 1) sum_pi ++;
					b3 = sum_pi == 1;
					// even_odd starts false and flips after each pass, so the two rule sets
					// alternate.
					if (even_odd) {
						// iteration even
						b4 = (Pre & Pno & Pow) == 0;
						b5 = (Pre & Psw & Pow) == 0;
					} else {
						// iteration odd
						b4 = (Pre & Pno & Psw) == 0;
						b5 = (Pno & Psw & Pow) == 0;
					}
					bool fail = b2 && b3 && b4 && b5;
					// The neighbour check reads tmp rather than dst, so removals made earlier in
					// this same pass count.
					if (fail) {
						// do not allow total erasure in either case
						var b1r = tmp.Get(x-1, y  , 0);
						var b1n = tmp.Get(x-1, y+1, 0);
						var b1s = tmp.Get(x  , y+1, 0);
						var b1e = tmp.Get(x+1, y+1, 0);
						var b1w = tmp.Get(x+1, y  , 0);
						var b1ne = tmp.Get(x+1, y-1, 0);
						var b1nw = tmp.Get(x  , y-1, 0);
						var b1sw = tmp.Get(x-1, y-1, 0);
						byte bsum = (byte)(b1r | b1n | b1s | b1e | b1w | b1ne | b1nw | b1sw);
						if (bsum == 0) {
							fail = false;
						}
					}
					if (fail) {
						// b1 is nonzero here because zero cells were handled above, so any removal
						// marks the pass as changed.
						if (b1 != 0) diff = true;
						tmp[x, y] = 0;
					} else {
						tmp[x, y] = b1;
					}
				}
				// iteration finished, apply changes
				Array.Copy(tmp.pixels, dst.pixels, dst.count);
				even_odd = !even_odd;
			}
			// trim unnecessary nodes
			if (trim)
			for (int y = 0; y < h; ++y) {
			// Trimming reads and writes dst in place, so cells cleared earlier in this sweep
			// affect later neighbour patterns.
			for (int x = 0; x < w; ++x) {
			// get current pixel value
			var b = dst[x, y];
			if (b == 0) continue;
			// get neighbouring pixels
			byte
				Pre = dst.Get(x-1, y  , 0),
				Pne = dst.Get(x-1, y+1, 0),
				Pno = dst.Get(x  , y+1, 0),
				Pse = dst.Get(x+1, y+1, 0),
				Psw = dst.Get(x+1, y  , 0),
				Pnw = dst.Get(x+1, y-1, 0),
				Pow = dst.Get(x  , y-1, 0),
				Pew = dst.Get(x-1, y-1, 0);
			// Packs the eight neighbours into one value, with the first-listed neighbour in the
			// top bit; the cell is cleared when the value equals one of the listed patterns.
			int iv =
				(Pre << 7) |
				(Pne << 6) |
				(Pno << 5) |
				(Pse << 4) |
				(Psw << 3) |
				(Pnw << 2) |
				(Pow << 1) |
				(Pew << 0);
			bool hit = false;
			hit |= iv == 130; // 10000010b
			hit |= iv == 160; // 10100000b
			hit |= iv == 40 ; // 00101000b
			hit |= iv == 10 ; // 00001010b
			hit |= iv == 134; // 10000110b
			hit |= iv == 176; // 10110000b
			hit |= iv == 11 ; // 00001011b
			hit |= iv == 104; // 01101000b
			hit |= iv == 161; // 10100001b
			hit |= iv == 44 ; // 00101100b
			hit |= iv == 194; // 11000010b
			hit |= iv == 26 ; // 00011010b
			if (hit) dst[x, y] = 0;
			}}
			return dst;
		}

		/// <summary>
		/// Calls filter for each cell in the clamped bounding box with a coverage o. o is 1 within
		/// Radius-Feather/2, 0 beyond Radius+Feather/2, and 0.5+(Radius-d)/Feather between them,
		/// where d is the distance to the centre. For example, with Radius 10 and Feather 4, d=10
		/// gives 0.5 and d=11 gives 0.25. InRadius and ExRadius hold squared limits, compared
		/// against squared distances. Cells with o=0 are still passed to filter.
		/// </summary>
		public void ApplyCircle(float CenterX, float CenterY, float Radius, float Feather, Func<int, int, T, float, T> filter) {
			float ExRadius = Radius+Feather/2;
			ExRadius *= ExRadius;
			float InRadius = Radius-Feather/2;
			InRadius *= InRadius;
			int MinX = Mathf.Max(Mathf.FloorToInt(CenterX-ExRadius), 0);
			int MaxX = Mathf.Min(Mathf.CeilToInt(CenterX+ExRadius), w-1);
			int MinY = Mathf.Max(Mathf.FloorToInt(CenterY-ExRadius), 0);
			int MaxY = Mathf.Min(Mathf.CeilToInt(CenterY+ExRadius), h-1);
			// Squared x offsets, one per column, reused for every row.
			float[] xc = new float[MaxX-MinX+1];
			for (int x = MinX; x <= MaxX; x++) {
				float xd = x-CenterX;
				xc[x-MinX] = xd*xd;
			}
			for (int y = MinY; y <= MaxY; y++) {
				int yw = y * w;
				float yd = y-CenterY;
				yd *= yd;
				for (int x = MinX; x <= MaxX; x++) {
					int i = x + yw;
					float rd = yd + xc[x-MinX];
					float o = 1;
					if (rd >= InRadius) {
						if (rd < ExRadius) {
							o = 0.5f + (Radius-Mathf.Sqrt(rd))/Feather;
						} else {
							o = 0;
						}
					}
					pixels[i] = filter(x, y, pixels[i], o);
				}
			}
		}
		
		/// <summary>
		/// Blurs a copy using three box passes per axis.
		/// </summary>
		public Pixmap<T> Blurred(float r) {
			return Blurred(r, r, 3);
		}
		
		public Pixmap<T> Blurred(float rx, float ry, int n = 3) {
			var copy = this.Copy();
			copy.Blur(rx, ry, n);
			return copy;
		}
		
		public void Blur(float r) {
			Blur(r, r, 3);
		}
		
		/// <summary>
		/// Takes whichever of the two swapped buffers BoxGaussBlur returns; the old array has
		/// served as scratch space.
		/// </summary>
		public void Blur(float rx, float ry, int n = 3) {
			this.pixels = BoxGaussBlur(this.pixels, new T[w * h], this.w, this.h, rx, ry, n);
		}
		
		/// <summary>
		/// Runs n rounds, each a horizontal then a vertical box blur. Each round copies source to
		/// dest, blurs dest into source horizontally, blurs source into dest vertically, then
		/// swaps, so source holds the newest result and is returned. The caller's source array is
		/// overwritten along the way.
		/// </summary>
		private static T[] BoxGaussBlur(T[] source, T[] dest, int w, int h, float rx, float ry, int n = 3) {
			int wl0, wu0, m0;
			int wl1, wu1, m1;
			BoxGaussSizes(rx, n, out wl0, out wu0, out m0);
			BoxGaussSizes(ry, n, out wl1, out wu1, out m1);
			var acc = Accumulator<T>.Create();
			for (int i = 0; i < n; i++) {
				// Per axis, the first m rounds use the narrower width wl and the rest use wu; a
				// width becomes a radius of (width-1)/2.
				var r0 = ((i < m0 ? wl0 : wu0) - 1) / 2;
				var r1 = ((i < m1 ? wl1 : wu1) - 1) / 2;
				Array.Copy(source, dest, source.Length);
				BoxGaussH(dest, source, w, h, r0, acc);
				BoxGaussV(source, dest, w, h, r1, acc);
				var t = dest;
				dest = source;
				source = t;
			}
			return source;
		}
		
		/// <summary>
		/// Picks odd widths wl and wl+2, and how many of the n passes use wl, so the boxes together
		/// approximate a Gaussian of this sigma. Example with sigma=2 and n=3:
		/// wIdeal=sqrt(17)≈4.12, wl=4 becomes 3, wu=5, and mIdeal=(48-27-36-9)/(-16)=1.5, which
		/// rounds to 2.
		/// </summary>
		private static void BoxGaussSizes(float sigma, int n, out int wl, out int wu, out int m) {
			var wIdeal = Mathf.Sqrt(12 * sigma * sigma / n + 1.0f);
			wl = Mathf.FloorToInt(wIdeal);
			if (wl % 2 == 0) wl--;
			wu = wl + 2;
			var mIdeal = (12 * sigma * sigma - n * wl * wl - 4 * n * wl - 3 * n) / (-4 * wl - 4);
			m = Mathf.RoundToInt(mIdeal);
		}
		
		/// <summary>
		/// Running-sum box blur along each row. The accumulator holds the window sum, adding the
		/// cell that enters and subtracting the one that leaves, and Get(iarr) scales by 1/(2r+1).
		/// Past the row ends, the first and last cells stand in for missing neighbours. For
		/// example, with r=1, cell 0 becomes (first + s0 + s1)/3.
		/// </summary>
		private static void BoxGaussH(T[] source, T[] dest, int w, int h, int r, Accumulator<T> acc) {
			var iarr = 1f / (r + r + 1f);
			for (var i = 0; i < h; i++)
			{
				var l = i * w;
				var ti = l;     // fast index for writing to dest
				var li = l;     // trailing index for reading source
				var ri = l + r; // leading index for reading source
				var fv = source[l];
				var lv = source[l + w - 1];
				acc.Reset();
				// Seeds the window as if r copies of the first cell lay left of the row; the extra
				// copy is removed in the first loop.
				acc.Add(fv, r + 1f);
				for (var j = 0; j < r; j++){
					acc.Add(source[l + j]);
				}
				for (var j = 0; j <= r; j++)
				{
					acc.Add(source[ri]);
					acc.Sub(fv);
					dest[ti] = acc.Get(iarr);
					ri++;
					ti++;
				}
				// Middle span, where both ends of the window lie inside the row.
				for (var j = r + 1; j < w - r; j++)
				{
					acc.Add(source[ri]);
					acc.Sub(source[li]);
					dest[ti] = acc.Get(iarr);
					li++;
					ri++;
					ti++;
				}
				// Right edge, where the last cell repeats in place of cells past the row end.
				for (var j = w - r; j < w; j++)
				{
					acc.Add(lv);
					acc.Sub(source[li]);
					dest[ti] = acc.Get(iarr);
					li++;
					ti++;
				}
			}
		}
		
		/// <summary>
		/// Same running sum, taken down each column with indices stepping by w.
		/// </summary>
		private static void BoxGaussV(T[] source, T[] dest, int w, int h, int r, Accumulator<T> acc) {
			var iarr = 1f / (r + r + 1f);
			for (var i = 0; i < w; i++){
				var ti = i;          // fast index for writing to dest
				var li = ti;         // trailing index for reading source
				var ri = ti + r * w; // leading index for reading source
				var fv = source[ti];
				var lv = source[ti + w * (h - 1)];
				acc.Reset();
				acc.Add(fv, r + 1f);
				for (var j = 0; j < r; j++){
					acc.Add(source[ti + j * w]);
				}
				for (var j = 0; j <= r; j++){
					acc.Add(source[ri]);
					acc.Sub(fv);
					dest[ti] = acc.Get(iarr);
					ri += w;
					ti += w;
				}
				for (var j = r + 1; j < h - r; j++){
					acc.Add(source[ri]);
					acc.Sub(source[li]);
					dest[ti] = acc.Get(iarr);
					li += w;
					ri += w;
					ti += w;
				}
				for (var j = h - r; j < h; j++){
					acc.Add(lv);
					acc.Sub(source[li]);
					dest[ti] = acc.Get(iarr);
					li += w;
					ti += w;
				}
			}
		}

		/// <summary>
		/// Scanline fill. From each popped seed it walks left to the start of the run of
		/// target-equal cells, then right, replacing each cell and pushing seeds for matching runs
		/// in the rows above and below. spanAbove and spanBelow record whether the previous cell's
		/// neighbour matched, so a contiguous run pushes one seed.
		/// </summary>
		public void FloodFill(int sx, int sy, T replacement, Func<T, T, bool> equal) {
			// Cancel if the bounds are incorrect or the replacement pixel already exists
			if (sx < 0 || sx >= w || sy < 0 || sy >= h)
				return;

			var target = pixels[sx + sy * w];
			// Without this check, replaced cells would still equal target, and the fill would keep
			// revisiting them.
			if (equal(target, replacement))
				return; // Replacing with the same color? That means no work needs to be done.

			var pixelsToCheck = new Stack<Vector2i>();
			pixelsToCheck.Push(new Vector2i(sx, sy));

			while (pixelsToCheck.Count != 0) {
				var cur = pixelsToCheck.Pop();
				int x0 = cur.x, y0 = cur.y*w;
				// Moves left past the start of the run, then steps back one onto its first cell.
				for (; x0 >= 0 && equal(pixels[x0 + y0], target); x0--) ;
				x0 ++;

				bool spanAbove = false, spanBelow = false;
				// di and dj keep the above and below checks from leaving the grid.
				bool di = cur.y > 0;
				bool dj = cur.y < h-1;

				while (x0 < w && equal(pixels[x0 + y0], target)) {
					pixels[x0 + y0] = replacement;

					if (di) {
						bool s = equal(pixels[x0 + y0 - w], target);
						if (!spanAbove && s)
							pixelsToCheck.Push(new Vector2i(x0, cur.y - 1));

						spanAbove = s;
					}

					if (dj) {
						bool s = equal(pixels[x0 + y0 + w], target);
						if (!spanBelow && s)
							pixelsToCheck.Push(new Vector2i(x0, cur.y + 1));

						spanBelow = s;
					}

					x0 ++;
				}
			}
		}

		/// <summary>
		/// Passes the grid as bounds 0,0 to w-1,h-1, the last valid column and row.
		/// </summary>
		public void FloodScan(int sx, int sy, Func<int, int, bool> evaluate) {
			FloodScanner.FloodScan(sx, sy, 0, 0, w-1, h-1, evaluate);
		}

		/// <summary>
		/// predicate sees the cell value at each coordinate FloodScanner asks about.
		/// </summary>
		public void FloodScan(int sx, int sy, Predicate<T> predicate) {
			FloodScanner.FloodScan(sx, sy, 0, 0, w-1, h-1, (x, y) => predicate(pixels[x + y * w]));
		}

		/// <summary>
		/// Hands TriRasterizer a rect with maxima w and h, and forwards each reported cell with its
		/// Vector3; cull and sub_bits are passed through unchanged.
		/// </summary>
		public void TriScan(Vector2 v0, Vector2 v1, Vector2 v2, Action<int, int, Vector3> callback, int cull = 0, int sub_bits = 4) {
			var rect = default(IntRect);
			rect.xMax = w;
			rect.yMax = h;
			TriRasterizer.Rasterize(v0, v1, v2, rect, callback, cull, sub_bits);
		}

		/// <summary>
		/// Stores the callback's value into each cell TriRasterizer reports.
		/// </summary>
		public void TriDraw(Vector2 v0, Vector2 v1, Vector2 v2, Func<int, int, Vector3, T> callback, int cull = 0, int sub_bits = 4) {
			var rect = default(IntRect);
			rect.xMax = w;
			rect.yMax = h;
			TriRasterizer.Rasterize(v0, v1, v2, rect, (x, y, bw) => pixels[x + y * w] = callback(x, y, bw), cull, sub_bits);
		}

		/// <summary>
		/// The callback receives the cell's current value, so it can combine rather than overwrite.
		/// </summary>
		public void TriDraw(Vector2 v0, Vector2 v1, Vector2 v2, Func<T, Vector3, T> callback, int cull = 0, int sub_bits = 4) {
			var rect = default(IntRect);
			rect.xMax = w;
			rect.yMax = h;
			TriRasterizer.Rasterize(v0, v1, v2, rect, (x, y, bw) => {
				int i = x + y * w;
				pixels[i] = callback(pixels[i], bw);
			}, cull, sub_bits);
		}

		public void TriDraw(Vector2 v0, Vector2 v1, Vector2 v2, Func<Vector3, T> callback, int cull = 0, int sub_bits = 4) {
			var rect = default(IntRect);
			rect.xMax = w;
			rect.yMax = h;
			TriRasterizer.Rasterize(v0, v1, v2, rect, (x, y, bw) => pixels[x + y * w] = callback(bw), cull, sub_bits);
		}

		/// <summary>
		/// Builds a pixmap sized to the texture from a Texture2D's pixel data. Only Color and
		/// Color32 element types are supported; any other type throws ArgumentException. The
		/// as-cast back to Pixmap&lt;T&gt; matches because T was compared first.
		/// </summary>
		public static explicit operator Pixmap<T>(Texture tex) {
			var texture = tex as Texture2D;
			int w = tex.width, h = tex.height;
			var type = typeof(T);
			if (type == typeof(Color)) return new Pixmap<Color>(texture.GetPixels(), w, h) as Pixmap<T>;
			if (type == typeof(Color32)) return new Pixmap<Color32>(texture.GetPixels32(), w, h) as Pixmap<T>;
			throw new ArgumentException("Texture->"+type.Name+" conversion was not defined");
		}
	}
}

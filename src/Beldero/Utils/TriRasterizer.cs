/*
 * Rasterizes one triangle onto integer pixels and calls back once for each covered pixel with its
 * barycentric weights. Rasterize first gives the triangle positive signed area. It then snaps the
 * vertices to a fixed-point grid whose multiples of subp are pixel centers, clips the bounding box
 * and walks three edge functions row by row. Rows are swept in two halves from the row of the
 * leftmost vertex, so a row can stop once it has passed the triangle. CalcEdgeBias decides which
 * triangle owns a sample lying exactly on a shared edge.
 */
using System;
using UnityEngine;

namespace Beldero.Utils {
	/** Triangle rasterizer with exact fill convention.
	This class provides a function to rasterize an integral triangle onto a
	pixel grid. This rasterizer has no geometric bias.
	
	To avoid skipping or drawing adjacent pixels twice when batching adjacent
	triangles together, opposite triangles must be submitted with opposing
	winding. That is, when triangles A and B share an edge, A must be submitted
	in CCW winding and B in CW winding. This can be easily accomplished by
	simply swapping vertices -- there is no need to submit the opposing
	triangle separately.
	
	The vertex positions for the input triangles are treated as having
	[sub_bits] fractional bits for purposes of pixel center snapping, but all
	coordinates within a pixel are swept by [callback].
	
	The invariants are:
	- triangles with windings W and opposite(W) sweep the same pixels.
	- triangles T and adjacent triangle submitted in the opposite winding
	together sweep no pixels twice.
	*/
	
	public static class TriRasterizer {
		/** Rasterizes the triangle and calls [callback] with the pixel
		coordinates and the barycentric weights of each covered pixel.*/
		public static void Rasterize(
			Vector2 v0, Vector2 v1, Vector2 v2,
			IntRect r /*integral pixel grid, 0 is origin*/,
			Action<int,int,Vector3> callback,
			int cull/*+1=cullCCW, 0=nocull, -1=cullCW*/ = 0,
			int sub_bits=4)
		{
			// determine winding order and cull if specified
			float area2gl = (v1.x-v0.x)*(v2.y-v0.y)-(v1.y-v0.y)*(v2.x-v0.x);
			// Negative area swaps v1 and v2, so the edge tests below can assume positive area, and
			// isccw remembers the swap so the weights go back in the caller's order. cull > 0
			// drops positive-area triangles and cull < 0 drops negative ones.
			bool isccw = false;
			if(area2gl > 0f) {
				if(cull > 0) return;
			} else if(area2gl < 0f) {
				if(cull < 0) return;
				var vtemp = v2; v2 = v1; v1 = vtemp; isccw=true;
			} else {
				return; // degenerate triangle
			}
			// snap the vertex positions to the nearest subpixel coordinate
			sub_bits = Mathf.Clamp(sub_bits, 0, 16);
			int subp = 1 << sub_bits;
			int subpM1 = subp-1;
			int subpHalf = subp >> 1;
			// scale and snap vertex positions with an offset to center pixels.
			int ax = (int)(v0.x*subp)-subpHalf, ay=(int)(v0.y*subp)-subpHalf;
			int bx = (int)(v1.x*subp)-subpHalf, by=(int)(v1.y*subp)-subpHalf;
			int cx = (int)(v2.x*subp)-subpHalf, cy=(int)(v2.y*subp)-subpHalf;
			// calculate the bounding box of the triangle
			int minx, miny, maxx, maxy, cliny;
			// cliny keeps the y of the vertex with the smallest x, and the sweep starts on that
			// row.
			if(bx < cx) {
				if(bx < ax) {
					minx = bx;
					cliny = by;
				} else {
					minx = ax;
					cliny = ay;
				}
			} else if(cx < ax) {
				minx = cx;
				cliny = cy;
			} else {
				minx = ax;
				cliny = ay;
			}
			if(by < cy) {
				if(by < ay) {
					miny = by;
				} else {
					miny = ay;
				}
			} else if(cy < ay) {
				miny = cy;
			} else {
				miny = ay;
			}
			if(bx > cx) {
				if(bx > ax) {
					maxx = bx;
				} else {
					maxx = ax;
				}
			} else if(cx > ax) {
				maxx = cx;
			} else {
				maxx = ax;
			}
			if(by > cy) {
				if(by > ay) {
					maxy = by;
				} else {
					maxy = ay;
				}
			} else if(cy > ay) {
				maxy = cy;
			} else {
				maxy = ay;
			}
			// snap the bounding box to pixel centers, required for adjacent triangle invariant
			int xlen = maxx-minx, ylen = maxy-miny;
			// Rounding min up and max down to multiples of subp limits sampling to pixel centers
			// inside the box. With subp 16, minx 33 becomes 48 and maxx 70 becomes 64. The mask
			// also floors negative values.
			minx = (minx + subpM1) & ~subpM1;
			miny = (miny + subpM1) & ~subpM1;
			maxx = maxx & ~subpM1;
			maxy = maxy & ~subpM1;
			// Also snap the clip rect to pixel centers.
			// This is another requirement for the adjacent triangle invariant.
			int rminx, rminy, rmaxx, rmaxy;
			// An empty rect turns clipping off. Otherwise xMin 0 and xMax 10 allow x samples 0 to
			// 144, the centers of pixels 0 through 9.
			if(r.xMin < r.xMax & r.yMin < r.yMax) {
				rminx = r.xMin * subp;
				if(maxx < rminx) return;
				rminy = r.yMin * subp;
				if(maxy < rminy) return;
				rmaxx = (r.xMax-1) * subp;
				if(minx > rmaxx) return;
				rmaxy = (r.yMax-1) * subp;
				if(miny > rmaxy) return;
				if(minx < rminx) minx = rminx;
				if(miny < rminy) miny = rminy;
				if(maxx > rmaxx) maxx = rmaxx;
				if(maxy > rmaxy) maxy = rmaxy;
			}
			// abort if the triangle is outside the clip rect.
			if(minx > maxx | miny > maxy) return;
			// snap clip initial scanline and constrain it to the clip rect
			if(cliny < miny) {
				cliny = miny;
			} else if(cliny > maxy) {
				cliny = maxy;
			} else {
				cliny &= ~subpM1;
			}
			// do rasterization
			int bias0 = CalcEdgeBias(bx, by, cx, cy);
			int bias1 = CalcEdgeBias(cx, cy, ax, ay);
			int bias2 = CalcEdgeBias(ax, ay, bx, by);
			Vector3 outcoord = default(Vector3);
			
			// fast loop with 32-bit arithmetic, stops if no more edges cross the scanline
			if((xlen | ylen) <= 46340) {
				float zbc_0 = 1f/SignedArea32(ax,ay,bx,by,cx,cy);
				// yind -1 sweeps from the row under cliny down to miny, and yind 0 sweeps from
				// cliny up to maxy. yi is one step past the last row, for the != test. If cliny
				// equals miny, the lower half has no rows.
				for(int yind = -1; yind <= 0; yind++) {
					int yi, x0, x1, cli;
					int xinc = subp;
					int yinc = subp;
					x0 = minx;
					x1 = maxx + xinc;
					if(yind == 0) {
						cli = cliny;
						yi = maxy + yinc;
					} else {
						yinc = -subp;
						cli = cliny + yinc;
						yi = miny + yinc;
						if(cli == yi) continue;
					}
					int dy0 = (by-cy) * xinc;
					int dx0 = (cx-bx) * yinc;
					int dy1 = (cy-ay) * xinc;
					int dx1 = (ax-cx) * yinc;
					int dy2 = (ay-by) * xinc;
					int dx2 = (bx-ax) * yinc;
					int row0 = SignedArea32(bx, by, cx, cy, x0, cli) + (int)bias0;
					int row1 = SignedArea32(cx, cy, ax, ay, x0, cli) + (int)bias1;
					int row2 = SignedArea32(ax, ay, bx, by, x0, cli) + (int)bias2;
					// After v1 and v2 were swapped, row1 and row2 hold each other's weights.
					// Swapping them together with their steps makes outcoord.y and outcoord.z the
					// weights of the caller's v1 and v2.
					if(isccw) {
						int temp;
						temp = row1;
						row1 = row2;
						row2 = temp;
						temp = dx1;
						dx1 = dx2;
						dx2 = temp;
						temp = dy1;
						dy1 = dy2;
						dy2 = temp;
					}
					for(int yi2 = cli; yi2 != yi; yi2 += yinc) {
						int w0 = row0, w1 = row1, w2 = row2;
						for(int xi = x0; xi != x1; xi += subp) {
							// The OR has its sign bit set when any value is negative, so this test
							// passes only for samples inside the triangle or on an owned edge.
							if((w0|w1|w2) >= 0) {
								outcoord.x = w0*zbc_0;
								outcoord.y = w1*zbc_0;
								outcoord.z = w2*zbc_0;
								callback(xi >> sub_bits, yi2 >> sub_bits, outcoord);
							} else if((w0&dy0|w1&dy1|w2&dy2) < 0) {
								break;
							} else if(yi2 != cliny) {
								// use scanline jumps to sweep only pixels
								// within bounds of triangle.
								x0 += xinc;
								row0 += dy0;
								row1 += dy1;
								row2 += dy2;
							}
							w0 += dy0;
							w1 += dy1;
							w2 += dy2;
						}
						row0 += dx0;
						row1 += dx1;
						row2 += dx2;
					}
				}
				
			} else {
				double zbc_0 = 1.0/SignedArea64(ax,ay,bx,by,cx,cy);
				for(int yind = -1; yind <= 0; yind++) {
					long x0, x1, cli, yi;
					long xinc = subp;
					long yinc = subp;
					x0 = minx;
					x1 = maxx + xinc;
					if(yind == 0) {
						cli = cliny;
						yi = maxy + yinc;
					} else {
						yinc = -subp;
						cli = cliny + yinc;
						yi = miny + yinc;
						if(cli == yi) continue;
					}
					long dy0 = (by-cy) * xinc;
					long dx0 = (cx-bx) * yinc;
					long dy1 = (cy-ay) * xinc;
					long dx1 = (ax-cx) * yinc;
					long dy2 = (ay-by) * xinc;
					long dx2 = (bx-ax) * yinc;
					long row0 =
						SignedArea64(bx, by, cx, cy, x0, cli) + bias0;
					long row1 =
						SignedArea64(cx, cy, ax, ay, x0, cli) + bias1;
					long row2 =
						SignedArea64(ax, ay, bx, by, x0, cli) + bias2;
					if(isccw) {
						long temp;
						temp = row1;
						row1 = row2;
						row2 = temp;
						temp = dx1;
						dx1 = dx2;
						dx2 = temp;
						temp = dy1;
						dy1 = dy2;
						dy2 = temp;
					}
					for(long yi2 = cli; yi2 != yi; yi2 += yinc) {
						long w0 = row0, w1 = row1, w2 = row2;
						for(long xi = x0; xi != x1; xi += subp) {
							if((w0 | w1 | w2) >= 0) {
								outcoord.x = (float)(w0*zbc_0);
								outcoord.y = (float)(w1*zbc_0);
								outcoord.z = (float)(w2*zbc_0);
								callback(
									(int)(xi >> sub_bits),
									(int)(yi2 >> sub_bits),
									outcoord);
							} else if((w0&dy0 | w1&dy1 | w2&dy2) < 0) {
								break;
							} else if(yi2 != cliny) {
								x0 += xinc;
								row0 += dy0;
								row1 += dy1;
								row2 += dy2;
							}
							w0 += dy0;
							w1 += dy1;
							w2 += dy2;
						}
						row0 += dx0;
						row1 += dx1;
						row2 += dx2;
					}
					
				}
			}
		}
		// signed doubled triangle area, 32 and 64-bit variants
		static int SignedArea32(int ax, int ay, int bx, int by, int cx, int cy)
		{
			return (((bx)-(ax)) * ((cy)-(ay)) - ((by)-(ay)) * ((cx)-(ax)));
		}
		static long SignedArea64(
			long ax, long ay, long bx, long by, long cx, long cy)
		{
			return (((bx)-(ax)) * ((cy)-(ay)) - ((by)-(ay)) * ((cx)-(ax)));
		}
		
		/// Calculate bias of edge. lt==0, gt==-1
		static int CalcEdgeBias(int x0, int y0, int x1, int y1) {
			// Edges heading to smaller y, and horizontal edges heading to smaller x, return 0; the
			// reverse directions return -1. For example, (0,0)->(0,16) gives -1 and (0,16)->(0,0)
			// gives 0.
			if(y0 == y1) {
				if(x1 < x0) return 0;
			} else if(y1 < y0) return 0;
			return -1;
		}
	}
}

/*
 * SkipmapCache builds, for every offset in a (2·radiusX+1)×(2·radiusY+1) window, one map over the
 * pixels of a Color32 pixmap, and PixmapPainter picks one of those maps from the step between two
 * consecutive brush positions. Each map entry is 0 when the pixel is open for that offset. When it
 * is blocked, the entry is the offset to the next open pixel in row-major order, or uint.MaxValue
 * if none follows. A pixel is blocked when it is fully transparent or, for a nonzero offset, when
 * the neighbour at that offset is opaque with the same RGB. PixmapPainter holds the brush and its
 * cache, and EndStroke falls back to the (0,0) map.
 */
using UnityEngine;

namespace Beldero.Utils
{
    public class SkipmapCache
    {
        int datasize;
        public uint[][] skipmaps;
        int radiusX;
        int radiusY;
        int windowW;
        int windowH;
        int windowArea;

        public SkipmapCache(Pixmap<Color32> pixmap = null, int rX = -1, int rY = -1)
        {
            Update(pixmap, rX, rY);
        }

        /// <summary>
        /// Offsets beyond the radius fall back to the (0,0) slot; with radius 1 (windowW 3), (1,-1)
        /// gives 1+1+0·3 = 2 and (0,0) gives 4.
        /// </summary>
        public int ID(int dx, int dy)
        {
            if (Mathf.Abs(dx) > radiusX || Mathf.Abs(dy) > radiusY)
            {
                dx = dy = 0;
            }

            return dx + radiusX + (dy + radiusY) * windowW;
        }

        /// <summary>
        /// Yields null until a pixmap has been given to Update.
        /// </summary>
        public uint[] this[int dx, int dy]
        {
            get
            {
                if (skipmaps == null)
                    return null;
                return skipmaps[ID(dx, dy)];
            }
        }

        /// <summary>
        /// A negative rX or rY keeps the current radius; the arrays are rebuilt only when the pixel
        /// count or a given radius changes, and the values are recomputed on every call.
        /// </summary>
        public void Update(Pixmap<Color32> pixmap, int rX = -1, int rY = -1)
        {
            if (pixmap == null)
            {
                return;
            }

            Color32[] pixels = pixmap.pixels;
            int N = pixmap.count;
            int w = pixmap.w;
            int h = pixmap.h;
            bool reinitialize = skipmaps == null;
            reinitialize |= N != datasize;
            reinitialize |= rX >= 0 && rX != radiusX;
            reinitialize |= rY >= 0 && rY != radiusY;

            if (reinitialize)
            {
                if (rX >= 0)
                {
                    radiusX = rX;
                }

                if (rY >= 0)
                {
                    radiusY = rY;
                }

                windowW = 1 + radiusX * 2;
                windowH = 1 + radiusY * 2;
                windowArea = windowW * windowH;
                datasize = N;

                // Existing arrays are reused when they are long enough, so they can be longer than
                // windowArea or datasize.
                if (skipmaps == null || skipmaps.Length < windowArea)
                {
                    skipmaps = new uint[windowArea][];
                }

                for (int i = 0; i < windowArea; i++)
                {
                    uint[] skipmap = skipmaps[i];
                    if (skipmap == null || skipmap.Length < datasize)
                    {
                        skipmaps[i] = new uint[datasize];
                    }
                }
            }

            // Neighbours outside the pixmap read as clear, alpha 0, so they never match as the
            // same colour.
            Color32 c0 = Color.clear;

            // For each offset slot this holds the last open position seen, packed as x | y << 16;
            // -1 means none yet.
            int[] clear = new int[windowArea];
            for (int i = 0; i < windowArea; i++)
            {
                clear[i] = -1;
            }

            // The scan runs backwards so clear[] always holds the next open pixel at a higher
            // index.
            for (int i = N - 1; i >= 0; i--)
            {
                Color32 c1 = pixels[i];
                int x = i % w;
                int y = (i - x) / w;

                for (int dy = -radiusY; dy <= radiusY; dy++)
                {
                    int sy = y + dy;
                    int o = sy * w;
                    // n is the slot of dx = 0 in this window row, the same layout ID uses.
                    int n = radiusX + (dy + radiusY) * windowW;
                    bool valid_edge_y = sy >= 0 && sy < h;

                    for (int dx = -radiusX; dx <= radiusX; dx++)
                    {
                        int sx = x + dx;
                        bool valid_edge_x = sx >= 0 && sx < w;
                        int I = dx + n;
                        Color32 cE = valid_edge_x && valid_edge_y ? pixels[sx + o] : c0;
                        bool isblocked = c1.a == 0;
                        // A neighbour matches only when fully opaque with equal RGB; its alpha is
                        // ignored otherwise.
                        bool issame = cE.a == 255 && cE.r == c1.r && cE.g == c1.g && cE.b == c1.b;

                        // The (0,0) map is blocked only by transparency, since a pixel always
                        // matches itself.
                        if (dx != 0 || dy != 0)
                            isblocked |= issame;

                        if (isblocked)
                        {
                            // Blocked
                            int d = clear[I];
                            if (d == -1)
                            {
                                // No open pixel follows this one for this offset.
                                skipmaps[I][i] = uint.MaxValue;
                            }
                            else
                            {
                                // offset from the current point to the last open point, packed as dx | dy << 16
                                int dx2 = d & 0xFFFF;
                                int dy2 = d >> 16;
                                // The casts wrap negative differences into 16 bits; an open point
                                // at x = 1 seen from x = 5 gives 65532. The packing holds
                                // coordinates only below 65536.
                                ushort dx3 = (ushort) (dx2 - x);
                                ushort dy3 = (ushort) (dy2 - y);
                                uint dxy = dx3 | ((uint) dy3) << 16;
                                skipmaps[I][i] = dxy;
                            }
                        }
                        else
                        {
                            // Open.
                            int xy = (x) | ((y) << 16);

                            // the most recent open point for this offset, packed as x | y << 16
                            clear[I] = xy;

                            // 0 marks the pixel as open for this offset.
                            skipmaps[I][i] = 0;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tracks one stroke of brush positions and exposes the brush's skipmap for the latest step.
    /// </summary>
    public class PixmapPainter
    {
        public Pixmap<Color32> Brush { get; private set; }
        public uint[] Skipmap { get; private set; }

        private bool is_stroke;
        private int prev_x, prev_y;
        /// <summary>
        /// The default cache has no pixmap, so Skipmap stays null until a brush is set.
        /// </summary>
        private SkipmapCache skipmap_cache = new SkipmapCache();

        private void SetSkipmap(int dx, int dy)
        {
            Skipmap = skipmap_cache != null ? skipmap_cache[dx, dy] : null;
        }

        public bool IsStroke => is_stroke;

        public static Pixmap<Color32> CircleBrush(float size, float feather = 1f)
        {
            return CircleBrush(size, feather, Color.white);
        }

        public static Pixmap<Color32> CircleBrush(float size, float feather, Color32 color)
        {
            // For size 5.5 the brush is 6×6, centred at 2.5, with inner radius (6−1)·0.5 = 2.5 for
            // feather 1; the callback keeps the RGB and writes t·255 as alpha.
            int pix_size = Mathf.CeilToInt(size);
            Pixmap<Color32> pixmap = new Pixmap<Color32>(pix_size, pix_size);
            float inner_radius = (pix_size - feather) * 0.5f;
            pixmap.ApplyCircle((pix_size - 1) * 0.5f, (pix_size - 1) * 0.5f,
                inner_radius, feather,
                (int x, int y, Color32 c, float t) =>
                {
                    color.a = (byte) (t * 255);
                    return color;
                }
            );

            return pixmap;
        }

        /// <summary>
        /// Builds a radius-1 cache, nine maps each as long as the brush's pixel count.
        /// </summary>
        public void SetBrush(Pixmap<Color32> brush)
        {
            SkipmapCache skipmap = null;
            if (brush != null)
            {
                skipmap = new SkipmapCache(brush, 1, 1);
            }

            SetBrush(brush, skipmap);
        }

        public void SetBrush(Pixmap<Color32> brush, SkipmapCache skipmap_cache)
        {
            Brush = brush;
            this.skipmap_cache = skipmap_cache;
            // Ending the stroke also switches Skipmap to the new cache's (0,0) map.
            EndStroke();
        }

        /// <summary>
        /// The first call only starts the stroke; later calls select the map for the step, so
        /// moving from (10,10) to (11,9) selects (1,-1), and a repeated position is ignored.
        /// </summary>
        public void Move(int x, int y, bool end_stroke = false)
        {
            if (end_stroke)
            {
                EndStroke();
            }

            if (is_stroke)
            {
                if (x == prev_x && y == prev_y)
                {
                    return;
                }

                SetSkipmap(x - prev_x, y - prev_y);
            }
            else
            {
                is_stroke = true;
            }

            prev_x = x;
            prev_y = y;
        }

        public void EndStroke()
        {
            is_stroke = false;
            SetSkipmap(0, 0);
        }
    }
}

// Part of the Unity engine stand-in: replaces UnityEngine.Texture, Texture2D and RenderTexture (real RGBA pixel buffers; PNG/JPG through StbImageSharp/StbImageWriteSharp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        RGBA4444 = 13,
        BGRA32 = 14,
        PVRTC_RGBA4 = 33
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    // Pixels are kept as RGBA bytes, row 0 at the bottom (Unity's GetPixels order).
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
        internal byte[] m_Data;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal Span<Color32> Pixels
        {
            get { return MemoryMarshal.Cast<byte, Color32>(Buffer().AsSpan()); }
        }

        internal byte[] Buffer()
        {
            if (m_Data == null || m_Data.Length != m_Width * m_Height * 4)
            {
                m_Data = new byte[m_Width * m_Height * 4];
            }
            return m_Data;
        }

        // Copies src into dst, scaled to dst's size (nearest pixel).
        internal static void CopyScaled(Texture src, Texture dst)
        {
            var s = src.Pixels;
            var d = dst.Pixels;
            int sw = src.m_Width, sh = src.m_Height, dw = dst.m_Width, dh = dst.m_Height;
            if (sw == 0 || sh == 0)
            {
                return;
            }
            if (sw == dw && sh == dh)
            {
                s.CopyTo(d);
                return;
            }
            var column = new int[dw];
            for (int x = 0; x < dw; x++)
            {
                column[x] = (int)((x + 0.5f) * sw / dw);
            }
            for (int y = 0; y < dh; y++)
            {
                var row = s.Slice((int)((y + 0.5f) * sh / dh) * sw, sw);
                var to = d.Slice(y * dw, dw);
                for (int x = 0; x < dw; x++)
                {
                    to[x] = row[column[x]];
                }
            }
        }
    }

    public class Texture2D : Texture
    {
        static Texture2D s_White;
        static Texture2D s_Black;
        TextureFormat m_Format;
        bool m_Readable = true;

        static Texture2D()
        {
            Frame.ResetState += () => s_White = s_Black = null;
        }

        internal static void RegisterLoaders()
        {
            Resources.AddLoader(".png", LoadImageFile);
            Resources.AddLoader(".jpg", LoadImageFile);
            Resources.AddLoader(".jpeg", LoadImageFile);
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        // Only the top mip level is kept (nothing samples the others).
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0)
            {
                throw new UnityException("Failed to create texture because of invalid parameters.");
            }
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
        }

        public TextureFormat format
        {
            get { return m_Format; }
        }

        public static Texture2D whiteTexture
        {
            get { return Builtin(ref s_White, new Color32(255, 255, 255, 255), "UnityWhite"); }
        }

        public static Texture2D blackTexture
        {
            get { return Builtin(ref s_Black, new Color32(0, 0, 0, 255), "UnityBlack"); }
        }

        static Texture2D Builtin(ref Texture2D cache, Color32 color, string name)
        {
            if (cache is null || cache.destroyed)
            {
                cache = new Texture2D(4, 4, TextureFormat.RGBA32, false) { m_Name = name };
                cache.Pixels.Fill(color);
                cache.MarkAsset();
            }
            return cache;
        }

        void CheckReadable()
        {
            if (!m_Readable)
            {
                throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
            }
        }

        // Unity's rule: the pixel value as the texture format can hold it.
        Color32 Stored(Color32 c)
        {
            switch (m_Format)
            {
                case TextureFormat.RGB24:
                case TextureFormat.RGB565:
                    c.a = 255;
                    break;
                case TextureFormat.Alpha8:
                    c.r = c.g = c.b = 255;
                    break;
            }
            return c;
        }

        int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                return v < 0 ? 0 : v >= size ? size - 1 : v;
            }
            return ((v % size) + size) % size;
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            if (m_Width == 0 || m_Height == 0)
            {
                return Color.clear;
            }
            return Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            if (m_Width == 0 || m_Height == 0)
            {
                return Color.clear;
            }
            float fx = u * m_Width - 0.5f;
            float fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            var p = Pixels;
            Color c00 = p[Wrap(y0, m_Height) * m_Width + Wrap(x0, m_Width)];
            Color c10 = p[Wrap(y0, m_Height) * m_Width + Wrap(x0 + 1, m_Width)];
            Color c01 = p[Wrap(y0 + 1, m_Height) * m_Width + Wrap(x0, m_Width)];
            Color c11 = p[Wrap(y0 + 1, m_Height) * m_Width + Wrap(x0 + 1, m_Width)];
            return Color.Lerp(Color.Lerp(c00, c10, tx), Color.Lerp(c01, c11, tx), ty);
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
            {
                Pixels[y * m_Width + x] = Stored(color);
            }
        }

        public Color[] GetPixels()
        {
            CheckReadable();
            var p = Pixels;
            var result = new Color[p.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = p[i];
            }
            return result;
        }

        public Color32[] GetPixels32()
        {
            CheckReadable();
            return Pixels.ToArray();
        }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            var p = Pixels;
            if (colors == null || colors.Length < p.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int i = 0; i < p.Length; i++)
            {
                p[i] = Stored(colors[i]);
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length < m_Width * m_Height)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            var p = Pixels;
            for (int i = 0; i < p.Length; i++)
            {
                p[i] = Stored(colors[i]);
            }
        }

        // Uploading to the GPU is all Apply does in Unity; only the readable flag changes here.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            CheckReadable();
            if (makeNoLongerReadable)
            {
                m_Readable = false;
            }
        }

        /// <summary>
        /// The buffer is dropped and rebuilt as transparent black by Buffer() on the next pixel
        /// access, and the format is kept. In Unity the pixel contents after Resize are undefined.
        /// </summary>
        public bool Resize(int width, int height)
        {
            CheckReadable();
            m_Width = width;
            m_Height = height;
            m_Data = null;
            return true;
        }

        // From RenderTexture.active, or the screen's back buffer (blank: nothing is drawn) when none is active.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            CheckReadable();
            var rt = RenderTexture.active;
            var src = rt is null ? Span<Color32>.Empty : rt.Pixels;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            var d = Pixels;
            for (int j = 0; j < h; j++)
            {
                int ty = destY + j, ry = sy + j;
                if (ty < 0 || ty >= m_Height)
                {
                    continue;
                }
                for (int i = 0; i < w; i++)
                {
                    int tx = destX + i, rx = sx + i;
                    if (tx < 0 || tx >= m_Width)
                    {
                        continue;
                    }
                    var c = default(Color32);
                    if (!(rt is null) && rx >= 0 && ry >= 0 && rx < rt.m_Width && ry < rt.m_Height)
                    {
                        c = src[ry * rt.m_Width + rx];
                    }
                    d[ty * m_Width + tx] = Stored(c);
                }
            }
        }

        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            m_Width = image.Width;
            m_Height = image.Height;
            bool alpha = image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha || image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
            // The format is chosen by whether the decoded source had an alpha channel: RGBA32 with
            // alpha, RGB24 without. Unity chooses by file type instead, loading PNG files as
            // ARGB32 and JPG files as RGB24, so a PNG without alpha ends up RGB24 here. That
            // difference matters to Stored and to EncodeToPNG, which drop alpha for RGB24.
            m_Format = alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            m_Data = FlipRows(image.Data, m_Width, m_Height, 4);
            m_Readable = !markNonReadable;
            return true;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int n = m_Width * m_Height;
            int bpp = BytesPerPixel(m_Format);
            int need = bpp == 0 ? Math.Max(32, n / 2) : n * bpp;
            if (data == null || data.Length < need)
            {
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            var p = Pixels;
            // For PVRTC_RGBA4 (BytesPerPixel gives 0), only the size check runs and the loop is
            // skipped, so the pixels keep their old contents. Unity loads the compressed data into
            // the texture. For a 64×64 texture the check asks for Math.Max(32, 4096 / 2) = 2048
            // bytes.
            for (int i = 0, k = 0; i < n && bpp > 0; i++, k += bpp)
            {
                p[i] = Decode(data, k);
            }
        }

        static int BytesPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.Alpha8:
                    return 1;
                case TextureFormat.ARGB4444:
                case TextureFormat.RGBA4444:
                case TextureFormat.RGB565:
                    return 2;
                case TextureFormat.RGB24:
                    return 3;
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32:
                case TextureFormat.BGRA32:
                    return 4;
                default:
                    return 0;
            }
        }

        // 16-bit formats are little-endian words with the first named channel in the high bits.
        Color32 Decode(byte[] d, int k)
        {
            switch (m_Format)
            {
                case TextureFormat.Alpha8:
                    return new Color32(255, 255, 255, d[k]);
                case TextureFormat.RGB24:
                    return new Color32(d[k], d[k + 1], d[k + 2], 255);
                case TextureFormat.ARGB32:
                    return new Color32(d[k + 1], d[k + 2], d[k + 3], d[k]);
                case TextureFormat.BGRA32:
                    return new Color32(d[k + 2], d[k + 1], d[k], d[k + 3]);
                case TextureFormat.RGBA32:
                    return new Color32(d[k], d[k + 1], d[k + 2], d[k + 3]);
            }
            int v = d[k] | (d[k + 1] << 8);
            if (m_Format == TextureFormat.RGB565)
            {
                return new Color32((byte)((v >> 11) * 255 / 31), (byte)(((v >> 5) & 63) * 255 / 63), (byte)((v & 31) * 255 / 31), 255);
            }
            byte n3 = (byte)((v >> 12) * 17), n2 = (byte)(((v >> 8) & 15) * 17), n1 = (byte)(((v >> 4) & 15) * 17), n0 = (byte)((v & 15) * 17);
            return m_Format == TextureFormat.RGBA4444 ? new Color32(n3, n2, n1, n0) : new Color32(n2, n1, n0, n3);
        }

        public byte[] EncodeToPNG()
        {
            CheckReadable();
            bool alpha = m_Format != TextureFormat.RGB24 && m_Format != TextureFormat.RGB565;
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(Export(alpha), m_Width, m_Height,
                    alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            CheckReadable();
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(Export(false), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, Mathf.Clamp(quality, 1, 100));
                return stream.ToArray();
            }
        }

        // Top row first, as image files store them.
        byte[] Export(bool alpha)
        {
            var rgba = FlipRows(Buffer(), m_Width, m_Height, 4);
            if (alpha)
            {
                return rgba;
            }
            var rgb = new byte[m_Width * m_Height * 3];
            for (int i = 0, j = 0; j < rgb.Length; i += 4, j += 3)
            {
                rgb[j] = rgba[i];
                rgb[j + 1] = rgba[i + 1];
                rgb[j + 2] = rgba[i + 2];
            }
            return rgb;
        }

        static byte[] FlipRows(byte[] src, int w, int h, int bpp)
        {
            var dst = new byte[w * h * bpp];
            int row = w * bpp;
            for (int y = 0; y < h; y++)
            {
                System.Buffer.BlockCopy(src, y * row, dst, (h - 1 - y) * row, row);
            }
            return dst;
        }

        // Resources loader for .png/.jpg: a Texture2D, or a Sprite of the whole image when a Sprite is asked for.
        static Object LoadImageFile(string file, Type type)
        {
            bool sprite = type == typeof(Sprite);
            if (!sprite && !type.IsAssignableFrom(typeof(Texture2D)))
            {
                return null;
            }
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (!tex.LoadImage(File.ReadAllBytes(file)))
            {
                DestroyNow(tex);
                return null;
            }
            tex.name = Path.GetFileNameWithoutExtension(file);
            tex.MarkAsset();
            if (!sprite)
            {
                return tex;
            }
            return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture s_Active;
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        int m_Depth;
        RenderTextureFormat m_Format;
        bool m_Temporary;

        static RenderTexture()
        {
            Frame.ResetState += () =>
            {
                s_Active = null;
                pool.Clear();
            };
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
            m_Format = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
        }

        internal override void AfterClone(Object original)
        {
            m_Data = null;
            m_Temporary = false;
        }

        public int depth
        {
            get { return m_Depth; }
        }

        public RenderTextureFormat format
        {
            get { return m_Format; }
        }

        public static RenderTexture active
        {
            get { return s_Active is null || s_Active.destroyed ? null : s_Active; }
            set { s_Active = value; }
        }

        // Frees the pixel buffer; it is made again (blank) on next use, as Unity recreates a released texture.
        public void Release()
        {
            m_Data = null;
        }

        // A released temporary of the same description is handed out again (its contents are left as they were).
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            var f = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
            for (int i = 0; i < pool.Count; i++)
            {
                var rt = pool[i];
                if (!rt.destroyed && rt.m_Width == width && rt.m_Height == height && rt.m_Depth == depthBuffer && rt.m_Format == f)
                {
                    pool.RemoveAt(i);
                    return rt;
                }
            }
            pool.RemoveAll(rt => rt.destroyed);
            return new RenderTexture(width, height, depthBuffer, f) { m_Temporary = true, m_Name = "TempBuffer" };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp is null || !temp.m_Temporary || pool.Contains(temp))
            {
                return;
            }
            pool.Add(temp);
        }
    }
}

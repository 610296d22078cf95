/*
 * Stores a per-pixel integer map, with flag bits in the high bits and a contour id in the low 24
 * bits, plus weighted contour points, and writes both to and reads both from binary streams. Every
 * value goes through BinaryWriter/BinaryReader as a 4-byte little-endian Int32. A map is stored as
 * width, then height, then width*height pixels in array order.
 */
using System;
using System.IO;
using Beldero.Utils;

// ====================
// Contour reference map
// Maps each bitmap pixel to a contour indices it belongs to.
// Index values:
// 31: BIT_CONTOUR - contour bitmap bit
// 30: BIT_PAINTED - pixel colored bit
// 29: BIT_INSIDE - pixel marked as inside bit
// 24..31:  BIT_NB0..BIT_NB7 - contour neighbour bit
// 0..23: BIT_ID_MASK -  contour id (index)
// ====================
public class ContourRefMap: Pixmap<int>
{
    public const int BIT_CONTOUR    = unchecked((int)0x80000000);
    public const int BIT_PAINTED    = 0x40000000;
    public const int BIT_INSIDE     = 0x20000000;
    public const int BIT_ACCOUNTED  = 0x20000000;
    /// <summary>
    /// Clears the three top flag bits (contour, painted, inside) and keeps bits 0..28.
    /// </summary>
    public const int BIT_MASK = 0x1FFFFFFF;

    public const int BIT_NB0        = unchecked((int)0x80000000);
    public const int BIT_NB1        = unchecked(0x40000000);
    public const int BIT_NB2        = unchecked(0x20000000);
    public const int BIT_NB3        = unchecked(0x10000000);
    public const int BIT_NB4        = unchecked(0x08000000);
    public const int BIT_NB5        = unchecked(0x04000000);
    public const int BIT_NB6        = unchecked(0x02000000);
    public const int BIT_NB7        = unchecked(0x01000000);
    /// <summary>
    /// Keeps the low 24 bits, so an id can range from 0 to 16777215.
    /// </summary>
    public const int BIT_ID_MASK    = unchecked(0x00FFFFFF);

    public ContourRefMap()
    {
        this.pixels = null;
        this.w = 0;
        this.h = 0;
    }

    /// <summary>
    /// Only the array reference is copied, so this map and the source pixmap share one pixel buffer
    /// and see each other's writes.
    /// </summary>
    public ContourRefMap(Pixmap<int> pixmap)
    {
        this.pixels = pixmap.pixels;
        this.w = pixmap.w;
        this.h = pixmap.h;
    }

    public void Write(BinaryWriter bin_stream)
    {
        bin_stream.Write(this.w);
        bin_stream.Write(this.h);
        // The pixel count comes from the fields, not from pixels.Length; Read and ReadNew expect
        // exactly this many values after the two header ints.
        int n = this.w * this.h;
        for (int i = 0; i < n; i++) {
            bin_stream.Write(this.pixels[i]);
        }
    }

    public void Read(BinaryReader bin_stream)
    {
        this.w = bin_stream.ReadInt32();
        this.h = bin_stream.ReadInt32();
        int n = this.w * this.h;
        // Any previous buffer is replaced by a new one sized from the header; for example, a
        // header of 3 and 2 reads 6 values.
        this.pixels = new int[n];
        for (int i = 0; i < n; i++) {
            this.pixels[i] = bin_stream.ReadInt32();
        }
    }

    public static ContourRefMap ReadNew(BinaryReader bin_stream)
    {
        int w = bin_stream.ReadInt32();
        int h = bin_stream.ReadInt32();
        // A zero or negative size returns null after consuming only the 8 header bytes, so callers
        // must check for null.
        if (w <= 0 || h <= 0) {
            return null;
        }
        int n = w * h;
        int[] pixels = new int[n];
        for (int i = 0; i < n; i++) {
            pixels[i] = bin_stream.ReadInt32();
        }
        var res = new ContourRefMap();
        res.w = w;
        res.h = h;
        res.pixels = pixels;
        return res;
    }
}

public class ContourPoint
{
    public int x;
    public int y;
    public int weight;

    public ContourPoint()
    {
    }

    public ContourPoint(int x, int y, int weight)
    {
        this.x = x;
        this.y = y;
        this.weight = weight;
    }

    public void Write(BinaryWriter bin_stream)
    {
        // The field order x, y, weight must match Read.
        bin_stream.Write(this.x);
        bin_stream.Write(this.y);
        bin_stream.Write(this.weight);
    }

    public void Read(BinaryReader bin_stream)
    {
        this.x = bin_stream.ReadInt32();
        this.y = bin_stream.ReadInt32();
        this.weight = bin_stream.ReadInt32();
    }

    public static ContourPoint ReadNew(BinaryReader bin_stream)
    {
        var res = new ContourPoint();
        res.Read(bin_stream);
        return res;
    }
    
}

/*
 * The constructor switches the base painter to pixmap tiles only; OnPaintTile stamps the brush
 * centred on a canvas point into one tile with a blend chosen by the eraser flag and PaintMode,
 * and UpdateTile copies the tile's pixmap to its front texture.
 */
using UnityEngine;
using Beldero.Utils;

// Paints the brush pixmap into the tiles' pixmaps on the CPU and uploads dirty tiles to their textures.
public class CanvasPainter_CPU : CanvasPainter
{
    public CanvasPainter_CPU()
    {
        use_render = false;
        use_back = false;
        use_pixmap = true;
    }

    protected override void OnPaintTile(float x, float y, TextureTile tile)
    {
        var bp = Brush.BrushPixmap;
        if (bp == null || tile.pixmap == null)
        {
            return;
        }
        // Neighbouring tiles share one pixel column and row, so tile tx starts at canvas x
        // tx*(size-1); e.g. x 200.3, brush width 10, size 128 and tx 1 give ox 195-127 = 68.
        int size_n = tile.size - 1;
        int ox = Mathf.FloorToInt(x - Brush.Width * 0.5f + 0.5f) - tile.tx * size_n;
        int oy = Mathf.FloorToInt(y - Brush.Height * 0.5f + 0.5f) - tile.ty * size_n;
        if (EraserMode)
        {
            bp.Blend(tile.pixmap, ox, oy, Erase);
            return;
        }
        switch (PaintMode)
        {
            case PaintModes.AlphaMax: bp.Blend(tile.pixmap, ox, oy, AlphaMax); break;
            case PaintModes.Add: bp.Blend(tile.pixmap, ox, oy, Add); break;
            default: bp.Blend(tile.pixmap, ox, oy, Alpha); break;
        }
    }

    static byte Lerp(byte a, byte b, int t)
    {
        // Rounded blend from a (t 0) to b (t 255), e.g. 0 to 255 at t 128 gives 128.
        return (byte)((a * (255 - t) + b * t + 127) / 255);
    }

    // source over destination
    static Color32 Alpha(Color32 s, Color32 d)
    {
        if (s.a == 0) return d;
        int a = s.a + d.a * (255 - s.a) / 255;
        // t is the source's share of the result alpha; s.a 128 over an opaque d gives a 255 and t
        // 128.
        int t = a == 0 ? 0 : s.a * 255 / a;
        return new Color32(Lerp(d.r, s.r, t), Lerp(d.g, s.g, t), Lerp(d.b, s.b, t), (byte)a);
    }

    // marker: the colour goes in, coverage keeps the highest alpha (no build-up along a stroke)
    static Color32 AlphaMax(Color32 s, Color32 d)
    {
        if (s.a == 0) return d;
        // When the destination is already more opaque, the colour moves only part way, e.g. s.a
        // 100 over d.a 200 gives t 127.
        int t = d.a == 0 ? 255 : Mathf.Min(255, s.a * 255 / d.a);
        return new Color32(Lerp(d.r, s.r, t), Lerp(d.g, s.g, t), Lerp(d.b, s.b, t), (byte)Mathf.Max(s.a, d.a));
    }

    // coverage adds up, colour mixes in by the added part
    static Color32 Add(Color32 s, Color32 d)
    {
        if (s.a == 0) return d;
        int a = Mathf.Min(255, s.a + d.a);
        // a is at least s.a, which is nonzero here, so the division is defined.
        int t = s.a * 255 / a;
        return new Color32(Lerp(d.r, s.r, t), Lerp(d.g, s.g, t), Lerp(d.b, s.b, t), (byte)a);
    }

    static Color32 Erase(Color32 s, Color32 d)
    {
        d.a = (byte)Mathf.Max(0, d.a - s.a);
        return d;
    }

    protected override void UpdateTile(TextureTile tile)
    {
        if (tile.pixmap != null && tile.texture_front_2d)
        {
            tile.pixmap.ToTexture(tile.texture_front_2d, false);
        }
    }
}

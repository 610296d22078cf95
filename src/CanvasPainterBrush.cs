using UnityEngine;
using Beldero.Utils;

// A brush stamp for the canvas painters: the brush texture (a round stamp without one) resampled to
// the brush size in canvas pixels and tinted; the pixmap feeds the CPU painter, CachedTexture the GPU one.
public class CanvasPainterBrush
{
    public Texture BrushTexture { get; private set; }
    public float BrushSize { get; private set; }
    public Color32 BrushColor { get; private set; }
    public Pixmap<Color32> BrushPixmap { get; private set; }

    Texture2D cached;

    public float Width { get { return BrushPixmap != null ? BrushPixmap.w : 0; } }
    public float Height { get { return BrushPixmap != null ? BrushPixmap.h : 0; } }

    public Texture CachedTexture
    {
        get
        {
            if (!cached && BrushPixmap != null && BrushPixmap.w > 0)
            {
                cached = RuntimeAssets.MarkGC(BrushPixmap.ToTexture());
            }
            return cached;
        }
    }

    public CanvasPainterBrush(Texture tex, float size, Color color)
    {
        Set(tex, size, color);
    }

    public void Set(Texture tex, float size, Color32 color)
    {
        if (BrushPixmap != null && tex == BrushTexture && size == BrushSize && color.Equals(BrushColor))
        {
            return;
        }
        Clear();
        BrushTexture = tex;
        BrushSize = size;
        BrushColor = color;
        int n = Mathf.CeilToInt(size);
        if (n <= 0)
        {
            BrushPixmap = new Pixmap<Color32>(0, 0);
            return;
        }
        var src = tex as Texture2D;
        if (src == null)
        {
            BrushPixmap = PixmapPainter.CircleBrush(size, 1f, color);
            return;
        }
        var pm = ((Pixmap<Color32>)(Texture)src).Resampled(n, n);
        // the stamp's shape is its alpha (times its brightness), its colour is the brush colour
        pm.Fill((int i) =>
        {
            var c = pm.pixels[i];
            int shape = c.a * Mathf.Max(c.r, Mathf.Max(c.g, c.b)) / 255;
            return new Color32(color.r, color.g, color.b, (byte)(shape * color.a / 255));
        });
        BrushPixmap = pm;
    }

    public void Clear()
    {
        BrushPixmap = null;
        cached = cached.Dispose();
    }
}

/*
 * ContourDerivInfo and ContourMetadata are serialised data; ContourDrawable does the work. Start
 * sizes the canvas from the on-screen width, builds the zone map from the LineArt alpha, bakes the
 * canvas and the tile set, and creates the CPU painter under a child Canvas object. Each Update
 * maps the pressed pointer into canvas pixels: BeginStroke stamps the press point and PaintTo
 * stamps evenly along the path. Releasing measures completeness, and once it reaches the required
 * share and the delay passes, Accept broadcasts and ZoneAlpha starts fading. Dispose, also run
 * from OnDestroy, releases the painter and textures.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beldero.Utils;

// What the colouring reads from a picture's derivatives: prerendered coloured frames or the source ones, and metadata.
[Serializable]
public class ContourDerivInfo
{
    public bool UseSource = true;
    public List<Material> DstFrames = new List<Material>();
    public ContourMetadata Metadata = new ContourMetadata();
}

[Serializable]
public class ContourMetadata
{
    public List<PaintPath> PaintPaths = new List<PaintPath>();
}

// The colourable picture. Its line art splits the canvas (DrawingZoneFullRect, in local units) into the zones a
// child paints (transparent pixels of LineArt, or all of it without one) and the contour lines. It owns a CPU
// canvas painter, paints where the finger goes with the settings' active brush (marker tinted with MarkerColor,
// or eraser), drives the paint sound, and accepts itself once enough of the zones is coloured.
public class ContourDrawable : MonoBehaviour
{
    public const string EventAccepted = "ContourDrawable_Accepted";

    public Texture2D LineArt;
    public Rect DrawingZoneFullRect = new Rect(-2f, -2f, 4f, 4f);
    public float BrushSize = 0.08f;
    public bool ShowHintAnimation = true;
    public bool DrawingEnabled = true;
    public int[] PaintPathOrder;
    public ContourDerivInfo deriv_info = new ContourDerivInfo();

    /// <summary>
    /// Holds -1 until a stroke begins, then the Time.time of the latest press rather than an
    /// elapsed time.
    /// </summary>
    public float TimeSinceMousePress { get; set; } = -1f;
    public float Completeness { get; private set; }
    public Color AverageColor { get; private set; } = Color.white;
    public bool IsAccepted { get; private set; }
    public float ZoneAlpha { get; private set; } = 1f;
    /// <summary>
    /// False before Start creates the painter and after Dispose clears it.
    /// </summary>
    public bool IsLiving { get { return DrawingEnabled && !IsAccepted && painter != null; } }
    public bool PaintPath_HasOrder { get { return PaintPathOrder != null && PaintPathOrder.Length > 0; } }
    public CanvasPainter Painter { get { return painter; } }
    public Vector2i CanvasSize { get { return canvas_size; } }

    CanvasPainter painter;
    Pixmap<Color32> canvas_data;
    /// <summary>
    /// Keys of the canvas tiles that contain zone pixels, filled by BakeTextures.
    /// </summary>
    Dictionary<Vector2i, bool> tiles;
    Texture2D canvas_tex, deriv_tex;
    ContourRefMap zones;
    Vector2i canvas_size;
    /// <summary>
    /// stroke is true while the finger is down on a started stroke; accepting is true while the
    /// acceptance delay runs.
    /// </summary>
    bool stroke, accepting;
    Vector2 last_pos;
    float accept_at, fade_from;
    CanvasBrushPreset stroke_preset;

    ContourAnalyzisSettings cas { get { return MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance; } }

    public IEnumerable<int> PaintPath_Indices()
    {
        if (PaintPathOrder == null) yield break;
        foreach (var i in PaintPathOrder) yield return i;
    }

    void Start()
    {
        var s = cas;
        // screen pixels per canvas pixel: the settings' resolution times the benchmark's factor, within its bounds
        var cam = Camera.main;
        // An orthographic camera shows Screen.height/(2*orthographicSize) pixels per world unit,
        // and any other camera is taken as 100; e.g. zone width 4, scale 1, a 1080-pixel screen
        // and size 5 give 108 px per unit, 432 px in all.
        float screen_w = DrawingZoneFullRect.width * transform.lossyScale.x * (cam && cam.orthographic ? Screen.height / (2f * cam.orthographicSize) : 100f);
        float sr = s ? Mathf.Clamp(s.SpatialResolution * ContourAnalyzisSettings.AutoSpatialResolution, s.SpatialResolutionMin, s.SpatialResolutionMax) : 2f;
        // With sr 2 that gives 216 canvas pixels across, never fewer than 8; a positive override
        // replaces the computation.
        int w = s && s.DrawableResolutionOverride > 0 ? s.DrawableResolutionOverride : Mathf.Max(8, Mathf.RoundToInt(screen_w / sr));
        // The height keeps the zone's aspect ratio, so a 4 by 4 zone gives 216 by 216.
        canvas_size = new Vector2i(w, Mathf.Max(8, Mathf.RoundToInt(w * DrawingZoneFullRect.height / DrawingZoneFullRect.width)));
        if (LineArt)
        {
            var art = ((Pixmap<Color32>)(Texture)LineArt).Resampled(canvas_size.x, canvas_size.y);
            float threshold = (s ? s.CompletenessAlphaThreshold : 0.5f) * 255f;
            // Pixels more transparent than the threshold become paintable zone; the rest are
            // contour.
            zones = new ContourRefMap(art.Convert((int x, int y, Color32 c) => c.a < threshold ? ContourRefMap.BIT_INSIDE : ContourRefMap.BIT_CONTOUR));
        }
        BakeTextures(name, canvas_size, LineArt, (Vector2)canvas_size, zones, ref canvas_data, ref tiles, ref canvas_tex, ref deriv_tex);

        var canvas = new GameObject("Canvas").transform;
        canvas.SetParent(transform, false);
        // The canvas origin sits at the zone's lower-left corner, offset -0.01 in local z, and one
        // canvas pixel spans width/canvas_size.x local units (4/216 in the example).
        canvas.localPosition = new Vector3(DrawingZoneFullRect.xMin, DrawingZoneFullRect.yMin, -0.01f);
        canvas.localScale = Vector3.one * (DrawingZoneFullRect.width / canvas_size.x);
        // This is a static field with one value for all tiles, and it is set before the painter is
        // created.
        CanvasPainter.TextureTile.filter_mode = s ? s.PaintingFilterMode : FilterMode.Bilinear;
        painter = new CanvasPainter_CPU
        {
            TileSize = s ? s.TileSize : 128,
            Parent = canvas,
            BackgroundColor = Color.white,
            AllowedTiles = tiles,
        };

        var hint = MonoBehaviourSingleton<DrawableHintAnimator>.Instance;
        if (hint) hint.SetDrawable(this);
    }

    void Update()
    {
        if (painter == null) return;
        var s = cas;
        if (IsAccepted)
        {
            float fade = s ? s.ZoneFadeDuration : 0f;
            // Fades from 1 to 0 over ZoneFadeDuration after acceptance, e.g. 0.25 s into a 0.5 s
            // fade gives 0.5; with no duration it drops to 0 at once.
            ZoneAlpha = fade <= 0f ? 0f : Mathf.Clamp01(1f - (Time.time - fade_from) / fade);
            return;
        }
        var mouse = MonoBehaviourSingleton<MouseEmulator>.Instance;
        // Without settings nothing is painted.
        bool pressed = DrawingEnabled && s && mouse.GetButton(0);
        if (pressed)
        {
            var local = transform.InverseTransformPoint(mouse.GetPos());
            // Local zone coordinates map linearly to canvas pixels, e.g. local x 0 in a zone
            // starting at -2 with width 4 on 216 pixels gives 108.
            var p = new Vector2((local.x - DrawingZoneFullRect.xMin) / DrawingZoneFullRect.width * canvas_size.x,
                                (local.y - DrawingZoneFullRect.yMin) / DrawingZoneFullRect.height * canvas_size.y);
            if (!stroke) BeginStroke(s, p);
            PaintTo(s, p);
        }
        else if (stroke_preset != null)
        {
            stroke_preset.UpdateSound(s && s.MarkerIsEraser, 0f); // the paint noise dies away while the finger is up
            // Completeness is recomputed once per finished stroke, unless the settings ask for it
            // on every pressed frame.
            if (stroke) Measure();
            stroke = false;
        }
        if (s && s.NonstopCompletenessCalculations && pressed) Measure();
        if (s && !pressed)
        {
            // Acceptance is armed only while the finger is up; BeginStroke clears accepting, so a
            // new stroke during the delay cancels it.
            if (!accepting && Completeness >= s.RequiredCompleteness)
            {
                accepting = true;
                accept_at = Time.time + s.DelayBeforeAccept;
            }
            if (accepting && Time.time >= accept_at) Accept();
        }
    }

    void BeginStroke(ContourAnalyzisSettings s, Vector2 p)
    {
        stroke = true;
        accepting = false;
        TimeSinceMousePress = Time.time;
        bool eraser = s.MarkerIsEraser;
        stroke_preset = s.ActiveBrushPreset(eraser);
        var dbc = stroke_preset.GetBrushCollection(this);
        // BrushSize is a fraction of the canvas width, e.g. 0.08 of 216 gives 17.28 pixels before
        // the marker or eraser scale and the preset's scale.
        float size = BrushSize * canvas_size.x * (eraser ? s.EraserScale : s.MarkerScale) * stroke_preset.scale;
        dbc.Update(size, s.MarkerColor);
        painter.EraserMode = eraser;
        painter.PaintMode = s.PaintMode;
        painter.Brush = dbc.current_brush;
        painter.Begin();
        // One stamp at the press point, so a tap without movement still paints.
        painter.Paint(p.x, p.y);
        painter.End();
        last_pos = p;
    }

    void PaintTo(ContourAnalyzisSettings s, Vector2 p)
    {
        var dbc = stroke_preset.GetBrushCollection(this);
        var brush = dbc.current_brush;
        // Stamp spacing is the preset interval (0.25 when unset) times the brush size, at least
        // one pixel, e.g. 4.32 for a 17.28 brush.
        float step = Mathf.Max(1f, (stroke_preset.interval > 0f ? stroke_preset.interval : 0.25f) * brush.BrushSize);
        float dist = Vector2.Distance(last_pos, p);
        if (dist >= step)
        {
            painter.Begin();
            // These are n evenly spaced stamps, and the last may stop short of p.
            int n = Mathf.FloorToInt(dist / step);
            for (int i = 1; i <= n; i++)
            {
                if (stroke_preset.random && dbc.brushes.Length > 1) dbc.current_id = UnityEngine.Random.Range(0, dbc.brushes.Length);
                painter.Brush = dbc.current_brush;
                var q = Vector2.Lerp(last_pos, p, i * step / dist);
                painter.Paint(q.x, q.y);
            }
            painter.End();
            // last_pos moves only to the last stamp, so the leftover distance carries into the
            // next frame; e.g. dist 10 with step 4.32 stamps twice and advances 8.64.
            last_pos = Vector2.Lerp(last_pos, p, n * step / dist);
        }
        // The speed, in canvas widths per second, drives the paint sound.
        float speed = Time.deltaTime > 0f ? dist / canvas_size.x / Time.deltaTime : 0f;
        stroke_preset.UpdateSound(s.MarkerIsEraser, speed);
    }

    // Share of zone pixels painted past the alpha threshold, and their average colour.
    public float Measure()
    {
        var s = cas;
        int threshold = Mathf.RoundToInt((s ? s.CompletenessAlphaThreshold : 0.5f) * 255f);
        int total = 0, painted = 0;
        Vector4 sum = Vector4.zero;
        // This is the painter's overlapping tile grid, where tile tx covers canvas x from
        // tx*(TileSize-1).
        int size_n = painter.TileSize - 1;
        for (int y = 0; y < canvas_size.y; y++)
        {
            for (int x = 0; x < canvas_size.x; x++)
            {
                // Without a zone map every canvas pixel counts toward the total.
                if (zones != null && (zones[x, y] & ContourRefMap.BIT_INSIDE) == 0) continue;
                total++;
                CanvasPainter.TextureTile tile;
                // A zone pixel whose tile is missing counts as unpainted.
                if (!painter.Tiles.TryGetValue(new Vector2i(x / size_n, y / size_n), out tile) || tile.pixmap == null) continue;
                var c = tile.pixmap[x - tile.tx * size_n, y - tile.ty * size_n];
                if (c.a < threshold) continue;
                painted++;
                sum += (Vector4)(Color)c;
            }
        }
        // A picture with no zone pixels counts as complete.
        Completeness = total > 0 ? (float)painted / total : 1f;
        // With nothing painted, AverageColor keeps its previous value.
        if (painted > 0) AverageColor = (Color)(sum / painted);
        return Completeness;
    }

    // Colours every zone pixel still blank with the marker colour and accepts the picture.
    public void AutoWin()
    {
        if (painter == null || IsAccepted) return;
        var s = cas;
        Color32 color = s ? s.MarkerColor : (Color32)Color.black;
        var fill = new Pixmap<Color32>(canvas_size.x, canvas_size.y);
        // Contour pixels stay fully transparent in the fill, so the blend below leaves them
        // unchanged.
        fill.Fill((int x, int y) => zones == null || (zones[x, y] & ContourRefMap.BIT_INSIDE) != 0 ? color : new Color32(0, 0, 0, 0));
        bool eraser = painter.EraserMode;
        // The eraser flag is cleared for the fill and put back afterwards.
        painter.EraserMode = false;
        painter.Begin();
        painter.PaintAction(new IntRect(0, 0, canvas_size.x - 1, canvas_size.y - 1),
            tile => fill.Blend(tile.pixmap, -tile.tx * (tile.size - 1), -tile.ty * (tile.size - 1), (src, dst) => dst.a >= src.a ? dst : src));
        painter.End();
        painter.EraserMode = eraser;
        Measure();
        Accept();
    }

    void Accept()
    {
        accepting = false;
        IsAccepted = true;
        fade_from = Time.time;
        Messenger.Broadcast<GameObject>(EventAccepted, gameObject);
    }

    // Bakes a picture's textures: the derivative texture resampled to baking_size, a blank canvas of the
    // given size whose zone pixels (all without a ref map) are clear, and the set of canvas tiles holding zones.
    public static void BakeTextures(string name, Vector2i size, Texture deriv_src, Vector2 baking_size, ContourRefMap ref_map,
        ref Pixmap<Color32> canvas_data, ref Dictionary<Vector2i, bool> tiles, ref Texture2D canvas_tex, ref Texture2D deriv_tex)
    {
        var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        // This uses the same TileSize setting and 128 fallback as the painter in Start, so the
        // tile keys match the painter's grid.
        int size_n = (s ? s.TileSize : 128) - 1;
        var white = new Color32(255, 255, 255, 255);
        canvas_data = new Pixmap<Color32>(size.x, size.y);
        tiles = new Dictionary<Vector2i, bool>();
        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                bool zone = ref_map == null || (ref_map[x, y] & ContourRefMap.BIT_INSIDE) != 0;
                // Zone pixels start as transparent white, contour pixels as opaque white.
                canvas_data[x, y] = zone ? new Color32(255, 255, 255, 0) : white;
                if (zone) tiles[new Vector2i(x / size_n, y / size_n)] = true;
            }
        }
        canvas_tex = canvas_data.ToTexture();
        canvas_tex.name = name + ":canvas";
        // Any other texture type leaves deriv_tex as it was passed in.
        if (deriv_src is Texture2D)
        {
            var pm = ((Pixmap<Color32>)deriv_src).Resampled(Mathf.Max(1, (int)baking_size.x), Mathf.Max(1, (int)baking_size.y));
            deriv_tex = pm.ToTexture();
            deriv_tex.name = name + ":deriv";
        }
    }

    public void Dispose(bool keep_textures)
    {
        var s = cas;
        if (s && s.BrushPresets != null) s.ClearBrushCollections(this);
        if (painter != null)
        {
            painter.Dispose();
            painter = null;
        }
        if (!keep_textures)
        {
            // keep_textures lets a caller hold on to the baked canvas and derivative textures
            // after the painter is gone.
            canvas_tex = canvas_tex.Dispose();
            deriv_tex = deriv_tex.Dispose();
        }
    }

    void OnDestroy()
    {
        Dispose(false);
    }
}

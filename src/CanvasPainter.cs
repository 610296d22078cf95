/*
 * Paints onto a canvas made of square tiles, where each tile is a pooled quad mesh with its own
 * textures and is created only when a stroke or pixmap first reaches it. Paint works out the
 * brush's pixel rectangle. PaintAction maps that rectangle to tile indices with a stride of
 * TileSize-1, so neighbouring tiles share one edge pixel, then calls the subclass hook on each
 * tile and queues each touched tile once in DirtyTiles. End runs UpdateTile on the queued tiles
 * and empties the queue, so Begin, then any number of Paint calls, then End is the working order.
 * The resource pools and the size argument passed to them are static, so every painter shares
 * them. Brush presets keep one brush collection per drawable and set the paint and erase sound
 * volumes from stroke speed.
 */
using UnityEngine;
using UnityEngine.Profiling;
using System.Collections.Generic;
using System;
using System.Diagnostics.CodeAnalysis;
using Object = UnityEngine.Object;

using Beldero.Utils;

/// <summary>
/// Initialize must run before GetBrushCollection, because DBCs is only created there;
/// ClearBrushCollection returns early while DBCs is still null.
/// </summary>
[Serializable]
public class CanvasBrushPreset {
  public string name;
  public float interval;
  public Texture[] textures;
  public AudioClip paintSound;
  public AudioClip eraseSound;
  /// <summary>
  /// These are mutable struct fields, and UpdateSound calls Update on them directly, so their
  /// changes are kept from one call to the next.
  /// </summary>
  SoundState paintSoundState;
  SoundState eraseSoundState;

  /// <summary>
  /// Turns the stroke speeds reported each frame into a volume. The volume jumps up at once when
  /// speed rises but only falls through the per-frame decay factor.
  /// </summary>
  struct SoundState {
    public AudioController.Sound sound;
    public int frame;
    public float max_speed;
    public float old_speed;
    public float avg_speed;

    public void Update(AudioClip clip, float speed) {
      if (!clip) {
        return;
      }

      // A sound already playing for this clip is reused before a new one is started.
      if (!sound) {
        sound = Audio.FindSound(clip);

        if (!sound) {
          sound = Audio.PlaySound(clip, 0.0f, 1.0f, false, true);
        }
      }

      var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;

      // The first call in a new frame multiplies the volume by the decay factor once, caps the
      // carried average at last frame's peak and resets the peak. Decay therefore happens once per
      // frame however many calls arrive.
      if (Time.frameCount != frame) {
        sound.volume *= s.PaintSoundDecay;
        avg_speed = Mathf.Min(avg_speed, max_speed);
        max_speed = 0.0f;
        old_speed = avg_speed;
        frame = Time.frameCount;
      }

      // Several calls in one frame keep only the fastest speed.
      max_speed = Mathf.Max(max_speed, speed);
      // A weighted blend of this frame's peak and last frame's average. For example, with
      // PaintSoundTau 3, old_speed 0.2 and max_speed 1.0, avg_speed is (1.0 + 0.6) / 4 = 0.4.
      avg_speed = (max_speed + old_speed * s.PaintSoundTau) / (1.0f + s.PaintSoundTau);
      // The volume is only raised here, to avg_speed times PaintSoundScale, and is held in 0..1;
      // lowering happens only in the decay step above.
      sound.volume = Mathf.Clamp01(Mathf.Max(sound.volume, avg_speed * s.PaintSoundScale));
    }
  }

  public float scale = 1f;
  public bool random = true;

  /// <summary>
  /// Stays null until Initialize runs, and is keyed by drawable so each drawable keeps its own
  /// brush state.
  /// </summary>
  public Dictionary<ContourDrawable, DrawableBrushCollection> DBCs;

  public CanvasBrushPreset() {
    interval = 0;
    scale = 1;
  }

  /// <summary>
  /// Builds the collection on first request, with one brush per texture in the preset.
  /// </summary>
  public DrawableBrushCollection GetBrushCollection(ContourDrawable drawable) {
    DrawableBrushCollection collection;

    if (!DBCs.TryGetValue(drawable, out collection)) {
      collection = new DrawableBrushCollection(textures);
      DBCs.Add(drawable, collection);
    }

    return collection;
  }

  public void ClearBrushCollection(ContourDrawable drawable) {
    if (DBCs == null) {
      return;
    }

    DrawableBrushCollection collection;

    if (!DBCs.TryGetValue(drawable, out collection)) {
      return;
    }

    // Brushes are cleared before the entry is dropped, so the next GetBrushCollection call builds
    // a fresh collection.
    collection.Clear();
    DBCs.Remove(drawable);
  }

  public void Initialize() {
    // Guarantees at least one slot, which may hold a null texture, so every collection has a
    // non-empty brushes array and the modulo in current_brush never divides by zero.
    if (textures == null || textures.Length == 0) {
      textures = new Texture[1];
    }

    DBCs = new Dictionary<ContourDrawable, DrawableBrushCollection>();
  }

  public class DrawableBrushCollection {
    public CanvasPainterBrush[] brushes { get; private set; }
    public int current_id { get; set; }
    /// <summary>
    /// current_id wraps around the brush count; with 3 brushes, an id of 5 selects brushes[2].
    /// </summary>
    public CanvasPainterBrush current_brush { get { return brushes[current_id % brushes.Length]; } }

    public DrawableBrushCollection(Texture[] textures) {
      brushes = new CanvasPainterBrush[textures.Length];

      for (int i = 0; i < textures.Length; i++) {
        // Brushes start at size 0 in white and get their real size and colour from Update.
        brushes[i] = new CanvasPainterBrush(textures[i], 0, Color.white);
      }
    }

    /// <summary>
    /// Applies the same size and colour to every brush while each keeps its own texture.
    /// </summary>
    public void Update(float size, Color32 color) {
      for (int i = 0; i < brushes.Length; i++) {
        var brush = brushes[i];
        brush.Set(brush.BrushTexture, size, color);
      }
    }

    public void Clear() {
      for (int i = 0; i < brushes.Length; i++) {
        brushes[i].Clear();
      }
    }
  }

  /// <summary>
  /// Only the sound for the active mode receives the speed. The other one receives 0 and so fades
  /// through decay.
  /// </summary>
  public void UpdateSound(bool is_eraser, float speed) {
    paintSoundState.Update(paintSound, !is_eraser ? speed : 0f);
    eraseSoundState.Update(eraseSound, !is_eraser ? 0f : speed);
  }
}

/// <summary>
/// Subclasses choose the tile storage through use_render, use_back and use_pixmap and do the actual
/// drawing in the virtual hooks.
/// </summary>
public abstract class CanvasPainter {
  public enum PaintModes {
    Alpha, AlphaMax, Add
  }

  /// <summary>
  /// Tiles step by TileSize-1 pixels, so with 64 the tile at index 1 starts at pixel 63, the last
  /// pixel of tile 0.
  /// </summary>
  public int TileSize = 64;
  public Dictionary<Vector2i, CanvasPainter.TextureTile> Tiles = new Dictionary<Vector2i, CanvasPainter.TextureTile>();
  /// <summary>
  /// Each tile appears here at most once per Begin/End cycle, guarded by its is_dirty flag.
  /// </summary>
  public LinkedList<CanvasPainter.TextureTile> DirtyTiles = new LinkedList<CanvasPainter.TextureTile>();
  /// <summary>
  /// When set, a missing tile is only created if Get returns true for its id; tiles that already
  /// exist are painted regardless.
  /// </summary>
  public Dictionary<Vector2i, bool> AllowedTiles;
  public Color32 BackgroundColor = Color.gray;

  public class TextureTile {
    /// <summary>
    /// Shared by all painters; PaintAction and TileAction overwrite it with the calling painter's
    /// colour before any tile can be created.
    /// </summary>
    static public Color32 BackgroundColor = Color.gray;
    static public FilterMode filter_mode = FilterMode.Point;

    /// <summary>
    /// One shared box carries the requested tile size to the gates; InitTextures sets it before
    /// every Take that needs it.
    /// </summary>
    static private Boxed<int> GateArg_Size = new Boxed<int>();

    /// <summary>
    /// Each pool is static, so tiles of every painter draw from and return to the same stock.
    /// </summary>
    static public Pool<RenderTexture> Pool_RenderTexture = new Pool<RenderTexture>(
      new Gate_RenderTexture(),
      "CanvasPainter.TextureTile[RenderTexture]",
      0,
      float.MaxValue,
      true,
      false,
      ARC: 0.75f
    );

    static public Pool<Texture2D> Pool_Texture2D = new Pool<Texture2D>(
      new Gate_Texture2D(),
      "CanvasPainter.TextureTile[Texture2D]",
      0,
      float.MaxValue,
      true,
      false,
      ARC: 0.75f
    );

    static public Pool<Pixmap<Color32>> Pool_Pixmap = new Pool<Pixmap<Color32>>(
      new Gate_Pixmap(),
      "CanvasPainter.TextureTile[Pixmap]",
      0,
      float.MaxValue,
      true,
      false,
      ARC: 0.75f
    );

    static public Pool<Transform> Pool_Transform = new Pool<Transform>(
      new Gate_Transform(),
      "CanvasPainter.TextureTile[Transform]",
      0,
      float.MaxValue,
      true,
      false,
      ARC: 0.75f
    );

    static public Pool<TexturePainter> Pool_TexturePainter = new Pool<TexturePainter>(
      new Gate_TexturePainter(),
      "CanvasPainter.TextureTile[TexturePainter]",
      0,
      float.MaxValue,
      true,
      false,
      ARC: 0.75f
    );

    public class Gate_RenderTexture : Pool<RenderTexture>.Gate {
      public override RenderTexture Create(object args = null) {
        int size = ((Boxed<int>)args).Value;
        var rt = RuntimeAssets.MarkGC(new RenderTexture(size, size, 0));
        return rt;
      }

      /// <summary>
      /// A pooled texture of a different size is refused with null unless force is set; with force
      /// it is destroyed and replaced by one of the requested size.
      /// </summary>
      public override RenderTexture Show(RenderTexture tex, object args = null, bool force = false) {
        int size = ((Boxed<int>)args).Value;
        if (tex.width != size) {
          if (!force) {
            return null;
          }

          Destroy(tex);
          tex = Create(args);
        }

        return tex;
      }

      public override void Destroy(RenderTexture tex) {
        if (!tex) {
          return;
        }

        tex.Dispose();
      }
    }

    public class Gate_Texture2D : Pool<Texture2D>.Gate {
      public override Texture2D Create(object args = null) {
        int size = ((Boxed<int>)args).Value;
        var tex = RuntimeAssets.MarkGC(new Texture2D(size, size, TextureFormat.ARGB32, mipChain: false));
        return tex;
      }

      public override Texture2D Show(Texture2D tex, object args = null, bool force = false) {
        int size = ((Boxed<int>)args).Value;
        if (tex.width != size) {
          if (!force) {
            return null;
          }

          Destroy(tex);
          tex = Create(args);
        }

        return tex;
      }

      public override void Destroy(Texture2D tex) {
        if (!tex) {
          return;
        }

        tex.Dispose();
      }
    }

    public class Gate_Pixmap : Pool<Pixmap<Color32>>.Gate {
      public override Pixmap<Color32> Create(object args = null) {
        int size = ((Boxed<int>)args).Value;
        var pixmap = new Pixmap<Color32>(size, size);
        return pixmap;
      }

      /// <summary>
      /// On a size mismatch with force set, the pixmap is replaced by a new one of the requested
      /// size.
      /// </summary>
      public override Pixmap<Color32> Show(Pixmap<Color32> pixmap, object args = null, bool force = false) {
        int size = ((Boxed<int>)args).Value;
        if (pixmap.width != size) {
          if (!force) {
            return null;
          }

          pixmap = Create(args);
        }

        return pixmap;
      }
    }

    public class Gate_Transform : Pool<Transform>.Gate {
      /// <summary>
      /// Each pooled object gets its own mesh and material, which TextureTile.Init then takes over
      /// and rewrites.
      /// </summary>
      public override Transform Create(object args = null) {
        var obj = new GameObject();
        var tfm = obj.transform;
        var mesh = obj.AddComponent<MeshFilter>();
        mesh.sharedMesh = RuntimeAssets.MarkGC(new Mesh());
        var renderer = obj.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = RuntimeAssets.MarkGC(new Material(Shader.Find("Unlit/TintedTextureShader")));

        return tfm;
      }

      public override Transform Show(Transform tfm, object args = null, bool force = false) {
        var obj = tfm.gameObject;

        obj.SetActive(true);
        obj.hideFlags = HideFlags.None;

        return tfm;
      }

      public override void Destroy(Transform tfm) {
        if (!tfm) {
          return;
        }

        var obj = tfm.gameObject;
        var mesh = obj.GetComponent<MeshFilter>();
        mesh.sharedMesh.Dispose();
        var renderer = obj.GetComponent<MeshRenderer>();
        renderer.sharedMaterial.Dispose();
        obj.Dispose();
      }

      /// <summary>
      /// Detaches, deactivates and hides the object, and removes any LineRenderer, so a reused
      /// object comes back with only its mesh components.
      /// </summary>
      public override void Hide(Transform tfm) {
        if (!tfm) {
          return;
        }

        tfm.parent = null;
        var obj = tfm.gameObject;
        obj.SetActive(false);
        obj.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        ObjectUtils.TryDestroy(obj.GetComponent<LineRenderer>());
      }
    }

    public class Gate_TexturePainter : Pool<TexturePainter>.Gate {
      public override TexturePainter Create(object args = null) {
        var tex_painter = TexturePainter.Create();
        return tex_painter;
      }

      public override TexturePainter Show(TexturePainter tex_painter, object args = null, bool force = false) {
        var obj = tex_painter.gameObject;

        obj.hideFlags = HideFlags.None;

        return tex_painter;
      }

      public override void Destroy(TexturePainter tex_painter) {
        if (!tex_painter) {
          return;
        }

        tex_painter.Dispose();
      }

      public override void Hide(TexturePainter tex_painter) {
        if (!tex_painter) {
          return;
        }

        tex_painter.transform.parent = null;
        var obj = tex_painter.gameObject;
        obj.SetActive(false);
        obj.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
      }
    }

    public RenderTexture texture_front_rt;
    public RenderTexture texture_back_rt;
    public Texture2D texture_front_2d;
    public Texture2D texture_back_2d;
    public Pixmap<Color32> pixmap;

    public Transform tfm;
    public Mesh mesh;
    public Material material;
    public TexturePainter tex_painter;
    public int tx, ty, size;
    public bool is_dirty;

    /// <summary>
    /// Prefers the render texture and falls back to the Texture2D, matching whichever branch
    /// InitTextures filled.
    /// </summary>
    public Texture texture_front => (Texture)texture_front_rt ?? texture_front_2d;
    public Texture texture_back => (Texture)texture_back_rt ?? texture_back_2d;

    public TextureTile(int tx, int ty, int size, Transform parent, Material mat) {
      Init(tx, ty, size, parent, mat);
    }

    /// <summary>
    /// Re-initialises a tile taken from the pool. For size 64, size_n is 63, so tile (2,1) covers
    /// vertices x 126..189 and y 63..126. The UVs are inset by half a texel (0.5/64), so the quad
    /// spans from the centre of the first texel to the centre of the last and shared edge pixels
    /// line up between tiles.
    /// </summary>
    public void Init(int tx, int ty, int size, Transform parent, Material mat) {
      is_dirty = false;
      this.tx = tx;
      this.ty = ty;
      this.size = size;
      tfm = Pool_Transform.Take();
      var obj = tfm.gameObject;
      var filter = obj.GetComponent<MeshFilter>();
      var renderer = obj.GetComponent<MeshRenderer>();
      renderer.enabled = true;
      this.mesh = filter.sharedMesh;
      this.material = renderer.sharedMaterial;
      obj.name = tx.ToString() + "," + ty.ToString();

      mesh.Clear();
      const int edge = 1;
      const float edge_half = 0.5f;
      float size_n = size - edge;
      var verts_rect = new Rect(tx * size_n, ty * size_n, size_n, size_n);
      float size_i = edge_half / size;
      var uvs_rect = new Rect(size_i, size_i, 1 - 2 * size_i, 1 - 2 * size_i);
      mesh.SetSpriteMesh(null, verts_rect, default, uvs_rect, default, verts_rect);

      tfm.ResetToParent(parent);
      // Copies the canvas material's settings into the tile's own material, which the tile then
      // textures separately.
      ObjectUtils.CopyMaterial(mat, material);
    }

    public void InitTextures(bool use_render, bool use_back, bool use_pixmap) {
      // Must be set first because each Take below passes this box to the gate.
      GateArg_Size.Value = size;

      if (use_render) {
        texture_front_rt = Pool_RenderTexture.Take(GateArg_Size);

        if (use_back) {
          texture_back_rt = Pool_RenderTexture.Take(GateArg_Size);
        }
      }
      else {
        texture_front_2d = Pool_Texture2D.Take(GateArg_Size);

        if (use_back) {
          texture_back_2d = Pool_Texture2D.Take(GateArg_Size);
        }
      }

      texture_front.filterMode = filter_mode;
      texture_front.wrapMode = TextureWrapMode.Clamp;

      if (texture_back != null) {
        texture_back.filterMode = filter_mode;
        texture_back.wrapMode = TextureWrapMode.Clamp;
      }

      if (use_pixmap) {
        pixmap = Pool_Pixmap.Take(GateArg_Size);
        // Tiles start as the background colour with alpha 0.
        pixmap.Fill(BackgroundColor.SetA(0x00));
      }

      material.mainTexture = texture_front;

      // Pixmap-backed tiles get no TexturePainter; others get one bound to this tile.
      if (!use_pixmap) {
        tex_painter = Pool_TexturePainter.Take();
        tex_painter.Init(this);
      }
    }

    /// <summary>
    /// Turns canvas coordinates into tile-local ones using the TileSize-1 stride; for x 100 and tx
    /// 1 with size 64, the pixmap lands at local x 37. Tiles without a pixmap ignore the call.
    /// </summary>
    public void Blit(Pixmap<Color32> pm, int x, int y) {
      if (pixmap == null) {
        return;
      }

      int size_n = size - 1;
      pixmap.Blit(pm, x - tx * size_n, y - ty * size_n);
    }

    /// <summary>
    /// ReadPixels copies from the currently active render target, so that target must hold the
    /// tile's image, and texture_front_2d must exist, meaning use_render was false.
    /// </summary>
    public void GrabFront() {
      int w = texture_front_2d.width;
      int h = texture_front_2d.height;
      texture_front_2d.ReadPixels(new Rect(0, 0, w, h), 0, 0, recalculateMipMaps: false);
      texture_front_2d.Apply(updateMipmaps: false);
    }

    public void Dispose() {
      // Each resource goes back to its pool, and the field takes whatever Release returns.
      tex_painter = Pool_TexturePainter.Release(tex_painter);
      tfm = Pool_Transform.Release(tfm);
      mesh = null;
      material = null;
      texture_front_rt = Pool_RenderTexture.Release(texture_front_rt);
      texture_back_rt = Pool_RenderTexture.Release(texture_back_rt);
      texture_front_2d = Pool_Texture2D.Release(texture_front_2d);
      texture_back_2d = Pool_Texture2D.Release(texture_back_2d);
      pixmap = Pool_Pixmap.Release(pixmap);
    }
  }

  public Transform Parent { get; set; }
  public Material CanvasMaterial { get; set; }
  public CanvasPainterBrush Brush;
  public bool EraserMode { get; set; }
  public PaintModes PaintMode { get; set; }

  protected bool use_render;
  protected bool use_back;
  protected bool use_pixmap;

  protected CanvasPainter() {
  }

  static public Material DefaultCanvasMaterial() {
    return RuntimeAssets.MarkGC(new Material(Shader.Find("Painter/CanvasTransparentShader")));
  }

  public void Begin() {
    OnBegin();
  }

  /// <summary>
  /// OnPaint runs even without a brush; the tile pass only runs once a brush is set.
  /// </summary>
  public void Paint(float x, float y) {
    if (CanvasMaterial == null) {
      CanvasMaterial = DefaultCanvasMaterial();
    }

    OnPaint(x, y);

    if (Brush == null) {
      return;
    }

    // The rectangle is centred on the pixel containing the point. For a 10×10 brush at (100.5,
    // 50.5) it covers x 95..105 and y 45..55.
    float bw = Brush.Width * 0.5f;
    float bh = Brush.Height * 0.5f;
    var rect = new IntRect {
      xMin = Mathf.FloorToInt(x - 0.5f - bw),
      yMin = Mathf.FloorToInt(y - 0.5f - bh),
      xMax = Mathf.FloorToInt(x - 0.5f + bw),
      yMax = Mathf.FloorToInt(y - 0.5f + bh)
    };
    PaintAction(rect, tile => OnPaintTile(x, y, tile));
  }

  /// <returns>Count of dirty tiles updated, useful for debugging.</returns>
  public int End() {
    // OnEnd runs before the flush so subclasses can finish their work first; the count is read
    // before the queue is cleared.
    OnEnd();
    int tiles_updated = DirtyTiles.Count;

    foreach (var tile in DirtyTiles) {
      UpdateTile(tile);
      // Clearing the flag lets the next Paint queue this tile again.
      tile.is_dirty = false;
    }

    DirtyTiles.Clear();

    return tiles_updated;
  }

  protected virtual void OnBegin() {
  }

  protected virtual void OnPaint(float x, float y) {
  }

  protected virtual void OnPaintTile(float x, float y, TextureTile tile) {
  }

  protected virtual void UpdateTile(TextureTile tile) {
  }

  protected virtual void OnEnd() {
  }

  public void InitFromPixmap(Pixmap<Color32> pm, int x, int y, Dictionary<Vector2i, bool> allowed_tiles = null) {
    IntRect dst_rect = new IntRect {
      xMin = x,
      yMin = y,
      xMax = x + pm.w,
      yMax = y + pm.h,
    };
    // An allowed_tiles argument here takes priority over the AllowedTiles field.
    PaintAction(dst_rect, tile => tile.Blit(pm, x, y), allowed_tiles);
  }

  public void PaintAction(IntRect r, Action<TextureTile> paint_tile, Dictionary<Vector2i, bool> allowed_tiles = null) {
    if (CanvasMaterial == null) {
      CanvasMaterial = DefaultCanvasMaterial();
    }

    allowed_tiles = allowed_tiles ?? AllowedTiles;

    TextureTile.BackgroundColor = BackgroundColor;

    // Tile index is floor(coordinate / (TileSize-1)). With TileSize 64, x 95..130 gives 1.5 and
    // 2.06, so tiles 1 and 2; a negative x such as -10 maps to tile -1.
    float size_n = TileSize - 1;
    int tile_x_min = Mathf.FloorToInt(r.xMin / size_n);
    int tile_y_min = Mathf.FloorToInt(r.yMin / size_n);
    int tile_x_max = Mathf.FloorToInt(r.xMax / size_n);
    int tile_y_max = Mathf.FloorToInt(r.yMax / size_n);

    for (int y_tile = tile_y_min; y_tile <= tile_y_max; ++y_tile) {
      for (int x_tile = tile_x_min; x_tile <= tile_x_max; ++x_tile) {
        var id = new Vector2i(x_tile, y_tile);
        TextureTile cur = null;

        // In eraser mode only existing tiles are visited, and no new tile is created.
        if (!Tiles.TryGetValue(id, out cur) && !EraserMode) {
          if (allowed_tiles != null && !allowed_tiles.Get(id)) {
            continue;
          }

          cur = new TextureTile(x_tile, y_tile, TileSize, Parent, CanvasMaterial);
          cur.InitTextures(use_render, use_back, use_pixmap);
          Tiles.Add(id, cur);
        }

        if (cur != null) {
          paint_tile(cur);

          if (!cur.is_dirty) {
            DirtyTiles.AddLast(cur);
            cur.is_dirty = true;
          }
        }
      }
    }
  }

  /// <summary>
  /// Does the same create, paint and queue step as PaintAction, but for a single tile index.
  /// </summary>
  public void TileAction(int tx, int ty, Action<TextureTile> paint_tile, Dictionary<Vector2i, bool> allowed_tiles = null) {
    if (CanvasMaterial == null) {
      CanvasMaterial = DefaultCanvasMaterial();
    }

    allowed_tiles = allowed_tiles ?? AllowedTiles;

    TextureTile.BackgroundColor = BackgroundColor;

    var id = new Vector2i(tx, ty);
    TextureTile cur = null;

    if (!Tiles.TryGetValue(id, out cur) && !EraserMode) {
      if (allowed_tiles != null && !allowed_tiles.Get(id)) {
        return;
      }

      cur = new TextureTile(tx, ty, TileSize, Parent, CanvasMaterial);
      cur.InitTextures(use_render, use_back, use_pixmap);
      Tiles.Add(id, cur);
    }

    if (cur != null) {
      paint_tile(cur);

      if (!cur.is_dirty) {
        DirtyTiles.AddLast(cur);
        cur.is_dirty = true;
      }
    }
  }

  /// <summary>
  /// A tile is kept only when its id is a key in allowed_tiles, whatever the stored value;
  /// PaintAction checks the value. Keys are copied first because removing entries while enumerating
  /// a Dictionary throws.
  /// </summary>
  public void IntersectTileSet(Dictionary<Vector2i, bool> allowed_tiles) {
    var tile_ids = new List<Vector2i>(Tiles.Keys);

    foreach (var tile_id in tile_ids) {
      if (allowed_tiles.ContainsKey(tile_id)) {
        continue;
      }

      var tile = Tiles[tile_id];
      tile.Dispose();
      Tiles.Remove(tile_id);
    }
  }

  /// <summary>
  /// This will dispose everything in this object,
  /// Don't use this as a one way destroyer,
  /// store another reference so you can continue if needed!
  /// </summary>
  public void Dispose() {
    // The hook runs before the null check, so it runs on every call; a null Tiles marks an already
    // disposed painter, and later calls return right after the hook.
    OnDispose();

    if (Tiles == null) {
      return;
    }

    CanvasMaterial = CanvasMaterial.Dispose();

    foreach (var v in Tiles.Values) {
      v.Dispose();
    }

    Tiles.Clear();
    Tiles = null;
    AllowedTiles = null;
    DirtyTiles = null;
    Brush = null;
    Parent = null;
  }

  protected virtual void OnDispose() {
  }
}

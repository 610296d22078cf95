/*
 * Measures how fast this device paints a brush stroke and bakes contour textures on the CPU,
 * stores the results in static ContourAnalyzisSettings fields, then loads the next scene. Start
 * can first reload earlier results from PlayerPrefs. Otherwise, when a ContourAnalyzisSettings
 * instance exists, it runs TestPainting and then TestBaking, and each times repeated runs with one
 * shared Stopwatch. Painting time sets AutoSpatialResolution and baking time sets MaxBakingPixels.
 * The painting helpers share the painter, brush_preset and dbc fields, which TestPainting sets
 * before its runs and clears after them.
 */
using UnityEngine;
using SmartLocalization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

using Beldero.Utils;

public class PaintingPerformanceTest : MonoBehaviour {

  public int PaintingRepeats = 5;
  public float PaintingTargetTime = 0.020f; // 20ms
  public int PaintingBrushID;
  public float PaintingBrushSize = 0.1f; // 10% du diag writh
  public float PaintingDrawLength = 1.0f;

  public int BakingRepeats = 1;
  public float BakingMaxTime = 0.5f; // 500ms
  public Vector2 BakingSize = new Vector2 (256, 256);
  public int BakingDerivSize = 64;
  public bool BakingSizeRelative = false;
  public float BakingAntialiasScale = 1f;
  public bool TestOncePerInstall = false;
  public int levelLoad = 1;

  int ScreenSize;
	const int RenderQueue_DrawingZone = 5000; // canvas doesn't cover this plane
	const int RenderQueue_Painter = 5001; // painter is draw over canvases

	void Start () {
		// Saved values are reused only when the stored mode is "CPU:RGBA". Otherwise the test
		// runs, and its results are saved below.
		if (TestOncePerInstall){
			string mode = PlayerPrefs.GetString("PaintingTest:Mode");
			if (mode == "CPU:RGBA") {
				ContourAnalyzisSettings.AutoSpatialResolution = PlayerPrefs.GetFloat("PaintingTest:ASR");
				ContourAnalyzisSettings.MaxBakingPixels = PlayerPrefs.GetFloat("PaintingTest:MBR");
				ContourAnalyzisSettings.PerformanceMeasured = true;
				Debug.Log("PaintingTest:ASR = " + ContourAnalyzisSettings.AutoSpatialResolution);
				Debug.Log("PaintingTest:MBR = " + ContourAnalyzisSettings.MaxBakingPixels);
			} 
		}

		// Measuring is skipped when PerformanceMeasured is already set, either by the PlayerPrefs
		// load above or by an earlier run.
		if (!ContourAnalyzisSettings.PerformanceMeasured)
		{
			var s = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
			if (s != null) {
				// ScreenSize is the larger screen dimension in pixels. Both the brush size and the
				// stroke length scale with it.
				ScreenSize = Mathf.Max(Screen.width, Screen.height);
				// The stopwatch must exist before both tests, because every timed helper resets
				// and reuses it.
				stopwatch = new System.Diagnostics.Stopwatch ();

				TestPainting ();
				TestBaking ();

				Debug.Log("AutoSpatialResolution = " + ContourAnalyzisSettings.AutoSpatialResolution);
				Debug.Log("MaxBakingPixels = " + ContourAnalyzisSettings.MaxBakingPixels);

				ContourAnalyzisSettings.PerformanceMeasured = true;	

				if (TestOncePerInstall) {
					PlayerPrefs.SetFloat("PaintingTest:ASR", ContourAnalyzisSettings.AutoSpatialResolution);
					PlayerPrefs.SetFloat("PaintingTest:MBR", ContourAnalyzisSettings.MaxBakingPixels);
					PlayerPrefs.SetString("PaintingTest:Mode", "CPU:RGBA");
					PlayerPrefs.Save();
				}
			}		
		}

    // levelLoad is loaded whether or not measuring happened.
    SceneManager.LoadScene(levelLoad);

	}

  #region Testing Baking

  void TestBaking()
	{
		if (BakingRepeats <= 0)
			return;
		
		Vector2 final_size = BakingSize;
		if (BakingSizeRelative)
			final_size = Vector2.Scale (final_size, new Vector2(Screen.width, Screen.height));

		// For example, 256x256 gives 65536 pixels. When BakingSizeRelative is set, BakingSize acts
		// as a fraction of the screen size.
		int final_pixels = (int)final_size.x * (int)final_size.y;

		// create Pixelized Noise as Deriv texture
		Color32[] deriv_pixels = new Color32[BakingDerivSize*BakingDerivSize];
		for (int i=0; i<deriv_pixels.Length; i++)
			deriv_pixels [i] = UnityEngine.Random.ColorHSV ();

		Texture2D deriv_tex = new Texture2D (BakingDerivSize, BakingDerivSize, TextureFormat.RGBA32, false);
		deriv_tex.SetPixels32 (deriv_pixels);
		deriv_tex.Apply ();

		int repeats = Mathf.Max (1, BakingRepeats);
		int dt = 0;
		int total_dt = 0;

		for (int i = 0; i < repeats; i++) {
			dt = TestBaking (final_size, deriv_tex, BakingAntialiasScale);
			total_dt += dt;
		}

		// Total milliseconds are clamped to at least 1 and divided by repeats times 1000, which
		// gives average seconds per bake. For example, 200 ms over 1 repeat gives 0.2.
		float total_dt_per_1kpixels = Mathf.Max (1, total_dt) / (BakingRepeats * (1000f));
		Debug.Log ("Baking total: " + total_dt );

		// This is pixels baked per second times BakingMaxTime. For example, 65536 / 0.2 * 0.5
		// gives 163840.
		ContourAnalyzisSettings.MaxBakingPixels = ((float)final_pixels / total_dt_per_1kpixels) * BakingMaxTime;

		Destroy (deriv_tex);
	}

	int TestBaking (Vector2 final_size, Texture deriv_tex, float aa_scale)
	{
		Pixmap<Color32> canvas_data = null;
		Dictionary<Vector2i,bool> test = null;
		Texture2D canvas_tex = null;
		Texture2D deriv_tex2 = null;
		// Baking runs at the antialias-scaled size, while final_size is passed as the output size.
		Vector2 baking_size = final_size * aa_scale;

		stopwatch.Reset ();
		stopwatch.Start ();
		// Only the BakeTextures call is timed. The ref outputs start null, and the textures it
		// creates are destroyed afterwards.
		ContourDrawable.BakeTextures (string.Empty, (Vector2i)final_size, deriv_tex, baking_size, null, 
			ref canvas_data, ref test, ref canvas_tex, ref deriv_tex2);
		stopwatch.Stop ();

		Destroy (canvas_tex);
		Destroy (deriv_tex2);

		return (int)stopwatch.ElapsedMilliseconds; //in ms
	}

	#endregion

	#region Testing Painting

	void TestPainting ()
	{
		if (PaintingRepeats <= 0)
			return;

		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		// The brush ID is clamped into the range of the preset array.
		brush_preset = cas.BrushPresets [Mathf.Clamp (PaintingBrushID, 0, cas.BrushPresets.Length - 1)];
		dbc = new CanvasBrushPreset.DrawableBrushCollection (brush_preset.textures);
		float size = PaintingBrushSize * ScreenSize * brush_preset.scale;
		int draw_length = (int)(PaintingDrawLength * ScreenSize);

		int tile_count = 0;
		int repeats = Mathf.Max (1, PaintingRepeats);
		int dt = 0;
		int total_dt = 0;

		// warm-up
		dt = TestPainting (cas, size, draw_length, out tile_count);

		for (int i = 0; i < repeats; i++) {
			dt = TestPainting (cas, size, draw_length, out tile_count);
			total_dt += dt;
		}

		dbc.Clear ();
		dbc = null;
		brush_preset = null;

		// This is the average seconds per stroke. For example, 100 ms over 5 repeats gives 0.02.
		float total_dt_per_tile = (total_dt) / (PaintingRepeats * (1000f));
		Debug.Log ("Painting total: " + total_dt );

		// The measured stroke time is divided by the target and floored at 1. For example, 0.05
		// against 0.020 gives 2.5.
		ContourAnalyzisSettings.AutoSpatialResolution = Mathf.Max (1, total_dt_per_tile / PaintingTargetTime);
	}

	CanvasPainter_CPU painter;
	CanvasBrushPreset brush_preset;
	CanvasBrushPreset.DrawableBrushCollection dbc;
	System.Diagnostics.Stopwatch stopwatch;

	/// <summary>
	/// Each run builds a fresh painter, times a horizontal stroke of L pixels along y=0, reports
	/// the tile count, and disposes the painter.
	/// </summary>
	int TestPainting (ContourAnalyzisSettings cas, float size, int L, out int tile_count)
	{
		painter = new CanvasPainter_CPU ();
		painter.BackgroundColor = Color.white;
		painter.TileSize = cas.TileSize;
		painter.Parent = transform;
		painter.CanvasMaterial
			= Beldero.Utils.RuntimeAssets.MarkGC (CanvasPainter.DefaultCanvasMaterial (), true);
		painter.CanvasMaterial.renderQueue = RenderQueue_Painter;

		// The brushes are resized to size in black before the timed section starts.
		dbc.Update (size, Color.black);

		bool first_point = true;
		stopwatch.Reset ();
		stopwatch.Start ();
		painter.Begin ();
		for (int i = 0; i < L; i++) {
			Paint ((Vector2i)new Vector2 (i, 0), first_point);
			first_point = false;
		}
		painter.End ();
		stopwatch.Stop ();
		tile_count = painter.Tiles.Count;

		painter.Dispose ();
		painter = null;

		return (int)stopwatch.ElapsedMilliseconds; //in ms
	}

	Vector2 last_paint_pos = Vector2.zero;
	float paint_length;
	float stroke_length;
	/// <summary>
	/// The first point sets the brush and resets the distance. Later points add up distance, and
	/// once it reaches interval times brush size, they stamp the next brush in the collection.
	/// Between stamps the painter is given a null brush.
	/// </summary>
	void Paint (Vector2i p, bool first_point)
	{
		int x = p.x;
		int y = p.y;
		CanvasPainterBrush brush = dbc.current_brush;

		if (first_point) {
			paint_length = 0f;
			painter.Brush = brush;
		} else {
			var d = (Vector2)(p) - last_paint_pos;

			stroke_length += d.magnitude;
			paint_length += d.magnitude;
			{
				float interval = brush_preset.interval 
          * brush .BrushSize;

				if (paint_length >= interval) {
					paint_length = 0f;
					{
						int id = dbc.current_id;
						int next = 1;
						int range = dbc.brushes.Length;
						if (brush_preset.random)
							next = UnityEngine.Random.Range (1, range);

						dbc.current_id = (id + next) % range;
					}
					painter.Brush = dbc.current_brush;
				} else {
					painter.Brush = null;
				}
			}
		}
		last_paint_pos = (Vector2)p;
		painter.Paint (x, y);
	}
	#endregion

}

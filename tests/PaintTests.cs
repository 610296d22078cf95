/*
 * Tests painting in the drawing scene and its UI, plus several helpers. LoadDrawing registers a
 * scene holding only a camera and the drawing, while OpenDrawing reaches the drawing through the
 * main scene's plate; both fill the drawable and cas fields that Stroke, Pixel and the checks rely
 * on. Stroke turns picture-local points into mouse moves of at most 0.1 unit per frame, and Pixel
 * maps a picture-local point through DrawingZoneFullRect and the painter's tile grid back to the
 * texel shown. Other tests cover the boot benchmark's stored prefs, pixmap resampling, gallery
 * items and rendering, a frame-rate independent fade, brush sound and background buttons.
 */
using System.Linq;
using Beldero.Utils;
using UnityEngine;
using Xunit;

public class PaintTests : EngineTest
{
    /// <summary>
    /// Build index of the registered test scene; other tests use the main scene and the benchmark
    /// at index 1.
    /// </summary>
    const int DrawingScene = 60;

    /// <summary>
    /// Set by LoadDrawing or OpenDrawing; Pixel reads it, so a test must call one of them first.
    /// </summary>
    ContourDrawable drawable;
    ContourAnalyzisSettings cas;

    // The drawing as the Main scene holds it, entered as DrawingUIController.Start does (casGO activated).
    void LoadDrawing()
    {
        // Set before the scene loads, so the drawable reads 4 when it starts.
        ContourAnalyzisSettings.AutoSpatialResolution = 4f; // a slow device as the boot benchmark may find: coarser canvas
        Host.RegisterScene(DrawingScene, "DrawingTest", () =>
        {
            Player.Scenes.MainCamera();
            Player.Scenes.BuildDrawing(new GameObject("CanvasDrawingScene").transform).SetActive(true);
        });
        Host.LoadScene(DrawingScene);
        Host.RunFrames(1);
        // After one frame the drawable and the settings singleton exist and are cached.
        drawable = Object.FindObjectOfType<ContourDrawable>();
        cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
    }

    static Vector2 Screen(Vector2 local)
    {
        var p = Camera.main.WorldToScreenPoint(new Vector3(local.x, local.y, 0f));
        return new Vector2(p.x, p.y);
    }

    // A finger drags through the points (picture-local units), one frame per 0.1 unit.
    static void Stroke(params Vector2[] points)
    {
        // The press happens at the first point and one frame runs before any move, so the stroke
        // begins there.
        Host.MoveMouse(Screen(points[0]));
        Host.MouseDown();
        Host.RunFrames(1);
        for (int i = 1; i < points.Length; i++)
        {
            // Moves per segment are its length divided by 0.1, rounded up; for example 2 units
            // give 20 moves, each at Lerp k/20, the last landing exactly on the next point.
            int n = Mathf.CeilToInt(Vector2.Distance(points[i - 1], points[i]) / 0.1f);
            for (int k = 1; k <= n; k++)
            {
                Host.MoveMouse(Screen(Vector2.Lerp(points[i - 1], points[i], (float)k / n)));
                Host.RunFrames(1);
            }
        }
        // Release and one more frame, so the stroke is finished before the caller reads pixels.
        Host.MouseUp();
        Host.RunFrames(1);
    }

    // The pixel the player sees at a picture-local point: read from the tile texture that covers it.
    Color32 Pixel(Vector2 local)
    {
        var r = drawable.DrawingZoneFullRect;
        // A point becomes a canvas pixel as its fraction of the zone's width or height times the
        // canvas size, truncated toward zero.
        int x = (int)((local.x - r.xMin) / r.width * drawable.CanvasSize.x);
        int y = (int)((local.y - r.yMin) / r.height * drawable.CanvasSize.y);
        // Tiles step by TileSize − 1 pixels; the tile index is pixel / n and the texel is the
        // pixel minus the tile origin tx·n, ty·n. With TileSize 65, n is 64 and pixel 130 falls in
        // tile 2 at texel 2.
        int n = drawable.Painter.TileSize - 1;
        CanvasPainter.TextureTile tile;
        // A point with no tile was never painted and reads as transparent black.
        if (!drawable.Painter.Tiles.TryGetValue(new Vector2i(x / n, y / n), out tile)) return new Color32(0, 0, 0, 0);
        return tile.texture_front_2d.GetPixel(x - tile.tx * n, y - tile.ty * n);
    }

    [Fact]
    public void StrokePaintsTheChosenColourAndTheEraserClearsIt()
    {
        LoadDrawing();
        cas.MarkerColor = new Color32(255, 0, 0, 255);
        cas.MarkerIsEraser = false;
        Stroke(new Vector2(-1f, 0f), new Vector2(1f, 0f));

        var on = Pixel(Vector2.zero);
        Assert.Equal(new Color32(255, 0, 0, 255), on);
        // A point 1.2 above the horizontal stroke stays unpainted, and completeness lies between
        // zero and one half.
        Assert.Equal(0, Pixel(new Vector2(0f, 1.2f)).a);
        Assert.True(drawable.Completeness > 0f && drawable.Completeness < 0.5f);
        // A painted tile's quad samples its texture inset by half a texel at every edge.
        var painted = drawable.Painter.Tiles.Values.ElementAt(0);
        // The inset in UV is 0.5 / size; a tile of size 64 gives 0.0078125 at each edge.
        float half = 0.5f / painted.size;
        var uv = painted.mesh.uv;
        Assert.Equal(half, uv.Min(v => v.x), 5);
        Assert.Equal(1f - half, uv.Max(v => v.x), 5);
        Assert.Equal(half, uv.Min(v => v.y), 5);
        Assert.Equal(1f - half, uv.Max(v => v.y), 5);

        cas.MarkerColor = new Color32(0, 0, 255, 255);
        // A vertical blue stroke over the red one repaints where they cross.
        Stroke(new Vector2(0f, -1f), new Vector2(0f, 1f));
        Assert.Equal(new Color32(0, 0, 255, 255), Pixel(new Vector2(0f, 0.5f)));

        cas.MarkerIsEraser = true;
        Stroke(new Vector2(-1f, 0f), new Vector2(1f, 0f));
        Assert.Equal(0, Pixel(new Vector2(-0.5f, 0f)).a);
        // Erased partial painting is not accepted.
        Assert.False(drawable.IsAccepted);
    }

    [Fact]
    public void ColouringMostOfThePictureIsAcceptedAfterTheDelay()
    {
        LoadDrawing();
        GameObject accepted = null;
        // The delegate is kept in a variable so the finally block removes the same listener it
        // added.
        Callback<GameObject> listener = go => accepted = go;
        Messenger.AddListener(ContourDrawable.EventAccepted, listener);
        try
        {
            // A marker three times larger, with rows 0.4 apart from −1.6 upward, covers most of
            // the picture.
            cas.MarkerScale = 3f;
            for (float y = -1.6f; y <= 1.6f; y += 0.4f)
            {
                Stroke(new Vector2(-1.8f, y), new Vector2(1.8f, y));
            }
            Assert.True(drawable.Completeness >= cas.RequiredCompleteness, "completeness " + drawable.Completeness);
            // Reaching RequiredCompleteness does not accept at once; only after DelayBeforeAccept
            // does the event fire with the drawable's object, and the picture stops being living.
            Assert.False(drawable.IsAccepted);
            Host.RunSeconds(cas.DelayBeforeAccept + 0.1f);
            Assert.True(drawable.IsAccepted);
            Assert.Same(drawable.gameObject, accepted);
            Assert.False(drawable.IsLiving);
        }
        finally
        {
            Messenger.RemoveListener(ContourDrawable.EventAccepted, listener);
        }
    }

    [Fact]
    public void CheatButtonAutoCompletesTheLivingPicture()
    {
        OpenDrawing();
        // Choosing green makes the picture living; the cheat then fills it to completeness 1 and
        // accepts it.
        TapUI("Green");
        Assert.True(drawable.IsLiving);

        TapUI("Cheat");
        Assert.Equal(1f, drawable.Completeness);
        Assert.True(drawable.IsAccepted);
        Assert.Equal(new Color32(0, 255, 0, 255), Pixel(new Vector2(0.7f, -0.9f)));
        // A corner point stays transparent after the cheat while a point inside turns green.
        Assert.Equal(0, Pixel(new Vector2(1.95f, 1.95f)).a);
    }

    [Fact]
    public void HintHandAppearsAndTracesThePathWhenTheChildIdles()
    {
        LoadDrawing();
        var hint = MonoBehaviourSingleton<DrawableHintAnimator>.Instance;
        var hand = hint.GetComponentInChildren<Renderer>();
        Assert.False(hand.enabled);

        // After wait_initial plus one second of idling the hand is shown and moves.
        Host.RunSeconds(hint.wait_initial + 1f);
        Assert.True(hand.enabled);
        var a = hint.transform.position;
        Host.RunSeconds(0.5f);
        var b = hint.transform.position;
        Assert.NotEqual(a, b);
        // the path is a circle of radius 0.3 of the 4-unit picture around its centre
        Assert.InRange(((Vector2)b).magnitude, 0.6f, 1.8f);
    }

    [Fact]
    public void BootBenchmarkStoresItsResultAndTheNextBootReadsIt()
    {
        // Cleared so scene 1's benchmark runs as on a first boot; Main is registered as a bare
        // camera scene for it to load.
        ContourAnalyzisSettings.PerformanceMeasured = false;
        Host.RegisterScene(Player.Scenes.MainScene, "Main", () => Player.Scenes.MainCamera());
        Host.LoadScene(1);
        Host.RunFrames(2);

        Assert.Equal("Main", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // The benchmark stores its mode, ASR and MBR in PlayerPrefs and logs its total.
        Assert.Equal("CPU:RGBA", PlayerPrefs.GetString("PaintingTest:Mode"));
        float asr = PlayerPrefs.GetFloat("PaintingTest:ASR");
        Assert.True(asr >= 1f);
        Assert.True(PlayerPrefs.GetFloat("PaintingTest:MBR") > 0f);
        Assert.Contains(Host.Log, l => l.Contains("Painting total"));

        // next start of the app: statics fresh, prefs kept
        ContourAnalyzisSettings.PerformanceMeasured = false;
        // Resetting to 1 makes the later equality prove that asr came from prefs; no "Painting
        // total" line shows the benchmark did not run again.
        ContourAnalyzisSettings.AutoSpatialResolution = 1f;
        Host.Log.Clear();
        Host.LoadScene(1);
        Host.RunFrames(2);
        Assert.Equal(asr, ContourAnalyzisSettings.AutoSpatialResolution);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Painting total"));
        Assert.Equal("Main", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ResampleToTheSameSizeKeepsEveryValue()
    {
        var pm = new Pixmap<Color32>(3, 3);
        // Distinct values per index make any reordering or blending show as a mismatch.
        pm.Fill((int i) => new Color32((byte)(i * 25 + 3), 7, 200, 255));
        var same = pm.Resampled(3, 3);
        Assert.Equal(pm.pixels, same.pixels);
        // A uniform 4 by 4 of ones halved to 2 by 2 through the accumulator stays 1 within four
        // decimals.
        var half = new Pixmap<float>(4, 4, 1f).Resampled(Accumulator<float>.Create(), 2, 2);
        Assert.All(half.pixels, v => Assert.Equal(1f, v, 4));
    }

    [Fact]
    public void GalleryItemTakesItsPresetAndPlaysItsAnimation()
    {
        var item = new GameObject("Item").AddComponent<GalleryItemController>();
        item.positionB = new Vector3(1f, 2f, 0f);
        item.scaleB = Vector3.one * 1.5f;
        var clip = new AnimationClip { name = "dance" };
        clip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        item.animationInGallery = clip;
        // The same clip is added to the character's Animation under the name "dance", which
        // IsPlaying checks below.
        item.objectForPlay = new GameObject("Character", typeof(Animation));
        item.objectForPlay.GetComponent<Animation>().AddClip(clip, "dance");
        Host.RunFrames(1);

        // SetB moves the item to positionB and scales it by scaleB.
        item.SetB();
        item.PlayAnimation();
        Host.RunFrames(1);
        Assert.Equal(new Vector3(1f, 2f, 0f), item.transform.localPosition);
        Assert.Equal(1.5f, item.transform.localScale.x);
        Assert.True(item.objectForPlay.GetComponent<Animation>().IsPlaying("dance"));
    }

    [Fact]
    public void TransparentFadeLastsItsFramesAtAnyFrameRate()
    {
        var go = new GameObject("Fader", typeof(MeshRenderer));
        go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent")) { color = Color.white };
        var effect = go.AddComponent<MgTransparentEffect>();
        // Speed 2 halves the fade: 60 frames at 60 fps become half a second.
        effect.speed = 2f;
        var clip = new AnimationClip { name = "FadeOut" };
        clip.SetCurve("", typeof(Transform), "localScale.x", AnimationCurve.Linear(0f, 1f, 1f, 1f));
        // 60 frames at 60 fps, twice as fast: half a second
        clip.AddEvent(new AnimationEvent { time = 0f, functionName = "TransparentEffect", stringParameter = "Fader", floatParameter = 0f, intParameter = 60 });
        Player.Scenes.AddAnimation(go, clip);
        go.AddComponent<Beldero.Anim.BnAnimEventDecorator>();
        Host.RunFrames(1);

        go.GetComponent<Animation>().Play("FadeOut");
        // Steps are 1/120 second: at 0.25 s the alpha is near one half, and by 0.55 s it is zero.
        Host.RunSeconds(0.25f, 1f / 120f);
        Assert.InRange(go.GetComponent<MeshRenderer>().material.color.a, 0.4f, 0.6f);
        Host.RunSeconds(0.3f, 1f / 120f);
        Assert.Equal(0f, go.GetComponent<MeshRenderer>().material.color.a);
    }

    [Fact]
    public void GalleryRendersAnItemToAFlatTexturedQuad()
    {
        var item = new GameObject("Bear", typeof(MeshFilter), typeof(MeshRenderer)).AddComponent<GalleryItemController>();
        // A 60 by 40 sprite mesh; the render texture and the quad take that size.
        item.GetComponent<MeshFilter>().sharedMesh = MeshUtils.SpriteMesh(new Rect(-30f, -20f, 60f, 40f));
        var gallery = new GameObject("Gallery").AddComponent<GalleryRenderController>();
        Host.RunFrames(1);

        var quad = gallery.StartRendering(item);
        Host.RunSeconds(0.1f);

        // After rendering the item is hidden and no rCam_Bear object remains.
        Assert.False(item.gameObject.activeSelf);
        var mat = quad.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal("BelderoUber/RGBA/TC/Blend: Alpha", mat.shader.name);
        Assert.Equal(60, mat.mainTexture.width);
        Assert.Equal(40, mat.mainTexture.height);
        Assert.Equal(new Vector3(60f, 40f, 0f), quad.GetComponent<MeshFilter>().sharedMesh.bounds.size);
        Assert.Null(GameObject.Find("rCam_Bear"));
    }

    // The drawing mode of the Main scene, opened from its gallery plate as the child reaches it.
    void OpenDrawing()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        // Forty frames let the main scene start before the plate is tapped.
        Host.RunFrames(40);
        Tap(Camera.main, GameObject.Find("Plate_LISA"));
        Host.RunSeconds(0.6f); // the camera flies to the picture
        drawable = Object.FindObjectOfType<ContourDrawable>();
        cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
    }

    static void TapUI(string name)
    {
        // UI buttons are hit through the UI camera, not the main one.
        Tap(UICamera, GameObject.Find(name));
    }

    [Fact]
    public void ColourRandomAndEraserTapsChooseWhatTheNextStrokePaints()
    {
        OpenDrawing();
        TapUI("Red");
        Stroke(new Vector2(-1f, 0f), new Vector2(1f, 0f));
        Assert.Equal(new Color32(255, 0, 0, 255), Pixel(Vector2.zero));

        TapUI("Random");
        Stroke(new Vector2(0f, -1f), new Vector2(0f, 1f));
        // The Active button shows the colour Random picked; the stroke used it and it is one of
        // forRandomSelect's colours.
        var shown = (Color32)GameObject.Find("Active").GetComponentInChildren<DrawingButton>().color;
        Assert.Equal(shown, Pixel(new Vector2(0f, 0.5f)));
        Assert.Contains(MonoBehaviourSingleton<DrawingUIController>.Instance.forRandomSelect, b => shown.Equals((Color32)b.GetComponent<DrawingButton>().color));

        TapUI("Eraser");
        Stroke(new Vector2(-1f, 0f), new Vector2(1f, 0f));
        Assert.Equal(0, Pixel(new Vector2(-0.5f, 0f)).a);
    }

    [Fact]
    public void ArrowsWalkTheDrawingStepsAndLookEnabledOnlyWhenTheyCanGo()
    {
        OpenDrawing();
        var next = GameObject.Find("NextStep");
        var prev = GameObject.Find("PrevStep");
        var finished = GameObject.Find("DrawingMode").FindChild("Finished");
        // At the first step Prev shows its do_button instead of an arrow and its collider is off.
        Assert.True(next.FindChild("Arrow").activeInHierarchy);
        Assert.True(prev.FindChild("do_button").activeSelf);
        Assert.False(prev.FindChild("Arrow").activeInHierarchy);
        Assert.False(prev.GetComponent<BoxCollider2D>().enabled);

        TapUI("NextStep");
        // Next hides the drawable and shows Finished, and Prev gains its arrow and collider.
        Assert.False(drawable.gameObject.activeSelf);
        Assert.True(finished.activeSelf);
        Assert.True(prev.FindChild("Arrow").activeInHierarchy);
        Assert.False(prev.FindChild("do_button").activeSelf);
        Assert.True(prev.GetComponent<BoxCollider2D>().enabled);

        TapUI("PrevStep");
        Assert.True(drawable.gameObject.activeSelf);
        Assert.False(finished.activeSelf);
        Assert.False(prev.GetComponent<BoxCollider2D>().enabled);

        // next on the last step ends the drawing: no arrow can go on
        TapUI("NextStep");
        // The second Next from the last step ends the drawing: Next's collider is off and its
        // do_button shows.
        TapUI("NextStep");
        Assert.False(next.GetComponent<BoxCollider2D>().enabled);
        Assert.True(next.FindChild("do_button").activeSelf);
    }

    [Fact]
    public void HomeFadesOutToTheGalleryAndItsMusic()
    {
        OpenDrawing();
        var music = GameObject.Find("_fvtAuto_audioFon").GetComponent<AudioSource>();
        Assert.Equal("drawing", music.clip.name);
        TapUI("HomeDraw");
        // The GUI colour's alpha rises as the fade covers the screen; it is checked mid-fade while
        // HomeDraw still exists.
        float before = GUI.color.a;
        Host.RunSeconds(0.5f);
        Assert.True(GUI.color.a > before + 0.2f, "fade " + before + " -> " + GUI.color.a);
        Assert.NotNull(GameObject.Find("HomeDraw"));

        Host.RunSeconds(0.7f);
        // After 1.2 seconds scene 2 is active with its start screen, and the music has switched to
        // fon and is playing.
        Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(GameObject.Find("StartScreen"));
        Assert.Equal("fon", music.clip.name);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void TappingTheRandomlyChosenColourAfterTheEraserPaintsAgain()
    {
        OpenDrawing();
        TapUI("Random");
        // The chosen button is the one whose colour equals the current marker colour.
        var chosen = MonoBehaviourSingleton<DrawingUIController>.Instance.forRandomSelect
            .First(b => cas.MarkerColor.Equals((Color32)b.GetComponent<DrawingButton>().color));
        TapUI("Eraser");
        // Tapping that button after the eraser paints with its colour again, fully opaque.
        TapUI(chosen.name);
        Stroke(new Vector2(-1f, 0f), new Vector2(1f, 0f));
        Assert.Equal(cas.MarkerColor, Pixel(Vector2.zero));
        Assert.Equal(255, Pixel(Vector2.zero).a);
    }

    [Fact]
    public void NextStepInRandomModeBringsANewRandomColour()
    {
        OpenDrawing();
        TapUI("Random");
        var first = cas.MarkerColor;
        TapUI("NextStep");
        // NextStep in random mode picks a different colour and shows it on the Active button.
        Assert.NotEqual(first, cas.MarkerColor);
        Assert.Equal(cas.MarkerColor, (Color32)GameObject.Find("Active").GetComponentInChildren<DrawingButton>().color);
    }
    [Fact]
    public void TheDrawingsEndBringsARandomColour()
    {
        OpenDrawing();
        TapUI("Eraser");
        TapUI("NextStep");
        TapUI("NextStep");
        // Ending the drawing switches the eraser off and shows the marker colour on the Active
        // button.
        Assert.False(cas.MarkerIsEraser);
        var shown = GameObject.Find("Active").GetComponentInChildren<DrawingButton>();
        Assert.Equal(cas.MarkerColor, (Color32)shown.color);
    }

    [Fact]
    public void PaintNoiseFollowsTheFingerAndDiesAwayWhenItLifts()
    {
        LoadDrawing();
        var clip = AudioClip.Create("paint", 44100, 1, 44100, false);
        // A one-second mono clip at 44100 Hz becomes the first preset's paint sound, so
        // Audio.FindSound can find the source playing it.
        cas.BrushPresets[0].paintSound = clip;
        Host.MoveMouse(Screen(new Vector2(-1f, 0f)));
        Host.MouseDown();
        // Ten moves of 0.2 units with the finger down raise the volume above 0.5; twenty frames
        // after lifting it is below 0.01.
        for (int i = 1; i <= 10; i++)
        {
            Host.MoveMouse(Screen(new Vector2(-1f + 0.2f * i, 0f)));
            Host.RunFrames(1);
        }
        var sound = Audio.FindSound(clip);
        Assert.True(sound.volume > 0.5f, "volume " + sound.volume);
        Host.MouseUp();
        Host.RunFrames(20);
        Assert.True(sound.volume < 0.01f, "volume " + sound.volume);
    }
    [Fact]
    public void BackgroundButtonsShowTheirBackgroundsAndHideTheOtherButtons()
    {
        Player.Scenes.MainCamera();
        var a = new GameObject("BgA", typeof(BoxCollider2D));
        var b = new GameObject("BgB", typeof(BoxCollider2D));
        a.transform.position = new Vector3(-2f, 0f, 0f);
        b.transform.position = new Vector3(2f, 0f, 0f);
        var bgA = new[] { new GameObject("SeaA"), new GameObject("SkyA") };
        var bgB = new[] { new GameObject("SeaB") };
        // Both buttons get the same button references and counts; only their bg arrays differ.
        foreach (var (go, bg) in new[] { (a, bgA), (b, bgB) })
        {
            foreach (var g in bg) g.SetActive(false);
            var c = go.AddComponent<ChangeBG>();
            c.bg = bg;
            c.butBg = a;
            c.butBg2 = b;
            c.countBG = bgA.Length;
            c.countBG2 = bgB.Length;
        }
        // The InputMT instance is checked before the first frame and any tap.
        Assert.NotNull(InputMT.Instance);
        Host.RunFrames(1);

        Tap(Camera.main, a);
        Host.RunSeconds(1.5f);
        Assert.True(bgA[0].activeSelf);
        // After 1.5 seconds the tapped button's backgrounds show and it is scaled to 0.7.
        Assert.Equal(0.7f, a.transform.localScale.x, 3);

        Tap(Camera.main, b);
        Host.RunSeconds(1f);
        // Tapping the other button hides the first one's backgrounds and shows its own.
        Assert.False(bgA[0].activeSelf);
        Assert.True(bgB[0].activeSelf);
    }
}

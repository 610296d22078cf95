using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    // The colouring pieces: the painting benchmark of the logo scene and the drawing set-up of the Main scene.
    public static partial class Scenes
    {
        // Scene 1: the settings the benchmark paints with and the benchmark, which loads its levelLoad.
        public static PaintingPerformanceTest BuildPaintingBenchmark()
        {
            new GameObject("ContourAnalyzisSettings").AddComponent<ContourAnalyzisSettings>();
            var test = new GameObject("PaintingPerformanceTest").AddComponent<PaintingPerformanceTest>();
            test.PaintingRepeats = 2;
            test.PaintingBrushSize = 0.05f;
            test.PaintingDrawLength = 0.5f;
            test.BakingSize = new Vector2(256, 256);
            test.TestOncePerInstall = true;
            return test;
        }

        // The drawing: the inactive settings holder (DrawingUIController.casGO, activated on entry), a picture
        // to colour with its line art and hint paths, and the hint hand. Returns the settings holder.
        public static GameObject BuildDrawing(Transform parent)
        {
            var casGO = new GameObject("ContourAnalyzisSettings");
            casGO.SetActive(false);
            casGO.transform.SetParent(parent, false);
            var cas = casGO.AddComponent<ContourAnalyzisSettings>();
            cas.TileSize = 32;
            cas.DelayBeforeAccept = 0.5f;
            cas.BrushPresets = new[] { new CanvasBrushPreset { name = "marker", interval = 0.25f, random = false,
                paintSound = Resources.Load<AudioClip>("Sounds/paint"), eraseSound = Resources.Load<AudioClip>("Sounds/erase") } };

            var picture = new GameObject("Picture", typeof(MeshRenderer));
            picture.transform.SetParent(parent, false);
            var drawable = picture.AddComponent<ContourDrawable>();
            drawable.LineArt = RingLineArt(64);
            drawable.DrawingZoneFullRect = new Rect(-2f, -2f, 4f, 4f);
            // The picture's board over its zone: what the scenario's focuson frames.
            picture.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-2f, -2f), new Vector3(2f, -2f), new Vector3(-2f, 2f), new Vector3(2f, 2f) }, triangles = new[] { 0, 2, 1, 2, 3, 1 } };
            var path = new PaintPath { looped = true };
            for (int i = 0; i < 8; i++)
            {
                float a = i * Mathf.PI / 4f;
                path.Points.Add(new Vector2(0.5f + 0.3f * Mathf.Cos(a), 0.5f + 0.3f * Mathf.Sin(a)));
            }
            drawable.deriv_info.Metadata.PaintPaths.Add(path);

            var hand = new GameObject("HintHand");
            hand.transform.SetParent(parent, false);
            var hint = hand.AddComponent<DrawableHintAnimator>();
            hint.wait_initial = 3f;
            var handSprite = new GameObject("Hand", typeof(MeshRenderer));
            handSprite.transform.SetParent(hand.transform, false);
            handSprite.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
            return casGO;
        }

        const string Obj0 = "\u0003&object=0\u0002", Obj1 = "\u0003&object=1\u0002";

        static DrawingButton DrawBtn(GameObject parent, string name, ButtonType type, Vector3 pos, Color color = default(Color))
        {
            var go = Child(parent, name, Vector3.Scale(pos, ScreenToDesign)); // placed on the 10-unit screen
            go.AddComponent<BoxCollider2D>().size = ScreenToDesign;
            BlankSprite(go, ScreenToDesign.x); // blank art of its size
            var btn = go.AddComponent<DrawingButton>();
            btn.btnType = type;
            btn.color = color;
            btn.animGo = go;
            btn.animAfterTap = AddAnimation(go, Clip("Select", 0.3f)).clip;
            return btn;
        }

        // The drawing mode's UI (DrawingUIController under the UI camera): colour buttons, the random-colour
        // wheel (its chosen colour under "Active", one "Segments" child per colour), the eraser, the step arrows
        // (on look "do_redo_button", off look "do_button"), home and cheat; the picture, and a two-step scenario
        // on each drawing plate: step 1 shows the picture to colour, step 2 the finished one.
        static void BuildDrawingUI(GameObject drawing)
        {
            ModeOverlay();
            var ui = Child(drawing, "DrawingUI");
            var c = ui.AddComponent<DrawingUIController>();
            var colours = new[] { ("Red", Color.red), ("Yellow", new Color(1f, 1f, 0f)), ("Green", Color.green), ("Blue", Color.blue) };
            var random = DrawBtn(ui, "Random", ButtonType.random, new Vector3(4.5f, -4.2f, 0f)).gameObject;
            Child(random, "Active");
            var segments = Child(random, "Segments");
            for (int i = 0; i < colours.Length; i++)
            {
                c.forRandomSelect.Add(DrawBtn(ui, colours[i].Item1, ButtonType.color, new Vector3(-1.5f + i, -4.2f, 0f), colours[i].Item2).gameObject);
                Child(segments, colours[i].Item1, new Vector3(0f, 0f, -1f));
            }
            c.randomBtn = random;
            c.eraser = DrawBtn(ui, "Eraser", ButtonType.eraser, new Vector3(-4.5f, -4.2f, 0f)).gameObject;
            c.eraser.GetComponent<Animation>().AddClip(Clip("Eraser_act", 0.3f), "Eraser_act");
            c.nextBtn = DrawBtn(ui, "NextStep", ButtonType.next, new Vector3(5.5f, 0f, 0f)).gameObject;
            c.prevBtn = DrawBtn(ui, "PrevStep", ButtonType.prev, new Vector3(-5.5f, 0f, 0f)).gameObject;
            foreach (var arrow in new[] { c.nextBtn, c.prevBtn })
            {
                Child(Child(arrow, "do_redo_button"), "Arrow");
                Child(arrow, "do_button");
            }
            c.home = DrawBtn(ui, "HomeDraw", ButtonType.home, new Vector3(-5.5f, 4f, 0f)).gameObject;
            var cheat = DrawBtn(ui, "Cheat", ButtonType.cheat, new Vector3(5.5f, 4f, 0f)).gameObject;
            // SuperCam2's flights frame the picture clear of the button rows along each edge, as the UI camera shows them.
            var superCam = Camera.main.GetComponent<SuperCam2>();
            superCam.uiCam = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
            superCam.objectsBannerDown.AddRange(new List<GameObject>(c.forRandomSelect) { random, c.eraser });
            superCam.objectsBannerLeft.Add(c.prevBtn);
            superCam.objectsBannerRight.Add(c.nextBtn);
            superCam.objectsBannerUp.AddRange(new[] { c.home, cheat });
            c.drawingSound = AudioClip.Create("drawing", 44100 * 8, 1, 44100, false);
            c.casGO = BuildDrawing(Child(drawing, "CanvasDrawingScene").transform);
            var picture = c.casGO.transform.parent.Find("Picture").gameObject;
            FrameAnim(picture);
            var finished = Child(drawing, "Finished");
            finished.SetActive(false);
            foreach (Transform scenario in drawing.transform)
            {
                if (scenario.name.StartsWith("Scenario_"))
                {
                    var player = scenario.gameObject.AddComponent<ScenarioPlayer>();
                    player.source_code = new TextWithFields { objects = new Object[] { picture, finished },
                        lines = new[] { "thread focus", "\t" + Obj0 + "focuson 0.5 0.9", "draw", "\tstep 1", "\t\t" + Obj0 + "show", "\t\t" + Obj0 + "play Picture-frames 1 nowait", "\t\t" + Obj1 + "hide",
                            "\tstep 2", "\t\t" + Obj0 + "hide", "\t\t" + Obj1 + "show", "end" } };
                }
            }
        }

        // Line art of a round picture: clear inside the circle (the zone to colour), a dark ring, white around.
        static Texture2D RingLineArt(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var pixels = new Color32[size * size];
            float c = (size - 1) * 0.5f, r = size * 0.45f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x, y), new Vector2(c, c));
                    pixels[x + y * size] = d < r - 2f ? new Color32(255, 255, 255, 0) : d < r ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
                }
            }
            tex.SetPixels32(pixels);
            tex.Apply();
            return tex;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    // The colouring pieces: the painting benchmark of the logo scene and the drawing set-up of the Main scene.
    public static partial class Scenes
    {
        // Scene 0 part: the settings the benchmark paints with and the benchmark, which loads scene 1.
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
            cas.BrushPresets = new[] { new CanvasBrushPreset { name = "marker", interval = 0.25f, random = false } };

            var picture = new GameObject("Picture", typeof(MeshRenderer));
            picture.transform.SetParent(parent, false);
            var drawable = picture.AddComponent<ContourDrawable>();
            drawable.LineArt = RingLineArt(64);
            drawable.DrawingZoneFullRect = new Rect(-2f, -2f, 4f, 4f);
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

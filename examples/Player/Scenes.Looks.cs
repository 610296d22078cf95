using Beldero.Utils;
using UnityEngine;

namespace Player
{
    // The Main scene's graphics helpers, blank art: the scene light, the main camera's screenshotter, the gallery
    // plates' rounded backs and tinted bubbles, the dance screen's glow and its dancers' shadows on the backdrop.
    public static partial class Scenes
    {
        static void AddLooks(GameObject start, GameObject dance)
        {
            var light = new GameObject("Point Light").AddComponent<Light>(); // lights the BelderoUber shaders
            light.type = LightType.Point;
            light.range = 10f;
            light.transform.position = new Vector3(0f, 3f, -5f);
            light.gameObject.AddComponent<BelderoUberLight>();
            Camera.main.gameObject.AddComponent<Screenshotter>().flash_sound = AudioClip.Create("flash", 4410, 1, 44100, false);
            foreach (Transform plate in start.transform.Find("Gallery/ScrollView/Plates"))
            {
                PlateLook(plate);
            }
            var glow = Child(dance, "Glow").AddComponent<Glow2DObject>(); // over the whole screen
            glow.GlowShader = Shader.Find("Glow2D/Glow");
            glow.BlurShader = Shader.Find("Glow2D/Blur");
            glow.AccumShader = Shader.Find("Glow2D/Accum");
            var backdrop = Child(dance, "Backdrop", new Vector3(0f, 0f, 1f)).AddComponent<Shadow2DPlane>();
            foreach (Transform scenario in dance.transform)
            {
                var dancer = scenario.name.StartsWith("Scenario_") ? scenario.Find(scenario.name.Substring(9)) : null;
                if (dancer != null)
                {
                    dancer.gameObject.AddComponent<MeshRenderer>();
                    dancer.gameObject.AddComponent<MeshFilter>().sharedMesh = MeshUtils.SpriteMesh(new Rect(-1f, -1f, 2f, 2f));
                    var caster = dancer.gameObject.AddComponent<Shadow2DCaster>();
                    caster.ShadowPlane = backdrop;
                    caster.DistanceToPlane = 0.5f;
                }
            }
        }

        // A plate's rounded back (its tap area stays the plate's), and its bubbles tinted through their vertex colours:
        // they fade out as they burst and show again when they float anew.
        static void PlateLook(Transform plate)
        {
            var go = Child(plate.gameObject, "Back", new Vector3(0f, 0f, 0.5f));
            go.SetActive(false); // wakes with its fields set
            var back = go.AddComponent<RoundRectMesh>();
            back.size = new Vector2(2.5f, 2.5f);
            back.raycastTarget = false;
            back.roundRect = new RoundRect { radius = 0.4f, blur = 0.05f };
            go.SetActive(true);
            var bubbles = plate.Find("Unit/Bubbles").gameObject;
            bubbles.AddComponent<MeshRenderer>();
            bubbles.AddComponent<MeshFilter>().sharedMesh = MeshUtils.SpriteMesh(new Rect(-1f, -1f, 2f, 2f));
            bubbles.AddComponent<SetVertexColor>().color = new Color(0.6f, 0.8f, 1f);
            var anim = bubbles.GetComponent<Animation>();
            anim["Bubbles-explosion"].clip.SetCurve("", typeof(SetVertexColor), "color.a", AnimationCurve.Linear(0f, 1f, 0.5f, 0f));
            anim["anim-Bubbles"].clip.SetCurve("", typeof(SetVertexColor), "color.a", AnimationCurve.Linear(0f, 1f, 2f, 1f));
        }
    }
}

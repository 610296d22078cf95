using UnityEngine;

namespace Player
{
    // The dance mode's UI (DanceUIController): eight dance buttons (NB/AB children, pulse clip), the radio
    // (three children before the helper hands), home, the tutorial hands, the UI camera and the fade overlay; and the
    // pipes puzzle (scene 4).
    public static partial class Scenes
    {
        static DanceButton DanceBtn(GameObject parent, string name, DanceButtonType type, Vector3 pos)
        {
            var go = Child(parent, name, Vector3.Scale(pos, ScreenToDesign)); // placed on the 10-unit screen
            go.AddComponent<BoxCollider2D>().size = ScreenToDesign;
            var btn = go.AddComponent<DanceButton>();
            btn.btnType = type;
            return btn;
        }

        // The modes' overlay camera (tag "UICamera") and the fade overlay, made by the first mode that needs them.
        static void ModeOverlay()
        {
            if (GameObject.FindGameObjectWithTag("UICamera") == null)
            {
                var uiCam = new GameObject("UICamera", typeof(Camera));
                uiCam.tag = "UICamera";
                uiCam.transform.position = new Vector3(0f, 0f, -10f);
                uiCam.GetComponent<Camera>().orthographic = true;
                uiCam.AddComponent<CameraSizeToUIView>(); // the 768-unit design
                uiCam.GetComponent<Camera>().depth = 10f;
                uiCam.GetComponent<Camera>().clearFlags = CameraClearFlags.Depth; // an overlay: what it misses is looked for below it
                uiCam.GetComponent<Camera>().cullingMask = 1 << UILayer; // the UI only: the scene below is the main camera's
            }
            if (Object.FindObjectOfType<Fading>() == null)
            {
                new GameObject("Fading").AddComponent<Fading>();
            }
        }

        // The radio's MelodyButton (on the press: the radio's collider is off until the next melody is in): a tap slides
        // its dot out, on to the next of three places and back in.
        static void MelodyDot(GameObject radio, GameObject dot)
        {
            AddAnimation(dot, Clip("Dot_out", 0.3f), Clip("Dot_in", 0.3f));
            var melody = radio.AddComponent<MelodyButton>();
            melody.widgetSettings = PlainWidget(radio);
            melody.widgetSettings.useMouseDown = true;
            melody.dot = dot;
        }

        static void BuildDanceUI(GameObject dance, Caltavel_Buttons_Anim buttonsAnim)
        {
            ModeOverlay();
            Host.RegisterResource("Animation/Dance", Clip("Dance", 1f, 0.3f));
            foreach (var song in new[] { "dance1", "dance2" })
            {
                var clip = AudioClip.Create(song, 44100 * 12, 1, 44100, false);
                Host.RegisterResource("Sounds/" + song, clip);
            }
            var ui = Child(dance, "DanceUI");
            var areas = new[] { Child(ui, "AreaL"), Child(ui, "AreaR") }; // the left and right hand's buttons
            var buttons = new GameObject[8];
            var anims = new Animation[8];
            for (int i = 0; i < 8; i++)
            {
                var btn = DanceBtn(areas[i / 4], "B_" + (i + 1) + "A", DanceButtonType.B_1A + i, new Vector3(-5.25f + 1.5f * i, -4f, 0f));
                Child(btn.gameObject, "NB");
                Child(btn.gameObject, "AB").SetActive(false);
                btn.gameObject.AddComponent<CircleCollider2D>().radius = ScreenToDesign.x / 2f;
                anims[i] = AddAnimation(btn.gameObject, Clip("Button-dance", 1f, 0.1f));
                buttons[i] = btn.gameObject;
            }
            var radio = DanceBtn(ui, "Radio", DanceButtonType.radio, new Vector3(5f, 3.5f, 0f)).gameObject;
            Child(radio, "Body");
            MelodyDot(radio, Child(radio, "Dot", new Vector3(-60f, 0f, 0f)));
            Child(radio, "Light");
            var home = DanceBtn(ui, "Home", DanceButtonType.home, new Vector3(-5.5f, 4f, 0f)).gameObject;
            buttonsAnim._buttons = anims;
            buttonsAnim._animInfo = (Caltavel_Info.AnimInfo)Beat("Button-dance");
            buttonsAnim._animInfoRadio = (Caltavel_Info.AnimInfo)Beat("Radio-dance");
            buttonsAnim.radio = AddAnimation(radio, Clip("Radio-dance", 1f, 0.1f));
            var hands = ui.AddComponent<DanceHandHelper>();
            hands.showHandHelper_L = Clip("ShowHand-L", 1f);
            hands.showHandHelper_R = Clip("ShowHand-R", 1f);
            hands.showHandHelper_Radio = Clip("ShowHand-Radio", 1f);
            hands.handHelper = Host.CreatePrefab("HandHelper");
            AddAnimation(hands.handHelper, hands.showHandHelper_L, hands.showHandHelper_R, hands.showHandHelper_Radio);
            hands.touchHelper = Host.CreatePrefab("TouchHelper");
            AddAnimation(hands.touchHelper, Clip("Touch", 0.5f));
            hands.buttonBounce = Clip("Button-bounce", 0.5f);
            hands.radioBounce = Clip("Radio-bounce", 0.5f);
            Host.RegisterResource("Animation/Button-bounce", hands.buttonBounce);
            Host.RegisterResource("Animation/Radio-bounce", hands.radioBounce);
            var controller = ui.AddComponent<DanceUIController>();
            controller.buttons = buttons;
            controller.radio = radio;
            controller.home = home;
            controller.buttonsAnim = buttonsAnim;
            OnUILayer(ui); // seen by the modes' UI camera
        }

        // The full-version offer, and scene 4, the pipes puzzle (in screen points: the camera shows 1280x720 units): a pipe whose water the child
        // drags from its open end into a balloon, which then fills by itself and passes the water on through the exit
        // pipe; a flower blooms (clip and sound) when the water is through. "0 <" makes the first pipe a manual segment.
        public static void RegisterDance()
        {
            Host.RegisterScene(4, "Pipes", BuildPipes); // 3 is the banner scene
            // The full-version offer GFVController opens when purchases are off: its close button at the top right.
            var offer = Host.CreatePrefab("GetFullVersionUIView");
            offer.transform.localPosition = new Vector3(0f, 0f, -1f);
            Button<GFVCloseView>(offer, "Close", new Vector3(4f, 2f, 0f), Vector3.one).widgetSettings.parentalGate = false;
            OnUILayer(offer); // seen and tapped through the UI camera, over the touch wall
            Host.RegisterResource("UI/GetFullVersionUIView_en", offer);
            Host.RegisterResource("UI/GetFullVersionUIView_ru", offer);
        }

        static Pipe.PipeEnd PipeEnd(GameObject pipe, int id, Vector3 pos, float size)
        {
            return new Pipe.PipeEnd { id = id, tfm = Child(pipe, "_end" + id, pos).transform, dropSize = size, inflation = 1f };
        }

        // A straight pipe from a to b, 40 wide: 9 rows of 7 vertices across it, a bone transform at each end.
        static Pipe PipeMesh(GameObject root, string name, Vector2 a, Vector2 b, Material material)
        {
            var go = Child(root, name);
            var vertices = new Vector3[63];
            var uv = new Vector2[63];
            var across = new Vector2(a.y - b.y, b.x - a.x).normalized * 40f;
            for (int k = 0; k < 63; k++)
            {
                vertices[k] = Vector2.Lerp(a, b, k / 7 / 8f) + across * (k % 7 / 6f - 0.5f);
                uv[k] = new Vector2(k / 7 / 8f, k % 7 / 6f);
            }
            var skin = go.AddComponent<SkinnedMeshRenderer>();
            skin.sharedMesh = new Mesh { vertices = vertices, uv = uv };
            skin.sharedMaterial = material;
            var pipe = go.AddComponent<Pipe>();
            pipe.end0 = PipeEnd(go, 0, a, 40f);
            pipe.end1 = PipeEnd(go, 1, b, 40f);
            return pipe;
        }

        // A puzzle on root (names starting with prefix, y its height): the pipe the child drags the water along, the
        // balloon, the exit pipe and the flower whose direct listener blooms when the water is through.
        static PipeSystem PipePuzzle(GameObject root, string prefix, float y, Material material)
        {
            var system = root.AddComponent<PipeSystem>();
            system.WaterTexPath = "Pipes/Water";
            system.WaterMaterial = material;
            system.ProgressEventsInfo = new[] { "0 <", "900 <out_" + prefix + "Flower" };

            var pipe = PipeMesh(root, prefix + "Pipe", new Vector2(-500f, y), new Vector2(-100f, y + 100f), material);
            var balloon = Child(root, prefix + "Balloon", new Vector3(0f, y + 100f, 0f));
            var b = balloon.AddComponent<Pipe>();
            b.isBallon = true;
            b.drops_data = new[] { new Vector3(-50f, 0f, 40f), new Vector3(0f, 0f, 80f), new Vector3(50f, 0f, 40f) };
            var exit = PipeMesh(root, prefix + "Exit", new Vector2(100f, y + 100f), new Vector2(500f, y + 100f), material);
            b.end0 = new Pipe.PipeEnd { id = 0, pipe = pipe, side = 1 };
            b.end1 = new Pipe.PipeEnd { id = 1, pipe = exit, side = 0 };
            pipe.end1.pipe = exit.end0.pipe = b;
            exit.end0.side = 1;
            system.StartingPipe = pipe;

            var flower = Child(root, prefix + "Flower", new Vector3(300f, y + 100f, 0f));
            var bloom = Clip("Flower-bloom", 1f, 0.5f);
            AddAnimation(flower, bloom);
            var listener = flower.AddComponent<PipeSystemAnimListener>();
            listener.isDirectlyListner = true;
            listener.foneAnim[PipeSystemFlowListener.FlowDirection.Forward] = new AnimClipItemData
            {
                animClip = bloom, animSource = flower, audioClip = AudioClip.Create("Flower-bloom", 44100, 1, 44100, false)
            };
            return system;
        }

        static void BuildPipes()
        {
            MainCamera(360f);
            var material = new Material(Shader.Find("Unlit/Color"));
            for (int i = 0; i < 2; i++)
            {
                Host.RegisterResource("Pipes/Water/frame" + i, new Texture2D(4, 4));
            }
            var root = new GameObject("Pipes");
            root.SetActive(false); // Awake once the pipes are linked, as in the scene file
            PipePuzzle(root, "", 0f, material);
            // The next puzzle, the same below, waits switched off until the water is through: its sub-listener switches
            // it on.
            var next = Child(root, "NextPipes");
            PipePuzzle(next, "Next", -300f, material).enabled = false;
            next.AddComponent<PipeSystemSubListener>();
            root.SetActive(true);
        }
    }
}

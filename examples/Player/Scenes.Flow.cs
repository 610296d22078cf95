using System;
using System.Reflection;
using UnityEngine;

namespace Player
{
    // Scene 2 ("Main"): cameras, the start screen (a dancing character per gallery plate) and the modes a plate
    // opens, as the main scene file would hold them; scene 5, the character viewer.
    public static partial class Scenes
    {
        public static readonly string[] Characters = { "LISA", "LOSHADKA", "OBEZJAN", "SLON" };
        public const string LockedProduct = "full_version";
        public const int MainScene = 2; // the scene both Home paths load

        public static void RegisterFlow()
        {
            Host.RegisterScene(MainScene, "Main", BuildMain);
        }

        // A legacy clip that bobs the object's scale: its length is the last key's time.
        public static AnimationClip Clip(string name, float length, float amplitude = 0.2f)
        {
            var clip = new AnimationClip { name = name };
            clip.SetCurve("", typeof(Transform), "localScale.y",
                new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(length * 0.5f, 1f + amplitude), new Keyframe(length, 1f)));
            return clip;
        }

        public static Animation AddAnimation(GameObject go, params AnimationClip[] clips)
        {
            var anim = go.AddComponent<Animation>();
            foreach (var clip in clips)
            {
                anim.AddClip(clip, clip.name);
            }
            anim.clip = clips[0];
            anim.playAutomatically = false;
            return anim;
        }

        static GameObject Child(GameObject parent, string name, Vector3 localPos = default(Vector3))
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPos;
            return go;
        }

        // A script the scene names, added only when its class is in the build (Unity warns of a missing
        // script the same way), with its serialized fields.
        public static Component Script(GameObject go, string type, params (string, object)[] fields)
        {
            var t = typeof(GameController).Assembly.GetType(type);
            if (t == null)
            {
                Debug.LogWarning("The referenced script (" + type + ") on '" + go.name + "' is missing!");
                return null;
            }
            var c = go.AddComponent(t);
            Fill(c, fields);
            return c;
        }

        static object Fill(object target, (string, object)[] fields)
        {
            foreach (var f in fields)
            {
                target.GetType().GetField(f.Item1, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, f.Item2);
            }
            return target;
        }

        // Caltavel_Info's nested serialized classes (AnimInfo, SoundInfo), when the class is in the build.
        static object Data(string type, params (string, object)[] fields)
        {
            var t = typeof(GameController).Assembly.GetType("Caltavel_Info+" + type);
            return t == null ? null : Fill(Activator.CreateInstance(t), fields);
        }

        static object Beat(string animName)
        {
            return Data("AnimInfo", ("animName", animName));
        }

        // The background music prefab MyAudioModeButton instantiates once as "_fvtAuto_audioFon".
        static void RegisterMusic(string path)
        {
            var music = Host.CreatePrefab("audioFon");
            var source = music.AddComponent<AudioSource>();
            source.clip = AudioClip.Create("fon", 44100 * 12, 1, 44100, false);
            source.loop = true;
            music.AddComponent<RestartFonAudio>().foneAudioLevel = MainScene; // pauses outside the Main scene
            Host.RegisterResource(path, music);
        }

        // Scene 0's LogoTap (loads scene 1 on a tap after its one-second lock, or on the scenario's end
        // event) and the SceneFader it loads through.
        static void AddLogoTap(GameObject logo)
        {
            Script(new GameObject("SceneFader"), "SceneFader");
            Script(logo, "LogoTap", ("levelToLoad", 1));
        }

        // Scene 5 ("Viewer"), the character viewer, a scene of its own (nothing in the code opens it; the start's
        // <scene> argument plays it): one item per character, shown at the centre in turn by the arrows; play runs
        // the item's head animation (marked by Anim_Time_Debugger).
        static void BuildViewer()
        {
            MainCamera();
            new GameObject("InputMT").AddComponent<InputMT>(); // the taps' multitouch input (the logo wakes it in a start from scene 0)
            string[] heads = { "FOXC_HEAD", "HORS_HEAD", "MONKEY_LOOP", "Slon_3" };
            var viewer = new GameObject("ViewerMode");
            var characters = new GameObject[Characters.Length];
            for (int i = 0; i < Characters.Length; i++)
            {
                var item = Child(viewer, Characters[i], new Vector3(-3000f, 0f, 0f));
                item.AddComponent<GalleryItemController>();
                item.AddComponent<Anim_Time_Debugger>();
                AddAnimation(item, Clip(heads[i], 1f));
                characters[i] = Child(item, "Character");
                AddAnimation(characters[i], Clip("Dance", 1f, 0.3f));
            }
            var play = Child(viewer, "Play", new Vector3(0f, -3f, 0f));
            play.AddComponent<BoxCollider2D>();
            var playing = Child(play, "Playing");
            playing.SetActive(false);
            Script(play, "PlayPers", ("animIsPlay", playing));
            var next = Child(viewer, "Next", new Vector3(5f, 0f, 0f));
            var prev = Child(viewer, "Prev", new Vector3(-5f, 0f, 0f));
            foreach (var arrow in new[] { next, prev })
            {
                arrow.AddComponent<BoxCollider2D>();
                Script(arrow, "NextPrevPers", ("playObjets", characters), ("next", next), ("prev", prev));
            }
        }

        // A character that dances on the beat: its Caltavel_Info (seven dances, two melodies) makes itself the
        // dance buttons' character when it wakes, so the dance mode's own one (woken when its scenario opens) wins
        // over the gallery's.
        static GameObject Dancer(GameObject character, Component danceButtons)
        {
            AddAnimation(character, Clip("Dance", 1f, 0.3f));
            var beat = Beat("Dance");
            if (beat != null)
            {
                var infos = Array.CreateInstance(beat.GetType(), 7);
                for (int k = 0; k < infos.Length; k++)
                {
                    infos.SetValue(Beat("Dance"), k);
                }
                var song = (Caltavel_Info.SoundInfo)Data("SoundInfo", ("soundName", "dance1"));
                Script(character, "Caltavel_Info", ("_animInfo", infos), ("_buttonsController", danceButtons),
                    ("_anim", character.GetComponent<Animation>()), ("_soundInfo", new[] { song, (Caltavel_Info.SoundInfo)Data("SoundInfo", ("soundName", "dance2")) }), ("_currSound", song));
            }
            return character;
        }

        // The purchase screen's AnimMenuBuy: its panel, plates, bubbles and clouds animate in, and its Buy and Restore
        // buttons pulse on the start screen's beat while it is open.
        static void AddBuyMenuAnim(GameObject view)
        {
            var menu = view.AddComponent<AnimMenuBuy>();
            menu.inAPPClip = Clip("InApp-in", 0.5f);
            menu.platesClip = Clip("Plates-in", 0.5f);
            menu.plates_cickleClip = Clip("Plates-cycle", 2f, 0.05f);
            menu.bubblesClip = Clip("Bubbles-cycle", 2f, 0.05f);
            menu.cloudsClip = Clip("Clouds-in", 0.5f);
            menu.clouds_cickleClip = Clip("Clouds-cycle", 4f, 0.05f);
            AddAnimation(menu.inAPPGameObject = Child(view, "InApp"), menu.inAPPClip);
            AddAnimation(menu.platesGameObject = Child(view, "Plates"), menu.platesClip, menu.plates_cickleClip);
            AddAnimation(menu.bublesGameObject = Child(view, "Bubbles"), menu.bubblesClip);
            AddAnimation(menu.cloudsGameObject = Child(view, "Clouds"), menu.cloudsClip, menu.clouds_cickleClip);
            menu.inAPPAnimSpeed = menu.plates_cickleAnimSpeed = menu.bubblesAnimSpeed = menu.cloudesAnimSpeed = menu.cloudes_cickleAnimSpeed = 1f;
            AddAnimation((menu.buyButton = view.transform.Find("Purchase").gameObject), Clip("Buy-pulse", 1f, 0.1f));
            AddAnimation((menu.restoreButton = view.transform.Find("Restore").gameObject), Clip("Restore-pulse", 1f, 0.1f));
        }

        static void BuildMain()
        {
            RegisterMusic("Audio/audioFon");
            var camera = MainCamera(5f);
            camera.AddComponent<SuperCam2>().cam = camera.GetComponent<Camera>();
            var glow = Host.CreatePrefab("Glow");
            glow.AddComponent<SpriteRenderer>();
            glow.layer = 1; // TransparentFX, the layer TouchEffect leaves to its own camera
            var touchRoot = new GameObject("TouchEffects");
            var touchCamera = Child(touchRoot, "TouchCamera", new Vector3(0f, 0f, -10f));
            var touchCam = touchCamera.AddComponent<Camera>();
            touchCam.orthographic = true;
            touchCam.clearFlags = CameraClearFlags.Depth; // the glow is drawn over the scene
            touchCam.cullingMask = 1 << glow.layer; // it sees the glow only, so taps reach the main camera
            touchCamera.AddComponent<TouchEffect>().effectTouch = glow;
            Script(camera, "MyAudioModeButton", ("uriAudioObject", "Audio/audioFon"));

            var game = new GameObject("GameController").AddComponent<GameController>();
            game.gameObject.AddComponent<AnalyticTimeHolderDancing>(); // times each mode for the "GameTime" event
            // The "rate us" view shown on the way home after enough plays: its button goes on home.
            game.rateView = new GameObject("RateView");
            Child(game.rateView, "RateClose", new Vector3(0f, 0f, -1f)).AddComponent<BoxCollider2D>().gameObject.AddComponent<Caltavel_DestroyView>();
            RateButtons(game.rateView);
            game.rateView.SetActive(false);
            OnUILayer(game.rateView); // seen and tapped through the UI cameras
            var start = new GameObject("StartScreen");
            // The start screen frames the main camera (Caltavel_SuperCamera rewrites it every frame); once a mode hides
            // the start screen it yields the camera to SuperCam2's flights (the scenarios' focuson), until Home reloads.
            var framing = Child(start, "Framing").AddComponent<Caltavel_SuperCamera>();
            framing.RectSize = new Vector2(12f, 6f);
            framing.CamPos = new Vector3(0f, 0f, -10f);
            framing.RectSize_small = new Vector2(12f, 6f); // the whole plate row (11.5 wide) on a phone too
            framing.CamPos_small = new Vector3(0f, -0.5f, -10f);
            framing.enable = true;
            Script(start, "Caltavel_StartScrn", ("bckgInfo", Data("SoundInfo", ("length", 12f), ("tactCount", 32))),
                ("frameAnimInfo", Beat("Frame-dance")), ("buyButtAnimInfo", Beat("Buy-pulse")), ("restoreButtAnimInfo", Beat("Restore-pulse")),
                ("animCountPlay", 1), ("animCountDelay", 2));

            var gallery = Child(start, "Gallery");
            var scroll = Child(gallery, "ScrollView");
            var row = Child(scroll, "Plates"); // the scroll view's content
            gallery.AddComponent<GalleryController>().scrollView = scroll;
            var drawing = new GameObject("DrawingMode");
            var dance = new GameObject("DanceMode");
            drawing.SetActive(false);
            dance.SetActive(false);
            var danceButtons = Script(Child(dance, "DanceButtons"), "Caltavel_Buttons_Anim", ("_buttons", new Animation[0]));
            for (int i = 0; i < Characters.Length; i++)
            {
                var plate = Child(row, "Plate_" + Characters[i], new Vector3(-4.5f + 3f * i, 0f, 0f));
                AddAnimation(plate, Clip("anim-Unit", 1f));
                plate.AddComponent<BoxCollider2D>().size = new Vector2(2.5f, 2.5f);
                var unit = Child(plate, "Unit");
                AddAnimation(unit, Clip("anim-Unit", 1f));
                var frame = Child(unit, "Frame");
                AddAnimation(frame, Clip("Frame-dance", 1f, 0.1f));
                AddAnimation(Child(unit, "Bubbles"), Clip("anim-Bubbles", 2f, 0.05f), Clip("Bubbles-explosion", 0.5f, 0.5f));
                var item = Child(frame, Characters[i]).AddComponent<GalleryItemController>();
                var character = Dancer(Child(item.gameObject, "Character"), danceButtons);
                var looker = Child(Child(character, "Eye", new Vector3(0f, 0.5f, 0f)), "Pupil").AddComponent<Looker>();
                looker.reactionRange = 2f;
                looker.axisX = new Vector2(0.2f, 0f);
                looker.axisY = new Vector2(0f, 0.2f);
                looker.lookLag = 0f;
                item.objectForPlay = character;
                item.animationInGallery = character.GetComponent<Animation>().clip;
                if (i == Characters.Length - 1)
                {
                    Child(plate, "Lock").AddComponent<IAPUILinkedLock>().productId = LockedProduct;
                    LockPlate(plate, LockedProduct, new Vector3(0f, 0f, -1f));
                }
                var plateController = plate.AddComponent<GalleryPlateController>();
                plateController.speedBubbles = 1f;
                if (i % 2 == 1)
                {
                    item.actScenario = Child(dance, "Scenario_" + Characters[i]);
                    item.actScenario.SetActive(false);
                    Dancer(Child(item.actScenario, Characters[i]), danceButtons);
                }
                else
                {
                    item.drawScenario = Child(drawing, "Scenario_" + Characters[i]);
                    item.drawScenario.SetActive(false);
                }
            }
            BuildLangMenu();
            game.startScreen = start;
            game.drawingMode = drawing;
            game.danceMode = dance;
            BuildDanceUI(dance, (Caltavel_Buttons_Anim)danceButtons);
            BuildDrawingUI(drawing);
            AddLooks(start, dance);
        }
    }
}

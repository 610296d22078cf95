using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
    // The scenes the code loads by build index, built as the scene files would hold them.
    public static partial class Scenes
    {
        public const int ViewerScene = 5;

        public static void Register()
        {
            Host.RegisterScene(0, "Logo", BuildLogo);
            Host.RegisterScene(1, "Benchmark", BuildBenchmark);
            Host.RegisterScene(ViewerScene, "Viewer", BuildViewer);
            RegisterFlow();
            RegisterUI();
            RegisterIap();
            RegisterPromo();
            RegisterDance();
            RegisterSounds();
        }

        public static GameObject MainCamera(float orthographicSize = 5f)
        {
            var go = new GameObject("Main Camera", typeof(Camera));
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0f, 0f, -10f);
            var camera = go.GetComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = orthographicSize;
            return go;
        }

        // Scene 0: the logo, hidden until the splash screen is over; then its scenario plays the logo's clip and ends,
        // which (or a tap after LogoTap's lock) fades into scene 1.
        static void BuildLogo()
        {
            MainCamera();
            var eventSystem = new GameObject("EventSystem", typeof(EventSystem));
            eventSystem.SetActive(false);
            new GameObject("EventSystemGuard").AddComponent<AvoidEventSystemDuplicates>().eventSystemObj = eventSystem;

            var logo = new GameObject("Logo", typeof(BoxCollider));
            logo.GetComponent<BoxCollider>().size = new Vector3(6f, 3f, 1f);
            AddAnimation(logo, Clip("Logo", 2f));
            var scenario = Child(logo, "LogoScenario").AddComponent<ScenarioPlayer>();
            scenario.PrintTrace = true;
            scenario.source_code = new TextWithFields { objects = new Object[] { logo }, lines = new[] { Obj0 + "play Logo", "end" } };
            new GameObject("Splash").AddComponent<WaitForSplashScreen>().objects = new[] { logo };
            AddLogoTap(logo);
            AddPromoServices();
        }

        // Scene 1 (AppSettings' scene.mainIndex): the painting benchmark, measured once per install, which goes on
        // to the Main scene.
        static void BuildBenchmark()
        {
            BuildPaintingBenchmark().levelLoad = MainScene;
        }
    }
}

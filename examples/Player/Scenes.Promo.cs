using RENNOVIA.Services.CrossPromotion;
using UnityEngine;

namespace Player
{
    // The push banner scene, and the promotion and review views the code loads from Resources, in their plainest form
    // (blank art, the buttons they are made of).
    public static partial class Scenes
    {
        public static void RegisterPromo()
        {
            Host.RegisterScene(3, "Banner", BuildBanner); // the build index AppSettings names as scene.bannerIndex
            var settings = ScriptableObject.CreateInstance<AdditionalBannerSettings>();
            settings.closeButtonPrefab = BlankQuad(Host.CreatePrefab("cp_close_button"), new Vector3(0.1f, 0.1f, 0f));
            settings.lockScreenPrefab = BlankQuad(Host.CreatePrefab("cp_lock_screen"), new Vector3(40f, 30f, 0f));
            Host.RegisterResource("UI/cp_banner_settings", settings);
            Host.RegisterResource("UI/cp_default_banner", DefaultPromoBanner());
            Host.RegisterResource("UI/reviewUIView", ReviewView());
        }

        // The services the first scene holds, kept across scenes: the remote settings (which start cross-promotion),
        // push notifications, the app links and the promotion catalogue.
        static void AddPromoServices()
        {
            var services = new GameObject("Services");
            Object.DontDestroyOnLoad(services);
            services.AddComponent<RemoteSettingsController>();
            services.AddComponent<ZalteRex.Services.Push.OneSignalPushController>();
            services.AddComponent<RENNOVIA.Services.DynamicLinks.AppsIdentifiersContoller>();
            services.AddComponent<CrossPromoStateController>();
            services.AddComponent<Tester>(); // lists the shell's bundles and downloads them (ShellManager.DownloadBundle)
        }

        // A blank square sprite of the given size (units), for the renderer bounds the code measures the object by.
        static void BlankSprite(GameObject go, float size)
        {
            go.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4f / size);
        }

        // A blank quad of the given size, drawn with a plain material.
        static GameObject BlankQuad(GameObject go, Vector3 size)
        {
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { -0.5f * size, new Vector3(0.5f * size.x, -0.5f * size.y, 0f), 0.5f * size, new Vector3(-0.5f * size.x, 0.5f * size.y, 0f) }, triangles = new[] { 0, 2, 1, 0, 3, 2 } };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
            return go;
        }

        // The banner of an opened push notification: its picture over the screen, a tap opens the advertised app's store page.
        static void BuildBanner()
        {
            MainCamera();
            var picture = BlankQuad(new GameObject("PushBanner"), new Vector3(16f, 9f, 0f));
            picture.AddComponent<MagePushGetTexure>();
            Button<MagePushOpenButton>(picture, "Open", Vector3.zero, new Vector3(16f, 9f, 1f)).widgetSettings.parentalGate = true;
        }

        // The banner a promo icon opens when its own banner has not been downloaded: a store link and a close button.
        static GameObject DefaultPromoBanner()
        {
            var banner = Host.CreatePrefab("cp_default_banner");
            Button<OpenAppLinkButton>(banner, "OpenAppLink", new Vector3(0f, -1f, -1f), new Vector3(4f, 2f, 1f)).widgetSettings.parentalGate = true;
            var close = Button<CloseUIView>(banner, "Close", new Vector3(6f, 3.5f, -1f), new Vector3(1f, 1f, 1f));
            close.UIView = banner;
            close.UIViewMode = MageAppUIViewMode.CrossPromotionView;
            close.isHookEsc = true;
            return banner;
        }

        // The review prompt: a "rate us" button that opens the store page behind the parental gate.
        static GameObject ReviewView()
        {
            var view = Host.CreatePrefab("reviewUIView");
            Button<MageReviewButton>(view, "MageReviewButton", Vector3.zero, new Vector3(4f, 2f, 1f)).widgetSettings.parentalGate = true;
            return view;
        }
    }
}

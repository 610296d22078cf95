using Beldero.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    // The UI parts: the resources the UI code loads (click sound, the screen-fader overlay) and the main scene's UI
    // (container, settings view, buy menu, back key and its exit dialog, choose screen).
    public static partial class Scenes
    {
        const int UILayer = 5;
        // The UI camera shows 768 design units above and below its centre (MgCommonUtils.baseOrtographicSizeToUI, set by
        // CameraSizeToUIView); the views in the UI container are laid out on the 10-unit-high screen of the other cameras.
        static readonly Vector3 ScreenToDesign = new Vector3(768f / 5f, 768f / 5f, 1f);

        static GameObject OnUILayer(GameObject go)
        {
            go.layer = UILayer;
            foreach (Transform child in go.transform)
            {
                OnUILayer(child.gameObject);
            }
            return go;
        }

        // Also scene 2 ("Main") gets its UI once BuildMain has made the rest.
        public static void RegisterUI()
        {
            Host.RegisterScene(MainScene, "Main", BuildMainWithUI);
            Host.RegisterResource(AppSettings.instance.ui.uriClick, AudioClip.Create("click", 4410, 1, 44100, false));
            var fader = Host.CreatePrefab("MgScreenFader");
            fader.AddComponent<GUITexture>();
            fader.AddComponent<MgScreenFader>();
            Host.RegisterResource("UI/MgScreenFader", fader);
        }

        // A view button with its box collider, no wobble, no parental gate (its fields set before the inactive parent
        // wakes it).
        static T ViewButton<T>(GameObject parent, string name, Vector3 localPos, float size = 1f) where T : ButtonWidget
        {
            var go = Child(parent, name, localPos);
            go.AddComponent<BoxCollider>().size = new Vector3(size, size, 1f);
            var button = go.AddComponent<T>();
            button.widgetSettings = PlainWidget(go);
            return button;
        }

        // A button widget's settings: no wobble, no touch effect, no parental gate.
        static ButtonWidget.ButtonWidgetSettings PlainWidget(GameObject widget)
        {
            return new ButtonWidget.ButtonWidgetSettings { widget = widget, isTouchEffect = false, parentalGate = false, touchEffect = new TouchEffectParameters() };
        }

        // The settings view prefab: its entry clips, the form with its bubbles, and the close button that plays the
        // settings button's clip in the scene before closing.
        static GameObject SettingsView(AnimationClip buttonBack)
        {
            var view = Host.CreatePrefab("SettingsUIView");
            var form = Child(Child(view, "SettingsForm"), "settings_form", new Vector3(0f, 0f, -2f));
            var bubbles = Child(form, "Bubbles");
            var close = ViewButton<AnimCloseUIView>(form, "CloseSettings", new Vector3(4f, 3.5f, -3f));
            SettingsLinks(form);
            AddAnimation(view, Clip("InSettings_new", 0.5f), Clip("InSettings_iphoneX", 0.5f));
            AddAnimation(bubbles, Clip("InBubbles_new", 0.5f), Clip("Bubbles", 1f), Clip("InBubbles", 0.5f));
            close.UIView = view;
            close.UIViewMode = MageAppUIViewMode.SettingsView;
            close.playGameName = "Settings";
            close.inSceneObjAnim = buttonBack;
            close.animSpeed = 1f;
            close.delay = 0.2f;
            return OnUILayer(view);
        }

        // The buy menu prefab: plates, in-app panel, bubbles and clouds with their clips, buy/restore buttons, and the
        // close button that plays the lock's clip before closing.
        static GameObject BuyMenu(GameObject lockPlate)
        {
            var menu = Host.CreatePrefab("MenuBuy");
            var anim = menu.AddComponent<AnimMenuBuy>();
            anim.platesGameObject = Child(menu, "Plates");
            anim.inAPPGameObject = Child(menu, "InApp");
            anim.bublesGameObject = Child(menu, "Bubbles");
            anim.cloudsGameObject = Child(menu, "Clouds");
            anim.buyButton = Child(menu, "Buy");
            anim.restoreButton = Child(menu, "Restore");
            AddAnimation(anim.platesGameObject, anim.platesClip = Clip("Plates-in", 0.5f), anim.plates_cickleClip = Clip("Plates-loop", 1f));
            AddAnimation(anim.inAPPGameObject, anim.inAPPClip = Clip("InApp-in", 0.5f));
            AddAnimation(anim.bublesGameObject, anim.bubblesClip = Clip("Bubbles-loop", 1f));
            AddAnimation(anim.cloudsGameObject, anim.cloudsClip = Clip("Clouds-in", 0.5f), anim.clouds_cickleClip = Clip("Clouds-loop", 2f));
            anim.inAPPAnimSpeed = anim.plates_cickleAnimSpeed = anim.bubblesAnimSpeed = anim.cloudesAnimSpeed = anim.cloudes_cickleAnimSpeed = 1f;
            AddAnimation(anim.buyButton, Clip("Buy-pulse", 0.5f));
            AddAnimation(anim.restoreButton, Clip("Restore-pulse", 0.5f));
            anim.buyButton.AddComponent<BoxCollider2D>();
            anim.restoreButton.AddComponent<BoxCollider2D>();
            var close = ViewButton<BuyMenuCloseUIView>(menu, "CloseMenu", new Vector3(760f, 540f, -3f), 150f);
            close.UIView = menu;
            close.UIViewMode = MageAppUIViewMode.DummyView;
            close.playGameObject = lockPlate;
            close.inSceneObjAnim = Clip("Lock-back", 0.4f);
            close.animSpeed = 1f;
            close.buyButton = anim.buyButton;
            close.restoreButton = anim.restoreButton;
            AddAnimation(lockPlate, close.inSceneObjAnim);
            return OnUILayer(menu);
        }

        // The gallery's drag (ScrollRectMT): the scene's event system, a world-space canvas on the gallery (seen by the
        // main camera), the scroll view a raycast target framing the plate row, which is its content and moves up and down:
        // its rounded frame (RoundRectGraphic, translucent as a scroll view's background), its edge softened by a screen pixel.
        static void GalleryScroll(GameObject view)
        {
            new GameObject("EventSystem", typeof(EventSystem));
            view.transform.parent.gameObject.AddComponent<RectTransform>();
            view.transform.parent.gameObject.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            view.AddComponent<RectTransform>().sizeDelta = new Vector2(12f, 6f);
            var frame = view.AddComponent<RoundRectGraphic>();
            frame.roundRect = new RoundRect { radius = 0.4f, blur = 0f };
            frame.color = new Color(1f, 1f, 1f, 0.4f);
            var scroll = view.AddComponent<ScrollRectMT>();
            scroll.content = view.transform.GetChild(0).gameObject.AddComponent<RectTransform>();
            scroll.content.sizeDelta = new Vector2(12f, 6f);
            scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Unrestricted;
            scroll.inertia = false;
        }

        // The UI's fitting to the screen: the camera's size to the design (CameraSizeToUIView, which tells the container),
        // the container (its views on the 10-unit screen) scaled and shifted to that size (AdaptUIContainer), and the buy menu's cloud strip (MgResizerX)
        // stretched on screens wider than 3:2 and lowered with the container's design on 5:4.
        static void FitToScreen(Camera cam, GameObject container, GameObject clouds)
        {
            cam.gameObject.AddComponent<CameraSizeToUIView>();
            container.transform.localScale = ScreenToDesign;
            container.AddComponent<AdaptUIContainer>().workCamera = cam;
            var resizer = clouds.AddComponent<MgResizerX>();
            resizer.aspectScaleCorrect = new[] { MageAppAspectRatio.Aspect16by10, MageAppAspectRatio.Aspect16by9, MageAppAspectRatio.AspectOthers };
            resizer.aspectPosCorrect = new[] { MageAppAspectRatio.Aspect5by4 };
        }

        // A start-screen button held to the bottom-left corner of the main camera's view (AnchorWidget), blank 1x1 art
        // giving its size.
        static void AnchorToCorner(GameObject button)
        {
            BlankSprite(button, 1f);
            button.AddComponent<AnchorWidget>().anchor = AnchorWidget.AnchorType.BottomLeft;
        }

        // iPhone X. The buy menu always carries its fix (SetInAppIphoneX: the close button, the centre holding the panel
        // and plates, the restore command), which acts only where the scene holds SetPosIphoneX. The scene holds it on
        // the iPhone X screen, told as Caltavel_SuperCamera tells it: the short side at most 0.47 of the long one
        // (1125/2436). It moves the settings, choose-screen, drawing and dance buttons (in design units) clear of the
        // corners, shrinks the gallery's plate row and shows the untouchable strip over the home indicator.
        static void IphoneX(GameObject ui, GameObject buyMenu, GameObject settings, DrawingUIController drawing, DanceUIController dance, GameObject choose)
        {
            var inApp = buyMenu.AddComponent<SetInAppIphoneX>();
            inApp.close = buyMenu.transform.Find("CloseMenu").gameObject;
            inApp.close.AddComponent<RectTransform>();
            inApp.center = Child(buyMenu, "Center");
            buyMenu.transform.Find("InApp").SetParent(inApp.center.transform, false);
            buyMenu.transform.Find("Plates").SetParent(inApp.center.transform, false);
            inApp.restore = buyMenu.transform.Find("Restore").gameObject;
            var restore = inApp.restore.AddComponent<IAPUICommandButton>();
            restore.action = IAPAction.Restore;
            restore.widgetSettings = PlainWidget(inApp.restore);
            if ((float)Screen.height / Screen.width > 0.47f)
            {
                return;
            }
            var fix = ui.AddComponent<SetPosIphoneX>();
            fix.BottomNotTouch = Child(ui, "BottomNotTouch", new Vector3(0f, -738f, -5f));
            fix.BottomNotTouch.AddComponent<BoxCollider2D>().size = new Vector2(4000f, 60f);
            fix.BottomNotTouch.SetActive(false);
            fix.infoMenuBut = settings;
            fix.plates = GalleryController.Instance.scrollView.GetComponent<ScrollRect>().content.gameObject;
            fix.backBut = Child(choose, "Back", new Vector3(-845f, 614f, 0f));
            fix.chooseButtons = Child(choose, "Buttons", new Vector3(0f, -460f, 0f));
            fix.homeDrawBut = drawing.home;
            fix.undoBut = drawing.prevBtn;
            fix.redoBut = drawing.nextBtn;
            fix.cheatBut = drawing.transform.Find("Cheat").gameObject;
            fix.areaL = dance.transform.Find("AreaL").gameObject;
            fix.areaR = dance.transform.Find("AreaR").gameObject;
            fix.chMelody = dance.radio;
            fix.homeDanceBut = dance.home;
            foreach (var go in new[] { fix.infoMenuBut, fix.backBut, fix.chooseButtons, fix.homeDrawBut, fix.undoBut, fix.redoBut, fix.cheatBut, fix.areaL, fix.areaR, fix.chMelody, fix.homeDanceBut })
            {
                go.AddComponent<RectTransform>();
            }
        }

        static void BuildMainWithUI()
        {
            BuildMain();
            BuildUI();
        }

        // The Main scene's UI over what BuildMain made, on the UI layer seen by its own camera over the others: the
        // UI container, the touch wall views switch on, the settings button, the buy menu over the locked plate, the
        // choose screen, and the back-key recognizer with the exit dialog (a close button "No", the quit button "Yes").
        static void BuildUI()
        {
            var game = GameController.Instance;
            var ui = new GameObject("UI");
            ui.SetActive(false);
            var container = Child(ui, "UIContainer"); // wakes before the camera, whose size it follows
            var cam = Child(ui, "UIViewCamera", new Vector3(0f, 0f, -10f)).AddComponent<Camera>();
            cam.orthographic = true;
            cam.depth = 11f;
            cam.clearFlags = CameraClearFlags.Depth;
            cam.cullingMask = 1 << UILayer;
            // The wall behind every view (and the exit dialog at z 1000) stops taps reaching the scene's cameras while a
            // view is open; GameController drops it once none is.
            var wall = Child(ui, "CashWall", new Vector3(0f, 0f, 2000f)).AddComponent<BoxCollider2D>();
            wall.size = new Vector2(4000f, 2000f);
            wall.enabled = false;
            game.cashWall = wall;

            var settings = ViewButton<AnimOpenUIView>(game.startScreen, "Settings", new Vector3(-5.5f, -3.5f, -2f)); // shown with the start screen only
            AnchorToCorner(settings.gameObject);
            var press = Clip("Settings-press", 0.3f);
            var back = Clip("Settings-back", 0.3f);
            AddAnimation(settings.gameObject, press, back);
            settings.animClip = press;
            settings.playGameObject = settings.gameObject;
            settings.animSpeed = 1f;
            settings.modeUIView = MageAppUIViewMode.SettingsView;
            settings.prefabUIView = SettingsView(back);

            var menuBuy = Child(container, "MenuBuy");
            menuBuy.transform.localScale = new Vector3(1f / ScreenToDesign.x, 1f / ScreenToDesign.y, 1f); // the buy menu is in design units
            var lockButton = Object.FindObjectOfType<IAPUILockButton>();
            var buy = ViewButton<MenuBuyOpenUIView>(lockButton.transform.parent.gameObject, "BuyMenuOpen", new Vector3(0f, 0f, -2f));
            buy.GetComponent<BoxCollider>().size = new Vector3(2.5f, 2.5f, 1f);
            buy.rootPathLock = lockButton.gameObject;
            buy.modeUIView = MageAppUIViewMode.DummyView;
            buy.autoBindUIContainer = false;
            buy.uiContainer = menuBuy;
            buy.prefabUIView = BuyMenu(lockButton.gameObject);
            FitToScreen(cam, container, buy.prefabUIView.transform.Find("Clouds").gameObject);

            GalleryScroll(GalleryController.Instance.scrollView);
            GalleryMenu(GalleryController.Instance.scrollView, settings.gameObject);
            GalleryCarousel(GalleryController.Instance.gameObject);
            var choose = new GameObject("ChooseMode");
            choose.SetActive(false);
            // The drawing screen's controller, or a stand holding only its home button when the scene has none.
            var drawingUI = game.drawingMode.GetComponentInChildren<DrawingUIController>(true);
            if (drawingUI == null)
            {
                drawingUI = Child(game.drawingMode, "DrawingUI").AddComponent<DrawingUIController>();
                drawingUI.home = Child(drawingUI.gameObject, "HomeDraw");
                drawingUI.home.AddComponent<BoxCollider2D>();
            }
            DrawingSpriteGUI(drawingUI);
            var danceUI = game.danceMode.GetComponentInChildren<DanceUIController>(true);
            var chooseUI = Child(choose, "ChooseUI");
            IphoneX(ui, buy.prefabUIView, settings.gameObject, drawingUI, danceUI, chooseUI);
            OnUILayer(ui);
            var exit = Host.CreatePrefab("Exit");
            var no = ViewButton<CloseUIView>(exit, "No", new Vector3(-2f, 0f, -1f));
            no.UIView = exit;
            no.UIViewMode = MageAppUIViewMode.InfoView;
            ViewButton<QuitAppBtn>(exit, "Yes", new Vector3(2f, 0f, -1f));
            OnUILayer(exit);
            var recognizer = ui.AddComponent<UIViewRecognizer>();
            recognizer.exitView = exit;
            recognizer.ExitViewMode = MageAppUIViewMode.InfoView;
            recognizer.drawingScene = drawingUI.gameObject;
            recognizer.danceScene = danceUI.gameObject;
            ButtonReactions(settings.gameObject, GalleryController.Instance.scrollView, danceUI);
            recognizer.chooseScene = chooseUI;
            recognizer.chooseScene.AddComponent<ChooseUIController>();
            recognizer.menuBuy = menuBuy;
            ui.SetActive(true);
        }
    }
}

using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using OVH.StorageServices;
using RENNOVIA.FileStorage;
using RENNOVIA.Services.Shell;
using RESTClient;
using UnityEngine;
using Xunit;

public class UITests : EngineTest
{
    static Vector2 Center { get { return new Vector2(Screen.width / 2f, Screen.height / 2f); } }

    // A sprite-backed toggle button as the scene holds it: renderer, 2D collider, on/off children.
    static ButtonToggleReaction Toggle(string name, Vector3 position)
    {
        var go = new GameObject(name, typeof(SpriteRenderer), typeof(BoxCollider2D));
        go.SetActive(false);
        go.transform.position = position;
        var tex = new Texture2D(100, 100);
        go.GetComponent<SpriteRenderer>().sprite = Sprite.Create(tex, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100f);
        go.GetComponent<BoxCollider2D>().size = Vector2.one;
        var toggle = go.AddComponent<ButtonToggleReaction>();
        toggle.objOn = new GameObject(name + "On");
        toggle.objOff = new GameObject(name + "Off");
        toggle.objOn.transform.SetParent(go.transform);
        toggle.objOff.transform.SetParent(go.transform);
        go.SetActive(true);
        return toggle;
    }

    static Camera Camera2D()
    {
        var cam = Player.Scenes.MainCamera().GetComponent<Camera>();
        return cam;
    }

    [Fact]
    public void MouseTapOnColliderSendsDownToIt()
    {
        Camera2D();
        var toggle = Toggle("Toggle", Vector3.zero);
        var other = Toggle("Other", new Vector3(3f, 0f, 0f));
        Assert.NotNull(InputMT.Instance);
        Host.RunFrames(2);
        Assert.False(toggle.objOn.activeSelf);

        Host.MoveMouse(Center);
        Host.MouseDown();
        Host.RunFrames(1);
        Assert.True(toggle.objOn.activeSelf);
        Assert.False(other.isOn);
        Host.RunFrames(2);
        Host.MouseUp();
        Host.RunFrames(2);
        Assert.True(toggle.isOn);
        Assert.Equal(new Vector3(Center.x, Center.y, 0f), InputMT.mousePosition);
    }

    [Fact]
    public void TouchBeganOnColliderSendsDownAndTracksFinger()
    {
        Camera2D();
        var toggle = Toggle("Toggle", Vector3.zero);
        Assert.NotNull(InputMT.Instance);
        Host.RunFrames(1);
        var pos = (Vector2)Camera.main.WorldToScreenPoint(Vector3.zero);
        Host.SetTouches(new Touch { fingerId = 3, position = pos, phase = TouchPhase.Began, pressure = 0.5f });
        Host.RunFrames(1);
        Assert.True(toggle.isOn);
        Host.SetTouches(new Touch { fingerId = 3, position = pos, phase = TouchPhase.Ended });
        Host.RunFrames(2);
        Host.SetTouches(new Touch { fingerId = 4, position = Vector2.zero, phase = TouchPhase.Began });
        Host.RunFrames(2);
        Assert.True(toggle.isOn);
        Assert.Equal(Vector3.zero, InputMT.mousePosition);
    }

    [Fact]
    public void MouseEmulatorFollowsHeldButtonInWorldSpace()
    {
        Camera2D();
        var emulator = MouseEmulator.Instance;
        Host.RunFrames(2);
        var screen = new Vector2(Screen.width * 0.75f, Screen.height * 0.25f);
        Host.MoveMouse(screen);
        Host.MouseDown();
        Host.RunFrames(1);
        Assert.True(emulator.GetButton(0));
        var world = Camera.main.ScreenToWorldPoint(screen);
        Assert.Equal(world.x, emulator.GetPos().x, 3);
        Assert.Equal(world.y, emulator.GetPos().y, 3);
        Host.MouseUp();
        Host.RunFrames(1);
        Assert.True(emulator.GetButtonUp(0) || !emulator.GetButton(0));
        Assert.False(emulator.GetButton(0));
    }

    // A sprite-GUI widget as a quad with an opaque texture, under the controller's root container.
    static SpriteGUIWidget QuadWidget(Transform parent, string name, float size)
    {
        var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        var mesh = new Mesh();
        float h = size / 2f;
        mesh.vertices = new[] { new Vector3(-h, -h, 0), new Vector3(h, -h, 0), new Vector3(h, h, 0), new Vector3(-h, h, 0) };
        mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
        mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        mesh.RecalculateBounds();
        go.GetComponent<MeshFilter>().sharedMesh = mesh;
        var tex = new Texture2D(4, 4);
        var pixels = new Color32[16];
        for (int i = 0; i < 16; i++) pixels[i] = new Color32(255, 255, 255, 255);
        tex.SetPixels32(pixels);
        tex.Apply();
        go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture")) { mainTexture = tex };
        var widget = go.AddComponent<SpriteGUIWidget>();
        return widget;
    }

    // The drawing screen's sprite GUI spans the screen in pixels; a press on the random-colour wheel picks it, spins it
    // and squashes it, and the squash settles.
    [Fact]
    public void DrawingWheelSpinsAndWobblesWhenPressed()
    {
        MainWithUI();
        Tap(GameObject.Find("Plate_LISA").transform.position);
        Host.RunFrames(10);
        var gui = UnityEngine.Object.FindObjectOfType<SpriteGUIController>();
        Assert.Equal(new Vector2(1280f, 720f), (Vector2)gui.root_widget.GetBounds().size);
        var wheel = GameObject.Find("Random");
        Host.SetMouse(UICamera.WorldToScreenPoint(wheel.transform.position), true);
        Host.RunFrames(4);
        Assert.Same(wheel.GetComponent<SpriteGUIWidget>(), gui.WidgetUnderMouse);
        Assert.NotEqual(0f, wheel.transform.localEulerAngles.z);
        Assert.NotEqual(Vector2.one, wheel.GetComponent<SpriteGUIWidget>().NormalizationScale);
        Host.MouseUp();
        Host.RunSeconds(1f);
        Assert.Equal(Vector2.one, wheel.GetComponent<SpriteGUIWidget>().NormalizationScale);
    }

    // A game camera fitted below a 100 px GUI bar at the top: the target rect fills the screen area the bar leaves.
    [Fact]
    public void CamFitterFitsTheTargetRectBelowTheGuiBar()
    {
        var game = Camera2D().GetComponent<Camera>();
        var gui = new GameObject("SpriteGUI");
        gui.SetActive(false);
        gui.transform.position = new Vector3(0f, 0f, 100f);
        gui.AddComponent<SpriteGUIController>();
        var guiCam = new GameObject("GUI Camera", typeof(Camera));
        guiCam.transform.SetParent(gui.transform, false);
        var root = new GameObject("RootContainer");
        root.transform.SetParent(gui.transform, false);
        root.AddComponent<SpriteGUIWidget>();
        var bar = QuadWidget(root.transform, "Bar", 100f);
        bar.AlignmentY = SpriteGUIWidget.Alignments.End;
        bar.UseOriginY = true;
        bar.Origin = Vector2.one;
        bar.NormalizationUnitX = bar.NormalizationUnitY = SpriteGUIWidget.CoordinateUnits.Self;
        var fitter = game.gameObject.AddComponent<SpriteGUICamFitter>();
        fitter.AnchorUp = bar;
        fitter.TargetRect = new Rect(-4f, -3f, 8f, 6f);
        fitter.GUI_Camera = guiCam.GetComponent<Camera>();
        gui.SetActive(true);
        bar.gameObject.SetActive(true);
        Host.RunFrames(3);

        Assert.Equal(Screen.height - 100f, game.WorldToScreenPoint(new Vector3(0f, 3f, 0f)).y, 1);
        Assert.Equal(0f, game.WorldToScreenPoint(new Vector3(0f, -3f, 0f)).y, 1);
        Assert.Equal(Screen.width / 2f, game.WorldToScreenPoint(Vector3.zero).x, 1);
    }

    static Touch Finger(int id, float y, TouchPhase phase)
    {
        return new Touch { fingerId = id, position = new Vector2(640f, y), phase = phase };
    }

    // The Main scene's gallery: a finger's drag moves the plate row (the scroll's content); a second finger takes over
    // without a jump; while the exit dialog is up a drag moves nothing.
    [Fact]
    public void GalleryScrollFollowsTheLastFingerWithoutJumping()
    {
        MainWithUI();
        var content = GalleryController.Instance.scrollView.GetComponent<ScrollRectMT>().content;
        Host.SetTouches(Finger(0, 400f, TouchPhase.Began));
        Host.RunFrames(1);
        for (float y = 380f; y >= 300f; y -= 20f)
        {
            Host.SetTouches(Finger(0, y, TouchPhase.Moved));
            Host.RunFrames(1);
        }
        float afterFirst = content.anchoredPosition.y;
        Assert.InRange(afterFirst, -1f, -0.5f); // 100 px of the 720 the camera's 6.75 units span
        Assert.Equal(afterFirst, GameObject.Find("Plate_LOSHADKA").transform.position.y, 3);

        Host.SetTouches(Finger(0, 300f, TouchPhase.Stationary), Finger(1, 600f, TouchPhase.Began));
        Host.RunFrames(1);
        Host.SetTouches(Finger(0, 300f, TouchPhase.Stationary), Finger(1, 580f, TouchPhase.Moved));
        Host.RunFrames(1);
        Host.SetTouches(Finger(0, 300f, TouchPhase.Stationary), Finger(1, 560f, TouchPhase.Moved));
        Host.RunFrames(1);
        Assert.InRange(afterFirst - content.anchoredPosition.y, 0.18f, 0.57f); // 20-60 px, not the 300 px between the fingers
        Host.SetTouches(Finger(0, 300f, TouchPhase.Ended), Finger(1, 560f, TouchPhase.Ended));
        Host.RunFrames(2);
        Host.SetTouches();
        float settled = content.anchoredPosition.y;

        Back(); // the exit dialog locks the gallery
        Host.SetTouches(Finger(2, 400f, TouchPhase.Began));
        Host.RunFrames(1);
        Host.SetTouches(Finger(2, 200f, TouchPhase.Moved));
        Host.RunFrames(1);
        Assert.Equal(settled, content.anchoredPosition.y, 3);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void TapWorldPointUsesTheCameraOfTheSceneNowLoaded()
    {
        var first = Camera2D();
        Assert.NotNull(InputMT.Instance);
        Host.RunFrames(2);
        Host.MoveMouse(Center);
        Host.MouseDown();
        Host.RunFrames(1);
        Assert.Equal(0f, CustomScreen.GetMousePos().x, 3);
        Host.MouseUp();
        Host.RunFrames(1);

        // The scene is built again (Home loads scene 2): a new main camera, elsewhere.
        UnityEngine.Object.Destroy(first.gameObject);
        Host.RunFrames(1);
        Camera2D().transform.position = new Vector3(100f, 0f, -10f);
        Host.MouseDown();
        Host.RunFrames(1);
        Assert.Equal(100f, CustomScreen.GetMousePos().x, 3);
    }

    // The iPhone X start (2436x1125) holds SetPosIphoneX: the drawing and dance buttons move clear of the corners (in
    // design units), the plate row shrinks, the strip over the home indicator shows; the buy menu's fix then moves its
    // close button, shrinks its centre and lets Restore run. The Player's own screen holds no such fix.
    [Fact]
    public void IphoneXStartMovesButtonsClearOfTheCornersAndShrinksThePlates()
    {
        MainWithUI();
        Assert.Null(UnityEngine.Object.FindObjectOfType<SetPosIphoneX>());
        Host.SetScreen(2436, 1125, 320f);
        MainWithUI();
        Assert.NotNull(GameObject.Find("BottomNotTouch"));
        var game = GameController.Instance;
        Assert.Equal(4f * 768f / 5f - 100f, game.drawingMode.transform.Find("DrawingUI/HomeDraw").localPosition.y, 2);
        Assert.Equal(4f * 768f / 5f - 60f, game.danceMode.transform.Find("DanceUI/Home").localPosition.y, 2);
        Assert.Equal(60f, game.danceMode.transform.Find("DanceUI/AreaL").localPosition.y, 2);
        Assert.Equal(0.95f, GalleryController.Instance.scrollView.GetComponent<ScrollRectMT>().content.localScale.x, 3);

        Tap(GameObject.Find("BuyMenuOpen").transform.position);
        var menu = GameObject.Find("MenuBuy(Clone)").transform;
        Host.RunFrames(2);
        Assert.Equal(540f - 75f, menu.Find("CloseMenu").localPosition.y, 2);
        Assert.Equal(0.9f, menu.Find("Center").localScale.x, 3);
        Assert.True(menu.Find("Restore").GetComponent<IAPUICommandButton>().widgetSettings.canExecute);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // A tap button as a scene holds it: a box collider and the widget's default settings.
    static T TapButton<T>(string name, Vector3 position) where T : ButtonWidget
    {
        var go = new GameObject(name, typeof(BoxCollider));
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    [Fact]
    public void ButtonsWobbleClickAndTakeOneTouchAtATime()
    {
        Camera2D();
        var dot = TapButton<PaginationButton>("Dot", new Vector3(-3f, 0f, 0f));
        dot.activeState = new GameObject("DotActive");
        dot.activeState.SetActive(false);
        var quit = TapButton<QuitAppBtn>("Quit", new Vector3(3f, 0f, 0f));
        var dev = TapButton<DevPageButton>("Developer", new Vector3(0f, 3f, 0f));
        Assert.NotNull(InputMT.Instance);
        Host.RunFrames(2);

        Tap(dot.transform.position);
        var click = GameObject.Find("_auto_AudioClick").GetComponent<AudioSource>();
        Assert.True(click.isPlaying);
        Assert.Equal("click", click.clip.name);
        Host.RunFrames(3);
        Assert.NotEqual(1f, dot.transform.localScale.x);
        Tap(quit.transform.position); // refused while the dot's touch is in progress
        Host.RunSeconds(0.5f);
        Assert.False(Host.QuitRequested);
        Assert.Equal(Vector3.one, dot.transform.localScale);
        dot.SetBtnState(true);
        Assert.True(dot.activeState.activeSelf);

        // The developer page opens behind the parental gate (two fingers swiped down).
        Tap(dev.transform.position);
        Host.RunSeconds(0.5f);
        Assert.NotNull(GameObject.Find("ParentalGateUIView(Clone)"));
        Assert.Empty(Host.OpenedUrls);
        SwipeDown(); // the parental gate's answer
        Assert.Equal(new[] { MgCommonUtils.GetAppsDevUri() }, Host.OpenedUrls);

        Tap(quit.transform.position);
        Host.RunSeconds(0.5f);
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void ScreenFaderCoversTheScreenAndFlagsTheFadingView()
    {
        Camera2D();
        MgScreenFaderController.Run(Mage.Effects.MageAppFadingMode.Out, 0.5f);
        Assert.True((AppState.instance.uiViewMode & MageAppUIViewMode.FadingView) != 0);
        var overlay = GameObject.Find("_fvtAuto_MgScreenFader").GetComponent<GUITexture>();
        Host.RunSeconds(0.25f);
        Assert.True(overlay.enabled);
        Assert.InRange(overlay.color.a, 0.3f, 0.7f);
        Host.RunSeconds(0.4f);
        Assert.False(overlay.enabled);
        Assert.Equal(MageAppUIViewMode.none, AppState.instance.uiViewMode);

        Messenger.Broadcast("mg_uiRunFading", Mage.Effects.MageAppFadingMode.InContinued);
        Host.RunSeconds(0.6f);
        Assert.True(overlay.enabled);
        Assert.Equal(0f, overlay.color.a);
    }

    static void FingerTap(Vector3 world)
    {
        EngineTest.FingerTap(Camera.main.WorldToScreenPoint(world));
    }

    // The Main scene with its UI, at the gallery.
    static void MainWithUI()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(40);
    }

    // A tap on a UI object, through the UI's camera.
    static void TapUI(string name)
    {
        Tap(GameObject.Find(name).transform.position, GameObject.Find("UIViewCamera").GetComponent<Camera>());
    }

    [Fact]
    public void SettingsViewOpensAnimatedAndClosesAfterTheSceneClip()
    {
        MainWithUI();
        Tap(GameObject.Find("Settings").transform.position); // on the start screen, through the main camera
        var view = GameObject.Find("SettingsUIView(Clone)");
        Assert.Same(GameObject.Find("UIContainer").transform, view.transform.parent);
        Assert.Equal(MageAppUIViewMode.SettingsView, AppState.instance.uiViewMode);
        Assert.True(view.GetComponent<Animation>().IsPlaying("InSettings_new"));
        Assert.True(GameController.Instance.cashWall.enabled);
        Tap(GameObject.Find("Settings").transform.position); // on the start screen, through the main camera // a second view is not opened over it
        Assert.Single(GameObject.FindObjectsOfType<AnimCloseUIView>());
        Host.RunSeconds(1.2f);
        Assert.True(view.transform.Find("SettingsForm/settings_form/Bubbles").GetComponent<Animation>().IsPlaying("Bubbles"));

        TapUI("CloseSettings");
        Assert.True(view.GetComponent<Animation>().IsPlaying("InSettings_new"));
        Host.RunSeconds(0.3f);
        Assert.True(GameObject.Find("Settings").GetComponent<Animation>().IsPlaying("Settings-back"));
        Assert.NotNull(view);
        Host.RunSeconds(0.3f);
        Assert.True(view == null);
        Assert.Equal(MageAppUIViewMode.none, AppState.instance.uiViewMode);
        Host.RunFrames(1);
        Assert.False(GameController.Instance.cashWall.enabled);
    }

    [Fact]
    public void BuyMenuOpensOverTheLockedPlateAsksTheGateAndCloses()
    {
        MainWithUI();
        Tap(GameObject.Find("BuyMenuOpen").transform.position);
        var menu = GameObject.Find("MenuBuy(Clone)");
        Assert.Same(GameObject.Find("MenuBuy").transform, menu.transform.parent);
        Assert.True(AppState.instance.isShowDummyView);
        Assert.True(menu.transform.Find("Center/Plates").GetComponent<Animation>().IsPlaying("Plates-in"));
        Assert.NotNull(GameObject.Find("ParentalGateUIView(Clone)")); // the lock's own purchase path
        Host.RunFrames(2);
        FingerTap(new Vector3(-4f, -3f, 0f)); // a tap refuses the gate
        Assert.Null(GameObject.Find("ParentalGateUIView(Clone)"));
        Host.RunSeconds(0.6f);
        Assert.True(menu.transform.Find("Center/Plates").GetComponent<Animation>().IsPlaying("Plates-loop"));

        TapUI("CloseMenu");
        Assert.True(GameObject.Find("Lock_" + Player.Scenes.LockedProduct).GetComponent<Animation>().IsPlaying("Lock-back"));
        Host.RunSeconds(0.5f);
        Assert.True(menu == null);
        Assert.Equal(MageAppUIViewMode.none, AppState.instance.uiViewMode);
    }

    // The purchase screen's buttons, tapped through the UI camera: a purchase cancelled in the store's view (the
    // billing stand-in answers unpaid) gives the buy menu's buttons back; Restore finds nothing; Close closes.
    [Fact]
    public void PurchaseScreenButtonsAnswerTapsAndBuyMenuButtonsComeBack()
    {
        MainWithUI();
        Tap(GameObject.Find("BuyMenuOpen").transform.position);
        var buy = GameObject.Find("MenuBuy(Clone)").transform.Find("Buy").GetComponent<BoxCollider2D>();
        Host.RunFrames(2);
        SwipeDown(); // the parental gate's answer
        var view = GameObject.Find("InAppUIView");
        var text = view.transform.Find("TextIAPMessage").GetComponent<TextMesh>();
        TapUI("Purchase");
        Host.RunFrames(2);
        Assert.Contains("PURCHASES CANCELED!", text.text);
        Assert.True(buy.enabled);
        Tap(view.transform.Find("Restore").position, GameObject.Find("UIViewCamera").GetComponent<Camera>()); // not the menu's own Restore
        Assert.Equal("Updating purchases...", text.text);
        Host.RunSeconds(0.6f);
        Assert.True(view == null);

        Host.RunSeconds(0.5f);
        Tap(GameObject.Find("BuyMenuOpen").transform.position);
        Host.RunFrames(2);
        SwipeDown();
        view = GameObject.Find("InAppUIView");
        TapUI("Close");
        Host.RunSeconds(0.6f);
        Assert.True(view == null);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    static void Back()
    {
        Host.KeyDown(KeyCode.Escape);
        Host.RunFrames(1);
        Host.KeyUp(KeyCode.Escape);
        Host.RunFrames(1);
    }

    [Fact]
    public void BackKeyClosesTheViewAsksToExitAndLeavesTheDanceScreen()
    {
        MainWithUI();
        var scroll = GalleryController.Instance.scrollView.GetComponent<ScrollRectMT>();
        Tap(GameObject.Find("Settings").transform.position); // on the start screen, through the main camera
        Host.RunSeconds(1f);
        Back();
        Host.RunSeconds(0.7f);
        Assert.Null(GameObject.Find("SettingsUIView(Clone)"));
        Assert.Equal(MageAppUIViewMode.none, AppState.instance.uiViewMode);

        Back();
        var exit = GameObject.Find("Exit(Clone)");
        Assert.Same(GameObject.Find("UIContainer").transform, exit.transform.parent);
        Assert.Equal(MageAppUIViewMode.InfoView, AppState.instance.uiViewMode);
        Assert.False(scroll.enabled);
        Back(); // the dialog is already there
        Assert.Single(GameObject.FindObjectsOfType<QuitAppBtn>());
        TapUI("No"); // over a plate: only the dialog takes it
        Host.RunFrames(1);
        Assert.True(exit == null);
        Assert.False(GameController.Instance.danceMode.activeSelf);
        Assert.True(scroll.enabled);
        Assert.Equal(MageAppUIViewMode.none, AppState.instance.uiViewMode);

        Tap(GameObject.Find("Plate_LOSHADKA").transform.position);
        Host.RunFrames(2);
        Assert.True(GameController.Instance.danceMode.activeSelf);
        Back();
        Host.RunSeconds(1.2f);
        Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(GameObject.Find("StartScreen"));
    }

    // The Main scene fits each screen: the UI camera's size to the 768-unit design (more on 5:4) and the UI container
    // scaled and shifted with it, the settings button held to the bottom-left corner, every plate of the row on screen;
    // the buy menu's cloud strip stretched on the wide screen.
    [Fact]
    public void MainSceneFitsTheUiAndPlatesToEachScreen()
    {
        foreach (var (w, h, camSize, shift) in new[] { (1280, 720, 768f, 0f), (1024, 768, 768f, 0f), (1280, 1024, 819.2f, 51.2f) })
        {
            Host.SetScreen(w, h, 320f);
            MainWithUI();
            Assert.Equal(camSize, GameObject.Find("UIViewCamera").GetComponent<Camera>().orthographicSize, 2);
            var container = GameObject.Find("UIContainer").transform;
            Assert.Equal(768f / 5f, container.localScale.x, 2);
            Assert.Equal(shift, container.localPosition.y, 2);
            var settings = GameObject.Find("Settings");
            float half = settings.GetComponent<SpriteRenderer>().bounds.extents.y * h / (2f * Camera.main.orthographicSize);
            var corner = Camera.main.WorldToScreenPoint(settings.transform.position);
            Assert.Equal(half, corner.x, 1);
            Assert.Equal(half, corner.y, 1);
            foreach (var plate in GameObject.FindObjectsOfType<GalleryPlateController>())
            {
                var edge = new Vector3(plate.GetComponent<BoxCollider2D>().size.x / 2f, 0f, 0f);
                Assert.InRange(Camera.main.WorldToScreenPoint(plate.transform.position - edge).x, 0f, w);
                Assert.InRange(Camera.main.WorldToScreenPoint(plate.transform.position + edge).x, 0f, w);
            }
        }
        Host.SetScreen(1280, 720, 320f);
        MainWithUI();
        Tap(GameObject.Find("BuyMenuOpen").transform.position);
        Assert.Equal(1280f / 720f / 1.5f, GameObject.Find("MenuBuy(Clone)/Clouds").transform.localScale.x, 3);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // Keys/gamepad on the start screen: Vertical moves from the first plate down to the settings button and back up,
    // Horizontal on to the next plate, and Submit opens that plate (a dance plate).
    [Fact]
    public void GamepadMovesOverTheStartScreenAndSubmitOpensAPlate()
    {
        MainWithUI();
        var menu = GameObject.Find("ScrollView").GetComponent<InputMTMenu>();
        System.Action<string, float> move = (axis, value) =>
        {
            Host.SetAxis(axis, value);
            Host.RunFrames(1);
            Host.SetAxis(axis, 0f);
            Host.RunFrames(3); // moves come at least 0.05 s apart
        };
        var plate = GameObject.Find("Plate_LOSHADKA");
        move("Vertical", -1f);
        Assert.Same(GameObject.Find("Settings"), menu.Selected);
        move("Vertical", 1f);
        move("Horizontal", 1f);
        Assert.Same(plate, menu.Selected);
        Host.ButtonDown("Submit");
        Host.RunFrames(3);
        Host.ButtonUp("Submit");
        Host.RunFrames(1);
        Assert.True(GameController.Instance.danceMode.activeSelf);
    }

    // A 400 px swipe along the plate row slides the gallery to a plate slot (3 units) to the right.
    [Fact]
    public void SwipeSlidesTheGalleryByWholePlates()
    {
        MainWithUI();
        for (float x = 400f; x <= 800f; x += 40f)
        {
            Host.SetMouse(new Vector2(x, 600f), true);
            Host.RunFrames(1);
        }
        Host.SetMouse(new Vector2(800f, 600f), false);
        Host.RunSeconds(1f);
        float x0 = GameObject.Find("Gallery").transform.localPosition.x;
        Assert.True(x0 >= 3f);
        Assert.Equal(0f, x0 % 3f, 3);
        Assert.False(GameController.Instance.danceMode.activeSelf || GameController.Instance.drawingMode.activeSelf);
    }

    // A finger sliding onto the settings button makes it grow, and it shrinks back when the finger leaves; a plate's
    // picture grows while pressed; the dance screen's radio turns its light on when tapped.
    [Fact]
    public void HoveredButtonsGrowAndTheRadioToggles()
    {
        MainWithUI();
        var settings = GameObject.Find("Settings");
        var at = (Vector2)Camera.main.WorldToScreenPoint(settings.transform.position);
        Host.SetMouse(at + new Vector2(0f, 150f), true);
        Host.RunFrames(1);
        Host.MoveMouse(at);
        Host.RunSeconds(0.3f);
        Assert.Equal(1.2f, settings.transform.localScale.x, 3);
        Host.MoveMouse(at + new Vector2(0f, 300f));
        Host.RunSeconds(0.3f);
        Assert.Equal(1f, settings.transform.localScale.x, 3);
        Host.MouseUp();
        Host.RunSeconds(1f); // the carousel settles after the drag

        var plate = GameObject.Find("Plate_LOSHADKA");
        Host.SetMouse(Camera.main.WorldToScreenPoint(plate.transform.position), true); // held: the tap opens on release
        Host.RunSeconds(0.3f);
        Assert.Equal(1.2f, plate.transform.Find("Unit").localScale.x, 3);
        Host.MouseUp();
        Host.RunFrames(3);
        var radio = GameObject.Find("Radio");
        Assert.False(radio.transform.Find("Light").gameObject.activeSelf);
        Tap(UICamera, radio);
        Assert.True(radio.transform.Find("Light").gameObject.activeSelf);
        Assert.False(radio.transform.Find("Dot").gameObject.activeSelf);
    }

    // The start's bundle download tester against the storage server replacement: it prints the shell's lists, then fetches
    // each bundle and prints what it holds.
    [Fact]
    public void TesterPrintsTheShellListsAndDownloadsEachBundle()
    {
        int port = StorageServer.Server.FreePort();
        string root = Path.Combine(DataDir, "storage");
        string shell = Path.Combine(root, "v1/AUTH_acc/U4D/shell", PrjSettings.instance.activePlatformSettings.appStore.ToString(), AppSettings.instance.appInfo.appTag, "1.0.0/release");
        Directory.CreateDirectory(Path.Combine(shell, "packs"));
        File.WriteAllText(Path.Combine(shell, "config.json"), "{\"VersionOfFile\":7,\"VersionsInfo\":[{\"name\":\"ab_one\",\"subpath\":\"packs\",\"hash\":\"0123456789abcdef0123456789abcdef\",\"crc\":0}]}");
        using (var zip = ZipFile.Open(Path.Combine(shell, "packs/ab_one"), ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("one.txt").Open()))
        {
            w.Write("1");
        }
        string remote = Path.Combine(DataDir, "remote.json");
        File.WriteAllText(remote, Newtonsoft.Json.JsonConvert.SerializeObject(new System.Collections.Generic.Dictionary<string, object>
        {
            [new RennoviaAnalyticsKey("ss", "ovhUrl").SetStore().ToString()] = "http://127.0.0.1:" + port + "/v1/",
            [new RennoviaAnalyticsKey("ss", "ovhAcc").SetStore().ToString()] = "acc",
            ["SHELLCONFIG"] = "1.0.0 7",
        }));
        using (new StorageServer.Server(root, port))
        {
            StartAndDownload(remote);
            Assert.Contains("Bundle information was not loaded.", Host.Log);
            Assert.Contains(Host.Log, l => l.StartsWith("Data was updated! All AssetBundles:") && l.Contains("ab_one"));
            Assert.Contains(Host.Log, l => l.StartsWith("Not cached AssetBundles:") && l.Contains("ab_one"));
            Assert.Contains(Host.Log, l => l.StartsWith("New AssetBundles:") && l.Contains("ab_one"));
            Assert.Contains(Host.Log, l => l.StartsWith("Bundle Name: \"ab_one\" is dowloaded") && l.Contains("one.txt"));

            // a second start finds the bundle cached and downloads it again: it stays listed once
            Restart();
            StartAndDownload(remote);
            Assert.Equal(new[] { "ab_one" }, ShellManager.Downloaded.Select(b => b.Name));
        }
    }

    static void StartAndDownload(string remote)
    {
        Host.AppVersion = "1.0.0";
        Host.RemoteSettingsFile = remote;
        Host.LoadScene(0); // the Services object holds the Tester
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!Host.Log.Any(l => l.Contains("is dowloaded")) && DateTime.UtcNow < end)
        {
            Host.RunFrames(1);
            System.Threading.Thread.Sleep(2);
        }
    }
}

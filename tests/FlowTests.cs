/*
 * Drives the app's scenario scripts, main-scene screens, cameras, touch effects and single
 * components through the host that EngineTest resets before each test. Each test either loads a
 * scene or builds bare GameObjects holding the component under test. It then advances the host's
 * clock by frames or seconds and checks transforms, animation states, log lines or Messenger
 * broadcasts. Scenario, Tap, ScreenRect, OffBeat and UntilPlaying are helpers shared by the first
 * class's tests. Tests that add Messenger listeners remove them in finally, so a failed assertion
 * does not leave them attached.
 */
using System.Linq;
using Beldero.Utils;
using RENNOVIA.Services.IAP;
using UnityEngine;
using Xunit;

/// <summary>
/// Scenario and app-flow tests. Its Tap(Camera, GameObject, float) overload is declared in the more
/// derived class, so C# picks it over the base class's two-argument Tap. Every Tap(camera, object)
/// call here therefore waits 0.4 s after the release unless another time is given.
/// </summary>
public class FlowTests : EngineTest
{
    const string Obj0 = "\u0003&object=0\u0002";

    // A scenario object as the scene holds it: ScenarioPlayer with its text and object fields.
    static ScenarioPlayer Scenario(string name, Object[] objects, params string[] lines)
    {
        // The object is inactive while ScenarioPlayer is added and filled in, so Unity runs its
        // Awake and OnEnable only at the SetActive(true) below, with UseText and source_code
        // already set rather than still unset.
        var go = new GameObject(name);
        go.SetActive(false);
        var player = go.AddComponent<ScenarioPlayer>();
        player.UseText = true;
        // Each string is one script line, and a leading tab nests it under the line above, as the
        // thread, repeat and draw blocks in these tests show.
        player.source_code = new TextWithFields { lines = lines, objects = objects };
        go.SetActive(true);
        return player;
    }

    static int Count(string line)
    {
        // Counts exact matches only, so a logged line carrying a prefix such as "[Error] " is not
        // counted.
        return Host.Log.Count(l => l == line);
    }

    /// <summary>
    /// Trace: the first frame runs "set off", starts thread blink (which sets the value to on) and
    /// stops at "wait 0.5", so the variable reads "on" while the door is still hidden. After 0.6 s
    /// the repeat has logged "flow tick on" three times, and show and play have run. The end
    /// broadcast is expected only after 0.4 s more, the length of Open, and the line after "end"
    /// never runs. The thread's tag is the scenario name with the thread name in brackets.
    /// </summary>
    [Fact]
    public void ScenarioRunsThreadsOverFramesAndBroadcastsItsEnd()
    {
        Player.Scenes.MainCamera();
        var door = new GameObject("Door");
        var open = Player.Scenes.AddAnimation(door, Player.Scenes.Clip("Open", 0.4f));
        door.SetActive(false);
        int ends = 0;
        // Counts Stage_End broadcasts. It is removed in finally so it does not outlive this test
        // when an assertion fails.
        Callback onEnd = () => ends++;
        Messenger.AddListener(ScenarioStages.Stage_End.EventName, onEnd);
        try
        {
            Scenario("Intro", new Object[] { door },
                "set [flow.side] off",
                "thread blink",
                "\tset [flow.side] on",
                "wait 0.5",
                "repeat 3",
                "\tlog flow tick [flow.side]",
                Obj0 + "show",
                Obj0 + "play Open",
                "end",
                "log flow after end");
            Host.RunFrames(1);
            Assert.Equal("on", ScenarioPlayer.GetVar("[flow.side]"));
            Assert.Equal(0, ends);
            Assert.False(door.activeSelf);

            Host.RunSeconds(0.6f);
            Assert.Equal(3, Count("flow tick on"));
            Assert.True(door.activeSelf);
            Assert.True(open.IsPlaying("Open"));
            Assert.Equal(0, ends);
            Host.RunSeconds(0.4f);
            Assert.Equal(1, ends);
            Assert.Equal(0, Count("flow after end"));
            Assert.Contains("Intro (blink)", ScenarioPlayer.all_thread_tags);
        }
        finally
        {
            Messenger.RemoveListener(ScenarioStages.Stage_End.EventName, onEnd);
        }
    }

    /// <summary>
    /// The unknown first line is logged as an error and the script goes on. "repeat 100" runs its
    /// body once, because the goto leaves the block for "label out" and jumps over the skipped
    /// line. "goto nowhere" logs the missing label and, per the last assertion, ends the script
    /// before "log flow done".
    /// </summary>
    [Fact]
    public void GotoLeavesNestedBlocksAndUnknownCommandsAreLoggedNotFatal()
    {
        Scenario("Jumps", new Object[0],
            "jump around",
            "repeat 100",
            "\tlog flow loop",
            "\tgoto out",
            "log flow skipped",
            "label out",
            "goto nowhere",
            "log flow done");
        Host.RunFrames(2);
        Assert.Contains("[Error] Scenario: unknown command 'jump around'", Host.Log);
        Assert.Equal(1, Count("flow loop"));
        Assert.Equal(0, Count("flow skipped"));
        Assert.Contains("[Error] Scenario: no label 'nowhere'", Host.Log);
        Assert.Equal(0, Count("flow done"));
    }

    /// <summary>
    /// "hide" with no object is expected to throw a NullReferenceException 0.1 s in. The thread
    /// stops there, so the next log line never runs, and the debug window's log list opens with an
    /// exception line tagged with the scenario's name.
    /// </summary>
    [Fact]
    public void AFailingCommandStopsItsThreadAndOpensTheTaggedLogWindow()
    {
        Scenario("Broken", new Object[0], "wait 0.1", "hide", "log flow never");
        Host.RunSeconds(0.3f);
        Assert.Contains(Host.Log, l => l.StartsWith("[Exception] NullReferenceException"));
        Assert.Equal(0, Count("flow never"));
        var logs = MonoBehaviourSingleton<DebugGUI>.Instance.wndLogs;
        Assert.True(logs.is_visible);
        Assert.Contains(logs.lines, l => l.tag == "Broken" && l.type == LogType.Exception);
    }

    /// <summary>
    /// Trace of the step arrows: the first frame enters step one, which sets the value to 1 and
    /// flags random_color, and only Next is possible there. Next moves to step two and Prev goes
    /// back to step one, with no end yet. Next twice from step one reaches step two and then passes
    /// the last step, which broadcasts Stage_End once and leaves Next impossible.
    /// </summary>
    [Fact]
    public void DrawingStepsFollowTheArrowsAndTheLastNextEndsTheStage()
    {
        int ends = 0;
        Callback onEnd = () => ends++;
        Messenger.AddListener(ScenarioStages.Stage_End.EventName, onEnd);
        try
        {
            Scenario("Draw", new Object[0],
                "draw",
                "\tstep one",
                "\t\tset [flow.step] 1",
                "\t\ttrigger_next random_color",
                "\tstep two",
                "\t\tset [flow.step] 2",
                "end");
            Host.RunFrames(1);
            Assert.Equal("1", ScenarioPlayer.GetVar("[flow.step]"));
            Assert.True(ScenarioStages.Stage_Draw.trigger_random_color);
            Assert.True(ScenarioStages.Stage_Draw.NextIsPossible);
            Assert.False(ScenarioStages.Stage_Draw.PrevIsPossible);

            ScenarioStages.Stage_Draw.NextSequence();
            Host.RunFrames(1);
            Assert.Equal("2", ScenarioPlayer.GetVar("[flow.step]"));
            Assert.True(ScenarioStages.Stage_Draw.PrevIsPossible);
            ScenarioStages.Stage_Draw.PrevSequence();
            Host.RunFrames(1);
            Assert.Equal("1", ScenarioPlayer.GetVar("[flow.step]"));
            Assert.Equal(0, ends);

            ScenarioStages.Stage_Draw.NextSequence();
            Host.RunFrames(1);
            ScenarioStages.Stage_Draw.NextSequence();
            Host.RunFrames(1);
            Assert.Equal(1, ends);
            Assert.False(ScenarioStages.Stage_Draw.NextIsPossible);
        }
        finally
        {
            Messenger.RemoveListener(ScenarioStages.Stage_End.EventName, onEnd);
            // Stage_Draw is reached through the static ScenarioStages, so Reset clears the step
            // state this test leaves behind.
            ScenarioStages.Stage_Draw.Reset();
        }
    }

    // The start screen frames the camera; the drawing scenario's first step (focuson on the picture) flies it there,
    // clear of the drawing buttons: a stroke along the picture's lower edge paints.
    [Fact]
    public void FocusonFliesTheMainCameraToTheObject()
    {
        // Forty frames let the start screen settle. The camera then sits at y = -0.5, the value
        // FlowCameraTests also checks for this screen.
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(40);
        var cam = Camera.main;
        Assert.Equal(-0.5f, cam.transform.position.y, 3);
        // Taps LISA's plate and waits 0.7 s, long enough for the camera flight the next assertions
        // expect to have ended.
        Tap(cam, GameObject.Find("Plate_LISA"), 0.7f);
        Assert.Equal(0f, cam.transform.position.x, 2); // the picture's 4x4 board, centred between the step arrows
        var drawable = Object.FindObjectOfType<ContourDrawable>();
        var picture = drawable.GetComponent<Renderer>().bounds;
        var shown = ScreenRect(cam, picture);
        // The picture's whole height must lie within the 720 px screen.
        Assert.True(shown.yMin >= 0f && shown.yMax <= Screen.height, shown.ToString());
        foreach (var button in Object.FindObjectsOfType<DrawingButton>())
        {
            // The button's hit box in world units is the collider size times the button's world
            // scale, centred on its transform, so a collider offset is not counted.
            var box = new Bounds(button.transform.position, Vector3.Scale(button.GetComponent<BoxCollider2D>().size, button.transform.lossyScale));
            // Buttons are drawn by the UI camera and the picture by the main one, so each box is
            // projected with its own camera, which puts both rects in the same screen pixels.
            var at = ScreenRect(UICamera, box);
            Assert.False(at.Overlaps(shown), button.name + " " + at + " over " + shown);
        }
        // Picking Green here sets the marker colour that the last colour assertion reads.
        Tap(UICamera, GameObject.Find("Green"));
        // The stroke runs along y = -1.6 world units, by the picture's lower edge, from x = -0.5
        // in 0.1 steps to about 0.5. It adds one point per frame while the button is held.
        Host.MoveMouse(cam.WorldToScreenPoint(new Vector3(-0.5f, -1.6f, 0f)));
        Host.MouseDown();
        for (float x = -0.4f; x <= 0.5f; x += 0.1f)
        {
            Host.RunFrames(1);
            Host.MoveMouse(cam.WorldToScreenPoint(new Vector3(x, -1.6f, 0f)));
        }
        Host.MouseUp();
        Host.RunFrames(1);
        // Completeness above zero is all the test needs: some paint registered.
        Assert.True(drawable.Completeness > 0f);
        Assert.Equal((Color32)Color.green, MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance.MarkerColor);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    /// <summary>
    /// A one-frame press and release on LOSHADKA's plate. The GameController keeps the plate, the
    /// start screen goes, DanceMode and the character's scenario object come up, and the play count
    /// pref reads 1 on this first play.
    /// </summary>
    [Fact]
    public void TappingAGalleryPlateRemembersItAndOpensItsMode()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(2);
        var plate = GameObject.Find("Plate_LOSHADKA");
        var bubbles = plate.transform.Find("Unit/Bubbles").GetComponent<Animation>();
        // The idle bubble loop is already running two frames after the load.
        Assert.True(bubbles.IsPlaying("anim-Bubbles"));

        var screen = Camera.main.WorldToScreenPoint(plate.transform.position);
        Host.SetMouse(screen, true);
        Host.RunFrames(1);
        Host.SetMouse(screen, false);
        Host.RunFrames(1);

        var game = MonoBehaviourSingleton<GameController>.Instance;
        Assert.Same(plate.GetComponent<GalleryPlateController>(), game._clickedPlate);
        Assert.Equal("LOSHADKA", game._clickedPlate.CharacterOriginal.name);
        Assert.False(GameObject.Find("StartScreen") != null);
        Assert.True(GameObject.Find("DanceMode").activeSelf);
        Assert.True(GameObject.Find("Scenario_LOSHADKA").activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt(GameController.PlaysPref));
    }

    /// <summary>
    /// SLON's plate carries a Lock child. The same tap leaves no clicked plate and keeps the start
    /// screen in place.
    /// </summary>
    [Fact]
    public void ALockedPlateStaysClosed()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(2);
        var plate = GameObject.Find("Plate_SLON");
        var screen = Camera.main.WorldToScreenPoint(plate.transform.position);
        Host.SetMouse(screen, true);
        Host.RunFrames(1);
        Host.SetMouse(screen, false);
        Host.RunFrames(1);
        Assert.NotNull(plate.transform.Find("Lock"));
        Assert.Null(MonoBehaviourSingleton<GameController>.Instance._clickedPlate);
        Assert.NotNull(GameObject.Find("StartScreen"));
    }

    // Where a camera shows a world box on the screen.
    static Rect ScreenRect(Camera cam, Bounds box)
    {
        // WorldToScreenPoint returns a Vector3 whose z is the depth, and the Vector2 conversion
        // drops it. The box's min and max corners give the rect's lower-left and upper-right only
        // when the camera is not rotated.
        Vector2 min = cam.WorldToScreenPoint(box.min), max = cam.WorldToScreenPoint(box.max);
        return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    /// <summary>
    /// Presses and releases in one frame with no extra frames (after = 0), then lets `wait` seconds
    /// of app time pass.
    /// </summary>
    static void Tap(Camera cam, GameObject go, float wait = 0.4f)
    {
        Tap(go.transform.position, cam, 0);
        Host.RunSeconds(wait);
    }

    // How far the beat clock is from the nearest beat.
    static float OffBeat(Caltavel_Info.SoundInfo music)
    {
        // Takes the time since the last beat or the time to the next one, whichever is smaller.
        // For example, with a 0.5 s beat and the clock at 0.48 s, this gives 0.02 s.
        return Mathf.Min(music.currTactTime, music.tactTime - music.currTactTime);
    }

    // Runs frames until the animation plays (at most 4 s of the app's time).
    static void UntilPlaying(Animation anim)
    {
        // Time.time counts from the app's start, not from this call, so after an earlier
        // RunSeconds(3f) the loop has only about 1 s left.
        while (!anim.isPlaying && Time.time < 4f)
        {
            Host.RunFrames(1);
        }
        Assert.True(anim.isPlaying);
    }

    /// <summary>
    /// The start screen picks one character and plays its Dance, and the loop looks for it frame by
    /// frame for up to 4 s. The dance is expected to start within 3/60 s (0.05 s) of a beat, with
    /// its bubbles bursting. Half a second later the frame is expected to dance too, both scaled
    /// up. 1.2 s after that the dance has stopped and the scale is back to 1.
    /// </summary>
    [Fact]
    public void StartScreenDancesARandomCharacterAndItsFrameOnTheBeat()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        var start = Caltavel_StartScrn.Instance;
        var dancers = Player.Scenes.Characters.Select(c => GameObject.Find("Plate_" + c).transform.Find("Unit/Frame/" + c + "/Character").GetComponent<Animation>()).ToArray();
        Animation dance = null;
        while (dance == null && Time.time < 4f)
        {
            Host.RunFrames(1);
            dance = dancers.FirstOrDefault(a => a.IsPlaying("Dance"));
        }
        Assert.NotNull(dance);
        Assert.InRange(OffBeat(start.bckgInfo), 0f, 3f / 60f);
        var plate = dance.GetComponentInParent<GalleryPlateController>().transform;
        var bubbles = plate.Find("Unit/Bubbles").GetComponent<Animation>();
        Assert.True(bubbles.IsPlaying("Bubbles-explosion"));
        var frame = plate.Find("Unit/Frame");
        Host.RunSeconds(0.5f);
        Assert.True(frame.GetComponent<Animation>().IsPlaying("Frame-dance"));
        Assert.InRange(dance.transform.localScale.y, 1.05f, 1.3f);
        Assert.InRange(frame.localScale.y, 1.01f, 1.1f);
        Assert.True(bubbles.IsPlaying("anim-Bubbles"));
        Host.RunSeconds(1.2f);
        Assert.False(dance.isPlaying);
        Assert.Equal(1f, dance.transform.localScale.y, 3);
    }

    /// <summary>
    /// After 3 s on the main screen, opening the purchase view for the locked product should start
    /// the Purchase pulse within 0.05 s of a beat of the start screen's music. Half a second on,
    /// Purchase is scaled between 1.05 and 1.1, and Restore matches it to four decimals.
    /// </summary>
    [Fact]
    public void BuyAndRestorePulseOnTheBeatWhileThePurchaseScreenIsOpen()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunSeconds(3f);
        Messenger.Broadcast<string, GameObject>(MS.mg_iapCreateUIView, Player.Scenes.LockedProduct, null);
        var view = GameObject.Find("InAppUIView").transform;
        var buy = view.Find("Purchase").GetComponent<Animation>();
        UntilPlaying(buy);
        Assert.InRange(OffBeat(Caltavel_StartScrn.Instance.bckgInfo), 0f, 3f / 60f);
        Host.RunSeconds(0.5f);
        Assert.InRange(buy.transform.localScale.y, 1.05f, 1.1f);
        Assert.Equal(buy.transform.localScale.y, view.Find("Restore").localScale.y, 4);
    }

    /// <summary>
    /// Viewer order traced by the taps: Prev from LISA shows SLON and parks LISA at x = -3000. Next
    /// returns to LISA, and Next again shows LOSHADKA and parks SLON. Play then runs the shown
    /// character's clip, and its Playing marker is expected to be off again within 1 s.
    /// </summary>
    [Fact]
    public void ViewerArrowsBrowseTheCharactersAndPlayRunsTheShownOne()
    {
        Host.LoadScene(Player.Scenes.ViewerScene);
        Host.RunFrames(2);
        var viewer = GameObject.Find("ViewerMode").transform;
        Assert.Equal(Vector3.zero, viewer.Find("LISA").localPosition);
        Tap(Camera.main, GameObject.Find("Prev"));
        Assert.Equal(Vector3.zero, viewer.Find("SLON").localPosition);
        Assert.Equal(-3000f, viewer.Find("LISA").localPosition.x);
        Tap(Camera.main, GameObject.Find("Next"));
        Tap(Camera.main, GameObject.Find("Next"));
        Assert.Equal(Vector3.zero, viewer.Find("LOSHADKA").localPosition);
        Assert.Equal(-3000f, viewer.Find("SLON").localPosition.x);

        Tap(Camera.main, GameObject.Find("Play"));
        Assert.True(viewer.Find("LOSHADKA").GetComponent<Animation>().IsPlaying("HORS_HEAD"));
        Assert.True(viewer.Find("Play/Playing").gameObject.activeSelf);
        Host.RunSeconds(1f);
        Assert.False(viewer.Find("Play/Playing").gameObject.activeSelf);
    }

    // RunClip: a tap plays the clip, the next one plays it back; while it plays the view's close button is off.
    [Fact]
    public void TappedClipPlaysForwardThenBackAndHoldsTheViewWhilePlaying()
    {
        Player.Scenes.MainCamera();
        Assert.NotNull(MonoBehaviourSingleton<InputMT>.Instance);
        var view = new GameObject("RateView");
        var close = view.AddComponent<CloseUIView>();
        var star = new GameObject("Star");
        star.transform.SetParent(view.transform, false);
        // The star stays inactive until the RunClip fields are set, so its Awake and OnEnable see
        // them filled in.
        star.SetActive(false);
        star.AddComponent<BoxCollider2D>();
        var clip = Player.Scenes.Clip("Star-spin", 0.5f);
        var anim = Player.Scenes.AddAnimation(star, clip);
        var run = star.AddComponent<RunClip>();
        run.animClip = clip;
        run.playGameObject = star;
        run.closeUIView = view;
        star.SetActive(true);
        // After the first tap and 0.1 s the clip plays forward with the close button still
        // enabled. A second tap and 0.5 s turn the close button off. A third tap turns it back on
        // and runs the clip backwards: its speed is negative and its time under 0.45 s of the 0.5
        // s clip.
        Tap(Camera.main, star, 0.1f);
        Assert.True(anim.IsPlaying("Star-spin"));
        Assert.True(close.enabled);
        Tap(Camera.main, star, 0.5f);
        Assert.False(close.enabled);
        Tap(Camera.main, star, 0.1f);
        Assert.True(close.enabled);
        Assert.True(anim["Star-spin"].speed < 0f && anim["Star-spin"].time < 0.45f);
    }
}

/// <summary>
/// Camera framing, touch glow, zoom and eye tracking, checked on the main scene or on a bare
/// camera.
/// </summary>
public class FlowCameraTests : EngineTest
{
    [Fact]
    public void MainCameraFramesTheDesignRectangleForTheScreen()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(1);
        // orthographicSize is half the view's height, so fitting a 12-unit width on 1280x720 takes
        // 12 / (1280/720) / 2 = 3.375. At 320 dpi that screen's 1469 px diagonal is 4.59 in.
        var cam = Camera.main;
        // A 4.6-inch phone: the small rectangle (12x6, the plate row), its width fits the wide screen.
        Assert.Equal(12f / (1280f / 720f) / 2f, cam.orthographicSize, 3);
        Assert.Equal(-0.5f, cam.transform.position.y, 3);

        // Portrait: the same 12 units across a 0.5625 aspect need 12 / 0.5625 / 2 ≈ 10.667, and
        // the camera keeps y = -0.5.
        Host.SetScreen(720, 1280, 320f);
        Host.RunFrames(1);
        Assert.Equal(12f / (720f / 1280f) / 2f, cam.orthographicSize, 3);
        Assert.Equal(-0.5f, cam.transform.position.y, 3);
    }

    [Fact]
    public void GlowFollowsTheTouchAndGoesHalfASecondAfterRelease()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(1);
        var touchCam = GameObject.Find("TouchCamera").GetComponent<Camera>();
        var at = new Vector2(900f, 500f);
        Host.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Began });
        Host.RunFrames(2);
        // "Glow(Clone)" is the name Unity gives an instantiated copy of an object named Glow.
        var glow = GameObject.Find("Glow(Clone)");
        Assert.NotNull(glow);
        // The glow's x and y must match the touch point as the touch camera projects it, and that
        // camera's size must follow the main camera's.
        var expected = touchCam.ScreenToWorldPoint(at);
        Assert.Equal(expected.x, glow.transform.position.x, 3);
        Assert.Equal(expected.y, glow.transform.position.y, 3);
        Assert.Equal(Camera.main.orthographicSize, touchCam.orthographicSize);

        Host.SetTouches();
        // 0.7 s is past the half second after release that the test name gives the glow.
        Host.RunSeconds(0.7f);
        Assert.Null(GameObject.Find("Glow(Clone)"));

        // A new touch soon after a release keeps its glow for as long as it is held.
        Host.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Began });
        Host.RunFrames(2);
        Host.SetTouches();
        Host.RunSeconds(0.2f);
        Host.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Began });
        Host.RunFrames(2);
        // The newest glow is taken to be the touch camera's last child.
        var held = touchCam.transform.GetChild(touchCam.transform.childCount - 1).gameObject;
        Host.RunSeconds(0.6f);
        // Unity's == reports a destroyed object as null, so this checks that the glow, held for
        // 0.6 s (past the half second), was not destroyed.
        Assert.False(held == null);
    }

    /// <summary>
    /// After 0.6 s the 0.5 s forward run has ended at size 0.5 × 6 / (1280/720) = 1.6875, a view
    /// exactly 6 units wide (2 × 1.6875 × 1.7778), at the given point. The 0.5 s reverse run is
    /// still going at 0.25 s, and by 0.6 s it is back at size 5 and the origin.
    /// </summary>
    [Fact]
    public void RestrictedAnimatorZoomsNoWiderThanTheLimitAndBack()
    {
        var cam = Player.Scenes.MainCamera(5f);
        var zoom = cam.AddComponent<RestrictedCameraAnimator>();
        Host.RunFrames(1);
        zoom.RunForward(new Vector3(2f, 1f, -10f), 4f, 6f, 0.5f);
        Host.RunSeconds(0.6f);
        Assert.False(zoom.IsRunning);
        Assert.Equal(0.5f * 6f / (1280f / 720f), cam.GetComponent<Camera>().orthographicSize, 3);
        Assert.Equal(new Vector3(2f, 1f, -10f), cam.transform.localPosition);
        zoom.RunReverse(0.5f);
        Host.RunSeconds(0.25f);
        Assert.True(zoom.IsRunning);
        Host.RunSeconds(0.35f);
        Assert.Equal(5f, cam.GetComponent<Camera>().orthographicSize, 3);
        Assert.Equal(new Vector3(0f, 0f, -10f), cam.transform.localPosition);
    }

    /// <summary>
    /// Pressing 3 units above the eye moves the pupil straight up to 0.2 local units with x at 0.
    /// Releasing over the eye and waiting 2.5 s brings it back to 0.
    /// </summary>
    [Fact]
    public void EyesFollowTheFingerAndReturn()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(1);
        var pupil = GameObject.Find("Plate_LISA").transform.Find("Unit/Frame/LISA/Character/Eye/Pupil");
        var eye = pupil.parent.position;
        Host.SetMouse(Camera.main.WorldToScreenPoint(eye + new Vector3(0f, 3f, 0f)), true); // above the plates
        Host.RunFrames(2);
        Assert.Equal(0f, pupil.localPosition.x, 2);
        Assert.Equal(0.2f, pupil.localPosition.y, 2);

        Host.SetMouse(Camera.main.WorldToScreenPoint(eye), false);
        Host.RunSeconds(2.5f);
        Assert.Equal(0f, pupil.localPosition.y, 2);
    }
}

/// <summary>
/// Single components on bare GameObjects: language flags, edition filter, fade, shuffle bag,
/// animated alpha and texture parts, hover sound, animation events and clip lists.
/// </summary>
public class FlowComponentTests : EngineTest
{
    /// <summary>
    /// SetParent with worldPositionStays false leaves the child's local position, rotation and
    /// scale at their defaults under the parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // The language panel as the scene holds it: the current language's entries (name, flag) and the choice's
    // entries (name, tick, flag).
    static Transform FlagPanel()
    {
        var panel = new GameObject("LangPanel");
        // Inactive while FlagOnOff's fields and the en and ru entries are made, so the component
        // first runs with the full tree in place.
        panel.SetActive(false);
        var flags = panel.AddComponent<FlagOnOff>();
        flags.langActive = Child(panel, "Active");
        flags.langSelection = Child(panel, "Selection");
        foreach (var lang in new[] { "en", "ru" })
        {
            var current = Child(flags.langActive, lang);
            Child(current, "Name");
            Child(current, "Flag");
            var entry = Child(flags.langSelection, lang);
            Child(entry, "Name");
            Child(entry, "Tick");
            Child(entry, "Flag");
        }
        panel.SetActive(true);
        return panel.transform;
    }

    /// <summary>
    /// The remote file sets FlagShow to 1. A panel built before the settings controller has had 1.5
    /// s keeps its flags hidden and its ru entry at x = 90, and is not changed later. A panel built
    /// after it shows the flags, with ru at x = 0.
    /// </summary>
    [Fact]
    public void LanguageFlagsShowOnlyOnceTheRemoteSettingSaysSo()
    {
        var file = System.IO.Path.Combine(DataDir, "remote.json");
        System.IO.File.WriteAllText(file, "{\"FlagShow\":1}");
        Host.RemoteSettingsFile = file;
        var before = FlagPanel();
        new GameObject("RemoteSettings").AddComponent<RemoteSettingsController>();
        Host.RunSeconds(1.5f);
        var after = FlagPanel();
        Host.RunFrames(1);
        Assert.False(before.Find("Active/en/Flag").gameObject.activeSelf);
        Assert.False(before.Find("Selection/ru/Flag").gameObject.activeSelf);
        Assert.Equal(90f, before.Find("Selection/ru").localPosition.x);
        Assert.True(after.Find("Active/en/Flag").gameObject.activeSelf);
        Assert.True(after.Find("Selection/ru/Flag").gameObject.activeSelf);
        Assert.Equal(0f, after.Find("Selection/ru").localPosition.x);
    }

    [Fact]
    public void EditionOnlyObjectsStayOnlyInTheirEdition()
    {
        // Inactive while appType is set, so JustToAppType starts with the edition it is given.
        GameObject Only(MageAppType type)
        {
            var go = new GameObject("Only_" + type);
            go.SetActive(false);
            go.AddComponent<JustToAppType>().appType = type;
            go.SetActive(true);
            return go;
        }
        var freemium = Only(MageAppType.freemium);
        var paid = Only(MageAppType.paid);
        Host.RunFrames(1);
        // After one frame the freemium object is kept and the paid one is destroyed, which Unity's
        // == reports as null. The test thus expects the running edition to be freemium.
        Assert.True(freemium != null && freemium.activeSelf);
        Assert.True(paid == null);
    }

    /// <summary>
    /// Fading is expected to start covering and clear in about 1 s, with alpha near 0.5 at 0.5 s
    /// and 0 at 1.1 s. BeginFade(1) brings it back to fully covered within 1.1 s.
    /// </summary>
    [Fact]
    public void FadeOverlayClearsAtStartAndCoversOnBeginFade()
    {
        var fading = new GameObject("Fading").AddComponent<Fading>();
        Host.RunSeconds(0.5f);
        Assert.InRange(GUI.color.a, 0.4f, 0.6f);
        Host.RunSeconds(0.6f);
        Assert.Equal(0f, GUI.color.a);
        fading.BeginFade(1);
        Host.RunSeconds(1.1f);
        Assert.Equal(1f, GUI.color.a);
    }

    [Fact]
    public void ShuffleBagGivesEveryValueOncePerRound()
    {
        // The range is inclusive: 2 to 5 gives four values. Each round of four draws, sorted, must
        // be exactly 2, 3, 4, 5, three rounds in a row.
        var bag = new RandomNotRepeat(2, 5);
        for (int round = 0; round < 3; round++)
        {
            Assert.Equal(new[] { 2, 3, 4, 5 }, Enumerable.Range(0, 4).Select(_ => bag.Next()).OrderBy(v => v));
        }
    }

    [Fact]
    public void AnimatedAlphaFadesTheMaterial()
    {
        var shadow = new GameObject("Shadow");
        shadow.AddComponent<MeshFilter>();
        var renderer = shadow.AddComponent<MeshRenderer>();
        // Red, so that the check on r shows the fade changes alpha only.
        renderer.material = new Material(Shader.Find("Unlit/Color")) { color = Color.red };
        shadow.AddComponent<MileNor.Anim.AlphaController>();
        var fade = new AnimationClip { name = "FadeOut" };
        // Alpha runs linearly from 1 at 0 s to 0 at 1 s on AlphaController, so it is about 0.5 at
        // 0.5 s, and once the clip has ended at 1.1 s it is 0.
        fade.SetCurve("", typeof(MileNor.Anim.AlphaController), "alpha", AnimationCurve.Linear(0f, 1f, 1f, 0f));
        Player.Scenes.AddAnimation(shadow, fade).Play("FadeOut");
        Host.RunSeconds(0.5f);
        Assert.InRange(renderer.material.color.a, 0.4f, 0.6f);
        Assert.Equal(1f, renderer.material.color.r);
        Host.RunSeconds(0.6f);
        Assert.Equal(0f, renderer.material.color.a);
    }

    [Fact]
    public void AnimatedIndexSwapsThePartsTexture()
    {
        var mouth = new GameObject("Mouth");
        mouth.AddComponent<MeshFilter>();
        var closed = new Texture2D(2, 2);
        var open = new Texture2D(2, 2);
        var renderer = mouth.AddComponent<MeshRenderer>();
        renderer.material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = closed };
        mouth.AddComponent<Beldero.Anim.BnAnimReplaceTextures>().textures = new Texture[] { closed, open };
        var talk = new AnimationClip { name = "Talk" };
        // The index runs from 0 to 2 over 1 s. At 0.3 s it is 0.6 and the first texture shows; at
        // 0.7 s it is 1.4 and the second shows. The fractional part is thus dropped, not rounded.
        talk.SetCurve("", typeof(Beldero.Anim.BnAnimReplaceTextures), "activeTextureIndex", AnimationCurve.Linear(0f, 0f, 1f, 2f));
        Player.Scenes.AddAnimation(mouth, talk).Play("Talk");
        Host.RunSeconds(0.3f);
        Assert.Same(closed, renderer.material.mainTexture);
        Host.RunSeconds(0.4f);
        Assert.Same(open, renderer.material.mainTexture);
    }

    // A part hidden in the scene and set to start on texture 1 shows it; a clip taking its index back to -1 hides
    // it again with its own texture.
    [Fact]
    public void APartShowsItsStartTextureAndHidesAgainAtIndexMinusOne()
    {
        var mouth = new GameObject("Mouth");
        mouth.AddComponent<MeshFilter>();
        var closed = new Texture2D(2, 2);
        var open = new Texture2D(2, 2);
        var renderer = mouth.AddComponent<MeshRenderer>();
        renderer.material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = closed };
        // The renderer starts off. With activeTextureIndex set to 1 before the first frame, the
        // part is expected to switch it on showing textures[1].
        renderer.enabled = false;
        var part = mouth.AddComponent<Beldero.Anim.BnAnimReplaceTextures>();
        part.textures = new Texture[] { closed, open };
        part.activeTextureIndex = 1;
        Host.RunFrames(1);
        Assert.True(renderer.enabled);
        Assert.Same(open, renderer.material.mainTexture);

        var hide = new AnimationClip { name = "Hide" };
        // A constant -1 over 0.2 s: at 0.1 s the renderer is off again and textures[0], the closed
        // one, is back on the material.
        hide.SetCurve("", typeof(Beldero.Anim.BnAnimReplaceTextures), "activeTextureIndex", AnimationCurve.Linear(0f, -1f, 0.2f, -1f));
        Player.Scenes.AddAnimation(mouth, hide).Play("Hide");
        Host.RunSeconds(0.1f);
        Assert.False(renderer.enabled);
        Assert.Same(closed, renderer.material.mainTexture);
    }

    // A hovered button's reaction clip, timed to the reaction's duration, plays the sound of its name in that time.
    [Fact]
    public void HoverReactionSoundLastsAsLongAsItsClip()
    {
        Player.Scenes.MainCamera();
        // The sound is 44100 samples at 44100 Hz, 1 s long like the 1 s Pop clip. With a 0.5 s
        // duration both run at twice their speed: clip speed 2 and pitch 2.
        Host.RegisterResource("Pop", AudioClip.Create("Pop", 44100, 1, 44100, false));
        var button = new GameObject("Hover", typeof(BoxCollider2D));
        // Inactive while the reaction's fields are set, for the same start-order reason as the
        // other builders here.
        button.SetActive(false);
        button.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        var pop = Player.Scenes.AddAnimation(button, Player.Scenes.Clip("Pop", 1f));
        var hover = button.AddComponent<ButtonSelectReaction>();
        hover.animObj = button;
        hover.animEnter = "Pop";
        hover.duration = 0.5f;
        button.SetActive(true);
        Assert.NotNull(MonoBehaviourSingleton<InputMT>.Instance);
        Host.RunFrames(2);
        // The press at the screen centre is expected to land on the 2x2 collider at the world
        // origin.
        Host.MoveMouse(new Vector2(Screen.width / 2f, Screen.height / 2f));
        Host.MouseDown();
        Host.RunFrames(2);
        Assert.Equal(2f, pop["Pop"].speed, 3);
        // The sound's object is found by AppConfig.prefixAutoObject plus "sound_" plus the clip
        // name.
        Assert.Equal(2f, GameObject.Find(AppConfig.prefixAutoObject + "sound_Pop").GetComponent<AudioSource>().pitch, 3);
        Host.MouseUp();
        Host.RunFrames(1);
    }

    [Fact]
    public void AnimationEventPutsTheRigControllerBack()
    {
        var rig = new GameObject("ArmCtrl");
        rig.transform.localPosition = new Vector3(3f, 1f, 0f);
        var marker = Child(rig, "Reseter");
        marker.AddComponent<ControllerReseter>();
        var reset = new AnimationClip { name = "Reset" };
        // The constant z curve gives the clip a 0.2 s length, so the event at 0.1 s fires while it
        // plays.
        reset.SetCurve("", typeof(Transform), "localPosition.z", AnimationCurve.Linear(0f, 0f, 0.2f, 0f));
        // The string names the ArmCtrl object. Its p and s parts carry the position 0, 0.5, 0 and
        // the scale 2, 2, 1 asserted below.
        reset.AddEvent(new AnimationEvent { time = 0.1f, functionName = "ResetController", stringParameter = "ArmCtrl:p=0,0.5,0;s=2,2,1;" });
        Player.Scenes.AddAnimation(marker, reset).Play("Reset");
        Host.RunSeconds(0.05f);
        // At 0.05 s the event has not fired and the rig keeps (3, 1, 0). By 0.15 s it has taken
        // the string's values.
        Assert.Equal(new Vector3(3f, 1f, 0f), rig.transform.localPosition);
        Host.RunSeconds(0.1f);
        Assert.Equal(new Vector3(0f, 0.5f, 0f), rig.transform.localPosition);
        Assert.Equal(new Vector3(2f, 2f, 1f), rig.transform.localScale);
    }

    /// <summary>
    /// The Open clip lasts 0.25 s and is set to repeat twice after a 30-frame delay. It is not
    /// playing at 0.4 s, playing at 0.6 s and 0.9 s, and stopped by 1.2 s.
    /// </summary>
    [Fact]
    public void ClipListPlaysEachAfterItsFrameDelayAndRepeats()
    {
        var door = new GameObject("Door");
        var anim = Player.Scenes.AddAnimation(door, Player.Scenes.Clip("Open", 0.25f));
        var intro = new GameObject("Intro");
        // Inactive while animClipItems is set, so the manager starts with its list filled in.
        intro.SetActive(false);
        intro.AddComponent<Mage.Anim.AnimClipsPlayManager>().animClipItems = new[]
        {
            new Mage.Anim.AnimClipsPlayManager.AnimationClipItem { clip = anim.clip, frameStart = 30f, repeat = 2 }
        };
        intro.SetActive(true);
        Host.RunSeconds(0.4f);
        Assert.False(anim.isPlaying);
        Host.RunSeconds(0.2f);
        Assert.True(anim.IsPlaying("Open"));
        Host.RunSeconds(0.3f);
        Assert.True(anim.IsPlaying("Open"));
        Host.RunSeconds(0.3f);
        Assert.False(anim.isPlaying);
    }

    /// <summary>
    /// The 1 s Talk clip fires ReplaceTexture at 0.5 s with "Mouth" and 1. With
    /// BnAnimEventDecorator on the animated object, the child Mouth part is expected to switch to
    /// textures[1]: closed at 0.3 s, open at 0.6 s.
    /// </summary>
    [Fact]
    public void AnimationEventSwapsTheNamedPartsTexture()
    {
        var character = new GameObject("Fox");
        var talk = new AnimationClip { name = "Talk" };
        talk.SetCurve("", typeof(Transform), "localScale.x", AnimationCurve.Linear(0f, 1f, 1f, 1f));
        talk.AddEvent(new AnimationEvent { time = 0.5f, functionName = "ReplaceTexture", stringParameter = "Mouth", intParameter = 1 });
        var anim = Player.Scenes.AddAnimation(character, talk);
        character.AddComponent<Beldero.Anim.BnAnimEventDecorator>();
        var mouth = new GameObject("Mouth");
        mouth.transform.SetParent(character.transform, false);
        mouth.AddComponent<MeshFilter>();
        var closed = new Texture2D(2, 2);
        var open = new Texture2D(2, 2);
        mouth.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture")) { mainTexture = closed };
        mouth.AddComponent<Beldero.Anim.BnAnimReplaceTextures>().textures = new Texture[] { closed, open };
        // One frame lets the new components start before the clip plays.
        Host.RunFrames(1);

        anim.Play("Talk");
        Host.RunSeconds(0.3f);
        Assert.Same(closed, mouth.GetComponent<MeshRenderer>().material.mainTexture);
        Host.RunSeconds(0.3f);
        Assert.Same(open, mouth.GetComponent<MeshRenderer>().material.mainTexture);
    }
}

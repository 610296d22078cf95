using System.Linq;
using Beldero.Utils;
using UnityEngine;
using Xunit;

public class DanceTests : EngineTest
{
    // The dance mode opened from its gallery plate, as the child reaches it.
    static void OpenDance()
    {
        OpenPlate("LOSHADKA");
    }

    [Fact]
    public void TappingADanceButtonSendsTheEventAndEndsTheButtonHint()
    {
        OpenDance();
        var uiCam = UICamera;
        Tap(uiCam, GameObject.Find("B_3A"));

        Assert.Contains(Host.Log, l => l.Contains("Analytics.CustomEvent DancePopularity {LOSHADKA=B_3A}"));
        Host.RunFrames(6);
        Assert.Equal(0.8f, GameObject.Find("B_3A").transform.Find("NB").localScale.x, 3);
        Assert.Equal(2, MonoBehaviourSingleton<DanceUIController>.Instance.buttonsAnim._lastIndex);

        // Tapping the already active button again leaves its animation playing.
        var buttonAnim = GameObject.Find("B_3A").GetComponent<Animation>();
        for (int i = 0; i < 120 && !buttonAnim.isPlaying; i++)
            Host.RunFrames(1);
        Assert.True(buttonAnim.isPlaying);
        Tap(uiCam, GameObject.Find("B_3A"));
        Host.RunFrames(3);
        Assert.True(buttonAnim.isPlaying);
    }

    // A dance button carrying Caltavel_Button (the engine's mouse message) files its own name with the dance.
    [Fact]
    public void ACaltavelButtonFilesItsNameWithTheDance()
    {
        OpenDance();
        var b = GameObject.Find("B_2A");
        Object.Destroy(b.GetComponent<DanceButton>());
        b.transform.position = Vector3.zero; // in the main camera's view, which the engine's mouse messages go by
        var button = b.AddComponent<Caltavel_Button>();
        button.n = 1;
        button.control = MonoBehaviourSingleton<DanceUIController>.Instance.buttonsAnim;
        Host.RunFrames(1);
        Tap(Camera.main, b);
        Assert.Contains(Host.Log, l => l.Contains("Analytics.CustomEvent DancePopularity {LOSHADKA=B_2A}"));
    }

    [Fact]
    public void RadioFadesTheMelodyOutAndTheNextOneIn()
    {
        OpenDance();
        var music = GameObject.Find("_fvtAuto_audioFon").GetComponent<AudioSource>();
        var radio = GameObject.Find("Radio");
        Tap(UICamera, radio);
        Assert.False(radio.GetComponent<BoxCollider2D>().enabled);
        Host.RunSeconds(0.25f);
        Assert.InRange(music.volume, 0.1f, 0.9f);
        Host.RunSeconds(4.5f); // past the radio hint's first show: the tap ended it
        Assert.False(radio.transform.GetChild(3).GetComponent<Animation>().isPlaying);

        Host.RunSeconds(2.5f);
        Assert.Equal("dance2", music.clip.name);
        Assert.True(music.isPlaying);
        Assert.Equal(1f, music.volume, 3);
        Assert.True(radio.GetComponent<BoxCollider2D>().enabled);
    }

    // The radio while the character dances: the dance goes on on the new melody's beat, each beat of dance2 falling
    // on one of the dance's accents (frames 15, 30, 45, 60).
    [Fact]
    public void TheDanceStaysOnTheBeatAcrossAMelodySwitch()
    {
        OpenDance();
        var uiCam = UICamera;
        Tap(uiCam, GameObject.Find("B_1A"));
        Host.RunSeconds(2f);
        Tap(uiCam, GameObject.Find("Radio"));
        Host.RunSeconds(2f);
        var info = MonoBehaviourSingleton<DanceUIController>.Instance.buttonsAnim._persInfo;
        Assert.Equal("dance2", info._currSound.soundName);
        var offBeat = new System.Collections.Generic.List<float>();
        for (int k = 0; k < 60; k++)
        {
            Host.RunFrames(1);
            float frame = info._anim[info._currAnim.animName].time * 60f % 15f;
            if (info._currSound.currTactTime < Time.deltaTime)
                offBeat.Add(Mathf.Min(frame, 15f - frame));
        }
        Assert.True(offBeat.Count >= 2);
        Assert.All(offBeat, f => Assert.InRange(f, 0f, 1.5f));
    }

    [Fact]
    public void HomeLeavesTheDanceScreenForTheGalleryAndFilesTheTimeSpent()
    {
        OpenDance();
        Host.RunSeconds(2f);
        Tap(UICamera, GameObject.Find("Home"));
        Assert.Contains(Host.Log, l => l.StartsWith("Analytics.CustomEvent GameTime {dance=2.0"));
        Host.RunSeconds(1.2f);
        Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(GameObject.Find("StartScreen"));
        Assert.Equal("fon", GameObject.Find("_fvtAuto_audioFon").GetComponent<AudioSource>().clip.name);
    }

    // With the remote settings FirstRate 1 and ViewRateNotDraw 2 (scene 0's services copy them into the prefs), the
    // way home from the dance passes the "rate us" view after the first play, then after every second; its button
    // goes on home.
    [Fact]
    public void RemoteRateSettingsSayAfterHowManyPlaysHomeShowsTheRateView()
    {
        Host.RemoteSettingsFile = System.IO.Path.Combine(DataDir, "remote.json");
        System.IO.File.WriteAllText(Host.RemoteSettingsFile, "{\"FirstRate\":1,\"ViewRateNotDraw\":2}");
        Host.LoadScene(0);
        Host.RunSeconds(3.1f); // the splash (its wait stops time), then the services' one-second wait for the settings
        OpenDance();
        var shown = new System.Collections.Generic.List<bool>();
        for (int play = 1; play <= 3; play++)
        {
            var uiCam = UICamera;
            Tap(uiCam, GameObject.Find("Home"));
            Host.RunSeconds(1.2f);
            shown.Add(GameObject.Find("RateView") != null);
            if (shown[^1])
            {
                Tap(uiCam, GameObject.Find("RateView/RateClose"));
                Host.RunSeconds(1.2f);
            }
            Assert.NotNull(GameObject.Find("StartScreen"));
            Tap(GameObject.Find("Plate_LOSHADKA").transform.position, after: 3);
        }
        Assert.Equal(new[] { true, false, true }, shown);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception")); // RateClose's event name is "", as the scene holds it
    }

    // The pipes puzzle (scene 4): the water waits in the pipe until dragged; from the balloon on it flows by
    // itself, fills the balloon, and the flower's listener plays its clip and its one-shot sound, which is then cleared;
    // the next puzzle's sub-listener switches it on, and it is done the same way.
    [Fact]
    public void DraggingTheWaterAlongThePipeFillsTheBalloonAndTheFlowerBlooms()
    {
        Host.LoadScene(4);
        Host.RunSeconds(1f);
        var system = Object.FindObjectOfType<PipeSystem>();
        var balloon = GameObject.Find("Balloon").transform.Find("water_drops").GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(63, GameObject.Find("Pipe").GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Assert.Equal(0f, system.PipeProgress);
        DragWater(0f);
        Assert.InRange(system.PipeProgress, 460f, 500f);
        Host.RunSeconds(4.5f);
        Assert.True(balloon.GetFloat("_FillAmount") > 1f);
        var flower = GameObject.Find("Flower");
        Assert.True(flower.GetComponent<Animation>().IsPlaying("Flower-bloom"));
        Assert.True(GameObject.Find("_auto_audio_Flower-bloom").GetComponent<AudioSource>().isPlaying);
        Assert.False(flower.GetComponent<PipeSystemAnimListener>().enabled);
        var next = GameObject.Find("NextPipes").GetComponent<PipeSystem>();
        Assert.True(next.enabled && next.PipeProgress == 0f); // the next puzzle's water waits for the finger
        Host.RunSeconds(1.5f);
        Assert.Null(GameObject.Find("_auto_audio_Flower-bloom"));

        DragWater(-300f);
        Host.RunSeconds(4.5f);
        Assert.True(GameObject.Find("NextFlower").GetComponent<Animation>().IsPlaying("Flower-bloom"));
        Assert.False(GameObject.Find("NextFlower").GetComponent<PipeSystemAnimListener>().enabled);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // A finger drags the water from the pipe's open end (at height y) to the balloon.
    static void DragWater(float y)
    {
        for (int k = 0; k <= 50; k++)
        {
            var w = k <= 40 ? new Vector3(-500f + 10f * k, y + 2.5f * k, 0f) : new Vector3(-100f + 10f * (k - 40), y + 100f, 0f);
            Host.SetMouse(Camera.main.WorldToScreenPoint(w), true);
            Host.RunFrames(1);
        }
        Host.SetMouse(Vector2.zero, false);
    }

    // The hands show the first taps; a dance button starts the opened character's dance on the next beat, then
    // the beat drives it (an accent a beat), and the button hands stop.
    [Fact]
    public void TheTappedDanceStartsOnTheBeatAfterTheHandsShowTheButtons()
    {
        OpenDance();
        Host.RunSeconds(4.5f);
        Assert.True(GameObject.Find("Radio").transform.GetChild(3).GetComponent<Animation>().IsPlaying("ShowHand-Radio"));
        Host.RunSeconds(3f);
        Assert.True(GameObject.Find("B_3A").transform.GetChild(2).GetComponent<Animation>().IsPlaying("ShowHand-L"));

        var anim = GameObject.Find("Scenario_LOSHADKA").transform.Find("LOSHADKA").GetComponent<Animation>();
        var beat = anim.GetComponent<Caltavel_Info>()._currSound;
        Tap(UICamera, GameObject.Find("B_5A"));
        for (int i = 0; i < 30 && !anim.IsPlaying("Dance"); i++)
            Host.RunFrames(1);
        Assert.InRange(beat.currTactTime, 0f, 3f / 60f);
        Host.RunSeconds(beat.tactTime);
        Assert.Equal(0.25f, anim["Dance"].time, 0.03f); // the next accent (frame 15)

        var nextHand = GameObject.Find("B_6A").transform.GetChild(2).GetComponent<Animation>();
        for (int i = 0; i < 360; i++, Host.RunFrames(1))
            Assert.False(nextHand.isPlaying);
    }

    // With purchases off, the main scene's locked plate (with its click, past the gate) offers the full version
    // (GFVController, booted by AppState); its close button, tapped through the UI camera, files the event and the view
    // goes after the close delay, clearing its view flag.
    [Fact]
    public void WithPurchasesOffTheLockOpensTheFullVersionOfferAndItsButtonClosesIt()
    {
        AppSettings.instance.iap.enabled = false;
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(40);
        Tap(Camera.main, GameObject.Find("BuyMenuOpen"));
        Assert.True(GameObject.Find("_auto_AudioClick").GetComponent<AudioSource>().isPlaying);
        Host.RunFrames(2);
        SwipeDown();
        var offer = GameObject.Find("GetFullVersionUIView");
        Assert.Same(GameObject.Find("UIContainer").transform, offer.transform.parent);
        Assert.True(AppState.instance.isShowUIView);

        Tap(GameObject.Find("UIViewCamera").GetComponent<Camera>(), offer.transform.Find("Close").gameObject);
        Assert.Contains(Host.Log, l => l.Contains("Analytics.CustomEvent GetFullVersionButton {action=close}"));
        Host.RunSeconds(0.3f);
        Assert.True(offer == null);
        Assert.False(AppState.instance.isShowUIView);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // The main scene's camera starts the background music once; it outlives reloads of the main scene without
    // restarting, pauses in another scene (its RestartFonAudio, set to the main scene) and goes on when back.
    [Fact]
    public void BackgroundMusicStartsOnceAndPausesOutsideItsScene()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunSeconds(1f);
        var music = GameObject.Find("_fvtAuto_audioFon").GetComponent<AudioSource>();
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunSeconds(1f);
        Assert.Single(Object.FindObjectsOfType<AudioSource>(), a => a.name == "_fvtAuto_audioFon");
        Assert.True(music.isPlaying);
        Assert.InRange(music.time, 1.9f, 2.1f);

        Host.LoadScene(3);
        Host.RunSeconds(1f);
        Assert.False(music.isPlaying);
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunSeconds(0.5f);
        Assert.True(music.isPlaying);
        Assert.InRange(music.time, 2.4f, 2.6f);
    }

    // A scenario sound sent to a mixer group plays through that group of the app's mixer, and its object goes
    // when the clip ends.
    [Fact]
    public void AScenarioSoundPlaysThroughItsMixerGroupAndEnds()
    {
        Host.RegisterResource("Sounds/splash", AudioClip.Create("splash", 22050, 1, 44100, false));
        var sound = ScenarioUtils.PlaySound("Sounds/splash", 0.5f, group_name: "SFX");
        var source = sound.GetComponent<AudioSource>();
        Assert.Equal("SFX", source.outputAudioMixerGroup.name);
        Assert.True(source.isPlaying);
        Host.RunSeconds(0.6f);
        Assert.True(sound == null);
    }
}

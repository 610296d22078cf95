using System.Linq;
using Beldero.Utils;
using UnityEngine;
using Xunit;

// The scene components the Player's scenes hold, reached by taps as the child reaches them.
public class SceneComponentTests : EngineTest
{
    static AudioSource Sound(string clip) =>
        Object.FindObjectsOfType<AudioSource>().FirstOrDefault(a => a.clip != null && a.clip.name == clip && a.isPlaying);

    // A colour button's tap sounds its "Select" animation and a stroke the brush's paint loop, both through the
    // mixer's SFX group as the app's mixer settings map them.
    [Fact]
    public void DrawingSoundsPlayThroughTheSfxGroup()
    {
        OpenPlate("LISA");
        Tap(UICamera, GameObject.Find("Red"));
        Assert.Equal("SFX", Sound("Select").outputAudioMixerGroup.name);

        Host.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(-1f, 0f, 0f)), true);
        Host.RunFrames(1);
        for (int i = 1; i <= 10; i++)
        {
            Host.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(-1f + 0.2f * i, 0f, 0f)), true);
            Host.RunFrames(1);
        }
        var paint = Sound("paint");
        Assert.Equal("SFX", paint.outputAudioMixerGroup.name);
        Assert.True(paint.volume > 0f);
        Host.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(1f, 0f, 0f)), false);
        Host.RunFrames(1);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // The radio's dot slides out with its sound, moves to the next place and slides back in.
    [Fact]
    public void RadioTapMovesItsDotToTheNextPlace()
    {
        OpenPlate("LOSHADKA");
        var dot = GameObject.Find("Radio").transform.Find("Dot");
        Tap(UICamera, dot.parent.gameObject);
        Assert.Equal("SFX", Sound("Dot_out").outputAudioMixerGroup.name);
        Assert.Equal(-60f, dot.localPosition.x);
        Host.RunSeconds(0.4f);
        Assert.Equal(0f, dot.localPosition.x);
        Assert.True(dot.GetComponent<Animation>().IsPlaying("Dot_in"));
    }

    // The settings view's links open the home page, a support mail and the privacy page, each past the parental gate.
    [Fact]
    public void SettingsLinksOpenTheirPagesPastTheGate()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(40);
        Tap(GameObject.Find("Settings").transform.position);
        Host.RunSeconds(1f);
        foreach (var link in new[] { "HomePage", "Support", "Privacy" })
        {
            Tap(GameObject.Find(link).transform.position, GameObject.Find("UIViewCamera").GetComponent<Camera>());
            Host.RunSeconds(0.5f);
            SwipeDown();
        }
        Assert.Equal("http://home.example", Host.OpenedUrls[0]);
        Assert.StartsWith("mailto:support@app-support.example?subject=Support%20for", Host.OpenedUrls[1]);
        Assert.Equal("http://home.example/privacy", Host.OpenedUrls[2]);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // With the remote settings FirstRate 1 and RateType 2, the rate view on the way home from the dance asks for the
    // review at once (ReviewButtonIOS) and opens the store review page past the parental gate (ReviewButton).
    [Fact]
    public void RateViewButtonsOpenTheReview()
    {
        Host.RemoteSettingsFile = System.IO.Path.Combine(DataDir, "remote.json");
        System.IO.File.WriteAllText(Host.RemoteSettingsFile, "{\"FirstRate\":1,\"RateType\":2}");
        Host.LoadScene(0);
        Host.RunSeconds(3.1f);
        OpenPlate("LOSHADKA");
        Tap(UICamera, GameObject.Find("Home"));
        Host.RunSeconds(1.2f);
        Tap(UICamera, GameObject.Find("RateView/ReviewIOS"));
        Assert.Equal(new[] { "market://details?id=com.example.app" }, Host.OpenedUrls);
        Tap(UICamera, GameObject.Find("RateView/Review"));
        Host.RunSeconds(0.5f);
        Assert.Single(Host.OpenedUrls); // the gate first
        SwipeDown();
        Assert.Equal(2, Host.OpenedUrls.Count);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // The drawing scenario plays the picture's frame animation when it shows the picture: two frames, then the
    // picture's own texture again; the frames are white before painting and in the picture's average colour after it.
    [Fact]
    public void DrawingPictureStepsThroughItsFrames()
    {
        OpenPlate("LISA");
        var picture = Object.FindObjectOfType<ContourDrawable>().gameObject;
        var frames = picture.GetComponent<Beldero.Anim.BnAnimReplaceTextures>().textures;
        Host.RunSeconds(0.2f);
        Assert.Same(frames[0], picture.GetComponent<MeshRenderer>().material.mainTexture);
        Assert.Equal(Color.white, picture.GetComponent<MeshRenderer>().material.color);
        Host.RunSeconds(0.5f);
        Assert.Same(frames[1], picture.GetComponent<MeshRenderer>().material.mainTexture);
        Host.RunSeconds(1f);
        var own = picture.GetComponent<MeshRenderer>().material.mainTexture;
        Assert.True(own != null && own != frames[0] && own != frames[1]);

        Tap(UICamera, GameObject.Find("Yellow"));
        Tap(UICamera, GameObject.Find("Cheat"));
        Tap(UICamera, GameObject.Find("NextStep"));
        Tap(UICamera, GameObject.Find("PrevStep"));
        Host.RunSeconds(0.2f);
        Assert.Same(frames[0], picture.GetComponent<MeshRenderer>().material.mainTexture);
        var tint = picture.GetComponent<MeshRenderer>().material.color;
        Assert.True(tint.r > 0.9f && tint.g > 0.9f && tint.b < 0.1f, tint.ToString());
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // The language menu's flags: hidden (the choices moved to x 90) until the remote setting FlagShow is 1.
    [Fact]
    public void LanguageFlagsFollowTheRemoteFlagShow()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(2);
        Assert.False(GameObject.Find("LangMenu/LangActive/Active_en").transform.Find("Flag").gameObject.activeSelf);
        Assert.Equal(90f, GameObject.Find("LangMenu/LangSelection/Choice_ru").transform.localPosition.x);

        Restart();
        Host.RemoteSettingsFile = System.IO.Path.Combine(DataDir, "remote.json");
        System.IO.File.WriteAllText(Host.RemoteSettingsFile, "{\"FlagShow\":1}");
        Host.LoadScene(0);
        Host.RunSeconds(3.1f);
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(2);
        Assert.True(GameObject.Find("LangMenu/LangActive/Active_en").transform.Find("Flag").gameObject.activeSelf);
        Assert.True(GameObject.Find("LangMenu/LangSelection/Choice_ru").transform.Find("Flag").gameObject.activeSelf);
    }
}

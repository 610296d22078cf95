using System.Linq;
using Beldero.Utils;
using UnityEngine;
using Xunit;

public class DanceTests : EngineTest
{
    static void Tap(Camera cam, GameObject go)
    {
        var screen = cam.WorldToScreenPoint(go.transform.position);
        Host.SetMouse(screen, true);
        Host.RunFrames(1);
        Host.SetMouse(screen, false);
        Host.RunFrames(1);
    }

    // The dance mode opened from its gallery plate, as the child reaches it.
    static void OpenDance()
    {
        Host.LoadScene(1);
        Host.RunFrames(40);
        Tap(Camera.main, GameObject.Find("Plate_LOSHADKA"));
        Host.RunFrames(2);
    }

    [Fact]
    public void TappingADanceButtonSendsTheEventAndEndsTheButtonHint()
    {
        OpenDance();
        var uiCam = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
        Tap(uiCam, GameObject.Find("B_3A"));

        Assert.Contains(Host.Log, l => l.Contains("Analytics.CustomEvent DancePopularity {LOSHADKA=B_3A}"));
        Host.RunFrames(6);
        Assert.Equal(0.8f, GameObject.Find("B_3A").transform.Find("NB").localScale.x, 3);
        Assert.Equal(2, MonoBehaviourSingleton<DanceUIController>.Instance.buttonsAnim._lastIndex);
    }

    [Fact]
    public void RadioFadesTheMelodyOutAndTheNextOneIn()
    {
        OpenDance();
        var music = GameObject.Find("_fvtAuto_audioFon").GetComponent<AudioSource>();
        var radio = GameObject.Find("Radio");
        Tap(GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>(), radio);
        Assert.False(radio.GetComponent<BoxCollider2D>().enabled);
        Host.RunSeconds(0.25f);
        Assert.InRange(music.volume, 0.1f, 0.9f);

        Host.RunSeconds(7f);
        Assert.Equal("dance2", music.clip.name);
        Assert.True(music.isPlaying);
        Assert.Equal(1f, music.volume, 3);
        Assert.True(radio.GetComponent<BoxCollider2D>().enabled);
    }

    [Fact]
    public void HomeLeavesTheDanceScreenForTheGallery()
    {
        OpenDance();
        Tap(GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>(), GameObject.Find("Home"));
        Host.RunSeconds(1.2f);
        Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(GameObject.Find("StartScreen"));
        Assert.Equal("fon", GameObject.Find("_fvtAuto_audioFon").GetComponent<AudioSource>().clip.name);
    }
}

using System.Linq;
using Beldero.Utils;
using UnityEngine;
using Xunit;

// The scene components the Player's scenes hold, reached by taps as the child reaches them.
public class SceneComponentTests : EngineTest
{
    static Camera UICamera => GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();

    static AudioSource Sound(string clip) =>
        Object.FindObjectsOfType<AudioSource>().FirstOrDefault(a => a.clip != null && a.clip.name == clip && a.isPlaying);

    void OpenPlate(string character)
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(40);
        Tap(Camera.main, GameObject.Find("Plate_" + character));
        Host.RunFrames(2);
    }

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
}

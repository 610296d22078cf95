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
}

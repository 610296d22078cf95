using System.Linq;
using UnityEngine;
using Xunit;

// Scene 0 as the Player's start plays it: the splash, the logo and its scenario, the tap, the fade into the benchmark
// (scene 1), which goes on to Main.
public class LogoSceneTests : EngineTest
{
    static string Active => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    [Fact]
    public void LogoStaysHiddenAndTimeStoppedUntilTheSplashIsOver()
    {
        Host.LoadScene(0);
        Host.RunSeconds(1.9f);
        Assert.Null(GameObject.Find("Logo"));
        Assert.Equal(0f, Time.timeScale);

        Host.RunSeconds(0.2f);
        Assert.True(GameObject.Find("Logo").activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Same(GameObject.Find("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>(), UnityEngine.EventSystems.EventSystem.current); // the guard woke the scene's one
    }

    // With no tap, the logo's scenario plays the logo's clip and ends: the fader flashes (collecting the marked
    // assets) into the benchmark, which measures and loads Main.
    [Fact]
    public void LogoScenarioEndFadesThroughTheBenchmarkIntoMain()
    {
        Host.LoadScene(0);
        Host.RunSeconds(3.9f);
        Assert.Equal("Logo", Active);
        Host.RunSeconds(0.4f);
        Assert.Equal("Main", Active);
        string[] order = { "Scenario: play Logo", "Scenario: end", "Garbage: destroyed: UnityEngine.Material", "Painting total" };
        var at = order.Select(s => Host.Log.FindIndex(l => l.Contains(s))).ToArray();
        Assert.True(at[0] >= 0 && at.Zip(at.Skip(1), (a, b) => a < b).All(x => x), string.Join("\n", Host.Log));
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // A tap within LogoTap's first second is ignored; one after it fades into the next scene before the scenario ends.
    [Fact]
    public void LogoTapAfterItsLockFadesOn()
    {
        Host.LoadScene(0);
        Host.RunSeconds(2.1f);
        var logo = GameObject.Find("Logo");
        Tap(logo.transform.position);
        Host.RunSeconds(0.5f);
        Assert.Equal("Logo", Active);

        Host.RunSeconds(0.5f);
        Tap(logo.transform.position);
        Host.RunSeconds(0.3f);
        Assert.Equal("Main", Active);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Scenario: end"));
    }
}

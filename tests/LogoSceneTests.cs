using UnityEngine;
using Xunit;

public class LogoSceneTests : EngineTest
{
    [Fact]
    public void LogoStaysHiddenAndTimeStoppedUntilTheSplashIsOver()
    {
        Host.LoadScene(0);
        var logo = GameObject.Find("Logo");
        Assert.Null(logo);
        Assert.Equal(0f, Time.timeScale);

        Host.RunFrames(1);
        Assert.True(GameObject.Find("Logo").activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameObject.Find("Splash").GetComponent<WaitForSplashScreen>().enabled);
        Assert.Same(GameObject.Find("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>(), UnityEngine.EventSystems.EventSystem.current); // the guard woke the scene's one
    }

    // The logo's scenario reaching its end loads the main scene through the fader, no tap needed.
    [Fact]
    public void LogoScenarioEndFlashesIntoTheMainScene()
    {
        Player.Scenes.MainCamera();
        new GameObject("Logo", typeof(BoxCollider)).AddComponent<LogoTap>();
        new GameObject("SceneFader").AddComponent<SceneFader>();
        var scenario = new GameObject("LogoScenario");
        scenario.SetActive(false);
        var player = scenario.AddComponent<ScenarioPlayer>();
        player.UseText = true;
        player.source_code = new TextWithFields { lines = new[] { "wait 1.2", "end" }, objects = new Object[0] };
        scenario.SetActive(true);
        Host.RunSeconds(1.1f);
        Assert.NotNull(GameObject.Find("Logo"));
        Host.RunSeconds(0.5f);
        Assert.Equal(Player.Scenes.MainScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(GameObject.Find("StartScreen"));
    }
}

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
    }
}

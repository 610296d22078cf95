/*
 * Runs the app under the test host and checks startup and core services: each platform's start
 * picks its store's settings and reaches Main without errors, and local prefs survive a save and
 * restart while an unreadable file gives an empty store. It also checks that a global singleton
 * lives across scene loads while a scene singleton is made again, and that flagged runtime assets
 * are destroyed. PoolTests checks that a pool reuses, decays and clears its objects.
 */
using System.IO;
using Beldero.Utils;
using UnityEngine;
using Xunit;

public class CoreTests : EngineTest
{
    // A start built for each platform reads its store's settings assets (PrjSettings names the store) and reaches Main.
    [Theory]
    [InlineData(RuntimePlatform.OSXEditor, "AppSettings_unityeditor_std")]
    [InlineData(RuntimePlatform.Android, "AppSettings_android_google")]
    [InlineData(RuntimePlatform.IPhonePlayer, "AppSettings_ios_apple")]
    public void EachPlatformStartsWithItsStoresSettingsAndReachesMain(RuntimePlatform platform, string appSettings)
    {
        // The platform is set before scene 0 loads because the expected settings asset differs per
        // platform.
        Host.Platform = platform;
        AppStatics.Restore();
        Player.Scenes.Register();
        Host.LoadScene(0);
        Host.RunSeconds(4.5f);
        Assert.Equal(appSettings, AppSettings.assetFullName);
        Assert.Equal(3, AppSettings.instance.scene.bannerIndex);
        Assert.Equal("Main", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // Any log line that mentions an exception or starts with the error tag fails the start.
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception") || l.StartsWith("[Error]"));
    }

    [Fact]
    public void LocalPrefsAreSavedToTheirFileAndReadBackAfterARestart()
    {
        MgLocalPrefs.instance.SetInt("launches", 3);
        MgLocalPrefs.instance["lang"] = "ru";
        Assert.True(MgLocalPrefs.instance.Save());
        Assert.True(File.Exists(Path.Combine(DataDir, "mglocalprefs.bytes ")));

        // After Restart, both values are expected back from the file that Save wrote.
        Restart();
        int launches = 0;
        Assert.True(MgLocalPrefs.instance.GetInt("launches", ref launches));
        Assert.Equal(3, launches);
        Assert.Equal("ru", MgLocalPrefs.instance["lang"]);

        // A missing key must make GetInt return false and leave the ref value untouched, so 7
        // survives.
        int missing = 7;
        Assert.False(MgLocalPrefs.instance.GetInt("missing", ref missing));
        Assert.Equal(7, missing);
        Assert.False(MgLocalPrefs.instance.HasKey("missing"));
    }

    [Fact]
    public void AnUnreadablePrefsFileGivesAnEmptyStore()
    {
        // Text that is not base64 is expected to make Load return false, not throw.
        File.WriteAllText(Path.Combine(DataDir, "mglocalprefs.bytes "), "not base64 ***");
        Assert.False(MgLocalPrefs.instance.Load());
        Assert.Empty(MgLocalPrefs.instance.GetKeys());
    }

    [Fact]
    public void GlobalSingletonOutlivesSceneLoadsAndSceneSingletonIsMadeAgain()
    {
        Host.LoadScene(0);
        var analytics = AnalyticsService.instance;
        Assert.Equal("_autoGlobal_AnalyticsService", analytics.gameObject.name);
        Assert.Equal("_autoGlobal_Singleton", analytics.transform.parent.name);
        var pools = MonoBehaviourSingleton<PoolManager>.Instance;
        Assert.NotNull(pools);

        // The check waits one frame after the reload because Unity destroys objects at the end of
        // a frame; the old PoolManager then compares equal to null through Unity's overloaded ==.
        Host.LoadScene(0);
        Host.RunFrames(1);
        Assert.Same(analytics, AnalyticsService.instance);
        Assert.True(pools == null);
        Assert.NotNull(MonoBehaviourSingleton<PoolManager>.Instance);

        analytics.TrackScreen("Gallery");
        Assert.Contains(Host.Log, line => line.Contains("Location") && line.Contains("Gallery"));
    }

    [Fact]
    public void RuntimeAssetsMarkedForCollectionAreDestroyedOthersStay()
    {
        var marked = new Texture2D(4, 4).MarkGC();
        var kept = new Texture2D(4, 4);
        // Only the texture flagged by MarkGC is expected to be destroyed after collection plus one
        // frame.
        RuntimeAssets.GCCollect();
        Host.RunFrames(1);
        Assert.True(marked == null);
        Assert.False(kept == null);
    }
}

public class PoolTests : EngineTest
{
    [Fact]
    public void PoolReusesReleasedObjectsDecaysTheExcessAndClears()
    {
        Host.LoadScene(0);
        var pool = new Pool<Transform>(new CanvasPainter.TextureTile.Gate_Transform(), "tiles-test", decay: 0.5f);
        var taken = new[] { pool.Take(), pool.Take(), pool.Take(), pool.Take() };
        Assert.Equal(4, pool.countActive);
        foreach (var t in taken)
            pool.Release(t);
        Assert.False(taken[0].gameObject.activeSelf);
        Assert.Contains(pool.Take(), taken);
        Assert.Equal(1, pool.countActive);

        Host.RunSeconds(5f);
        // With decay 0.5, five idle seconds are expected to shed some of the released objects.
        Assert.True(pool.count < 4);

        pool.Clear();
        // After Clear, no idle objects are left in the count, only those still taken.
        Assert.Equal(pool.countActive, pool.count);
    }
}

using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Push, cross-promotion, app links, review, URL buttons, analytics and remote settings (issue 11).
public class PromoTests : EngineTest
{
    public PromoTests()
    {
        foreach (var t in new[] { typeof(MgLocalPrefs) })
        {
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Where(f => !f.IsLiteral && !f.IsInitOnly))
            {
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
        }
    }

    static GameObject StartScene()
    {
        Player.Scenes.MainCamera();
        var ui = new GameObject("UIContainer");
        Assert.NotNull(AppState.instance);
        Assert.NotNull(Beldero.Utils.MonoBehaviourSingleton<InputMT>.Instance);
        Host.RunFrames(3);
        return ui;
    }

    static T Button<T>(GameObject parent, Vector3 position) where T : ButtonWidget
    {
        var go = new GameObject(typeof(T).Name, typeof(BoxCollider));
        go.transform.parent = parent.transform;
        go.transform.localPosition = position;
        go.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 1f);
        var button = go.AddComponent<T>();
        button.widgetSettings = new ButtonWidget.ButtonWidgetSettings { isTouchEffect = false, parentalGate = false, touchEffect = new TouchEffectParameters() };
        return button;
    }

    static void Tap(Vector3 world)
    {
        Vector2 screen = Camera.main.WorldToScreenPoint(world);
        Host.SetMouse(screen, true);
        Host.RunFrames(1);
        Host.SetMouse(screen, false);
        Host.RunFrames(2);
    }

    [Fact]
    public void UrlHomeAndSupportButtonsOpenTheirAddresses()
    {
        var ui = StartScene();
        Button<UrlHomeButton>(ui, new Vector3(-4f, 0f, 0f));
        Button<SupportButton>(ui, new Vector3(4f, 0f, 0f));
        Host.RunFrames(2);

        Tap(new Vector3(-4f, 0f, 0f));
        Assert.Equal(new[] { AppSettings.instance.ui.uriHome }, Host.OpenedUrls);
        Tap(new Vector3(4f, 0f, 0f));
        Assert.Equal(2, Host.OpenedUrls.Count);
        Assert.StartsWith("mailto:", Host.OpenedUrls[1]);
        Assert.Contains(Host.Log, l => l.StartsWith("Analytics.CustomEvent") && l.Contains("UrlHomeButton") && l.Contains("action=touch"));
    }

    [Fact]
    public void RemoteSettingsAreCopiedIntoPlayerPrefs()
    {
        var file = System.IO.Path.Combine(DataDir, "remote.json");
        System.IO.File.WriteAllText(file, "{\"ViewRate\":7,\"FlagShow\":1,\"Locks_Android\":20,\"RateType\":1}");
        Host.RemoteSettingsFile = file;
        StartScene();
        new GameObject("RemoteSettings").AddComponent<RemoteSettingsController>();
        Host.RunSeconds(2f);

        Assert.Equal(7, PlayerPrefs.GetInt("ViewRate"));
        Assert.Equal(1, PlayerPrefs.GetInt("FlagShow"));
        Assert.Equal(12, PlayerPrefs.GetInt("Locks"));
        Assert.Equal(1, PlayerPrefs.GetInt("RateType"));
        Assert.Equal(1, PlayerPrefs.GetInt("isFirstZapusk"));
    }

    [Fact]
    public void OpenedPushDownloadsItsBannerAndKeepsTheAdvertisedApp()
    {
        var tex = new Texture2D(128, 128, TextureFormat.ARGB32, false);
        var rnd = new System.Random(1);
        for (int y = 0; y < 128; y++)
        {
            for (int x = 0; x < 128; x++)
            {
                tex.SetPixel(x, y, new Color32((byte)rnd.Next(256), (byte)rnd.Next(256), (byte)rnd.Next(256), 255));
            }
        }
        var png = System.IO.Path.Combine(DataDir, "banner.png");
        System.IO.File.WriteAllBytes(png, tex.EncodeToPNG());
        StartScene();
        new GameObject("Push").AddComponent<ZalteRex.Services.Push.OneSignalPushController>();
        Host.RunSeconds(1f);

        OneSignal.DeliverOpened(new OSNotificationOpenedResult { notification = new OSNotification { payload = new OSNotificationPayload
        {
            title = "New app",
            additionalData = new System.Collections.Generic.Dictionary<string, object> { { "banner", "file://" + png }, { "bundleID", "com.example.other" } },
        } } });
        for (int i = 0; i < 300 && !Host.Log.Any(l => l.Contains("state=banner_")); i++)
        {
            Host.RunFrames(1);
            System.Threading.Thread.Sleep(5);
        }

        Assert.Equal(128, ZalteRex.Services.Push.PushNotificationState.banner.width);
        Assert.Equal("com.example.other", ZalteRex.Services.Push.PushNotificationState.appID);
        Assert.Contains(Host.Log, l => l.Contains("state=banner_loaded"));
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("[Exception]"));
    }

    [Fact]
    public void ReviewButtonsOpenTheStorePage()
    {
        var ui = StartScene();
        Button<ReviewButton>(ui, new Vector3(-4f, 0f, 0f));
        PlayerPrefs.SetInt("RateType", 2);
        Button<ReviewButtonIOS>(ui, new Vector3(4f, 0f, 0f)).widgetSettings.parentalGate = true;
        Host.RunFrames(2);

        Tap(new Vector3(4f, 0f, 0f));
        Assert.Null(GameObject.Find("ParentalGateUIView(Clone)"));
        Assert.Single(Host.OpenedUrls);
        Assert.StartsWith("market://details?id=", Host.OpenedUrls[0]);
        Tap(new Vector3(4f, 0f, 0f));
        Assert.Single(Host.OpenedUrls);
        Tap(new Vector3(-4f, 0f, 0f));
        Assert.Equal(new[] { Host.OpenedUrls[0], Host.OpenedUrls[0] }, Host.OpenedUrls);
    }
}

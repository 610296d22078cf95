/*
 * Drives the app's promotion features end to end inside the engine test host: URL, support and
 * review buttons, push notifications with banners, app links, cross-promotion icons and banners,
 * the timed review prompt, remote settings and the user id. Each test builds a scene with
 * StartScene, places collider buttons with Button, advances frames through Host, and asserts on
 * Host.OpenedUrls, Host.Log and scene objects. Remote, Put and StartPromo share the settings
 * dictionary, the port and the lazily started storage server. Put writes files under the data
 * folder's storage tree and starts the server on first use, while Remote writes remote.json
 * pointing the storage address at that same port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOVIA.FileStorage;
using RENNOVIA.Services.DynamicLinks;
using UnityEngine;
using Xunit;

// Push, cross-promotion, app links, review, URL buttons, analytics and remote settings.
public class PromoTests : EngineTest, IDisposable
{
    /// <summary>
    /// Collects every remote setting written by Remote, so later calls keep earlier keys; each call
    /// serializes the whole dictionary into remote.json again.
    /// </summary>
    readonly Dictionary<string, object> settings = new Dictionary<string, object>();
    /// <summary>
    /// Picked once per instance, so the storage address written by Remote and the server started by
    /// Put always agree on the port.
    /// </summary>
    readonly int port = StorageServer.Server.FreePort();
    /// <summary>
    /// Stays null until the first Put, so tests that never serve files start no server; Dispose
    /// allows for that through the null-conditional call.
    /// </summary>
    StorageServer.Server server;

    /// <summary>
    /// Declared with new and reached through the class's own IDisposable declaration, so this runs
    /// instead of the base method; the server is stopped first, then the base teardown still runs.
    /// </summary>
    public new void Dispose()
    {
        server?.Dispose();
        base.Dispose();
    }

    // Remote settings from a file, the storage address among them pointing at the in-process storage server.
    void Remote(params (string key, object value)[] values)
    {
        // The storage address and account are written on every call, so a caller passing only its
        // own keys still points storage at this server's port; each key's text comes from
        // RennoviaAnalyticsKey with SetStore.
        settings[new RennoviaAnalyticsKey("ss", "ovhUrl").SetStore().ToString()] = "http://127.0.0.1:" + port + "/v1/";
        settings[new RennoviaAnalyticsKey("ss", "ovhAcc").SetStore().ToString()] = "acc";
        // Caller values are applied after the storage keys and can overwrite them; a key given
        // twice keeps its last value.
        foreach (var (key, value) in values)
            settings[key] = value;
        var file = Path.Combine(DataDir, "remote.json");
        File.WriteAllText(file, Newtonsoft.Json.JsonConvert.SerializeObject(settings));
        // ForceUpdate makes the new file be read at once, and the one frame after it lets the
        // update be processed before the caller goes on.
        Host.RemoteSettingsFile = file;
        RemoteSettings.ForceUpdate();
        Host.RunFrames(1);
    }

    void Put(string path, byte[] data)
    {
        // Files land at the server path /v1/AUTH_acc/U4D/<path>, which matches the account "acc"
        // that Remote writes.
        var file = Path.Combine(DataDir, "storage/v1/AUTH_acc/U4D", path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, data);
        // The server is created on the first Put only, after that file exists; later Puts add
        // files to the same folder it already serves.
        server = server ?? new StorageServer.Server(Path.Combine(DataDir, "storage"), port);
    }

    // A bundle as the stand-in reads it: a zip, one entry per asset.
    static byte[] Bundle(params (string entry, string text)[] assets)
    {
        // The archive is opened with leaveOpen true, so disposing it writes the zip's central
        // directory while ms stays usable; ToArray then returns the finished archive.
        var ms = new MemoryStream();
        using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
        {
            foreach (var (entry, text) in assets)
            {
                // Each entry holds the given text; a call with no assets yields an empty but valid
                // zip, as the empty app's icon bundle uses.
                using (var w = new StreamWriter(zip.CreateEntry(entry).Open()))
                    w.Write(text);
            }
        }
        return ms.ToArray();
    }

    /// <summary>
    /// Polls by running one frame and sleeping 2 ms so work on other threads, such as the server
    /// and downloads, can progress; done is checked once more after the deadline, so a condition
    /// met on the last pass still passes.
    /// </summary>
    static void RunUntil(Func<bool> done, double seconds = 5)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < end)
        {
            Host.RunFrames(1);
            System.Threading.Thread.Sleep(2);
        }
        Assert.True(done(), "timed out");
    }

    static T Button<T>(GameObject parent, Vector3 position) where T : ButtonWidget
    {
        // The object is built with a 2×2×1 box collider at the given local position and
        // deactivated before the button is added.
        var go = new GameObject(typeof(T).Name, typeof(BoxCollider));
        go.transform.parent = parent.transform;
        go.transform.localPosition = position;
        go.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 1f);
        go.SetActive(false);
        var button = go.AddComponent<T>();
        // Settings turn off the touch effect and the parental gate; they are in place before the
        // object is activated again.
        button.widgetSettings = new ButtonWidget.ButtonWidgetSettings { isTouchEffect = false, parentalGate = false, touchEffect = new TouchEffectParameters() };
        go.SetActive(true);
        return button;
    }

    static void Tap(Vector3 world)
    {
        Tap(world, null, 2);
    }

    // Passes the parental gate: two fingers down the screen.
    static new void SwipeDown()
    {
        // Fails at once when the gate view is absent, so a swipe can never pass silently on a
        // screen without the gate.
        Assert.NotNull(GameObject.Find("ParentalGateUIView(Clone)"));
        EngineTest.SwipeDown();
    }

    [Fact]
    public void UrlHomeAndSupportButtonsOpenTheirAddresses()
    {
        var ui = StartScene();
        Button<UrlHomeButton>(ui, new Vector3(-4f, 0f, 0f));
        Button<SupportButton>(ui, new Vector3(4f, 0f, 0f));
        var uri = Button<UriOpenButton>(ui, new Vector3(0f, 3f, 0f));
        uri.defaultUri = "https://example.org/help";
        // The platform entry is expected to win over defaultUri: the third tap opens the editor
        // address.
        uri.uri[MgUnityHelper.platform] = "https://example.org/help/editor";
        Host.RunFrames(2);

        Tap(new Vector3(-4f, 0f, 0f));
        // The home button opens exactly the configured uriHome, and nothing else has been opened
        // yet.
        Assert.Equal(new[] { AppSettings.instance.ui.uriHome }, Host.OpenedUrls);
        Tap(new Vector3(4f, 0f, 0f));
        Assert.Equal(2, Host.OpenedUrls.Count);
        // The support button adds a second URL, a mailto link.
        Assert.StartsWith("mailto:", Host.OpenedUrls[1]);
        Tap(new Vector3(0f, 3f, 0f));
        Assert.Equal("https://example.org/help/editor", Host.OpenedUrls[2]);
        // Only the home button's touch event is checked in the analytics log.
        Assert.Contains(Host.Log, l => l.StartsWith("Analytics.CustomEvent") && l.Contains("UrlHomeButton") && l.Contains("action=touch"));
    }

    [Fact]
    public void RemoteSettingsAreCopiedIntoPlayerPrefs()
    {
        var file = System.IO.Path.Combine(DataDir, "remote.json");
        // The file is written directly, without Remote, so no storage keys are present; the
        // controller is added after the scene starts, and two seconds are run for it to copy the
        // values.
        System.IO.File.WriteAllText(file, "{\"ViewRate\":7,\"FlagShow\":1,\"Locks_Android\":20,\"RateType\":1}");
        Host.RemoteSettingsFile = file;
        StartScene();
        new GameObject("RemoteSettings").AddComponent<RemoteSettingsController>();
        Host.RunSeconds(2f);

        Assert.Equal(7, PlayerPrefs.GetInt("ViewRate"));
        Assert.Equal(1, PlayerPrefs.GetInt("FlagShow"));
        // The file gives Locks_Android as 20, yet 12 is expected under Locks, so that key is not
        // copied as given.
        Assert.Equal(12, PlayerPrefs.GetInt("Locks"));
        Assert.Equal(1, PlayerPrefs.GetInt("RateType"));
        // isFirstZapusk is expected to be 1 after the copy, although the file does not contain it.
        Assert.Equal(1, PlayerPrefs.GetInt("isFirstZapusk"));
    }

    [Fact]
    public void OpenedPushDownloadsItsBannerAndKeepsTheAdvertisedApp()
    {
        // A 128×128 texture of random pixels from the fixed seed 1, so the PNG has the same
        // content on every run.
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
        // Waits up to 300 frames for any banner state in the log; a timeout here does not fail on
        // its own, the assertions below do.
        for (int i = 0; i < 300 && !Host.Log.Any(l => l.Contains("state=banner_")); i++)
        {
            Host.RunFrames(1);
            System.Threading.Thread.Sleep(5);
        }

        // Width 128 shows the PNG was decoded into the shared banner texture, and appID keeps the
        // payload's bundleID.
        Assert.Equal(128, ZalteRex.Services.Push.PushNotificationState.banner.width);
        Assert.Equal("com.example.other", ZalteRex.Services.Push.PushNotificationState.appID);
        Assert.Contains(Host.Log, l => l.Contains("state=banner_loaded"));
        Host.RunFrames(2);
        // Two frames later the PushBanner object's material shows that very texture instance, not
        // a copy.
        Assert.Same(ZalteRex.Services.Push.PushNotificationState.banner, GameObject.Find("PushBanner").GetComponent<Renderer>().sharedMaterial.mainTexture);
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("[Exception]"));
    }

    [Fact]
    public void ReviewButtonsOpenTheStorePage()
    {
        var ui = StartScene();
        Button<ReviewButton>(ui, new Vector3(-4f, 0f, 0f));
        PlayerPrefs.SetInt("RateType", 2);
        // With RateType 2 stored, the iOS button ignores the gate it was given: no gate view
        // appears and the store page opens at once.
        Button<ReviewButtonIOS>(ui, new Vector3(4f, 0f, 0f)).widgetSettings.parentalGate = true;
        Host.RunFrames(2);

        Tap(new Vector3(4f, 0f, 0f));
        Assert.Null(GameObject.Find("ParentalGateUIView(Clone)"));
        Assert.Single(Host.OpenedUrls);
        Assert.StartsWith("market://details?id=", Host.OpenedUrls[0]);
        // A second tap on the same button opens nothing more.
        Tap(new Vector3(4f, 0f, 0f));
        Assert.Single(Host.OpenedUrls);
        Tap(new Vector3(-4f, 0f, 0f));
        // The plain review button then opens the same store URL again.
        Assert.Equal(new[] { Host.OpenedUrls[0], Host.OpenedUrls[0] }, Host.OpenedUrls);
    }

    [Fact]
    public void AppLinkOpensTheInstalledSiblingElseItsStorePageAndFollowsTheRemoteList()
    {
        // With the host's identifier set to com.example.sibling, the "sibling" key opens that
        // app's scheme URL, while "sibling-paid" falls back to the store page of
        // com.example.sibling.paid.
        Host.AppIdentifier = "com.example.sibling";
        var ui = StartScene();
        Button<OpenAppLinkButton>(ui, new Vector3(-4f, 0f, 0f)).appKey = "sibling";
        Button<OpenAppLinkButton>(ui, new Vector3(4f, 0f, 0f)).appKey = "sibling-paid";
        var fresh = Button<OpenAppLinkButton>(ui, new Vector3(0f, 3f, 0f));
        // newapp has no entry in the apps list yet, so its tap opens nothing and its local link
        // object is turned off.
        fresh.appKey = "newapp";
        fresh.localAppLink = new GameObject("Open");
        fresh.storeAppLink = new GameObject("Store");
        Host.RunFrames(2);
        Tap(new Vector3(-4f, 0f, 0f));
        Tap(new Vector3(4f, 0f, 0f));
        Tap(new Vector3(0f, 3f, 0f));
        // Only two URLs are opened, because the newapp tap added none.
        Assert.Equal(2, Host.OpenedUrls.Count);
        Assert.Equal("com.example.sibling://", Host.OpenedUrls[0]);
        Assert.StartsWith("market://details?id=com.example.sibling.paid&referrer=", Host.OpenedUrls[1]);
        Assert.False(fresh.localAppLink.activeSelf);

        // The apps list at version 1001 maps newapp to the sibling app; Remote then announces code
        // version 1001 under the type's prefs key, which starts the download into localResource.
        Put("app-config/release/appsidentifiersstate-2.json", System.Text.Encoding.UTF8.GetBytes("{\"_codeVersion\":1001,\"_identifiers\":[{\"tag\":\"newapp\",\"appId\":\"com.example.sibling\"}]}"));
        Remote((MgCommonUtils.GetTypeForPlayerPrefs<AppsIdentifiersState>() + "_codeVersion", 1001));
        RunUntil(() => File.Exists(AppsIdentifiersState.localResource));
        // Once the list is loaded, newapp resolves to the sibling app: the local link shows, the
        // store link hides and a tap opens the scheme URL.
        Assert.True(fresh.localAppLink.activeSelf);
        Assert.False(fresh.storeAppLink.activeSelf);
        Tap(new Vector3(0f, 3f, 0f));
        Assert.Equal("com.example.sibling://", Host.OpenedUrls[2]);
        Assert.Equal(1001, AppSettings.instance.dynamicLinks.appsIndetifersState.codeVersion);
    }

    [Fact]
    public void PushStartSendsItsTagsAndAPushWithoutBannerIsReported()
    {
        // tags is reached through the type, so it lives for the whole process; clearing it keeps
        // values from earlier runs out of the assertions.
        OneSignal.tags.Clear();
        Host.AppIdentifier = "com.example.sibling";
        StartScene();
        new GameObject("Push").AddComponent<ZalteRex.Services.Push.OneSignalPushController>();
        Host.RunSeconds(1.5f);

        Assert.DoesNotContain(Host.Log, l => l.StartsWith("[Exception]"));
        // Tags report the app type and, for each app key, "1" for the app matching the host
        // identifier and "0" for the paid one.
        Assert.Equal(AppSettings.instance.appInfo.activeAppTypeStr, OneSignal.tags["appType"]);
        Assert.Equal("1", OneSignal.tags["sibling"]);
        Assert.Equal("0", OneSignal.tags["sibling-paid"]);

        // A push with a bundle id but no banner key must be logged as banner_path_is_null and
        // raise no exception.
        OneSignal.DeliverOpened(new OSNotificationOpenedResult { notification = new OSNotification { payload = new OSNotificationPayload
        {
            additionalData = new Dictionary<string, object> { { "bundleID", "com.example.other" } },
        } } });
        Host.RunFrames(2);
        Assert.Contains(Host.Log, l => l.Contains("state=banner_path_is_null"));
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("[Exception]"));
    }

    // A promo prefab as the bundles hold it: its intro and background animation, and the given children.
    static string PromoPrefab(string path, params string[] children)
    {
        // Both 0.2 s clips, intro and background, are added, and the prefab is registered under
        // its path; that path is what callers write as the bundle entry's text.
        var prefab = Host.CreatePrefab(path);
        foreach (var child in children)
            new GameObject(child).transform.parent = prefab.transform;
        Player.Scenes.AddAnimation(prefab, Player.Scenes.Clip("intro", 0.2f), Player.Scenes.Clip("background", 0.2f));
        Host.RegisterResource(path, prefab);
        return path;
    }

    // The promo services as the first scene holds them; the remote settings turn promotion on and name catalogue
    // version 2, served with the given lists and the banner of "friend".
    GameObject StartPromo(string lists)
    {
        // The catalogue is served as crosspromostate-dummy.json at code version 2, with the
        // caller's lists spliced in as further JSON members; the friend banner bundle is always
        // served.
        Put("app-communication/release/crosspromostate-dummy.json", System.Text.Encoding.UTF8.GetBytes("{\"_codeVersion\":2," + lists + "}"));
        Put("app-communication/release/friend/promo-friend-banner-en.unity3d", Bundle(("friend.prefab", PromoPrefab("Promo/friend-banner", "ScalingContainer", "CloseButton", "OpenAppLink"))));
        var ui = StartScene();
        var services = new GameObject("Services");
        services.AddComponent<RemoteSettingsController>();
        services.AddComponent<RENNOVIA.Services.CrossPromotion.CrossPromoStateController>();
        // PromoPosition "1,2" and catalogue version 2 are written after the services exist, and
        // Remote forces the update that starts the catalogue load.
        Remote(("PromoPosition", "1,2"), (MgCommonUtils.GetTypeForPlayerPrefs<RENNOVIA.Services.CrossPromotion.CrossPromoState>() + "_codeVersion_google", 2));
        return ui;
    }

    [Fact]
    public void CrossPromoLoadsTheCatalogueAndBundlesShowsIconsAndTheirBanner()
    {
        // The empty app's icon bundle has no entries, so friend is expected to be the only icon
        // listed.
        Put("app-communication/release/empty/promo-empty-ico-en.unity3d", Bundle());
        Put("app-communication/release/friend/promo-friend-ico-en.unity3d", Bundle(("friend.prefab", PromoPrefab("Promo/friend-ico"))));
        StartPromo("\"promo\":[{\"appTag\":\"empty\",\"langs\":[\"en\"]},{\"appTag\":\"friend\",\"langs\":[\"en\"]}]");
        // The friend-banner-en object appearing shows that the catalogue and the banner bundle
        // have loaded.
        RunUntil(() => GameObject.Find("friend-banner-en") != null);
        Host.RunFrames(3);

        Assert.True(File.Exists(RENNOVIA.Services.CrossPromotion.CrossPromoState.localResource));
        // The friend icon bundle is expected in Unity's cache under its file name.
        Assert.True(Caching.IsVersionCached("promo-friend-ico-en.unity3d", new Hash128(1, 1, 1, 1)));
        var icon = RENNOVIA.Services.CrossPromotion.CrossManager.instance.GetIconCopiesForCurrentLanguage().Single();
        Assert.Equal("friend", icon.appTag);
        Assert.True(icon.gameObject.activeInHierarchy);
        // The icon is moved to the origin so the tap below lands on it.
        icon.transform.position = Vector3.zero;
        Host.RunFrames(2);
        Tap(Vector3.zero);
        Host.RunSeconds(1f);
        var banner = UnityEngine.Object.FindObjectOfType<RENNOVIA.Services.CrossPromotion.PromoBannerCopy>();
        Assert.True(banner != null && banner.gameObject.activeInHierarchy);
        Assert.Contains(Host.Log, l => l.Contains("rennovia.cp.icon.google") && l.Contains("action=touch"));
        Assert.Contains(Host.Log, l => l.Contains("rennovia.cp.banner.custom.google") && l.Contains("action=show"));
        // Escape is pressed and released a frame apart to close the banner; the destroyed
        // component then equals null through Unity's overloaded ==.
        Host.KeyDown(KeyCode.Escape);
        Host.RunFrames(1);
        Host.KeyUp(KeyCode.Escape);
        Host.RunSeconds(1f);
        Assert.True(banner == null);
    }

    // An icon whose prefab has no animation still gets ready and listed.
    [Fact]
    public void CrossPromoIconWithoutAnimationIsListed()
    {
        Host.RegisterResource("Promo/still-ico", Host.CreatePrefab("Promo/still-ico"));
        // The entry names a prefab registered without PromoPrefab, so it has no animation clips.
        Put("app-communication/release/friend/promo-friend-ico-en.unity3d", Bundle(("friend.prefab", "Promo/still-ico")));
        StartPromo("\"promo\":[{\"appTag\":\"friend\",\"langs\":[\"en\"]}]");
        RunUntil(() => GameObject.Find("friend-banner-en") != null);
        Host.RunFrames(3);
        Assert.Equal(1, RENNOVIA.Services.CrossPromotion.CrossManager.instance.CountIconsForCurrentLanguage());
        // Any log line containing Exception fails this check, not only lines with the [Exception]
        // prefix.
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // A flag tap while promotion runs (scene 0's services): the new language's icons are fetched once the remote
    // setting's delay (cp_loadNewLangDelay) has passed.
    [Fact]
    public void FlagTapFetchesTheNewLanguagesPromoIconsAfterTheRemoteDelay()
    {
        // The catalogue lists friend in both en and ru, and an icon bundle is served for each
        // language.
        Put("app-communication/release/crosspromostate-dummy.json", System.Text.Encoding.UTF8.GetBytes("{\"_codeVersion\":2,\"promo\":[{\"appTag\":\"friend\",\"langs\":[\"en\",\"ru\"]}]}"));
        foreach (var lang in new[] { "en", "ru" })
            Put("app-communication/release/friend/promo-friend-ico-" + lang + ".unity3d", Bundle(("friend.prefab", PromoPrefab("Promo/friend-ico-" + lang))));
        // PromoPosition 1, catalogue version 2 and a one-second cp_loadNewLangDelay.
        Remote(("PromoPosition", "1"), (MgCommonUtils.GetTypeForPlayerPrefs<RENNOVIA.Services.CrossPromotion.CrossPromoState>() + "_codeVersion_google", 2), ("cp_loadNewLangDelay", 1));
        Host.LoadScene(0);
        // Scene 0's services fetch the en icon first; the main scene is loaded afterwards for its
        // language menu.
        RunUntil(() => server.Requests.Any(r => r.EndsWith("/promo-friend-ico-en.unity3d")));
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(3);
        Tap(GameObject.Find("LangMenu").transform.Find("Flag_ru").position, null, 2);
        Assert.Equal(MageAppUILang.ru, AppState.instance.currentLang);
        // Half a second after the flag tap, still under the one-second delay, the ru bundle must
        // not have been requested; RunUntil then waits up to five seconds for the request.
        Host.RunSeconds(0.5f);
        Assert.DoesNotContain(server.Requests, r => r.EndsWith("/promo-friend-ico-ru.unity3d"));
        RunUntil(() => server.Requests.Any(r => r.EndsWith("/promo-friend-ico-ru.unity3d")));
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void PushBannerSceneButtonOpensTheStorePageBehindTheGate()
    {
        StartScene();
        // The banner state is filled in directly instead of through a push, then the scene is
        // loaded with its button at the origin.
        ZalteRex.Services.Push.PushNotificationState.banner = new Texture2D(8, 8);
        ZalteRex.Services.Push.PushNotificationState.bundleID = "com.example.other";
        AppState.instance.LoadScene(true);
        Host.RunFrames(3);

        Tap(Vector3.zero);
        SwipeDown();
        // The store URL carries the bundle id and a referrer; two frames later the Banner scene
        // has been left and the shared texture cleared.
        Assert.StartsWith("market://details?id=com.example.other&referrer=", Host.OpenedUrls.Single());
        Assert.Contains(Host.Log, l => l.Contains("state=banner_open"));
        Host.RunFrames(2);
        Assert.NotEqual("Banner", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Null(ZalteRex.Services.Push.PushNotificationState.banner);
    }

    [Fact]
    public void TimedReviewPromptOpensOnTheThirdEventAndClosesAfterTheStorePage()
    {
        StartScene();
        var review = RENNOVIA.Services.ReviewRequest.ReviewRequestController.instance;
        int done = 0, skipped = 0;
        // Three requests in a row: the first two call the skip callback, the third shows the
        // review view.
        for (int i = 0; i < 3; i++)
            review.RequestReview(b => done++, () => skipped++);
        Assert.Equal(2, skipped);
        var view = GameObject.Find("reviewUIView(Clone)");
        Assert.NotNull(view);
        Host.RunFrames(2);

        Tap(view.transform.Find("MageReviewButton").position);
        SwipeDown();
        Assert.StartsWith("market://details?id=", Host.OpenedUrls.Single());
        // The view is destroyed once the store page opens, and the done callback has run once.
        Assert.True(view == null);
        Assert.Equal(1, done);
    }

    [Fact]
    public void CatalogueUpdateIsAwaitedUntilTheFallbackAddressAnswers()
    {
        // The catalogue exists only under crosspromostate.json, without the -dummy suffix used by
        // StartPromo.
        Put("app-communication/release/crosspromostate.json", System.Text.Encoding.UTF8.GetBytes("{\"_codeVersion\":3,\"promo\":[{\"appTag\":\"friend\",\"langs\":[\"en\"]}]}"));
        StartScene();
        Remote((MgCommonUtils.GetTypeForPlayerPrefs<RENNOVIA.Services.CrossPromotion.CrossPromoState>() + "_codeVersion_google", 3));
        var state = RENNOVIA.Services.CrossPromotion.CrossPromoStateController.instance;
        RunUntil(() => server.Requests.Any(r => r.EndsWith("/crosspromostate.json")));
        // waitingForUpdate is still true when this name is first requested, and clears only after
        // the reply is parsed into version 3.
        Assert.True(state.waitingForUpdate);

        RunUntil(() => !state.waitingForUpdate);
        Assert.Equal(3, state.dataInstance._codeVersion);
        Assert.Equal("friend", state.GetPromoAppList(MageAppUILang.en).Single().appTag);
    }

    [Fact]
    public void ThankYouBannerShowsOnceThePurchaseViewCloses()
    {
        // Only an inapp list is given, so friend is promoted through the purchase flow rather than
        // by icons.
        var ui = StartPromo("\"inapp\":[{\"appTag\":\"friend\",\"langs\":[\"en\"]}]");
        RunUntil(() => GameObject.Find("friend-banner-en") != null);
        Host.RunFrames(3);
        // Opens the purchase view for full_version, marks the product owned and sends Purchase;
        // the view should then close and the thank-you banner show.
        Messenger.Broadcast(RENNOVIA.Services.IAP.MS.mg_iapCreateUIView, "full_version", ui);
        Host.RunFrames(2);
        UnityEngine.Purchasing.UnityPurchasing.MarkOwned("com.example.dummyfreemium.full_version");
        Messenger.Broadcast("mg_iapUICommand", IAPAction.Purchase, "");
        Host.RunSeconds(0.5f);

        Assert.Null(GameObject.Find("InAppUIView"));
        var banner = UnityEngine.Object.FindObjectOfType<RENNOVIA.Services.CrossPromotion.PromoBannerCopy>();
        Assert.True(banner != null && banner.gameObject.activeInHierarchy);
        Assert.Contains(Host.Log, l => l.StartsWith("Analytics.CustomEvent rennovia.cp.banner.inapp.google") && l.Contains("tag=friend"));
        // The in-app banner is turned off once it has been shown.
        Assert.False(RENNOVIA.Services.CrossPromotion.CrossManager.instance.isInappBannerEnabled);
    }

    [Fact]
    public void IconWithoutItsBannerOpensTheDefaultBannerWithTheStoreLink()
    {
        // Only the sibling icon bundle exists; its banner bundle is requested but missing, so the
        // default banner is expected on tap.
        Put("app-communication/release/sibling/promo-sibling-ico-en.unity3d", Bundle(("sibling.prefab", PromoPrefab("Promo/sibling-ico"))));
        StartPromo("\"promo\":[{\"appTag\":\"sibling\",\"langs\":[\"en\"]}]");
        RunUntil(() => server.Requests.Any(r => r.EndsWith("/promo-sibling-banner-en.unity3d")));
        var cross = RENNOVIA.Services.CrossPromotion.CrossManager.instance;
        RunUntil(() => cross.CountIconsForCurrentLanguage() == 1);
        cross.GetIconCopyByIndex(0).transform.position = Vector3.zero;
        Host.RunFrames(2);
        Tap(Vector3.zero);
        Host.RunSeconds(1f);

        var banner = GameObject.Find("cp_default_banner(Clone)");
        Assert.NotNull(banner);
        // The tap at (0, -1, -1) reaches the default banner's store button behind the gate, and
        // the one at (6, 3.5, -1) closes the banner.
        Tap(new Vector3(0f, -1f, -1f));
        SwipeDown();
        Assert.StartsWith("market://details?id=com.example.sibling&referrer=", Host.OpenedUrls.Single());
        Assert.Contains(Host.Log, l => l.StartsWith("Analytics.CustomEvent rennovia.cp.banner.default.google {action=openStore"));
        Tap(new Vector3(6f, 3.5f, -1f));
        Assert.True(banner == null);
        // Closing the banner also clears the app's UI view flag.
        Assert.False(AppState.instance.isShowUIView);
    }

    [Fact]
    public void UserIdIsKeptAcrossRestarts()
    {
        // The id is read before and after Restart and must match the MAGEUSERID local pref in
        // between.
        var id = RENNOVIA.Services.UserIdentification.IdentificationManager.UserID;
        Assert.False(string.IsNullOrEmpty(id));
        Restart();
        string stored = null;
        Assert.True(MgLocalPrefs.instance.GetValue("MAGEUSERID", ref stored));
        Assert.Equal(id, stored);
        Assert.Equal(id, RENNOVIA.Services.UserIdentification.IdentificationManager.UserID);
    }
}

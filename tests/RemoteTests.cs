/*
 * Checks remote content loading against the in-process storage server: the file loader's text,
 * JSON, XML, image and bundle blobs, retrying bundle downloads, the storage client chosen for each
 * purpose, the shell bundle manager driven by SHELLCONFIG, and the audio loader's versioned
 * bundles. The constructor writes the storage address and account into the settings file and boots
 * the host. Put lays files out under the served container folder and Serve starts the server, so
 * tests put their files first and serve after, unless a test wants the server down at first. Set
 * rewrites the settings file, and RemoteSettings.ForceUpdate is called when a change must apply
 * mid-test; Served counts requests, which proves caching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using OVH.StorageServices;
using RENNOVIA.FileStorage;
using RENNOVIA.Services.Shell;
using RESTClient;
using UnityEngine;
using Xunit;

// Remote content against the storage server replacement started in-process on a free port.
public class RemoteTests : EngineTest, IDisposable
{
    readonly string root;
    readonly string settingsFile;
    readonly Dictionary<string, object> settings = new Dictionary<string, object>();
    StorageServer.Server server;
    readonly int port = StorageServer.Server.FreePort();

    /// <summary>
    /// The storage keys are written before Boot, so the first settings read already finds them; no
    /// server is started here.
    /// </summary>
    public RemoteTests()
    {
        root = Path.Combine(DataDir, "storage");
        settingsFile = Path.Combine(DataDir, "remote.json");
        Set("ss", "ovhUrl", "http://127.0.0.1:" + port + "/v1/");
        Set("ss", "ovhAcc", "acc");
        Boot();
    }

    // The app's start: the host's app version and settings file (the harness blanks the remote-storage statics).
    void Boot()
    {
        // Version 1.0.0 is what ShellDir, the SHELLCONFIG entries and the audio config refer to;
        // the restart test calls this again so the restarted app sees the same values.
        Host.AppVersion = "1.0.0";
        Host.RemoteSettingsFile = settingsFile;
    }

    public new void Dispose()
    {
        server?.Dispose();
        base.Dispose();
    }

    void Set(string category, string name, object value)
    {
        // A null category stores the plain name, as SHELLCONFIG needs; otherwise the key text
        // comes from RennoviaAnalyticsKey with SetStore. The whole dictionary is written each
        // time, so earlier keys stay.
        settings[category == null ? name : new RennoviaAnalyticsKey(category, name).SetStore().ToString()] = value;
        File.WriteAllText(settingsFile, Newtonsoft.Json.JsonConvert.SerializeObject(settings));
    }

    void Serve()
    {
        // Started on demand, which lets one test begin downloads while nothing is listening.
        server = new StorageServer.Server(root, port);
    }

    // A file of the container, by its path under it.
    void Put(string path, byte[] data)
    {
        // The same container path that Served compares requests against.
        var file = Path.Combine(root, "v1/AUTH_acc/U4D", path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, data);
    }

    void Put(string path, string text)
    {
        Put(path, System.Text.Encoding.UTF8.GetBytes(text));
    }

    static byte[] Bundle(string entry, string text)
    {
        var ms = new MemoryStream();
        // The writer closes before the archive, and the archive leaves ms open, so ToArray returns
        // the finished zip.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        using (var w = new StreamWriter(zip.CreateEntry(entry).Open()))
        {
            w.Write(text);
        }
        return ms.ToArray();
    }

    /// <summary>
    /// Runs one frame per pass with a 2 ms sleep for background work; done is rechecked after the
    /// 10 s deadline.
    /// </summary>
    static void RunUntil(Func<bool> done, double seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < end)
        {
            Host.RunFrames(1);
            Thread.Sleep(2);
        }
        Assert.True(done(), "timed out");
    }

    int Served(string path)
    {
        // Counts only exact matches of the full path under the container.
        return server.Requests.Count(p => p == "/v1/AUTH_acc/U4D/" + path);
    }

    /// <summary>
    /// Every config entry carries this hash, and cache checks parse it back with Hash128.Parse.
    /// </summary>
    const string Hash = "0123456789abcdef0123456789abcdef";
    /// <summary>
    /// Shell config and packs sit under the store, the app tag and the 1.0.0 app version, in
    /// release.
    /// </summary>
    static string ShellDir => "shell/" + PrjSettings.instance.activePlatformSettings.appStore + "/" + AppSettings.instance.appInfo.appTag + "/1.0.0/release/";
    static string AudioDir => "app-files/release/" + AppSettings.instance.appInfo.appTag + "/" + PrjSettings.instance.activePlatformSettings.appStore + "/audio/";

    static string Config(int version, params string[] names)
    {
        // For example, Config(7, "ab_one") gives VersionOfFile 7 and one VersionsInfo entry named
        // ab_one with subpath packs, this hash and crc 0, which is why packs are put under
        // ShellDir + "packs/".
        return "{\"VersionOfFile\":" + version + ",\"VersionsInfo\":[" + string.Join(",", names.Select(n => "{\"name\":\"" + n + "\",\"subpath\":\"packs\",\"hash\":\"" + Hash + "\",\"crc\":0}")) + "]}";
    }

    [Fact]
    public void FileLoaderFetchesTextAndBundleFromTheConfiguredStorage()
    {
        Put("app-config/release/note.txt", "hello");
        Put("app-communication/release/b/b.unity3d", Bundle("greeting.txt", "hi"));
        Serve();
        RestResponse text = null;
        IRestResponse<AssetBundle> bundle = null;
        FileLoader.GetTextBlob(FileLoader.LoadSet.Default, r => text = r, "app-config/release/note.txt");
        // The double slash in the path still reaches the served bundle, which is then cached under
        // its file name with the given hash.
        FileLoader.GetAssetBundle(FileLoader.LoadSet.CROSS_PROMO, r => bundle = r, "app-communication//release/b/b.unity3d", new Hash128(1, 1, 1, 1), 0);
        RunUntil(() => text != null && bundle != null);

        Assert.False(text.IsError);
        Assert.Equal("hello", text.Content);
        // The pattern match yields null unless the asset loads as a TextAsset.
        Assert.Equal("hi", bundle.Data.LoadAssetAsync<TextAsset>("greeting").asset is TextAsset t ? t.text : null);
        Assert.True(Caching.IsVersionCached("b.unity3d", new Hash128(1, 1, 1, 1)));
    }

    [Fact]
    public void BundleDownloadStopsAtOnceOn404AndRetriesWhileTheServerIsDown()
    {
        // The file exists but no server is running yet, so the first attempt for found fails while
        // its download keeps going.
        Put("app-files/x/found", Bundle("a.txt", "a"));
        Func<string, RestRequest> request = name => FileLoader.GetAssetBundleRequest(FileLoader.LoadSet.Default, "app-files/x/" + name, new Hash128(1, 1, 1, 1), 0);
        var found = new DownloadingProgress(request("found"), new BundleVersion("found", "x", Hash, 0), () => request("found"), 50, 0.1f);
        RunUntil(() => found.AttemptsPast >= 1);
        Assert.False(found.isDone);
        // Once served, found succeeds on a later attempt, while missing gets a 404 and stops after
        // its first attempt.
        Serve();
        var missing = new DownloadingProgress(request("missing"), new BundleVersion("missing", "x", Hash, 0), () => request("missing"), 5, 0.1f);
        RunUntil(() => missing.isDone && found.isDone);

        Assert.Equal(HttpStatusCode.NotFound, missing.responseCode);
        Assert.Equal(1, missing.AttemptsPast);
        Assert.Equal(HttpStatusCode.OK, found.responseCode);
        Assert.NotNull(found.result);
        Assert.True(found.AttemptsPast > 1);
    }

    [Fact]
    public void ClientChoosesStoragePerPurposeAndFollowsRemoteSettings()
    {
        // By default both purposes use StorageService, with the endpoint built from ovhUrl plus
        // AUTH_ and the account.
        Assert.IsType<StorageService>(Client.StorageService);
        Assert.IsType<StorageService>(Client.StorageServiceForAudioLoader);
        Assert.Equal("http://127.0.0.1:" + port + "/v1/AUTH_acc/U4D/", Client.ovhClient.PrimaryEndpoint());

        // alSrv 0 switches only the audio loader to Azure's blob service and is kept in local
        // prefs.
        Set("ss", "alSrv", 0);
        RemoteSettings.ForceUpdate();
        Host.RunFrames(1);
        Assert.IsType<Azure.StorageServices.BlobService>(Client.StorageServiceForAudioLoader);
        Assert.IsType<StorageService>(Client.StorageService);
        int stored = -1;
        MgLocalPrefs.instance.GetInt(new RennoviaAnalyticsKey("ss", "alSrv").SetStore().ToString(), ref stored);
        Assert.Equal(0, stored);
    }

    [Fact]
    public void ShellStartsAtBootSortsBundlesAndDownloadsOne()
    {
        // "1.0.0 7" pairs app version 1.0.0 with config version 7; the leading byte order mark in
        // config.json must not break parsing.
        Set(null, "SHELLCONFIG", "1.0.0 7");
        Put(ShellDir + "config.json", "\uFEFF" + Config(7, "ab_one", "ab_two"));
        Put(ShellDir + "packs/ab_one", Bundle("one.txt", "1"));
        Serve();
        // Reading AppState.instance boots the app here; the value itself is not used.
        var app = AppState.instance;
        RunUntil(() => ShellManager.All != null);
        Assert.Equal(new[] { "ab_one", "ab_two" }, ShellManager.NotDownloaded.Select(b => b.Name));
        Assert.Equal(2, ShellManager.New.Count);
        Assert.Empty(ShellManager.Downloaded);

        // Downloading the first bundle moves it to Downloaded and out of New, and the SM_L_N pref
        // then lists only ab_two.
        var progress = ShellManager.DownloadBundle(ShellManager.NotDownloaded[0], 3);
        RunUntil(() => progress.isDone);
        Assert.True(Caching.IsVersionCached("ab_one", Hash128.Parse(Hash)));
        Assert.Equal(new[] { "ab_one" }, ShellManager.Downloaded.Select(b => b.Name));
        Assert.Equal(new[] { "ab_two" }, ShellManager.NotDownloaded.Select(b => b.Name));
        Assert.Equal(new[] { "ab_two" }, ShellManager.New.Select(b => b.Name));
        string saved = null;
        Assert.True(MgLocalPrefs.instance.GetValue("SM_L_N", ref saved));
        Assert.Contains("ab_two", saved);
        Assert.DoesNotContain("ab_one", saved);
        // The config was fetched exactly once through all of this.
        Assert.Equal(1, Served(ShellDir + "config.json"));
    }

    // A bundle downloaded, then a restart on the same data folder: New, read back from the prefs, holds each bundle once.
    [Fact]
    public void ShellNewListHoldsEachBundleOnceAfterARestart()
    {
        Set(null, "SHELLCONFIG", "1.0.0 7");
        Put(ShellDir + "config.json", Config(7, "ab_one", "ab_two", "ab_three"));
        Put(ShellDir + "packs/ab_one", Bundle("one.txt", "1"));
        Put(ShellDir + "packs/ab_two", Bundle("two.txt", "2"));
        Serve();
        var app = AppState.instance;
        RunUntil(() => ShellManager.All != null);
        // ab_one is downloaded before Restart; Boot runs again afterwards so the host has its
        // version and settings file.
        var one = ShellManager.DownloadBundle(ShellManager.All[0]);
        RunUntil(() => one.isDone);

        Restart();
        Boot();
        app = AppState.instance;
        RunUntil(() => ShellManager.All != null);
        // New is rebuilt from prefs with ab_two and ab_three once each, and downloading ab_two
        // removes it.
        Assert.Equal(new[] { "ab_two", "ab_three" }, ShellManager.New.Select(b => b.Name));
        var two = ShellManager.DownloadBundle(ShellManager.New[0]);
        RunUntil(() => two.isDone);
        Assert.Equal(new[] { "ab_three" }, ShellManager.New.Select(b => b.Name));
    }

    [Fact]
    public void ShellStartedBeforeShellConfigIsKnownLoadsOnceItArrives()
    {
        Put(ShellDir + "config.json", Config(7, "ab_one"));
        Serve();
        // Init runs before any SHELLCONFIG exists, so All stays null until the setting arrives.
        ShellManager.Init();
        Host.RunFrames(3);
        Assert.Null(ShellManager.All);

        // Of the three entries, the one for app version 1.0.0 is picked: config version 7.
        Set(null, "SHELLCONFIG", "0.9.0 3;1.0.0 7;2.0.0 9");
        RemoteSettings.ForceUpdate();
        RunUntil(() => ShellManager.All != null);
        Assert.Equal("1.0.0", ConfigManager.configAppVersion);
        Assert.Equal(7, ConfigManager.bundleVersions.VersionOfFile);

        // A SHELLCONFIG with no version fitting the app is taken without an exception.
        Set(null, "SHELLCONFIG", "2.0.0 9");
        RemoteSettings.ForceUpdate();
        Host.RunFrames(3);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // A two-part version in SHELLCONFIG ("1.0") names the 1.0.0 config.
    [Fact]
    public void ShellConfigWithATwoPartVersionLoadsTheConfig()
    {
        // "1.0" is matched to the host's 1.0.0.
        Set(null, "SHELLCONFIG", "1.0 7");
        Put(ShellDir + "config.json", Config(7, "ab_one"));
        Serve();
        ShellManager.Init();
        RunUntil(() => ShellManager.All != null);
        Assert.Equal("1.0.0", ConfigManager.configAppVersion);
    }

    [Fact]
    public void ConfigUpdateKeepsCachedBundlesStillListed()
    {
        Set(null, "SHELLCONFIG", "1.0.0 7");
        Put(ShellDir + "config.json", Config(7, "ab_one", "ab_gone"));
        Put(ShellDir + "packs/ab_one", Bundle("one.txt", "1"));
        Put(ShellDir + "packs/ab_gone", Bundle("gone.txt", "2"));
        Serve();
        ShellManager.Init();
        RunUntil(() => ShellManager.All != null);
        var one = ShellManager.DownloadBundle(ShellManager.All[0]);
        var gone = ShellManager.DownloadBundle(ShellManager.All[1]);
        RunUntil(() => one.isDone && gone.isDone);

        // Version 8 drops ab_gone and adds ab_new: ab_gone leaves the cache, while ab_one stays
        // cached and downloaded.
        Put(ShellDir + "config.json", Config(8, "ab_one", "ab_new"));
        Set(null, "SHELLCONFIG", "1.0.0 8");
        RemoteSettings.ForceUpdate();
        RunUntil(() => ShellManager.All.Any(b => b.Name == "ab_new"));
        Assert.True(Caching.IsVersionCached("ab_one", Hash128.Parse(Hash)));
        Assert.False(Caching.IsVersionCached("ab_gone", Hash128.Parse(Hash)));
        Assert.Equal(new[] { "ab_one" }, ShellManager.Downloaded.Select(b => b.Name));
        Assert.Equal(new[] { "ab_new" }, ShellManager.New.Select(b => b.Name));
    }

    [Fact]
    public void BundleFailingItsCrcStaysNotDownloaded()
    {
        Set(null, "SHELLCONFIG", "1.0.0 7");
        // A crc that does not match the bundle makes the download end with OK but no result, so
        // the bundle stays not downloaded.
        Put(ShellDir + "config.json", Config(7, "ab_one").Replace("\"crc\":0", "\"crc\":123456789"));
        Put(ShellDir + "packs/ab_one", Bundle("one.txt", "1"));
        Serve();
        ShellManager.Init();
        RunUntil(() => ShellManager.All != null);
        var progress = ShellManager.DownloadBundle(ShellManager.All[0]);
        RunUntil(() => progress.isDone);

        Assert.Equal(HttpStatusCode.OK, progress.responseCode);
        Assert.Null(progress.result);
        Assert.Empty(ShellManager.Downloaded);
        Assert.Equal(new[] { "ab_one" }, ShellManager.NotDownloaded.Select(b => b.Name));
    }

    [Fact]
    public void AudioBundleLoadsByVersionAndTheSecondLoadHitsTheCache()
    {
        // configVersion 2 matches VersionOfFile 2 in versioncontrol.json, which maps app 1.0.0 to
        // drums version 3, served as drums_3.
        Set("al", "configVersion", 2);
        Put(AudioDir + "versioncontrol.json", "{\"VersionOfFile\":2,\"VersionsInfo\":[{\"AppVersion\":\"1.0.0\",\"BundleVersions\":[{\"Name\":\"drums\",\"Version\":3}]}]}");
        Put(AudioDir + "drums_3", Bundle("beat.txt", "boom"));
        Serve();
        var app = AppState.instance;
        RunUntil(() => AudioLoader.isUpdated);

        var first = AudioLoader.GetAssetBundle("drums", 3, 0.1f);
        RunUntil(() => first.isDone);
        Assert.NotNull(first.result);
        // The second call, given no version, is done at once with the same bundle object, and the
        // server saw one request.
        var second = AudioLoader.GetAssetBundle("drums");
        Assert.True(second.isDone);
        Assert.Same(first.result, second.result);
        Assert.Equal(1, Served(AudioDir + "drums_3"));
    }

    [Fact]
    public void RestRepliesParseIntoResultsAndErrorsKeepTheirStatus()
    {
        var tex = new Texture2D(2, 2);
        tex.SetPixel(1, 1, Color.red);
        // Four blobs: JSON parsed into BundleVersions, an XML error body into ErrorResult, a PNG
        // into a texture, and a JSON file that does not exist.
        Put("app-config/c.json", Config(4, "ab_one"));
        Put("app-config/e.xml", "<?xml version=\"1.0\"?><Error><Code>Gone</Code><Message>away</Message></Error>");
        Put("app-config/t.png", tex.EncodeToPNG());
        Serve();
        IRestResponse<BundleVersions> json = null, missing = null;
        IRestResponse<Azure.StorageServices.ErrorResult> xml = null;
        IRestResponse<Texture> image = null;
        FileLoader.GetJsonBlob<BundleVersions>(FileLoader.LoadSet.Default, r => json = r, "app-config/c.json");
        FileLoader.GetXmlBlob<Azure.StorageServices.ErrorResult>(FileLoader.LoadSet.Default, r => xml = r, "app-config/e.xml");
        FileLoader.GetImageBlob(FileLoader.LoadSet.Default, r => image = r, "app-config/t.png");
        FileLoader.GetJsonBlob<BundleVersions>(FileLoader.LoadSet.Default, r => missing = r, "app-config/none.json");
        RunUntil(() => json != null && xml != null && image != null && missing != null);

        Assert.Equal(4, json.Data.VersionOfFile);
        Assert.Equal("ab_one", json.Data.VersionsInfo[0].Name);
        Assert.Equal("away", xml.Data.Message);
        Assert.Equal(Color.red, ((Texture2D)image.Data).GetPixel(1, 1));
        // The missing file reports an error with status 404 and null Data.
        Assert.True(missing.IsError);
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        Assert.Null(missing.Data);
    }
}

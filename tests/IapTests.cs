/*
 * Drives the in-app purchase flow through the engine host: each test starts a scene, then
 * broadcasts messenger events or taps objects and runs frames or seconds before checking found
 * GameObjects, the IAPProxyController, InAppProducts and AppState singletons, local prefs and the
 * host log. Store answers are checked only after Host.RunFrames, and views that close themselves
 * are checked only after Host.RunSeconds. Product is the name the game asks for and Bundle is the
 * store id it resolves to; UnityPurchasing.MarkOwned makes the store report that id as owned. The
 * country-tier test copies the resources into DataDir and edits the copy before the scene starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RENNOVIA.Services.IAP;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Purchases on the billing stand-in (it answers unpaid) and the parental gate.
public class IapTests : EngineTest
{
    /// <summary>
    /// The product name that plates, views and InAppProducts use; the tests expect it to resolve to
    /// Bundle unless a country tier replaces it.
    /// </summary>
    const string Product = "full_version";
    /// <summary>
    /// The store id of Product; the country test appends "_de" to it to form the second tier's id.
    /// </summary>
    const string Bundle = "com.example.dummyfreemium.full_version";

    /// <summary>
    /// Every world tap in this class goes through the base overload with the same null and 2
    /// arguments, so all taps here behave alike.
    /// </summary>
    static void Tap(Vector3 world)
    {
        Tap(world, null, 2);
    }

    [Fact]
    public void StoreStartsWithTheProductsAndNothingOwned()
    {
        // The listener adds 1 for a successful product request and 100 for a failed one, so
        // Equal(1) below proves exactly one request and that it succeeded; one failure gives 100
        // and two successes give 2.
        var requests = 0;
        Messenger.AddListener<bool>(MS.mg_iapReqProductComplete, ok => requests += ok ? 1 : 100);
        // The listener is registered before StartScene, so the request answered during start-up is
        // counted without running any frame.
        StartScene();

        Assert.True(IAPProxyController.instance.IsInitialized);
        Assert.Equal(1, requests);
        // With false the list holds only the bundle id; with true it is empty at this point, which
        // agrees with the unlock checks below.
        Assert.Equal(new[] { Bundle }, IAPProxyController.instance.GetAllInitilizedProducts(false));
        Assert.Empty(IAPProxyController.instance.GetAllInitilizedProducts(true));
        Assert.False(InAppProducts.instance.GetUnlock(Product));
        Assert.Empty(InAppProducts.instance.GetAllBoughtProductNames(false));
    }

    [Fact]
    public void LockedPlateAsksTheGateThenOpensThePurchaseScreen()
    {
        var ui = StartScene();
        // The plate sits at the world origin, so the Tap at Vector3.zero lands on it; one frame
        // lets it start.
        var plate = Player.Scenes.LockPlate(ui, Product, Vector3.zero);
        Host.RunFrames(1);

        // The tap opens only the parental gate; the purchase view must not exist until the gate is
        // passed.
        Tap(Vector3.zero);
        var gate = GameObject.Find("ParentalGateUIView(Clone)");
        Assert.NotNull(gate);
        Assert.Null(GameObject.Find("InAppUIView"));

        // Passing the gate destroys it (Unity's overloaded == reports a destroyed object as null)
        // and creates the purchase view under the scene's UI root.
        SwipeDown();
        Assert.True(gate == null);
        var view = GameObject.Find("InAppUIView");
        Assert.NotNull(view);
        Assert.Same(ui.transform, view.transform.parent);
        Assert.True(AppState.instance.isShowInAppUIView);
        // Two frames pass before the buttons and message text are read.
        Host.RunFrames(2);
        Assert.True(view.transform.Find("Purchase").GetComponent<IAPUICommandButton>().widgetSettings.canExecute);
        Assert.True(view.transform.Find("Restore").GetComponent<IAPUICommandButton>().widgetSettings.canExecute);
        // An empty message is the online case; the offline test shows the same text starting with
        // a connection error.
        Assert.Equal("", view.transform.Find("TextIAPMessage").GetComponent<TextMesh>().text);
        // The plate stays active because nothing was bought.
        Assert.True(plate != null && plate.gameObject.activeSelf);
    }

    [Fact]
    public void OfflinePurchaseScreenSaysSoAndClosesItself()
    {
        var ui = StartScene();
        // Reachability is changed after start-up but before the view is created, so the view opens
        // already seeing no connection.
        Host.InternetReachability = NetworkReachability.NotReachable;
        // Broadcasting mg_iapCreateUIView with a product and a parent opens the purchase view
        // directly, without a plate or gate.
        Messenger.Broadcast(MS.mg_iapCreateUIView, Product, ui);
        Host.RunFrames(2);
        var view = GameObject.Find("InAppUIView");
        Assert.StartsWith("Cannot connect to Google Play!", view.transform.Find("TextIAPMessage").GetComponent<TextMesh>().text);
        Assert.False(view.transform.Find("Purchase").GetComponent<IAPUICommandButton>().widgetSettings.canExecute);

        // After 3.5 seconds the offline view has closed itself and the app state no longer counts
        // it as shown.
        Host.RunSeconds(3.5f);
        Assert.True(view == null);
        Assert.False(AppState.instance.isShowInAppUIView);
    }

    [Fact]
    public void PurchaseFailsRestoreFindsNothingCloseCloses()
    {
        var ui = StartScene();
        Messenger.Broadcast(MS.mg_iapCreateUIView, Product, ui);
        Host.RunFrames(2);
        var view = GameObject.Find("InAppUIView");
        var text = view.transform.Find("TextIAPMessage").GetComponent<TextMesh>();

        // The store refuses the purchase, so the message reports a cancel with the
        // PurchasingUnavailable reason and nothing unlocks.
        Tap(view.transform.Find("Purchase").position);
        Host.RunFrames(2);
        Assert.Contains("PURCHASES CANCELED!", text.text);
        Assert.Contains("PurchasingUnavailable", text.text);
        Assert.False(InAppProducts.instance.GetUnlock(Product));

        // Restore is reported when the store answers (a later frame), not when it is asked.
        var restored = new System.Collections.Generic.List<bool>();
        // Only Restore answers are recorded, in a list, so a second answer would show up as a
        // second entry.
        Messenger.AddListener<IAPAction, string, bool, string>(MS.mg_iapActionComplete, (a, p, ok, e) => { if (a == IAPAction.Restore) restored.Add(ok); });
        // The UI command event takes the action and an empty string.
        Messenger.Broadcast("mg_iapUICommand", IAPAction.Restore, "");
        Assert.Empty(restored);
        // Right after the ask the view shows the wait text and no answer has been reported yet.
        Assert.Equal("Please wait...", text.text);
        Host.RunFrames(1);
        // Restore reports success although nothing is owned, so success here does not mean an
        // unlock.
        Assert.Equal(new[] { true }, restored);
        Assert.False(InAppProducts.instance.GetUnlock(Product));
        // The view closes itself half a second after the restore answer.
        Host.RunSeconds(0.5f);
        Assert.True(view == null);
        Assert.False(AppState.instance.isShowInAppUIView);

        // A new view opens after the first one has closed; its Close button closes it without
        // buying anything.
        Messenger.Broadcast(MS.mg_iapCreateUIView, Product, ui);
        Host.RunFrames(2);
        view = GameObject.Find("InAppUIView");
        Tap(view.transform.Find("Close").position);
        Host.RunSeconds(0.5f);
        Assert.True(view == null);
        Assert.False(InAppProducts.instance.GetUnlock(Product));
    }

    [Fact]
    public void OwnedProductUnlocksThePlatesAndItsLinkedLocks()
    {
        var ui = StartScene();
        var plate = Player.Scenes.LockPlate(ui, Product, Vector3.zero);
        // A separate object whose IAPUILinkedLock points at the plate; it is expected to be
        // destroyed together with the plate once the product is owned.
        var linked = new GameObject("LinkedLock");
        linked.AddComponent<IAPUILinkedLock>().lockButton = plate.gameObject;
        Host.RunFrames(1);
        Messenger.Broadcast(MS.mg_iapCreateUIView, Product, ui);
        Host.RunFrames(2);

        // With the bundle marked owned, the next purchase command succeeds.
        UnityPurchasing.MarkOwned(Bundle);
        Messenger.Broadcast("mg_iapUICommand", IAPAction.Purchase, "");
        // The store's answer (it names the bundle id) unlocks the plate at once, before the view closes.
        Host.RunFrames(2);
        // Two frames after the purchase the plate is hidden while the view still exists; after
        // half a second more, plate, linked lock and view are all gone.
        Assert.False(plate.gameObject.activeSelf);
        Assert.NotNull(GameObject.Find("InAppUIView"));
        Host.RunSeconds(0.5f);

        Assert.True(InAppProducts.instance.GetUnlock(Product));
        Assert.True(InAppProducts.instance.GetUnlockByID(Bundle));
        Assert.True(plate == null);
        Assert.True(linked == null);
        Assert.Null(GameObject.Find("InAppUIView"));
        string cached = null;
        // The unlock also writes a local pref keyed by the bundle id plus "_IAPBaseProduct", which
        // this assertion expects to be present.
        Assert.True(MgLocalPrefs.instance.GetValue(Bundle + "_IAPBaseProduct", ref cached));
    }

    [Fact]
    public void GateSwipeDownPassesTapRejectsBackScreenTinted()
    {
        StartScene();
        string result = null;
        // The first CreateUIView returns true and a second call while the gate is open returns
        // false, so only one gate exists at a time.
        Assert.True(AppState.instance.parentalGateSvc.CreateUIView(s => result = "pass", r => result = "reject"));
        Assert.False(AppState.instance.parentalGateSvc.CreateUIView(s => result = "second"));
        var back = GameObject.Find("BackScreen").GetComponent<MeshRenderer>();
        // The back screen is tinted black at 0.67 alpha.
        Assert.Equal(new Color(0f, 0f, 0f, 0.67f), back.material.color);
        Host.RunFrames(2);
        // A swipe down calls the pass callback and clears isShowParentalGate.
        SwipeDown();
        Assert.Equal("pass", result);
        Assert.False(AppState.instance.isShowParentalGate);

        Assert.True(AppState.instance.parentalGateSvc.CreateUIView(s => result = "pass", r => result = "reject"));
        Host.RunFrames(2);
        // A plain tap at an arbitrary screen point calls the reject callback and destroys the
        // gate.
        FingerTap(new Vector2(300f, 200f));
        Assert.Equal("reject", result);
        Assert.Null(GameObject.Find("ParentalGateUIView(Clone)"));
    }

    // On a portrait screen a tap on the main scene's lock opens the portrait gate (and only that), whose close box is on
    // the screen and closes it.
    [Fact]
    public void PortraitGateHasItsCloseBoxOnTheScreen()
    {
        // A 720 by 1280 screen, taller than wide, makes the tap below open the portrait gate
        // ParentalGateUIView_P.
        Host.SetScreen(720, 1280, 320f);
        Host.LoadScene(Player.Scenes.MainScene);
        // Forty frames let the main scene finish starting before BuyMenuOpen is tapped.
        Host.RunFrames(40);
        Tap(GameObject.Find("BuyMenuOpen").transform.position);
        var gate = GameObject.Find("ParentalGateUIView_P(Clone)");
        Assert.False(GameController.Instance.danceMode.activeSelf); // the tap reached the lock, not the plate beside it
        Host.RunFrames(2);
        // The gate's collider centre is projected to screen pixels; it must fall inside the 720 by
        // 1280 screen for a finger to reach it, and the failure message shows the point.
        Vector2 close = Camera.main.WorldToScreenPoint(gate.GetComponent<BoxCollider>().bounds.center);
        Assert.True(new Rect(0f, 0f, 720f, 1280f).Contains(close), close.ToString());
        FingerTap(close);
        Assert.True(gate == null);
        // Closing the gate this way does not open the purchase view.
        Assert.Null(GameObject.Find("InAppUIView"));
    }

    [Fact]
    public void CountryTierIsStoredAndReadBackAndSharingReachesNoSibling()
    {
        // The settings with a second price tier of the product, and the remote setting that picks it in Germany.
        string resources = Path.Combine(DataDir, "Resources"), remote = Path.Combine(DataDir, "remote.json");
        // Every resource file is copied into DataDir so the edit below changes only the copy, not
        // the host's resources root.
        foreach (var file in Directory.GetFiles(Host.ResourcesRoot, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(resources, Path.GetRelativePath(Host.ResourcesRoot, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        var products = Path.Combine(resources, "Settings", "InAppProducts_unityeditor_std.json");
        // The string replace adds a second entry, Bundle plus "_de", right after the existing one;
        // it only matches if the settings file has exactly this spacing.
        File.WriteAllText(products, File.ReadAllText(products).Replace("{ \"bundle\": \"" + Bundle + "\" }", "{ \"bundle\": \"" + Bundle + "\" }, { \"bundle\": \"" + Bundle + "_de\" }"));
        // The remote key std_iap_full_version_DE maps the product to the new tier when the country
        // is DE.
        File.WriteAllText(remote, "{ \"std_iap_full_version_DE\": \"" + Bundle + "_de\" }");
        Host.ResourcesRoot = resources;
        Host.RemoteSettingsFile = remote;
        StartScene();
        // Before any country is known the product resolves to the base bundle.
        Assert.Equal(Bundle, InAppProducts.instance.GetInAppProductID(Product));

        // The locale string en_DE@currency=EUR sets the country to DE, after which the product
        // resolves to the _de tier.
        IAPProxyController.instance.ReceiveMageIAPMetaInfo("en_DE@currency=EUR");
        Assert.Equal(MageAppCountryCode.DE, InAppProducts.instance.CountryCode);
        Assert.Equal(Bundle + "_de", InAppProducts.instance.GetInAppProductID(Product));
        // No shared info exists yet, and requesting it is expected to log that the Android class
        // or activity cannot be found.
        Assert.Null(IAPProxyController.GetSharedInfo());
        IAPProxyController.RequestSharedInfo();
        Assert.Contains("AndroidMessages: Can't get android class or activity.", Host.Log);

        // A new start reads what was stored.
        Restart();
        // Both paths are set again after Restart and before the new start; DE and its tier then
        // come from what the first run stored.
        Host.ResourcesRoot = resources;
        Host.RemoteSettingsFile = remote;
        StartScene();
        Assert.Equal(MageAppCountryCode.DE, InAppProducts.instance.CountryCode);
        Assert.Equal(Bundle + "_de", InAppProducts.instance.GetInAppProductID(Product));
    }

    [Fact]
    public void ValidatedReceiptOfAnOwnedProductUnlocksOnRestore()
    {
        StartScene();
        // What the remote setting "<store>_iap_useValidation" turns on for the Google and Apple stores.
        typeof(IAPProxyController).GetField("_useValidation", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(IAPProxyController.instance, true);
        UnityPurchasing.MarkOwned(Bundle);
        // With the bundle owned, the restore unlocks the product within two frames, and the log
        // must hold no exception from the validation.
        IAPProxyController.instance.RestoreProducts();
        Host.RunFrames(2);

        Assert.True(InAppProducts.instance.GetUnlock(Product));
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void FullVersionButtonOpensThePaidAppsStorePageAndCloses()
    {
        var ui = StartScene();
        Messenger.Broadcast(MS.mg_iapCreateUIView, Product, ui);
        // The view is found in the same frame as the broadcast, so its creation happens
        // synchronously.
        var view = GameObject.Find("InAppUIView");
        var full = new GameObject("PurchaseFull", typeof(BoxCollider));
        full.transform.parent = view.transform;
        full.transform.localPosition = new Vector3(0f, 3f, 0f);
        // The object is kept inactive while the button and its settings are added and only then
        // activated, so the button's Awake runs with action and settings already set.
        full.SetActive(false);
        var button = full.AddComponent<IAPUICommandButton>();
        button.action = IAPAction.PurchaseFull;
        // Gate and touch effect are switched off, so the tap acts at once without a parental gate.
        button.widgetSettings = new ButtonWidget.ButtonWidgetSettings { isTouchEffect = false, parentalGate = false, touchEffect = new TouchEffectParameters() };
        full.SetActive(true);
        Host.RunFrames(2);

        Tap(full.transform.position);
        // Exactly one URL is opened: the full version's address from the app info.
        Assert.Equal(new[] { AppSettings.instance.appInfo.GetFullVersionUri() }, Host.OpenedUrls);
        Host.RunSeconds(0.5f);
        Assert.True(view == null);
        Assert.False(InAppProducts.instance.GetUnlock(Product));
    }
}

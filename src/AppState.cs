// The app-wide state: UI language (kept in the local prefs), the open-view flags, widget locks, the UI container,
// the screen aspect, the parental-gate service, scene loading. Its first use (the logo scene) boots the services
// nothing else creates.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZalteRex.EventTypes;

public class AppState : GlobalSingletonBehaviour<AppState>
{
    MageAppUILang _currentLang = MageAppUILang.none;
    GameObject _uiContainer;

    // Raised when the language changes; PreviousLanguage is none for the language chosen at start.
    public event LanguageChangedEventHandler AppLanguageChanged;

    // Flags of the views open now.
    public MageAppUIViewMode uiViewMode { get; set; }

    public MageAppUIViewMode UIViewMode
    {
        get { return uiViewMode; }
    }

    // While set, widgets that honour it ignore touches.
    public bool lockWidgets;

    // While set, scroll views do not scroll.
    public bool breakScroll;

    // Some view other than the placeholder DummyView is open.
    public bool isShowUIView
    {
        get { return (uiViewMode & ~MageAppUIViewMode.DummyView) != MageAppUIViewMode.none; }
    }

    public bool isShowDummyView
    {
        get { return (uiViewMode & MageAppUIViewMode.DummyView) != MageAppUIViewMode.none; }
    }

    public bool isShowParentalGate
    {
        get { return (uiViewMode & MageAppUIViewMode.ParentalGateView) != MageAppUIViewMode.none; }
    }

    public bool isShowInAppUIView
    {
        get { return (uiViewMode & MageAppUIViewMode.InAppView) != MageAppUIViewMode.none; }
    }

    // The scene's "UIContainer" object, looked up again after a scene change.
    public GameObject uiContainer
    {
        get
        {
            if (_uiContainer == null)
            {
                _uiContainer = GameObject.Find(AppConfig.nameUIContainer);
            }
            return _uiContainer;
        }
    }

    public MageAppAspectRatio aspect
    {
        get { return MgCommonUtils.GetAspectRatio(Camera.main); }
    }

    public IParentalGateService parentalGateSvc
    {
        get { return MgSvcFactory<IParentalGateService>.instance; }
    }

    public MageAppUILang defaultLang
    {
        get { return AppSettings.instance.ui.defaultLang; }
    }

    // Setting another language saves it, tells the language switchers ("MageAppUIViewEvent.LangUI") and raises
    // AppLanguageChanged.
    public MageAppUILang currentLang
    {
        get { return _currentLang; }
        set
        {
            if (value == _currentLang)
            {
                return;
            }
            var previous = _currentLang;
            _currentLang = value;
            MgLocalPrefs.instance[ConstPrefs.currentLang] = value.ConvertToString();
            MgLocalPrefs.instance.Save();
            Messenger.Broadcast<MageAppUILang>(AMEvents.langUI, value);
            if (AppLanguageChanged != null)
            {
                AppLanguageChanged(new LanguageChangedEventArgs { PreviousLanguage = previous });
            }
        }
    }

    public string currentLangStr
    {
        get { return currentLang.ConvertToString(); }
    }

    // No view open, nothing locked.
    public void ResetState()
    {
        uiViewMode = MageAppUIViewMode.none;
        lockWidgets = false;
        breakScroll = false;
    }

    public void LoadScene(int index)
    {
        SceneManager.LoadScene(index);
    }

    // The scene that shows a push or cross-promotion banner (true), or the main scene.
    public void LoadScene(bool bannerScene)
    {
        var scenes = AppSettings.instance.scene;
        int index = bannerScene ? scenes.bannerIndex : scenes.mainIndex;
        if (index < 0)
        {
            Debug.LogError("AppState: no scene index set for " + (bannerScene ? "the banner scene" : "the main scene"));
            return;
        }
        LoadScene(index);
    }

    protected override void DoAwake()
    {
        MgSvcFactory<IParentalGateService>.RegisterClass<ParentalGateService>();
        RENNOVIA.Services.Shell.ShellManager.Init(); // the remote bundle catalogue and the audio config follow the remote settings
        RENNOVIA.FileStorage.AudioLoader.Init();
        currentLang = StartLang();
        GlobalSingletonBehaviour<RENNOVIA.Services.CrossPromotion.UA_LangSwitchesCounter>.Run(); // counts the language menu's switches
        // With purchases off, locked content offers the full version through GFVController, which only its own
        // views use otherwise; with them on, the store proxy starts here.
        if (!AppSettings.instance.iap.enabled)
        {
            GlobalSingletonBehaviour<GFVController>.Run();
        }
        else
        {
            GlobalSingletonBehaviour<IAPProxyController>.Run();
        }
    }

    // The saved language, else the device language, else the default one, whichever the app supports first.
    MageAppUILang StartLang()
    {
        var prefs = MgLocalPrefs.instance;
        if (prefs.HasKey(ConstPrefs.currentLang))
        {
            var saved = prefs[ConstPrefs.currentLang].ConvertToEnum(MageAppUILang.none);
            if (IsSupported(saved))
            {
                return saved;
            }
        }
        // The device language by its ISO 639-1 code, which is how MageAppUILang names its base languages; a code it
        // lacks (the invariant culture's "iv") leaves none, so the default language follows quietly.
        MageAppUILang device;
        Enum.TryParse(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, out device);
        return IsSupported(device) ? device : defaultLang;
    }

    static bool IsSupported(MageAppUILang lang)
    {
        var ui = AppSettings.instance.ui;
        bool supported;
        if (lang == MageAppUILang.none)
        {
            return false;
        }
        return ui.isMultiLang ? ui.supportedLang.TryGetValue(lang, out supported) && supported : lang == ui.defaultLang;
    }
}

using System;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using Debug = UnityEngine.Debug;
using FullInspector;
using RENNOVIA.Services.DynamicLinks;
using RENNOVIA.FileStorage;
using RENNOVIA.Services.CrossPromotion;
using Mage.Effects;

public class AppSettings : BaseScriptableObject<FullSerializerSerializer>
{
    #region static
    private const string appConfigFolderPath = "Assets/AppConfig/";
    const string assetName = "AppSettings";
    const string subPath = "Settings/";

    const string bundleVersionPattern = "^([\\d\\.]+)$";
    /// <summary>
    /// AssetNameSuffix    
    /// </summary>
    static string assetNameSuffix { get { return PrjSettings.GetAssetNameToActivePlatform(string.Empty); } }
    /// <summary>
    /// AssetName    
    /// </summary>
    public static string assetFullName { get { return PrjSettings.GetAssetNameToActivePlatform(assetName); } }

    static AppSettings _instance;
    public static AppSettings instance
    {
        get
        {
            try
            {
                if (_instance == null)
                {
#if UNITY_WSA //Universal Windows Platform				
                    _instance = MgUnityHelper.CreateFromResources<AppSettings>(subPath, assetFullName);
#else
                    _instance = MgUnityHelper.CreateFromResources<AppSettings>(subPath, assetFullName, ".asset");
#endif
                }
            }
            catch
            {
                _instance = CreateInstance<AppSettings>();
            }
            return _instance;
        }
    }
    #endregion
    PrjSettings.PrjPlatformSettings _prjActivePlatformSettings;

    [InspectorMargin(20), InspectorName("Promo"), ShowInInspector, InspectorOrder(30), InspectorCategory("Services"), InspectorHeader("Cross promotion")]
    public PromoSettings promo;

    [InspectorMargin(16), InspectorOrder(1), ShowInInspector, InspectorCategory("App Info"), InspectorHeader("Параметры Application")]
    public AppInformation appInfo;

    [InspectorHeader("Multi Touch"), InspectorOrder(48.0f), InspectorDivider, InspectorTooltip("для поддержки проектов без мультитач"), InspectorMargin(12), InspectorCategory("App Info"), ShowInInspector]
    public bool usingInputMT
    {
        get
        {
            if(_prjActivePlatformSettings == null)
            {
                _prjActivePlatformSettings = PrjSettings.instance.activePlatformSettings;
            }
            return _prjActivePlatformSettings.usingInputMT;
        }
    }
    /// <summary>
    /// Возвращает информацию об активной платформе во время выполнения. Использовать для получения актуальной информации во время выполнения
    /// </summary>
    [InspectorDivider, InspectorCategory("App Info"), ShowInInspector, InspectorMargin(12), InspectorCategory("Services"), InspectorOrder(49.0f), InspectorHeader("Active Runtime Platform"), NotSerialized]
    public MageAppPlatform activePlatform { get { return MgUnityHelper.platform; } }
    [InspectorHidePrimary, Obsolete("use field: scene")]
    public SceneSettings Scene { get { return scene; } }
    //Scene
    [Serializable]
    public class SceneSettings
    {
        [InspectorHidePrimary, SerializeField]
        private int _mainIndex = 1;
        /// <summary>
        /// Index logo   
        /// </summary>
        [ShowInInspector]
        public int logoIndex { get { return 0; } }
        /// <summary>
        /// Index game   
        /// </summary>
        [ShowInInspector]
        public int mainIndex { get { return _mainIndex; } set { _mainIndex = value; } }
        [InspectorHidePrimary, SerializeField]
        private int _bannerIndex = -1;
        /// <summary>
        /// Index cross promo banner   
        /// </summary>
        [InspectorHeader("It is index for scene with banner to Push-Cross Service"), ShowInInspector, InspectorMargin(16)]
        public int bannerIndex { get { return _bannerIndex; } private set { } }
    }
    [InspectorOrder(50), InspectorMargin(20), InspectorCategory("Scene"), InspectorHeader("Конфигурация сцен"), InspectorTooltip("Параметры конфигурации сцен"), ShowInInspector, InspectorDivider]
    public SceneSettings scene;
    /// <summary>
    /// PNS Settings: по словарю на каждый AppType
    /// !U: pns - активный(использовать в каждом потомке)
    /// </summary>
    [Serializable]
    public class PNSSettings
    {
        [InspectorDisabled, InspectorMargin(1)]
        public string oneSignalAppId;
        [InspectorRange(0.0f, 10.0f), InspectorHeader("Время ожидания Push инициализации (в сек.)"), InspectorMargin(2)]
        public float timeWaitPushInit;

        /// <summary>
        /// применимость PNS для данной платформы
        /// </summary>
        [InspectorHidePrimary]
        public bool enabled { get { return !SysUtilsProxy.isTV && SysUtilsProxy.apiLevel >= 16; } }
    }

    /// <summary>
    /// Информация о сконфигурированном приложении: bundleIdentifier, shortBundleId, platformName, GoogleProjectNumbers, etc.
    /// </summary>
    [Serializable]
    public class AppInformation
    {

        //!N: CompanyName
        [InspectorOrder(1.1f), ShowInInspector]
        public string companyName { get { return "Beldero Bambini Ltd."; } }
        //!N: productName
        [InspectorHidePrimary, SerializeField, InspectorOrder(1.2f)]
        private MageAppType _activeAppType = MageAppType.paid;
        [InspectorOrder(1.1f), InspectorHidePrimary, SerializeField]
        private Dictionary<MageAppType, string> _productNames;
        [InspectorOrder(1.11f), ShowInInspector]
        public string productName
        {
            get
            {
                if (_productNames == null)
                {
                    _productNames = new Dictionary<MageAppType, string>();
                }
                return _productNames.SafeGet<MageAppType, string>(_activeAppType, "dummy");
            }
            set
            {
                if (_productNames == null)
                {
                    _productNames = new Dictionary<MageAppType, string>();
                }
                _productNames.SafeSet<MageAppType, string>(_activeAppType, value);
            }
        }
        [ShowInInspector, InspectorOrder(1.21f), InspectorMargin(12)]
        public MageAppType activeAppType
        {
            get { return _activeAppType; }
            private set
            {
                MageAppType old = _activeAppType;
                _activeAppType = value;
            }
        }
        System.Version GetVersion(string ver)
        {
            return MgCommonUtils.GetAppVersion(ver);
        }

        int GetBundleCode(Version version)
        {
            return MgCommonUtils.GetAppBundleCode(version);
        }
        public int assetBundleCode
        {
            get
            {
                if (_bundleVersions == null)
                {
                    _bundleVersions = new Dictionary<MageAppType, string>();
                }
                return MgCommonUtils.GetAssetBundleCode(GetVersion(_bundleVersions.SafeGet<MageAppType, string>(_activeAppType, "1.0.0.0")));
            }
        }


        [SerializeField, InspectorOrder(1.3f), InspectorHidePrimary]
        private Dictionary<MageAppType, string> _bundleVersions;
        /// <summary>
        /// Текущая версия приложения (application to PlayerSettings.bundleVersion)! 
        /// Formatting x.y.z, x.y
        /// </summary>
        [InspectorOrder(1.31f), ShowInInspector]
        public string bundleVersion
        {
            get
            {
                if (_bundleVersions == null)
                {
                    _bundleVersions = new Dictionary<MageAppType, string>();
                }
                return _bundleVersions.SafeGet<MageAppType, string>(_activeAppType, "1.0.0.0") ;
            }
            private set
            {
               
                if (_bundleVersions == null)
                {
                    _bundleVersions = new Dictionary<MageAppType, string>();
                }
                System.Version ver = GetVersion(value);
                string vers = ver.Major + "." + ver.Minor + "." + ver.Build + "." + ver.Revision;
                _bundleVersions.SafeSet(_activeAppType, vers);
            }
        }
        public void UpdateBuildVersion(string newVersion, bool updatePlayerSetings = true)
        {
            bundleVersion = newVersion;
        }


        [SerializeField, InspectorOrder(2.1f), InspectorHidePrimary]
        private bool _prerenderedIcon = true;
        [ShowInInspector, InspectorOrder(2.11f), InspectorDivider, InspectorMargin(12)]
        public bool prerenderedIcon { get { return _prerenderedIcon; } private set { _prerenderedIcon = value; } }

        //ShortBundleId
        [InspectorHidePrimary, SerializeField, InspectorOrder(2.3f)]
        private Dictionary<MageAppType, string> _shortBundleIds;
        void __InitShortBundlesId()
        {
            _shortBundleIds = new Dictionary<MageAppType, string>() { { MageAppType.freemium, "dummy" + MageAppType.freemium.ConvertToString() }, { MageAppType.paid, "dummy" + MageAppType.paid.ConvertToString() }, { MageAppType.free, "dummy" + MageAppType.free.ConvertToString() } };
        }
        [InspectorOrder(2.31f), InspectorDivider, InspectorMargin(8), ShowInInspector]
        /// <summary>
        /// Secondary Bundle Id for [os: MacOSX, Windows,Linux] and devices 
        /// </summary>!U: activeAppType
        public string shortBundleId
        {
            get
            {
                if (_shortBundleIds == null)
                    __InitShortBundlesId();
                return _shortBundleIds[_activeAppType];
            }
            private set
            {
                _shortBundleIds[_activeAppType] = value;
            }
        }

		[SerializeField, InspectorOrder(2.35f), InspectorHidePrimary]
        private Dictionary<MageAppType, string> _prefixBundleId;
        [ShowInInspector, InspectorOrder(2.36f)]
        public string prefixBundleId
        {
            get
            {
                return _prefixBundleId[activeAppType];
            }
            private set
            {
                _prefixBundleId[activeAppType] = value;
            }
        }
        public string GetPrefixBundleId(MageAppType appType)
        {
            return _prefixBundleId[appType];
        }

        /// <summary>
        /// Invariant Culture prefix bundle id
        /// </summary>!U: prefixBundleId
        public string GetLowerInvariantPrefixBundleId()
        {
            return _prefixBundleId[activeAppType].ToLowerInvariant();
        }

        [InspectorOrder(2.4f), InspectorDivider, InspectorMargin(12), InspectorHeader("Application Bundle Identifier:"), InspectorIndent, ShowInInspector, NotSerialized, InspectorTooltip("!C BundleIdentifier = prefixBundleId + shortBundleId")]
        /// <summary>
        /// Bundle ID := prefixBundleId + shortBundleId
        /// </summary>
        public string bundleIdentifier
        {
            get
            {
                string sb = shortBundleId;
                sb = !string.IsNullOrEmpty(sb) ? prefixBundleId + '.' + sb : prefixBundleId + ".*";
                return sb;
            }
        }

        /// <summary>
        /// иногда в приложении нужно иметь собственный тэг, которым будет проходить валидация при запросе
        /// </summary>
		[SerializeField, InspectorOrder(2.42f), InspectorHidePrimary]
        private string _appTag;
        [InspectorOrder(2.425f), InspectorHeader("Application tag"), InspectorIndent, ShowInInspector, NotSerialized]
        public string appTag { get { return _appTag; } private set { _appTag = value; } }
		
		public void UpdateAppTag(string tag){
			if(string.IsNullOrEmpty(tag) || !string.IsNullOrEmpty(_appTag))
				return;
			_appTag = tag;
		}
        /// <summary>
        /// Bundle ID := prefixBundleId + shortBundleId
        /// </summary>
        public string GetBundleIdentifier(MageAppType appType)
        {
            //check init or add for new key
            if (_shortBundleIds == null)
            {
                return GetPrefixBundleId(appType) + ".*";
            }

            string sb = _shortBundleIds.SafeGet<MageAppType, string>(appType, string.Empty);
            return !string.IsNullOrEmpty(sb) ? GetPrefixBundleId(appType) + "." + sb : GetPrefixBundleId(appType) + ".*";
        }

        [SerializeField, InspectorOrder(3.1f), InspectorHidePrimary]
        private Dictionary<MageAppType, string> _appIds;

        /// <summary>
        /// ApplicationId
        /// </summary>!R
        [InspectorOrder(3.11f), ShowInInspector, InspectorIndent, InspectorTooltip("App ID приложения используется при поиске в AppStore, etc."), InspectorHeader("Application ID:"), InspectorMargin(12), InspectorDivider]
        public string appId
        {
            get { return bundleIdentifier; }
            private set { }
        }
        /// <summary>
        /// UrlScheme
        /// </summary>excluded from the serialization field
        public string appUrlScheme { get { return appId; } }

        string _activeAppTypeStr;//excluded field from serialization
        public string activeAppTypeStr { get { if (_activeAppTypeStr == null) { _activeAppTypeStr = _activeAppType.ConvertToString(); } return _activeAppTypeStr; } }

        /// <summary>
        /// Избранная модель лайт-полная версия вкл.:
        /// !U: activePlatformSettings.activeAppType
        /// </summary>
        [SerializeField, InspectorOrder(3.15f), InspectorHidePrimary]
        private bool _usingLiteFullModel = true;
        [InspectorName("Using Lite-Full Model"), InspectorIndent, ShowInInspector, InspectorMargin(12), InspectorDivider, InspectorOrder(3.16f)]
        public bool usingLiteFullModel { get { return _usingLiteFullModel; } private set { _usingLiteFullModel = value; } }

        /// <summary>
        /// Отследить полную Версию Приложения(LiteVersion) 
        /// </summary>
        [SerializeField, InspectorOrder(3.17f), InspectorHidePrimary]
        private bool _trackFullVersion;
        [ShowInInspector, InspectorOrder(3.18f), InspectorHeader("Отслеживать наличие полной врсии на устройстве"), InspectorIndent, InspectorMargin(12), InspectorShowIf("usingLiteFullModel")]
        public bool trackFullVersion { get { return _trackFullVersion && _usingLiteFullModel && activeAppType != MageAppType.paid; } private set { _trackFullVersion = value && _usingLiteFullModel && activeAppType != MageAppType.paid; } }


        [NonSerialized]
        private string _fullVersionAppUrlScheme = string.Empty;
        /// <summary>
        /// FullVersion Application (BundleIdentifier) =: BundleIdentifier  
        /// </summary>!B:appId
        [ShowInInspector, InspectorOrder(3.2f), InspectorComment(FullInspector.CommentType.Warning, "App ID полной версии приложения!"), InspectorShowIf("usingLiteFullModel"), InspectorIndent, InspectorMargin(12), InspectorTooltip("Используется в Lite версии: GetFullVersion, etc.!")]
        public string fullVersionAppId
        {
            get
            {
                return usingLiteFullModel || activeAppType != MageAppType.freemium ? GetBundleIdentifier(MageAppType.paid) : GetBundleIdentifier(MageAppType.freemium);
            }
            private set { }
        }

        /// <summary>
        /// LiteVersion Application (BundleIdentifier)
        /// </summary>
        [ShowInInspector, InspectorOrder(3.21f), InspectorIndent, InspectorComment(FullInspector.CommentType.Warning, "App ID лайт версии приложения!"), InspectorShowIf("usingLiteFullModel"), InspectorMargin(12)]
        public string liteVersionAppId { get { return activeAppType != MageAppType.freemium ? GetBundleIdentifier(MageAppType.free) : GetBundleIdentifier(MageAppType.freemium); } private set { } }
		
		/// <summary>
        /// Cpecial description: platform directory from MgCommonUtils.GetAppStoreUriWithoutRef(...)!!
        /// </summary>
        public string GetFullVersionUri()
        {
			string appId = String.Empty;

            appId = GetBundleIdentifier(MageAppType.paid);

			return MgCommonUtils.GetAppStoreUriWithoutRef(appId);
        }

        /// <summary>
        /// Application Url Scheme for FullVersion   
        /// </summary>
        [NotSerialized]
        public string fullVersionAppUrlScheme 
        { 
            get
            {
                if(string.IsNullOrEmpty(_fullVersionAppUrlScheme))
                {
                    _fullVersionAppUrlScheme = fullVersionAppId;
                }
                return _fullVersionAppUrlScheme; 
            }
        }

        /// <summary>
        /// GetFullVersionAppUrl
        /// </summary>
        public string GetFullVersionAppUrl()
        {
            return fullVersionAppUrlScheme;
        }
        /// <summary>
        /// FullVersionShortBundleId
        /// </summary>
        public string fullVersionShortBundleId
        {
            get
            {
                if (_shortBundleIds == null)
                    __InitShortBundlesId();
                return usingLiteFullModel && activeAppType == MageAppType.freemium ? _shortBundleIds[MageAppType.freemium] : _shortBundleIds[MageAppType.paid];
            }
        }
        /// <summary>
        /// LiteVersionShortBundleId
        /// </summary>
        public string liteVersionShortBundleId
        {
            get
            {
                if (_shortBundleIds == null)
                    __InitShortBundlesId();
                return _shortBundleIds[MageAppType.free];
            }
        }

        private string GetShortBundleId(MageAppType appType)
        {
            if (_shortBundleIds == null)
                __InitShortBundlesId();
            return _shortBundleIds[appType];
        }

        public bool IsCurrentAppProduct(string shortBundleId)
        {
            if(_shortBundleIds == null)
                __InitShortBundlesId();
            string id = _shortBundleIds[MageAppType.free];
            if(id == shortBundleId)
            {
                return true;
            }
            
            id = _shortBundleIds[MageAppType.freemium];
            if (id == shortBundleId)
            {
                return true;
            }
            id = _shortBundleIds[MageAppType.paid];
            if (id == shortBundleId)
            {
                return true;
            }

            return false;
        }
        //Android Details       
        [NotSerialized]
        public bool isAndroid { get { return true; } }
        [NotSerialized]
        public bool isAndroidOBB { get { return false; } }

        [SerializeField, InspectorHidePrimary]
        private Dictionary<MageAppType, string> _googleProjectNumber;
        [ShowInInspector, InspectorOrder(7.1f), InspectorTooltip("Project number from the Google cloud service"), InspectorShowIf("isAndroid"), InspectorDivider, InspectorDisabled, InspectorMargin(12)]
        public string googleProjectNumber { get { return _googleProjectNumber[_activeAppType]; } private set { _googleProjectNumber[_activeAppType] = value; } }

        [SerializeField, InspectorHidePrimary]
        private Dictionary<MageAppType, string> _googlePublicKey;
        [ShowInInspector, InspectorOrder(7.2f), InspectorTooltip("public key from the Android developer portal"), InspectorShowIf("isAndroid"), InspectorDisabled]
        public string googlePublicKey { get { return _googlePublicKey[_activeAppType]; } private set { _googlePublicKey[_activeAppType] = value; } }

        [SerializeField, InspectorHidePrimary]
        private Dictionary<MageAppType, bool> _splitBinary;
        [InspectorOrder(7.5f), InspectorHeader("APK Expansion"), InspectorShowIf("isAndroid"), InspectorMargin(10), ShowInInspector]
        public bool splitBinary
        {
            get
            {
                if (_splitBinary == null)
                {
                    _splitBinary = new Dictionary<MageAppType, bool>().DefValueForEnumKey<MageAppType, bool>(false, false);
                }
                bool res = _splitBinary.SafeGet<MageAppType, bool>(_activeAppType, false);
                return res;
            }
            private set
            {
                if (_splitBinary == null)
                {
                    _splitBinary = new Dictionary<MageAppType, bool>().DefValueForEnumKey<MageAppType, bool>(false, false);
                }
                _splitBinary.SafeSet(_activeAppType, value);
            }
        }
    }//AppInformation

    [SerializeField, InspectorHidePrimary]
    private Dictionary<MageAppType, PNSSettings> _pnsList;
    /// <summary>
    /// !B!: _selectedPNS   
    /// </summary>
    [InspectorHeader("Push Notification Service"), ShowInInspector, InspectorOrder(10.3f), InspectorMargin(20), InspectorCategory("Services"), InspectorName("PNSList")]
    public Dictionary<MageAppType, PNSSettings> pnsList { get { return _pnsList; } private set { _pnsList = value; } }
    
    public PNSSettings pns { get { return _pnsList[appInfo.activeAppType]; } }
    /// <summary>
    /// AppDomain Settings:
    /// </summary>
    [Serializable]
    public class AppLinkSettings
    {
        public string appId;
    }

    /// <summary>
    /// Сервис для быстрого обмена ссылками на приложения с разных платформ и брендов   
    /// </summary>
    [Serializable]
    public class AppDomainSettings
    {
        [UnityEngine.SerializeField, InspectorHidePrimary]
        private Dictionary<MageAppType, AppLinkSettings> _appLinks;

        [InspectorMargin(10), InspectorHeader("Из платной переходить на платную"), InspectorOrder(0.3f)]
        public bool paidToPaid;

        [InspectorMargin(20), InspectorHeader("Список AppLinks для AppDomain"), InspectorOrder(0.1f), ShowInInspector]
        public Dictionary<MageAppType, AppLinkSettings> appLinks { get {
                if(_appLinks == null)
                {
                    _appLinks = new Dictionary<MageAppType, AppLinkSettings>().DefValueForEnumKey<MageAppType, AppLinkSettings>(null, true);
                }
                return _appLinks;
            }
            private set { _appLinks = value; }
        }
    }
    /// <summary>
    /// Параметры сервиса для быстрого обмена ссылками на приложения с разных платформ и брендов   
    /// </summary>
    [SerializeField]
    [InspectorHidePrimary]
    private Dictionary<string, AppDomainSettings> _appDomains;
    //dictionary of domains: !U
    [InspectorHeader("AppLinks - ссылки для перекрестного продвижения"), ShowInInspector, InspectorOrder(10.1f), InspectorMargin(20), InspectorCategory("Services")]
    public Dictionary<string, AppDomainSettings> appDomain{get{return _appDomains;} private set { _appDomains = value; }
    }
    // DLC Settings
    /// <summary>
    /// Downloadable content(DLC) settings
    /// </summary>
    [Serializable]
    public class DLCSettings
    {
        [InspectorOrder(2), ShowInInspector]
        public string suffixContentUri { get { return "http://content.example/app"; } }
    }

    [InspectorHidePrimary, Obsolete("use field: dlc")]
    public DLCSettings DLC { get { return dlc; } }
    [InspectorOrder(10), InspectorHeader("Downloadable content(DLC)"), InspectorName("DLC"), InspectorCategory("Services")
        , InspectorMargin(20), ShowInInspector]
    public DLCSettings dlc;
    
    /// <summary>
    /// Cross-promotion service (CP)
    /// </summary>
    [Serializable]
    public class CPSettings
    {
        [InspectorOrder(1f), InspectorComment(FullInspector.CommentType.Warning, "TestMode!")]
        public bool testMode;

        [InspectorHidePrimary, SerializeField, InspectorOrder(5.5f)]
        private Dictionary<MageAppUILang, string> _uriPrefabs;
        [InspectorOrder(5.51f), ShowInInspector]
        public Dictionary<MageAppUILang, string> uriPrefabs { get { return _uriPrefabs; } private set { _uriPrefabs = value; } }

        [InspectorOrder(0.1f), InspectorComment(FullInspector.CommentType.Warning, "Отключить кросс промоушен")]
        public bool disable;
        [InspectorOrder(2f), InspectorComment(FullInspector.CommentType.None, "!D TestMode: Reseting setting."), InspectorShowIf("testMode"), InspectorTooltip("Применяется при testMode == true. Если true то сбрасывает сохраненные настройки!")]
        public bool resetActiveUpdate = true;
        [InspectorOrder(4f), InspectorTooltip("Индекс сцены с которой отключается фоновая загрузка контента. Если -1, то работает всегда."), InspectorComment(FullInspector.CommentType.None, "Индекс сцены с которой отключается фоновая загрузка контента.")]
        public int denyRunUpdateFromLevel = -1;
		[InspectorOrder(5f), InspectorName("uiViewMode")]
		public MageAppUIViewMode uiViewMode = MageAppUIViewMode.CrossPromotionView;
        /// <summary>
        /// Пауза перед завершением задачи загрузки изображений
        /// </summary>
        [InspectorOrder(6f), InspectorComment(FullInspector.CommentType.None, "Пауза перед завершением задачи загрузки изображений. (>=0.25 sec)")]
        public float waitBeforeCompleteImagesLoading = 0.25f;
    }

    [Obsolete("use field: cp"), InspectorHidePrimary]
    public CPSettings CP { get { return cp; } }
    [InspectorMargin(20), ShowInInspector, InspectorHeader("Cross-promotion service (CP)"), InspectorName("CP"), InspectorCategory("Services"), InspectorOrder(20.1f)]
    public CPSettings cp;

    [Serializable]
    public class UISettings
    {
        //Lang 
        //!Internal_Max: alt_None
        private const int langCount = 19;//ReadOnly!
        /// <summary>
        /// !U:инициализировать в конструкторе
        /// Store isSupport-lang(default: en_en)
        /// </summary>
        [InspectorHidePrimary, SerializeField]
        private Dictionary<MageAppUILang, bool> _supportedLang;
        [ShowInInspector, InspectorShowIf("_isMultiLang")]
        public Dictionary<MageAppUILang, bool> supportedLang 
        { 
            get {
                if (_supportedLang == null || _supportedLang.Count < langCount)
                {
                    if(_supportedLang == null)
                    {
                        _supportedLang = new Dictionary<MageAppUILang, bool>();
                    }
                    Array langs = Enum.GetValues(typeof(MageAppUILang));
                    foreach (MageAppUILang lang in langs)
                    {
                        if (_supportedLang.ContainsKey(lang))
                            continue;
                        _supportedLang.Add(lang, false);
                    }
                    _supportedLang[MageAppUILang.en] = true;
                }
                return _supportedLang; 
            }
            private set {
                if(value != null && value.Count == langCount)
                {
                    _supportedLang = value; 
                }
            }
        }

        [InspectorHidePrimary, SerializeField]
        private bool _isMultiLang = true;

        [ShowInInspector, InspectorComment(FullInspector.CommentType.None, "!R")]
        public bool isMultiLang { get { return _isMultiLang; } private set {
                _isMultiLang = value;
                if(_isMultiLang)
                {
                    _defaultLang = MageAppUILang.en;
                    _defaultLangStr = string.Empty;
                }
            } }

        [SerializeField, InspectorHidePrimary]
        private MageAppUILang _defaultLang = MageAppUILang.en;
        [ShowInInspector, InspectorComment(FullInspector.CommentType.None, "!R")]
        public MageAppUILang defaultLang
        {
            get { return _defaultLang; }
            private set {
                {
                    _defaultLangStr = string.Empty;
                    if (_isMultiLang)
                    {
                        if (supportedLang[MageAppUILang.en])
                        {
                            if (value == MageAppUILang.en)
                            {
                                _defaultLang = value;
                            }
                            else
                            {
                                Debug.LogError(MgUnityExtension.AddTime("AppSettings:DefaultLang: '") + value + "' no suppoerted value!");
                            }
                        }
                        else
                        {
                            if(value != MageAppUILang.en && supportedLang[value])
                            {
                                _defaultLang = value;
                            }
                            else
                            {
                                Debug.LogError(MgUnityExtension.AddTime("AppSettings:DefaultLang: '") + value + "' is not suppoerted lang!");
                            }
                        }
                    }
                    else 
                    {
                        if (value != _defaultLang)
                        {
                            _defaultLang = value;
                        }
                    }
                }
            }
        }

        string _defaultLangStr = string.Empty;
        public string defaultLangStr
        {
            get 
            {
                if(string.IsNullOrEmpty(_defaultLangStr))
                {
                    _defaultLangStr = defaultLang.ConvertToString();
                }
                return _defaultLangStr;
            }
        }
        
        /// <summary>
        /// Gets UriHome.
        /// </summary>
        [InspectorComment(FullInspector.CommentType.None, "Сайт: домашняя страница"), ShowInInspector, InspectorMargin(12)]
        public string uriHome{ get { return "http://home.example"; } }
        [Obsolete("AppSettings.UI.Nested.cs - use property uriHome")]
        public string UrlHome { get { return uriHome; } }
        /// <summary>
        /// Gets UriTexts.
        /// </summary>
        [InspectorComment(FullInspector.CommentType.None, "Путь к текстовым assets в Resources"), ShowInInspector]
        public string uriTexts { get { return "UI/Texts/"; } }
        [Obsolete("AppSettings.UI.Nested.cs - use property uriTexts")]
        public string UriTexts { get { return uriTexts; } }
        /// <summary>
        /// Gets UriTextures.
        /// </summary>
        [InspectorComment(FullInspector.CommentType.None, "Путь к текстурам в Resources"), ShowInInspector]
        public string uriTextures { get { return "UI/Textures/"; } }
        [Obsolete("AppSettings.UI.Nested.cs - use property uriTextures")]
        public string UriTextures { get { return uriTextures; } }
        /// <summary>
        /// effect sounds
        /// </summary>
        [InspectorComment(FullInspector.CommentType.None, "Путь к звуковым эффектам в Resources"), ShowInInspector]
        public string uriSounds { get { return "UI/Sounds/"; } }
        [Obsolete("AppSettings.UI.Nested.cs - use property uriSounds")]
        public string UriSounds { get { return uriSounds; } }
        [InspectorComment(FullInspector.CommentType.None, "Screen SleepTimeout.NeverSleep = -1 or SleepTimeout.SystemSetting = -2"), InspectorRange(-2f, 300f)]
        public int sleepTimeout = -1;
        [NonSerialized]
        private string _clickName = "SingleClick";
        /// <summary>
        /// Get ClickName.
        /// </summary>
        [InspectorComment(FullInspector.CommentType.None, "Имя аудиофайла клика"), ShowInInspector]
        public string clickName { get { return _clickName; } private set {
                if (!string.IsNullOrEmpty(value))
                {
                    _clickName = value;
                }
                else
                {
                    _clickName = "SingleClick";
                }
            } }
        /// <summary>
        /// Gets UriClick.
        /// </summary>
        [ShowInInspector]
        public string uriClick{ get { return uriSounds + clickName; } }
    }//UISettings

    [InspectorHidePrimary, Obsolete("use field: ui")]
    public UISettings UI { get { return ui; } }
    [InspectorCategory("UI"), InspectorMargin(20), InspectorHeader("Параметры UI: язык, Resources, UIView")
    , InspectorName("UI"), InspectorOrder(30), ShowInInspector]
    public UISettings ui;

    /// <summary>
    /// Screen effects settings
    /// </summary>
    [Serializable]
    public class EffectSettings
    {
        [InspectorTooltip("Параметры по умолчанию для ScreenFading")]
        public FadingParams fading;
        [InspectorTooltip("Параметры по умолчанию для фона затемнения Parental Gate")]
        public BackScreenParams parentalGateBackScreen;
        [InspectorTooltip("Параметры по умолчанию для фона затемнения банера Cross Promotion")]
        public BackScreenParams crossPromoBannerBackScreen;
    }

    [Obsolete("use field: effect"), InspectorHidePrimary]
    public EffectSettings Effect { get { return effect; } }
    [InspectorOrder(30.1f), ShowInInspector, InspectorMargin(20), InspectorHeader("Параметры Effects: fading"), InspectorCategory("UI")]
    public EffectSettings effect;

    /// <summary>
    /// In-App purchases : IAP
    /// </summary>
    [Serializable]
    public class IAPSettings
    {
        [InspectorOrder(1.0f)]
        public bool enabled;
       
        [InspectorOrder(2.0f), InspectorShowIf("enabled"), InspectorName("UIView Mode")]
        public MageAppUIViewMode uiViewMode = MageAppUIViewMode.InAppView;

        [InspectorOrder(2.1f), InspectorName("Broadcast PlayMaker Events")]
        public bool broadcastPMEvents = true;

        [InspectorOrder(2.05f), InspectorHideIf("enabled")]
        public MageAppUIViewMode getFullVersionViewMode = MageAppUIViewMode.BuyFullVersionView;

        [InspectorOrder(3.0f), InspectorHidePrimary, SerializeField]
        private Dictionary<MageAppUILang, string> _uriPrefabs;
        [InspectorOrder(3.1f), InspectorShowIf("enabled"), ShowInInspector]
        public Dictionary<MageAppUILang, string> uriPrefabs
        {
            get
            {
                return _uriPrefabs;
            }
            private set
            {
                _uriPrefabs = value;
            }
        }
        [InspectorOrder(3.05f), InspectorHidePrimary, SerializeField]
        private Dictionary<MageAppUILang, string> _uriGfVPrefabs;
        [InspectorOrder(3.15f), InspectorHideIf("enabled"), ShowInInspector]
        public Dictionary<MageAppUILang, string> getFullVersionUriPrefabs
        {
            get
            {
                return _uriGfVPrefabs;
            }
            private set
            {
                _uriGfVPrefabs = value;
            }
        }

        [InspectorOrder(4.1f), InspectorTooltip("Задержка перед закрытием UIView InApp/GetFullVersion для создания эффектов"), InspectorRange(0.2f, 2.5f)]
        public float timeWaitBeforeClose = 0.2f;

    }//IAPSettings

    [InspectorHidePrimary, Obsolete("use field: iap")]
    public IAPSettings IAP { get { return iap; } }
    [InspectorCategory("Services"), InspectorMargin(20), InspectorName("IAP"), InspectorOrder(10.2f), InspectorHeader("IAP: in-app purchases"), ShowInInspector]
    public IAPSettings iap;


    /// <summary>
    /// Fuzzy logic run services
    /// </summary>
    [Serializable]
    public class FuzzyRunServicesSettings
    {

        [InspectorDisabled, InspectorOrder(2.0f), NotSerialized, InspectorComment(FullInspector.CommentType.None, "Индикатор запуска сервисов с Fuzzy logic"), ShowInInspector]
        public bool disableRun;

        [InspectorRange(0f, 72f), InspectorOrder(1.0f), InspectorComment(FullInspector.CommentType.None, "Период сна(в часах) для сервисов с нечеткой логикой запуска"), InspectorTooltip("время в часах")]
        public float sleepTimeOut = 25f;//часа
    }
    [InspectorMargin(20), InspectorOrder(21.2f), InspectorHeader("Fuzzy logic"), InspectorCategory("Services"), ShowInInspector]
    public FuzzyRunServicesSettings fuzzyRunServices;

    [InspectorOrder(10.11f)]
    [ShowInInspector]
    [InspectorCategory("Services")]
    [InspectorTooltip("При выходе из фона обновлять статус AppLinks")]
    public bool refreshAppLinksWhenOnPause = true;   

    [Serializable]
    public class FireBaseSettings
    {
        /// <summary>
        /// Домен для DynamicLinks
        /// </summary>
        [InspectorOrder(1.0f), InspectorComment(FullInspector.CommentType.None, "Домен для DynamicLinks")]
        public string dynamicLinksDomain = string.Empty;
        /// <summary>
        /// ProviderToken для DynamicLinks
        /// </summary>
        [InspectorOrder(2.0f), InspectorComment(FullInspector.CommentType.None, "ProviderToken для DynamicLinks")]
        public string ProviderToken = string.Empty;
    }
    /// <summary>
    /// Настройки для FireBase
    /// </summary>
    [InspectorMargin(20), InspectorHeader("FireBase"), ShowInInspector, InspectorCategory("Services"), InspectorOrder(21.211f)]
    public FireBaseSettings fireBaseSettings;



    [Serializable]
    public class DynamicLinksSettings
    {
		[NonSerialized]
        public AppsIdentifiersState appsIndetifersState;
    }
    /// <summary>
    /// Параметры сервиса Firebase DynamicLinks
    /// </summary>
    [InspectorHeader("DynamicLinks Settings "), InspectorName("Dynamic Links"), ShowInInspector, InspectorCategory("Services"), InspectorOrder(21.1f), InspectorMargin(20)]
    public DynamicLinksSettings dynamicLinks;

    /// <summary>
    /// File storage services
    ///  Mage::FileStorage
    /// </summary>
    [Serializable]
    public class FileStorageSettings
    {
        [ShowInInspector, InspectorComment(FullInspector.CommentType.None, "Выбор сервиса хранения файлов по умолчанию")]
        public MageAppStorageServices defaultStorage = MageAppStorageServices.OVH;
        [ShowInInspector, InspectorComment(FullInspector.CommentType.None, "Выбор сервиса хранения файлов оболочки")]
        public MageAppStorageServices StorageForShell = MageAppStorageServices.OVH;
        [ShowInInspector, InspectorComment(FullInspector.CommentType.None, "Выбор сервиса хранения файлов для звуков")]
        public MageAppStorageServices StorageForAudioLoader = MageAppStorageServices.OVH;
        [InspectorComment(FullInspector.CommentType.None, "Выбор сервиса хранения файлов для Cross promotion"), ShowInInspector]
        public MageAppStorageServices StorageForCrossPromo = MageAppStorageServices.OVH;

    }
    [ShowInInspector, InspectorOrder(50), InspectorHeader("File storage services"), InspectorCategory("Services"), InspectorMargin(20)]
    public FileStorageSettings FileStorage;

    [Serializable]
    public class PromoSettings
    {
        [Serializable]
        public class PromoPrefabAnimationSettings
        {
            [ShowInInspector, InspectorTooltip("Автоматический запуск стартовой анимации.")]
            public bool autoIntro = CrossConstants.defaultAnimAutoIntro;

            [InspectorShowIf("_noAutoAnimation"), InspectorTooltip("Будет ли использоваться intro клип? Если да, первоначальное состояние префаба будет сброшено к первому кадру этого клипа, в противном случае - к первому кадру клипа background.")]
            public bool startWithIntro = true;

            [ShowInInspector, InspectorTooltip("Автоматический запуск фоновой анимации.")]
            public bool autoBackground = CrossConstants.defaultAnimAutoBackground;

            [InspectorShowIf("autoBackground"), InspectorTooltip("Минимальная задержка между запусками фоновой анимации.")]
            public float minDelay = CrossConstants.defaultAnimMinDelay;

            [InspectorShowIf("autoBackground"), InspectorTooltip("Максимальная задержка между запусками фоновой анимации.")]
            public float maxDelay = CrossConstants.defaultAnimMaxDelay;

            private bool _noAutoAnimation
            {
                get
                {
                    return !autoIntro && !autoBackground;
                }
            }
        }

        [Serializable]
        public class PromoIconSettings
        {
            [ShowInInspector, InspectorCollapsedFoldout, InspectorMargin(20), InspectorComment(FullInspector.CommentType.None, "Настройки анимации префаба по умолчанию.")]
            public PromoPrefabAnimationSettings animation;

            [InspectorCollapsedFoldout, InspectorMargin(20), ShowInInspector, InspectorComment(FullInspector.CommentType.None, "Параметры эффекта нажатия на иконку.")]
            public TouchEffectParameters touchEffect;

            [InspectorMargin(5)]
            [ShowInInspector, InspectorComment(FullInspector.CommentType.None, "Создавать копии иконок во включенном состоянии.")]
            public bool autoEnable = true;

            [InspectorMargin(5)]
            [ShowInInspector, InspectorComment(FullInspector.CommentType.None, "Автоматически запускать анимацию при создании иконки.")]
            public bool autoRunAnimation = true;
        }

        [Serializable]
        public class PromoBannerSettings
        {
            [ShowInInspector, InspectorCollapsedFoldout, InspectorMargin(20), InspectorComment(FullInspector.CommentType.None, "Настройки анимации баннера.")]
            public PromoPrefabAnimationSettings animation;
            
            [ShowInInspector, InspectorOrder(0.2f), InspectorComment(FullInspector.CommentType.None, "Путь к файлу с настройками баннера в Resources.")]
            public string uriSettingsAsset { get { return "UI/cp_banner_settings"; } }

            [InspectorOrder(0.1f), ShowInInspector, InspectorComment(FullInspector.CommentType.None, "Путь к баннеру по умолчанию в Resources.")]
            public string uriDefaultBanner { get { return "UI/cp_default_banner"; } }

            [ShowInInspector, InspectorCollapsedFoldout, InspectorMargin(20), InspectorComment(FullInspector.CommentType.None, "Параметры эффекта нажатия на кнопку перехода.")]
            public TouchEffectParameters appLinkBtnTouchEffect;

            [ShowInInspector, InspectorCollapsedFoldout, InspectorMargin(20), InspectorComment(FullInspector.CommentType.None, "Параметры эффекта нажатия на кнопку закрытия менюхи.")]
            public TouchEffectParameters closeBtnTouchEffect;

            [ShowInInspector, InspectorOrder(0.3f), InspectorComment(FullInspector.CommentType.None, "Тип баннера в системе менюшек."), InspectorMargin(10)]
            public MageAppUIViewMode uiViewMode = MageAppUIViewMode.CrossPromotionView;

            [ShowInInspector, InspectorOrder(0.3f), InspectorComment(FullInspector.CommentType.None, "Использовать стандартный UI Container для баннеров.")]
            public bool useDefaultUIContainer = true;

            [ShowInInspector, InspectorOrder(0.3f), InspectorComment(FullInspector.CommentType.None, "Применить дополнительный скейл к баннеру.")]
            public Vector3 additionalScale = Vector3.one;
        }

        //Описание настроек стандартных параметров кросс-промо
        [InspectorOrder(1.4f), ShowInInspector, InspectorCollapsedFoldout, InspectorMargin(20), InspectorComment(FullInspector.CommentType.None, "Настройки поведения иконки по умолчанию.")]
        public PromoIconSettings iconSettings;//Настройки поведения иконки по умолчанию.
        [InspectorOrder(1.5f), ShowInInspector, InspectorCollapsedFoldout, InspectorMargin(20), InspectorComment(FullInspector.CommentType.None, "Настройки поведения баннера.")]
        public PromoBannerSettings bannerSettings;//Настройки поведения баннера.

        [ShowInInspector]
        [InspectorComment(FullInspector.CommentType.None,"Позиция контейнера, в котором хранится встречка. В эту же позицию встречка выгружается по умолчанию.")]
        [InspectorMargin(5),InspectorOrder(0.1f)]
        public Vector3 containerPosition = new Vector3(-10000f, -10000f, 10000f);
        [ShowInInspector, InspectorOrder(1.6f), InspectorComment(FullInspector.CommentType.None, "Вывод в консольку сообщений о процессе работы со встречкой."), InspectorMargin(5)]
        public bool logMessages;//Вывод в консольку сообщений о процессе работы со встречкой.
        [InspectorOrder(0.2f), SerializeField, InspectorMargin(5), ShowInInspector, InspectorComment(FullInspector.CommentType.None, "(сек) Время ожидания перед загрузкой бандлов нового языка.")]
        private int _loadNewLangDelay = 60;
        public int loadNewLangDelay 
        { 
            get {
                if (RemoteSettings.HasKey(CrossConstants.loadNewLangDelayRSKey))
                {
                    return RemoteSettings.GetInt(CrossConstants.loadNewLangDelayRSKey);
                }
                return _loadNewLangDelay;
            } 
        }
        [InspectorOrder(0.3f), SerializeField, InspectorMargin(5), ShowInInspector, InspectorComment(FullInspector.CommentType.None, "(сек) Время ожидания перед удалением неиспользуемых бандлов.")]
        private int _unloadUnusedPromoDelay = 120;
        public float unloadUnusedPromoDelay
        {
            get
            {
                if (RemoteSettings.HasKey(CrossConstants.unloadUnusedPromoDelayRSKey))
                {
                    return RemoteSettings.GetFloat(CrossConstants.unloadUnusedPromoDelayRSKey);
                }
                return _unloadUnusedPromoDelay;
            }
        }
        [InspectorOrder(1.7f), InspectorShowIf("logMessages"), SerializeField, InspectorComment(FullInspector.CommentType.None, "Загрузка встречки.")]
        private bool _logCP;
        /// <summary>
        /// Залогить кросс-промоушен?
        /// </summary>
        public bool logCP { get { return logMessages && _logCP; } }//Залогить кросс-промоушен?
        [InspectorOrder(1.8f), InspectorShowIf("logMessages"), SerializeField, InspectorComment(FullInspector.CommentType.None, "Состав отправляемых в Unity Analytics сообщений.")]
        private bool _logAnalytics;
        /// <summary>
        /// Влючить логи по аналитике?
        /// </summary>
        public bool logAnalytics { get { return logMessages && _logAnalytics; } }
        [InspectorOrder(1.9f), InspectorShowIf("logMessages"), SerializeField, InspectorComment(FullInspector.CommentType.None, "Загрузка баннера после встроенной покупки.")]
        private bool _logInappBanner;
        /// <summary>
        /// Влючить логи по встречке в интерфейсе встроенной покупки.
        /// </summary>
        public bool logInappBanner { get { return logMessages && _logInappBanner; } }//Влючить логи по встречке в интерфейсе встроенной покупки

        [InspectorOrder(0.4f), InspectorComment(FullInspector.CommentType.None, "Включить аналитику по сбору данных о частоте смены языка."), InspectorMargin(5), ShowInInspector]
        public bool enableLangChangeAnalytics = true;
    }
}

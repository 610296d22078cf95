/*
 * Keeps a per-language registry of downloaded cross-promotion icons and hands out copies of the
 * ready ones, ordered as CrossPromoStateController lists their app tags. Start waits until a time
 * limit passes. If a remote settings update arrived, it also waits until the state controller has
 * finished updating, then marks itself initialized and prewarms the in-app banner loader. Loading
 * a language adds an empty list to _loadedIcons and starts a CrossLoadingSequence, whose
 * DownloadedIconEvent fills that list through AddIconToRegistry. A language switch marks other
 * languages' icons unused and loads the new one after a configured delay, and purchase messages
 * feed the in-app banner loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
    public class CrossManager : GlobalSingletonBehaviour <CrossManager> 
    {
        /// <summary>
        /// Promo count per language, set by SetNumberOfPromosForLanguage; the entry under
        /// MageAppUILang.none is the fallback for languages without their own entry.
        /// </summary>
        Dictionary <MageAppUILang, int> _numberOfPromosForLang;
        /// <summary>
        /// Downloaded originals per language. A key here means a download was started or an icon
        /// arrived, so LoadPromoForLanguage skips that language; CheckIconsList removes keys whose
        /// list became empty.
        /// </summary>
        Dictionary <MageAppUILang, List <PromoIconOriginal>> _loadedIcons;

        /// <summary>
        /// Snapshot replaced by CountIconsForCurrentLanguage and read by GetIconCopyByIndex, so
        /// indices are only meaningful against the most recent count.
        /// </summary>
        List <PromoIconOriginal> _originals;
        Dictionary<MageAppUILang, int> _inappBannersCounter;
        MageAppUILang _prevLang;

        /// <summary>
        /// Set only by a remote settings update handled after frame 1; Start then also waits for
        /// the state controller's download.
        /// </summary>
        bool _remoteSettingsUpdateReceived;
        bool _subscribedToRemoteSettingsUpdate;
        /// <summary>
        /// Start keeps waiting while Time.time is below this: one second after Awake when online,
        /// moved to 0.1 s after a handled remote settings update.
        /// </summary>
        float _initializationTimeLimit;
        bool _initialized;

        #region pre|post-reload
        CrossLoadingSequence _crossLoaderContainer;
        /// <summary>
        /// Created on first access; AddIconToRegistry is subscribed at that moment only, so each
        /// downloaded icon lands in _loadedIcons exactly once.
        /// </summary>
        CrossLoadingSequence _crossLoader
        {
            get {
                if (_crossLoaderContainer == null) {
                    _crossLoaderContainer = gameObject.AddComponent <CrossLoadingSequence>();
                    _crossLoaderContainer.DownloadedIconEvent += AddIconToRegistry;
                }
                return _crossLoaderContainer;
            }
        }

        CrossInAppBannerLoader _inappBannerLoaderContainer;
        CrossInAppBannerLoader _inappBannerLoader
        {
            get {
                if (_inappBannerLoaderContainer == null) {
                    _inappBannerLoaderContainer = CrossUtils.SafeAddComponent <CrossInAppBannerLoader>(gameObject);
                }
                return _inappBannerLoaderContainer;
            }
        }
        #endregion

        public bool initialized
        {
            get {
                return _initialized;
            }
        }
        /// <summary>
        /// Overwrites any earlier count. It must run before LoadPromoForLanguage for that language,
        /// or for none as fallback, or loading returns without downloading.
        /// </summary>
        public void SetNumberOfPromosForLanguage (MageAppUILang lang, int numberOfPromos)
        {
            if (_numberOfPromosForLang == null) {
                _numberOfPromosForLang = new Dictionary<MageAppUILang, int> ();
            }
            if (!_numberOfPromosForLang.ContainsKey(lang)) {
                _numberOfPromosForLang.Add(lang, numberOfPromos);
            } else {
                _numberOfPromosForLang[lang] = numberOfPromos;
            }

            if (AppSettings.instance.promo.logCP) {
                Debug.Log ("CrossManager/loading: set number of promos for " + lang + ": " + _numberOfPromosForLang[lang] + " at " + Time.time);
            }
        }
        public void LoadPromoForCurrentLanguage()
        {
            if (AppSettings.instance.promo.logCP) {
                Debug.Log ("CrossManager/loading: load promos for " + GlobalSingletonBehaviour <AppState>.instance.currentLang + " lang at " + Time.time);
            }
            LoadPromoForLanguage (GlobalSingletonBehaviour <AppState>.instance.currentLang);
        }
        /// <summary>
        /// Each call prunes and re-filters the registry and replaces the _originals snapshot, so
        /// callers fetching by index should count first.
        /// </summary>
        public int CountIconsForCurrentLanguage ()
        {
            _originals = GetOriginalIconsForLanguage (GlobalSingletonBehaviour <AppState>.instance.currentLang);
            if (AppSettings.instance.promo.logCP) {
                Debug.Log ("CrossManager/get: request icons number for getting them by index: " + _originals.Count + " at " + Time.time);
            }
            return _originals.Count;
        }
        /// <summary>
        /// Returns null when no count was taken yet or the index is outside the snapshot; after a
        /// count of 3, index 3 yields null.
        /// </summary>
        public PromoIconCopy GetIconCopyByIndex (int index)
        {
            if (AppSettings.instance.promo.logCP) {
                Debug.Log ("CrossManager/get: request icon by index " + index + ": " + (_originals == null) + " || " + (index < 0) + " || " + (_originals != null && index >= _originals.Count) + " at " + Time.time);
            }
            if (_originals == null || index < 0 || index >= _originals.Count) {
                return null;
            }
            return _originals[index].RequestCopy ();
        }
        /// <summary>
        /// Requests a fresh copy from every ready original of the current language; originals
        /// returning null are left out.
        /// </summary>
        public List <PromoIconCopy> GetIconCopiesForCurrentLanguage()
        {
            return GetIconsForLanguage (GlobalSingletonBehaviour <AppState>.instance.currentLang);
        }
        /// <summary>
        /// Asks every original in every language to remove its copy; the originals stay registered
        /// and can hand out copies again.
        /// </summary>
        public void RemoveAllActiveIcons()
        {
            if (AppSettings.instance.promo.logCP) {
                Debug.Log ("CrossManager/get: removing all icons by request  at " + Time.time);
            }
            foreach (List<PromoIconOriginal> loadedIconsList in _loadedIcons.Values) {
                foreach (PromoIconOriginal icon in loadedIconsList) {
                    if (icon != null) {
                        icon.RemoveCopy();
                    }
                }
            }
        }
        /// <summary>
        /// Only languages other than the new current one are marked unused. Restarting the
        /// coroutine by name means rapid switches within the delay trigger a single load, for
        /// whichever language is current when the delay ends.
        /// </summary>
        public void ChangedLanguage()
        {
            if (AppSettings.instance.promo.logCP) {
                Debug.Log ("CrossManager/get: language change (to " + GlobalSingletonBehaviour <AppState>.instance.currentLang + ") registered  at " + Time.time);
            }
            foreach (KeyValuePair <MageAppUILang, List<PromoIconOriginal>> item in _loadedIcons) {
                if (item.Key != GlobalSingletonBehaviour <AppState>.instance.currentLang) {
                    foreach (PromoIconOriginal icon in item.Value) {
                        if (icon != null) {
                            icon.MarkAsUnused();
                        }
                    }
                }
            }
            StopCoroutine("WaitingForLanguage");
            StartCoroutine("WaitingForLanguage");
        }
        public void SetBannerContainer (Transform containerTr)
        {
            // Static field, so the container is shared by every PromoBannerOriginal.
            PromoBannerOriginal.containerTr = containerTr;
        }
        public void RefreshActivePromoBanner()
        {
            // Adapts only the first PromoBannerCopy found in the scene.
            PromoBannerCopy copy = FindObjectOfType <PromoBannerCopy>();
            if (copy != null) {
                copy.AdaptToScreenSize ();
            }
        }

        public bool isInappBannerEnabled
        {
            get {
                // Reading this creates the banner loader component if it does not exist yet.
                return !_inappBannerLoader.BannerDisplayIsDisabled;
            }
        }
        public void RegisterInappPurchase (string productName)
        {
            _inappBannerLoader.Run (productName);
        }
        public PromoBannerCopy GetInappBannerCopy()
        {
            return _inappBannerLoader.RequestBanner();
        }
        // The thank-you banner: a bought product is registered, and the banner shows once the purchase view has closed.
        void OnPurchaseComplete(IAPAction action, string productId, bool didSucceed, string error)
        {
            // Failed purchases and other action types register nothing.
            if (didSucceed && (action == IAPAction.Purchase || action == IAPAction.PurchasePick)) RegisterInappPurchase(productId);
        }
        void OnPurchaseViewClosed(bool refreshedPurchases)
        {
            if (refreshedPurchases) GetInappBannerCopy();
        }


        /// <summary>
        /// Drops icons whose app tag the state controller no longer lists for their language,
        /// unloading them. Each list is refilled in place, so the same list objects stay in the
        /// dictionary.
        /// </summary>
        void CheckIconsList()
        {
            List <MageAppUILang> keysForRemoval = new List <MageAppUILang>();
            foreach (KeyValuePair <MageAppUILang, List<PromoIconOriginal>> registryList in _loadedIcons) {
                if (registryList.Value != null) {
                    // Iterates a copy because the original list is cleared and refilled below.
                    List <PromoIconOriginal> registryCopy = new List<PromoIconOriginal> (registryList.Value);
                    List <PromoIconOriginal> updatedRegistryCopy = new List <PromoIconOriginal>();

                    List <AppBundleInfo> availableTags = GlobalSingletonBehaviour <CrossPromoStateController>.instance.GetPromoAppList (registryList.Key);
                    foreach (PromoIconOriginal elem in registryCopy) {
                        if (elem == null) {
                            continue;
                        }
                        if (availableTags.FindIndex(tagData => tagData.appTag == elem.appTag) == -1) {  elem.Unload (); continue; }
                        updatedRegistryCopy.Add (elem);
                    }

                    // Emptied languages are only collected here; removing dictionary keys while
                    // enumerating it would throw InvalidOperationException.
                    registryList.Value.Clear ();
                    if (updatedRegistryCopy.Count > 0) {
                        registryList.Value.AddRange (updatedRegistryCopy);
                    } else {
                        keysForRemoval.Add (registryList.Key);
                    }
                }
            }
            foreach (MageAppUILang emptyLang in keysForRemoval) {
                if (_loadedIcons.ContainsKey(emptyLang) && _loadedIcons[emptyLang].Count == 0) {
                    _loadedIcons.Remove(emptyLang);
                    // The current language keeps its loader data even when its list emptied.
                    if (emptyLang != GlobalSingletonBehaviour <AppState>.instance.currentLang) {
                        _crossLoader.ClearLangData(emptyLang);
                    }
                }
            }
        }
        /// <summary>
        /// Returns without action when the language already has a registry key. Example: counts
        /// {none: 4}, lang de not set, so targetLang is none and 4 icons are downloaded under de.
        /// When neither entry exists or the count is at most 0, no key is added, so a later call
        /// can retry.
        /// </summary>
        void LoadPromoForLanguage (MageAppUILang lang)
        {
            if (AppSettings.instance.promo.logCP) {
                Debug.Log ("CrossManager/loading: start loading for lang " + lang + ": " + (_crossLoader == null) + " || " + (_loadedIcons == null) + " || " + _loadedIcons.ContainsKey(lang) + " at " + Time.time);
            }
            if (_crossLoader == null || _loadedIcons == null || _loadedIcons.ContainsKey(lang)) {
                return;
            }
            if (_numberOfPromosForLang == null) {
                _numberOfPromosForLang = new Dictionary <MageAppUILang, int>();
            }
            MageAppUILang targetLang = _numberOfPromosForLang.ContainsKey (lang) ? lang : MageAppUILang.none;
            if (AppSettings.instance.promo.logCP) {
                Debug.Log ("CrossManager/loading: getting lang data " + targetLang + ": " + !(_numberOfPromosForLang.ContainsKey (targetLang)) + " || " + (_numberOfPromosForLang.ContainsKey (targetLang) && _numberOfPromosForLang[targetLang] <= 0) + " at " + Time.time);
            }
            if (!(_numberOfPromosForLang.ContainsKey (targetLang)) || _numberOfPromosForLang[targetLang] <= 0) {
                return;
            }
            // The key is added before downloading so a second call for the same language does not
            // start another download.
            _loadedIcons.Add(lang, new List<PromoIconOriginal>());
            _crossLoader.RunDownloader(lang, _numberOfPromosForLang[targetLang]);
        }
        List <PromoIconOriginal> GetOriginalIconsForLanguage (MageAppUILang lang)
        {
            if (_loadedIcons == null || !_loadedIcons.ContainsKey (lang)) {
                return new List<PromoIconOriginal>();
            }
            // Pruning covers every language, and it can remove lang itself, hence the second key
            // check.
            CheckIconsList ();
            if (!_loadedIcons.ContainsKey (lang)) {
                return new List <PromoIconOriginal>();
            }
            List <PromoIconOriginal> filteredIcons = new List <PromoIconOriginal> (_loadedIcons [lang]);
            List <AppBundleInfo> availableTags = GlobalSingletonBehaviour <CrossPromoStateController>.instance.GetPromoAppList (lang);
            // Keeps only non-null, ready icons whose tag is still offered.
            filteredIcons.RemoveAll(loadedItem => loadedItem == null || !loadedItem.isReady || availableTags.FindIndex(tagData => tagData.appTag == loadedItem.appTag) == -1); 
            // Sorts by position in the controller's list; with tags [b, a] and icons [a, b] the
            // result is [b, a]. OrderBy is stable for equal positions.
            filteredIcons = filteredIcons.OrderBy(icon => availableTags.FindIndex(item => item.appTag == icon.appTag)).ToList ();
            return filteredIcons;
        }
        List<PromoIconCopy> GetIconsForLanguage(MageAppUILang lang)
        {
            List <PromoIconOriginal> originalsList = GetOriginalIconsForLanguage (lang);
            List <PromoIconCopy> returnList = new List <PromoIconCopy>();
            foreach (PromoIconOriginal icon in originalsList) {
                if (icon != null) {
                    PromoIconCopy iconCopy = icon.RequestCopy();
                    if (iconCopy != null) {
                        returnList.Add (iconCopy);
                    }
                }
            }
            if (AppSettings.instance.promo.logCP) {
                Debug.Log ("CrossManager/get: get all the icons at once: " + returnList.Count + " at " + Time.time);
            }
            return returnList;
        }
        /// <summary>
        /// The key comes from the icon's own language, so a key removed by CheckIconsList is
        /// recreated when a late download arrives.
        /// </summary>
        void AddIconToRegistry(PromoIconOriginal iconCtrlComp)
        {
            if (iconCtrlComp == null) {
                return;
            }
            if (!_loadedIcons.ContainsKey(iconCtrlComp.language)) {
                _loadedIcons.Add(iconCtrlComp.language, new List <PromoIconOriginal>());
            }
            _loadedIcons[iconCtrlComp.language].Add(iconCtrlComp);
        }

        // As CrossInAppBannerLoader: a switch by the user (not the first setting at boot) is registered.
        void OnAppLanguageChanged(LanguageChangedEventArgs args)
        {
            if (args.PreviousLanguage != MageAppUILang.NONE) ChangedLanguage();
        }

        IEnumerator WaitingForLanguage()
        {
            yield return new WaitForSeconds (AppSettings.instance.promo.loadNewLangDelay);
            LoadPromoForCurrentLanguage ();
        }

        void OnRemoteSettingsUpdated()
        {
            // Updates arriving in the first frames are ignored and the handler stays subscribed. A
            // later one shortens the wait to 0.1 s and unsubscribes.
            if (Time.frameCount >= 2) {
                _initializationTimeLimit = Time.time + 0.1f;
                RemoteSettings.Updated -= OnRemoteSettingsUpdated;
                _subscribedToRemoteSettingsUpdate = false;
                _remoteSettingsUpdateReceived = true;
            }
        }

        protected override void DoAwake ()
        {
            // Must exist before any load or download event, since LoadPromoForLanguage and
            // AddIconToRegistry use it.
            _loadedIcons = new Dictionary <MageAppUILang, List <PromoIconOriginal>>();
            GlobalSingletonBehaviour<AppState>.instance.AppLanguageChanged += OnAppLanguageChanged;
            Messenger.AddListener<IAPAction, string, bool, string>(RENNOVIA.Services.IAP.MS.mg_iapActionComplete, OnPurchaseComplete);
            Messenger.AddListener<bool>(RENNOVIA.Services.IAP.MS.mg_iapUIViewAfterClose, OnPurchaseViewClosed);
            transform.position = AppSettings.instance.promo.containerPosition;
            transform.localScale = Vector3.one;
            transform.rotation = Quaternion.identity;

            // Offline, the manager is initialized at once, and Start exits early without
            // prewarming the banner loader.
            if (Application.internetReachability == NetworkReachability.NotReachable) {
                _initialized = true;
            } else {
                _initializationTimeLimit = Time.time + 1.0f;
                _subscribedToRemoteSettingsUpdate = true;
                RemoteSettings.Updated += OnRemoteSettingsUpdated;
            }
        }
        IEnumerator Start()
        {
            if (_initialized) {
                yield break;
            }
            // Polled each frame rather than awaited, so the limit can move while waiting.
            while (Time.time < _initializationTimeLimit) {
                yield return new WaitForEndOfFrame ();
            }
            // Entered only after a remote update was received; it waits for the controller's
            // download chain to finish.
            while (_remoteSettingsUpdateReceived && GlobalSingletonBehaviour <CrossPromoStateController>.instance.waitingForUpdate) {
                yield return new WaitForEndOfFrame ();
            }
            _initialized = true;

            if (AppSettings.instance.ui.isMultiLang && AppSettings.instance.promo.enableLangChangeAnalytics) {
                GlobalSingletonBehaviour <UA_LangSwitchesCounter>.Run (false);
            }

            _inappBannerLoader.Prewarm ();
        }
        /// <summary>
        /// Removes each subscription made in DoAwake. The loader event is detached only if the
        /// loader was created, and the remote settings handler only if it is still subscribed.
        /// </summary>
        protected override void DoDestroy ()
        {
            if (_crossLoaderContainer != null) {
                _crossLoaderContainer.DownloadedIconEvent -= AddIconToRegistry;
            }
            if (_subscribedToRemoteSettingsUpdate) {
                RemoteSettings.Updated -= OnRemoteSettingsUpdated;
            }
            Messenger.RemoveListener<IAPAction, string, bool, string>(RENNOVIA.Services.IAP.MS.mg_iapActionComplete, OnPurchaseComplete);
            Messenger.RemoveListener<bool>(RENNOVIA.Services.IAP.MS.mg_iapUIViewAfterClose, OnPurchaseViewClosed);
            GlobalSingletonBehaviour<AppState>.instance.AppLanguageChanged -= OnAppLanguageChanged;
        }
    }
}

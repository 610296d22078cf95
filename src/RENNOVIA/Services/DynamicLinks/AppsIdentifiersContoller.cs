/*
 * Keeps the known app identifiers (tag to app id) and caches, per tag, whether that app is
 * installed on the device. On awake it takes a default AppsIdentifiersState, builds the cache and
 * subscribes to RemoteSettings. When remote settings report a positive code version different from
 * the current state's, it downloads a new state. It replaces the state and rebuilds the cache only
 * if the download parses, matches that version and saves to file. Install lookups and OpenApp
 * check a "-paid" variant of each tag before the tag itself. Rebuilding the cache broadcasts each
 * tag's install state over Messenger.
 */
using RENNOVIA.Services.CrossPromotion;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RENNOVIA.Services.DynamicLinks
{
    /// <summary>
    /// Apps identifier contoller.
    /// Add capabilities to store appslist. 
    /// 
    /// Usage:
    /// Use AppsIdentifierController added to scene. On awake the script loads the default app identifiers;
    /// when remote settings report a newer version, it downloads that one.
    /// </summary>
    public class AppsIdentifiersContoller :  GlobalSingletonBehaviour<AppsIdentifiersContoller> 
    {
        /// <summary>
        /// Set in DoAwake from the state type. HandleRemoteUpdate appends "_codeVersion" to it to
        /// form the RemoteSettings key.
        /// </summary>
        [NonSerialized]
        public string _playerPrefPrefix;
        private const string paidAppSufix = "-paid";
        
        /// <summary>
        /// Replaced only by a downloaded state that passes every check in OnLoadingDone.
        /// </summary>
        private AppsIdentifiersState _state;

        /// <summary>
        /// The dynamic links settings object. UpdateAppLinks hands it the current state on every
        /// rebuild.
        /// </summary>
        AppSettings.DynamicLinksSettings _dls;

        /// <summary>
        /// key is APP TAG. value identefier is app id
        /// </summary>
        Dictionary<string, AppIdentifierInfo> _tagAppsInfo = new Dictionary<string, AppIdentifierInfo>();

        /// <summary>
        /// can be App tag or app id
        /// </summary>
        Dictionary<string, bool> _appLinksInDevice = new Dictionary<string, bool>();

        /// <summary>
        /// Returns false for an empty tag, a tag missing from _tagAppsInfo, or an app that is not
        /// installed. The install check runs live on every call; nothing is read from the cache.
        /// </summary>
        private bool CheckAppLinkInDevice(string tag)
        {
            if (string.IsNullOrEmpty(tag)) return false;
            AppIdentifierInfo appInfo;
            return (_tagAppsInfo.TryGetValue(tag, out appInfo) && MgCommonUtils.IsAppInstalled(appInfo.appId));
        }

        /// <summary>
        /// Rebuilds the install cache from the state's identifiers list, checking each distinct tag
        /// once on the device. While the app's own tag is empty, the first identifier whose appId
        /// matches this app's id supplies it through UpdateAppTag. Every cached tag's state is then
        /// broadcast.
        /// </summary>
        private void UpdateAppLinks()
        {
            // The state is assigned before the null check, so the settings also receive a null
            // state.
            _dls.appsIndetifersState = _state;

            // Clearing before the null return means a null state leaves the cache empty. Every
            // IsInstalled call then returns false.
            _appLinksInDevice.Clear();
            if (_state == null) return;

            AppSettings.AppInformation appInfo = AppSettings.instance.appInfo;
            // Lookups use the state's tag map while the loop walks its list. A tag that is in the
            // list but not in the map is cached as not installed.
            _tagAppsInfo = _state.tagIdentifiers;
            List<AppIdentifierInfo> identifiers = _state.identifiers;
            bool appTagIsEmpty = string.IsNullOrEmpty(appInfo.appTag);

            string tag = null;
            string getAppTag = null;

            // go over id array

            if (identifiers != null)
            {
                int idents = identifiers.Count;
                for (int i = 0; i < idents; ++i)
                {
                    tag = identifiers[i].tag;
                    // A repeated tag keeps the result from its first occurrence.
                    if (!_appLinksInDevice.ContainsKey(tag))
                        _appLinksInDevice.Add(tag, CheckAppLinkInDevice(tag));
                    if (appTagIsEmpty && getAppTag == null && identifiers[i].appId == appInfo.appId)
                    {
                        getAppTag = identifiers[i].tag;
                        appInfo.UpdateAppTag(getAppTag);
                    }
                }
                // Reads the cache just filled, so a tag also reports installed when its "-paid"
                // variant is cached as installed. For example, a cache of {"x": false, "x-paid":
                // true} broadcasts ("x", true) and ("x-paid", true).
                foreach (string key in _appLinksInDevice.Keys) Messenger.Broadcast<string, bool>("mg_adChangeStateAppLink", key, IsInstalled(key, false)); // buttons follow the list
            }
        }

        public bool CheckIfTagExists(string tag)
        {
            return _tagAppsInfo.ContainsKey(tag);
        }
        /// <summary>
        /// Determines whether this instance is installed the specified tag forceCheck.
        /// </summary>
        /// <returns><c>true</c> if this instance is installed the specified tag forceCheck; otherwise, <c>false</c>.</returns>
        public bool IsInstalled(string tag, bool forceCheck = true)
        {
            // Returns false until a state exists. For example, "game" is looked up as "game-paid"
            // first; "game-paid" is left as it is.
            if (_state == null) return false;

            string tag_paid = tag.EndsWith(paidAppSufix) ? tag : (tag + paidAppSufix);

            bool res = false;

            // A forced check re-tests the device and updates the cache, but only for tags already
            // cached. A tag missing from the cache returns false even if _tagAppsInfo knows it.
            if (forceCheck)
            {
                if (_appLinksInDevice.ContainsKey(tag_paid))
                {
                    res = CheckAppLinkInDevice(tag_paid);
                    _appLinksInDevice[tag_paid] = res;
                    // An installed paid variant answers true without checking the base tag.
                    if (res) return res;
                }
                if (tag_paid != tag && _appLinksInDevice.ContainsKey(tag))
                {
                    res = CheckAppLinkInDevice(tag);
                    _appLinksInDevice[tag] = res;
                    return res;
                }
                return false;
            }
            else
            {
                // The unforced path reads only the cache. A cached true for the paid variant wins;
                // otherwise the base tag's cached value is returned.
                if (_appLinksInDevice.TryGetValue(tag_paid, out res) && res) return true;
                if (tag_paid != tag && _appLinksInDevice.TryGetValue(tag, out res)) return res;
                return false;
            }
        }

        /// <summary>
        /// Sends a "request" event, then tries in turn: open the installed paid app, open the
        /// installed base app, or send the user to the store for the base tag. All three of those
        /// return true. An unknown tag sends "requestFailed" and returns false. A null state
        /// returns false before any event is sent.
        /// </summary>
        public bool OpenApp(string tag, string uaEventType, MageAppReferalsSource referalsSource)
        {
            if (_state == null) return false;

            // Uses the literal "-paid", which has the same value as paidAppSufix.
            string tag_paid = tag.EndsWith("-paid") ? tag : (tag + "-paid");

            AppIdentifierInfo appInfo;
            string appUri = null;
            CPUnityAnalyticsWrapper.SendAppLinkEvent(uaEventType, "request", tag, tag);
            if (_tagAppsInfo.TryGetValue(tag_paid, out appInfo) && MgCommonUtils.IsAppInstalled(appInfo.appId))
            {
                appUri = MgCommonUtils.GetAppLocalUri(appInfo.appId);
                CPUnityAnalyticsWrapper.SendAppLinkEvent(uaEventType, "open", tag_paid, tag);
                SysUtilsProxy.OpenApp(appUri, false);
                return true;
            }
            if (_tagAppsInfo.TryGetValue(tag, out appInfo))
            {
                if (MgCommonUtils.IsAppInstalled(appInfo.appId))
                {
                    appUri = MgCommonUtils.GetAppLocalUri(appInfo.appId);
                    CPUnityAnalyticsWrapper.SendAppLinkEvent(uaEventType, "open", tag, tag);
                    SysUtilsProxy.OpenApp(appUri, false);
                    return true;
                }
                else
                {
                    CPUnityAnalyticsWrapper.SendAppLinkEvent(uaEventType, "openStore", tag, tag);
                    MgCommonUtils.GetAppInStore(appInfo.appId, referalsSource);
                    // try to next time to avoid this request
                    if (_appLinksInDevice.ContainsKey(tag))
                        _appLinksInDevice[tag] = false;
                    return true;
                }
            }
            CPUnityAnalyticsWrapper.SendAppLinkEvent(uaEventType, "requestFailed", tag, tag);

            return false;
        }

        /// <summary>
        /// Re-checks every cached tag on the device. Copying the keys first lets the loop assign
        /// values without enumerating the dictionary it is changing.
        /// </summary>
        public void RefreshAppLinks()
        {
            if (_appLinksInDevice == null) return;
            
            // go over all tags
            foreach(string tag in new List<string>(_appLinksInDevice.Keys))
            {
                _appLinksInDevice[tag] = CheckAppLinkInDevice(tag);
            }
        }

        /// <summary>
        /// Reads the state's tag map directly, passing null as the fallback for a missing tag.
        /// </summary>
        public AppIdentifierInfo GetAppIdentifierInfoByTag(string app_tag)
        {
            return _state.tagIdentifiers.SafeGet<string, AppIdentifierInfo>(app_tag, null);
        }

        /// <summary>
        /// Returns the first identifier whose appId compares equal. List.Find returns null when
        /// none match.
        /// </summary>
        public AppIdentifierInfo GetAppIdentifierInfoByID(string app_ID)
        {
            return _state.identifiers.Find(delegate(AppIdentifierInfo x) { return string.Compare(x.appId, app_ID) == 0; });
        }

        // remote update handler
        RemoteSettings.UpdatedEventHandler remoteUpdateHandler;
        /// <summary>
        /// The version stays -1 when the key is missing, so only a positive version can trigger a
        /// download. A version equal to the current state's is ignored.
        /// </summary>
        void HandleRemoteUpdate()
        {

            int newCodeVersion = -1;

            string key = _playerPrefPrefix + "_codeVersion";
            if (RemoteSettings.HasKey(key))
                newCodeVersion = RemoteSettings.GetInt(key);

            if (newCodeVersion > 0)
            {
                if (_state.isEqualVersion(newCodeVersion)) return;

                AsyncRemoteUpdateAppLinks(newCodeVersion);

            }
        }

        /// <summary>
        /// The target version is captured in the callback, so the response is checked against the
        /// version that started this download.
        /// </summary>
        void AsyncRemoteUpdateAppLinks(int newCodeVersion)
        {
            string url = AppsIdentifiersState.remoteResource;

            RENNOVIA.FileStorage.FileLoader.GetTextBlob(
                RENNOVIA.FileStorage.FileLoader.LoadSet.CROSS_PROMO,
                x => { OnLoadingDone(x, newCodeVersion); },
                url);
        }
        void OnLoadingDone(RESTClient.RestResponse response, int newCodeVersion)
        {
            if (!response.IsError)
            {
                AppsIdentifiersState newState = MgBaseJSONData<AppsIdentifiersState>.CreateFromString(response.Content);
                // All three conditions must hold or the current state is kept. Because the file is
                // saved before the swap, a failed save discards the downloaded state.
                if (newState != null && newState.isEqualVersion(newCodeVersion) && newState.SaveToFile())
                {
                    _state = newState;
                    // RefreshTags runs before UpdateAppLinks, which reads tagIdentifiers and
                    // identifiers from the new state.
                    _state.RefreshTags();
                    UpdateAppLinks();
                }
            }
        }

        /// <summary>
        /// Order matters: UpdateAppLinks reads _state and writes into _dls, and HandleRemoteUpdate
        /// needs the prefix. All three are therefore set before the first rebuild and before the
        /// RemoteSettings subscription.
        /// </summary>
        protected override void DoAwake()
        {
            _state = AppsIdentifiersState.CreateDefaultInstance();

            _dls = AppSettings.instance.dynamicLinks;

            _playerPrefPrefix = MgCommonUtils.GetTypeForPlayerPrefs<AppsIdentifiersState>();

            UpdateAppLinks();

            remoteUpdateHandler = HandleRemoteUpdate;
            RemoteSettings.Updated += remoteUpdateHandler;
        }

        /// <summary>
        /// Unsubscribes the same delegate instance that DoAwake added.
        /// </summary>
        protected override void DoDestroy()
        {
            if (remoteUpdateHandler != null)
                RemoteSettings.Updated -= remoteUpdateHandler;
        }
    }
}

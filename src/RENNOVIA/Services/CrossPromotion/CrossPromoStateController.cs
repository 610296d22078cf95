/*
 * Holds the cross-promotion data (CrossPromoState), loaded from saved data at Awake and replaced
 * when remote settings announce a different positive code version. GetPromoAppList and
 * GetInappAppList return per-language app lists filtered by IsLegit and deduplicated by appTag.
 * Each caches its first result per language. A remote update downloads the blob for this app's tag
 * and, if that fails, asks once more with an empty tag. waitingForUpdate stays true until that
 * chain ends, which CrossManager.Start waits on.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace RENNOVIA.Services.CrossPromotion
{
    public class CrossPromoStateController : GlobalSingletonBehaviour <CrossPromoStateController>
    {
        /// <summary>
        /// Built from the CrossPromoState type in DoAwake and used to form the remote settings
        /// version key.
        /// </summary>
        public string _playerPrefPrefix;
        bool _waitingForUpdate = false;
        CrossPromoState _dataInstanceContainer;
        /// <summary>
        /// Per-language cache, filled on the first request and reused on later calls, even after
        /// _dataInstanceContainer is replaced.
        /// </summary>
        Dictionary <MageAppUILang, List <AppBundleInfo>> _requestedPromoTags;
        Dictionary <MageAppUILang, List <AppBundleInfo>> _requestedInappTags;

        RemoteSettings.UpdatedEventHandler remoteUpdateHandler;


        public CrossPromoState dataInstance
        {
            get {
                return _dataInstanceContainer;
            }
        }
        public bool waitingForUpdate
        {
            get {
                return _waitingForUpdate;
            }
        }
        /// <summary>
        /// On the first request the data instance's list is filtered, deduplicated and cached.
        /// Without a data instance an empty list is cached. Later calls filter the cached list
        /// again. Example: [a, a, b] with all legit yields [a, b], keeping the first a.
        /// </summary>
        public List <AppBundleInfo> GetPromoAppList (MageAppUILang lang)
        {
            if (_requestedPromoTags == null) {
                _requestedPromoTags = new Dictionary <MageAppUILang, List<AppBundleInfo>> ();
            }
            List <AppBundleInfo> returnValue = new List <AppBundleInfo> ();
            if (!_requestedPromoTags.ContainsKey (lang)) {
                if (_dataInstanceContainer != null) {
                    List <AppBundleInfo> preloadedResult = _dataInstanceContainer.GetPromoTagsListForLanguage (lang);
                    if (preloadedResult != null) {
                        returnValue = preloadedResult.Where (t => t.IsLegit (lang)).GroupBy (x => x.appTag).Select (x => x.First ()).ToList ();
                    }
                }
                _requestedPromoTags.Add (lang, returnValue);
            } else {
                returnValue = _requestedPromoTags [lang].Where (t => t.IsLegit (lang)).GroupBy (x => x.appTag).Select (x => x.First ()).ToList ();
            }

            if (AppSettings.instance.promo.logCP) {
                Debug.Log ("CrossManager/loading: logging app list to load. Length: " + returnValue.Count + ". At " + Time.time);
                foreach (AppBundleInfo t in returnValue) {
                    Debug.Log ("CrossManager/loading: app " + t.appTag + " at " + Time.time);
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Same caching and filtering as GetPromoAppList, applied to the in-app tags list, without
        /// logging.
        /// </summary>
        public List <AppBundleInfo> GetInappAppList (MageAppUILang lang)
        {
            if (_requestedInappTags == null) {
                _requestedInappTags = new Dictionary <MageAppUILang, List<AppBundleInfo>> ();
            }
            List <AppBundleInfo> returnValue = new List <AppBundleInfo> ();
            if (!_requestedInappTags.ContainsKey (lang)) {
                if (_dataInstanceContainer != null) {
                    List <AppBundleInfo> preloadedResult = _dataInstanceContainer.GetInappTagsListForLanguage (lang);
                    if (preloadedResult != null) {
                        returnValue = preloadedResult.Where (t => t.IsLegit (lang)).GroupBy (x => x.appTag).Select (x => x.First ()).ToList ();
                    }
                }
                _requestedInappTags.Add (lang, returnValue);
            } else {
                returnValue = _requestedInappTags [lang].Where (t => t.IsLegit (lang)).GroupBy (x => x.appTag).Select (x => x.First ()).ToList ();
            }

            return returnValue;
        }
        /// <summary>
        /// Nothing happens when the key is missing, its value is 0 or less, or it equals the
        /// current data version. Otherwise the waiting flag is raised and a download starts.
        /// </summary>
        void HandleRemoteUpdate()
        {
            int remoteVersion = -1;
            string playerPrefKey = CPUnityAnalyticsWrapper.GetPlatformDependantKey (_playerPrefPrefix + "_codeVersion_");
            if (RemoteSettings.HasKey(playerPrefKey)) {
                remoteVersion = RemoteSettings.GetInt(playerPrefKey);
            }
            if (AppSettings.instance.promo.logMessages) {
                Debug.Log ("CrossPromoState: processing remote update. Key = " + playerPrefKey + ", value = " + remoteVersion + " at " + Time.time);
            }
            if (remoteVersion > 0) {
                if (_dataInstanceContainer.IsEqualVersion (remoteVersion)) {
                    return;
                }
                _waitingForUpdate = true;
                AsyncRemoteDataUpdate (remoteVersion);
            }
        }
        /// <summary>
        /// New data is accepted only when it parses, carries exactly the announced version and is
        /// saved to file. Otherwise the current data is kept and false is returned.
        /// </summary>
        bool ProcessRequestResponce(RESTClient.Response response, int newCodeVersion)
        {
            if (AppSettings.instance.promo.logMessages) {
                Debug.Log ("CrossPromoState: received server responce. Url: " + response.Url + "; error :" + response.ErrorMessage + ". At " + Time.time);
            }
            if (!response.IsError) {
                CrossPromoState receivedData = CrossPromoState.CreateFromString (response.Content);
                if (receivedData != null && receivedData.IsEqualVersion (newCodeVersion) && receivedData.SaveToFile ()) {
                    if (AppSettings.instance.promo.logMessages) {
                        Debug.Log ("CrossPromoState: new instance v " + receivedData._codeVersion + " at " + Time.time);
                    }
                    _dataInstanceContainer = receivedData;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The first request uses a URI built from this app's tag. On failure a second request uses
        /// an empty tag. The flag is cleared after a success or after the second answer, whatever
        /// that answer was.
        /// </summary>
        void AsyncRemoteDataUpdate(int newCodeVersion)
        {
            if (AppSettings.instance.promo.logMessages) {
                Debug.Log ("CrossPromoState: performing remote update. Key = " + newCodeVersion + " at " + Time.time);
            }
            RENNOVIA.FileStorage.FileLoader.GetTextBlob (RENNOVIA.FileStorage.FileLoader.LoadSet.CROSS_PROMO,
                delegate (RESTClient.RestResponse x) {
                if (ProcessRequestResponce (x, newCodeVersion)) {
                    _waitingForUpdate = false;
                    return;
                }
                RENNOVIA.FileStorage.FileLoader.GetTextBlob (RENNOVIA.FileStorage.FileLoader.LoadSet.CROSS_PROMO,
                delegate (RESTClient.RestResponse xx) {
                    ProcessRequestResponce (xx, newCodeVersion);
                    _waitingForUpdate = false; // the fallback has answered
                    return;
                }, CrossPromoState.BuildRemoteUri (string.Empty));
                return;
            }, CrossPromoState.BuildRemoteUri(AppSettings.instance.appInfo.appTag));
        }
        
        /// <summary>
        /// Saved data is loaded first so the version comparison has something to compare against.
        /// The prefix must be set before HandleRemoteUpdate builds its key.
        /// </summary>
        protected override void DoAwake ()
        {
            _dataInstanceContainer = CrossPromoState.CreateInstanceFromSavedData ();
            _playerPrefPrefix = MgCommonUtils.GetTypeForPlayerPrefs <CrossPromoState>();
            HandleRemoteUpdate();
            // Kept in a field so DoDestroy can unsubscribe the same delegate.
            remoteUpdateHandler = HandleRemoteUpdate;
            RemoteSettings.Updated += remoteUpdateHandler;
        }
        protected override void DoDestroy ()
        {
            if (remoteUpdateHandler != null) {
                RemoteSettings.Updated -= remoteUpdateHandler;
            }
        }
    }
}

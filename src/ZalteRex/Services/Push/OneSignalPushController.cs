/*
 * Sets up OneSignal push notifications when app settings enable them, reports each opened push to
 * analytics, rebroadcasts it through Messenger and tries to download a banner image named in the
 * push data. Start waits an optional delay, initializes OneSignal with a static opened-handler,
 * then sends an app-type tag (cached in PlayerPrefs) and install-status tags. When a push is
 * opened, the static HandleNotificationOpened reaches the live instance, which starts the
 * ShowBannerAsync coroutine unless a download is already running. The coroutine fills the static
 * PushNotificationState and, on success, loads a scene. If push is disabled or has no app ID,
 * Shutdown runs after seven seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RENNOVIA.Services.DynamicLinks;

namespace ZalteRex.Services.Push
{
    /// <summary>
    /// One signal push controller.
    /// </summary>
    public class OneSignalPushController : GlobalSingletonBehaviour<OneSignalPushController>
    {
        /// <summary>
        /// PlayerPrefs key holding the app type last sent as the "appType" tag, so Start resends
        /// the tag only when it changes.
        /// </summary>
        public const string tagAppTypeKey = "rennovia_push_tag_apptype";
        /// <summary>
        /// Joined with an ISO 639-1 language code to form the localized banner URL key in the push
        /// data.
        /// </summary>
        const string prefixBannerKey = "banner_";
        static string _eventPushName;
        /// <summary>
        /// Lazily caches the full type name, which serves as the analytics event name for every
        /// push event.
        /// </summary>
        public static string eventPushName
        {
            get
            {
                if (_eventPushName == null)
                {
                    _eventPushName = typeof(OneSignalPushController).FullName;
                }
                return _eventPushName;
            }
        }

        /// <summary>
        /// True only while a banner download is under way; OnShowBanner and ShowBannerAsync both
        /// check it to keep downloads from overlapping.
        /// </summary>
        bool _bannerInProcess = false;
        bool _pushWasInit = false;
        /// <summary>
        /// Static so the same delegate instance is reused whenever Start passes a handler to the
        /// builder.
        /// </summary>
        static OneSignal.NotificationOpened _HandleNotificationOpenedCache;

        /// <summary>
        /// Reads "bundleID" and converts it with ToUnityAnalytics; yields an empty value when the
        /// data is null or lacks the key.
        /// </summary>
        static string GetAppIdToUA(Dictionary<string, object> data)
        {
            return GetAppId("bundleID", data).ToUnityAnalytics();
        }

        /// <summary>
        /// Returns the value's ToString for the key, or an empty string when data is null or the
        /// key is absent.
        /// </summary>
        static string GetAppId(string key, Dictionary<string, object> data)
        {
            string result = string.Empty;
            object value;
            if (data != null && data.TryGetValue(key, out value))
            {
                result = value.ToString();
            }
            return result;
        }

        /// <summary>
        /// OneSignal callback; "push_opened" is tracked before the instance check, so the event is
        /// recorded even when no controller exists.
        /// </summary>
        public static void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            OSNotificationPayload payload = result.notification.payload;
            GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(eventPushName, new Dictionary<string, object>() {
                { "bundleID", GetAppIdToUA(payload.additionalData) },
                { "state", "push_opened" },
            });
            if (_instance != null)
            {
                _instance.OnNotificationOpened(payload.body, payload.additionalData);
                _instance.OnShowBanner(payload);
            }
        }

        /// <summary>
        /// Listeners subscribed to "mg_pnsNotification" receive the body text and the raw
        /// additional data.
        /// </summary>
        protected void OnNotificationOpened(string message, Dictionary<string, object> additionalData)
        {
            Messenger.Broadcast<string, Dictionary<string, object>>("mg_pnsNotification", message, additionalData);
        }

        private IEnumerator ShowBannerAsync(OSNotificationPayload payload)
        {
            if (_bannerInProcess) yield break;
            // No banner is fetched while an in-app UI view is showing.
            if (GlobalSingletonBehaviour<AppState>.instance.isShowInAppUIView) yield break;
            // Computed before the null check below, which works because GetAppId returns an empty
            // string for null data.
            string appIdUA = GetAppIdToUA(payload.additionalData);
            if (payload.additionalData == null)
            {
                PushNotificationState.ClearData();
                GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(eventPushName, new Dictionary<string, object>() {
                        { "bundleID", appIdUA },
                        { "state", "data_is_null" },
                    });
                yield break;
            }
            // Lookup order is the current-language key, then the language-neutral key, then
            // "banner", then bigPicture; with language code "de" the first key is "banner_de".
            string uri = payload.additionalData.SafeGet(prefixBannerKey + GlobalSingletonBehaviour<AppState>.instance.currentLang.ToISO639_1(), string.Empty).ToString();
            if (string.IsNullOrEmpty(uri))
            {
                uri = payload.additionalData.SafeGet(prefixBannerKey + MageAppUILang.none.ToISO639_1(), string.Empty).ToString();
            }
            if (string.IsNullOrEmpty(uri))
            {
                // bigPicture is the SafeGet default, and a null result becomes an empty string.
                uri = (payload.additionalData.SafeGet<string, object>("banner", payload.bigPicture) ?? string.Empty).ToString(); // no banner key and no big picture: no path
            }
            if (string.IsNullOrEmpty(uri))
            {
                GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(eventPushName, new Dictionary<string, object>() {
                        { "bundleID", appIdUA },
                        { "state", "banner_path_is_null" },
                    });
                yield break;
            }
            // Set before the first yield, so a second push opened during the download is reported
            // as "push_rejected".
            _bannerInProcess = true;
            using (WWW www = new WWW(uri))
            {
                yield return www;
                // A response counts only with no error and more than 16384 bytes.
                if (string.IsNullOrEmpty(www.error) && www.bytesDownloaded > 16384)  //min bytes size
                {
                    // The 4x4 size is a placeholder; LoadImageIntoTexture resizes the texture to
                    // the downloaded image.
                    Texture2D bannerTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                    www.LoadImageIntoTexture(bannerTexture);
                    PushNotificationState.banner = bannerTexture != null ? bannerTexture : Texture2D.blackTexture;
                }
            }
            _bannerInProcess = false;
            // Continues only with a real banner; the black texture is treated as a failure.
            if (PushNotificationState.banner != null && PushNotificationState.banner != Texture2D.blackTexture)
            {
                PushNotificationState.title = payload.title;
                PushNotificationState.subtitle = payload.subtitle;
                PushNotificationState.body = payload.body;
                PushNotificationState.bundleID = GetAppId("bundleID", payload.additionalData);
                PushNotificationState.paidBundleID = GetAppId("bundleID_paid", payload.additionalData);
                // An empty appID clears all state and reports "appID_is_null" instead of showing
                // the banner.
                if (string.IsNullOrEmpty(PushNotificationState.appID))
                {
                    PushNotificationState.ClearData();
                    GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(eventPushName, new Dictionary<string, object>() {
                        { "bundleID", appIdUA },
                        { "state", "appID_is_null" },
                    });
                }
                else
                {
                    // Existing OneSignal notifications are cleared before the scene load.
                    OneSignal.ClearOneSignalNotifications();
                    GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(eventPushName, new Dictionary<string, object>() {
                        { "bundleID", PushNotificationState.appID.ToString() },
                        { "state", "banner_loaded" },
                    });
                    // Checked again because the in-app UI view may have opened during the
                    // download.
                    if (!GlobalSingletonBehaviour<AppState>.instance.isShowInAppUIView)
                    {
                        GlobalSingletonBehaviour<AppState>.instance.LoadScene(true);
                    }
                }
            }
            else
            {
                PushNotificationState.ClearData();
                GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(eventPushName, new Dictionary<string, object>() {
                        { "bundleID", appIdUA },
                        { "state", "banner_is_null" },
                    });
            }
        }

        /// <summary>
        /// Called from HandleNotificationOpened; while a download is running the push is only
        /// logged as rejected.
        /// </summary>
        public void OnShowBanner(OSNotificationPayload payload)
        {
            if (_bannerInProcess)
            {
                GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(eventPushName, new Dictionary<string, object>() {
                    { "bundleID", GetAppIdToUA(payload.additionalData) },
                    { "state", "push_rejected" },
                });
            }
            else
            {
                StartCoroutine(ShowBannerAsync(payload));
            }
        }

        /// <summary>
        /// Invoked by name from Start through Invoke.
        /// </summary>
        void Shutdown()
        {
            Release(false);
        }

        IEnumerator Start()
        {
            _eventPushName = eventPushName;
            AppSettings.PNSSettings pnsSettings = AppSettings.instance.pns;
            if (pnsSettings.enabled && !string.IsNullOrEmpty(pnsSettings.oneSignalAppId))
            {
                // Delays of 0.05 seconds or less are skipped.
                if (pnsSettings.timeWaitPushInit > 0.05f)
                {
                    yield return new WaitForSeconds(pnsSettings.timeWaitPushInit);
                }
                OneSignal.UnityBuilder builder = OneSignal.StartInit(pnsSettings.oneSignalAppId, AppSettings.instance.appInfo.googleProjectNumber);
                if (_HandleNotificationOpenedCache == null)
                {
                    _HandleNotificationOpenedCache = HandleNotificationOpened;
                }
                builder.HandleNotificationOpened(_HandleNotificationOpenedCache).EndInit();
                // Pushes arriving while the app is in focus appear as system notifications.
                OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
                OneSignal.permissionObserver += OneSignal_permissionObserver;
                OneSignal.subscriptionObserver += OneSignal_subscriptionObserver;
                // Waits one frame after init before tags are sent.
                yield return null;
                _pushWasInit = true;
                // An update is needed when the key is missing or the stored value differs from the
                // active type; stored "A" with active "B" resends "B".
                bool updatingTag = !PlayerPrefs.HasKey(tagAppTypeKey);
                if (!updatingTag)
                {
                    updatingTag = PlayerPrefs.GetString(tagAppTypeKey, string.Empty) == AppSettings.instance.appInfo.activeAppTypeStr ? false : true;
                }
                if (updatingTag)
                {
                    PlayerPrefs.SetString(tagAppTypeKey, AppSettings.instance.appInfo.activeAppTypeStr);
                    OneSignal.SendTag("appType", AppSettings.instance.appInfo.activeAppTypeStr);
                }
                yield return null;
                AppsIdentifiersContoller.Run(); // the controller publishes the list on Awake
                List<AppIdentifierInfo> identifiers = AppSettings.instance.dynamicLinks.appsIndetifersState.identifiers;
                Dictionary<string, string> tags = new Dictionary<string, string>();
                // 1 when the app is installed, 0 when appId is empty or the app is absent.
                int isInstall = 0;
                if (identifiers != null)
                {
                    for (int i = 0; i < identifiers.Count; i++)
                    {
                        string tagName = identifiers[i].tag;
                        // Identifiers without a tag name are skipped.
                        if (string.IsNullOrEmpty(tagName)) continue;
                        string appId = identifiers[i].appId;
                        if (string.IsNullOrEmpty(appId))
                        {
                            isInstall = 0;
                        }
                        else
                        {
                            isInstall = MgCommonUtils.IsAppInstalled(appId) ? 1 : 0;
                        }
                        // For duplicate tag names the first entry wins.
                        if (!tags.ContainsKey(tagName)) tags.Add(tagName, isInstall.ToString());
                    }
                    // Tags are sent only when at least one was collected.
                    if (tags.Count > 0) OneSignal.SendTags(tags);
                }
            }
            else
            {
                // Reached when push is disabled or no OneSignal app ID is set.
                Invoke("Shutdown", 7f);
            }
        }

        /// <summary>
        /// Subscription changes are received but not acted on.
        /// </summary>
        private void OneSignal_subscriptionObserver(OSSubscriptionStateChanges stateChanges)
        {
        }

        /// <summary>
        /// Permission changes are received but not acted on.
        /// </summary>
        private void OneSignal_permissionObserver(OSPermissionStateChanges stateChanges)
        {
        }
    }
}

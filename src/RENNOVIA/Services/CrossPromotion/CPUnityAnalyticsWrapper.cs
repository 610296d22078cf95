/*
 * Sends Unity Analytics custom events for cross-promotion. The helper methods pack action, app and
 * tag values into a fresh dictionary and hand it to SendEvent. SendEvent builds the final event
 * name and, when promo analytics logging is on, logs each parameter along with the result returned
 * by Analytics.CustomEvent.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

namespace RENNOVIA.Services.CrossPromotion
{
    public static class CPUnityAnalyticsWrapper 
    {
        public const string servicesKeyPrefix = "rennovia.cp.";
        public const string defaultAppLinkEventType = "general.";
        public const string icoEventType = "icon.";
        public const string bannerDefaultEventType = "banner.default.";
        public const string bannerCustomEventType = "banner.custom.";
        public const string bannerInappEventType = "banner.inapp.";

        public static string GetPlatformDependantKey(string key)
        {
            // Appends the result of MageAppStore.std.AutoDetect() to the key, so one event type
            // gets a separate name for each AutoDetect result.
            return key + MageAppStore.std.AutoDetect();       
        }

        public static void SendEvent(string eventType, Dictionary<string,object> eventData)
        {
            bool customLog = AppSettings.instance.promo.logAnalytics;
            // The event-type constants already end with a dot, so for "general." the name is
            // "rennovia.cp.general." followed by the AutoDetect suffix.
            string customEventType = GetPlatformDependantKey(servicesKeyPrefix + eventType);
            string message = string.Empty;
            if (customLog)
            {
                message = "custom event = '" + customEventType + "' at " + Time.time + ":";
                foreach (var item in eventData)
                    message += "\n     * parameter = '" + item.Key + "', value = '" + item.Value.ToString() + "'";
            }
                       
            // The event is sent whether or not logging is on; only the logging of the result
            // depends on the setting.
            AnalyticsResult analyticsResult = Analytics.CustomEvent (customEventType, eventData);
            if (customLog) Debug.Log("\nSEND ANALYTICS says '" + analyticsResult + "': " + message);
        }

        public static void SendAppLinkEvent(string eventType, string action, string appKey, string tagKey)
        {
            var analyticsEventType = eventType;
            var analyticsData = new Dictionary<string, object>();
            analyticsData.Add("action", action);
            analyticsData.Add("app", appKey);
            analyticsData.Add("tag", tagKey);

            SendEvent(analyticsEventType, analyticsData);
        }

        public static void SendTagActionEvent(string eventType, string tagKey, string action)
        {
            var analyticsEventType = eventType;
            var analyticsData = new Dictionary<string, object>();
            analyticsData.Add("action", action);
            analyticsData.Add("tag", tagKey);

            SendEvent(analyticsEventType, analyticsData);
        }

    }
}

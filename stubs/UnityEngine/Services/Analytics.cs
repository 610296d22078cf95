// Part of the Unity engine stand-in: replaces UnityEngine.Analytics (events written to the log, nothing sent).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Unity's AnalyticsResult has more members than these two. This stub returns only Ok or
    /// InvalidData.
    /// </summary>
    public enum AnalyticsResult
    {
        Ok = 0,
        InvalidData = 6
    }

    public static class Analytics
    {
        // One log line: "Analytics.CustomEvent <name> {key=value, ...}".
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName))
            {
                return AnalyticsResult.InvalidData;
            }
            var line = new StringBuilder("Analytics.CustomEvent ").Append(customEventName);
            if (eventData != null)
            {
                line.Append(" {");
                foreach (var p in eventData)
                {
                    line.Append(line[line.Length - 1] == '{' ? "" : ", ").Append(p.Key).Append('=').Append(p.Value);
                }
                line.Append('}');
            }
            Debug.Log(line.ToString());
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult SetUserId(string userId)
        {
            Debug.Log("Analytics.SetUserId " + userId);
            return AnalyticsResult.Ok;
        }
    }
}

// What the last opened push notification carried: its banner image, texts and the advertised app's bundle ids.
using UnityEngine;

namespace ZalteRex.Services.Push
{
    public static class PushNotificationState
    {
        public static Texture2D banner { get; set; }
        public static string title;
        public static string subtitle;
        public static string body;
        public static string bundleID;
        public static string paidBundleID;

        public static string appID
        {
            get { return bundleID; }
        }

        public static string paidAppID
        {
            get { return paidBundleID; }
        }

        public static void ClearData()
        {
            banner = null;
            title = subtitle = body = bundleID = paidBundleID = null;
        }
    }
}

// ReSharper disable once CheckNamespace
using MgCommonUtilsDefs;

namespace RENNOVIA.Services.FireBase {
    using ZalteRex;

    public static class DynamicLinksService {
        public static bool isInited { get; private set; }

        private static AppSettings appSettings;

        public static void Init() {
        }

        /// <summary>
        /// Ignores both arguments and returns an empty string, so callers get no link.
        /// </summary>
        public static string CreateAppStoreLink(string app_id, MageAppReferalsSource referalsSource) {
            return string.Empty;
		}
    }
}

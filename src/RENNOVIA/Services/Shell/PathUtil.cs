using System;
using System.Text;
using RENNOVIA.FileStorage;

namespace RENNOVIA.Services.Shell
{
    public static class PathUtil
    {
        // When we want to change bundle build, we need to rebuild bundles
        // and change there path like there server cached version.
        // So changing this constant needed for testing of new build.
        private const string filename = "config.json";
#if TEST
        private const string BuildMode = "test";
#else
        private const string BuildMode = "release";
#endif

        private static string _basePath = string.Empty;
        private static string _appPath = string.Empty;

        static Version _version;

        private static string basePath
        {
            get
            {
                if (String.IsNullOrEmpty(_basePath))
                {
                    StringBuilder stringBuilder = new StringBuilder("shell/",200);
                    stringBuilder.Append(PrjSettings.instance.activePlatformSettings.appStore);
                    stringBuilder.Append("/");
                    stringBuilder.Append(AppSettings.instance.appInfo.appTag);
                    stringBuilder.Append("/");
                    _basePath = stringBuilder.ToString();
                }
                return _basePath;
            }
        }

        private static string appPath
        {
            get
            {
                if (String.IsNullOrEmpty(_appPath) || RemoteSettingsManager.GetCompatibleAppVersion != _version)
                {
                    _version = RemoteSettingsManager.GetCompatibleAppVersion;
                    StringBuilder stringBuilder = new StringBuilder(basePath,100);
                    stringBuilder.Append(_version.ToString(3));
                    stringBuilder.Append("/");
                    stringBuilder.Append(BuildMode);
                    stringBuilder.Append("/");
                    _appPath = stringBuilder.ToString();
                }
                return _appPath;
            }
        }

        public static string GetConfigPath()
        {
            return appPath + filename;
        }

        public static string GetBundlePath(BundleInfo bundleInfo)
        {
            if (bundleInfo == null || String.IsNullOrEmpty(bundleInfo.Name))
            {
                return null;
            }
            return appPath + bundleInfo.Subpath + "/" + bundleInfo.Name;
        }

        public static string GetBundlePath(BundleVersion bundleVersion)
        {
            if (bundleVersion == null || String.IsNullOrEmpty(bundleVersion.Name))
            {
                return null;
            }
            return appPath + bundleVersion.Subpath + "/" + bundleVersion.Name;
        }

    }
}

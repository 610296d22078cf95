/*
 * Collects compile-time constants for remote asset bundles: storage settings, two delays, file
 * names and paths, build suffixes, a loader object name and message templates. Because they are
 * const, each value is copied into its callers at compile time.
 */
using UnityEngine.SceneManagement;

namespace RENNOVIA.RemoteAssets {
    internal static class Constants{
        public const string azureStorageAccount = "your-storage-account";
        public const string azureKey = "YOUR_AZURE_STORAGE_KEY";
        public const string azureContainer = "app-communication";

        public const int clearCacheDelay = 604800;
        public const int repeatFailedRequestDelay = 600;

        public const string bundlesInfoFileName = "bundles_info.json";
        public const string bundleNamesFileName = "bundle_names.json";
        public const string bundleInfoDirectoryFullPath = "Assets/Resources/Configuration";
        /// <summary>
        /// This path is relative to a Resources folder and has no extension, the form
        /// Resources.Load expects; it names the same file as Assets/Resources/Configuration plus
        /// bundles_info.json.
        /// </summary>
        public const string bundleInfoFilePath = "Configuration/bundles_info";
        public const string bundleNamesFilePath = "Configuration/bundle_names";

        public const string assetBundlesBuildPath = "AssetBundles";
        public const string assetBundleSuffix = ".unity3d";
        public const string metaFileSuffix = ".meta";
        public const string manifestFileSuffix = ".manifest";

        public const string bundleLoaderGOName = "azure_bundle_downloader";

        public const string uploadError = "Upload error:{0}";
        public const string downloadError = "Error downloading bundle {0}. Check if it was uploaded.";
        public const string noBundlesFoundError = "No asset bundle file found:{0}";
        /// <summary>
        /// Needs two arguments, {0} and {1}; calling string.Format with only one throws
        /// FormatException.
        /// </summary>
        public const string bundleManagerCallerError = "{0}::Should be called from {1}";
        public const string bundleDownloadWithoutHandlerError = "RuntimeBundleDownloader::You are not handling DownloadCompleted event";

        /// <summary>
        /// Contains a line break, so the formatted title spans two lines.
        /// </summary>
        public const string uploadBundlesTitlesMessage = "This will upload bundles to {0}\nCheck console for status.";
        public const string uploadingBundlesMessage = "Uploading bundles.Please, wait.";
        /// <summary>
        /// With 3 and 5 this formats as "Uploaded 3 out of 5".
        /// </summary>
        public const string uploadedBundlesMessage = "Uploaded {0} out of {1}";
        public const string uploadSucessMessage = "Upload successful!";
        public const string cleanBundlesMessage = "Pruning outdated bundles..";
    }
}

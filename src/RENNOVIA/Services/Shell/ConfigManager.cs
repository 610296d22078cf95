/*
 * Keeps the shell's bundle-version config and its status: none, then updating, then ready. Init
 * reuses the config saved in local prefs when its app version matches the compatible version from
 * RemoteSettingsManager. Otherwise it downloads the file from PathUtil.GetConfigPath. A downloaded
 * config is saved to prefs together with that app version, and OnUpdated fires. Failed downloads
 * or parses are retried through a coroutine on AppState after 2 or 4 seconds.
 * RemoteSettingsManager calls Update when the compatible version changes.
 */
using System;
using System.Collections;
using UnityEngine;
using RESTClient;


namespace RENNOVIA.Services.Shell
{
    public static class ConfigManager
    {
        private static readonly string PREFSCONFIGKEY = "SCM_CONFIG";
        private static readonly string PREFSAPPVERSIONKEY = "SCM_APPVERSION";

        /// <summary>
        /// Init proceeds only from none. While updating, Update will not start another load.
        /// </summary>
        public enum Status
        {
            none = 0,
            ready = 2,
            updating = 3
        }
        public static Status ConfigStatus { get; private set; }

        public delegate void OnStartUpdatingContainer();
        public delegate void OnUpdatedContainer(BundleVersions bundleVersions);
        public static event OnStartUpdatingContainer OnStartUpdating;
        public static event OnUpdatedContainer OnUpdated;


        private static BundleVersions _bundleVersions = null;
        private static string _configAppVersion = string.Empty;

        /// <summary>
        /// This property calls Init lazily. It can still return null while the first download is
        /// pending, because Init only starts the load.
        /// </summary>
        public static BundleVersions bundleVersions
        {
            get
            {
                if (_bundleVersions == null)
                {
                    Init();
                }
                return _bundleVersions;
            }
        }

        public static string configAppVersion
        {
            get
            {
                return _configAppVersion;
            }
        }

        public static void Init()
        {
            // The body runs once, unless LoadConfigFile finds no compatible version and resets the
            // status to none.
            if (ConfigStatus != Status.none)
                return;

            ConfigStatus = Status.updating;
            Debug.Log("Shell: ConfigManager: Init: Start initialization...");
            string loadedVersion = string.Empty;
            if (!MgLocalPrefs.instance.GetValue(PREFSAPPVERSIONKEY, ref loadedVersion))
            {
                Debug.Log("Shell: ConfigManager: Init: No saved data. Start loading.");
                LoadConfigFile();
                return;
            }

            // For example, a saved "1.2.0" against a compatible "1.3.0" forces a download.
            if (string.CompareOrdinal(RemoteSettingsManager.GetCompatibleAppVersionString, loadedVersion) != 0)
            {
                Debug.Log("Shell: ConfigManager: Init: Saved data is old. Start loading.");
                LoadConfigFile();
                return;
            }

            string loadedConfig = string.Empty;
            if (!MgLocalPrefs.instance.GetValue(PREFSCONFIGKEY, ref loadedConfig))
            {
                Debug.Log("Shell: ConfigManager: Init: No configs was saved. Start loading.");
                LoadConfigFile();
                return;
            }
            BundleVersions loadedBundleVersions = null;

            try
            {
                // Malformed JSON throws. Both the catch and the null check below fall back to
                // downloading.
                loadedBundleVersions = JsonUtility.FromJson<BundleVersions>(loadedConfig);
            }
            catch (Exception)
            {
                Debug.Log("Shell: ConfigManager: Init: Saved config parsing error. Start loading.");
                LoadConfigFile();
                return;
            }

            if (loadedBundleVersions == null)
            {
                Debug.Log("Shell: ConfigManager: Init: Saved config parsing error. Start loading.");
                LoadConfigFile();
                return;
            }

            _bundleVersions = loadedBundleVersions;
            _configAppVersion = loadedVersion;

            Debug.Log("Shell: ConfigManager: Init: Config was loaded from save: ", _configAppVersion, " ", loadedBundleVersions.VersionOfFile);
            // Listeners receive the saved config here, before the file-version check. If a newer
            // file is fetched below, they get a second OnUpdated.
            ConfigStatus = Status.ready;
            Debug.Log("Shell: ConfigManager: Init: Initialization is finished.");

            if (OnUpdated != null)
            {
                OnUpdated(bundleVersions);
            }

            int fileVersion = RemoteSettingsManager.GetConfigVersion;

            if (fileVersion != loadedBundleVersions.VersionOfFile)
            {
                Debug.Log("Shell: ConfigManager: Init: Saved data is old. Start loading new data.");
                LoadConfigFile();
                return;
            }
        }

        public static void Update()
        {
            // Инициализируем данные если они не были инициализированны раньше. Если уже инициализированны - работает как заглушка.
            Init();

            // For example, if the saved app version is "1.2.0" and so is the compatible one, and
            // both file versions are 5, nothing happens.
            if (bundleVersions != null
                && configAppVersion == RemoteSettingsManager.GetCompatibleAppVersionString)
            {
                int fileVersion = RemoteSettingsManager.GetConfigVersion;
                if (bundleVersions.VersionOfFile == fileVersion)
                {
                    return;
                }
            }

            // Init may already have started a load and left the status at updating, so this avoids
            // a second request.
            if (ConfigStatus != Status.updating)
            {
                LoadConfigFile();
            }
        }

        private static void LoadConfigFile()
        {
            Debug.Log("Shell: ConfigManager: LoadConfigFile: attempt loading config file.");
            if (RemoteSettingsManager.GetCompatibleAppVersion == null) { ConfigStatus = Status.none; return; } // no path yet: Update starts over once SHELLCONFIG is known
            int loadSet = (int)RENNOVIA.FileStorage.FileLoader.LoadSet.SHELL;
            // The request runs asynchronously, and the result arrives in OnConfigFileLoaded.
            RENNOVIA.FileStorage.FileLoader.GetTextBlob((RENNOVIA.FileStorage.FileLoader.LoadSet)loadSet, OnConfigFileLoaded, PathUtil.GetConfigPath());
            ConfigStatus = Status.updating;
        }

        static void OnConfigFileLoaded(RestResponse response)
        {
            Debug.Log("Shell: ConfigManager: OnConfigFileLoaded...", response.ErrorMessage);

            if (response.IsError || string.IsNullOrEmpty(response.Content))
            {
                Debug.Log("Shell: ConfigManager: OnConfigFileLoaded: Can't load config: ", response.ErrorMessage);
                // A static class cannot start coroutines, so the AppState singleton hosts the
                // retry. Each failure schedules one more attempt.
                GlobalSingletonBehaviour<AppState>.instance.StartCoroutine(RunLoadingWithDelay(2f));
                return;
            }
            // Drops anything before the first '{'. With no '{', IndexOf gives -1, Math.Max turns
            // it into 0, and the whole content is kept. For example, "xx{...}" becomes "{...}".
            string configFileContent = response.Content.Substring(Math.Max(0, response.Content.IndexOf('{')));
            BundleVersions loadedBundleVersions = null;

            try
            {
                loadedBundleVersions = JsonUtility.FromJson<BundleVersions>(configFileContent);
            }
            catch (Exception e)
            {
                Debug.Log("Shell: ConfigManager: OnConfigFileLoaded: Can't parse config: ", e.Message);
            }

            if (loadedBundleVersions == null)
            {
                // A parse failure waits 4 seconds before retrying.
                GlobalSingletonBehaviour<AppState>.instance.StartCoroutine(RunLoadingWithDelay(4f));
                return;
            }
            _bundleVersions = loadedBundleVersions;
            // The version recorded is the compatible one at the time the response arrives.
            _configAppVersion = RemoteSettingsManager.GetCompatibleAppVersionString;

            Debug.Log("Shell: ConfigManager: OnConfigFileLoaded: Config file was updated: ", configAppVersion, "  ", bundleVersions.VersionOfFile);

            MgLocalPrefs.instance.SetValue(PREFSAPPVERSIONKEY, configAppVersion);
            // The trimmed text is stored so that Init can parse it directly on the next launch.
            MgLocalPrefs.instance.SetValue(PREFSCONFIGKEY, configFileContent);
            MgLocalPrefs.instance.Save();

            ConfigStatus = Status.ready;

            if (OnUpdated != null)
            {
                OnUpdated(bundleVersions);
            }
        }

        static IEnumerator RunLoadingWithDelay(float delay)
        {
            Debug.Log("Shell: ConfigManager: RunLoadingWithDelay: next attempt to load config will start after ", delay, ".");
            yield return new WaitForSeconds(delay);
            LoadConfigFile();
        }
    }
}

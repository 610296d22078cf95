/*
 * Reads the SHELLCONFIG string, a ';'-separated list of "appVersion configVersion" pairs. It reads
 * from local prefs on Init, then from Unity Remote Settings on Init and on each
 * RemoteSettings.Updated event. From that list it picks the entry that matches the running app
 * version. ConfigManager and PathUtil read the chosen entry. When the choice changes, the string
 * is saved to prefs and ConfigManager.Update runs. Until an entry is chosen, appVersion is null
 * and the version string is empty.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace RENNOVIA.Services.Shell
{
    public static class RemoteSettingsManager
    {
        private static readonly string SETTINGS_KEY = "SHELLCONFIG";
        private struct ConfigVersion
        {
            public Version appVersion;
            public int configVersion;

            public ConfigVersion(Version AppVersion, int ConfigVersion)
            {
                appVersion = AppVersion;
                configVersion = ConfigVersion;
            }

            public string ToLogStr()
            {
                return appVersion + " " + configVersion;
            }
        }

        /// <summary>
        /// UpdateInfo skips a remote string equal to this one. It is assigned only when the chosen
        /// entry changes, so a new string that selects the same entry is parsed again on the next
        /// update.
        /// </summary>
        private static string laseConfigVersionsString = string.Empty;
        private static ConfigVersion compatibleVersion;

        public static void Init()
        {
            // The saved string is parsed first. The remote value, read next, replaces the choice
            // when it differs.
            ReadSavedData();

            RemoteSettings.Updated += UpdateInfo;

            UpdateInfo();
        }

        public static string GetCompatibleAppVersionString
        {
            get
            {
                Version v = compatibleVersion.appVersion;
                if (v == null)
                {
                    return string.Empty;
                }
                // ParseVersions gives every version a build number, so ToString(3) has three
                // parts. For example, "1.2" is stored as 1.2.0 and printed as "1.2.0".
                return v.ToString(3);
            }
        }

        public static Version GetCompatibleAppVersion
        {
            get
            {
                return compatibleVersion.appVersion;
            }
        }

        public static int GetConfigVersion
        {
            get
            {
                return compatibleVersion.configVersion;
            }
        }

        public static int GetCompatibleConfigVersion
        {
            get
            {
                return compatibleVersion.configVersion;
            }
        }

        private static void ReadSavedData()
        {
            string loadedVersionsString = string.Empty;
            if (MgLocalPrefs.instance.GetValue(SETTINGS_KEY, ref loadedVersionsString))
            {
                // Parsing can call ConfigManager.Update, so Init may start the config load.
                ParseVersions(loadedVersionsString);
            }
        }

        private static void UpdateInfo()
        {
            if (!RemoteSettings.HasKey(SETTINGS_KEY))
            {
                return;
            }
            string versions = RemoteSettings.GetString(SETTINGS_KEY, string.Empty);

            if (String.IsNullOrEmpty(versions))
            {
                return;
            }

            if (String.CompareOrdinal(laseConfigVersionsString, versions) == 0)
            {
                return;
            }

            ParseVersions(versions);
            Debug.Log("Shell: RemoteSettingsManager: Compatible version: ", compatibleVersion.ToLogStr());
        }

        private static void ParseVersions(string versions) 
        {
            // For example, "1.0 3;1.2 5;2.0 7" gives three pairs.
            string[] allVersions = versions.Split(new char[] { ';' },StringSplitOptions.RemoveEmptyEntries);
            if (allVersions == null || allVersions.Length < 1)
            {
                return;
            }

            List<ConfigVersion> versionsList = new List<ConfigVersion>(10);

            foreach (string pair in allVersions)
            {
                // Exactly two space-separated tokens are required. Something like "1.0 3 x" is
                // skipped without logging.
                string[] pairstr = pair.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (pairstr == null || pairstr.Length != 2)
                {
                    continue;
                }
                try
                {
                    Version ver = new Version(pairstr[0]);
                    // A two-part version such as "1.2" has Build -1 and is normalized to 1.2.0. A
                    // bad version string or a bad number throws and is logged, and only that pair
                    // is lost.
                    versionsList.Add(new ConfigVersion(ver.Build < 0 ? new Version(ver.Major, ver.Minor, 0) : ver, int.Parse(pairstr[1])));
                }
                catch (Exception e)
                {
                    Debug.LogError("Shell: RemoteSettingsManager: ParseVersions: parsing error:\n" + e.Message + "\n" + e.StackTrace);
                }
            }

            if (versionsList == null || versionsList.Count < 1)
            {
                return;
            }

            // If Application.version does not parse, the current choice stays unchanged.
            Version cVer; if (!Version.TryParse(Application.version, out cVer)) return;
            ConfigVersion compVer = new ConfigVersion();
            // This expects the list in ascending app-version order. It keeps the last entry not
            // above the app version and stops at the first one above it. For app 1.5.0 with the
            // example list, the result is 1.2.0 with config 5. If the first entry is already
            // above, the default applies: null version and 0.
            foreach(ConfigVersion cv in versionsList)
            {
                if(cv.appVersion <= cVer)
                {
                    compVer = cv;
                }
                else
                {
                    break;
                }
            }

            // Version's != operator compares by value, so an identical re-parse changes nothing
            // and saves nothing.
            if(compVer.appVersion != compatibleVersion.appVersion || compVer.configVersion != compatibleVersion.configVersion)
            {
                Debug.Log("Shell: RemoteSettingsManager: Compatible version was changed from ", compatibleVersion.ToLogStr(), " to ", compVer.ToLogStr());
                compatibleVersion = compVer;

                laseConfigVersionsString = versions;
                MgLocalPrefs.instance.SetValue(SETTINGS_KEY, versions);
                MgLocalPrefs.instance.Save();

                // Lets ConfigManager fetch the config that belongs to the newly chosen version.
                ConfigManager.Update();
            }
        }


    }
}

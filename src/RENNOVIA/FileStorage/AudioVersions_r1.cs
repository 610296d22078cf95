/*
 * Holds the audio bundle version config, which gives each app version a list of bundle names with
 * version numbers, and checks it for mistakes. ErrorCheck runs the checks in a fixed order and
 * returns the first error text, or an empty string when every check passes. App version strings
 * must parse, be at least 1.0 and be unique, and every entry needs a non-empty bundle list. Bundle
 * names must be non-empty, use only letters, digits and underscores, and be unique within their
 * app version. Each check stops at the first problem, so only one error is reported at a time.
 */
using System;
using UnityEngine;

namespace RENNOVIA.FileStorage {


    [System.Serializable]
    public class AudioVersions_r1 {

        /// <summary>
        /// Версия (структуры) конфиг файла
        /// </summary>
        [Tooltip("Versin of this config file")]
        public int VersionOfFile = 0;
        /// <summary>
        /// Версии аудио (и не только) ассетов для каждой версии приложения
        /// </summary>
        public AppBundleVersion[] VersionsInfo;

        [System.Serializable]
        public struct AppBundleVersion
        {
            /// <summary>
            /// Версия (программы) приложения
            /// </summary>
            [Tooltip("Version of application. Example: 1.2.0")]
            public string AppVersion;

            /// <summary>
            /// Конфиги самих версий
            /// </summary>
            public BundleVersions[] BundleVersions;

            /// <summary>
            /// Получить версию приложения
            /// </summary>
            public System.Version GetAppVersion {
                get {
                    // new Version throws on null or malformed text, so this is only used after
                    // CheckAppVersions has confirmed that every string parses.
                    return new Version(this.AppVersion);
                }
            }

            /// <summary>
            /// Проверка имен бандла версии на правильность
            /// </summary>
            public string CheckBundleNames()
            {
                string errorMessage = string.Empty;
                // ErrorCheck calls this only after confirming the list is non-null and non-empty;
                // a null list would throw here.
                for (int i = 0; i < this.BundleVersions.Length; i++)
                {
                    if (string.IsNullOrEmpty(this.BundleVersions[i].Name))
                    {
                        return "Empty bundle name!";
                    }
                    errorMessage = checkChars(this.BundleVersions[i].Name);
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        return errorMessage;
                    }
                    

                    // Each name is compared only with later names, so every pair is checked once;
                    // for [a, b, a] the copy of 'a' is reported at index 0.
                    if (i < this.BundleVersions.Length - 1 && this.hasCopy(this.BundleVersions[i].Name, i + 1))
                    {
                        return "Bundle with name '" + this.BundleVersions[i].Name + "' has copy!";
                    }
                }
                return string.Empty;
            }

            /// <summary>
            /// Проверяем имя ассета на наличие только допустимых символов
            /// </summary>
            string checkChars(string str)
            {
                // The pattern needs at least one ASCII letter, digit or underscore and nothing
                // else, so "drums_01" passes while "drums-01" fails.
                if (System.Text.RegularExpressions.Regex.IsMatch(str, "^[a-zA-Z0-9_]+$"))
                {
                    return string.Empty;
                }
                else
                {
                    return "'" + str + "' Name must contain only letters, numbers and '_'";
                }
            }

            /// <summary>
            /// Проверяем наличие копии элемента в массиве (начиная со старт_индекса) по имени бандла
            /// </summary>
            private bool hasCopy(string name, int start_index)
            {
                for (int i = start_index; i < this.BundleVersions.Length; i++)
                {
                    // The ordinal comparison is case-sensitive, so "Drums" and "drums" count as
                    // different names.
                    if (string.CompareOrdinal(name, this.BundleVersions[i].Name) == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        [System.Serializable]
        public struct BundleVersions {
            public string Name;
            public int Version;
        }


        public AudioVersions_r1()
        {

        }

        public bool isEmpty()
        {
            // Only a missing VersionsInfo array counts as empty; an allocated zero-length array
            // does not.
            if (this == null || this.VersionsInfo == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Проверка параметров файла версий (пустая строка - ошибок нет, иначе текст ошибки)
        /// </summary>
        public string ErrorCheck()
        {
            // App versions are checked first, so a bad version string is reported before any empty
            // list; a null array passes that check and is caught by the next one.
            string error_message = CheckAppVersions();
            if (!string.IsNullOrEmpty(error_message))
            {
                return error_message;
            }

            if (this.VersionsInfo == null || this.VersionsInfo.Length < 1)
            {
                return "Empty version info!!!";
            }

            // Every entry's bundle list is checked for emptiness before any names are checked,
            // which keeps CheckBundleNames from ever reaching a null list.
            foreach (AppBundleVersion appverInfo in this.VersionsInfo)
            {
                if (appverInfo.BundleVersions == null || appverInfo.BundleVersions.Length < 1)
                {
                    return "Empty bundle version information for version: " + appverInfo.AppVersion;
                }
            }

            foreach (AppBundleVersion appverInfo in this.VersionsInfo)
            {
                error_message = appverInfo.CheckBundleNames();
                if (!string.IsNullOrEmpty(error_message))
                {
                    return error_message;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Проверяем версию приложения на наличие ошибок
        /// </summary>
        public string CheckAppVersions()
        {
            if (this.VersionsInfo == null)
            {
                return string.Empty;
            }

            for (int i = 0; i < this.VersionsInfo.Length; i++)
            {
                if (string.IsNullOrEmpty(VersionsInfo[i].AppVersion))
                {
                    return "Empty version field!";
                }

                // The Version constructor throws on text such as "1", which has only one part, or
                // "1.a"; any such exception returns the same error text.
                try
                {
                    Version ver = new Version(this.VersionsInfo[i].AppVersion);
                    // Anything below 1.0, such as "0.9", is rejected even though it parses.
                    if (ver < new Version(1, 0))
                    {
                        return "Version '" + this.VersionsInfo[i].AppVersion + "' is not correct!";
                    }
                }
                catch (Exception)
                {
                    return "Version '" + this.VersionsInfo[i].AppVersion + "' is not correct!";
                }
            }

            // Duplicates are searched in a second pass, so every string is known to parse before
            // GetAppVersion, which would throw on bad text, is used.
            for (int i = 0; i < this.VersionsInfo.Length; i++)
            {
                if (i < this.VersionsInfo.Length - 1 && hasVersionCopy(this.VersionsInfo[i].GetAppVersion, i + 1))
                {
                    return "Version '" + this.VersionsInfo[i].AppVersion + "' has copy!";
                }

            }
            return string.Empty;

        }

        /// <summary>
        /// Проверяем версию на наличие копии
        /// </summary>
        private bool hasVersionCopy(Version version, int start_index)
        {
            for (int i = start_index; i < VersionsInfo.Length; i++)
            {
                // Version equality compares every part, so "1.2" (build -1) and "1.2.0" (build 0)
                // are unequal and are not reported as copies.
                if (version == this.VersionsInfo[i].GetAppVersion)
                {
                    return true;
                }
            }
            return false;
        }
    }

}

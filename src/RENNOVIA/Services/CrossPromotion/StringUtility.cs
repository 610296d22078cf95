/*
 * Builds and takes apart the names of cross-promotion bundles and prefab objects. A bundle name is
 * cut around CrossConstants markers: the default prefab bundle name plus a dash marks where the
 * short name starts, and the icon name, or else the banner name, marks where it ends.
 * GetShortBundle and ShortBundleName differ only at the end point. The first stops before the
 * character that comes just before the marker, while the second keeps the marker. Object names and
 * language parsing both work on parts separated by dashes.
 */
using RENNOVIA.FileStorage;
using System;
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
    public static class StringUtility
    {
        private static string _prefabBundlePrefix
        {
            get { return CrossConstants.defaultPrefabBundleName + "-"; }
        }

        public static string GetShortBundle(string fullBundleName)
        {
            if (string.IsNullOrEmpty(fullBundleName))
                return string.Empty;

            int firstLetter = LastLetterInWordIndex(fullBundleName, _prefabBundlePrefix);
            // Without the prefix, the short name starts at index 0.
            int shortBundleStartIndex = (firstLetter != -1) ? firstLetter : 0;
            // Subtracting one drops the character just before the icon marker; a marker at index 0
            // gives -1 and falls through to the banner search.
            int shortBundleEndIndex = fullBundleName.IndexOf(CrossConstants.defaultIcoBundleName, StringComparison.OrdinalIgnoreCase) - 1;
            if (shortBundleEndIndex <= -1)
                shortBundleEndIndex = fullBundleName.IndexOf(CrossConstants.defaultBannerBundleName, StringComparison.OrdinalIgnoreCase) - 1;

            int shortBundleEndIndexTemp = shortBundleEndIndex > -1 ? shortBundleEndIndex : fullBundleName.Length;
            // If the end marker sits before the start point, the length is negative and Substring
            // throws ArgumentOutOfRangeException, so names must put the prefix before the markers.
            return fullBundleName.Substring(shortBundleStartIndex, shortBundleEndIndexTemp - shortBundleStartIndex);
        }

        public static string GetBundleLoaderName(string bundleName)
        {
            // Uses ShortBundleName, so the icon or banner marker stays in the loader name.
            return "azure_bundle_downloader_" + ShortBundleName(bundleName);
        }

        public static string GetInappBundleLoaderName(string bundleName)
        {
            return "azure_bundle_downloader_" + ShortBundleName(bundleName) + "_inapp";
        }

        public static string GetIconObjName(string appTag, MageAppUILang lang)
        {
            return GetPrefabObjName(appTag, lang, CrossConstants.defaultIcoBundleName);
        }

        public static string GetBannerObjName(string appTag, MageAppUILang lang)
        {
            return GetPrefabObjName(appTag, lang, CrossConstants.defaultBannerBundleName);
        }

        public static MageAppUILang GetLangFromBundleName(string bundleName)
        {
            if (string.IsNullOrEmpty(bundleName))
                return MageAppUILang.none;

            // Only names that contain .unity3d are parsed. The language is the text between the
            // last dash and the extension, so a name ending in "-en.unity3d" passes "en" to the
            // conversion.
            int findExt = bundleName.IndexOf(".unity3d", StringComparison.OrdinalIgnoreCase);
            if (findExt == -1)
                return MageAppUILang.none;
            int findLangBegin = bundleName.LastIndexOf("-", StringComparison.OrdinalIgnoreCase);
            if (findLangBegin == -1)
                return MageAppUILang.none;

            // A last dash placed after the extension makes the length negative; this call sits
            // outside the try, so that exception reaches the caller.
            string lang = bundleName.Substring(findLangBegin + 1, findExt - findLangBegin - 1);
            try
            {
                MageAppUILang langEnum = lang.ConvertToEnum<MageAppUILang>();
                return langEnum;
            }
            catch
            {
                // Any exception thrown by ConvertToEnum becomes none.
                return MageAppUILang.none;
            }
        }

        private static int LastLetterInWordIndex(string sentence, string word)
        {
            if (string.IsNullOrEmpty(sentence) || string.IsNullOrEmpty(word))
                return -1;

            int sourceFirstLetterIndex = sentence.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            // Finds the first case-insensitive match and returns the index just past it. It
            // returns -1 when there is no match or when either string is null or empty.
            return (sourceFirstLetterIndex != -1) ? sourceFirstLetterIndex + word.Length : -1;
        }

        private static string ShortBundleName(string fullBundleName)
        {
            if (string.IsNullOrEmpty(fullBundleName))
                return string.Empty;

            int firstLetter = LastLetterInWordIndex(fullBundleName, _prefabBundlePrefix);
            int shortBundleStartIndex = (firstLetter != -1) ? firstLetter : 0;
            // The end point falls after the whole marker, so, unlike in GetShortBundle, the marker
            // text is kept.
            int shortBundleEndIndex = LastLetterInWordIndex(fullBundleName, CrossConstants.defaultIcoBundleName);
            if (shortBundleEndIndex == -1)
                shortBundleEndIndex = LastLetterInWordIndex(fullBundleName, CrossConstants.defaultBannerBundleName);

            int shortBundleEndIndexTemp = shortBundleEndIndex != -1 ? shortBundleEndIndex : fullBundleName.Length;
            return fullBundleName.Substring(shortBundleStartIndex, shortBundleEndIndexTemp - shortBundleStartIndex);
        }

        private static string GetPrefabObjName(string appTag, MageAppUILang lang, string bundleType)
        {
            // Produces appTag-bundleType-lang, with the language written as its enum member name.
            return string.Format("{0}-{1}-{2}",
                                 appTag, bundleType, lang.ToString());
        }
    }
}

// The cross-promotion catalogue (apps shown as icons and as in-app banners), kept as JSON under persistentDataPath
// and updated from app-communication/release/ on the storage server.
using RENNOVIA.FileStorage;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
    [Serializable]
    public class CrossPromoState : MgBaseJSONData<CrossPromoState>
    {
        public const string assetName = "crosspromostate";

        /// <summary>
        /// Compared by IsEqualVersion; a new instance starts at 0.
        /// </summary>
        public int _codeVersion;
        public List<AppBundleInfo> promo = new List<AppBundleInfo>();
        public List<AppBundleInfo> inapp = new List<AppBundleInfo>();

        public static string localResource
        {
            get { return Application.persistentDataPath + "/svc-cross-promo/" + assetName + ".json"; }
        }

        public static string BuildRemoteUri(string appTag)
        {
            // With appTag "abc" the result is the container followed by
            // "/release/crosspromostate-abc.json"; a null or empty tag gives
            // "/release/crosspromostate.json".
            return Client.AppCommunicationContainer + "/release/" + assetName + (string.IsNullOrEmpty(appTag) ? "" : "-" + appTag) + ".json";
        }

        public static CrossPromoState CreateInstanceFromSavedData()
        {
            // When CreateFromFile returns null, an empty state is used instead: empty promo and
            // inapp lists and version 0.
            return CreateFromFile(localResource) ?? new CrossPromoState();
        }

        public bool IsEqualVersion(int otherCodeVersion)
        {
            // Only an exact match counts; versions have no order here.
            return _codeVersion == otherCodeVersion;
        }

        public bool SaveToFile()
        {
            // The svc-cross-promo folder is created first so the save also works before it exists;
            // CreateDirectory does nothing if the folder is already there.
            Directory.CreateDirectory(Path.GetDirectoryName(localResource));
            return SaveToFile(localResource, true);
        }

        public List<AppBundleInfo> GetPromoTagsListForLanguage(MageAppUILang lang)
        {
            return promo;
        }

        public List<AppBundleInfo> GetInappTagsListForLanguage(MageAppUILang lang)
        {
            return inapp;
        }
    }
}

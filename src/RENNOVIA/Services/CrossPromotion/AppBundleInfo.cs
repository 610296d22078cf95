// One promoted app of the cross-promotion catalogue: its tag and the languages it has icon/banner bundles for.
using System;
using System.Collections.Generic;

namespace RENNOVIA.Services.CrossPromotion
{
    [Serializable]
    public class AppBundleInfo
    {
        public string appTag;
        public List<string> langs = new List<string>();

        /// <summary>
        /// True only when the tag is non-empty, differs from the running app's own tag, and langs
        /// holds the enum name of lang; a null langs list gives false rather than throwing.
        /// </summary>
        public bool IsLegit(MageAppUILang lang)
        {
            return !string.IsNullOrEmpty(appTag) && appTag != AppSettings.instance.appInfo.appTag
                && langs != null && langs.Contains(lang.ToString());
        }

        public string GetIconAssetBundleName(MageAppUILang lang)
        {
            // Always starts with "promo-"; StringUtility builds the rest from this tag and the
            // language.
            return CrossConstants.defaultPrefabBundleName + "-" + StringUtility.GetIconObjName(appTag, lang);
        }

        public string GetBannerAssetBundleName(MageAppUILang lang)
        {
            return CrossConstants.defaultPrefabBundleName + "-" + StringUtility.GetBannerObjName(appTag, lang);
        }
    }
}

// Names and defaults the cross-promotion parts share: bundle name parts ("<prefab>-<appTag>-<ico|banner>-<lang>"),
// object names inside the promo prefabs, animation clip names, default animation settings and remote-settings keys.
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
    public static class CrossConstants
    {
        public const string defaultPrefabBundleName = "promo";
        public const string defaultIcoBundleName = "ico";
        public const string defaultBannerBundleName = "banner";

        public const string icoTouchCtrlObjName = "TouchCtrl";
        public const string promoScalingContainerObjName = "ScalingContainer";
        public const string icoLeftTopAnchorObjPath = "LeftTopAnchor";
        public const string icoRightBottomAnchorObjPath = "RightBottomAnchor";
        public const string closeButtonPObjName = "CloseButton";
        public const string closeButtonCompObjName = "CloseButtonComponent";
        public const string bannerOpenAppLinkName = "OpenAppLink";

        public const string animIntroClipName = "intro";
        public const string animBackgroundClipName = "background";
        public const bool defaultAnimAutoIntro = true;
        public const bool defaultAnimAutoBackground = true;
        public const bool defaultAnimStartWithIntro = true;
        public const float defaultAnimMinDelay = 5f;
        public const float defaultAnimMaxDelay = 10f;

        // Icon size in UI units (the UI camera shows MgCommonUtils.baseOrtographicSizeToUI units above and below its centre).
        public static readonly Vector3 icoBaseSize = new Vector3(256f, 256f, 1f);

        public const string loadNewLangDelayRSKey = "cp_loadNewLangDelay";
        public const string unloadUnusedPromoDelayRSKey = "cp_unloadUnusedPromoDelay";
    }
}

// Shared helpers: UI camera sizing and aspect, store/app/developer URIs, audited URL opening, versions and codes,
// per-type prefs keys and Resources prefabs with language/orientation variants.
using System;
using UnityEngine;

public static class MgCommonUtils
{
    // Half-height of the UI in units at the design aspect (4:3, a 2048x1536 layout).
    public const float baseOrtographicSizeToUI = 768f;
    const float designAspect = 4f / 3f;

    // Orthographic size at which the whole UI design fits: the design height, or more on screens narrower than 4:3.
    public static float CalcCamSizeToUIView(Camera cam)
    {
        return Mathf.Max(baseOrtographicSizeToUI, baseOrtographicSizeToUI * designAspect / LandscapeAspect(cam));
    }

    public static MageAppAspectRatio GetAspectRatio(Camera cam)
    {
        float a = LandscapeAspect(cam);
        if (Mathf.Abs(a - 1.25f) < 0.02f) return MageAppAspectRatio.Aspect5by4;
        if (Mathf.Abs(a - 4f / 3f) < 0.02f) return MageAppAspectRatio.Aspect4by3;
        if (Mathf.Abs(a - 1.5f) < 0.02f) return MageAppAspectRatio.Aspect3by2;
        if (Mathf.Abs(a - 1.6f) < 0.02f) return MageAppAspectRatio.Aspect16by10;
        if (Mathf.Abs(a - 16f / 9f) < 0.02f) return MageAppAspectRatio.Aspect16by9;
        return MageAppAspectRatio.AspectOthers;
    }

    // Width over height (or the inverse in portrait) of the camera, or of the screen without one.
    static float LandscapeAspect(Camera cam)
    {
        float a = cam != null ? cam.aspect : (Screen.height > 0 ? (float)Screen.width / Screen.height : designAspect);
        return a >= 1f ? a : 1f / a;
    }

    // World units per screen pixel, one unit in front of the camera: scales a prefab laid out in pixels to the screen.
    public static float ScaleUnitToPoint(Camera cam)
    {
        float height = cam.orthographic ? 2f * cam.orthographicSize : 2f * Mathf.Tan(0.5f * cam.fieldOfView * Mathf.Deg2Rad);
        return height / Mathf.Max(1, cam.pixelHeight);
    }

    // Opens the URI and counts the opening in PlayerPrefs under the audit key (a string sender) or the sender's type name.
    public static void OpenUriWithAudit(object sender, string uri)
    {
        if (string.IsNullOrEmpty(uri))
        {
            return;
        }
        string key = sender as string ?? (sender != null ? sender.GetType().Name : "OpenUri");
        PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + 1);
        PlayerPrefs.Save();
        Application.OpenURL(uri);
    }

    public static bool IsAppInstalled(string appId)
    {
        return SysUtilsProxy.AppIsInstalled(appId);
    }

    // An app opens through its URL scheme, which is its app id (AppSettings.AppInformation.appUrlScheme).
    public static string GetAppLocalUri(string appId)
    {
        return appId + "://";
    }

    public static string GetAppStoreUriWithoutRef(string appId)
    {
        switch (PrjSettings.instance.activePlatformSettings.appStore.AutoDetect())
        {
            case MageAppStore.apple:
            case MageAppStore.appletv:
                return "itms-apps://itunes.apple.com/app/" + AppConfig.prefixCustomUrlApp + appId;
            case MageAppStore.amazon:
                return "amzn://apps/android?p=" + appId;
            default:
                return "market://details?id=" + appId;
        }
    }

    // Opens the app's store page, telling the store which app and which source sent the user.
    public static void GetAppInStore(string appId, MageAppReferalsSource source)
    {
        string uri = GetAppStoreUriWithoutRef(appId);
        string referrer = "utm_source=" + BundleInfoBindings.bundleIdentifier + "&utm_medium=" + source.ConvertToString();
        uri += (uri.IndexOf('?') < 0 ? "?" : "&") + "referrer=" + Uri.EscapeDataString(referrer);
        Application.OpenURL(uri);
    }

    public static string GetAppsDevUri()
    {
        return AppConfig.prefixAppsDevUri + AppConfig.idAppsDevUri;
    }

    // "x.y[.z[.w]]" with the missing parts 0.
    public static Version GetAppVersion(string version)
    {
        var parts = (version ?? string.Empty).Split('.');
        var n = new int[4];
        for (int i = 0; i < n.Length && i < parts.Length; i++)
        {
            if (!int.TryParse(parts[i], out n[i]) || n[i] < 0)
            {
                Debug.LogError("MgCommonUtils: invalid version '" + version + "'");
                return new Version(0, 0, 0, 0);
            }
        }
        return new Version(n[0], n[1], n[2], n[3]);
    }

    // Store build code: two decimal digits for each part after the major one (1.2.3.4 gives 1020304).
    public static int GetAppBundleCode(Version version)
    {
        return GetAssetBundleCode(version) * 100 + Math.Max(0, version.Revision);
    }

    // Asset bundles follow major.minor.build only (1.2.3 gives 10203).
    public static int GetAssetBundleCode(Version version)
    {
        return (version.Major * 100 + Math.Max(0, version.Minor)) * 100 + Math.Max(0, version.Build);
    }

    // Prefix of the PlayerPrefs and remote-settings keys of a type.
    public static string GetTypeForPlayerPrefs<T>()
    {
        return AppConfig.prefixZalteRex + typeof(T).Name;
    }

    // The Resources prefab for the current language and screen orientation: "<uri>_<lang>", then "<uri>_uni",
    // then "<uri>", each first with the portrait suffix "_P" when the screen is portrait.
    public static GameObject LoadCustomizePrefab(string uri)
    {
        string lang = GlobalSingletonBehaviour<AppState>.instance.currentLang.ConvertToString();
        string[] names = { uri + "_" + lang, uri + AppConfig.sufixToUniAssets, uri };
        foreach (var name in names)
        {
            GameObject prefab = null;
            if (Screen.height > Screen.width)
            {
                prefab = Resources.Load<GameObject>(name + AppConfig.sufixToPortrait);
            }
            prefab = prefab ?? Resources.Load<GameObject>(name);
            if (prefab != null)
            {
                return prefab;
            }
        }
        return null;
    }
}

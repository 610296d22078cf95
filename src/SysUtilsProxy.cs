// Device queries the app makes through the platform layer: screen size, OS level, TV, disk space, other apps.
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public static class SysUtilsProxy
{
    // Density assumed when the screen does not report its dpi (Android's baseline density).
    const float defaultDpi = 160f;

    // Screen diagonal in inches.
    public static float screenSize
    {
        get
        {
            float dpi = Screen.dpi > 0f ? Screen.dpi : defaultDpi;
            return Mathf.Sqrt((float)Screen.width * Screen.width + (float)Screen.height * Screen.height) / dpi;
        }
    }

    // Android API level from the OS description ("Android OS 8.0.0 / API-26 (...)"); platforms without
    // Android API levels meet the minimum the app asks for.
    public static int apiLevel
    {
        get
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return AppConfig.minApiLevelToPush;
            }
            var m = Regex.Match(SystemInfo.operatingSystem ?? string.Empty, @"API-(\d+)");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }
    }

    public static bool isTV
    {
        get { return Application.platform == RuntimePlatform.tvOS; }
    }

    // Free space in MB on the volume of the app's data folder.
    public static long freeDiskSpace
    {
        get
        {
            var root = Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath));
            return new DriveInfo(root).AvailableFreeSpace / (1024L * 1024L);
        }
    }

    // Only this app is known to be installed: other apps can be asked about on a device only.
    public static bool AppIsInstalled(string appId)
    {
        return !string.IsNullOrEmpty(appId) && appId == BundleInfoBindings.bundleIdentifier;
    }

    // Hands the app's local URI to the system; with exitApp this app quits after handing over.
    public static void OpenApp(string uri, bool exitApp)
    {
        Application.OpenURL(uri);
        if (exitApp)
        {
            Application.Quit();
        }
    }
}

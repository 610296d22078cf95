// Key names of the local prefs store (MgLocalPrefs) that several classes share.
public static class ConstPrefs
{
    public const string firstRunApp = MgLocalPrefs.Key.firstRunApp;
    public const string currentLang = "currentLang";
}

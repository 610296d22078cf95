/// <summary>
/// Keeps every shared setting as a `const` or a static field in one static class, so callers read
/// them by name and never create an instance. Because C# copies `const` values into each caller
/// when it compiles, a changed value reaches other assemblies only after they are rebuilt.
/// </summary>
public static class AppConfig
{
    public const string prefixZalteRex = "rennovia_";
    /// <summary>
    /// The anchors require the whole string to be digits and dots. For example, "1.2.3" matches but
    /// "1.2-beta" does not, and the single capture group holds the full match.
    /// </summary>
    public const string bundleVersionPattern = "^([\\d\\.]+)$";
    public const string defaultProductName = "dummy";

    public const string prefixCustomUrlApp = "id";
    public const string dlcPrefixServiceUri = "http://dlc.example/services";
    public const string defaultCompanyName = "Sample Studio Ltd.";
    public const string defaultPrefixBundleId = "com.example";
    public const string defaultUrlHome = "http://home.example";
    public const string defaultSuffixContentUri = "http://dlc.example/content";
    public const string emailFeedback = "feedback@mail.example";
    /// <summary>
    /// The text ends in a query parameter name, so appending an identifier completes the parameter
    /// value.
    /// </summary>
    public const string prefixAppsDevUri = "https://a.app.qq.com/o/simple.jsp?pkgname=";
    public const string idAppsDevUri = "YOUR_DEVELOPER_ID";

    public const string nameUIContainer = "UIContainer";

    public const string prefixAutoObject = "_auto_";
    public const string prefixAutoGlobalSingleton = "_autoGlobal_";
    public const string prefixFVTAutoObject = "_fvtAuto_";

    /// <summary>
    /// This is `static readonly` rather than `const` because C# does not allow arrays as constants.
    /// </summary>
    public static readonly string[] propAlphaTextureInShader = new string[] { "_MainTex_Alpha", "_AlphaMap" };

    public const string langToUniAssets = "uni";
    public const string sufixToUniAssets = "_uni";
    public const string sufixToAlphaTexture = "_Alpha";
    public const string sufixToMesh = "_mesh";
    public const string sufixToPortrait = "_P";

    public const float timeWaitQuantium = 0.05F;
    public const float timeWaitFinishing = 0.2F;
    public const float timeWaitUnload = 0.25F;
    public const float timeWaitFrame = 0.12F;
    public const float timeWaitRunServices = 1.0F;
    public const int frameWaitAsync = 3;
    public const int frameWaitAsyncShort = 1;
    public const int fvtFrameWaitAsync = 5;

    public const string imageFileExt = ".png";

    public const int minApiLevelToPush = 16;

    /// <summary>
    /// Like `OVHStorageUrl` and `OVHContainer`, this ends with a slash, so appending a following
    /// segment needs no extra separator.
    /// </summary>
    public const string azureBlobUrl = "https://storage.example/";
    public const string azureStorageAccount = "YOUR_AZURE_STORAGE_ACCOUNT";
    public const string azureKey = "YOUR_AZURE_STORAGE_KEY";
    public const string OVHStorageUrl = "https://storage.de1.cloud.ovh.net/v1/";
    public const string OVHContainer = "U4D/";
    public const string OVHStorageAccountPrivoRia = "YOUR_OVH_STORAGE_ACCOUNT_1";
    public const string OVHStorageAccountBeldero = "YOUR_OVH_STORAGE_ACCOUNT_2";
    public const string AppConfigContainer = "app-config";
    public const string AppCommunicationContainer = "app-communication";
    public const string AppFilesContainer = "app-files";
    public const string BuildModeContainer = "release";
}

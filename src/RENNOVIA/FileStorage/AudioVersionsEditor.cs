/*
 * Provides one shared settings asset that holds the audio version config and can be edited in the
 * inspector through FullInspector. On first access the instance is loaded with
 * MgUnityHelper.CreateFromResources, using the "Settings/" sub-path, the platform-specific asset
 * name and the ".asset" extension. If that call throws, a new in-memory instance is created
 * instead. GetVersionConfig reads the config from whichever instance was made.
 */
using UnityEngine;
using FullInspector;

namespace RENNOVIA.FileStorage {

public class AudioVersionsEditor : BaseScriptableObject<FullInspector.FullSerializerSerializer> {

    static AudioVersionsEditor _instance;
    public static AudioVersionsEditor instance {
        get {
            if (_instance == null)
            {
                try
                {
                    _instance = MgUnityHelper.CreateFromResources<AudioVersionsEditor>(subPath, assetFullName, ".asset");
                }
                catch
                {
                    // The fallback instance exists only in memory and is cached like a loaded one,
                    // so loading is not retried on later accesses.
                    _instance = ScriptableObject.CreateInstance<AudioVersionsEditor>();
                }

                
            }
            return _instance;
        }
    }
    
    bool isError { get { return !string.IsNullOrEmpty(ErrorMessage); } }

    [InspectorDivider]
    [ShowInInspector]
    [InspectorOrder(100)]
    [InspectorName(" ")]
    [SerializeField]
    [InspectorComment("\nMake shure than you saved copy to json file.\n")]
    public AudioVersions_r1 audioVersions;

    public static AudioVersions_r1 GetVersionConfig {
        get {
            return instance.audioVersions;
        }
    }


    /// <summary>
    /// The message is shown in the inspector but never serialized, so it starts empty after each
    /// load; isError reads it.
    /// </summary>
    [NotSerialized]
    [ShowInInspector]
    [InspectorOrder(1)]
    public string ErrorMessage = string.Empty;

    const string appConfigFolderPath = "Assets/AppConfig/";
    const string assetName = "AudioBundleSettings";
    const string subPath = "Settings/";

    public static string assetFullName {
        get {
            // The name comes from PrjSettings for the active platform, so each platform can load a
            // different asset.
            return PrjSettings.GetAssetNameToActivePlatform(assetName);
        }
    }
}

}

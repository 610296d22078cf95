/*
 * Loads a ScriptableObject from Resources by folder plus asset name, falling back to a new empty
 * instance. It also converts the running platform to MageAppPlatform once and caches the result.
 */
using UnityEngine;

using mage;

public static class MgUnityHelper {
	public static T CreateFromResources<T>(string relativePath, string assetName, string assetExtension = ".asset") where T : ScriptableObject {
		T instance = Resources.Load(relativePath + assetName) as T;
		if (instance == null)
			instance = ScriptableObject.CreateInstance<T>();
		return instance;
	}

	#region Environment
	public static MageAppPlatform platform {
		get { 
			if (!_runtimePlatform.HasValue)
				_runtimePlatform = Application.platform.ToMageAppPlatform(); 
			return _runtimePlatform.Value; 
		}
	}
	private static MageAppPlatform? 	_runtimePlatform;
	#endregion
} // public static class MgUnityHelper

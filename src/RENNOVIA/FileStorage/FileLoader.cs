/*
 * A static entry point for remote file loading. Each public method logs its call with the chosen
 * LoadSet and path, picks a storage service through GetStorageService, and passes the callback and
 * arguments unchanged to that service's method of the same kind. Results arrive only through the
 * callback, so no method here returns loaded data. GetAssetBundleRequest is the one method that
 * returns something: the built request. The GetAssetBundle overloads differ only in the cache
 * details they pass on: nothing, a CRC, a version plus a CRC, a Hash128 plus a CRC, or a
 * CachedAssetBundle plus a CRC.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using RESTClient;

namespace RENNOVIA.FileStorage {
	public class FileLoader {
        private static AppState _appState;

        /// <summary>
        /// CrossBundleLoader uses CROSS_PROMO for its promotion bundles.
        /// </summary>
        public enum LoadSet {
            Default = 0,
            SHELL = 1,
            AUDIO_LOADER = 5,
            CROSS_PROMO = 6,
        }

        /// <summary>
        /// The switch has a default arm, so it returns a service for every input. Default, and any
        /// integer cast to LoadSet that matches no member, both go to Client.StorageService.
        /// </summary>
        private static StorageServiceBase GetStorageService(LoadSet loadSet){
            switch (loadSet) {
                case LoadSet.AUDIO_LOADER:
                    return Client.StorageServiceForAudioLoader;
                case LoadSet.CROSS_PROMO:
                    return Client.StorageServiceForCrossPromo;
                case LoadSet.SHELL:
                    return Client.StorageServiceForShell;
                default:
                    return Client.StorageService;
            }
        }

        /// <summary>
        /// Reads AppState.instance on first access and caches it; while the cached field is still
        /// null, each read asks for the instance again.
        /// </summary>
        private static AppState appState{
            get{ 
                if(_appState==null){
                _appState = AppState.instance;
                }
                return _appState;
            }
        }

        public static void GetTextBlob(LoadSet loadSet, System.Action<RestResponse> callback, string resourcePath)
        {
            Debug.Log("FileLoader:", "GetTextBlob() ", "LoadSet: ", loadSet.ToString(),"; Path: ",resourcePath);
            // GetStorageService runs on every request, so the service is fetched from Client each
            // time and never stored here.
            FileLoader.GetStorageService(loadSet).GetTextBlob(callback, resourcePath);
        }

        public static void GetJsonBlob<T>(LoadSet loadSet, System.Action<IRestResponse<T>> callback, string resourcePath)
        {
            Debug.Log("FileLoader:", "GetJsonBlob<T>() ", "LoadSet: ", loadSet.ToString(), "; Path: ", resourcePath);
            // T is only passed through; turning the response into a T happens in the storage
            // service.
            FileLoader.GetStorageService(loadSet).GetJsonBlob<T>(callback, resourcePath);
        }

        public static void GetJsonArrayBlob<T>(LoadSet loadSet, System.Action<IRestResponse<T[]>> callback, string resourcePath)
        {
            Debug.Log("FileLoader:", "GetJsonArrayBlob<T>() ", "LoadSet: ", loadSet.ToString(), "; Path: ", resourcePath);
            // Works like GetJsonBlob, but the callback receives T[] for a JSON array.
            FileLoader.GetStorageService(loadSet).GetJsonArrayBlob<T>(callback, resourcePath);
        }

        public static void GetXmlBlob<T>(LoadSet loadSet, System.Action<IRestResponse<T>> callback, string resourcePath)
        {
            Debug.Log("FileLoader:", "GetXmlBlob<T>() ", "LoadSet: ", loadSet.ToString(), "; Path: ", resourcePath);
            FileLoader.GetStorageService(loadSet).GetXmlBlob<T>(callback, resourcePath);
        }

        public static void GetImageBlob(LoadSet loadSet, System.Action<IRestResponse<Texture>> callback, string resourcePath)
        {
            Debug.Log("FileLoader:", "GetImageBlob() ", "LoadSet: ", loadSet.ToString(), "; Path: ", resourcePath);
            FileLoader.GetStorageService(loadSet).GetImageBlob(callback, resourcePath);
        }

        public static void GetAudioBlob(LoadSet loadSet, System.Action<IRestResponse<AudioClip>> callback, string resourcePath)
        {
            Debug.Log("FileLoader:", "GetAudioBlob() ", "LoadSet: ", loadSet.ToString(),"; Path: ",resourcePath);
            FileLoader.GetStorageService(loadSet).GetAudioBlob(callback, resourcePath);
        }

        public static void GetAssetBundle(LoadSet loadSet, System.Action<IRestResponse<AssetBundle>> callback, string resourcePath)
        {
            Debug.Log("FileLoader:", "GetAssetBundle() ", "LoadSet: ", loadSet.ToString(), "; Path: ", resourcePath);
            FileLoader.GetStorageService(loadSet).GetAssetBundle(callback, resourcePath);
        }

        public static void GetAssetBundle(LoadSet loadSet, System.Action<IRestResponse<AssetBundle>> callback, string resourcePath, uint crc)
        {
            Debug.Log("FileLoader:", "GetAssetBundle() ", "LoadSet: ", loadSet.ToString(), "; Path: ", resourcePath, "; CRC: ", crc.ToString());
            // The crc is passed on as given; this overload sends no version and no hash.
            FileLoader.GetStorageService(loadSet).GetAssetBundle(callback, resourcePath, crc);
        }

        public static void GetAssetBundle(LoadSet loadSet, System.Action<IRestResponse<AssetBundle>> callback, string resourcePath, uint version, uint crc)
        {
            Debug.Log("FileLoader:", "GetAssetBundle() ", "LoadSet: ", loadSet.ToString(), "; Path: ", resourcePath, "; Version: ", version.ToString(), "; CRC: ", crc.ToString());
            FileLoader.GetStorageService(loadSet).GetAssetBundle(callback, resourcePath, version, crc);
        }
        //данный вызов отправляет запрос на бэк по перечисленным путям и тот передает в ответ
        public static void GetAssetBundle(LoadSet loadSet, System.Action<IRestResponse<AssetBundle>> callback, string resourcePath, Hash128 hash, uint crc)
        {
            Debug.Log("FileLoader:", "GetAssetBundle() ", "LoadSet: ", loadSet.ToString(), "; Path: ", resourcePath, "; Hash: ", hash.ToString(), "; CRC: ", crc.ToString());
            // CrossBundleLoader calls this overload with a fixed Hash128 and a CRC of 0.
            FileLoader.GetStorageService(loadSet).GetAssetBundle(callback, resourcePath, hash, crc);
        }
        // создает сообщение для бэка, по перечисленным путям первым, использовать для будущего запроса
        public static RestRequest GetAssetBundleRequest(LoadSet loadSet, string resourcePath, Hash128 hash, uint crc)
        {
            Debug.Log("FileLoader:", "GetAssetBundle() ", "LoadSet: ", loadSet.ToString(), "; Path: ", resourcePath, "; Hash: ", hash.ToString(), "; CRC: ", crc.ToString());
            // There is no callback here: the request the service builds comes back to the caller,
            // who decides when to send it.
            return FileLoader.GetStorageService(loadSet).GetAssetBundleRequest( resourcePath, hash, crc);
        }

        public static void GetAssetBundle(LoadSet loadSet, System.Action<IRestResponse<AssetBundle>> callback, string resourcePath, CachedAssetBundle cachedAssetBundle, uint crc)
        {
            // cachedAssetBundle.ToString() runs for the log line before the call is passed on.
            Debug.Log("FileLoader:", "GetAssetBundle() ", "LoadSet: ", loadSet.ToString(), "; Path: ", resourcePath, "; CachedAssetBundle: ", cachedAssetBundle.ToString(), "; CRC: ", crc.ToString());
            FileLoader.GetStorageService(loadSet).GetAssetBundle(callback, resourcePath, cachedAssetBundle, crc);
        }

        /// <summary>
        /// resourcePath is optional, defaults to an empty string, and is passed through unchanged.
        /// </summary>
        public static void GetBlob(LoadSet loadSet, System.Action<IRestResponse<byte[]>> callback, string resourcePath = "")
        {
            Debug.Log("FileLoader:", "GetBlob() ", "LoadSet: ", loadSet.ToString(), "; Path: ", resourcePath);
            FileLoader.GetStorageService(loadSet).GetBlob(callback, resourcePath);
        }
    }
}

/*
 * Abstract contract for a remote blob store. It covers reads of text, JSON objects and arrays,
 * XML, images, audio, asset bundles and raw bytes, plus uploads and deletes. Every operation
 * reports through a callback that receives a RestResponse; for reads, that response is typed with
 * the decoded data. resourcePath locates the item on the server.
 */
using System;
using RESTClient;
using UnityEngine;

namespace RENNOVIA.FileStorage
{
    public abstract class StorageServiceBase
    {
        public abstract void GetTextBlob(Action<RestResponse> callback, string resourcePath = "");

        public abstract void GetJsonBlob<T>(Action<IRestResponse<T>> callback, string resourcePath = "");

        public abstract void GetJsonArrayBlob<T>(Action<IRestResponse<T[]>> callback, string resourcePath = "");

        public abstract void GetXmlBlob<T>(Action<IRestResponse<T>> callback, string resourcePath = "");

        public abstract void GetImageBlob(Action<IRestResponse<Texture>> callback, string resourcePath = "");

        public abstract void GetAudioBlob(Action<IRestResponse<AudioClip>> callback, string resourcePath = "");

        /// <summary>
        /// The AssetBundle overloads add the checks Unity's bundle downloads accept: a CRC alone,
        /// or a version number, Hash128 or CachedAssetBundle together with a CRC.
        /// </summary>
        public abstract void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath = "");

        public abstract void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, uint crc);

        public abstract void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, uint version, uint crc);

        public abstract void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, Hash128 hash, uint crc);

        public abstract void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, CachedAssetBundle cachedAssetBundle, uint crc);

        public abstract void GetBlob(Action<IRestResponse<byte[]>> callback, string resourcePath = "");

        /// <summary>
        /// Unlike the other methods, this returns an unsent request instead of taking a callback;
        /// DownloadingProgress accepts such a request and sends it itself.
        /// </summary>
        public abstract RestRequest GetAssetBundleRequest(string resourcePath, Hash128 hash, uint crc);

        public abstract void PutTextBlob(Action<RestResponse> callback, string text, string resourcePath, string filename, string contentType = "text/plain; charset=UTF-8");

        public abstract void PutImageBlob(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType = "image/png");

        public abstract void PutAudioBlob(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType = "audio/wav");

        public abstract void PutAssetBundle(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType = "application/octet-stream");

        /// <summary>
        /// The typed Put methods above carry default content types. This general form requires one
        /// and lets the HTTP method be chosen, PUT by default.
        /// </summary>
        public abstract void PutBlob(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType, Method method = Method.PUT);

        public abstract void DeleteBlob(Action<RestResponse> callback, string resourcePath, string filename);
    }
}

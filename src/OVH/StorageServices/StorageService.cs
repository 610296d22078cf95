/*
 * Implements blob storage over authorized web requests. Each read method has Auth build a
 * StorageRequest for the client and path, then sends it. When the send operation completes, the
 * handler turns the response into one of these for the callback: text, parsed JSON or XML, a
 * texture, a WAV audio clip, an asset bundle or raw bytes. Every upload funnels through PutBlob,
 * which sets content and disposition headers before sending, and DeleteBlob issues a DELETE. Only
 * the asset bundle and raw byte reads normalize the path through CheckPath first; the other reads
 * pass resourcePath to Auth exactly as given.
 */
namespace OVH.StorageServices
{
    using RENNOVIA.FileStorage;
    using RESTClient;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using UnityEngine;
    using Debug = UnityEngine.Debug;
    using UnityEngine.Networking;

    public class StorageService : StorageServiceBase
    {
        /// <summary>
        /// Client handed to every Auth call; set once in the constructor and never replaced.
        /// </summary>
        private StorageServiceClient client;

        public StorageService(StorageServiceClient client)
        {
            this.client = client;
        }

        public override void GetTextBlob(Action<RestResponse> callback, string resourcePath = "")
        {
            // Declared before assignment so the completion delegate captures the same request
            // object it must read the response from.
            StorageRequest request = null;

            request = Auth.GetAuthorizedStorageRequest(this.client, resourcePath, null, null, 0);
            // The handler ignores the operation argument and reads the result from the captured
            // request.
            request.Send().completed += delegate (AsyncOperation x) {
                request.GetText(callback, true);
            };
        }

        public override void GetJsonBlob<T>(Action<IRestResponse<T>> callback, string resourcePath = "")
        {
            StorageRequest request = null;
            request = Auth.GetAuthorizedStorageRequest(this.client, resourcePath, null, null, 0);
            request.Send().completed += delegate (AsyncOperation x) {
                request.ParseJson<T>(callback);
            };
        }

        public override void GetJsonArrayBlob<T>(Action<IRestResponse<T[]>> callback, string resourcePath = "")
        {
            StorageRequest request = null;

            request = Auth.GetAuthorizedStorageRequest(this.client, resourcePath, null, null, 0);
            request.Send().completed += delegate (AsyncOperation x) {
                request.ParseJsonArray<T>(callback);
            };
        }

        public override void GetXmlBlob<T>(Action<IRestResponse<T>> callback, string resourcePath = "")
        {
            StorageRequest request = null;

            request = Auth.GetAuthorizedStorageRequest(this.client, resourcePath, null, null, 0);
            request.Send().completed += delegate (AsyncOperation x) {
                request.ParseXML<T>(callback);
            };
        }

        public override void GetImageBlob(Action<IRestResponse<Texture>> callback, string resourcePath = "")
        {
            StorageRequest request = null;

            request = Auth.GetAuthorizedStorageRequestTexture(this.client, resourcePath, null, null, 0);
            request.Send().completed += delegate (AsyncOperation x) {
                request.GetTexture(callback);
            };
        }

        public override void GetAudioBlob(Action<IRestResponse<AudioClip>> callback, string resourcePath = "")
        {
            StorageRequest request = null;

            // The audio type is fixed to WAV here, whatever the stored file actually is.
            request = Auth.GetAuthorizedStorageRequestAudioClip(this.client, resourcePath, null, null, 0, AudioType.WAV);
            request.Send().completed += delegate (AsyncOperation x) {
                request.GetAudioClip(callback);
            };
        }

        public override void GetAssetBundle(Action<IRestResponse<UnityEngine.AssetBundle>> callback, string resourcePath = "")
        {
            StorageRequest request = null;

            // Normalizes slashes first; a null or empty path is logged as an error and continues
            // as an empty string.
            resourcePath = this.CheckPath(resourcePath);
            request = Auth.GetAuthorizedStorageRequestAssetBundle(this.client, resourcePath, null, null, 0);
            request.Send().completed += delegate (AsyncOperation x) {
                request.GetAssetBundle(callback);
            };
        }

        /// <summary>
        /// The overloads below differ only in what they pass on with the path: a CRC alone, or a
        /// version, a Hash128 or a CachedAssetBundle together with the CRC. Each value goes to the
        /// request builder unchanged.
        /// </summary>
        public override void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, uint crc)
        {
            StorageRequest request = null;

            resourcePath = this.CheckPath(resourcePath);
            request = Auth.GetAuthorizedStorageRequestAssetBundle(this.client, resourcePath, crc, null, null, 0);
            request.Send().completed += delegate (AsyncOperation x) {
                request.GetAssetBundle(callback);
            };
        }

        public override void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, uint version, uint crc)
        {
            StorageRequest request = null;

            resourcePath = this.CheckPath(resourcePath);
            request = Auth.GetAuthorizedStorageRequestAssetBundle(this.client, resourcePath, version, crc, null, null, 0);
            request.Send().completed += delegate (AsyncOperation x) {
                request.GetAssetBundle(callback);
            };
        }

        public override void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, Hash128 hash, uint crc)
        {
            StorageRequest request = null;

            resourcePath = this.CheckPath(resourcePath);
            request = Auth.GetAuthorizedStorageRequestAssetBundle(this.client, resourcePath, hash, crc, null, null, 0);
            request.Send().completed += delegate (AsyncOperation x) {
                request.GetAssetBundle(callback);
            };
        }

        public override void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, CachedAssetBundle cachedAssetBundle, uint crc)
        {
            StorageRequest request = null;

            resourcePath = this.CheckPath(resourcePath);
            request = Auth.GetAuthorizedStorageRequestAssetBundle(this.client, resourcePath, cachedAssetBundle, crc, null, null, 0);
            request.Send().completed += delegate (AsyncOperation x) {
                request.GetAssetBundle(callback);
            };
        }

        public override void GetBlob(Action<IRestResponse<byte[]>> callback, string resourcePath = "")
        {
            StorageRequest request = null;

            resourcePath = this.CheckPath(resourcePath);
            request = Auth.GetAuthorizedStorageRequest(this.client, resourcePath, null, null, 0);
            request.Send().completed += delegate (AsyncOperation x) {
                request.GetBytes(callback);
            };
        }

        /// <summary>
        /// Returns the authorized request without sending it, so the caller must send it and read
        /// the bundle itself.
        /// </summary>
        public override RestRequest GetAssetBundleRequest(string resourcePath, Hash128 hash, uint crc)
        {
            resourcePath = this.CheckPath(resourcePath);
            return Auth.GetAuthorizedStorageRequestAssetBundle(this.client, resourcePath, hash, crc, null, null, 0);
        }

        public override void PutTextBlob(Action<RestResponse> callback, string text, string resourcePath, string filename, string contentType = "text/plain; charset=UTF-8")
        {
            // Text is encoded as UTF-8 to match the charset named in the default contentType.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            this.PutBlob(callback, bytes, resourcePath, filename, contentType, Method.PUT);
        }

        public override void PutImageBlob(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType = "image/png")
        {
            this.PutBlob(callback, bytes, resourcePath, filename, contentType, Method.PUT);
        }

        public override void PutAudioBlob(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType = "audio/wav")
        {
            this.PutBlob(callback, bytes, resourcePath, filename, contentType, Method.PUT);
        }

        public override void PutAssetBundle(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType = "application/octet-stream")
        {
            this.PutBlob(callback, bytes, resourcePath, filename, contentType, Method.PUT);
        }

        /// <summary>
        /// bytes and resourcePath must not be null, since their Length is read directly. The byte
        /// count is the content length passed to the request builder.
        /// </summary>
        public override void PutBlob(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType, Method method = Method.PUT)
        {
            StorageRequest request = null;
            int contentLength = 0;
            Dictionary<string, string> headers = null;

            contentLength = bytes.Length;
            headers = new Dictionary<string, string>();
            // Only the last segment of filename is kept, in both the header and the upload path.
            // For example, "docs/notes.txt" becomes "notes.txt".
            string str = System.IO.Path.GetFileName(filename);
            headers.Add("Content-Type", contentType);
            // Asks for the stored blob to be served as an attachment under the file's name, and
            // marks it as a block blob.
            headers.Add("x-ms-blob-content-disposition", string.Format("attachment; filename=\"{0}\"", str));
            headers.Add("x-ms-blob-type", "BlockBlob");

            // Example: resourcePath "users/42" and filename "a.png" give "users/42/a.png"; an
            // empty resourcePath gives just "a.png".
            string path = (resourcePath.Length <= 0) ? str : (resourcePath + "/" + str);

            request = Auth.CreateAuthorizedStorageRequest(this.client, method, path, null, headers, contentLength);
            // The body is attached before Send so it goes out with the request.
            request.AddBody(bytes, contentType);
            request.Send().completed += delegate (AsyncOperation x) {
                request.Result(callback);
            };
        }

        public override void DeleteBlob(Action<RestResponse> callback, string resourcePath, string filename)
        {
            // Unlike PutBlob, filename is used as given and the joined path is not normalized.
            string path = (resourcePath.Length <= 0) ? filename : (resourcePath + "/" + filename);
            StorageRequest request = Auth.CreateAuthorizedStorageRequest(this.client, Method.DELETE, path, null, null, 0);
            request.Send().completed += delegate (AsyncOperation x) {
                request.Result(callback);
            };
        }

        /// <summary>
        /// Collapses repeated slashes and strips one leading and one trailing slash. Example:
        /// "/bundles//ui/" becomes "/bundles/ui/", then "bundles/ui/", then "bundles/ui".
        /// </summary>
        private string CheckPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogError("BlobService: error in path. it is empty.");
                return string.Empty;
            }
            // The triple replacement runs first; "a////b" becomes "a//b" and then "a/b" after the
            // double replacement.
            path = path.Replace("///", "/");
            path = path.Replace("//", "/");
            if (path[0] == '/')
            {
                path = path.Remove(0, 1);
            }
            if (path.Length > 0 && path[path.Length - 1] == '/')
            {
                path = path.Remove(path.Length - 1, 1);
            }
            return path;
        }
    }
}

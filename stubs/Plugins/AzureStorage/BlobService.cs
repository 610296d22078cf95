// Replacement for the Azure Storage Services client: StorageServiceClient, BlobService and BlobProperties (the rest is in src/Azure).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using RENNOVIA.FileStorage;
using RESTClient;
using UnityEngine;
using UnityEngine.Networking;

namespace Azure.StorageServices
{
    // An account's blob endpoint, https://<account>.blob.core.windows.net/, and its Shared Key.
    public sealed class StorageServiceClient : RestClient
    {
        internal readonly string account;
        internal readonly byte[] key;
        internal readonly string version;

        StorageServiceClient(string account, byte[] key, string version) : base("https://" + account + ".blob.core.windows.net/")
        {
            this.account = account;
            this.key = key;
            this.version = version;
        }

        // A key that is not Base64 (such as a placeholder) leaves the requests unsigned.
        public static StorageServiceClient Create(string account, string key, string version = "2017-04-17")
        {
            byte[] bytes = null;
            try
            {
                bytes = Convert.FromBase64String(key ?? "");
            }
            catch (FormatException)
            {
                UnityEngine.Debug.LogWarning("Azure storage: the access key of account " + account + " is not Base64; requests go unsigned.");
            }
            return new StorageServiceClient(account, bytes != null && bytes.Length > 0 ? bytes : null, version);
        }

        public BlobService GetBlobService()
        {
            return new BlobService(this);
        }
    }

    // Blobs at <endpoint><container>/<blob> (resourcePath holds both): GET to read, PUT to write a block blob, DELETE.
    // Each request carries x-ms-date, x-ms-version and "Authorization: SharedKey <account>:<HMAC-SHA256 signature>".
    public sealed class BlobService : StorageServiceBase
    {
        readonly StorageServiceClient client;

        public BlobService(StorageServiceClient client)
        {
            this.client = client;
        }

        public override void GetTextBlob(Action<RestResponse> callback, string resourcePath = "")
        {
            var r = Create(Method.GET, resourcePath, null);
            r.Send().completed += x => r.GetText(callback);
        }

        public override void GetJsonBlob<T>(Action<IRestResponse<T>> callback, string resourcePath = "")
        {
            var r = Create(Method.GET, resourcePath, null);
            r.Send().completed += x => r.ParseJson(callback);
        }

        public override void GetJsonArrayBlob<T>(Action<IRestResponse<T[]>> callback, string resourcePath = "")
        {
            var r = Create(Method.GET, resourcePath, null);
            r.Send().completed += x => r.ParseJsonArray(callback);
        }

        public override void GetXmlBlob<T>(Action<IRestResponse<T>> callback, string resourcePath = "")
        {
            var r = Create(Method.GET, resourcePath, null);
            r.Send().completed += x => r.ParseXML(callback);
        }

        public override void GetImageBlob(Action<IRestResponse<Texture>> callback, string resourcePath = "")
        {
            var r = Create(Method.GET, resourcePath, UnityWebRequestTexture.GetTexture);
            r.Send().completed += x => r.GetTexture(callback);
        }

        public override void GetAudioBlob(Action<IRestResponse<AudioClip>> callback, string resourcePath = "")
        {
            var r = Create(Method.GET, resourcePath, url => UnityWebRequestMultimedia.GetAudioClip(url, AudioType.WAV));
            r.Send().completed += x => r.GetAudioClip(callback);
        }

        public override void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath = "")
        {
            SendBundle(callback, Create(Method.GET, resourcePath, url => UnityWebRequestAssetBundle.GetAssetBundle(url)));
        }

        public override void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, uint crc)
        {
            SendBundle(callback, Create(Method.GET, resourcePath, url => UnityWebRequestAssetBundle.GetAssetBundle(url, crc)));
        }

        public override void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, uint version, uint crc)
        {
            SendBundle(callback, Create(Method.GET, resourcePath, url => UnityWebRequestAssetBundle.GetAssetBundle(url, version, crc)));
        }

        public override void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, Hash128 hash, uint crc)
        {
            SendBundle(callback, GetAssetBundleRequest(resourcePath, hash, crc));
        }

        public override void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback, string resourcePath, CachedAssetBundle cachedAssetBundle, uint crc)
        {
            SendBundle(callback, Create(Method.GET, resourcePath, url => UnityWebRequestAssetBundle.GetAssetBundle(url, cachedAssetBundle, crc)));
        }

        public override void GetBlob(Action<IRestResponse<byte[]>> callback, string resourcePath = "")
        {
            var r = Create(Method.GET, resourcePath, null);
            r.Send().completed += x => r.GetBytes(callback);
        }

        public override RestRequest GetAssetBundleRequest(string resourcePath, Hash128 hash, uint crc)
        {
            return Create(Method.GET, resourcePath, url => UnityWebRequestAssetBundle.GetAssetBundle(url, hash, crc));
        }

        public override void PutTextBlob(Action<RestResponse> callback, string text, string resourcePath, string filename, string contentType = "text/plain; charset=UTF-8")
        {
            PutBlob(callback, Encoding.UTF8.GetBytes(text), resourcePath, filename, contentType);
        }

        public override void PutImageBlob(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType = "image/png")
        {
            PutBlob(callback, bytes, resourcePath, filename, contentType);
        }

        public override void PutAudioBlob(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType = "audio/wav")
        {
            PutBlob(callback, bytes, resourcePath, filename, contentType);
        }

        public override void PutAssetBundle(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType = "application/octet-stream")
        {
            PutBlob(callback, bytes, resourcePath, filename, contentType);
        }

        public override void PutBlob(Action<RestResponse> callback, byte[] bytes, string resourcePath, string filename, string contentType, Method method = Method.PUT)
        {
            var name = Path.GetFileName(filename);
            var headers = new Dictionary<string, string>
            {
                { "x-ms-blob-type", "BlockBlob" },
                { "x-ms-blob-content-disposition", "attachment; filename=\"" + name + "\"" },
            };
            var r = Create(method, Join(resourcePath, name), null, headers, contentType, bytes.Length);
            r.AddBody(bytes, contentType);
            r.Send().completed += x => r.Result(callback);
        }

        public override void DeleteBlob(Action<RestResponse> callback, string resourcePath, string filename)
        {
            var r = Create(Method.DELETE, Join(resourcePath, filename), null);
            r.Send().completed += x => r.Result(callback);
        }

        static void SendBundle(Action<IRestResponse<AssetBundle>> callback, RestRequest r)
        {
            r.Send().completed += x => r.GetAssetBundle(callback);
        }

        static string Join(string resourcePath, string name)
        {
            return string.IsNullOrEmpty(resourcePath) ? name : resourcePath.TrimEnd('/') + "/" + name;
        }

        // An unsent, signed request for the blob; webRequest builds a typed UnityWebRequest for the URL (null: a plain one).
        RestRequest Create(Method method, string resourcePath, Func<string, UnityWebRequest> webRequest, Dictionary<string, string> headers = null, string contentType = "", int contentLength = 0)
        {
            var path = (resourcePath ?? "").TrimStart('/');
            var url = UrlHelper.BuildQuery(client.Url, "", path);
            var request = webRequest == null ? new RestRequest(url, method) : new RestRequest(webRequest(url));
            var all = new Dictionary<string, string>(headers ?? new Dictionary<string, string>())
            {
                ["x-ms-date"] = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture),
                ["x-ms-version"] = client.version,
            };
            if (client.key != null)
            {
                all["Authorization"] = "SharedKey " + client.account + ":" + SignatureHelper.Sign(client.key, StringToSign(method, path, all, contentType, contentLength));
            }
            request.AddHeaders(all);
            return request;
        }

        // The Shared Key string to sign (storage service version 2015-02-21 and later).
        string StringToSign(Method method, string path, Dictionary<string, string> headers, string contentType, int contentLength)
        {
            var sb = new StringBuilder();
            sb.Append(method).Append("\n\n\n");
            sb.Append(contentLength > 0 ? contentLength.ToString(CultureInfo.InvariantCulture) : "").Append("\n\n");
            sb.Append(contentType ?? "").Append("\n\n\n\n\n\n\n");
            foreach (var h in headers.Where(h => h.Key.StartsWith("x-ms-", StringComparison.OrdinalIgnoreCase)).OrderBy(h => h.Key.ToLowerInvariant(), StringComparer.Ordinal))
            {
                sb.Append(h.Key.ToLowerInvariant()).Append(':').Append(h.Value.Trim()).Append('\n');
            }
            sb.Append('/').Append(client.account).Append('/').Append(path);
            return sb.ToString();
        }
    }

    // The properties of a listed blob, as the blob listing's XML gives them.
    [Serializable]
    public class BlobProperties
    {
        [XmlElement("Last-Modified")]
        public string LastModified;
        public string Etag;
        [XmlElement("Content-Length")]
        public long ContentLength;
        [XmlElement("Content-Type")]
        public string ContentType;
        [XmlElement("Content-Encoding")]
        public string ContentEncoding;
        [XmlElement("Content-MD5")]
        public string ContentMD5;
        public string BlobType;
        public string LeaseStatus;
        public string LeaseState;
    }
}

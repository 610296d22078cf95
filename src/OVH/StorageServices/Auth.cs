/*
 * Builds the unsent requests of the storage service: the address is the client's endpoint joined with
 * the resource path and query, the request kind (text, texture, audio clip, asset bundle) picks the
 * engine request, the given headers are set, and the client authorizes the request (a public container
 * needs nothing).
 */
namespace OVH.StorageServices
{
    using RESTClient;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>
    /// Every public method builds an address with Url, wraps or creates a StorageRequest and passes
    /// it through Authorize; the request kind only changes which UnityWebRequest factory makes the
    /// download.
    /// </summary>
    public static class Auth
    {
        /// <summary>
        /// Plain GET shortcut for CreateAuthorizedStorageRequest; omitted arguments mean no path,
        /// no query, no extra headers and a content length of 0.
        /// </summary>
        public static StorageRequest GetAuthorizedStorageRequest(StorageServiceClient client, string resourcePath = "", Dictionary<string, string> queryParams = null, Dictionary<string, string> headers = null, int contentLength = 0)
        {
            return CreateAuthorizedStorageRequest(client, Method.GET, resourcePath, queryParams, headers, contentLength);
        }

        public static StorageRequest CreateAuthorizedStorageRequest(StorageServiceClient client, Method method, string resourcePath = "", Dictionary<string, string> queryParams = null, Dictionary<string, string> headers = null, int contentLength = 0)
        {
            // The path and query that built the address are handed again to Authorize with the
            // method, so AuthorizeRequest sees the same request the address names; only this entry
            // point lets a caller choose a method other than GET.
            return Authorize(new StorageRequest(Url(client, resourcePath, queryParams), method), client, method, resourcePath, queryParams, headers, contentLength);
        }

        public static StorageRequest GetAuthorizedStorageRequestTexture(StorageServiceClient client, string resourcePath = "", Dictionary<string, string> queryParams = null, Dictionary<string, string> headers = null, int contentLength = 0)
        {
            // Routed through Get, which fixes the method to GET for authorization; the texture
            // request itself comes from UnityWebRequestTexture.
            return Get(UnityWebRequestTexture.GetTexture(Url(client, resourcePath, queryParams)), client, resourcePath, queryParams, headers, contentLength);
        }

        /// <summary>
        /// Unlike the other entry points this overload has no default arguments, so queryParams,
        /// headers, contentLength and audioType must all be given; audioType tells Unity how to
        /// decode the clip.
        /// </summary>
        public static StorageRequest GetAuthorizedStorageRequestAudioClip(StorageServiceClient client, string resourcePath, Dictionary<string, string> queryParams, Dictionary<string, string> headers, int contentLength, AudioType audioType)
        {
            return Get(UnityWebRequestMultimedia.GetAudioClip(Url(client, resourcePath, queryParams), audioType), client, resourcePath, queryParams, headers, contentLength);
        }

        public static StorageRequest GetAuthorizedStorageRequestAssetBundle(StorageServiceClient client, string resourcePath = "", Dictionary<string, string> queryParams = null, Dictionary<string, string> headers = null, int contentLength = 0)
        {
            return Get(UnityWebRequestAssetBundle.GetAssetBundle(Url(client, resourcePath, queryParams)), client, resourcePath, queryParams, headers, contentLength);
        }

        /// <summary>
        /// The crc is handed to Unity, which checks the downloaded bundle against it; a crc of 0
        /// skips that check.
        /// </summary>
        public static StorageRequest GetAuthorizedStorageRequestAssetBundle(StorageServiceClient client, string resourcePath, uint crc, Dictionary<string, string> queryParams = null, Dictionary<string, string> headers = null, int contentLength = 0)
        {
            return Get(UnityWebRequestAssetBundle.GetAssetBundle(Url(client, resourcePath, queryParams), crc), client, resourcePath, queryParams, headers, contentLength);
        }

        /// <summary>
        /// version and crc go to Unity's caching overload, where a cached bundle with the same
        /// version can be used instead of a new download.
        /// </summary>
        public static StorageRequest GetAuthorizedStorageRequestAssetBundle(StorageServiceClient client, string resourcePath, uint version, uint crc, Dictionary<string, string> queryParams = null, Dictionary<string, string> headers = null, int contentLength = 0)
        {
            return Get(UnityWebRequestAssetBundle.GetAssetBundle(Url(client, resourcePath, queryParams), version, crc), client, resourcePath, queryParams, headers, contentLength);
        }

        public static StorageRequest GetAuthorizedStorageRequestAssetBundle(StorageServiceClient client, string resourcePath, Hash128 hash, uint crc, Dictionary<string, string> queryParams = null, Dictionary<string, string> headers = null, int contentLength = 0)
        {
            return Get(UnityWebRequestAssetBundle.GetAssetBundle(Url(client, resourcePath, queryParams), hash, crc), client, resourcePath, queryParams, headers, contentLength);
        }

        public static StorageRequest GetAuthorizedStorageRequestAssetBundle(StorageServiceClient client, string resourcePath, CachedAssetBundle cachedAssetBundle, uint crc, Dictionary<string, string> queryParams = null, Dictionary<string, string> headers = null, int contentLength = 0)
        {
            return Get(UnityWebRequestAssetBundle.GetAssetBundle(Url(client, resourcePath, queryParams), cachedAssetBundle, crc), client, resourcePath, queryParams, headers, contentLength);
        }

        static string Url(StorageServiceClient client, string resourcePath, Dictionary<string, string> queryParams)
        {
            // A null resourcePath is passed on as an empty string; queryParams is passed on
            // unchanged, null included, and the base is always the client's primary endpoint.
            return UrlHelper.BuildQuery(client.PrimaryEndpoint(), queryParams, resourcePath ?? "");
        }

        static StorageRequest Get(UnityWebRequest webRequest, StorageServiceClient client, string resourcePath, Dictionary<string, string> queryParams, Dictionary<string, string> headers, int contentLength)
        {
            // The request is already built by a Unity factory, so the only thing chosen here is
            // the method recorded for authorization, always GET.
            return Authorize(new StorageRequest(webRequest), client, Method.GET, resourcePath, queryParams, headers, contentLength);
        }

        static StorageRequest Authorize(StorageRequest request, StorageServiceClient client, Method method, string resourcePath, Dictionary<string, string> queryParams, Dictionary<string, string> headers, int contentLength)
        {
            // Headers are set on the request before AuthorizeRequest runs, and the same
            // dictionary, possibly null, also goes to AuthorizeRequest with the method, path,
            // query and content length.
            request.AddHeaders(headers);
            request.AuthorizeRequest(client, method, resourcePath, queryParams, headers, contentLength);
            return request;
        }
    }
}

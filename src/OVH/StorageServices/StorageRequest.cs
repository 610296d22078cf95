/*
 * Storage-specific request type over RestRequest, built either from a URL and HTTP method or
 * around an existing UnityWebRequest; both constructors hand straight to the base class.
 */
namespace OVH.StorageServices
{
    using RESTClient;
    using System.Collections.Generic;
    using UnityEngine.Networking;

    public sealed class StorageRequest : RestRequest
    {
        public StorageRequest(string url, Method method) : base(url, method)
        {
        }

        public StorageRequest(UnityWebRequest request) : base(request)
        {
        }

        /// <summary>
        /// Has an empty body, so calling it leaves the request exactly as it was.
        /// </summary>
        public void AuthorizeRequest(StorageServiceClient client, Method method, string resourcePath = "", Dictionary<string, string> queryParams = null, Dictionary<string, string> headers = null, int contentLength = 0)
        {
        }
    }
}

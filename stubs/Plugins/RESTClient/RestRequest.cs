// Replacement for the RESTClient library's RestRequest: one UnityWebRequest, and its reply turned into a RestResponse.
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;

namespace RESTClient
{
    // The status is the HTTP status (0 when the request never got a reply); a status outside 2xx, or a transport
    // error, makes an error response whose Data is left unset. Every Get/Parse/Result call hands the response to
    // the callback and then disposes the request.
    public class RestRequest : IDisposable
    {
        bool disposed;

        public UnityWebRequest Request { get; private set; }

        public RestRequest(string url, Method method)
        {
            Request = new UnityWebRequest(url, method.ToString());
            Request.downloadHandler = new DownloadHandlerBuffer();
        }

        public RestRequest(UnityWebRequest request)
        {
            Request = request;
        }

        public void AddHeaders(Dictionary<string, string> headers)
        {
            if (headers == null)
            {
                return;
            }
            foreach (var pair in headers)
            {
                Request.SetRequestHeader(pair.Key, pair.Value);
            }
        }

        public void AddBody(byte[] bytes, string contentType)
        {
            Request.uploadHandler = new UploadHandlerRaw(bytes) { contentType = contentType };
            Request.SetRequestHeader("Content-Type", contentType);
        }

        public UnityWebRequestAsyncOperation Send()
        {
            return Request.SendWebRequest();
        }

        // Text reply; with expectedBodyContent an empty body is an error too.
        public void GetText(Action<RestResponse> callback = null, bool expectedBodyContent = true)
        {
            var status = Status();
            var text = Text();
            var error = Error(status);
            if (error == null && expectedBodyContent && string.IsNullOrEmpty(text))
            {
                error = "Response body is empty";
            }
            var response = error == null ? new RestResponse(status, Request.url, text) : new RestResponse(error, status, Request.url, text);
            Finish(callback, response);
        }

        // The outcome of a request whose reply has no content to read (PUT, DELETE).
        public void Result(Action<RestResponse> callback = null)
        {
            GetText(callback, false);
        }

        public void ParseJson<T>(Action<IRestResponse<T>> callback = null)
        {
            Typed(callback, () => JsonUtility.FromJson<T>(Text()), true);
        }

        public void ParseJsonArray<T>(Action<IRestResponse<T[]>> callback = null)
        {
            Typed(callback, () => JsonHelper.FromJsonArray<T>(Text()), true);
        }

        public void ParseXML<T>(Action<IRestResponse<T>> callback = null)
        {
            Typed(callback, () => XmlHelper.FromXml<T>(Text()), true);
        }

        public void GetTexture(Action<IRestResponse<Texture>> callback = null)
        {
            Typed<Texture>(callback, () => Handler<DownloadHandlerTexture>().texture, false);
        }

        public void GetAudioClip(Action<IRestResponse<AudioClip>> callback = null)
        {
            Typed(callback, () => Handler<DownloadHandlerAudioClip>().audioClip, false);
        }

        // The bundle may be null with status 200 (for instance when its CRC does not match).
        public void GetAssetBundle(Action<IRestResponse<AssetBundle>> callback = null)
        {
            Typed(callback, () => Handler<DownloadHandlerAssetBundle>().assetBundle, false);
        }

        public void GetBytes(Action<IRestResponse<byte[]>> callback = null)
        {
            Typed(callback, () => Request.downloadHandler.data, false);
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                Request.Dispose();
            }
        }

        void Typed<T>(Action<IRestResponse<T>> callback, Func<T> read, bool text)
        {
            var status = Status();
            var content = text ? Text() : null;
            var error = Error(status);
            RestResponse<T> response = null;
            if (error == null)
            {
                try
                {
                    response = new RestResponse<T>(status, Request.url, content, read());
                }
                catch (Exception e)
                {
                    error = "Failed to read the reply as " + typeof(T).Name + ": " + e.Message;
                }
            }
            Finish(callback, response ?? new RestResponse<T>(error, status, Request.url, content));
        }

        void Finish<R>(Action<R> callback, R response)
        {
            try
            {
                if (callback != null)
                {
                    callback(response);
                }
            }
            finally
            {
                Dispose();
            }
        }

        H Handler<H>() where H : DownloadHandler
        {
            var handler = Request.downloadHandler as H;
            if (handler == null)
            {
                throw new InvalidOperationException("the request has no " + typeof(H).Name);
            }
            return handler;
        }

        HttpStatusCode Status()
        {
            return (HttpStatusCode)Request.responseCode;
        }

        string Text()
        {
            return Request.downloadHandler == null ? null : Request.downloadHandler.text;
        }

        string Error(HttpStatusCode status)
        {
            if ((int)status >= 200 && (int)status < 300 && string.IsNullOrEmpty(Request.error))
            {
                return null;
            }
            return string.IsNullOrEmpty(Request.error) ? "HTTP " + (int)status + " " + status : Request.error;
        }
    }
}

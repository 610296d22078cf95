// Part of the Unity engine stand-in: replaces WWW (a GET over the UnityWebRequest stand-in, yieldable in coroutines) and ThreadPriority.
using System;
using UnityEngine.Networking;

namespace UnityEngine
{
    public enum ThreadPriority
    {
        Low = 0,
        Normal = 2
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_Request;

        public WWW(string url)
        {
            m_Request = UnityWebRequest.Get(url);
            m_Request.SendWebRequest();
        }

        // Spaces become '+', other reserved bytes of the UTF-8 text %xx.
        public static string EscapeURL(string s)
        {
            return System.Web.HttpUtility.UrlEncode(s);
        }

        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

        public override bool keepWaiting
        {
            get { return !m_Request.isDone; }
        }

        // Null when the download succeeded; "404 Not Found" style for HTTP errors.
        public string error
        {
            get
            {
                if (!m_Request.isDone || m_Request.error == null)
                {
                    return null;
                }
                return m_Request.isHttpError ? m_Request.error.Substring(m_Request.error.IndexOf(' ') + 1) : m_Request.error;
            }
        }

        public int bytesDownloaded
        {
            get { return (int)m_Request.downloadedBytes; }
        }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            var data = m_Request.isDone ? m_Request.downloadHandler.data : null;
            if (data == null || !texture.LoadImage(data))
            {
                Debug.LogError("WWW: the data of " + m_Request.url + " is not an image.");
            }
        }

        public void Dispose()
        {
            m_Request.Dispose();
        }
    }
}

// Part of the Unity engine stand-in: replaces UnityEngine.Networking's download and upload handlers and the UnityWebRequestAssetBundle/Texture/Multimedia factories.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        bool m_Done;

        public bool isDone
        {
            get { return m_Done; }
        }

        public byte[] data
        {
            get { return GetData(); }
        }

        public string text
        {
            get { return GetText(); }
        }

        protected virtual byte[] GetData()
        {
            return m_Data;
        }

        protected virtual string GetText()
        {
            var d = GetData();
            return d == null ? null : Encoding.UTF8.GetString(d);
        }

        // On the main thread when the reply is in; ok is false for network and HTTP errors.
        internal virtual void Receive(UnityWebRequest request, byte[] body, bool ok)
        {
            m_Data = body;
            m_Done = true;
        }

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www)
        {
            return www.downloadHandler == null ? null : www.downloadHandler.text;
        }
    }

    // The texture is decoded with Texture2D.LoadImage; it is null when the data is not an image.
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;

        public DownloadHandlerTexture()
        {
        }

        // Textures are always readable here.
        public DownloadHandlerTexture(bool readable)
        {
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        internal override void Receive(UnityWebRequest request, byte[] body, bool ok)
        {
            base.Receive(request, body, ok);
            if (!ok)
            {
                return;
            }
            var tex = new Texture2D(2, 2);
            if (tex.LoadImage(body))
            {
                m_Texture = tex;
            }
            else
            {
                Object.DestroyNow(tex);
                Debug.LogError("DownloadHandlerTexture: the data of " + request.url + " is not an image.");
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            var h = www.downloadHandler as DownloadHandlerTexture;
            return h == null ? null : h.texture;
        }
    }

    // With a version or hash the bundle is taken from Caching (by the URL's file name) when there, and stored
    // there after a download; a crc other than 0 must match the data's CRC-32.
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string m_Name;
        readonly uint m_Crc;
        readonly Hash128 m_Hash;
        bool m_FromCache;
        AssetBundle m_Bundle;

        public DownloadHandlerAssetBundle(string url, uint crc)
        {
            m_Name = Caching.NameOf(url);
            m_Crc = crc;
        }

        public DownloadHandlerAssetBundle(string url, uint version, uint crc) : this(url, new Hash128(0u, 0u, 0u, version), crc)
        {
        }

        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) : this(url, crc)
        {
            m_Hash = hash;
        }

        public DownloadHandlerAssetBundle(string url, CachedAssetBundle cachedBundle, uint crc) : this(url, cachedBundle.hash, crc)
        {
            m_Name = cachedBundle.name;
        }

        public AssetBundle assetBundle
        {
            get { return m_Bundle; }
        }

        protected override byte[] GetData()
        {
            throw new NotSupportedException("Raw data access is not supported for asset bundles");
        }

        protected override string GetText()
        {
            throw new NotSupportedException("String access is not supported for asset bundles");
        }

        internal byte[] FromCache()
        {
            var data = m_Hash.isValid ? Caching.Read(m_Name, m_Hash) : null;
            m_FromCache = data != null;
            return data;
        }

        internal override void Receive(UnityWebRequest request, byte[] body, bool ok)
        {
            base.Receive(request, body, ok);
            if (!ok)
            {
                return;
            }
            m_Bundle = AssetBundle.Load(body, m_Name, m_Crc);
            if (m_Bundle != null && m_Hash.isValid && !m_FromCache)
            {
                Caching.Write(m_Name, m_Hash, body);
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            var h = www.downloadHandler as DownloadHandlerAssetBundle;
            return h == null ? null : h.assetBundle;
        }
    }

    // WAV data gives a clip with its length; other data gives none.
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string m_Name;
        AudioClip m_Clip;

        /// <summary>
        /// The audioType argument is ignored and only WAV is decoded, while Unity picks the decoder
        /// from audioType (for example MPEG or OGGVORBIS).
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            m_Name = System.IO.Path.GetFileNameWithoutExtension(Caching.NameOf(url));
        }

        public AudioClip audioClip
        {
            get { return m_Clip; }
        }

        internal override void Receive(UnityWebRequest request, byte[] body, bool ok)
        {
            base.Receive(request, body, ok);
            if (ok && (m_Clip = AudioClip.FromWav(body, m_Name)) == null)
            {
                Debug.LogError("DownloadHandlerAudioClip: the data of " + request.url + " is not a WAV file.");
            }
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            var h = www.downloadHandler as DownloadHandlerAudioClip;
            return h == null ? null : h.audioClip;
        }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data
        {
            get { return m_Data; }
        }

        public string contentType { get; set; }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data;
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return GetAssetBundle(uri, 0u);
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri, crc), null);
        }

        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri, version, crc), null);
        }

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri, hash, crc), null);
        }

        public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri, cachedAssetBundle, crc), null);
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null);
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType), null);
        }
    }
}

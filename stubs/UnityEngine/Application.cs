// Part of the Unity engine stand-in: replaces UnityEngine.Application and the RuntimePlatform, SystemLanguage, NetworkReachability enums.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        tvOS = 31
    }

    public enum SystemLanguage
    {
        Belarusian = 3,
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        Turkish = 37,
        Ukrainian = 38,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum ColorSpace
    {
        Uninitialized = -1,
        Gamma = 0,
        Linear = 1
    }

    // The stand-in draws in gamma space.
    public static class QualitySettings
    {
        public static ColorSpace activeColorSpace
        {
            get { return ColorSpace.Gamma; }
        }
    }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string text, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null)
            {
                // The stack trace is always empty here, whereas Unity passes the trace of the
                // logged message.
                handler(text, string.Empty, type);
            }
        }

        internal static RuntimePlatform m_Platform;
        internal static string m_PersistentDataPath;
        internal static string m_DataPath;
        internal static string m_Version;
        internal static string m_Identifier;
        internal static string m_ProductName;
        internal static NetworkReachability m_Reachability;
        internal static bool quitRequested;

        static Application()
        {
            Reset();
        }

        internal static void Reset()
        {
            m_Platform = RuntimePlatform.OSXEditor;
            m_PersistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
            m_DataPath = Path.Combine(AppContext.BaseDirectory, "Data");
            m_Version = "1.0.0";
            m_Identifier = "com.standin.app";
            m_ProductName = "App";
            m_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            targetFrameRate = -1;
            quitRequested = false;
        }

        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside Play
        /// mode.
        /// </summary>
        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return m_Platform == RuntimePlatform.OSXEditor || m_Platform == RuntimePlatform.WindowsEditor; }
        }

        public static RuntimePlatform platform
        {
            get { return m_Platform; }
        }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(m_PersistentDataPath);
                return m_PersistentDataPath;
            }
        }

        public static string dataPath
        {
            get { return m_DataPath; }
        }

        public static string version
        {
            get { return m_Version; }
        }

        public static string identifier
        {
            get { return m_Identifier; }
        }

        public static string productName
        {
            get { return m_ProductName; }
        }

        public static string unityVersion
        {
            get { return "2019.4.40f1"; }
        }

        public static NetworkReachability internetReachability
        {
            get { return m_Reachability; }
        }

        public static int targetFrameRate { get; set; }

        public static void OpenURL(string url)
        {
            // Only records and logs the URL, whereas Unity hands it to the system to open.
            Host.openedUrls.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        // Recorded for the host (Host.QuitRequested); OnApplicationQuit is sent and the prefs are saved.
        public static void Quit()
        {
            if (quitRequested)
            {
                return;
            }
            quitRequested = true;
            Host.SendApplicationQuit();
        }

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            // Always false, and the callback is never called, whereas Unity starts the request and
            // returns true on platforms that support it.
            return false;
        }
    }
}

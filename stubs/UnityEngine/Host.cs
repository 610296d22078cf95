// Part of the Unity engine stand-in: the host API, Unity's own part (scenes, frames, screen, input, folders), for the Player example and the tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<string> openedUrls = new List<string>();
        static readonly List<string> logLines = new List<string>();
        static bool running;

        // Every Debug.Log* line as printed ("[Warning] ...", "[Error] ...", "[Exception] ...").
        public static List<string> Log
        {
            get { return logLines; }
        }

        // Whether log lines also go to standard output.
        public static bool EchoLog { get; set; } = true;

        public static List<string> OpenedUrls
        {
            get { return openedUrls; }
        }

        public static bool QuitRequested
        {
            get { return Application.quitRequested; }
        }

        // The JSON file RemoteSettings reads.
        public static string RemoteSettingsFile { get; set; }

        // The folder Resources.Load reads files from (default: <app folder>/Resources).
        public static string ResourcesRoot
        {
            get { return Resources.Root; }
            set { Resources.Root = value; }
        }

        // How long the splash screen shows after start (0: none).
        public static float SplashSeconds
        {
            get { return Rendering.SplashScreen.seconds; }
            set { Rendering.SplashScreen.seconds = value; }
        }

        public static RuntimePlatform Platform
        {
            get { return Application.m_Platform; }
            set { Application.m_Platform = value; }
        }

        public static NetworkReachability InternetReachability
        {
            get { return Application.m_Reachability; }
            set { Application.m_Reachability = value; }
        }

        public static string AppVersion
        {
            get { return Application.m_Version; }
            set { Application.m_Version = value; }
        }

        public static string AppIdentifier
        {
            get { return Application.m_Identifier; }
            set { Application.m_Identifier = value; }
        }

        public static string ProductName
        {
            get { return Application.m_ProductName; }
            set { Application.m_ProductName = value; }
        }

        // Destroys every object (OnDisable/OnDestroy are sent) and clears scenes, time, input, prefs cache, log,
        // resources and settings, so a test starts clean.
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToArray())
            {
                if (!go.destroyed && !go.isAsset && go.m_Transform.m_Parent is null)
                {
                    Object.DestroyNow(go);
                }
            }
            foreach (var o in Object.Snapshot())
            {
                if (o is ScriptableObject so && !so.destroyed)
                {
                    Lifecycle.DestroyScriptableObject(so);
                }
            }
            Object.ResetRegistry();
            GameObject.all.Clear();
            Lifecycle.behaviours.Clear();
            Lifecycle.deferAwake = 0;
            Coroutines.Reset();
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Application.Reset();
            PlayerPrefs.DropCache();
            Resources.Reset();
            SceneManagement.SceneManager.Reset();
            RemoteSettingsFile = null;
            SplashSeconds = Rendering.SplashScreen.DefaultSeconds;
            openedUrls.Clear();
            Frame.RaiseReset();
            lock (logLines)
            {
                logLines.Clear();
            }
        }

        public static void RegisterScene(int index, string name, Action build)
        {
            SceneManagement.SceneManager.Register(index, name, build);
        }

        // Loads at once (no frame runs): the old scene goes, the builder runs, Awake/OnEnable, sceneLoaded.
        public static void LoadScene(int index)
        {
            SceneManagement.SceneManager.LoadNow(index, null);
        }

        public static void LoadScene(string name)
        {
            SceneManagement.SceneManager.LoadNow(-1, name);
        }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            if (running)
            {
                throw new InvalidOperationException("Host.RunFrames cannot be called from inside a frame.");
            }
            running = true;
            try
            {
                for (int i = 0; i < count; i++)
                {
                    Frame.Run(deltaTime);
                }
            }
            finally
            {
                running = false;
            }
        }

        public static void RunSeconds(float seconds, float deltaTime = 1f / 60f)
        {
            if (deltaTime <= 0f)
            {
                throw new ArgumentException("deltaTime must be positive");
            }
            RunFrames((int)Math.Ceiling(seconds / deltaTime - 1e-4), deltaTime);
        }

        public static void SetScreen(int width, int height, float dpi = 160f)
        {
            Screen.m_Width = width;
            Screen.m_Height = height;
            Screen.m_Dpi = dpi;
        }

        // Input takes effect at the start of the next frame; Down/Up states last that frame.
        public static void MoveMouse(Vector2 position)
        {
            Input.MoveMouse(position);
        }

        public static void MouseDown(int button = 0)
        {
            Input.PressMouse(button, true);
        }

        public static void MouseUp(int button = 0)
        {
            Input.PressMouse(button, false);
        }

        public static void SetMouse(Vector2 position, bool pressed)
        {
            Input.MoveMouse(position);
            Input.PressMouse(0, pressed);
        }

        // The touches of the next frame; after a frame Began/Moved become Stationary and Ended/Canceled go away.
        public static void SetTouches(params Touch[] touches)
        {
            Input.SetTouches(touches);
        }

        public static void KeyDown(KeyCode key)
        {
            Input.PressKey(key, true);
        }

        public static void KeyUp(KeyCode key)
        {
            Input.PressKey(key, false);
        }

        public static void ButtonDown(string buttonName)
        {
            Input.PressButton(buttonName, true);
        }

        public static void ButtonUp(string buttonName)
        {
            Input.PressButton(buttonName, false);
        }

        public static void SetAxis(string axisName, float value)
        {
            Input.SetAxis(axisName, value);
        }

        // Application.persistentDataPath (PlayerPrefs.json lives there) and Application.dataPath; null keeps one.
        public static void SetDataFolders(string persistentDataPath, string dataPath)
        {
            if (persistentDataPath != null)
            {
                Application.m_PersistentDataPath = persistentDataPath;
            }
            if (dataPath != null)
            {
                Application.m_DataPath = dataPath;
            }
            PlayerPrefs.DropCache();
        }

        // Resources.Load(path) gives this object first (a GameObject also answers Load<SomeComponent>).
        // A scene GameObject registered here becomes a prefab asset.
        public static void RegisterResource(string path, Object asset)
        {
            if (path == null || asset is null)
            {
                throw new ArgumentNullException(path == null ? "path" : "asset");
            }
            Resources.Register(path, asset);
        }

        // A prefab asset: components added to it (and to GameObjects parented under it) get no messages until
        // it is instantiated. Add children to it before giving them components.
        public static GameObject CreatePrefab(string name)
        {
            var go = GameObject.CreateDetached(name, typeof(Transform));
            go.MarkAsset();
            go.m_Transform.MarkAsset();
            return go;
        }

        public static void SendApplicationPause(bool paused)
        {
            Lifecycle.SendToAll("OnApplicationPause", paused);
        }

        public static void SendApplicationFocus(bool focused)
        {
            Lifecycle.SendToAll("OnApplicationFocus", focused);
        }

        // What Unity does when the application quits: OnApplicationQuit to every script, then PlayerPrefs are saved.
        public static void SendApplicationQuit()
        {
            Lifecycle.SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        internal static void AddLogLine(string line)
        {
            lock (logLines)
            {
                logLines.Add(line);
            }
            if (EchoLog)
            {
                Console.WriteLine(line);
            }
        }
    }
}

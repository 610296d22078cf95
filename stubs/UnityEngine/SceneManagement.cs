// Part of the Unity engine stand-in: replaces UnityEngine.SceneManagement (scenes are builder actions the host registers).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        SceneManager.SceneData Data
        {
            get { return SceneManager.Find(m_Handle); }
        }

        public string name
        {
            get { return Data?.name; }
        }

        public int buildIndex
        {
            get { return Data?.buildIndex ?? -1; }
        }

        public bool isLoaded
        {
            get { return Data?.isLoaded ?? false; }
        }

        public bool IsValid()
        {
            return Data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            return SceneManager.Roots(m_Handle).ToArray();
        }
    }

    // LoadScene takes effect at the start of the next frame, as in Unity: the objects of the loaded scenes that
    // are not DontDestroyOnLoad are destroyed, the builder runs (Awake/OnEnable of what it made come when it is
    // done, so it can set fields first, like a scene file), then activeSceneChanged and sceneLoaded; Start comes
    // before the first Update. Host.LoadScene loads at once.
    public static class SceneManager
    {
        internal sealed class SceneData
        {
            internal int handle;
            internal string name;
            internal int buildIndex;
            internal bool isLoaded;
        }

        sealed class Registration
        {
            internal int index;
            internal string name;
            internal Action build;
        }

        sealed class PendingLoad
        {
            internal Registration registration;
            internal LoadSceneMode mode;
            internal AsyncOperation operation;
        }

        internal const int DontDestroyOnLoadHandle = -1;
        static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        static readonly List<Registration> registrations = new List<Registration>();
        static readonly List<PendingLoad> pending = new List<PendingLoad>();
        static int nextHandle;
        static int activeHandle;
        static int buildingHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            Reset();
        }

        internal static void Reset()
        {
            scenes.Clear();
            registrations.Clear();
            pending.Clear();
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
            scenes[DontDestroyOnLoadHandle] = new SceneData { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", buildIndex = -1, isLoaded = true };
            nextHandle = 1;
            activeHandle = 1;
            buildingHandle = 0;
            scenes[1] = new SceneData { handle = 1, name = "Untitled", buildIndex = -1, isLoaded = true };
        }

        // The scene new GameObjects go to: the one being built, else the active one.
        internal static int TargetHandle
        {
            get { return buildingHandle != 0 ? buildingHandle : activeHandle; }
        }

        internal static SceneData Find(int handle)
        {
            SceneData data;
            return scenes.TryGetValue(handle, out data) ? data : null;
        }

        internal static List<GameObject> Roots(int handle)
        {
            var roots = new List<GameObject>();
            foreach (var go in GameObject.all)
            {
                if (!go.destroyed && !go.isAsset && go.sceneHandle == handle && go.m_Transform.m_Parent is null)
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        internal static void Register(int index, string name, Action build)
        {
            registrations.RemoveAll(r => r.index == index);
            registrations.Add(new Registration { index = index, name = name, build = build });
        }

        public static int sceneCount
        {
            get
            {
                int n = 0;
                foreach (var s in scenes.Values)
                {
                    if (s.isLoaded && s.handle != DontDestroyOnLoadHandle)
                    {
                        n++;
                    }
                }
                return n;
            }
        }

        public static int sceneCountInBuildSettings
        {
            get { return registrations.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(activeHandle);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            Queue(Lookup(sceneBuildIndex, null), mode, null);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Queue(Lookup(-1, sceneName), mode, null);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            // The whole load runs at the first frame start that finds allowSceneActivation true,
            // and the operation completes there. Unity can spread an asynchronous load over
            // several frames.
            return Queue(Lookup(sceneBuildIndex, null), mode, op) ? op : null;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            return Queue(Lookup(-1, sceneName), mode, op) ? op : null;
        }

        static Registration Lookup(int index, string name)
        {
            foreach (var r in registrations)
            {
                if (name == null ? r.index == index : (r.name == name || (r.name != null && r.name.EndsWith("/" + name))))
                {
                    return r;
                }
            }
            if (name == null)
            {
                Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
            }
            else
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            }
            return null;
        }

        static bool Queue(Registration r, LoadSceneMode mode, AsyncOperation op)
        {
            if (r == null)
            {
                return false;
            }
            pending.Add(new PendingLoad { registration = r, mode = mode, operation = op });
            return true;
        }

        // Start of a frame: the loads asked for during the previous one.
        internal static void ProcessPending()
        {
            if (pending.Count == 0)
            {
                return;
            }
            var loads = pending.ToArray();
            pending.Clear();
            foreach (var p in loads)
            {
                if (p.operation != null && !p.operation.allowSceneActivation)
                {
                    p.operation.m_Progress = 0.9f;
                    pending.Add(p);
                    continue;
                }
                LoadNow(p.registration, p.mode);
                if (p.operation != null)
                {
                    p.operation.Complete();
                }
            }
        }

        internal static bool LoadNow(int index, string name)
        {
            var r = Lookup(index, name);
            if (r == null)
            {
                return false;
            }
            pending.Clear();
            LoadNow(r, LoadSceneMode.Single);
            return true;
        }

        static void LoadNow(Registration r, LoadSceneMode mode)
        {
            var data = new SceneData { handle = ++nextHandle, name = r.name, buildIndex = r.index };
            scenes[data.handle] = data;
            int previousActive = activeHandle;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var old in new List<SceneData>(scenes.Values))
                {
                    if (old.handle != DontDestroyOnLoadHandle && old.handle != data.handle)
                    {
                        Unload(old);
                    }
                }
                activeHandle = data.handle;
            }
            buildingHandle = data.handle;
            Lifecycle.deferAwake++;
            try
            {
                r.build?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Lifecycle.deferAwake--;
                buildingHandle = 0;
            }
            data.isLoaded = true;
            foreach (var go in GameObject.all.ToArray())
            {
                if (!go.destroyed && !go.isAsset && go.m_Transform.m_Parent is null)
                {
                    Lifecycle.ActivateTree(go);
                }
            }
            if (mode == LoadSceneMode.Single)
            {
                var changed = activeSceneChanged;
                if (changed != null)
                {
                    foreach (Action<Scene, Scene> h in changed.GetInvocationList())
                    {
                        Call(() => h(new Scene(previousActive), new Scene(data.handle)));
                    }
                }
            }
            var loadedHandlers = sceneLoaded;
            if (loadedHandlers != null)
            {
                foreach (Action<Scene, LoadSceneMode> h in loadedHandlers.GetInvocationList())
                {
                    Call(() => h(new Scene(data.handle), mode));
                }
            }
        }

        static void Unload(SceneData old)
        {
            foreach (var root in Roots(old.handle))
            {
                Object.DestroyNow(root);
            }
            old.isLoaded = false;
            var handlers = sceneUnloaded;
            if (handlers != null)
            {
                foreach (Action<Scene> h in handlers.GetInvocationList())
                {
                    Call(() => h(new Scene(old.handle)));
                }
            }
            scenes.Remove(old.handle);
        }

        static void Call(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

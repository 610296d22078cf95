// Part of the Unity engine stand-in: replaces UnityEngine.Object (identity, Unity's null rules, Destroy, Instantiate, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        // Every object not yet destroyed, in creation order (Resources.FindObjectsOfTypeAll, FindObjectsOfType).
        internal static readonly List<Object> live = new List<Object>();
        static readonly object liveLock = new object();
        static int nextRuntimeId = -1;
        static int nextAssetId = 1;
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();

        int instanceId;
        int hash;
        internal bool destroyed;
        // Assets (loaded resources, prefabs) and objects still being set up: no messages, not found as scene objects.
        internal bool isAsset;
        internal string m_Name = "";

        public Object()
        {
            Register(this);
        }

        internal static void Register(Object o)
        {
            lock (liveLock)
            {
                o.instanceId = nextRuntimeId--;
                o.hash = o.instanceId;
                live.Add(o);
            }
        }

        // Assets get positive instance ids as in Unity; run-time objects keep their negative ones.
        internal void MarkAsset()
        {
            isAsset = true;
            if (instanceId < 0)
            {
                lock (liveLock)
                {
                    instanceId = nextAssetId++;
                }
            }
        }

        internal void MarkDestroyed()
        {
            if (destroyed)
            {
                return;
            }
            destroyed = true;
            lock (liveLock)
            {
                live.Remove(this);
            }
        }

        internal static Object[] Snapshot()
        {
            lock (liveLock)
            {
                return live.ToArray();
            }
        }

        internal static void ResetRegistry()
        {
            lock (liveLock)
            {
                foreach (var o in live)
                {
                    o.destroyed = true;
                }
                live.Clear();
                nextRuntimeId = -1;
                nextAssetId = 1;
            }
            pendingDestroy.Clear();
        }

        public string name
        {
            get
            {
                var c = this as Component;
                if (c != null && !(c.m_GameObject is null))
                {
                    return c.m_GameObject.m_Name;
                }
                return m_Name;
            }
            set
            {
                var c = this as Component;
                if (c != null && !(c.m_GameObject is null))
                {
                    c.m_GameObject.m_Name = value;
                }
                else
                {
                    m_Name = value;
                }
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }

        /// <summary>
        /// The hash is the negative id given at registration and never changes, so an object keeps
        /// the same hash while it sits in a dictionary or set. After MarkAsset gives an asset a
        /// positive id, GetHashCode and GetInstanceID differ in this stub; Unity returns the
        /// instance id itself, which never changes.
        /// </summary>
        public override int GetHashCode()
        {
            return hash;
        }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (o is null && other != null)
            {
                return false;
            }
            return Compare(this, o);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool Compare(Object x, Object y)
        {
            bool xNull = x is null;
            bool yNull = y is null;
            if (xNull && yNull)
            {
                return true;
            }
            if (yNull)
            {
                return x.destroyed;
            }
            if (xNull)
            {
                return y.destroyed;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator ==(Object x, Object y)
        {
            return Compare(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !Compare(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !(exists is null) && !exists.destroyed;
        }

        // Engine classes that hold state the field copier cannot clone (shared buffers...) override this.
        internal virtual void AfterClone(Object original)
        {
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed (" + obj.name + ").");
                return;
            }
            float due = Time.time + Math.Max(0f, t);
            for (int i = 0; i < pendingDestroy.Count; i++)
            {
                if (ReferenceEquals(pendingDestroy[i].Key, obj))
                {
                    if (due < pendingDestroy[i].Value)
                    {
                        pendingDestroy[i] = new KeyValuePair<Object, float>(obj, due);
                    }
                    return;
                }
            }
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, due));
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed (" + obj.name + ").");
                return;
            }
            if (obj.isAsset && obj.instanceId > 0 && !allowDestroyingAssets)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss (" + obj.name + ").");
                return;
            }
            DestroyNow(obj);
        }

        // End of frame: destroys what Destroy queued and whose delay has run out.
        internal static void ProcessPendingDestroys()
        {
            float now = Time.time;
            for (int i = 0; i < pendingDestroy.Count; i++)
            {
                var entry = pendingDestroy[i];
                if (entry.Value > now)
                {
                    continue;
                }
                pendingDestroy.RemoveAt(i);
                i--;
                if (!entry.Key.destroyed)
                {
                    DestroyNow(entry.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            var go = obj as GameObject;
            if (go != null)
            {
                Lifecycle.DestroyGameObject(go);
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                Lifecycle.DestroyComponent(comp);
                return;
            }
            var so = obj as ScriptableObject;
            if (so != null)
            {
                Lifecycle.DestroyScriptableObject(so);
                return;
            }
            obj.MarkDestroyed();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (target is null || target.destroyed)
            {
                return;
            }
            var go = target as GameObject;
            if (go is null && target is Component c)
            {
                go = c.m_GameObject;
            }
            if (go is null)
            {
                return;
            }
            if (!(go.m_Transform.m_Parent is null))
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.SetSceneRecursive(SceneManagement.SceneManager.DontDestroyOnLoadHandle);
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, false, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Instantiate(original, parent, false, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, null, true, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Instantiate(original, parent, true, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType(typeof(T), false);
            return all.Length > 0 ? (T)all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])FindObjectsOfType(typeof(T), false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return (T[])FindObjectsOfType(typeof(T), includeInactive);
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return FindObjectsOfType(type, false);
        }

        // Scene objects only (no assets); components and GameObjects only on active GameObjects unless asked.
        // The array is of the asked type, as Unity's is (so "as Animation[]" works).
        internal static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (var o in Snapshot())
            {
                if (o.destroyed || !type.IsInstanceOfType(o) || o.isAsset)
                {
                    continue;
                }
                GameObject go = o as GameObject;
                if (go is null && o is Component c)
                {
                    go = c.m_GameObject;
                    if (go is null)
                    {
                        continue;
                    }
                }
                if (!(go is null))
                {
                    if (go.isAsset || go.destroyed || (!includeInactive && !go.activeInHierarchy))
                    {
                        continue;
                    }
                }
                found.Add(o);
            }
            return ToTypedArray(found, type);
        }

        internal static Object[] ToTypedArray(List<Object> items, Type type)
        {
            if (!typeof(Object).IsAssignableFrom(type))
            {
                type = typeof(Object);
            }
            var array = (Object[])Array.CreateInstance(type, items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                array[i] = items[i];
            }
            return array;
        }
    }
}

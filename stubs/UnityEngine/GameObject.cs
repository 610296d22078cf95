// Part of the Unity engine stand-in: replaces UnityEngine.GameObject (components, active state, tags, Find, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        // Every GameObject not yet destroyed, in creation order.
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal int sceneHandle;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, typeof(Transform), false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components == null)
            {
                return;
            }
            foreach (var t in components)
            {
                if (t != typeof(Transform))
                {
                    AddComponent(t);
                }
            }
        }

        // detached: outside every scene, no messages: a prefab asset or a clone being set up.
        GameObject(string name, Type transformType, bool detached)
        {
            m_Name = name ?? "";
            isAsset = detached;
            sceneHandle = detached ? 0 : SceneManagement.SceneManager.TargetHandle;
            all.Add(this);
            AttachTransform(Lifecycle.CreateComponent(transformType, this) as Transform);
        }

        internal static GameObject CreateDetached(string name, Type transformType)
        {
            return new GameObject(name, transformType, true);
        }

        void AttachTransform(Transform t)
        {
            t.m_GameObject = this;
            t.isAsset = isAsset;
            m_Transform = t;
            components.Add(t);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored as the layer in this stub, whereas Unity accepts only 0 to 31 and
        /// reports an error for any other value.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted as a tag in this stub, unlike Unity, which throws when the
            // tag is not defined in the tag manager.
            set { m_Tag = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            // A tag that is not defined simply compares unequal in this stub, while Unity reports
            // that the tag is not defined.
            return m_Tag == tag;
        }

        public SceneManagement.Scene scene
        {
            get { return new SceneManagement.Scene(sceneHandle); }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; !(t is null); t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            // A destroyed object returns quietly in this stub, whereas Unity throws
            // MissingReferenceException when SetActive is called through a destroyed object's
            // reference.
            if (m_ActiveSelf == value || destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (isAsset || was == now)
            {
                return;
            }
            if (now)
            {
                Lifecycle.ActivateTree(this);
            }
            else
            {
                Lifecycle.DeactivateTree(this);
            }
        }

        internal void SetSceneRecursive(int handle)
        {
            sceneHandle = handle;
            foreach (var child in m_Transform.m_Children)
            {
                child.m_GameObject.SetSceneRecursive(handle);
            }
        }

        internal void MarkAssetRecursive()
        {
            MarkAsset();
            sceneHandle = 0;
            foreach (var c in components)
            {
                c.MarkAsset();
            }
            foreach (var child in m_Transform.m_Children)
            {
                child.m_GameObject.MarkAssetRecursive();
            }
        }

        // ---- Components

        public T AddComponent<T>() where T : Component
        {
            return AddComponent(typeof(T)) as T;
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            // A destroyed object gives null here, while Unity throws MissingReferenceException for
            // AddComponent on it.
            if (destroyed)
            {
                return null;
            }
            if (componentType == typeof(RectTransform))
            {
                return SwapToRectTransform();
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + m_Name + ": a GameObject has one Transform.");
                return null;
            }
            var disallowing = DisallowingType(componentType);
            if (disallowing != null)
            {
                foreach (var c in components)
                {
                    if (disallowing.IsInstanceOfType(c))
                    {
                        Debug.LogError("Can't add component '" + componentType.Name + "' to " + m_Name + " because such a component is already added to the game object!");
                        return null;
                    }
                }
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (rt != null && typeof(Component).IsAssignableFrom(rt) && !rt.IsAbstract && GetComponent(rt) is null)
                    {
                        AddComponent(rt);
                    }
                }
            }
            var comp = Lifecycle.CreateComponent(componentType, this);
            if (!SerializationRules.IsEngineType(componentType))
            {
                // A script's serialized string fields hold "" as the serializer leaves them, never null.
                foreach (var f in SerializationRules.Fields(componentType))
                {
                    if (f.FieldType == typeof(string) && f.GetValue(comp) == null)
                    {
                        f.SetValue(comp, "");
                    }
                }
            }
            Lifecycle.Attach(this, comp);
            return comp;
        }

        static Type DisallowingType(Type type)
        {
            Type found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (t.IsDefined(typeof(DisallowMultipleComponent), false))
                {
                    found = t;
                }
            }
            return found;
        }

        Component SwapToRectTransform()
        {
            var old = m_Transform;
            if (old is RectTransform rtOld)
            {
                return rtOld;
            }
            var rt = (RectTransform)Lifecycle.CreateComponent(typeof(RectTransform), this);
            rt.m_GameObject = this;
            rt.isAsset = isAsset;
            if (isAsset && GetInstanceID() > 0)
            {
                rt.MarkAsset();
            }
            rt.m_Parent = old.m_Parent;
            if (!(old.m_Parent is null))
            {
                int i = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[i] = rt;
            }
            rt.m_Children.AddRange(old.m_Children);
            foreach (var child in rt.m_Children)
            {
                child.m_Parent = rt;
            }
            rt.localRotation = old.m_LocalRotation;
            rt.localScale = old.m_LocalScale;
            rt.localPosition = old.m_LocalPosition;
            components[components.IndexOf(old)] = rt;
            m_Transform = rt;
            old.MarkDestroyed();
            return rt;
        }

        public T GetComponent<T>()
        {
            // Any T is accepted in this stub and finds nothing when it is neither a component nor
            // an interface, unlike Unity, which throws ArgumentException for such a T.
            foreach (var c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default(T);
            }
            return FindInChildren<T>(this, includeInactive);
        }

        static T FindInChildren<T>(GameObject go, bool includeInactive)
        {
            foreach (var c in go.components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            foreach (var child in go.m_Transform.m_Children)
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf)
                {
                    continue;
                }
                var found = FindInChildren<T>(child.m_GameObject, includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                CollectInChildren(this, includeInactive, list);
            }
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return GetComponentsInChildren(type, false);
        }

        // A typed array, as Unity's (so "as Renderer[]" works).
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            if (includeInactive || activeInHierarchy)
            {
                CollectInChildren(this, includeInactive, list);
            }
            list.RemoveAll(c => !type.IsInstanceOfType(c));
            var array = (Component[])Array.CreateInstance(typeof(Component).IsAssignableFrom(type) ? type : typeof(Component), list.Count);
            list.CopyTo(array);
            return array;
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            foreach (var c in go.components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            foreach (var child in go.m_Transform.m_Children)
            {
                if (includeInactive || child.m_GameObject.m_ActiveSelf)
                {
                    CollectInChildren(child.m_GameObject, includeInactive, list);
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            for (var t = m_Transform; !(t is null); t = t.m_Parent)
            {
                var go = t.m_GameObject;
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var c in go.components)
                {
                    if (c is T found)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        // ---- Find

        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in all.ToArray())
            {
                if (!IsFindable(go) || go.m_Name != parts[parts.Length - 1] || !go.activeInHierarchy)
                {
                    continue;
                }
                var t = go.m_Transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    t = t.m_Parent;
                    if (t is null || t.m_GameObject.m_Name != parts[i])
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok && rooted && !(t.m_Parent is null))
                {
                    ok = false;
                }
                if (ok)
                {
                    return go;
                }
            }
            return null;
        }

        static bool IsFindable(GameObject go)
        {
            return !go.destroyed && !go.isAsset;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws
            // UnityException.
            foreach (var go in all.ToArray())
            {
                if (IsFindable(go) && go.m_Tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array in this stub, while Unity throws
            // UnityException.
            var list = new List<GameObject>();
            foreach (var go in all.ToArray())
            {
                if (IsFindable(go) && go.m_Tag == tag && go.activeInHierarchy)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }

        // ---- Messages

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = Messages.SendToGameObject(this, methodName, value);
            if (!found && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool found = Broadcast(this, methodName, parameter);
            if (!found && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        static bool Broadcast(GameObject go, string methodName, object parameter)
        {
            bool found = Messages.SendToGameObject(go, methodName, parameter);
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                found |= Broadcast(child.m_GameObject, methodName, parameter);
            }
            return found;
        }

        public void SendMessageUpwards(string methodName)
        {
            SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessageUpwards(string methodName, object value)
        {
            SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            SendMessageUpwards(methodName, null, options);
        }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            for (var t = m_Transform; !(t is null); t = t.m_Parent)
            {
                found |= Messages.SendToGameObject(t.m_GameObject, methodName, value);
            }
            if (!found && options == SendMessageOptions.RequireReceiver && activeInHierarchy)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }
}

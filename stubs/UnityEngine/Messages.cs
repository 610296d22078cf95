// Part of the Unity engine stand-in: the reflection message system and the lifecycle (Awake, OnEnable, Start, Update, OnDestroy...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly Dictionary<MethodInfo, Type> parameterTypes = new Dictionary<MethodInfo, Type>();
        static readonly HashSet<Type> stopTypes = new HashSet<Type>
        {
            typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(Object), typeof(ScriptableObject), typeof(object)
        };

        // The most derived declaration of the message hides the base ones (private ones included).
        internal static MethodInfo Find(Type type, string name, bool withArg)
        {
            MethodInfo[] found;
            lock (cache)
            {
                if (!cache.TryGetValue((type, name), out found))
                {
                    found = Lookup(type, name);
                    cache[(type, name)] = found;
                }
            }
            if (found == null)
            {
                return null;
            }
            return withArg ? (found[1] ?? found[0]) : (found[0] ?? found[1]);
        }

        static MethodInfo[] Lookup(Type type, string name)
        {
            for (var t = type; t != null && !stopTypes.Contains(t); t = t.BaseType)
            {
                MethodInfo m0 = null;
                MethodInfo m1 = null;
                foreach (var m in t.GetMethods(Declared))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    int n = m.GetParameters().Length;
                    if (n == 0 && m0 == null)
                    {
                        m0 = m;
                    }
                    else if (n == 1 && m1 == null)
                    {
                        m1 = m;
                    }
                }
                if (m0 != null || m1 != null)
                {
                    return new[] { m0, m1 };
                }
            }
            return null;
        }

        // Lifecycle messages (Awake, Start, Update...) take no parameters; an overload with one is not called.
        internal static MethodInfo FindNoArg(Type type, string name)
        {
            Find(type, name, false);
            lock (cache)
            {
                var found = cache[(type, name)];
                return found == null ? null : found[0];
            }
        }

        internal static bool SendNoArg(object target, string name, bool startCoroutine = false)
        {
            var m = FindNoArg(target.GetType(), name);
            if (m == null)
            {
                return false;
            }
            Invoke(target, m, null, startCoroutine);
            return true;
        }

        // Calls the message if the target has it; exceptions are logged and swallowed as Unity does.
        internal static bool Send(object target, string name, object arg, bool withArg, bool startCoroutine = false)
        {
            var m = Find(target.GetType(), name, withArg);
            if (m == null)
            {
                return false;
            }
            Invoke(target, m, arg, startCoroutine);
            return true;
        }

        internal static object Invoke(object target, MethodInfo m, object arg, bool startCoroutine)
        {
            object[] args = null;
            var parameter = ParameterType(m);
            if (parameter != null)
            {
                args = new[] { Coerce(arg, parameter) };
            }
            object result;
            try
            {
                result = m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e, target as Object);
                return null;
            }
            if (startCoroutine && result is IEnumerator routine && target is MonoBehaviour mb && !mb.destroyed)
            {
                Coroutines.Start(mb, routine, m.Name);
            }
            return result;
        }

        static Type ParameterType(MethodInfo m)
        {
            lock (parameterTypes)
            {
                Type t;
                if (!parameterTypes.TryGetValue(m, out t))
                {
                    var ps = m.GetParameters();
                    t = ps.Length == 1 ? ps[0].ParameterType : null;
                    parameterTypes[m] = t;
                }
                return t;
            }
        }

        static object Coerce(object arg, Type type)
        {
            if (arg == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(arg))
            {
                return arg;
            }
            try
            {
                return Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return arg;
            }
        }

        // SendMessage: every MonoBehaviour of an active GameObject, disabled ones included.
        internal static bool SendToGameObject(GameObject go, string name, object value)
        {
            if (go.destroyed || go.isAsset || !go.activeInHierarchy)
            {
                return false;
            }
            bool found = false;
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    found |= Send(mb, name, value, value != null);
                }
            }
            return found;
        }
    }

    internal static class Lifecycle
    {
        // Behaviours of scene objects, in creation order (destroyed ones are dropped once a frame).
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        // Above zero while a scene is being built: Awake/OnEnable of new behaviours wait for the end of the build.
        internal static int deferAwake;
        [ThreadStatic] static GameObject constructing;

        internal static GameObject TakeConstructingGameObject()
        {
            var go = constructing;
            constructing = null;
            return go;
        }

        internal static Component CreateComponent(Type type, GameObject go)
        {
            var previous = constructing;
            constructing = go;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                throw;
            }
            finally
            {
                constructing = previous;
            }
            c.m_GameObject = go;
            return c;
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.components.Add(c);
            if (go.isAsset)
            {
                if (go.GetInstanceID() > 0)
                {
                    c.MarkAsset();
                }
                else
                {
                    c.isAsset = true;
                }
                return;
            }
            var b = c as Behaviour;
            if (b == null)
            {
                return;
            }
            behaviours.Add(b);
            if (deferAwake == 0 && go.activeInHierarchy)
            {
                Awaken(b);
                if (b.m_Enabled && !b.destroyed && go.activeInHierarchy)
                {
                    Enable(b);
                }
            }
        }

        internal static void Awaken(Behaviour b)
        {
            if (b.awoken)
            {
                return;
            }
            b.awoken = true;
            Messages.SendNoArg(b, "Awake");
        }

        internal static void Enable(Behaviour b)
        {
            if (b.onEnableSent || b.destroyed)
            {
                return;
            }
            b.onEnableSent = true;
            Messages.SendNoArg(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.onEnableSent)
            {
                return;
            }
            b.onEnableSent = false;
            Messages.SendNoArg(b, "OnDisable");
        }

        // The GameObject became active in the hierarchy: Awake (first time) and OnEnable, then its children.
        internal static void ActivateTree(GameObject go)
        {
            if (go.destroyed || go.isAsset || !go.activeInHierarchy)
            {
                return;
            }
            foreach (var c in go.components.ToArray())
            {
                var b = c as Behaviour;
                if (b == null || b.destroyed || !ReferenceEquals(b.m_GameObject, go))
                {
                    continue;
                }
                if (!b.awoken)
                {
                    if (deferAwake > 0)
                    {
                        continue;
                    }
                    Awaken(b);
                }
                if (b.m_Enabled && !b.destroyed && go.activeInHierarchy)
                {
                    Enable(b);
                }
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    ActivateTree(child.m_GameObject);
                }
            }
        }

        // The GameObject became inactive in the hierarchy: OnDisable, and its coroutines stop (Unity's rule).
        internal static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                var b = c as Behaviour;
                if (b == null || b.destroyed)
                {
                    continue;
                }
                Disable(b);
                if (b is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                }
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    DeactivateTree(child.m_GameObject);
                }
            }
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            if (!go.isAsset)
            {
                if (go.activeInHierarchy)
                {
                    DeactivateTree(go);
                }
                CallOnDestroy(go);
                if (go.destroyed)
                {
                    return;
                }
            }
            var parent = go.m_Transform.m_Parent;
            if (!(parent is null))
            {
                parent.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
            }
            MarkTreeDestroyed(go);
        }

        static void CallOnDestroy(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c is Behaviour b && b.awoken && !b.destroyed)
                {
                    b.awoken = false;
                    Messages.SendNoArg(b, "OnDestroy");
                }
            }
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                CallOnDestroy(child.m_GameObject);
            }
        }

        static void MarkTreeDestroyed(GameObject go)
        {
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                MarkTreeDestroyed(child.m_GameObject);
            }
            foreach (var c in go.components.ToArray())
            {
                c.MarkDestroyed();
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    Coroutines.CancelInvokes(mb, null);
                }
            }
            go.MarkDestroyed();
            GameObject.all.Remove(go);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed (" + c.name + ").");
                return;
            }
            var go = c.m_GameObject;
            var b = c as Behaviour;
            if (b != null && !(go is null) && !go.isAsset)
            {
                Disable(b);
                if (b.awoken && !b.destroyed)
                {
                    b.awoken = false;
                    Messages.SendNoArg(b, "OnDestroy");
                }
            }
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                Coroutines.CancelInvokes(mb, null);
            }
            if (!(go is null))
            {
                go.components.Remove(c);
            }
            c.MarkDestroyed();
        }

        internal static void AwakenScriptableObject(ScriptableObject so)
        {
            so.awoken = true;
            Messages.SendNoArg(so, "Awake");
            if (!so.destroyed)
            {
                so.onEnableSent = true;
                Messages.SendNoArg(so, "OnEnable");
            }
        }

        internal static void DestroyScriptableObject(ScriptableObject so)
        {
            if (so.onEnableSent)
            {
                so.onEnableSent = false;
                Messages.SendNoArg(so, "OnDisable");
            }
            if (so.awoken)
            {
                so.awoken = false;
                Messages.SendNoArg(so, "OnDestroy");
            }
            so.MarkDestroyed();
        }

        // Start once, before the first Update, for every enabled behaviour of an active object.
        internal static void CallStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (var b in behaviours.ToArray())
                {
                    if (b.started || !b.awoken || !b.isActiveAndEnabled)
                    {
                        continue;
                    }
                    b.started = true;
                    any = true;
                    Messages.SendNoArg(b, "Start", true);
                }
                if (!any)
                {
                    break;
                }
            }
        }

        // Update, LateUpdate, FixedUpdate: started, enabled behaviours of active objects.
        internal static void Broadcast(string message)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (!b.started || !b.isActiveAndEnabled)
                {
                    continue;
                }
                var m = Messages.FindNoArg(b.GetType(), message);
                if (m != null)
                {
                    Messages.Invoke(b, m, null, false);
                }
            }
        }

        // OnApplicationPause/Focus/Quit: every awoken MonoBehaviour of an active object.
        internal static void SendToAll(string message, object arg)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b is MonoBehaviour && b.awoken && !b.destroyed && !(b.m_GameObject is null) && b.m_GameObject.activeInHierarchy)
                {
                    Messages.Send(b, message, arg, true);
                }
            }
        }

        internal static void Compact()
        {
            behaviours.RemoveAll(b => b.destroyed);
        }

        // After a scene build or a clone: register the behaviours of the tree, then Awake/OnEnable what is active.
        internal static void RegisterTree(GameObject go)
        {
            go.isAsset = false;
            foreach (var c in go.components)
            {
                c.isAsset = false;
                if (c is Behaviour b)
                {
                    behaviours.Add(b);
                }
            }
            foreach (var child in go.m_Transform.m_Children)
            {
                RegisterTree(child.m_GameObject);
            }
        }
    }
}

// Part of the Unity engine stand-in: replaces Motion, AnimationClip (length, wrap mode, events, curves applied when sampled) and AnimationEvent, and the shared playback helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Motion : Object
    {
    }

    public sealed class AnimationEvent
    {
        float m_Time;
        string m_FunctionName = "";
        string m_StringParameter = "";
        float m_FloatParameter;
        int m_IntParameter;
        Object m_ObjectReferenceParameter;
        SendMessageOptions m_MessageOptions;

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public string functionName
        {
            get { return m_FunctionName; }
            set { m_FunctionName = value; }
        }

        public string stringParameter
        {
            get { return m_StringParameter; }
            set { m_StringParameter = value; }
        }

        public float floatParameter
        {
            get { return m_FloatParameter; }
            set { m_FloatParameter = value; }
        }

        public int intParameter
        {
            get { return m_IntParameter; }
            set { m_IntParameter = value; }
        }

        public Object objectReferenceParameter
        {
            get { return m_ObjectReferenceParameter; }
            set { m_ObjectReferenceParameter = value; }
        }

        public SendMessageOptions messageOptions
        {
            get { return m_MessageOptions; }
            set { m_MessageOptions = value; }
        }
    }

    // A clip's length is its explicit length (m_Length, as loaded from a JSON asset) or the end of its curves.
    // Curves (SetCurve) are bound by path under the animated object, component type and property
    // ("localPosition.x", "m_LocalScale.y", "m_Enabled", "m_IsActive", or a field/property of a script).
    public sealed class AnimationClip : Motion
    {
        [Serializable]
        internal sealed class Binding
        {
            public string path = "";
            public string type = "";
            public string propertyName = "";
            public AnimationCurve curve;
        }

        [SerializeField] float m_Length;
        [SerializeField] WrapMode m_WrapMode;
        [SerializeField] internal List<AnimationEvent> m_Events = new List<AnimationEvent>();
        [SerializeField] List<Binding> m_Curves = new List<Binding>();

        public AnimationClip()
        {
        }

        public float length
        {
            get
            {
                float len = m_Length;
                foreach (var b in m_Curves)
                {
                    var keys = b.curve == null ? null : b.curve.keys;
                    if (keys != null && keys.Length > 0)
                    {
                        len = Math.Max(len, keys[keys.Length - 1].time);
                    }
                }
                return len;
            }
        }

        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }

        public AnimationEvent[] events
        {
            get { return Sorted().ToArray(); }
        }

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null)
            {
                throw new ArgumentNullException("evt");
            }
            m_Events.Add(evt);
        }

        // By time, stable.
        internal List<AnimationEvent> Sorted()
        {
            return m_Events.Where(e => e != null).OrderBy(e => e.time).ToList();
        }

        // A null curve removes the binding.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            // SetCurve in Unity works at runtime only on legacy clips, but this stub stores the
            // binding on any clip, and Animator.Update samples it through Apply.
            if (type == null || propertyName == null)
            {
                throw new ArgumentNullException(type == null ? "type" : "propertyName");
            }
            var path = relativePath ?? "";
            m_Curves.RemoveAll(b => b.path == path && b.type == type.FullName && b.propertyName == propertyName);
            if (curve != null)
            {
                m_Curves.Add(new Binding { path = path, type = type.FullName, propertyName = propertyName, curve = curve });
            }
        }

        // Sets every bound property to its curve's value at the time (struct members are written back once).
        internal void Apply(GameObject root, float time)
        {
            if (m_Curves.Count == 0 || root == null)
            {
                return;
            }
            var pending = new Dictionary<(object, MemberInfo), object>();
            foreach (var b in m_Curves)
            {
                var t = string.IsNullOrEmpty(b.path) ? root.transform : root.transform.Find(b.path);
                if (b.curve == null || t == null)
                {
                    continue;
                }
                var type = Playback.FindType(b.type);
                object target = type == typeof(GameObject) ? (object)t.gameObject : type == null ? null : t.GetComponent(type);
                if (target != null)
                {
                    Playback.SetProperty(target, b.propertyName, b.curve.Evaluate(time), pending);
                }
            }
            foreach (var p in pending)
            {
                Playback.SetMember(p.Key.Item1, p.Key.Item2, p.Value);
            }
        }
    }

    // What Animation and Animator share: wrapping, events crossed by a step, curve bindings.
    internal static class Playback
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Dictionary<(Type, string), MemberInfo> members = new Dictionary<(Type, string), MemberInfo>();

        [ModuleInitializer]
        internal static void Init()
        {
            Frame.AfterUpdate += Update;
            Frame.ResetState += () =>
            {
                Animation.active.Clear();
                Animator.active.Clear();
            };
        }

        // Unity's internal animation update: after Update and the coroutines, before LateUpdate.
        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var a in Animation.active.ToArray())
            {
                if (a.destroyed)
                {
                    Animation.active.Remove(a);
                }
                else if (a.isActiveAndEnabled)
                {
                    a.Advance(dt);
                }
            }
            foreach (var a in Animator.active.ToArray())
            {
                if (a.destroyed)
                {
                    Animator.active.Remove(a);
                }
                else if (a.isActiveAndEnabled)
                {
                    a.Update(dt);
                }
            }
        }

        internal static float Wrap(float t, float length, WrapMode wrap)
        {
            if (length <= 0f)
            {
                return 0f;
            }
            if (wrap == WrapMode.Loop)
            {
                t %= length;
                return t < 0f ? t + length : t;
            }
            if (wrap == WrapMode.PingPong)
            {
                t %= 2f * length;
                t = t < 0f ? t + 2f * length : t;
                return t > length ? 2f * length - t : t;
            }
            return Math.Min(Math.Max(t, 0f), length);
        }

        // Events whose time the step from a to b crosses (the start included when the state just started),
        // in playing order, once per loop or ping-pong pass.
        internal static void FireEvents(Component owner, AnimationClip clip, float a, float b, WrapMode wrap, bool includeStart)
        {
            if (clip == null || owner == null || clip.m_Events.Count == 0)
            {
                return;
            }
            var events = clip.Sorted();
            float len = clip.length;
            bool forward = b >= a;
            var hits = new List<(float t, float p, AnimationEvent e)>();
            foreach (var e in events)
            {
                float p = Math.Min(Math.Max(e.time, 0f), len);
                if (len > 0f && wrap == WrapMode.Loop)
                {
                    AddHits(hits, e, p, len, a, b, includeStart);
                }
                else if (len > 0f && wrap == WrapMode.PingPong)
                {
                    AddHits(hits, e, p, 2f * len, a, b, includeStart);
                    if (p > 0f && p < len)
                    {
                        AddHits(hits, e, 2f * len - p, 2f * len, a, b, includeStart);
                    }
                }
                else if (Crossed(p, a, b, includeStart))
                {
                    hits.Add((p, p, e));
                }
            }
            // At one moment the end of a pass comes before the start of the next.
            hits.Sort((x, y) => (forward ? 1 : -1) * (x.t != y.t ? x.t.CompareTo(y.t) : y.p.CompareTo(x.p)));
            foreach (var h in hits)
            {
                Send(owner, h.e, clip);
            }
        }

        static void AddHits(List<(float t, float p, AnimationEvent e)> hits, AnimationEvent e, float p, float period, float a, float b, bool includeStart)
        {
            double k = Math.Ceiling((Math.Min(a, b) - p) / period);
            for (int n = 0; n < 64; n++, k++)
            {
                float t = (float)(p + k * period);
                if (t > Math.Max(a, b))
                {
                    break;
                }
                // At the start only the event's first pass counts (an event at the end is not at time 0).
                if (Crossed(t, a, b, includeStart && k == 0))
                {
                    hits.Add((t, p, e));
                }
            }
        }

        static bool Crossed(float t, float a, float b, bool includeStart)
        {
            if (t == a)
            {
                return includeStart;
            }
            return b >= a ? t > a && t <= b : t < a && t >= b;
        }

        // To every script of the animated GameObject that has the function (private ones too), with the
        // event's parameter when the function takes one.
        static void Send(Component owner, AnimationEvent e, AnimationClip clip)
        {
            var go = owner.gameObject;
            if (go == null || !go.activeInHierarchy || string.IsNullOrEmpty(e.functionName))
            {
                return;
            }
            bool found = false;
            foreach (var c in go.components.ToArray())
            {
                var mb = c as MonoBehaviour;
                var m = mb == null ? null : Messages.Find(mb.GetType(), e.functionName, true);
                if (m == null)
                {
                    continue;
                }
                found = true;
                var ps = m.GetParameters();
                Messages.Invoke(mb, m, ps.Length == 0 ? null : Argument(ps[0].ParameterType, e), true);
            }
            if (!found && e.messageOptions == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + clip.name + "' on GameObject '" + go.name + "' has no receiver! Are you missing a component?");
            }
        }

        static object Argument(Type type, AnimationEvent e)
        {
            if (type == typeof(string))
            {
                return e.stringParameter;
            }
            if (type == typeof(float))
            {
                return e.floatParameter;
            }
            if (type == typeof(int))
            {
                return e.intParameter;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, e.intParameter);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return e.objectReferenceParameter;
            }
            return e;
        }

        internal static Type FindType(string name)
        {
            lock (types)
            {
                Type found;
                if (types.TryGetValue(name, out found))
                {
                    return found;
                }
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    found = asm.GetType(name, false);
                    if (found != null)
                    {
                        break;
                    }
                }
                types[name] = found;
                return found;
            }
        }

        // "m_LocalPosition.x" and "localPosition.x" both name Transform.localPosition's x; "m_IsActive" is SetActive.
        internal static void SetProperty(object target, string property, float value, Dictionary<(object, MemberInfo), object> pending)
        {
            if (target is GameObject go)
            {
                if (property == "m_IsActive")
                {
                    go.SetActive(value > 0.5f);
                }
                return;
            }
            var parts = property.Split('.');
            var member = FindMember(target.GetType(), parts[0]);
            if (member == null)
            {
                return;
            }
            if (parts.Length == 1)
            {
                SetMember(target, member, Convert(value, MemberType(member)));
                return;
            }
            object boxed;
            if (!pending.TryGetValue((target, member), out boxed))
            {
                boxed = member is PropertyInfo pi ? pi.GetValue(target) : ((FieldInfo)member).GetValue(target);
            }
            var field = boxed == null ? null : boxed.GetType().GetField(parts[1], Members);
            if (field != null)
            {
                field.SetValue(boxed, Convert(value, field.FieldType));
                pending[(target, member)] = boxed;
            }
        }

        static MemberInfo FindMember(Type type, string name)
        {
            lock (members)
            {
                MemberInfo found;
                if (members.TryGetValue((type, name), out found))
                {
                    return found;
                }
                var plain = name.StartsWith("m_") && name.Length > 2 ? char.ToLowerInvariant(name[2]) + name.Substring(3) : name;
                if (plain == "localEulerAnglesRaw")
                {
                    plain = "localEulerAngles";
                }
                for (var t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (var n in new[] { name, plain })
                    {
                        var p = t.GetProperty(n, Members | BindingFlags.DeclaredOnly);
                        if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
                        {
                            found = p;
                            break;
                        }
                        var f = t.GetField(n, Members | BindingFlags.DeclaredOnly);
                        if (f != null && !f.IsInitOnly && f.DeclaringType.Assembly != typeof(Object).Assembly)
                        {
                            found = f;
                            break;
                        }
                    }
                }
                members[(type, name)] = found;
                return found;
            }
        }

        static Type MemberType(MemberInfo m)
        {
            return m is PropertyInfo p ? p.PropertyType : ((FieldInfo)m).FieldType;
        }

        internal static void SetMember(object target, MemberInfo m, object value)
        {
            try
            {
                if (m is PropertyInfo p)
                {
                    p.SetValue(target, value);
                }
                else
                {
                    ((FieldInfo)m).SetValue(target, value);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
        }

        static object Convert(float v, Type type)
        {
            if (type == typeof(bool))
            {
                return v > 0.5f;
            }
            if (type == typeof(int))
            {
                return (int)Math.Round(v);
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, (int)Math.Round(v));
            }
            return System.Convert.ChangeType(v, type);
        }
    }
}

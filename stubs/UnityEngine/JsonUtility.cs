// Part of the Unity engine stand-in: replaces UnityEngine.JsonUtility, with Unity's field serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// ToJson walks an object's serialized fields through WriteValue, writing each one in turn.
    /// FromJson and FromJsonOverwrite parse the text with Json.NET into a JObject, then fill fields
    /// through Populate and Read. Both directions use SerializationRules' cached, base-first field
    /// lists, and both cut off nesting deeper than MaxDepth.
    /// </summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    // Unity's rules: public or [SerializeField] instance fields, not static/const/readonly/[NonSerialized], of a
    // serializable type (primitives, string, enums, UnityEngine.Object references, engine value types,
    // [Serializable] classes/structs, one-dimensional arrays and List<T> of those). No properties, no dictionaries.
    // Deliberate extension: a string field given a JSON object or array stores that value's raw JSON text.
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        // Set while Resources reads a JSON asset: there an object reference is the Resources path of the asset it
        // names (a scene or asset file names it by guid).
        [ThreadStatic] internal static bool assetReferences;

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            var type = obj.GetType();
            if (type.IsPrimitive || obj is string || type.IsEnum || type.IsArray)
            {
                return "{}";
            }
            var sw = new StringWriter(CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw))
            {
                w.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                w.Indentation = 4;
                WriteObject(w, obj, type, 0);
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            if (type.IsAbstract || type.IsInterface || type.IsPrimitive || type.IsArray || type == typeof(string))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            var jo = Parse(json);
            var obj = SerializationRules.NewInstance(type);
            Populate(jo, obj, type, 0);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException("objectToOverwrite");
            }
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            Populate(Parse(json), objectToOverwrite, objectToOverwrite.GetType(), 0);
        }

        static JObject Parse(string json)
        {
            JToken token;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    token = JToken.ReadFrom(reader);
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            var jo = token as JObject;
            if (jo == null)
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            return jo;
        }

        // ---- Writing

        static void WriteObject(JsonWriter w, object obj, Type type, int depth)
        {
            if (obj is ISerializationCallbackReceiver receiver)
            {
                receiver.OnBeforeSerialize();
            }
            w.WriteStartObject();
            foreach (var f in SerializationRules.Fields(type))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(JsonWriter w, object value, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                var o = value as Object;
                w.WriteStartObject();
                w.WritePropertyName("instanceID");
                w.WriteValue(o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            if (type == typeof(string))
            {
                w.WriteValue((string)value ?? "");
                return;
            }
            if (type.IsEnum)
            {
                w.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }
            if (type.IsPrimitive)
            {
                if (value is bool b)
                {
                    w.WriteValue(b);
                }
                else if (value is float f)
                {
                    w.WriteValue(f);
                }
                else if (value is double d)
                {
                    w.WriteValue(d);
                }
                else if (value is ulong ul)
                {
                    w.WriteValue(ul);
                }
                else if (value is char c)
                {
                    w.WriteValue((int)c);
                }
                else
                {
                    w.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
                return;
            }
            var elementType = SerializationRules.ElementType(type);
            if (elementType != null)
            {
                w.WriteStartArray();
                if (value != null)
                {
                    foreach (var item in (IEnumerable)value)
                    {
                        WriteValue(w, item, elementType, depth + 1);
                    }
                }
                w.WriteEndArray();
                return;
            }
            if (depth > MaxDepth)
            {
                w.WriteStartObject();
                w.WriteEndObject();
                return;
            }
            if (value == null)
            {
                try
                {
                    value = SerializationRules.NewInstance(type);
                }
                catch (Exception)
                {
                    w.WriteStartObject();
                    w.WriteEndObject();
                    return;
                }
            }
            WriteObject(w, value, type, depth);
        }

        // ---- Reading

        static void Populate(JObject jo, object target, Type type, int depth)
        {
            foreach (var f in SerializationRules.Fields(type))
            {
                JToken token;
                if (!jo.TryGetValue(f.Name, out token) && !TryFormerName(jo, f, out token))
                {
                    continue;
                }
                object value;
                if (Read(token, f.FieldType, f.GetValue(target), depth + 1, out value))
                {
                    f.SetValue(target, value);
                }
            }
            if (target is ISerializationCallbackReceiver receiver)
            {
                receiver.OnAfterDeserialize();
            }
        }

        static bool TryFormerName(JObject jo, FieldInfo f, out JToken token)
        {
            foreach (UnityEngine.Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(UnityEngine.Serialization.FormerlySerializedAsAttribute), false))
            {
                if (jo.TryGetValue(a.oldName, out token))
                {
                    return true;
                }
            }
            token = null;
            return false;
        }

        // Returns false when the field keeps its current value.
        static bool Read(JToken token, Type type, object current, int depth, out object value)
        {
            value = current;
            // This is the only path that gives a reference a new value, by loading an asset
            // through Resources. Unity's JsonUtility never loads an asset from a JSON string, and
            // elsewhere here a reference field keeps its current value.
            if (assetReferences && typeof(Object).IsAssignableFrom(type) && token.Type == JTokenType.String)
            {
                value = Resources.Load((string)token, type);
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type) || depth > MaxDepth)
            {
                return false;
            }
            if (type == typeof(string))
            {
                switch (token.Type)
                {
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        return false;
                    case JTokenType.String:
                        value = (string)token;
                        return true;
                    default:
                        value = token.ToString(Formatting.None);
                        return true;
                }
            }
            if (type.IsEnum)
            {
                if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
                {
                    value = Enum.ToObject(type, Convert.ToInt64(((JValue)token).Value, CultureInfo.InvariantCulture));
                    return true;
                }
                if (token.Type == JTokenType.String)
                {
                    try
                    {
                        value = Enum.Parse(type, (string)token, true);
                        return true;
                    }
                    catch (ArgumentException)
                    {
                        return false;
                    }
                }
                return false;
            }
            if (type.IsPrimitive)
            {
                var jv = token as JValue;
                if (jv == null || jv.Value == null)
                {
                    return false;
                }
                try
                {
                    object raw = jv.Value;
                    if (type == typeof(char) && raw is string s)
                    {
                        value = s.Length > 0 ? s[0] : '\0';
                    }
                    else if (type != typeof(bool) && type != typeof(float) && type != typeof(double) && raw is double dbl)
                    {
                        value = Convert.ChangeType(Math.Truncate(dbl), type, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        value = Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
                    }
                    return true;
                }
                catch (Exception)
                {
                    value = current;
                    return false;
                }
            }
            var elementType = SerializationRules.ElementType(type);
            if (elementType != null)
            {
                var items = new List<object>();
                var ja = token as JArray;
                if (ja == null && token.Type != JTokenType.Null)
                {
                    return false;
                }
                if (ja != null)
                {
                    foreach (var el in ja)
                    {
                        object item;
                        if (!Read(el, elementType, elementType.IsValueType ? Activator.CreateInstance(elementType) : null, depth + 1, out item))
                        {
                            item = elementType.IsValueType ? Activator.CreateInstance(elementType) : null;
                        }
                        items.Add(item);
                    }
                }
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    value = array;
                }
                else
                {
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in items)
                    {
                        list.Add(item);
                    }
                    value = list;
                }
                return true;
            }
            var jo = token as JObject;
            if (jo == null || !SerializationRules.IsSerializableClassOrStruct(type))
            {
                return false;
            }
            var target = current ?? SerializationRules.NewInstance(type);
            Populate(jo, target, type, depth);
            value = target;
            return true;
        }
    }

    internal static class SerializationRules
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngineType(Type t)
        {
            return t.Assembly == engine;
        }

        // Types whose own fields are the engine's bookkeeping, never serialized or copied field by field.
        internal static bool IsCoreType(Type t)
        {
            return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
                || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject)
                || t == typeof(Transform) || t == typeof(GameObject);
        }

        // Serialized fields, base class fields first.
        internal static FieldInfo[] Fields(Type type)
        {
            lock (cache)
            {
                FieldInfo[] fields;
                if (cache.TryGetValue(type, out fields))
                {
                    return fields;
                }
                var chain = new List<Type>();
                for (var t = type; t != null && !IsCoreType(t); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                var list = new List<FieldInfo>();
                foreach (var t in chain)
                {
                    var declared = t.GetFields(Declared);
                    Array.Sort(declared, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
                    foreach (var f in declared)
                    {
                        if (IsSerialized(f))
                        {
                            list.Add(f);
                        }
                    }
                }
                fields = list.ToArray();
                cache[type] = fields;
                return fields;
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsNotSerialized)
            {
                return false;
            }
            var declaring = f.DeclaringType;
            if (IsEngineType(declaring) && !typeof(Object).IsAssignableFrom(declaring))
            {
                // Engine value types and helpers (Vector3, Color, Rect, AnimationCurve...): their whole state.
                return true;
            }
            if (f.IsInitOnly)
            {
                return false;
            }
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
            {
                return false;
            }
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive)
            {
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            }
            if (t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            var element = ElementType(t);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializableType(element);
            }
            return IsSerializableClassOrStruct(t);
        }

        internal static bool IsSerializableClassOrStruct(Type t)
        {
            if (t.IsAbstract || t.IsInterface || t.IsPointer || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)
                || typeof(Object).IsAssignableFrom(t) || t.IsArray)
            {
                return false;
            }
            if (IsEngineType(t))
            {
                return true;
            }
            if (t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.")))
            {
                return false;
            }
            return t.IsSerializable;
        }

        // The element type of a one-dimensional array or List<T>; null for anything else.
        internal static Type ElementType(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return t.GetGenericArguments()[0];
            }
            return null;
        }

        internal static object NewInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}

// Replacement for Full Inspector's serialization (BaseSerializer, FullSerializerSerializer and the state its base classes keep), on Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace FullInspector
{
    // Turns an object's serialized members into one JSON text and back. Unity objects met on the way are kept
    // in objectReferences (which Unity itself serializes and remaps) and written as {"$ref": index}.
    public abstract class BaseSerializer
    {
        public abstract string SerializeState(object owner, List<UnityEngine.Object> objectReferences);

        public abstract void RestoreState(object owner, string state, List<UnityEngine.Object> objectReferences);
    }

    // Full Serializer's rules: public fields, [SerializeField] fields, auto-properties (public, or [SerializeField]);
    // never static, [NonSerialized] or [NotSerialized] members, nor delegates. Enums by name, dictionaries as objects
    // (enum keys by name), $type where the value's class differs from the declared one.
    public sealed class FullSerializerSerializer : BaseSerializer
    {
        static readonly MemberRules rules = new MemberRules();

        public override string SerializeState(object owner, List<UnityEngine.Object> objectReferences)
        {
            var serializer = Create(objectReferences);
            // Full Inspector itself stores each member's serialized text as a separate entry in
            // parallel key and value lists; this stub puts every member into one JSON object keyed
            // by member name.
            var state = new JObject();
            foreach (var member in MemberRules.Members(owner.GetType()))
            {
                try
                {
                    using (var w = new JTokenWriter())
                    {
                        serializer.Serialize(w, MemberRules.Get(member, owner), MemberRules.TypeOf(member));
                        state[member.Name] = w.Token ?? JValue.CreateNull();
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("FullSerializer: cannot serialize " + owner.GetType().Name + "." + member.Name + ": " + e.Message);
                }
            }
            return state.ToString(Formatting.None);
        }

        public override void RestoreState(object owner, string state, List<UnityEngine.Object> objectReferences)
        {
            if (string.IsNullOrEmpty(state))
            {
                return;
            }
            var json = JObject.Parse(state);
            var serializer = Create(objectReferences);
            foreach (var member in MemberRules.Members(owner.GetType()))
            {
                JToken token;
                if (!json.TryGetValue(member.Name, out token))
                {
                    continue;
                }
                try
                {
                    MemberRules.Set(member, owner, token.ToObject(MemberRules.TypeOf(member), serializer));
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("FullSerializer: cannot deserialize " + owner.GetType().Name + "." + member.Name + ": " + e.Message);
                }
            }
        }

        static JsonSerializer Create(List<UnityEngine.Object> objectReferences)
        {
            // Full Serializer marks reused objects with $id and $ref, so shared and cyclic
            // references survive a round trip. Here, ReferenceLoopHandling.Ignore leaves out any
            // member that would loop back to an object still being written, and an object met
            // twice is written twice.
            var settings = new JsonSerializerSettings
            {
                ContractResolver = rules,
                TypeNameHandling = TypeNameHandling.Auto,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                FloatParseHandling = FloatParseHandling.Double,
                DateParseHandling = DateParseHandling.None,
            };
            settings.Converters.Add(new StringEnumConverter());
            settings.Converters.Add(new ObjectReferenceConverter(objectReferences));
            settings.Error += (sender, args) =>
            {
                if (args.CurrentObject == args.ErrorContext.OriginalObject)
                {
                    UnityEngine.Debug.LogWarning("FullSerializer: " + args.ErrorContext.Error.Message);
                }
                args.ErrorContext.Handled = true;
            };
            return JsonSerializer.Create(settings);
        }

        sealed class ObjectReferenceConverter : JsonConverter
        {
            readonly List<UnityEngine.Object> references;

            public ObjectReferenceConverter(List<UnityEngine.Object> references)
            {
                this.references = references;
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(UnityEngine.Object).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = value as UnityEngine.Object;
                if (o == null)
                {
                    writer.WriteNull();
                    return;
                }
                int index = references.FindIndex(r => ReferenceEquals(r, o));
                if (index < 0)
                {
                    index = references.Count;
                    references.Add(o);
                }
                writer.WriteStartObject();
                writer.WritePropertyName("$ref");
                writer.WriteValue(index);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                var index = token.Type == JTokenType.Object ? token["$ref"] : token;
                if (index == null || index.Type != JTokenType.Integer)
                {
                    return null;
                }
                int i = (int)index;
                var o = i >= 0 && i < references.Count ? references[i] : null;
                return objectType.IsInstanceOfType(o) ? o : null;
            }
        }
    }

    // Which members Full Serializer writes, for the owners (members declared below the Full Inspector base
    // classes) and for the plain objects inside them.
    sealed class MemberRules : DefaultContractResolver
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, List<MemberInfo>> cache = new Dictionary<Type, List<MemberInfo>>();
        static readonly Assembly engine = typeof(UnityEngine.Object).Assembly;

        internal static List<MemberInfo> Members(Type type)
        {
            lock (cache)
            {
                List<MemberInfo> members;
                if (cache.TryGetValue(type, out members))
                {
                    return members;
                }
                members = new List<MemberInfo>();
                var chain = new List<Type>();
                for (var t = type; t != null && !IsBase(t); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                foreach (var t in chain)
                {
                    bool engineType = t.Assembly == engine;
                    if (engineType && !t.IsValueType && !t.IsSerializable)
                    {
                        continue;
                    }
                    var declared = new List<MemberInfo>(t.GetFields(Declared));
                    declared.AddRange(t.GetProperties(Declared));
                    declared.Sort((a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
                    foreach (var m in declared)
                    {
                        if (engineType ? m is FieldInfo f && !f.IsLiteral && !f.IsStatic : IsSerialized(m))
                        {
                            members.Add(m);
                        }
                    }
                }
                cache[type] = members;
                return members;
            }
        }

        static bool IsBase(Type t)
        {
            if (t == typeof(object) || t == typeof(ValueType) || t == typeof(BaseObject) || t == typeof(UnityEngine.Object)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Behaviour) || t == typeof(Component))
            {
                return true;
            }
            if (!t.IsGenericType)
            {
                return false;
            }
            var def = t.GetGenericTypeDefinition();
            return def == typeof(BaseBehavior<>) || def == typeof(BaseScriptableObject<>);
        }

        static bool IsSerialized(MemberInfo m)
        {
            if (m.IsDefined(typeof(NotSerializedAttribute), true))
            {
                return false;
            }
            var field = m as FieldInfo;
            if (field != null)
            {
                if (field.IsStatic || field.IsLiteral || field.IsNotSerialized || field.IsDefined(typeof(CompilerGeneratedAttribute), false)
                    || typeof(Delegate).IsAssignableFrom(field.FieldType) || field.FieldType.IsPointer)
                {
                    return false;
                }
                return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
            }
            var property = (PropertyInfo)m;
            var get = property.GetGetMethod(true);
            var set = property.GetSetMethod(true);
            if (get == null || set == null || get.IsStatic || property.GetIndexParameters().Length > 0 || typeof(Delegate).IsAssignableFrom(property.PropertyType))
            {
                return false;
            }
            var backing = property.DeclaringType.GetField("<" + property.Name + ">k__BackingField", Declared);
            if (backing == null || backing.IsNotSerialized)
            {
                return false;
            }
            return get.IsPublic || property.IsDefined(typeof(SerializeField), true) || backing.IsDefined(typeof(SerializeField), true);
        }

        internal static Type TypeOf(MemberInfo m)
        {
            return m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
        }

        internal static object Get(MemberInfo m, object owner)
        {
            return m is FieldInfo f ? f.GetValue(owner) : ((PropertyInfo)m).GetValue(owner, null);
        }

        internal static void Set(MemberInfo m, object owner, object value)
        {
            if (m is FieldInfo f)
            {
                f.SetValue(owner, value);
            }
            else
            {
                ((PropertyInfo)m).SetValue(owner, value, null);
            }
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            return new List<MemberInfo>(Members(objectType));
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
            {
                // Full Serializer builds objects without a parameterless constructor uninitialized.
                contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                contract.DefaultCreatorNonPublic = false;
            }
            return contract;
        }
    }

    // The Full Inspector state of one owner: its JSON text and the Unity objects it refers to.
    static class SerializedState
    {
        internal static void Save(object owner, BaseSerializer serializer, ref string state, ref List<UnityEngine.Object> references)
        {
            var callbacks = owner as ISerializationCallbacks;
            if (callbacks != null)
            {
                callbacks.OnBeforeSerialize();
            }
            var refs = new List<UnityEngine.Object>();
            state = serializer.SerializeState(owner, refs);
            references = refs;
            if (callbacks != null)
            {
                callbacks.OnAfterSerialize();
            }
        }

        internal static void Restore(object owner, BaseSerializer serializer, string state, List<UnityEngine.Object> references)
        {
            var callbacks = owner as ISerializationCallbacks;
            if (callbacks != null)
            {
                callbacks.OnBeforeDeserialize();
            }
            try
            {
                serializer.RestoreState(owner, state, references ?? new List<UnityEngine.Object>());
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("FullInspector: cannot restore the state of " + owner.GetType().Name + ": " + e.Message);
            }
            if (callbacks != null)
            {
                callbacks.OnAfterDeserialize();
            }
        }
    }
}

// Part of the Unity engine stand-in: Unity's Instantiate (deep clone of a GameObject hierarchy or of an asset object).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Field copy rules: fields declared by engine types (this assembly) are all copied, as Unity copies a native
    // object's whole state; fields declared by project types are copied when Unity serializes them (public or
    // [SerializeField], of a serializable type). Other project fields keep their constructor values.
    // References to objects inside the cloned hierarchy are remapped to their clones.
    internal static class Cloner
    {
        const int MaxDepth = 10;
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (original is null || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject || original is Component)
            {
                return CloneHierarchy(original, parent, worldSpace, hasPose, position, rotation);
            }
            return CloneAsset(original);
        }

        static Object CloneHierarchy(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            var srcRoot = original as GameObject ?? ((Component)original).m_GameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var dstRoot = CreateTree(srcRoot, map);
            dstRoot.m_Name = srcRoot.m_Name + "(Clone)";

            foreach (var src in map.Keys)
            {
                if (src is Component && src is ISerializationCallbackReceiver receiver)
                {
                    Safe(receiver.OnBeforeSerialize);
                }
            }
            foreach (var pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                    if (pair.Key is Behaviour sb)
                    {
                        ((Behaviour)pair.Value).m_Enabled = sb.m_Enabled;
                    }
                    pair.Value.hideFlags = pair.Key.hideFlags;
                }
            }
            foreach (var pair in map)
            {
                if (pair.Value is Component && pair.Value is ISerializationCallbackReceiver receiver)
                {
                    Safe(receiver.OnAfterDeserialize);
                }
                pair.Value.AfterClone(pair.Key);
            }

            var st = srcRoot.m_Transform;
            var dt = dstRoot.m_Transform;
            if (!(parent is null))
            {
                dt.m_Parent = parent;
                parent.m_Children.Add(dt);
            }
            if (hasPose)
            {
                dt.position = position;
                dt.rotation = rotation;
            }
            else if (parent is null || worldSpace)
            {
                dt.position = st.position;
                dt.rotation = st.rotation;
                if (!(parent is null))
                {
                    var ls = st.lossyScale;
                    var ps = parent.lossyScale;
                    dt.localScale = new Vector3(ps.x == 0f ? ls.x : ls.x / ps.x, ps.y == 0f ? ls.y : ls.y / ps.y, ps.z == 0f ? ls.z : ls.z / ps.z);
                }
            }

            if (!(parent is null) && parent.m_GameObject.isAsset && parent.m_GameObject.GetInstanceID() > 0)
            {
                dstRoot.MarkAssetRecursive();
                return Result(original, srcRoot, dstRoot, map);
            }
            dstRoot.SetSceneRecursive(parent is null ? SceneManagement.SceneManager.TargetHandle : parent.m_GameObject.sceneHandle);
            Lifecycle.RegisterTree(dstRoot);
            Lifecycle.ActivateTree(dstRoot);
            return Result(original, srcRoot, dstRoot, map);
        }

        static Object Result(Object original, GameObject srcRoot, GameObject dstRoot, Dictionary<Object, Object> map)
        {
            return ReferenceEquals(original, srcRoot) ? dstRoot : map[original];
        }

        static GameObject CreateTree(GameObject src, Dictionary<Object, Object> map)
        {
            var st = src.m_Transform;
            var go = GameObject.CreateDetached(src.m_Name, st.GetType());
            var t = go.m_Transform;
            map[src] = go;
            map[st] = t;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            foreach (var c in src.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var copy = Lifecycle.CreateComponent(c.GetType(), go);
                copy.isAsset = true;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in st.m_Children)
            {
                var cg = CreateTree(child.m_GameObject, map);
                cg.m_Transform.m_Parent = t;
                t.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            var type = original.GetType();
            Object copy = original is ScriptableObject ? ScriptableObject.CreateWithoutMessages(type) : NewObject(type);
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { { original, copy } };
            if (original is ISerializationCallbackReceiver before)
            {
                Safe(before.OnBeforeSerialize);
            }
            CopyFields(original, copy, map, 0);
            copy.m_Name = original.name + "(Clone)";
            copy.hideFlags = original.hideFlags;
            if (copy is ISerializationCallbackReceiver after)
            {
                Safe(after.OnAfterDeserialize);
            }
            copy.AfterClone(original);
            if (copy is ScriptableObject so)
            {
                Lifecycle.AwakenScriptableObject(so);
            }
            return copy;
        }

        static Object NewObject(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return (Object)Activator.CreateInstance(type, true);
            }
            var o = (Object)RuntimeHelpers.GetUninitializedObject(type);
            Object.Register(o);
            return o;
        }

        static FieldInfo[] FieldsToCopy(Type type)
        {
            lock (fieldCache)
            {
                FieldInfo[] fields;
                if (fieldCache.TryGetValue(type, out fields))
                {
                    return fields;
                }
                var list = new List<FieldInfo>();
                for (var t = type; t != null && !SerializationRules.IsCoreType(t); t = t.BaseType)
                {
                    bool engine = SerializationRules.IsEngineType(t);
                    foreach (var f in t.GetFields(Declared))
                    {
                        if (f.IsLiteral || f.IsStatic)
                        {
                            continue;
                        }
                        if (engine || SerializationRules.IsSerialized(f))
                        {
                            list.Add(f);
                        }
                    }
                }
                fields = list.ToArray();
                fieldCache[type] = fields;
                return fields;
            }
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in FieldsToCopy(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth + 1));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            var obj = value as Object;
            if (!(obj is null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || (type.IsValueType && SerializationRules.IsEngineType(type)))
            {
                return value;
            }
            // Past this depth a nested object is returned as it is, so the clone and the original
            // share it; Unity's serializer stops at a depth limit of 10 rather than sharing the
            // object.
            if (depth > MaxDepth)
            {
                return value;
            }
            var array = value as Array;
            if (array != null)
            {
                var elementType = type.GetElementType();
                if (array.Rank != 1 || elementType.IsPrimitive || elementType.IsEnum)
                {
                    return array.Clone();
                }
                var copy = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType)
            {
                var def = type.GetGenericTypeDefinition();
                if (def == typeof(List<>))
                {
                    var source = (IList)value;
                    var list = (IList)Activator.CreateInstance(type, source.Count);
                    foreach (var item in source)
                    {
                        list.Add(CopyValue(item, map, depth + 1));
                    }
                    return list;
                }
                if (def == typeof(Dictionary<,>))
                {
                    var source = (IDictionary)value;
                    var dict = (IDictionary)Activator.CreateInstance(type);
                    foreach (DictionaryEntry e in source)
                    {
                        dict[e.Key] = CopyValue(e.Value, map, depth + 1);
                    }
                    return dict;
                }
            }
            if (!SerializationRules.IsSerializableClassOrStruct(type))
            {
                return value;
            }
            if (type.IsValueType)
            {
                // GetValue boxed a copy already: remap its fields in place.
                CopyFields(value, value, map, depth);
                return value;
            }
            var clone = SerializationRules.NewInstance(type);
            CopyFields(value, clone, map, depth);
            return clone;
        }

        static void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

// Replacement for Full Inspector / Full Serializer types that src names only in editor-side interfaces nothing implements.
using System;
using System.Reflection;

namespace FullInspector
{
    // Per-object editor metadata (fiGraphMetadataChild holds one); the runtime keeps none.
    public sealed class fiGraphMetadata
    {
    }

    // A property or field as the editor lists it.
    public sealed class InspectedProperty
    {
    }

    // A method as the editor lists it (InspectorButton).
    public sealed class InspectedMethod
    {
    }

    // The editor control a tkCustomEditor returns; nothing is drawn at run time.
    public abstract class tkControlEditor
    {
    }
}

namespace FullInspector.Internal
{
    // A reference to a Unity object that survives reloads in the editor.
    public sealed class fiUnityObjectReference
    {
    }

    public static class fiRuntimeReflectionUtility
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        // The value of a bool field, property or parameterless method named memberName; defaultValue when there is none.
        public static bool GetBooleanReflectedMember(Type elementType, object element, string memberName, bool defaultValue)
        {
            for (var t = elementType; t != null; t = t.BaseType)
            {
                var field = t.GetField(memberName, Any | BindingFlags.DeclaredOnly);
                if (field != null && field.FieldType == typeof(bool))
                {
                    return (bool)field.GetValue(field.IsStatic ? null : element);
                }
                var property = t.GetProperty(memberName, Any | BindingFlags.DeclaredOnly);
                if (property != null && property.PropertyType == typeof(bool) && property.GetGetMethod(true) != null)
                {
                    return (bool)property.GetValue(property.GetGetMethod(true).IsStatic ? null : element, null);
                }
                var method = t.GetMethod(memberName, Any | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null && method.ReturnType == typeof(bool))
                {
                    return (bool)method.Invoke(method.IsStatic ? null : element, null);
                }
            }
            UnityEngine.Debug.LogWarning("Unable to find boolean member " + memberName + " on " + elementType.Name);
            return defaultValue;
        }
    }
}

namespace FullSerializer
{
    // The shape of a type an AOT converter was generated for.
    public struct fsAotVersionInfo
    {
    }
}

namespace FullSerializer.Internal
{
    public static class fsPortableReflection
    {
        public static TAttribute GetAttribute<TAttribute>(MemberInfo element) where TAttribute : Attribute
        {
            return (TAttribute)Attribute.GetCustomAttribute(element, typeof(TAttribute), true);
        }
    }
}

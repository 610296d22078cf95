/*
 * Looks up public properties and fields by name on an object's runtime type; the Has methods
 * report whether that lookup found a member. A null obj throws when GetType is called.
 */
namespace RESTClient
{
    using System.Reflection;

    public static class ReflectionHelper
    {
        public static bool HasProperty(object obj, string propertyName)
        {
            return (GetProperty(obj, propertyName) != null);
        }

        public static PropertyInfo GetProperty(object obj, string propertyName)
        {
            // Type.GetProperty matches public members only and throws AmbiguousMatchException when
            // several properties share the name.
            return obj.GetType().GetProperty(propertyName);
        }

        public static bool HasField(object obj, string fieldName)
        {
            return (GetField(obj, fieldName) != null);
        }

        public static FieldInfo GetField(object obj, string fieldName)
        {
            return obj.GetType().GetField(fieldName);
        }
    }
}

using System;


namespace FullInspector {
    /// <summary>
    /// Specifies the drawing order for the specified property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InspectorOrderAttribute : Attribute {
        public double Order;

        public InspectorOrderAttribute(double order) {
            Order = order;
        }

        /// <summary>
        /// Returns the property order for the given member info.
        /// </summary>
        public static double GetInspectorOrder(System.Reflection.MemberInfo memberInfo) {
            var result = FullSerializer.Internal.fsPortableReflection.GetAttribute<InspectorOrderAttribute>(memberInfo);
            if (result == null) return double.MaxValue;
            return result.Order;
        }
    }
}

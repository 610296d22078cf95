using System;
using UnityEngine;

namespace FullInspector {
    /// <summary>
    /// Adds a divider with the specified attributes, for example, extra space between variables
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorDividerAttribute : Attribute, IInspectorAttributeOrder {

        public double Order = 50;

        double IInspectorAttributeOrder.Order {
            get { return Order; }
        }
    }
}

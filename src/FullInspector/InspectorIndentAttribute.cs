/*
 * Marker whose order defaults to 100 and can be changed per use through the public Order field.
 */
using System;

namespace FullInspector
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class InspectorIndentAttribute : Attribute, IInspectorAttributeOrder
	{
		public double Order = 100.0;

		double IInspectorAttributeOrder.Order
		{
			get
			{
				return Order;
			}
		}
	}
}

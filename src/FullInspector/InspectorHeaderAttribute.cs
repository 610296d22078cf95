/*
 * Carries a header string. Its order defaults to 75, which is below InspectorIndentAttribute's
 * default of 100.
 */
using System;

namespace FullInspector
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class InspectorHeaderAttribute : Attribute, IInspectorAttributeOrder
	{
		public string Header;

		public double Order = 75.0;

		double IInspectorAttributeOrder.Order
		{
			get
			{
				return Order;
			}
		}

		public InspectorHeaderAttribute(string header)
		{
			Header = header;
		}
	}
}

/*
 * Marker whose order is the largest possible double, so no other order value can exceed it.
 */
using System;

namespace FullInspector
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class InspectorHidePrimaryAttribute : Attribute, IInspectorAttributeOrder
	{
		double IInspectorAttributeOrder.Order
		{
			get
			{
				return 1.7976931348623157E+308;
			}
		}
	}
}

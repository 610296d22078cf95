/*
 * Carries display text for a field, property or method; PrjSettings uses it for labels such as
 * "using IAP".
 */
using System;

namespace FullInspector
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public sealed class InspectorNameAttribute : Attribute
	{
		public string DisplayName;

		public InspectorNameAttribute(string displayName)
		{
			DisplayName = displayName;
		}
	}
}

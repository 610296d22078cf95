/*
 * Empty marker for one field or property; it carries no data.
 */
using System;

namespace FullInspector
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class InspectorCollapsedFoldoutAttribute : Attribute
	{
	}
}

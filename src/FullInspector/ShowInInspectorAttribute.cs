/*
 * Empty marker that PrjSettings places on every property it exposes.
 */
using System;

namespace FullInspector
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class ShowInInspectorAttribute : Attribute
	{
	}
}

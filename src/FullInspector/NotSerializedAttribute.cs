/*
 * Empty marker; PrjSettings puts it on a property that is computed on every read.
 */
using System;

namespace FullInspector
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class NotSerializedAttribute : Attribute
	{
	}
}

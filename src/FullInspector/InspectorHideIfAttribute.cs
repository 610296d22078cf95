/*
 * Holds the names of members whose values decide whether the marked member is hidden, plus the
 * operator that combines those values.
 */
using System;

namespace FullInspector
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public sealed class InspectorHideIfAttribute : Attribute
	{
		public string[] ConditionalMemberNames;

		public fiLogicalOperator Operator;

		public string ConditionalMemberName
		{
			set
			{
				// Setter-only shortcut that replaces the whole list with one name.
				ConditionalMemberNames = new string[1] { value };
			}
		}

		public InspectorHideIfAttribute(string conditionalMemberName)
		{
			// A single condition defaults to AND.
			Operator = fiLogicalOperator.AND;
			ConditionalMemberName = conditionalMemberName;
		}

		public InspectorHideIfAttribute(fiLogicalOperator op, params string[] conditionalMemberNames)
		{
			Operator = op;
			ConditionalMemberNames = conditionalMemberNames;
		}
	}
}

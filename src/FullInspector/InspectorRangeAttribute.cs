/*
 * Carries a minimum, a maximum and an optional step for a numeric field or property.
 */
using System;
using UnityEngine;

namespace FullInspector
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class InspectorRangeAttribute : Attribute
	{
		public float Min;

		public float Max;

		/// <summary>
		/// float.MinValue is the default both here and in the constructor whenever no step is
		/// passed.
		/// </summary>
		public float Step = float.MinValue;

		public InspectorRangeAttribute(float min, float max, float step = float.MinValue)
		{
			Min = min;
			Max = max;
			Step = step;
		}
	}
}

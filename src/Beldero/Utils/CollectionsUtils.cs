/*
 * Extension and static helpers for lists, arrays and dictionaries: bounds-tolerant slicing and
 * lookups that fall back to a default, in-place resizing that fills new slots, a local-minimum
 * walk over a metric, and binary searches driven by a comparer. Each method stands alone and keeps
 * no shared state, so none depends on another having run first, apart from thin overloads that
 * forward with the full index range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Beldero.Utils
{

	public static class CollectionsUtils
	{
		// Gets the first element of an enumerable.
		public static T First<T>(this IEnumerable<T> items)
		{
			// The enumerator is disposed by the using block once the element is read.
			using (IEnumerator<T> enu = items.GetEnumerator())
			{
				enu.MoveNext();
				return enu.Current;
			}
		}

		public static T[] Slice<T>(this IList<T> l, int iStart)
		{
			return Slice<T>(l, iStart, l.Count);
		}

		/// <summary>
		/// Negative bounds count from the end, like Python slices: with Count 5, Slice(-2) gives
		/// elements 3 and 4, and Slice(1, -1) gives elements 1 to 3.
		/// </summary>
		public static T[] Slice<T>(this IList<T> l, int iStart, int iEnd)
		{
			if (l.Count == 0)
				return new T[0];
			
			if (iStart < 0)
				iStart += l.Count;
			
			if (iEnd < 0)
				iEnd += l.Count;
			
			// After clamping, bounds that are too large or still negative cannot throw. An empty
			// or inverted range yields an empty array.
			iStart = Mathf.Clamp(iStart, 0, l.Count);
			iEnd = Mathf.Clamp(iEnd, 0, l.Count);

			if (iStart >= iEnd)
				return new T[0];

			T[] result = new T[iEnd - iStart];
			for (int i = 0; i < result.Length; i++)
				result[i] = l[iStart + i];
			return result;
		}

		// Gets element from dictionary by key, returns default value instead if none found
		public static T Get<K, T>(this IDictionary<K, T> d, K k, T dflt = default(T)) 
		{
			T result;
			return d.TryGetValue(k, out result) ? result : dflt;
		}

		// Gets element from array by index, returns default value instead if none found
		public static T Get<T>(this IList<T> l, int i, T dflt = default(T))
		{
			if ((i < 0) || (i >= l.Count))
				return dflt;
			
			return l[i];
		}

		// Gets element from dictionary by key, returns default value instead if none found
		public static T SafeGet<K, T>(IDictionary<K, T> d, K k, T dflt = default(T))
		{
			if (d == null)
				return dflt;

			T result;
			return d.TryGetValue(k, out result) ? result : dflt;
		}

		// Gets element from array by index, returns default value instead if none found
		public static T SafeGet<T>(this IList<T> l, int i, T dflt = default(T))
		{
			if (l == null)
				return dflt;

			if ((i < 0) || (i >= l.Count))
				return dflt;

			return l[i];
		}

		/// <summary>
		/// Returns the change in length, which is negative when the array shrinks. A null array is
		/// treated as length 0 and is allocated by Array.Resize.
		/// </summary>
		public static int Resize<T>(ref T[] collection, int n, T dflt = default(T))
		{
			int delta = n - (collection == null ? 0 : collection.Length);
			Array.Resize(ref collection, n);
			if (delta > 0)
			{
				T zero = default(T);
				// Array.Resize already zero-fills new slots, so dflt is written only when it
				// differs from default(T). Growing from 3 to 5 writes slots 4 and 3.
				if (!EqualityComparer<T>.Default.Equals(dflt, zero))
				{
					for (int i = 1; i <= delta; i++)
						collection[n - i] = dflt;
				}
			}
			return delta;
		}

		public static int Resize<T>(ref List<T> collection, int n, T dflt = default(T))
		{
			if (collection == null)
				collection = new List<T>();
			
			int delta = n - collection.Count;
			// Shrinking drops the tail starting at index n. Growing appends dflt delta times.
			if (delta < 0)
				collection.RemoveRange(n, -delta);
			
			else if (delta > 0)
			{
				for (int i = 0; i < delta; i++)
					collection.Add(dflt);
			}
			return delta;
		}


		/// <summary>
		/// Walks from i0 downhill along the metric and returns the index where it stops. Neighbour
		/// lookups are clamped at the ends. The walk continues across equal values and stops only
		/// at a strict rise. For metrics [5,3,2,2,4] and i0 0, it goes right through 1, 2 and 3,
		/// stops at 4, and returns 3.
		/// </summary>
		public static int IndexOfLocalMinimum<T>(IList<T> points, Func<T, float> metric, int i0 = 0)
		{
			int i_min = 0;
			int i_max = points.Count - 1;

			var prev = points[Mathf.Max(i0 - 1, i_min)];
			var curr = points[i0];
			var next = points[Mathf.Min(i0 + 1, i_max)];
			var prev_metric = metric(prev);
			var curr_metric = metric(curr);
			var next_metric = metric(next);

			float m = curr_metric;
			int arg_m = i0;

			// The walk goes left only if the previous point is below both the current and the
			// next. Otherwise it goes right if the next point is lower. If neither holds, i0 is
			// returned unchanged.
			if (prev_metric < curr_metric && prev_metric < next_metric)
			{
				for (int i = i0 - 1; i >= i_min; i--)
				{
					var s = points[i];
					var s_metric = metric(s);

					if (s_metric > m)
						break;

					m = s_metric;
					arg_m = i;
				}
			}
			else if (next_metric < curr_metric)
			{
				for (int i = i0 + 1; i <= i_max; i++)
				{
					var s = points[i];
					var s_metric = metric(s);

					if (s_metric > m)
						break;

					m = s_metric;
					arg_m = i;
				}
			}
			else
			{
				return i0;
			}

			return arg_m;
		}


		public static int BinarySearch<T, T2>(this IList<T> collection, T2 key, Func<T2, T, int> Comparer)
		{
			return BinarySearch<T, T2>(collection, key, Comparer, 0, collection.Count - 1);
		}

		/// <summary>
		/// The collection must be sorted consistently with Comparer(key, item), where a negative
		/// result means the key belongs before the item. Returns the index of any matching element,
		/// or -1 if there is none.
		/// </summary>
		public static int BinarySearch<T, T2>(this IList<T> collection, T2 key, Func<T2, T, int> Comparer, int low, int high)
		{
			while (low <= high)
			{
				int middle = (low + high) >> 1;
				int result = Comparer(key, collection[middle]);

				if (result < 0)
					high = middle - 1;
				else if (result > 0)
					low = middle + 1;
				else
					return middle;
			}

			return -1;
		}


		public static int InsertionSearch<T, T2>(this IList<T> collection, T2 key, Func<T2, T, int> Comparer)
		{
			return InsertionSearch<T, T2>(collection, key, Comparer, 0, collection.Count - 1);
		}

		/// <summary>
		/// Returns the position where key would be inserted to keep the order, or the index of an
		/// equal element. An empty list (high -1) gives 0.
		/// </summary>
		public static int InsertionSearch<T, T2>(this IList<T> collection, T2 key, Func<T2, T, int> Comparer, int low, int high)
		{
			if (high < 0)
				return 0;

			while (low < high)
			{
				int middle = (low + high) >> 1;
				int result = Comparer(key, collection[middle]);

				if (result < 0)
					high = middle - 1;
				else if (result > 0)
					low = middle + 1;
				else
					return middle;
			}

			// The loop exits with low at or past high, so one last comparison decides between
			// before and after. For [10,20,30] and key 25, low ends at 2, 25 vs 30 is negative,
			// and the result is 2.
			return (Comparer(key, collection[low]) <= 0) ? low : low + 1;
		}
	}
}

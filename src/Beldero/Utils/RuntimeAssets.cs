using System;
using System.Collections.Generic;

using UnityEngine;

using Object = UnityEngine.Object;

namespace Beldero.Utils
{
	public static class RuntimeAssets
	{
		public const string GC_NAME = "\a DELETE ME \a";

		public static void GCCollect()
		{
			List<Object> to_destroy = null;
			foreach (var obj in Resources.FindObjectsOfTypeAll(typeof(Object)))
			{
				if (obj == null)
					continue;
				if (obj.name != GC_NAME)
					continue;
				if (to_destroy == null)
					to_destroy = new List<Object>();
				to_destroy.Add(obj);
			}
			if (to_destroy == null) {
				to_destroy_set.Clear();
				return;
			}
			
			Order<Material>(to_destroy);
			
			int destroyed = 0;
			for (int i = 0; i < to_destroy.Count; i++)
			{
				var obj = to_destroy[i];
				try {
					#if DEBUG
					int id = obj.GetInstanceID();
					var name = obj.name;
					var type = obj.GetType().ToString();
					#endif
					if (obj != null) // != destroyed
					{
						Object.Destroy(obj);
						++destroyed;
						#if DEBUG
						Debug.Log("Garbage: destroyed: " + type + ": " + name + " => " + id);
						#endif
					}
				}
				catch {
					// the object was deleted and so
					// '==' null check failed
				}
			}
			to_destroy_set.Clear();
		}
		
		
		static HashSet<Object> to_destroy_set = new HashSet<Object>();
		static void Order<T>(List<Object> to_destroy) where T : Object
		{
			int next_i = 0;
			for (int i = 0; i < to_destroy.Count; i++)
			{
				var ot = to_destroy[i] as T;
				if (ot != null)
				{
					if (i > next_i)
					{
						to_destroy[i] = to_destroy[next_i];
						to_destroy[next_i] = ot;
					}
					++next_i;
				}
			}
		}
		
		public static T MarkGC<T>(this T obj, bool mark=true) where T : Object
		{
			if (obj == null)
				return null;
			if (!mark || obj.GetInstanceID() >= 0) return obj;
			obj.name = GC_NAME;
			return obj;
		}
		
	}
}

/*
 * FindType returns the first type, in AppDomain assembly order, that matches by full or short name
 * and passes the optional filter, else null; IterEnumFields yields its pairs lazily.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Beldero.Utils {
	// Type lookup by name over the loaded assemblies, and the name/value pairs of an enum.
	public static class ReflectionUtils {
		public static Type FindType(string name, Func<Type, bool> filter = null) {
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				// When some types fail to load, the exception's Types still lists the loaded ones,
				// with null for the failed ones, hence the null check below.
				try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (var t in types) {
					if (t != null && (t.FullName == name || t.Name == name) && (filter == null || filter(t))) return t;
				}
			}
			return null;
		}

		public static IEnumerable<KeyValuePair<string, int>> IterEnumFields(Type enumType) {
			foreach (var f in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
				yield return new KeyValuePair<string, int>(f.Name, Convert.ToInt32(f.GetValue(null)));
		}
	}
}

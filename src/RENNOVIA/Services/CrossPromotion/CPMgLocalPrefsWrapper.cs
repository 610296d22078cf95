/*
 * Stores cross-promotion settings in the shared MgLocalPrefs store under a fixed key prefix, so
 * these entries sit in their own namespace. Bools are stored as ints, strings go through the
 * store's indexer, and ints pass straight through. Each getter starts from the caller's default
 * and replaces it only when the store supplies a value. Writes are not saved until
 * TriggerSaveToFile is called. Log lines are guarded by a flag that returns false, so nothing is
 * logged as written.
 */
using UnityEngine;
namespace RENNOVIA.Services.CrossPromotion{
	public static class CPMgLocalPrefsWrapper {
		private static MgLocalPrefs _localPrefsContainer;
		/// <summary>
		/// Resolves MgLocalPrefs.instance lazily on first access and caches it; if the instance is
		/// still null, the lookup is repeated on the next access.
		/// </summary>
		private static MgLocalPrefs _LocalPrefs {
			get {
				if (_localPrefsContainer == null) {
					_localPrefsContainer = MgLocalPrefs.instance;
				}
				return _localPrefsContainer;
			}
		}
		private static bool _logMessages {
			get {
				return false;
			}
		}
		
		/// <summary>
		/// Every public method builds its key here, so callers pass only the suffix; passing an
		/// already prefixed key would add the prefix a second time.
		/// </summary>
		private static string BuildCPKey (string keySuffix) {
			return "rennovia.cp." + keySuffix;
		}
		
		/// <summary>
		/// Only exactly 1 reads as true; stored values such as 0, 2 or -1 all read as false.
		/// </summary>
		private static bool ConvertIntToBool (int intValue) {
			return (intValue == 1);
		}
		private static int ConvertBoolToInt (bool boolValue) {
			return (boolValue ? 1 : 0);
		}
		
		public static bool HasKey (string keySuffix) {
			string key = BuildCPKey (keySuffix);
			
			var result = _LocalPrefs.HasKey (key);

			if (_logMessages) {
				Debug.Log ("CrossPromotion: HasKey (key = '" + key + "') in local prefs: " + result +  " at "+ Time.time);
			}
			return result;
		}
		
		public static void DeleteKey (string keySuffix) {
			string key = BuildCPKey (keySuffix);
			
			_LocalPrefs.DeleteKey (key);

			if (_logMessages) {
				Debug.Log ("CrossPromotion: DeleteKey (key = '" + key + "') in local prefs at "+ Time.time);
			}
		}
		
		
		#region INT
		public static int GetInt (string keySuffix, int defaultValue) {
			string key = BuildCPKey (keySuffix);
			// The default is seeded into result and passed by ref, so it is what comes back when
			// the store leaves result untouched.
			int result = defaultValue;
			_LocalPrefs.GetInt (key, ref result);
			LogGetMessage<int> (key, result);
			return result;
		}

		public static void SetInt(string keySuffix, int value) {
			string key = BuildCPKey (keySuffix);
			LogSetMessage<int> (key, value);
			_LocalPrefs.SetInt (key, value);
		}
		#endregion
		
		
		#region BOOL
		public static bool GetBool (string keySuffix, bool defaultValue) {
			string key = BuildCPKey (keySuffix);
			// The bool default becomes an int first so it can travel through the same ref int
			// lookup that GetInt uses.
			int intDefVal = ConvertBoolToInt (defaultValue);
			int intBoolValue = intDefVal;
			
			_LocalPrefs.GetInt (key, ref intBoolValue);
			bool result = ConvertIntToBool (intBoolValue);
			LogGetMessage<bool> (key, result);
			return result;
		}

		public static void SetBool(string keySuffix, bool value) {
			string key = BuildCPKey (keySuffix);
			LogSetMessage<bool> (key, value);
			int intVal = ConvertBoolToInt (value);
			_LocalPrefs.SetInt (key, intVal);
		}
		#endregion
		
		
		#region STRING
		public static string GetString (string keySuffix, string defaultValue) {
			string key = BuildCPKey (keySuffix);
			string result = defaultValue;

			// The default is kept only while the indexer yields null; any non-null stored value,
			// including an empty string, replaces it.
			if (_LocalPrefs [key] != null) {
				result = _LocalPrefs [key];
			}

			LogGetMessage<string> (key, result);
			return result;
		}

		public static void SetString(string keySuffix, string value) {
			string key = BuildCPKey (keySuffix);
			LogSetMessage<string> (key, value);
			_LocalPrefs [key] = value;
		}
		#endregion

		/// <summary>
		/// Set calls do not save by themselves, so callers call this right after writes that must
		/// outlast the session.
		/// </summary>
		public static void TriggerSaveToFile () {
			_LocalPrefs.Save (true);
		}
		
		private static void LogGetMessage <T>(string key, T value) {
			if (_logMessages) {
				Debug.Log ("CrossPromotion: Get " + typeof (T).Name + " from local prefs: key = '" + key + "', value = '" + value.ToString () +  "' at "+ Time.time);
			}
		}
		private static void LogSetMessage <T>(string key, T value) {
			if (_logMessages) {
				Debug.Log ("CrossPromotion: Save " + typeof (T).Name + " to local prefs: key = '" + key + "', value = '" + value.ToString () + "' at "+ Time.time);
			}
		}
	}
}

/*
 * Keeps loaded asset bundles by name so a bundle can be found again instead of loaded again. Each
 * lookup walks a snapshot of the dictionary and drops entries whose bundle has since been
 * destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RENNOVIA.FileStorage {

	
	/// <summary>
	/// Inside this namespace the name Debug resolves to this class, so Debug.Log calls here do
	/// nothing.
	/// </summary>
	public static class Debug {
		public static void Log(params string[] text) {
            UnityEngine.Debug.Log(string.Concat(text));
        }
    }

	public class AssetBundleCache {
		private Dictionary<string, AssetBundle> _cache = new Dictionary<string, AssetBundle>(20);

		public AssetBundleCache() {}

		public void Add(string name, AssetBundle assetBundle) {
			if(string.IsNullOrEmpty(name) || assetBundle == null) {
				return;
			}

			// Dictionary.Add throws on a duplicate name, so callers should check Has before
			// adding.
			this._cache.Add(name, assetBundle);
		}

		public AssetBundle Get(string name) {
			if(string.IsNullOrEmpty(name)) {
				return null;
			}
			
			// Iterating a copy lets dead entries be removed during the loop; Unity's == reports a
			// destroyed bundle as null, so any lookup purges them.
			foreach(var abcpair in new List<KeyValuePair<string, AssetBundle>>(this._cache)) {
				if(abcpair.Value == null) {
					this._cache.Remove(abcpair.Key);
					continue;
				}

				if(string.Compare(abcpair.Key, name) == 0) return abcpair.Value;
			}

			return null;
		}

		public bool Has(string name) {
			if(string.IsNullOrEmpty(name)) {
				return false;
			}

			foreach (var abcpair in new List<KeyValuePair<string, AssetBundle>>(_cache)) {
				if (abcpair.Value == null) {
					this._cache.Remove(abcpair.Key);
					continue;
				}

				if (string.Compare(abcpair.Key, name) == 0) return true;
			}

			return false;
		}

		~AssetBundleCache() {
			_cache.Clear();
			_cache = null;
		}
	}
}

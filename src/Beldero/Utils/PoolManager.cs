/*
 * Tunes registered pools from text hints and trims pool instances that sit unused beyond capacity.
 * Entries of Hints such as "PARTICLE:decay=3,capacity=10" are parsed lazily into a map keyed by
 * name. Register applies the matching hint to each pool as it arrives, and Awake reapplies hints
 * to pools registered earlier. Pools with a positive finite decay join a second set that Update
 * scans every frame. The pool sets are static, so they outlive any one manager instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Beldero.Utils {
	[MonoBehaviourSingleton(OnlyActive=true,AutoCreate=true)]
	public class PoolManager : MonoBehaviourSingleton<PoolManager> {
		#region Pool Hint Information
		
		/// Hint struct.
		public struct Hint {
			public int Capacity;
			public bool CapacityIsSet;
			
			/// Half-life in seconds of the decay applied to excess pool instances
			public float Decay;
			public bool DecayIsSet;
			
			/// Clear the pool when the manager is destroyed.
			public bool Clear;
			public bool ClearIsSet;
			
			/// Parse each statement
			public void Parse(string s) {
				if(string.IsNullOrEmpty(s)) return;
				
				string[] stmts = s.Split(',');
				
				foreach(var stmt in stmts)
				{
					// Statements are split on ',' and then on '='. Keys are case-insensitive and
					// unknown keys are ignored. A missing or unparsable value sets the matching
					// IsSet flag to false, so "capacity=12, capacity=x" leaves capacity unset.
					string[] vs = stmt.Split('=');
					var var = vs[0].Trim().ToLower();
					var val = vs.Length > 1? vs[1].Trim() : null;
					switch(var) {
						case "capacity":
							CapacityIsSet = int.TryParse(val, out Capacity);
							break;
						case "decay":
							DecayIsSet = float.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Decay);
							break;
						case "clear":
							ClearIsSet = bool.TryParse(val, out Clear);
							break;
					}
				}
			}
			
			/// Dump set variables
			public override string ToString() {
				string _capacity = CapacityIsSet? "Capacity=" +Capacity : string.Empty;
				string _decay = DecayIsSet? "Decay="+ Decay : string.Empty;
				string _clear = ClearIsSet? "Clear=" + Clear : string.Empty;
				string s = _capacity;
				if(_decay.Length != 0) {
					if(s.Length != 0) s+= ", ";
					s += _decay;
				}
				if(_clear.Length != 0) {
					if(s.Length != 0) s+= ", ";
					s += _clear;
				}
				return "Hints{" + s + "}";
			}
		}
		public string[] Hints; //! Pool hints initialization array
		// ie. "PARTICLE:decay=3,capacity=10", "DEFAULT:capacity=10", or just "capacity=12".
		private Hint global_hint;
		private Hint default_hint;
		private Dictionary<string, Hint> hints_map;
		
		/// Parses a pool hint
		Hint ParseHint(string s, out string name) {
			name = null;
			s = s.Trim();
			if(string.IsNullOrEmpty(s)) return default(Hint);
			// With no colon, or an empty name before it, the statements are merged into
			// default_hint. A named hint starts from a copy of default_hint as it stands at that
			// moment, so defaults listed later in Hints do not reach it. A repeated name replaces
			// the earlier entry.
			var vs = s.Split(':');
			if(vs.Length == 1) {
				default_hint.Parse(vs[0].Trim());
				return default_hint;
			}
			name = vs[0].Trim();
			if(string.IsNullOrEmpty(name)) {
				default_hint.Parse(vs[1]);
				return default_hint;
			}
			var h = default_hint;
			h.Parse(vs[1]);
			hints_map[name] = h;
			return h;
		}
		
		/// Parse all hint statements
		void ParseHints() {
			string name;
			for(int i = 0; i < Hints.Length; i++) {
				ParseHint(Hints[i], out name);
			}
		}
		
		/// Initialize the hints from either the `Hints` array or nothing at all.
		void InitHintsMap() {
			if(Hints != null) {
				hints_map = new Dictionary<string, Hint>(Hints.Length);
				ParseHints();
			} else {
				hints_map = new Dictionary<string, Hint>();
			}
		}
		
		/// Add pool hints.
		public void AddHint(string s) {
			if(hints_map == null) InitHintsMap();
			
			string name;
			Hint hint = ParseHint(s, out name);
			// Only pools already registered whose name equals the parsed name get the hint now.
			// For a statement without a name, that means pools whose name is null.
			if(Pools == null) return;
			foreach(Pool pool in Pools) {
				if(pool.name == name) ApplyHint(pool, hint);
			}
		}
		
		/// Get a hint entry for a given pool
		public Hint GetHint(string name) {
			if(hints_map == null) InitHintsMap();
			
			Hint hint;
			// Unnamed pools and names without an entry fall back to global_hint, not default_hint.
			if(! string.IsNullOrEmpty(name) && hints_map.TryGetValue(name, out hint)) return hint;
			return global_hint;
		}
		
		/// Applies a hint for a given pool
		public void ApplyHint(Pool pool) {
			ApplyHint(pool, GetHint(pool.name));
		}
		
		/// Applies a given hint to a pool
		public void ApplyHint(Pool pool, Hint hint) {
			if(hint.DecayIsSet) pool.decay = hint.Decay;
			if(hint.CapacityIsSet) pool.capacity = hint.Capacity;
			if(hint.ClearIsSet) pool.autoClear = hint.Clear;
		}
		
		/// Find pools with the given name
		public IEnumerable<Pool> FindPools(string name) {
			// Pools stays null until the first Register.
			if(Pools == null) yield break;
			foreach(var pool in Pools) {
				if(pool.name == name) yield return pool;
			}
		}
		
		#endregion
		#region Pool Management
		
		// list of pools
		private static HashSet<Pool> Pools; //!< List of all registered pools
		private static HashSet<Pool> DecayingPools; //!< All pools with decaying enabled
		
		/// Register the pool in the manager, so it can notify the manager automatically.
		public static void Register(Pool pool) {
			if(Pools == null) Pools = new HashSet<Pool>();
			
			// apply settings from hints
			MonoBehaviourSingleton<PoolManager>.Instance.ApplyHint(pool);
			
			Pools.Add(pool);
		}
		
		/// Register the pool in the decaying update timer.
		public static void RegisterDecay(Pool pool) {
			if(DecayingPools == null) DecayingPools = new HashSet<Pool>();
			
			// Only a positive, finite decay is tracked. decayingMaximum starts at 1, meaning the
			// full excess is in use.
			if(pool.decay > float.Epsilon && ! float.IsInfinity(pool.decay)) {
				pool.decayingMaximum = 1;
				DecayingPools.Add(pool);
			} else {
				DecayingPools.Remove(pool);
			}
		}
		
		void Awake() {
			if(Pools == null) return;
			foreach(Pool pool in Pools) {
				ApplyHint(pool);
			}
		}
		
		void Update() {
			if(DecayingPools == null) return;
			if(DecayingPools.Count == 0) return;
			
			float dd = Time.deltaTime;
			foreach(Pool pool in DecayingPools) {
				int cnt_all = pool.count;
				int cap = pool.capacity;
				if(cnt_all <= cap) continue;
				
				// calculate usage value
				int exc = cnt_all - cap;
				int cnt_act = pool.countActive - cap;
				float fract_act = (float)cnt_act/exc;
				
				float alt = pool.decayingMaximum;
				// decayingMaximum follows new peaks of fract_act at once and otherwise halves
				// every decay seconds through the factor 2^(-dt/decay). When it has fallen to
				// decayThreshold, ceil(exc * (1 - max)) is passed to Clear, e.g. 15 for an excess
				// of 20 at 0.25, and tracking restarts at 1.
				if(alt > fract_act) {
					if(alt <= pool.decayThreshold) {
						// the maximum has decayed enough: clear the unused excess and restart
						pool.Clear(Mathf.CeilToInt(exc * (1-alt)), 0);
						pool.decayingMaximum = 1;
					} else {
						// let the maximum decay towards the current usage
						pool.decayingMaximum
						= alt * Mathf.Pow(2, -dd/pool.decay);
					}
				} else {
					// reset the maximum
					pool.decayingMaximum = fract_act;
				}
			}
		}
		
		void OnDestroy() {
			if(Pools == null) return;
			
			List<Pool> unregisterList = null;
			foreach(Pool pool in Pools) {
				// Pools with either flag get Clear(-1, -1). Removals are collected first because a
				// HashSet cannot be changed while foreach is enumerating it.
				if(pool.autoClear || pool.autoUnregister) pool.Clear(-1, -1);
				if(pool.autoUnregister) {
					if(unregisterList == null) unregisterList = new List<Pool>();
					unregisterList.Add(pool);
				}
			}
			
			// "finalize" or "release RAM" step for pools
			if(unregisterList != null) {
				for(int i = 0; i < unregisterList.Count; i++) {
					Pool pool = unregisterList[i];
					Pools.Remove(pool);
					if(DecayingPools != null) DecayingPools.Remove(pool);
				}
			}
		}
		
		#endregion
	}
}

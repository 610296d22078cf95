/*
 * Abstract base that lets PoolManager tune and monitor a pool without knowing its item type.
 * Subclasses supply capacity, decay, the counts and Clear, while the decay state and flags are
 * plain properties the manager reads and writes.
 */
using System.Diagnostics;

using UnityEngine;

namespace Beldero.Utils
{
	/// Pool class base.
	public abstract class Pool {
		// explicit capacity control
		public abstract int capacity { get; set; }
		public abstract float decay { get; set; }
		public float decayingMaximum { get; set; }
		public float decayThreshold { get; set; }
		
		// monitoring
		public abstract int count { get; }
		public abstract int countActive { get; }
		public int requiredCapacity { get; set; }
		
		[Conditional("UNITY_EDITOR")]
		public void RequiredCapacity_Update() {
			// requiredCapacity keeps the peak countActive seen. These calls are removed from
			// builds without UNITY_EDITOR.
			requiredCapacity = Mathf.Max(requiredCapacity, countActive);
		}
		[Conditional("UNITY_EDITOR")]
		public void RequiredCapacity_Reset() {
			requiredCapacity = 0;
		}
		[Conditional("UNITY_EDITOR")]
		public void RequiredCapacity_Log(bool reset = false) {
			if(reset) {
			}
		}
		
		// internals
		public string name { get; protected set; }
		public bool autoClear { get; set; }
		public bool autoUnregister { get; set; }
		
		// commands
		public abstract void Clear(int n_inactive = -1, int n_active = 0);
		
		protected Pool() { }
	}
}

/*
 * Pool<T> keeps objects in an active and an inactive linked list, guarded by one lock, and hands
 * creation, showing, hiding and destruction to a Gate subclass. Take moves the first inactive node
 * to the active list or creates a new object. Release moves it back, or destroys it when decay is
 * not positive and the pool holds more than its capacity. The capacity setter preallocates or
 * trims inactive objects, and fastSearch adds a map from object to node so Release need not scan.
 * Boxed<T> wraps a value in a reference object.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Beldero.Utils
{
	public class Pool<T> : Pool where T : class
	{
		/// <summary>
		/// In Take(args), a Show result of null means the object does not suit the args; force asks
		/// the gate to accept it anyway.
		/// </summary>
		public abstract class Gate
		{
			public abstract T Create(object args = null);

			public abstract T Show(T obj, object args = null, bool force = false);

			public virtual void Destroy(T obj)
			{
			}

			public virtual void Hide(T obj)
			{
			}
		}

		private LinkedList<T> active = new LinkedList<T>();

		private LinkedList<T> inactive = new LinkedList<T>();

		private int _capacity;

		private float _decay;

		/// <summary>
		/// Present only while fastSearch is on; kept in step with the active list by every add and
		/// remove.
		/// </summary>
		private Dictionary<T, LinkedListNode<T>> active_map;

		/// <summary>
		/// Points at the active list object itself.
		/// </summary>
		private object _lock;

		public Pool<T>.Gate gate { get; protected set; }

		public override int capacity
		{
			get
			{
				lock (_lock)
				{
					return _capacity;
				}
			}
			set
			{
				object @lock;
				Monitor.Enter(@lock = _lock);
				try
				{
					// The sign decides preallocation: setting 5 on an empty pool creates 5
					// inactive objects, while −5 stores 5 and creates none.
					bool flag = value > 0;
					_capacity = Mathf.Abs(value);
					int num = _capacity - count;
					if (num > 0)
					{
						if (flag)
						{
							Preallocate(num);
						}
					}
					else if (num < 0 && decay <= 0f)
					{
						// Trims only when decay is off, destroying surplus inactive objects from
						// the tail; active objects are never touched here.
						Clear(-num, 0);
					}
				}
				finally
				{
					Monitor.Exit(@lock);
				}
			}
		}

		public override float decay
		{
			get
			{
				return _decay;
			}
			set
			{
				_decay = value;
				PoolManager.RegisterDecay(this);
			}
		}

		public override int count
		{
			get
			{
				lock (_lock)
				{
					return active.Count + inactive.Count;
				}
			}
		}

		public override int countActive
		{
			get
			{
				lock (_lock)
				{
					return active.Count;
				}
			}
		}

		public bool fastSearch
		{
			get
			{
				lock (_lock)
				{
					return active_map != null;
				}
			}
			// Turning the map on indexes the current active nodes at once; turning it off drops
			// the map.
			set
			{
				object @lock;
				Monitor.Enter(@lock = _lock);
				try
				{
					if (value && active_map == null)
					{
						active_map = new Dictionary<T, LinkedListNode<T>>(active.Count);
						for (LinkedListNode<T> linkedListNode = active.First; linkedListNode != null; linkedListNode = linkedListNode.Next)
						{
							active_map[linkedListNode.Value] = linkedListNode;
						}
					}
					else if (!value && active_map != null)
					{
						active_map = null;
					}
				}
				finally
				{
					Monitor.Exit(@lock);
				}
			}
		}

		/// <summary>
		/// The iterator holds the lock from the first MoveNext until enumeration ends or is
		/// disposed.
		/// </summary>
		public IEnumerable<T> Taken
		{
			get
			{
				object lock2;
				Monitor.Enter(lock2 = _lock);
				try
				{
					for (LinkedListNode<T> node = active.First; node != null; node = node.Next)
					{
						yield return node.Value;
					}
				}
				finally
				{
					Monitor.Exit(lock2);
				}
			}
		}

		public Pool(Gate gate, string name = null, int capacity = 0, float decay = 0f, bool clear = true, bool fast = false, float ARC = 0.75f)
		{
			// gate and decay are set before capacity, because the capacity setter may call
			// gate.Create and reads decay.
			_lock = active;
			this.gate = gate;
			this.name = ((name == null) ? typeof(T).ToString() : name);
			this.decay = decay;
			this.capacity = capacity;
			autoClear = clear;
			fastSearch = fast;
			this.decayThreshold = ARC;
			PoolManager.Register(this);
		}

		private void Preallocate(int n)
		{
			for (int i = 0; i < n; i++)
			{
				inactive.AddLast(gate.Create());
			}
		}

		public override void Clear(int n_inactive = -1, int n_active = 0)
		{
			object @lock;
			Monitor.Enter(@lock = _lock);
			try
			{
				ClearList(inactive, n_inactive);
				ClearList(active, n_active);
			}
			finally
			{
				Monitor.Exit(@lock);
			}
		}

		private void ClearList(LinkedList<T> list, int n)
		{
			// A negative n clears the whole list; items go from the tail.
			n = ((n >= 0) ? Mathf.Min(n, list.Count) : list.Count);
			for (int i = 0; i < n; i++)
			{
				T value = list.Last.Value;
				gate.Destroy(value);
				if (active_map != null && list == active)
				{
					active_map.Remove(value);
				}
				list.RemoveLast();
			}
		}

		private LinkedListNode<T> AddActive(T obj)
		{
			lock (_lock)
			{
				LinkedListNode<T> linkedListNode = active.AddLast(obj);
				if (active_map != null)
				{
					active_map[obj] = linkedListNode;
				}
				return linkedListNode;
			}
		}

		/// <summary>
		/// Re-links an existing node instead of allocating a new one.
		/// </summary>
		private void AddActive(LinkedListNode<T> node)
		{
			object @lock;
			Monitor.Enter(@lock = _lock);
			try
			{
				active.AddLast(node);
				if (active_map != null)
				{
					active_map[node.Value] = node;
				}
			}
			finally
			{
				Monitor.Exit(@lock);
			}
		}

		private void RemoveActive(LinkedListNode<T> node)
		{
			object @lock;
			Monitor.Enter(@lock = _lock);
			try
			{
				active.Remove(node);
				if (active_map != null)
				{
					active_map.Remove(node.Value);
				}
			}
			finally
			{
				Monitor.Exit(@lock);
			}
		}

		/// <summary>
		/// Show is called with its default args, inside the lock.
		/// </summary>
		public T Take()
		{
			PoolManager instance = MonoBehaviourSingleton<PoolManager>.Instance;
			lock (_lock)
			{
				LinkedListNode<T> linkedListNode = inactive.First;
				if (linkedListNode == null)
				{
					T val = gate.Create();
					linkedListNode = AddActive(val);
				}
				else
				{
					inactive.Remove(linkedListNode);
					AddActive(linkedListNode);
				}
				gate.Show(linkedListNode.Value);
				return linkedListNode.Value;
			}
		}

		/// <summary>
		/// With no inactive objects, a new one is created and force-shown. Otherwise each inactive
		/// object is offered in turn, and if none accepts, the first is force-shown and whatever
		/// Show returns replaces the node's value.
		/// </summary>
		public T Take(object args)
		{
			PoolManager instance = MonoBehaviourSingleton<PoolManager>.Instance;
			T val = null;
			object @lock;
			Monitor.Enter(@lock = _lock);
			try
			{
				LinkedListNode<T> linkedListNode = inactive.First;
				if (linkedListNode == null)
				{
					val = gate.Create(args);
					linkedListNode = AddActive(val);
					gate.Show(val, args, true);
					return val;
				}
				while (linkedListNode != null)
				{
					val = linkedListNode.Value;
					if (gate.Show(val, args) != null)
					{
						break;
					}
					linkedListNode = linkedListNode.Next;
				}
				if (linkedListNode == null)
				{
					linkedListNode = inactive.First;
					val = gate.Show(linkedListNode.Value, args, true);
					linkedListNode.Value = val;
				}
				inactive.Remove(linkedListNode);
				AddActive(linkedListNode);
			}
			finally
			{
				Monitor.Exit(@lock);
			}
			return val;
		}

		/// <summary>
		/// Returns null when the object was taken back, and returns obj unchanged when it is null
		/// or not active here.
		/// </summary>
		public T Release(T obj)
		{
			if (obj == null)
			{
				return obj;
			}
			PoolManager instance = MonoBehaviourSingleton<PoolManager>.Instance;
			lock (_lock)
			{
				LinkedListNode<T> linkedListNode = null;
				if (active_map != null)
				{
					if (!active_map.TryGetValue(obj, out linkedListNode))
					{
						linkedListNode = null;
					}
				}
				else
				{
					linkedListNode = active.Last;
					while (linkedListNode != null && linkedListNode.Value != obj)
					{
						linkedListNode = linkedListNode.Previous;
					}
				}
				if (linkedListNode == null)
				{
					return obj;
				}
				// The count still includes obj: with capacity 3 and 3 objects it is hidden and
				// kept, and with capacity 0 every release destroys.
				if (decay <= 0f && active.Count + inactive.Count > _capacity)
				{
					gate.Destroy(obj);
					RemoveActive(linkedListNode);
				}
				else
				{
					gate.Hide(obj);
					RemoveActive(linkedListNode);
					inactive.AddLast(linkedListNode);
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Holds a value in a reference object; converts implicitly from T and explicitly back.
	/// </summary>
	public class Boxed<T>
	{
		public T Value;

		public Boxed()
		{
		}

		public Boxed(T v)
		{
			Value = v;
		}
		
		public static implicit operator Boxed<T>(T v)
		{
			return new Boxed<T>(v);
		}

		public static explicit operator T(Boxed<T> bv)
		{
			return bv.Value;
		}
	}
}

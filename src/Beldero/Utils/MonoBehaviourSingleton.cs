/*
 * Gives each component type T a lazily resolved singleton, configured by an optional
 * MonoBehaviourSingletonAttribute on T. The first read of Instance loads the attribute, then takes
 * an existing scene component via SceneObjects.FirstComponent or else creates a GameObject
 * carrying T. Unless auto-creation is on during play, that object becomes a hidden, disabled
 * placeholder reported as null. Awake and OnEnable register live components through the protected
 * setter, and after OnApplicationQuit Instance returns null while playing.
 */
using System;
using UnityEngine;

namespace Beldero.Utils 
{
	public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		/// <summary>
		/// Static fields belong to each closed generic type, so every T has its own lock,
		/// attribute, instance and flags.
		/// </summary>
		private static object _lock = new object();
		private static MonoBehaviourSingletonAttribute _attr = null;
		private static HideFlags _hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
		private static bool is_hidden = false;
		private static bool applicationIsQuitting = false;
		
		protected MonoBehaviourSingleton() { }

		private static void InitAttr()
		{
			object[] attrs = typeof(T).GetCustomAttributes(typeof(MonoBehaviourSingletonAttribute), true);
			// Inherited attributes count; without one, every option is false, so nothing
			// auto-creates.
			_attr = (attrs != null && attrs.Length > 0) ? attrs[0] as MonoBehaviourSingletonAttribute : new MonoBehaviourSingletonAttribute(false,false,false);
		}

		private static void InitInstance()
		{
			_instance = Beldero.Utils.SceneObjects.FirstComponent<T>(!_attr.OnlyActive, false);
			is_hidden = false;
			if (_instance == null)
			{
				GameObject obj = new GameObject(typeof(T).ToString());
				_instance = obj.AddComponent<T>();

				if (!_attr.AutoCreate || !Application.isPlaying)
				{
					// Mark the GameObject as DontSave, so it won't be serialized into the scene
					obj.hideFlags = _hideFlags;

					// Hide the GameObject and Component in the Hierarchy. This also prevents the Component from receiving all Unity callbacks.
					obj.SetActive(false);
					_instance.hideFlags = _hideFlags;
					_instance.enabled = false;
					
					// The placeholder stays cached in _instance, so later reads skip the lookup
					// and keep returning null until a real component is assigned through the
					// setter.
					is_hidden = true;
				}
				else if (_attr.DontDestroyOnLoad)
				{
					// Make this GameObject persist across scene changes
					DontDestroyOnLoad(obj);
				}
			}
		}

		private static T _instance = null;
		public static T Instance 
		{
		    get
		    {
		    	{
			    	if (applicationIsQuitting)
			    	{
						// Outside play mode the quitting flag is cleared so edit-time access works
						// again after play stops.
						if (Application.isPlaying)
						{
							return null;
						}
						else
						{
							applicationIsQuitting = false;
						}
			    	}
		    	
					lock (_lock) 
					{
						// (Lazy) initialize the singleton attributes
						if (_attr == null)
						{
							InitAttr();
						}

						// (Lazy) initialize the singleton instance
						if (_instance == null)
						{
							InitInstance();
						}

						return is_hidden ? null : _instance;
					}
		    	}
		    }
			
		    protected set
		    {
		    	if (applicationIsQuitting)
		    	{
					if (Application.isPlaying)
					{
						return;
					}
					else
					{
						applicationIsQuitting = false;
					}
		    	}

		    	lock (_lock)
		    	{
					// Clearing while a placeholder is cached is ignored, which keeps Instance
					// returning null instead of retrying creation; any non-null value replaces the
					// placeholder and clears is_hidden.
					if (value == null)
					{
						// Don't destroy the hidden instances, so the singleton attributes are kept.
						if (is_hidden) return;
						_instance = null;
					}
					else
					{
						_instance = value;
					}
					
					is_hidden = false;
		    	}
			}
		}

    	void Awake() { Instance = GetComponent<T>(); }
		void OnEnable() { Instance = GetComponent<T>(); }
		void OnApplicationQuit() { applicationIsQuitting = true; }
	}
	
    [AttributeUsage(AttributeTargets.Class)]
    public class MonoBehaviourSingletonAttribute : Attribute
    {
		public MonoBehaviourSingletonAttribute(bool only_active = false, bool auto_create = false, bool dont_destroy_on_load = false)
		{
			OnlyActive = only_active;
			AutoCreate = auto_create;
			DontDestroyOnLoad = dont_destroy_on_load;

			// Only constructor arguments are reset here; named property assignments in an
			// attribute usage are applied after the constructor and are not.
			if (!Application.isPlaying)
			{
				AutoCreate = false;
				DontDestroyOnLoad = false;
			}
		}

		public bool OnlyActive { get; set; }
		public bool AutoCreate { get; set; }
		public bool DontDestroyOnLoad { get; set; }
    }
}

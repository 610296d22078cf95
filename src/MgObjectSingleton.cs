/*
 * Lazily creates one T per closed type on first Instance access, using double-checked locking on a
 * shared lock. Release clears it, so the next access creates a new one.
 */
using UnityEngine;
using System;

/// <summary>
/// 一般class專用的Singleton樣板
/// </summary>
public abstract class MgObjectSingleton<T> where T : MgObjectSingleton<T>
{
	private static object syncRoot = new System.Object ();

	private static volatile T _instance = null;

	protected MgObjectSingleton ()
	{
	}

	public static T Instance {
		get {
			if (_instance == null) {
				lock (syncRoot) {
					if (_instance == null)
						_instance = (T)Activator.CreateInstance (typeof(T));
				}
			}

			return _instance;
		}
	}

	/// <summary>
	/// 釋出本實體
	/// </summary>
	public static void Release ()
	{
		_instance = null;
	}
}

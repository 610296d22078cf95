// Replacement for the "Advanced C# Messenger" event bus (its Callback delegates are in src/Callback.cs).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

// One delegate per event name; every listener of a name has the same signature. A broadcast nobody listens to
// and the removal of a listener that is not there do nothing; a listener or broadcast of another signature
// throws. On each scene load the listeners whose owner (a Unity object) was destroyed are dropped, while those
// of objects that survive the load (DontDestroyOnLoad singletons) stay.
public static class Messenger
{
    public static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

    public static void AddListener(string eventType, Callback handler)
    {
        Add(eventType, handler);
    }

    public static void AddListener<T>(string eventType, Callback<T> handler)
    {
        Add(eventType, handler);
    }

    public static void AddListener<T, U>(string eventType, Callback<T, U> handler)
    {
        Add(eventType, handler);
    }

    public static void AddListener<T, U, V>(string eventType, Callback<T, U, V> handler)
    {
        Add(eventType, handler);
    }

    public static void AddListener<T, U, V, W>(string eventType, Callback<T, U, V, W> handler)
    {
        Add(eventType, handler);
    }

    public static void RemoveListener(string eventType, Callback handler)
    {
        Remove(eventType, handler);
    }

    public static void RemoveListener<T>(string eventType, Callback<T> handler)
    {
        Remove(eventType, handler);
    }

    public static void RemoveListener<T, U>(string eventType, Callback<T, U> handler)
    {
        Remove(eventType, handler);
    }

    public static void RemoveListener<T, U, V>(string eventType, Callback<T, U, V> handler)
    {
        Remove(eventType, handler);
    }

    public static void RemoveListener<T, U, V, W>(string eventType, Callback<T, U, V, W> handler)
    {
        Remove(eventType, handler);
    }

    public static void Broadcast(string eventType)
    {
        var d = Listeners<Callback>(eventType);
        if (d != null)
        {
            d();
        }
    }

    public static void Broadcast<T>(string eventType, T arg1)
    {
        var d = Listeners<Callback<T>>(eventType);
        if (d != null)
        {
            d(arg1);
        }
    }

    public static void Broadcast<T, U>(string eventType, T arg1, U arg2)
    {
        var d = Listeners<Callback<T, U>>(eventType);
        if (d != null)
        {
            d(arg1, arg2);
        }
    }

    public static void Broadcast<T, U, V>(string eventType, T arg1, U arg2, V arg3)
    {
        var d = Listeners<Callback<T, U, V>>(eventType);
        if (d != null)
        {
            d(arg1, arg2, arg3);
        }
    }

    public static void Broadcast<T, U, V, W>(string eventType, T arg1, U arg2, V arg3, W arg4)
    {
        var d = Listeners<Callback<T, U, V, W>>(eventType);
        if (d != null)
        {
            d(arg1, arg2, arg3, arg4);
        }
    }

    static void Add(string eventType, Delegate handler)
    {
        // Re-subscribing keeps exactly one subscription, also after the host has reset the scene events.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        Delegate d;
        if (eventTable.TryGetValue(eventType, out d) && d != null && d.GetType() != handler.GetType())
        {
            // The messenger this imitates throws its own ListenerException here and for a wrong
            // removal signature, and a BroadcastException when a broadcast's signature does not
            // match. This stub throws InvalidOperationException in all three cases.
            throw new InvalidOperationException(string.Format("Attempting to add listener with inconsistent signature for event type {0}. Current listeners have type {1} and listener being added has type {2}",
                eventType, d.GetType().Name, handler.GetType().Name));
        }
        eventTable[eventType] = Delegate.Combine(d, handler);
    }

    static void Remove(string eventType, Delegate handler)
    {
        Delegate d;
        if (!eventTable.TryGetValue(eventType, out d))
        {
            // An unknown event type is ignored here. The imitated messenger throws when asked to
            // remove a listener for an event it does not know.
            return;
        }
        if (d != null && d.GetType() != handler.GetType())
        {
            throw new InvalidOperationException(string.Format("Attempting to remove listener with incorrect signature for event type {0}. Current listeners have type {1} and listener being removed has type {2}",
                eventType, d.GetType().Name, handler.GetType().Name));
        }
        d = Delegate.Remove(d, handler);
        if (d == null)
        {
            eventTable.Remove(eventType);
        }
        else
        {
            eventTable[eventType] = d;
        }
    }

    static T Listeners<T>(string eventType) where T : Delegate
    {
        Delegate d;
        if (!eventTable.TryGetValue(eventType, out d) || d == null)
        {
            return null;
        }
        var typed = d as T;
        if (typed == null)
        {
            throw new InvalidOperationException(string.Format("Broadcasting message \"{0}\" but listeners have a different signature than the broadcaster ({1} expected, {2} registered).",
                eventType, typeof(T).Name, d.GetType().Name));
        }
        return typed;
    }

    /// <summary>
    /// On a level load, the imitated messenger instead clears the whole table except events marked
    /// permanent. This stub has no way to mark an event permanent.
    /// </summary>
    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        foreach (var eventType in new List<string>(eventTable.Keys))
        {
            var d = eventTable[eventType];
            foreach (var handler in d == null ? new Delegate[0] : d.GetInvocationList())
            {
                var owner = handler.Target as UnityEngine.Object;
                if (!(owner is null) && owner == null)
                {
                    d = Delegate.Remove(d, handler);
                }
            }
            if (d == null)
            {
                eventTable.Remove(eventType);
            }
            else
            {
                eventTable[eventType] = d;
            }
        }
    }
}

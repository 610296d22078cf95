using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts every test as a fresh run of the app: nothing loaded, the app's static state as at start,
// new data folders, the Player's scenes registered.
public abstract class EngineTest : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Host.Reset();
        Host.EchoLog = false;
        AppStatics.Restore();
        Directory.CreateDirectory(DataDir);
        Host.SetDataFolders(DataDir, DataDir);
        Host.SetScreen(1280, 720);
        Player.Scenes.Register();
    }

    // A restart of the app on the same device: objects and static state go, files stay.
    protected void Restart()
    {
        Host.Reset();
        Host.EchoLog = false;
        AppStatics.Restore();
        Host.SetDataFolders(DataDir, DataDir);
        Host.SetScreen(1280, 720);
        Player.Scenes.Register();
    }

    public void Dispose()
    {
        Host.Reset();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}

// The values the app's flags, strings, own-class and interface references (singletons, prefs stores,
// the store controller) and engine-object fields hold before anything runs, put back before each
// test; caches (collections, pools) stay as in a warm process.
static class AppStatics
{
    static readonly List<(FieldInfo field, object value)> initial = Capture();

    static List<(FieldInfo, object)> Capture()
    {
        var assembly = typeof(GlobalSingletonBehaviour<>).Assembly;
        var types = new HashSet<Type>();
        foreach (var type in assembly.GetTypes())
        {
            for (var t = type; t != null && t.Assembly == assembly; t = t.BaseType)
                if (!t.ContainsGenericParameters)
                    types.Add(t);
        }
        var fields = new List<(FieldInfo, object)>();
        foreach (var type in types)
        {
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsLiteral || f.IsInitOnly)
                    continue;
                var ft = f.FieldType;
                if (!ft.IsValueType && ft != typeof(string) && ft.Assembly != assembly && !ft.IsInterface && !typeof(UnityEngine.Object).IsAssignableFrom(ft))
                    continue;
                try { fields.Add((f, f.GetValue(null))); }
                catch (TargetInvocationException) { }
            }
        }
        return fields;
    }

    public static void Restore()
    {
        foreach (var (field, value) in initial)
            field.SetValue(null, value);
        Messenger.eventTable.Clear();
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using OVH.StorageServices;
using RENNOVIA.FileStorage;
using RENNOVIA.Services.Shell;
using RESTClient;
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
        Host.SetScreen(1280, 720, 320f);
        Player.Scenes.Register();
    }

    // A restart of the app on the same device: objects and static state go, files stay.
    protected void Restart()
    {
        Host.Reset();
        Host.EchoLog = false;
        AppStatics.Restore();
        Host.SetDataFolders(DataDir, DataDir);
        Host.SetScreen(1280, 720, 320f);
        Player.Scenes.Register();
    }

    // The scene part the purchase path needs: camera, UI container; AppState's boot starts the store proxy.
    protected static GameObject StartScene()
    {
        Player.Scenes.MainCamera();
        var ui = new GameObject("UIContainer");
        Assert.NotNull(AppState.instance);
        Assert.NotNull(Beldero.Utils.MonoBehaviourSingleton<InputMT>.Instance);
        Host.RunFrames(3);
        return ui;
    }

    // The modes' and the Main scene's UI camera.
    protected static Camera UICamera => GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();

    // The Main scene, its start screen settled, and a tap on the gallery plate of the character.
    protected static void OpenPlate(string character)
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(40);
        Tap(Camera.main, GameObject.Find("Plate_" + character));
        Host.RunFrames(2);
    }

    // A one-frame tap at a world point as the camera (the main one when none is named) sees it, then `after` frames.
    protected static void Tap(Vector3 world, Camera cam = null, int after = 1)
    {
        Vector2 screen = (cam ?? Camera.main).WorldToScreenPoint(world);
        Host.SetMouse(screen, true);
        Host.RunFrames(1);
        Host.SetMouse(screen, false);
        Host.RunFrames(after);
    }

    protected static void Tap(Camera cam, GameObject go)
    {
        Tap(go.transform.position, cam);
    }

    // One finger's tap at a screen point.
    protected static void FingerTap(Vector2 screen)
    {
        Host.SetTouches(new Touch { fingerId = 0, position = screen, phase = TouchPhase.Began });
        Host.RunFrames(1);
        Host.SetTouches(new Touch { fingerId = 0, position = screen, phase = TouchPhase.Ended });
        Host.RunFrames(1);
        Host.SetTouches();
        Host.RunFrames(2);
    }

    static void Fingers(float y, TouchPhase phase)
    {
        Host.SetTouches(new Touch { fingerId = 0, position = new Vector2(600f, y), phase = phase }, new Touch { fingerId = 1, position = new Vector2(700f, y), phase = phase });
        Host.RunFrames(1);
    }

    // The parental gate's answer: two fingers from y=500 down to y=380 (the pan is recognized after 0.5 cm;
    // the threshold at 720 px is 24 px).
    protected static void SwipeDown()
    {
        Fingers(500f, TouchPhase.Began);
        for (float y = 490f; y >= 380f; y -= 10f)
        {
            Fingers(y, TouchPhase.Moved);
        }
        Fingers(380f, TouchPhase.Ended);
        Host.SetTouches();
        Host.RunFrames(2);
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
        // The remote-content services keep their lists and caches in statics: blank, as in a new process.
        foreach (var t in new[] { typeof(ShellManager), typeof(ConfigManager), typeof(RemoteSettingsManager), typeof(PathUtil), typeof(Client), typeof(AudioLoader) })
        {
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Where(f => !f.IsLiteral && !f.IsInitOnly))
            {
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : f.FieldType == typeof(string) ? "" : f.FieldType == typeof(AssetBundleCache) ? new AssetBundleCache() : null);
            }
        }
    }
}

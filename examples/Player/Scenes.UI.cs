using System;
using UnityEngine;

namespace Player
{
    // The UI parts of the scenes: the logo's tap and scene fader, the fade-in.
    public static partial class Scenes
    {
        // Adds a component the scene holds by its class name; classes still out of the build are skipped.
        static Component AddPart(GameObject go, string className)
        {
            Type type = typeof(InputMT).Assembly.GetType(className);
            return type == null ? null : go.AddComponent(type);
        }

        // The logo's own parts: a tap (or the scenario's end) loads scene 1 through the scene's fader.
        static void LogoParts(GameObject logo)
        {
            AddPart(logo, "LogoTap");
            var fader = new GameObject("SceneFader");
            AddPart(fader, "SceneFader");
            fader.AddComponent<Fading>();
        }
    }
}

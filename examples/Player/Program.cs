using System;
using System.IO;
using UnityEngine;

namespace Player
{
    // The start: does what Unity does for the scripts (scenes, screen, frames) and prints the log.
    public static class Program
    {
        public static void Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 6f;
            string data = Path.Combine(Path.GetTempPath(), "game-player");
            Directory.CreateDirectory(data);
            Host.SetDataFolders(data, data);
            Host.SetScreen(1280, 720, 320f);
            Host.RemoteSettingsFile = args.Length > 1 && args[1] != "" ? Path.GetFullPath(args[1]) : null; // remote settings JSON (e.g. the storage address)
            if (args.Length > 3)
            {
                Host.Platform = Enum.Parse<RuntimePlatform>(args[3]); // the build's platform (Android, IPhonePlayer)
            }
            Scenes.Register();
            Host.LoadScene(args.Length > 2 ? int.Parse(args[2]) : 0); // the scene to play first, as the editor plays the open one
            Host.RunSeconds(seconds);
            Console.WriteLine($"-- {Time.frameCount} frames, {Time.time:F1} s; active scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
        }
    }
}

using UnityEngine;

namespace Player
{
    // The UI parts: the resources the UI code loads (click sound, the screen-fader overlay) and the main scene's UI
    // (container, settings view, buy menu, back key and its exit dialog, choose screen).
    public static partial class Scenes
    {
        public static void RegisterUI()
        {
            Host.RegisterResource(AppSettings.instance.ui.uriClick, AudioClip.Create("click", 4410, 1, 44100, false));
            var fader = Host.CreatePrefab("MgScreenFader");
            fader.AddComponent<GUITexture>();
            fader.AddComponent<MgScreenFader>();
            Host.RegisterResource("UI/MgScreenFader", fader);
        }
    }
}

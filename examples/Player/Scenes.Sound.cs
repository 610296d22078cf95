using UnityEngine;

namespace Player
{
    // The app's own sound effects as blank clips, at the Resources paths the code plays them by (an animation's sound
    // has the animation's name; the brushes' paint and erase loops are Sounds/paint and Sounds/erase);
    // src/Resources/AudioMixers/AudioMixerGroupSettings.json sends them to the mixer's SFX group.
    public static partial class Scenes
    {
        static readonly string[] SoundPaths = { "Dot_out", "Dot_in", "Select", "Eraser_act", "Bubbles-explosion", "Sounds/paint", "Sounds/erase" };

        static void RegisterSounds()
        {
            foreach (var path in SoundPaths)
            {
                Host.RegisterResource(path, AudioClip.Create(path.Substring(path.LastIndexOf('/') + 1), 44100 / 2, 1, 44100, false));
            }
        }
    }
}

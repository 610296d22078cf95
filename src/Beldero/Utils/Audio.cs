// Plays sound effects by clip or by Resources name through AudioController, routed to the clip's mixer group.
using UnityEngine;

namespace Beldero.Utils
{
    public static class Audio
    {
        // The clip is loaded from Resources by its path; a missing clip plays nothing (animation names double as
        // sound names, and most animations have no sound).
        public static AudioController.Sound PlaySound(string audio_path, float volume = 1f, float speed = 1f, bool speed_is_time = false,
            bool loop = false, float? time_start = null, string group_name = null)
        {
            if (string.IsNullOrEmpty(audio_path))
            {
                return null;
            }
            var clip = Resources.Load<AudioClip>(audio_path);
            return clip != null ? PlaySound(clip, volume, speed, speed_is_time, loop, time_start, group_name) : null;
        }

        // With speed_is_time, speed is the time the clip should last (its pitch becomes length / speed).
        public static AudioController.Sound PlaySound(AudioClip clip, float volume = 1f, float speed = 1f, bool speed_is_time = false,
            bool loop = false, float? time_start = null, string group_name = null)
        {
            if (clip == null)
            {
                return null;
            }
            float pitch = speed_is_time ? (speed != 0f ? clip.length / speed : 1f) : speed;
            string group = group_name ?? AudioMixerGroupSettings.instance.GetAudioMixerGroupName(clip);
            return AudioController.Play(clip, volume, pitch, loop, time_start, group != null ? MageAudioMixer.GetGroup(group) : null);
        }

        public static AudioController.Sound FindSound(AudioClip clip)
        {
            return AudioController.Find(clip);
        }
    }
}

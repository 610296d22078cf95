// Keeps the sounds the app plays (one object with an AudioSource each, gone when the sound ends) and fades them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Beldero.Utils
{
    public static class AudioController
    {
        // A playing sound; it destroys its object when it ends, so `!sound` tells a finished sound.
        public class Sound : MonoBehaviour
        {
            /// <summary>
            /// Set by Play right after the component is added; clip, volume and Update all read it.
            /// </summary>
            AudioSource source;
            float fadeFrom;
            float fadeTo;
            float fadeStart;
            /// <summary>
            /// A negative value means no fade is running; Fade sets it to zero or more.
            /// </summary>
            float fadeDuration = -1f;

            public AudioClip clip
            {
                get { return source.clip; }
            }

            public float volume
            {
                get { return source.volume; }
                set { source.volume = Mathf.Clamp01(value); }
            }

            internal void Play(AudioClip audioClip, float volume, float pitch, bool loop, float? timeStart, AudioMixerGroup group)
            {
                source = gameObject.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.clip = audioClip;
                source.volume = Mathf.Clamp01(volume);
                source.pitch = pitch;
                source.loop = loop;
                source.outputAudioMixerGroup = group;
                // When a start time is given or the pitch is negative, the play position is
                // clamped into the clip's length.
                if (timeStart.HasValue || pitch < 0f)
                {
                    // A negative pitch plays backwards, from the end unless told otherwise.
                    source.time = Mathf.Clamp(timeStart ?? audioClip.length, 0f, audioClip.length);
                }
                source.Play();
            }

            /// <summary>
            /// Only the start point is recorded here; Update does the interpolation each frame, and
            /// a zero duration jumps to the target on the next Update.
            /// </summary>
            internal void Fade(float duration, float target)
            {
                fadeFrom = volume;
                fadeTo = Mathf.Clamp01(target);
                fadeStart = Time.time;
                fadeDuration = duration;
            }

            void Update()
            {
                if (fadeDuration >= 0f)
                {
                    // Example: fading from 1 to 0 over 2 seconds, 1 second in, k is 0.5 and the
                    // volume is 0.5.
                    float k = fadeDuration > 0f ? Mathf.Clamp01((Time.time - fadeStart) / fadeDuration) : 1f;
                    volume = Mathf.Lerp(fadeFrom, fadeTo, k);
                    if (k >= 1f)
                    {
                        fadeDuration = -1f;
                        // Stopping at zero lets the isPlaying check below destroy the object in
                        // the same frame.
                        if (fadeTo <= 0f)
                        {
                            source.Stop();
                        }
                    }
                }
                // A clip that has ended without looping, or a stopped source, removes the sound
                // object.
                if (!source.isPlaying)
                {
                    Destroy(gameObject);
                }
            }

            void OnDestroy()
            {
                // Destruction is the only place a sound leaves the list, so finished sounds drop
                // out without a separate cleanup.
                sounds.Remove(this);
            }
        }

        static readonly List<Sound> sounds = new List<Sound>();

        public static Sound Play(AudioClip clip, float volume, float pitch, bool loop, float? timeStart, AudioMixerGroup group)
        {
            // clip.name is read here, so clip must be non-null; Audio.PlaySound checks this before
            // calling.
            var sound = new GameObject(AppConfig.prefixAutoObject + "sound_" + clip.name).AddComponent<Sound>();
            sound.Play(clip, volume, pitch, loop, timeStart, group);
            sounds.Add(sound);
            return sound;
        }

        // The sound still playing this clip, or null.
        public static Sound Find(AudioClip clip)
        {
            foreach (var sound in sounds)
            {
                // The Unity null check skips entries already destroyed; with several sounds on one
                // clip, the earliest one added wins.
                if (sound && sound.clip == clip)
                {
                    return sound;
                }
            }
            return null;
        }

        // Brings every playing sound to the volume over the duration; sounds faded to 0 stop.
        public static void FadeAll(float duration, float volume)
        {
            foreach (var sound in sounds)
            {
                if (sound)
                {
                    sound.Fade(duration, volume);
                }
            }
        }
    }
}

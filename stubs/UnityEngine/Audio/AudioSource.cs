// Part of the Unity engine stand-in: replaces AudioBehaviour, AudioSource (playing state and time advanced by the frame loop, no sound), AudioClip (length from WAV data) and the audio enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public enum AudioType
    {
        WAV = 20
    }

    public sealed class AudioClip : Object
    {
        [SerializeField] int m_Samples;
        [SerializeField] int m_Channels = 1;
        [SerializeField] int m_Frequency = 44100;

        AudioClip()
        {
        }

        public float length
        {
            get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; }
        }

        /// <summary>
        /// Only the sample, channel and rate counts behind length are kept, and stream is ignored;
        /// Unity instead creates a clip that holds sample data, which GetData and SetData can then
        /// read and write.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException("Invalid AudioClip parameters.");
            }
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
        }

        // A RIFF/WAVE file: channels and rate from "fmt ", sample frames from the size of "data"; null if not a WAV.
        internal static AudioClip FromWav(byte[] d, string name)
        {
            if (d == null || d.Length < 12 || ReadTag(d, 0) != "RIFF" || ReadTag(d, 8) != "WAVE")
            {
                return null;
            }
            int channels = 0, rate = 0, block = 0;
            for (int pos = 12; pos + 8 <= d.Length;)
            {
                string tag = ReadTag(d, pos);
                long size = BitConverter.ToUInt32(d, pos + 4);
                int body = pos + 8;
                if (tag == "fmt " && body + 16 <= d.Length)
                {
                    channels = BitConverter.ToUInt16(d, body + 2);
                    rate = BitConverter.ToInt32(d, body + 4);
                    block = BitConverter.ToUInt16(d, body + 12);
                }
                else if (tag == "data")
                {
                    if (channels <= 0 || rate <= 0 || block <= 0)
                    {
                        return null;
                    }
                    size = Math.Min(size, d.Length - body);
                    return Create(name, (int)(size / block), channels, rate, false);
                }
                pos = (int)Math.Min(int.MaxValue, body + size + (size & 1));
            }
            return null;
        }

        static string ReadTag(byte[] d, int pos)
        {
            return System.Text.Encoding.ASCII.GetString(d, pos, 4);
        }

        internal static Object LoadWavFile(string file, Type type)
        {
            return type.IsAssignableFrom(typeof(AudioClip)) ? FromWav(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file)) : null;
        }
    }

    public class AudioBehaviour : Behaviour
    {
    }

    // Silent: time runs at pitch in real (unscaled) time after LateUpdate; a clip that is not looped stops at its end.
    public sealed class AudioSource : AudioBehaviour
    {
        static readonly List<AudioSource> playing = new List<AudioSource>();
        AudioClip m_Clip;
        float m_Volume = 1f;
        float m_Pitch = 1f;
        bool m_Loop;
        bool m_PlayOnAwake = true;
        float m_MaxDistance = 500f;
        AudioRolloffMode m_RolloffMode;
        float m_Time;
        bool m_Playing;
        bool m_Paused;

        [ModuleInitializer]
        internal static void Init()
        {
            Resources.AddLoader(".wav", AudioClip.LoadWavFile);
            Frame.AfterLateUpdate += Tick;
            Frame.ResetState += () => playing.Clear();
        }

        // A new clip stops what was playing.
        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (!ReferenceEquals(m_Clip, value))
                {
                    Stop();
                    m_Clip = value;
                }
            }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set { m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public float maxDistance
        {
            get { return m_MaxDistance; }
            set { m_MaxDistance = Math.Max(0f, value); }
        }

        public AudioRolloffMode rolloffMode
        {
            get { return m_RolloffMode; }
            set { m_RolloffMode = value; }
        }

        // Silent here: the group is kept for the code that reads it back.
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float time
        {
            get { return m_Time; }
            set { m_Time = m_Clip == null ? 0f : Mathf.Clamp(value, 0f, m_Clip.length); }
        }

        public bool isPlaying
        {
            get { return m_Playing && !m_Paused; }
        }

        // Restarts a playing source, resumes a paused one, else starts at time (0 after Stop).
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (m_Clip == null)
            {
                return;
            }
            if (isPlaying)
            {
                m_Time = 0f;
            }
            m_Playing = true;
            m_Paused = false;
            if (!playing.Contains(this))
            {
                playing.Add(this);
            }
        }

        public void Pause()
        {
            m_Paused = m_Playing;
        }

        public void Stop()
        {
            m_Playing = m_Paused = false;
            m_Time = 0f;
            playing.Remove(this);
        }

        void OnEnable()
        {
            if (m_PlayOnAwake && m_Clip != null)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }

        internal override void AfterClone(Object original)
        {
            m_Playing = m_Paused = false;
            m_Time = 0f;
        }

        static void Tick()
        {
            float dt = Time.unscaledDeltaTime;
            foreach (var s in playing.ToArray())
            {
                if (s.destroyed || s.m_Clip == null || !s.isActiveAndEnabled)
                {
                    s.Stop();
                    continue;
                }
                if (s.m_Paused)
                {
                    continue;
                }
                float len = s.m_Clip.length;
                float t = s.m_Time + dt * s.m_Pitch;
                if (t >= 0f && t < len)
                {
                    s.m_Time = t;
                }
                else if (s.m_Loop && len > 0f)
                {
                    t %= len;
                    s.m_Time = t < 0f ? t + len : t;
                }
                else
                {
                    s.Stop();
                }
            }
        }
    }
}

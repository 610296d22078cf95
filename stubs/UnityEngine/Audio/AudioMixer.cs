// Part of the Unity engine stand-in: replaces UnityEngine.Audio.AudioMixer and AudioMixerGroup (group paths and exposed parameters, no sound).
using System;
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    // Loaded as a JSON asset, e.g. {"m_Script":"AudioMixer","m_Groups":["Master","Master/Music"],
    // "m_Parameters":[{"name":"MusicVolume","value":0}]}: group paths from the master group down, and the
    // exposed parameters with their initial values.
    public class AudioMixer : Object
    {
        [Serializable]
        struct Parameter
        {
            public string name;
            public float value;
        }

        [SerializeField] string[] m_Groups = { "Master" };
        [SerializeField] Parameter[] m_Parameters = new Parameter[0];
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        List<KeyValuePair<string, AudioMixerGroup>> m_GroupObjects;

        AudioMixer()
        {
        }

        // Groups whose path contains subPath (case-insensitive); an empty subPath gives them all.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (m_GroupObjects == null)
            {
                m_GroupObjects = new List<KeyValuePair<string, AudioMixerGroup>>();
                foreach (var path in m_Groups ?? new string[0])
                {
                    var g = new AudioMixerGroup { name = path.Substring(path.LastIndexOf('/') + 1) };
                    if (isAsset)
                    {
                        g.MarkAsset();
                    }
                    m_GroupObjects.Add(new KeyValuePair<string, AudioMixerGroup>(path, g));
                }
            }
            var found = new List<AudioMixerGroup>();
            foreach (var p in m_GroupObjects)
            {
                if (string.IsNullOrEmpty(subPath) || p.Key.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    found.Add(p.Value);
                }
            }
            return found.ToArray();
        }

        bool Exposed(string name, out float initial)
        {
            foreach (var p in m_Parameters ?? new Parameter[0])
            {
                if (p.name == name)
                {
                    initial = p.value;
                    return true;
                }
            }
            initial = 0f;
            return false;
        }

        public bool SetFloat(string name, float value)
        {
            float initial;
            if (!Exposed(name, out initial))
            {
                return false;
            }
            // The value is only stored here and no audio is mixed, whereas in Unity setting an
            // exposed parameter changes the mixer's output.
            m_Values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (!Exposed(name, out value))
            {
                return false;
            }
            float set;
            if (m_Values.TryGetValue(name, out set))
            {
                value = set;
            }
            return true;
        }

        // Back to the initial value.
        public bool ClearFloat(string name)
        {
            float initial;
            m_Values.Remove(name);
            return Exposed(name, out initial);
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup()
        {
        }
    }
}

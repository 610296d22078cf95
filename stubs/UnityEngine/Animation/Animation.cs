// Part of the Unity engine stand-in: replaces the legacy Animation component, AnimationState, TrackedReference and PlayMode (states advanced by the frame loop, wrap modes, events).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    // A handle to engine-owned data: equal to null once its owner is gone.
    public class TrackedReference
    {
        internal virtual bool IsAlive
        {
            get { return true; }
        }

        public static bool operator ==(TrackedReference x, TrackedReference y)
        {
            bool xNull = x is null || !x.IsAlive;
            bool yNull = y is null || !y.IsAlive;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(TrackedReference x, TrackedReference y)
        {
            return !(x == y);
        }

        public override bool Equals(object o)
        {
            return (o == null || o is TrackedReference) && this == (TrackedReference)o;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public static implicit operator bool(TrackedReference exists)
        {
            return !(exists is null) && exists.IsAlive;
        }
    }

    public sealed class AnimationState : TrackedReference
    {
        internal Animation m_Animation;
        internal AnimationClip m_Clip;
        internal string m_Name;
        internal float m_Time;
        internal float m_Speed = 1f;
        internal bool m_Enabled;
        // Set when the state starts playing: events at the start time fire on its first step.
        internal bool m_Starting;
        internal WrapMode m_WrapMode;

        internal AnimationState(Animation animation, AnimationClip clip, string name)
        {
            m_Animation = animation;
            m_Clip = clip;
            m_Name = name;
            m_WrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : animation.m_WrapMode;
        }

        internal override bool IsAlive
        {
            get { return !(m_Animation is null) && !m_Animation.destroyed && m_Animation.m_States.Exists(s => ReferenceEquals(s, this)); }
        }

        public string name
        {
            get { return m_Name; }
        }

        public AnimationClip clip
        {
            get { return m_Clip; }
        }

        public float length
        {
            get { return m_Clip == null ? 0f : m_Clip.length; }
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? m_Time / length : 0f; }
            set { m_Time = value * length; }
        }

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public float normalizedSpeed
        {
            get { return length > 0f ? m_Speed / length : 0f; }
            set { m_Speed = value * length; }
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Starting |= value && !m_Enabled;
                m_Enabled = value;
            }
        }

        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }

        internal WrapMode EffectiveWrap
        {
            get
            {
                var w = m_WrapMode != WrapMode.Default ? m_WrapMode : m_Animation.m_WrapMode;
                return w == WrapMode.Default ? WrapMode.Once : w;
            }
        }

        // One frame of playback: time moves by speed, crossed events fire, Once stops at its end (rewound).
        internal void Step(float dt)
        {
            bool starting = m_Starting;
            m_Starting = false;
            float before = m_Time;
            float after = before + dt * m_Speed;
            var wrap = EffectiveWrap;
            m_Time = after;
            Playback.FireEvents(m_Animation, m_Clip, before, after, wrap, starting);
            if (m_Time != after || !m_Enabled || wrap != WrapMode.Once)
            {
                return;
            }
            float len = length;
            if (m_Speed >= 0f ? after >= len : after <= 0f)
            {
                if (m_Clip != null)
                {
                    m_Clip.Apply(m_Animation.gameObject, m_Speed >= 0f ? len : 0f);
                }
                m_Enabled = false;
                m_Time = 0f;
            }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        internal static readonly List<Animation> active = new List<Animation>();
        internal List<AnimationState> m_States = new List<AnimationState>();
        internal WrapMode m_WrapMode;
        AnimationClip m_Clip;
        bool m_PlayAutomatically = true;

        // The default clip; a clip set here gets a state of its name if it has none.
        public AnimationClip clip
        {
            get { return m_Clip; }
            set
            {
                m_Clip = value;
                if (value != null && Find(value.name) is null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        public bool playAutomatically
        {
            get { return m_PlayAutomatically; }
            set { m_PlayAutomatically = value; }
        }

        // Sets the wrap mode of the component and of every state it has.
        public WrapMode wrapMode
        {
            get { return m_WrapMode; }
            set
            {
                m_WrapMode = value;
                foreach (var s in m_States)
                {
                    s.m_WrapMode = value;
                }
            }
        }

        public bool isPlaying
        {
            get { return m_States.Exists(s => s.m_Enabled); }
        }

        public AnimationState this[string name]
        {
            get { return Find(name); }
        }

        AnimationState Find(string name)
        {
            return m_States.Find(s => s.m_Name == name);
        }

        public bool IsPlaying(string name)
        {
            var s = Find(name);
            return !(s is null) && s.m_Enabled;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                Debug.LogError("AddClip: the clip is null.");
                return;
            }
            var state = new AnimationState(this, clip, newName);
            int i = m_States.FindIndex(s => s.m_Name == newName);
            if (i < 0)
            {
                m_States.Add(state);
            }
            else
            {
                m_States[i] = state;
            }
        }

        public AnimationClip GetClip(string name)
        {
            var s = Find(name);
            return s is null ? null : s.m_Clip;
        }

        public bool Play()
        {
            return m_Clip != null && Play(m_Clip.name, PlayMode.StopSameLayer);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        // Plays the state from its current time (a time set just before is kept); the others stop (one layer here).
        public bool Play(string animation, PlayMode mode)
        {
            var state = Find(animation);
            if (state is null)
            {
                Debug.LogWarning("The AnimationState '" + animation + "' could not be played because it couldn't be found!");
                return false;
            }
            // The mode argument is never read, so every other enabled state stops and rewinds, as
            // with StopAll; in Unity, StopSameLayer leaves states on other layers playing.
            foreach (var s in m_States)
            {
                if (!ReferenceEquals(s, state) && s.m_Enabled)
                {
                    s.m_Enabled = false;
                    s.m_Time = 0f;
                }
            }
            state.enabled = true;
            return true;
        }

        // Stopping rewinds.
        public void Stop()
        {
            foreach (var s in m_States)
            {
                s.m_Enabled = false;
                s.m_Time = 0f;
            }
        }

        public void Stop(string name)
        {
            var s = Find(name);
            if (!(s is null))
            {
                s.m_Enabled = false;
                s.m_Time = 0f;
            }
        }

        // Applies the enabled states at their current time.
        public void Sample()
        {
            // Each enabled state is applied in list order at full strength, so when several are
            // enabled the last one wins; Unity blends enabled states by their weights.
            foreach (var s in m_States.ToArray())
            {
                if (s.m_Enabled && s.m_Clip != null)
                {
                    s.m_Clip.Apply(gameObject, Playback.Wrap(s.m_Time, s.length, s.EffectiveWrap));
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return m_States.ToArray().GetEnumerator();
        }

        void OnEnable()
        {
            if (!active.Contains(this))
            {
                active.Add(this);
            }
            if (m_PlayAutomatically && m_Clip != null)
            {
                Play();
            }
        }

        void OnDisable()
        {
            active.Remove(this);
        }

        internal void Advance(float dt)
        {
            foreach (var s in m_States.ToArray())
            {
                if (s.m_Enabled && !destroyed)
                {
                    s.Step(dt);
                }
            }
            if (!destroyed)
            {
                Sample();
            }
        }
    }
}

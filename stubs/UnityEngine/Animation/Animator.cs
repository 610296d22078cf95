// Part of the Unity engine stand-in: replaces Animator (one layer; its states are the clips of its controller), AnimatorStateInfo, AnimatorClipInfo and RuntimeAnimatorController.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    // The states of an Animator: one per clip, named after it. The host makes one as the editor would
    // (new RuntimeAnimatorController(clips) or a JSON asset) and sets Animator.runtimeAnimatorController.
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_AnimationClips = new AnimationClip[0];

        RuntimeAnimatorController()
        {
        }

        public RuntimeAnimatorController(params AnimationClip[] clips)
        {
            m_AnimationClips = (AnimationClip[])(clips ?? new AnimationClip[0]).Clone();
        }

        public AnimationClip[] animationClips
        {
            get { return (AnimationClip[])m_AnimationClips.Clone(); }
        }
    }

    public struct AnimatorStateInfo
    {
        int m_FullPath;
        int m_Name;
        float m_NormalizedTime;
        float m_Length;

        internal AnimatorStateInfo(string name, float normalizedTime, float length)
        {
            m_FullPath = Animator.StringToHash(Animator.LayerPrefix + name);
            m_Name = Animator.StringToHash(name);
            m_NormalizedTime = normalizedTime;
            m_Length = length;
        }

        public int fullPathHash
        {
            get { return m_FullPath; }
        }

        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }

        public float length
        {
            get { return m_Length; }
        }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return m_FullPath != 0 && (h == m_FullPath || h == m_Name);
        }
    }

    public struct AnimatorClipInfo
    {
        AnimationClip m_Clip;

        internal AnimatorClipInfo(AnimationClip clip)
        {
            m_Clip = clip;
        }

        public AnimationClip clip
        {
            get { return m_Clip; }
        }
    }

    // Starts in the first clip's state when enabled; advanced by the frame loop (and by Update(dt)) at speed.
    // A looping clip loops; any other holds its last frame. normalizedTime is not wrapped, as in Unity.
    public class Animator : Behaviour
    {
        internal const string LayerPrefix = "Base Layer.";
        internal static readonly List<Animator> active = new List<Animator>();
        RuntimeAnimatorController m_Controller;
        float m_Speed = 1f;
        AnimationClip m_State;
        float m_Time;
        bool m_Starting;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                EnterDefault();
            }
        }

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        // CRC-32 of the UTF-8 text.
        public static int StringToHash(string name)
        {
            return (int)Crc32.Compute(Encoding.UTF8.GetBytes(name ?? ""));
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        // A normalizedTime of -Infinity keeps the time when the state is already the current one.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            AnimationClip found = null;
            if (m_Controller != null)
            {
                foreach (var c in m_Controller.animationClips)
                {
                    if (c != null && (StringToHash(c.name) == stateNameHash || StringToHash(LayerPrefix + c.name) == stateNameHash))
                    {
                        found = c;
                        break;
                    }
                }
            }
            if (found == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (found != m_State)
                {
                    m_Time = 0f;
                    m_Starting = true;
                }
            }
            else
            {
                m_Time = normalizedTime * found.length;
                m_Starting = true;
            }
            m_State = found;
        }

        public void Update(float deltaTime)
        {
            if (m_State == null)
            {
                return;
            }
            bool loop = m_State.wrapMode == WrapMode.Loop;
            float before = m_Time;
            m_Time += deltaTime * m_Speed;
            bool starting = m_Starting;
            m_Starting = false;
            Playback.FireEvents(this, m_State, before, m_Time, loop ? WrapMode.Loop : WrapMode.ClampForever, starting);
            if (m_State != null && !destroyed)
            {
                m_State.Apply(gameObject, Playback.Wrap(m_Time, m_State.length, loop ? WrapMode.Loop : WrapMode.ClampForever));
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (m_State == null)
            {
                return default(AnimatorStateInfo);
            }
            float len = m_State.length;
            return new AnimatorStateInfo(m_State.name, len > 0f ? m_Time / len : 0f, len);
        }

        // No transitions here: there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return default(AnimatorStateInfo);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return m_State == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(m_State) };
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        void EnterDefault()
        {
            var clips = m_Controller == null ? new AnimationClip[0] : m_Controller.animationClips;
            m_State = clips.Length > 0 ? clips[0] : null;
            m_Time = 0f;
            m_Starting = true;
        }

        // Re-enabling resets the Animator to its default state, as Unity does.
        void OnEnable()
        {
            EnterDefault();
            if (!active.Contains(this))
            {
                active.Add(this);
            }
        }

        void OnDisable()
        {
            active.Remove(this);
        }
    }
}

// Replacement for the parts of I2 SmartEdge that src/I2/SmartEdge builds on: SE_AnimSequence, SE_Animation, SmartEdge, DRandom, MathUtils.
using UnityEngine;

namespace I2.SmartEdge
{
    // One animated property over a range of characters: element i starts mElementDelay later than element i-1
    // (from mDelay on) and runs for _Duration seconds; a negative _Duration never ends.
    public abstract class SE_AnimSequence
    {
        public enum eAnimBlendMode
        {
            Explicit,
            Relative
        }

        public bool _Enabled = true;
        public float _Duration = 1f;
        public eAnimBlendMode _AnimBlend_From = eAnimBlendMode.Explicit;
        public eAnimBlendMode _AnimBlend_To = eAnimBlendMode.Explicit;
        public AnimationCurve _EasingCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

        public float mDelay;
        public float mElementDelay;
        public int mElementRangeStart;
        // A negative end means "to the last element".
        public int mElementRangeEnd = -1;
        // When the last element ends (negative when the sequence never ends); set by InitTimes.
        public float mTotalTime;

        public virtual bool IsPlaying(SE_Animation anim)
        {
            return _Enabled && anim.mTime >= mDelay && (mTotalTime < 0 || anim.mTime <= mTotalTime);
        }

        // Fits the element range to nElements and computes mTotalTime.
        public virtual void InitTimes(SmartEdge se, SE_Animation anim, int sequenceIndex, int nElements)
        {
            if (mElementRangeEnd < 0 || mElementRangeEnd > nElements)
            {
                mElementRangeEnd = nElements;
            }
            mElementRangeStart = Mathf.Clamp(mElementRangeStart, 0, mElementRangeEnd);
            int count = mElementRangeEnd - mElementRangeStart;
            mTotalTime = _Duration < 0 ? -1f : mDelay + mElementDelay * Mathf.Max(0, count - 1) + _Duration;
        }

        public abstract void PostInitTimes(SmartEdge se, SE_Animation anim, int sequenceIndex, int nElements);

        public abstract void InitValues(SmartEdge se, SE_Animation anim, int sequenceIndex, int nElements);

        public abstract void Apply(SmartEdge se, SE_Animation anim, int sequenceIndex);

        // Differs per sequence of an animation and stays the same between runs.
        public int GetRandomSeed(SE_Animation anim)
        {
            return anim.mRandomSeed + 7919 * System.Array.IndexOf(anim._Sequences, this);
        }

        // 0..1 through the element's own window at the given time (looping when the sequence never ends).
        public float GetProgress(float time, SmartEdge se, SE_Animation anim, int elementID)
        {
            float local = time - mDelay - mElementDelay * Mathf.Max(0, elementID - mElementRangeStart);
            if (local <= 0f)
            {
                return 0f;
            }
            float duration = Mathf.Abs(_Duration);
            if (duration <= 0f)
            {
                return 1f;
            }
            return _Duration < 0 ? Mathf.Repeat(local, duration) / duration : Mathf.Clamp01(local / duration);
        }
    }

    // A timeline of sequences played on a SmartEdge; mTime is the time since it started.
    public class SE_Animation
    {
        public SE_AnimSequence[] _Sequences = new SE_AnimSequence[0];
        public float mTime;
        public int mRandomSeed;
    }

    // The text effect component: the characters of its text and their overall bounds.
    public class SmartEdge : MonoBehaviour
    {
        public SE_CharacterList mCharacters = new SE_CharacterList();
        public Vector2 mAllCharactersMin;
        public Vector2 mAllCharactersMax;
    }

    public class SE_CharacterList
    {
        public SE_Character[] Buffer = new SE_Character[0];

        public int Size
        {
            get { return Buffer.Length; }
        }
    }

    // Repeatable pseudo-random numbers from a seed.
    public static class DRandom
    {
        public static float Get01(int seed)
        {
            uint x = (uint)seed * 747796405u + 2891336453u;
            x = ((x >> (int)((x >> 28) + 4u)) ^ x) * 277803737u;
            x ^= x >> 22;
            return x / 4294967295f;
        }
    }

    public static class MathUtils
    {
        public static readonly Vector3 v3zero = Vector3.zero;

        // Scratch vector, overwritten by each user.
        public static Vector3 tempV3;
    }
}

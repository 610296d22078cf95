/*
 * Wraps either a legacy Animation component or an Animator behind one abstract playback interface,
 * so callers can read and set time, speed and wrap mode without knowing which one an object
 * carries. Create picks the concrete wrapper from the components on the object, preferring
 * Animation when both are present, and returns null whenever no usable wrapper results.
 * WrapAnimTime and isActive are shared helpers built only on the abstract members, so they work
 * the same for either wrapper.
 */
using UnityEngine;

namespace Beldero.Utils
{
    public abstract class AnimBasic
    {
        public abstract float length { get; }

        public string anim_name;

        public bool anim_was_specified;

        public abstract float speed { get; set; }

        public abstract float normalizedSpeed { get; set; }

        public abstract float time { get; set; }

        public abstract float normalizedTime { get; set; }

        public abstract WrapMode wrapMode { get; set; }

        public abstract AnimationClip clip { get; }

        public abstract Transform transform { get; }

        public abstract GameObject gameObject { get; }

        public abstract bool enabled { get; set; }

        public abstract bool isPlaying { get; }


        public abstract void Play(float anim_speed, bool speed_is_time);

        public abstract void Stop();

        public abstract void Update();

        /// <summary>
        /// Returns null in three cases: a null object (logged), a wrapper whose anim_name comes
        /// back null or empty after construction, or an object with neither component (logged only
        /// in debug builds). Callers must therefore null-check the result before use.
        /// </summary>
        public static AnimBasic Create(GameObject obj, string anim_name)
        {
            if (obj == null)
            {
                Debug.LogError("Attempt to get \"" + anim_name + "\" animation state of null object");
                return null;
            }
            var anim_comp = obj.GetComponent<Animation>();
            if (anim_comp != null)
            {
                var anim_basic = new AnimOld(anim_comp, anim_name);
                // don't return info if anim was not found
                if (string.IsNullOrEmpty(anim_basic.anim_name))
                    return null;

                return anim_basic;
            }
            var animator = obj.GetComponent<Animator>();
            if (animator != null)
            {
                var anim_basic = new AnimNew(animator, anim_name);
                if (string.IsNullOrEmpty(anim_basic.anim_name))
                    return null;

                return anim_basic;
            }
            if (Debug.isDebugBuild)
            {
                Debug.LogError(string.Format("anim {0}: object {1} has no Animation or Animator component!",
                    anim_name, obj.name));
            }
            return null;
        }

        /// <summary>
        /// Maps the raw playback time into the clip's range by wrap mode. Example with length 2:
        /// Loop turns 5.5 into 1.5 and -0.5 into 1.5; PingPong turns 3 into 4 - 3 = 1; every other
        /// mode clamps, so 5.5 becomes 2. With a length of 0, the Loop and PingPong branches take a
        /// float remainder by zero and give NaN.
        /// </summary>
        public float WrapAnimTime()
        {
            var t = time;
            var dur = length;
            // A Default mode on the wrapper defers to the clip's own wrap mode. If the clip is
            // also Default, control falls through to the clamping branch.
            var wrap = wrapMode == WrapMode.Default ? clip.wrapMode : wrapMode;
            switch (wrap)
            {
                case WrapMode.Loop:
                    t = t % dur;
                    if (t < 0.0f)
                        t += dur;
                    break;
                case WrapMode.PingPong:
                    var doubledur = 2.0f * dur;
                    t = t % doubledur;
                    if (t < 0.0f)
                        t += doubledur;
                    // The second half of the doubled period runs backwards, so the time is
                    // mirrored back into the range 0 to dur.
                    if (t > dur)
                        t = doubledur - t;
                    break;
                default:
                    t = Mathf.Clamp(t, 0.0f, dur);
                    break;
            }
            return t;
        }

        public bool isActive
        {
            // The bool cast uses Unity's object test, which is false for a destroyed GameObject as
            // well as for null, so the later checks never touch a dead object.
            get { return (bool)gameObject && gameObject.activeInHierarchy && enabled; }
        }
    }
}

/*
 * Keeps a character animation and the dance buttons' and radio's animations in time with a looping
 * sound track. AnimInfo turns beat time into clip time through accent frames, SoundInfo tracks
 * real time since a track started, and MathAnimSpeed fits whole clip loops to a tact. PlayAnim
 * starts a coroutine that waits for a tact boundary, nearly freezes each clip and then sets its
 * time by hand every frame. PlaySound re-derives speed and origin so the pose keeps its phase.
 */
using System.Collections;
using UnityEngine;

public class Caltavel_Info : MonoBehaviour
{
    /// <summary>
    /// Clip timing at a fixed 60 frames per second. The accents split the loop into segments, and
    /// each segment gets an equal share of beat time whatever its frame count.
    /// </summary>
    [System.Serializable]
    public class AnimInfo
    {
        public string animName = "dummyAnim";

        public float[] targetSpeed = new float[3] { 1f, 1f, 1f };

        public int lengthFrames = 60;

        public int[] accentFrames = new int[4] { 15, 30, 45, 60 };

        public int segmentCount => accentFrames.Length;

        public int deltaLastAccentFrames => lengthFrames - accentFrames[accentFrames.Length - 1];

        public float deltaLastAccentTime => (float)deltaLastAccentFrames / 60f;

        public float lastAccentSpeed => (float)(deltaLastAccentFrames + accentFrames[0]) / lengthSec * (float)accentFrames.Length / 60f;

        public float lengthSec
        {
            get
            {
                if (segmentCount != 0)
                {
                    return (float)lengthFrames / 60f;
                }
                return -1f;
            }
        }

        /// <summary>
        /// Maps beat time to clip seconds by cutting beat time into equal slices and spreading each
        /// slice linearly between two accents. With 60 frames and accents {10, 20, 40, 50},
        /// soundTime 0.1 gives position 0.4, segment 0, start -10 and frame -2, wrapped to 58, so
        /// 0.967 s.
        /// </summary>
        public float time(float soundTime)
        {
            if (segmentCount == 0)
            {
                return 0f;
            }
            float position = soundTime * (float)segmentCount / lengthSec;
            int segment = (int)position % segmentCount;
            float fraction = position - (float)(int)position;
            // Segment 0 starts at the last accent moved back one loop, so negative frames can come
            // out here; the step below wraps them.
            float startFrame = ((segment != 0) ? ((float)accentFrames[segment - 1]) : ((float)(-deltaLastAccentFrames)));
            float segmentFrames = (float)accentFrames[segment] - startFrame;
            float frame = startFrame + segmentFrames * fraction;
            if (frame < 0f)
            {
                frame += lengthFrames;
            }
            return frame / 60f;
        }
    }

    /// <summary>
    /// Tact clock for one track: tactTime is 12 / 32 = 0.375 s with the defaults, and the
    /// properties measure real time from the last InitTime call.
    /// </summary>
    [System.Serializable]
    public class SoundInfo
    {
        public float initTime;

        public string soundName = "dummySound";

        public float length = 12f;

        public int tactCount = 32;

        public void InitTime()
        {
            initTime = Time.realtimeSinceStartup;
        }

        public float playingTime => Time.realtimeSinceStartup - initTime;

        public float tactTime => length / (float)tactCount;

        public float currTactTime => playingTime % tactTime;

        public float delayTactTime => tactTime - currTactTime;
    }

    public AnimInfo[] _animInfo;

    public SoundInfo[] _soundInfo;

    [HideInInspector]
    public AnimInfo _currAnim;

    [HideInInspector]
    public SoundInfo _currSound;

    public Animation _anim;

    public AudioSource _sound;

    public Caltavel_Buttons_Anim _buttonsController;

    public static Caltavel_Info Instance;

    private bool first;

    private int _numSound;

    private Coroutine currPlayAnim;

    private float animInitTime;

    private float animSpeed;

    /// <summary>
    /// The index wraps modulo the track count, the tact clock restarts with the track, and the
    /// clip's speed and origin are re-derived for the new tempo.
    /// </summary>
    public void PlaySound(int n)
    {
        _numSound = n % _soundInfo.Length;
        _currSound = _soundInfo[n % _soundInfo.Length];
        _sound.clip = Resources.Load<AudioClip>("Sounds/" + _currSound.soundName);
        _sound.Play();
        _currSound.InitTime();
        RecalculateAnimParams();
    }

    /// <summary>
    /// A clip still playing gets its speed back from the 0.001 freeze, so it runs on by itself
    /// while the new coroutine waits for it to end.
    /// </summary>
    public void PlayAnim(int n)
    {
        if (currPlayAnim != null)
        {
            StopCoroutine(currPlayAnim);
        }
        if (_anim.isPlaying)
        {
            _anim[_currAnim.animName].speed = animSpeed;
            _anim.clip.wrapMode = WrapMode.Default;
        }
        _anim.clip.wrapMode = WrapMode.Default;
        _currAnim = _animInfo[n % _animInfo.Length];
        first = true;
        currPlayAnim = StartCoroutine(PlayAnim());
    }

    private void RecalculateAnimParams()
    {
        RecalculateAnimParams(_anim, _currAnim, _currSound, out animSpeed, out animInitTime);
    }

    /// <summary>
    /// While the clip plays, finds the accent segment that holds its frame and backdates
    /// animInitTime so that SampleAnim at the new speed lands on that same point. Otherwise it
    /// yields speed 1 and origin 0.
    /// </summary>
    public void RecalculateAnimParams(Animation anim, AnimInfo animInfo, SoundInfo soundInfo, out float animSpeed, out float animInitTime)
    {
        if (animInfo == null || !anim.IsPlaying(animInfo.animName))
        {
            animSpeed = 1f;
            animInitTime = 0f;
            return;
        }
        animSpeed = MathAnimSpeed(anim, _currSound, _currAnim.targetSpeed[_numSound]);
        AnimationState animationState = anim[animInfo.animName];
        float time = animationState.time;
        int[] accentFrames = animInfo.accentFrames;
        int lengthFrames = animInfo.lengthFrames;
        int segment = 0;
        float frame = time * 60f;
        for (int i = 0; i < accentFrames.Length; i++)
        {
            if (frame > (float)accentFrames[i])
            {
                segment = i + 1;
            }
        }
        float prevAccent = ((segment != 0) ? ((float)accentFrames[segment - 1]) : ((float)accentFrames[accentFrames.Length - 1] - (float)lengthFrames));
        float nextAccent = ((segment != accentFrames.Length) ? ((float)accentFrames[segment]) : ((float)lengthFrames + (float)accentFrames[0]));
        // Each segment gets equal beat time. With 60 frames and accents at 15, 30, 45 and 60,
        // frame 22.5 is segment 1, halfway to 30, so 1.5 × 60 / 4 / 60 = 0.375 s of beat time,
        // which is then divided by animSpeed.
        float elapsed = ((float)(segment + (frame - prevAccent) / (nextAccent - prevAccent)) * (float)lengthFrames / (float)accentFrames.Length / 60f / animSpeed);
        animInitTime = Time.realtimeSinceStartup - elapsed;
    }

    private float MathAnimSpeed()
    {
        return MathAnimSpeed(_anim, _currSound, _currAnim.targetSpeed[_numSound]);
    }

    /// <summary>
    /// Starts at the speed that plays one clip per tact, then doubles or halves it until it falls
    /// within roughly two thirds to four thirds of targetSpd. A 1.5 s clip on a 0.375 s tact starts
    /// at 4 and, for target 1, halves twice to 1.
    /// </summary>
    public static float MathAnimSpeed(Animation anim, SoundInfo sound, float targetSpd)
    {
        float speed = 0f;
        speed = anim.clip.length / sound.tactTime;
        while (speed < 0.666f * targetSpd)
        {
            speed *= 2f;
        }
        while (speed > 1.333f * targetSpd)
        {
            speed /= 2f;
        }
        return speed;
    }

    private IEnumerator PlayAnim()
    {
        _anim.wrapMode = WrapMode.Once;
        while (_anim.isPlaying)
        {
            yield return new WaitForEndOfFrame();
        }
        while (_currSound.currTactTime > Time.deltaTime * 2f)
        {
            yield return new WaitForEndOfFrame();
        }
        _anim.clip = Resources.Load<AnimationClip>("Animation/" + _currAnim.animName);
        _anim[_currAnim.animName].time = 0f;
        _anim.Sample();
        // A near-zero speed keeps the clip playing, so IsPlaying holds for RecalculateAnimParams,
        // while the per-frame sampling sets its time.
        _anim[_currAnim.animName].speed = 0.001f;
        _anim.Play();
        if (_buttonsController._lastIndex >= 0)
        {
            Animation animation = _buttonsController._buttons[_buttonsController._lastIndex];
            animation[animation.clip.name].speed = 0.001f;
            animation.Play();
        }
        Animation butAnimRad = _buttonsController.radio;
        butAnimRad[butAnimRad.clip.name].speed = 0.001f;
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(1f, delegate
        {
            butAnimRad.Play();
        }));
        // Backdating by the time already spent in the tact puts beat time 0 on the tact start. The
        // buttons' origin also moves back by their last-accent gap.
        animInitTime = Time.realtimeSinceStartup - _currSound.currTactTime;
        _buttonsController._animInitTime = Time.realtimeSinceStartup - _currSound.currTactTime - _buttonsController._animInfo.deltaLastAccentTime;
        animSpeed = MathAnimSpeed();
        _buttonsController._animSpeed = MathAnimSpeed(_buttonsController.radio, _currSound, _buttonsController._animInfoRadio.targetSpeed[_numSound]);
        while (true)
        {
            // Beat time 0 maps to the last accent frame, so the main clip keeps its frame-0 pose
            // until that gap has passed in real seconds.
            if (Time.realtimeSinceStartup - animInitTime > _currAnim.deltaLastAccentTime)
            {
                SampleAnim();
            }
            Caltavel_Buttons_Anim buttons = _buttonsController;
            if (_buttonsController._lastIndex >= 0)
            {
                if (!buttons._buttons[buttons._lastIndex].isPlaying && first)
                {
                    StartCoroutine(MgCoroutineHelper.WaitThenCallback(3f, delegate
                    {
                        buttons._buttons[buttons._lastIndex].Play();
                    }));
                    first = false;
                }
                SampleAnim(buttons._buttons[buttons._lastIndex], buttons._animInfo, buttons._animSpeed, buttons._animInitTime);
            }
            SampleAnim(buttons.radio, buttons._animInfoRadio, buttons._animSpeed, buttons._animInitTime);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Works in real time, so Time.timeScale has no effect: beat time is the real seconds since
    /// initTime multiplied by spd.
    /// </summary>
    public static void SampleAnim(Animation anim, AnimInfo animInfo, float spd, float initTime)
    {
        float time = (Time.realtimeSinceStartup - initTime) * spd;
        time = animInfo.time(time);
        anim[animInfo.animName].time = time;
        anim.Sample();
    }

    private void SampleAnim()
    {
        SampleAnim(_anim, _currAnim, animSpeed, animInitTime);
    }

    /// <summary>
    /// After 0.5 s, the AudioSource set in the inspector is replaced by one on a scene object found
    /// by name.
    /// </summary>
    private void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        }
        _buttonsController._persInfo = this;
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(0.5f, delegate
        {
            _sound = GameObject.Find("_fvtAuto_audioFon").GetComponent<AudioSource>();
        }));
    }
}

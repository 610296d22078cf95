/*
 * Keeps an animation in step with a background track split into equal tacts by computing, on
 * request, which tact is playing and where in it, then posing the animation at the matching time.
 * The public steps share private fields and depend on earlier ones: LengthOfTact caches the
 * Animation and tact length; InsteadAudioFonTime and FactNumOfTact measure elapsed time;
 * CountOfTactInOneAnim and CurrNumTactOfAnim place it within the current animation; PartOfTact,
 * CoefForTact and TimeOfAnim turn that into an animation time; and SampleOfAnim applies it. A
 * queued nextAnimBasic replaces the current one at the first animation boundary CurrNumTactOfAnim
 * detects.
 */
using UnityEngine;
using Beldero.Utils;

public class DanceMechanism : MonoBehaviour {

    public DataForDance currentData;
    public AudioSource audioFon;
    public AnimBasic curAnimBasic;
    public AnimBasic nextAnimBasic;
    public float curSpeed;
    public float nextSpeed;
    /// <summary>
    /// Reference moment in Time.time seconds; InsteadAudioFonTime measures elapsed time from it.
    /// </summary>
    public float zeroTime;
    public bool continueFunction = true;

    /// <summary>
    /// Tact index inside the current animation, from 0 up to one less than _countOfTactInOneAnim.
    /// </summary>
    int _curCountOfTact = 0;
    int _factCountTact = 0;
    /// <summary>
    /// Completed repeats of the current animation since the last switch.
    /// </summary>
    int _countOfAnim = 0;
    float _partOfTact;
    float _lengthOfOneAnim;
    float _timeOfAnim;
    int _countOfTactInOneAnim;
    float _lenghtTact;
    Animation _currAnimation;
    float _coefForTact;
    bool _breakWork;
    /// <summary>
    /// Tacts used up by animations before the last switch; subtracted so counting restarts at 0 for
    /// the new one.
    /// </summary>
    int _comonCountOfTact = 0;
    float _insteadAudioFonTime = 0;
    float timeOfFactLength;

    /// <summary>
    /// Must run before any step that divides by _lenghtTact. Example: a 60 s clip with amountOfTact
    /// 30 gives 2 s per tact; an amountOfTact of 0 gives an infinite length.
    /// </summary>
    public void LengthOfTact() {
        if (_currAnimation == null) {
            _currAnimation = currentData.animaObject.GetComponent<Animation>();
            Debug.Log("_currAnimation = " + _currAnimation.name);
        }

        _lenghtTact = audioFon.clip.length / currentData.amountOfTact;
        Debug.Log("_lenghtTact  =  " + _lenghtTact);
    }

    public void IsPlayingSound() {
        // Restarts the track once it stops, but only while the assigned clip is the dance's own
        // sound.
        if (!audioFon.isPlaying && audioFon.clip == currentData.animaSound) {
            Debug.Log("THIS ====================== IS ======================================== END ============================ OF =============================SOUND");
            audioFon.Play();
        }
    }

    public void InsteadAudioFonTime() {
        Debug.Log("Time.time  =  " + Time.time);
        // Elapsed time on the game clock, used instead of the audio position for counting tacts.
        _insteadAudioFonTime = Time.time - zeroTime;
        Debug.Log("_insteadAudioFonTime  =  " + _insteadAudioFonTime);
    }

    public void CountOfTactInOneAnim() {
        // Example: length 5 at speed 1 with 2 s tacts is 2.5, which Convert.ToInt32 rounds to the
        // even 2.
        _lengthOfOneAnim = curAnimBasic.length * curSpeed;
        Debug.Log("lengthOfOneAnim  =  " + _lengthOfOneAnim);
        _countOfTactInOneAnim = System.Convert.ToInt32(_lengthOfOneAnim / _lenghtTact);
        Debug.Log("countOfTactInOneAnim  =  " + _countOfTactInOneAnim);
    }

    public void FactNumOfTact() {
        // The test checks whether the fraction of a tact is at least a half; subtracting one
        // before Convert.ToInt32 rounds to nearest gives whole tacts completed. Example: 7.4 s at
        // 2 s per tact is 3.7, lowered to 2.7, rounded to 3; 3.2 rounds to 3.
        if (audioFon.time / _lenghtTact * 10 % 10 != 0 && audioFon.time / _lenghtTact * 10 % 10 >= 5) {
            _factCountTact = System.Convert.ToInt32((audioFon.time / _lenghtTact) - 1);
        } else {
            _factCountTact = System.Convert.ToInt32(audioFon.time / _lenghtTact);
        }

        Debug.Log("factCountTact = " + _factCountTact);
    }

    public void CurrNumTactOfAnim() {
        // Completed tacts since zeroTime, found as in FactNumOfTact, minus tacts of earlier
        // repeats and earlier animations. Example: 2 s tacts, 2 per animation, _countOfAnim 1, 8.6
        // s elapsed gives 4 − 2 = 2, which wraps to 0 and makes _countOfAnim 2; with a queued
        // animation _comonCountOfTact gains 4 and _countOfAnim resets, so at 9 s the count is 4 −
        // 4 = 0.
        if (_insteadAudioFonTime / _lenghtTact * 10 % 10 != 0 && _insteadAudioFonTime / _lenghtTact * 10 % 10 >= 5) {
            if (_countOfAnim == 0 && _comonCountOfTact == 0) {
                _curCountOfTact = System.Convert.ToInt32((_insteadAudioFonTime / _lenghtTact) - 1);
            } else if (_countOfAnim == 0 && _comonCountOfTact != 0) {
                _curCountOfTact = System.Convert.ToInt32((_insteadAudioFonTime / _lenghtTact) - 1) - _comonCountOfTact;
            } else {
                _curCountOfTact = System.Convert.ToInt32((_insteadAudioFonTime / _lenghtTact) - 1) - ((_countOfAnim * _countOfTactInOneAnim) + _comonCountOfTact);
            }

            // Only an exact match with the tacts per animation counts as a boundary.
            if (_curCountOfTact == _countOfTactInOneAnim) {
                _curCountOfTact = 0;
                _countOfAnim++;

                if (nextAnimBasic != null) {
                    curAnimBasic = nextAnimBasic;
                    curSpeed = nextSpeed;
                    curAnimBasic.Play(curSpeed, false);
                    // Uses the already incremented _countOfAnim, so the repeat just finished is
                    // included.
                    _comonCountOfTact += _countOfAnim * _countOfTactInOneAnim;
                    _countOfAnim = 0;

                    Debug.Log("_nextAnimBasic != null =====================================================================" + Time.time);

                    continueFunction = false;
                    nextAnimBasic = null;
                }
            }
        } else {
            if (_countOfAnim == 0 && _comonCountOfTact == 0) {
                _curCountOfTact = System.Convert.ToInt32(_insteadAudioFonTime / _lenghtTact);
            } else if (_countOfAnim == 0 && _comonCountOfTact != 0) {
                _curCountOfTact = System.Convert.ToInt32(_insteadAudioFonTime / _lenghtTact) - _comonCountOfTact;
            } else {
                _curCountOfTact = System.Convert.ToInt32(_insteadAudioFonTime / _lenghtTact) - ((_countOfAnim * _countOfTactInOneAnim) + _comonCountOfTact);
            }

            if (_curCountOfTact == _countOfTactInOneAnim) {
                _curCountOfTact = 0;
                _countOfAnim++;

                if (nextAnimBasic != null) {
                    curAnimBasic = nextAnimBasic;
                    curSpeed = nextSpeed;
                    curAnimBasic.Play(curSpeed, false);
                    _comonCountOfTact += _countOfAnim * _countOfTactInOneAnim;
                    _countOfAnim = 0;

                    Debug.Log("_nextAnimBasic != null =====================================================================" + Time.time);

                    continueFunction = false;
                    nextAnimBasic = null;
                }
            }
        }
        Debug.Log("curCountOfTact = " + _curCountOfTact);
        Debug.Log("comonCountOfTact = " + _comonCountOfTact);
    }

    // Определение номера текущего такта. Учитывает случай с нажатием на кнопку, начального запуска.
    public void CurrNumTactOfAnim(bool isButton) {
        // Same wrapping and switching as the overload above; both branches reduce to elapsed tacts
        // minus (_countOfAnim × tacts per animation + _comonCountOfTact).
        if (_insteadAudioFonTime / _lenghtTact * 10 % 10 != 0 && _insteadAudioFonTime / _lenghtTact * 10 % 10 >= 5) {
            if (_countOfAnim == 0 && _comonCountOfTact != 0) {
                _curCountOfTact = System.Convert.ToInt32((_insteadAudioFonTime / _lenghtTact) - 1) - _comonCountOfTact;
            } else {
                _curCountOfTact = System.Convert.ToInt32((_insteadAudioFonTime / _lenghtTact) - 1) - ((_countOfAnim * _countOfTactInOneAnim) + _comonCountOfTact);
            }

            if (_curCountOfTact == _countOfTactInOneAnim) {
                _curCountOfTact = 0;
                _countOfAnim++;

                if (nextAnimBasic != null) {
                    curAnimBasic = nextAnimBasic;
                    curSpeed = nextSpeed;
                    curAnimBasic.Play(curSpeed, false);
                    _comonCountOfTact += _countOfAnim * _countOfTactInOneAnim;
                    _countOfAnim = 0;

                    Debug.Log("_nextAnimBasic != null =====================================================================" + Time.time);

                    continueFunction = false;
                    nextAnimBasic = null;
                }
            }
        } else {
            if (_countOfAnim == 0 && _comonCountOfTact != 0) {
                _curCountOfTact = System.Convert.ToInt32(_insteadAudioFonTime / _lenghtTact) - _comonCountOfTact;
            } else {
                _curCountOfTact = System.Convert.ToInt32(_insteadAudioFonTime / _lenghtTact) - ((_countOfAnim * _countOfTactInOneAnim) + _comonCountOfTact);
            }

            if (_curCountOfTact == _countOfTactInOneAnim) {
                _curCountOfTact = 0;
                _countOfAnim++;

                if (nextAnimBasic != null) {
                    curAnimBasic = nextAnimBasic;
                    curSpeed = nextSpeed;
                    curAnimBasic.Play(curSpeed, false);
                    _comonCountOfTact += _countOfAnim * _countOfTactInOneAnim;
                    _countOfAnim = 0;

                    Debug.Log("_nextAnimBasic != null =====================================================================" + Time.time);

                    continueFunction = false;
                    nextAnimBasic = null;
                }
            }
        }
        Debug.Log("curCountOfTact = " + _curCountOfTact);
        Debug.Log("comonCountOfTact = " + _comonCountOfTact);
    }

    public void PartOfTact() {
        // Needs FactNumOfTact first. Example: 3 whole 2 s tacts at 7.4 s leaves 1.4 s into the
        // current tact.
        timeOfFactLength = _factCountTact * _lenghtTact;
        Debug.Log("timeOfFactLength = " + timeOfFactLength);

        _partOfTact = audioFon.time - timeOfFactLength;
        Debug.Log("_partOfTact = " + _partOfTact);
    }

    public void CoefForTact() {
        // Both branches compute animation length divided by its tact span. Example: a 3 s
        // animation over 2 tacts of 2 s gives 0.75; a tact count of 0 makes the float division
        // infinite.
        if (_lenghtTact * _countOfTactInOneAnim > curAnimBasic.length) {
            _coefForTact = 1 / ((_lenghtTact * _countOfTactInOneAnim) / curAnimBasic.length);
            Debug.Log("(_lenghtTact * countOfTactInOneAnim) > _curAnimBasic.length");
        } else {
            _coefForTact = curAnimBasic.length / (_lenghtTact * _countOfTactInOneAnim);
            Debug.Log("(_lenghtTact * countOfTactInOneAnim) < _curAnimBasic.length");
        }

        Debug.Log("_coefForTact = " + _coefForTact);
    }

    public void TimeOfAnim() {
        // The zero case gives the same value as the general formula. Example: 1.4 s into tact 1 of
        // 2 s tacts at 0.75 gives (1.4 + 2) × 0.75 = 2.55.
        if (_curCountOfTact == 0) {
            _timeOfAnim = _partOfTact * _coefForTact;
        } else {
            _timeOfAnim = (_partOfTact + _lenghtTact * _curCountOfTact) * _coefForTact;
        }

        Debug.Log("_timeOfAnim = " + _timeOfAnim);
    }

    public void SampleOfAnim() {
        // Needs _currAnimation, which is set only in LengthOfTact.
        _currAnimation.Play(curAnimBasic.anim_name);
        // Enabled only for the one Sample call, so the pose comes from the computed time.
        curAnimBasic.enabled = true;
        curAnimBasic.time = _timeOfAnim;
        _currAnimation.Sample();
        curAnimBasic.enabled = false;
    }

    void Awake()
    {

	}

	void Start () {
	}
	
	void Update () {

	}
}

/*
 * Keeps a unit's or a plate's animation in step with the background music by scrubbing it by hand
 * instead of letting it play. StartDance derives the tact length from the music clip and from the
 * start time that MyAudioModeButton recorded. GoDance or GoDancePlate then choose the clip. Each
 * update is a chain over shared fields: FactCountTact feeds CurNumOfTact and PartOfTact,
 * CountOfTactInOneAnim feeds CoefForTact, and TimeOfAnim combines them for Sample. Each step reads
 * what the earlier ones wrote.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Beldero.Utils;

public class DanceOnMainScreen : MonoBehaviour
{

    float _lenghtTact;

    int _curNumOfTact;
    int _factCountTact;
    int _countOfAnim;

    float _partOfTact;
    float _lengthOfOneAnim;
    float _timeOfAnim;
    int _countOfTactInOneAnim;

    Animation _currAnimation;
    float _coefForTact;

    int _comonCountOfTact;

    float _insteadAudioFonTime;
    float _zeroTime;

    internal int amountOfTact;
    int _numOfAnim;

	/// <summary>
	/// Static, so all instances share it. It becomes false once a unit dance starts, which lets a
	/// plate take the next turn, and true again once a plate dance starts.
	/// </summary>
	static bool _goSampleAnimUnit = true;

    internal AnimBasic _curAnimBasic;

    AudioSource _audioFon;
    List<int> _arrNum = new List<int>();

    internal RandomNotRepeat rndm;

    internal float _curSpeed;

    internal GalleryPlateController _plateForSample;

    internal bool canSample = true;

    internal bool _canGo = true;

    internal int rIndex = -1;

    // Use this for initialization
    public void StartDance()
    {
        _audioFon = GameObject.Find("_fvtAuto_audioFon").GetComponent<AudioSource>();
        _zeroTime = GameObject.Find("Main Camera").GetComponent<MyAudioModeButton>().timeOfStart;
        // amountOfTact must be set before this call; a 60 s clip with 120 tacts gives 0.5 s per
        // tact.
        _lenghtTact = _audioFon.clip.length / amountOfTact;

    }

    public void GoDance(List<GalleryItemController> _goForRandAnim, bool _goBubbles) 
    {
        // An empty list leaves the previous clip, speed and Animation in place.
        if (_goForRandAnim.Count == 0) return;
        rIndex = rndm.Next();
        if (_goBubbles)
        {
            _goForRandAnim[rIndex].gameObject.transform.parent.gameObject.transform.parent.GetComponent<GalleryPlateController>().SampleAnimation("anim-Bubbles");
            AnimBasic anim_Bubbles = Anim.PlayWithSound(_goForRandAnim[rIndex].objectForPlay.transform.parent.gameObject.transform.parent.transform.parent.gameObject, "Bubbles_party", 1, false);
            int bubblesIndex = rIndex;
            // bubblesIndex copies rIndex because the field can be overwritten by a later GoDance
            // before this callback runs at the end of Bubbles_party.
            StartCoroutine(MgCoroutineHelper.WaitThenCallback(anim_Bubbles.length, () => { _goForRandAnim[bubblesIndex].gameObject.transform.parent.gameObject.transform.parent.GetComponent<GalleryPlateController>().SampleAnimation("anim-Bubbles"); _goForRandAnim[bubblesIndex].gameObject.transform.parent.gameObject.transform.parent.GetComponent<GalleryPlateController>().PlayBubbles(); }));
        }

        _curAnimBasic = Anim.PlayWithSound(_goForRandAnim[rIndex].objectForPlay, _goForRandAnim[rIndex].animationInGallery.name, 1, false);

        _curSpeed = _goForRandAnim[rIndex].gameObject.GetComponent<DataForDance>().animaSpeedMainScreenMode;
        _currAnimation = _goForRandAnim[rIndex].objectForPlay.GetComponent<Animation>();

        _numOfAnim = 3;

    }

    public void GoDancePlate(List<GalleryItemController> _goForRandAnim, int rIndex)
    {
        if (_goForRandAnim.Count == 0) return;

        // Unit_party plays at fixed speed 1 on the ancestor four levels above objectForPlay; the
        // rIndex parameter hides the field of the same name.
        _curAnimBasic = Anim.PlayWithSound(_goForRandAnim[rIndex].objectForPlay.transform.parent.gameObject.transform.parent.transform.parent.transform.parent.gameObject, "Unit_party", 1, false);
        _curSpeed = 1;
        _currAnimation = _goForRandAnim[rIndex].gameObject.transform.parent.gameObject.transform.parent.GetComponent<Animation>();

        _numOfAnim = 3;
    }

    public void CountOfTactInOneAnim()
    {
        _lengthOfOneAnim = _curAnimBasic.length * _curSpeed;
        // Rounds to the nearest whole tact: a 2 s clip at speed 1 with 0.5 s tacts gives 4.
        _countOfTactInOneAnim = System.Convert.ToInt32(_lengthOfOneAnim / _lenghtTact);
    }

    public void FactCountTact() 
    {
        _insteadAudioFonTime = Time.time - _zeroTime;

        // Convert.ToInt32 rounds, so when the first decimal of the tact count is 5 or more, one is
        // subtracted first: 3.7 tacts gives 3, and 3.3 also gives 3.
        if (_insteadAudioFonTime / _lenghtTact * 10 % 10 != 0 && _insteadAudioFonTime / _lenghtTact * 10 % 10 >= 5)
        {
            _factCountTact = (System.Convert.ToInt32(_insteadAudioFonTime / _lenghtTact - 1));
        }
        else
        {
            _factCountTact = System.Convert.ToInt32(_insteadAudioFonTime / _lenghtTact);
        }
    }

	public void CurNumOfTact(List<GalleryItemController> _goForRandAnim, int index, bool isPlate) 
    {
        // On the first call, the tacts already elapsed become the baseline, so counting starts
        // from the current beat.
        if (_countOfAnim == 0 && _comonCountOfTact == 0)
        {
            _comonCountOfTact = _factCountTact;
        }

        // Same rounding as FactCountTact, minus the tacts of finished clips and the baseline. With
        // 4 tacts per clip, baseline 10 and one finished clip, 14 elapsed tacts give index 0, and
        // 18 give 4, which rolls over below.
        if (_insteadAudioFonTime / _lenghtTact * 10 % 10 != 0 && _insteadAudioFonTime / _lenghtTact * 10 % 10 >= 5)
        {
            _curNumOfTact = (System.Convert.ToInt32(_insteadAudioFonTime / _lenghtTact - 1) - (_countOfAnim * _countOfTactInOneAnim + _comonCountOfTact));
        }
        else
        {
            _curNumOfTact = System.Convert.ToInt32(_insteadAudioFonTime / _lenghtTact) - (_countOfAnim * _countOfTactInOneAnim + _comonCountOfTact);
        }

        if (_curNumOfTact == _countOfTactInOneAnim)
        {
            _curNumOfTact = 0;
            _countOfAnim++;

            // A cycle ends after three clips, or early for a plate when sampling is allowed and
            // the static flag is false.
            if (_countOfAnim == 3 || ((canSample && isPlate) && !_goSampleAnimUnit))
            {
                _comonCountOfTact += (_countOfAnim * _countOfTactInOneAnim);
                _countOfAnim = 0;
                _timeOfAnim = 0;

                if (!isPlate)
                {
                    // _timeOfAnim was just zeroed, so this poses the unit on the clip's first
                    // frame before stopping it.
                    Sample(false);

                    _currAnimation.Stop();
                }

                if (canSample && !isPlate)
                {
                    GoDance(_goForRandAnim, true);
                    _goSampleAnimUnit = false;
                }
                else if (canSample && !_goSampleAnimUnit)
                {
                    if (isPlate)
                    {
                        GoDancePlate(_goForRandAnim, index);
                        _goSampleAnimUnit = true;
                    }
                }

                _canGo = false;
            }
        }
    }

    public void PartOfTact() 
    {
        float _quantumOfTact = _factCountTact * _lenghtTact;
        // Seconds past the start of the current whole tact: 1.7 s elapsed with 3 whole tacts of
        // 0.5 s gives 0.2.
        _partOfTact = _insteadAudioFonTime - _quantumOfTact;
    }

    public void CoefForTact() 
    {
        // Both branches yield clip length divided by the music time of its tacts: a 2.1 s clip
        // over 4 tacts of 0.5 s gives 1.05.
        if (_lenghtTact * _countOfTactInOneAnim > _curAnimBasic.length)
        {
            _coefForTact = 1f / ((_lenghtTact * _countOfTactInOneAnim) / _curAnimBasic.length);
        }
        else
        {
            _coefForTact = (_curAnimBasic.length / (_lenghtTact * _countOfTactInOneAnim));
        }

    }

    public void TimeOfAnim() 
    {
        if (_curNumOfTact == 0)
        {
            _timeOfAnim = (_partOfTact) * _coefForTact;
        }
        else 
        {
            // Maps music time within the current clip onto clip time: 0.2 s into tact 2, with 0.5
            // s tacts and a factor of 1.05, gives 1.26 s.
            _timeOfAnim = (_partOfTact + (_lenghtTact * _curNumOfTact)) * _coefForTact;
        }
    }

    public void Sample(bool isPlate) 
    {
        // The state is enabled, given a time, sampled and disabled again, so it only shows the
        // pose and never advances on its own.
        _currAnimation.Play(_curAnimBasic.anim_name);
        _curAnimBasic.enabled = true;

        if (isPlate)
        {
            // A plate runs half a clip ahead, wrapped once: for a 2 s clip at 1.5 s this gives
            // 2.5, which becomes 0.5.
            float _timeDelay = _timeOfAnim + _curAnimBasic.length / 2;
            if (_curAnimBasic.length < (_timeDelay))
            {
                _curAnimBasic.time = _timeDelay - _curAnimBasic.length;
            }
            else 
            {
                _curAnimBasic.time = _timeDelay;
            }
        }
        else
        {
            _curAnimBasic.time = _timeOfAnim;
        }

        _currAnimation.Sample();
        _curAnimBasic.enabled = false;
    }
}

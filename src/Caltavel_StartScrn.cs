/*
 * Drives the start screen's beat-synced showcase. Start waits 2.5 seconds, then a loop picks
 * random entries of randPersesAnim and calls Play for each; once countPerses exceeds 2, a pick
 * must avoid the last two plates. Play stores the index in lastIndex and starts PlayPers and
 * PlayFrame. Both wait for bckgInfo's beat, then set their Animation's pose every frame for
 * animCountPlay clip lengths. PlayPers also restarts the plate's bubbles and sets delaySec, the
 * pause before the next pick, while a shared flag lets PlayFrame end early when stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Beldero.Utils;

public class Caltavel_StartScrn : MonoBehaviour
{
	public Caltavel_Info.SoundInfo bckgInfo;
	public Caltavel_Info.AnimInfo frameAnimInfo;
	public Caltavel_Info.AnimInfo[] persesInfo;
	public Caltavel_Info.AnimInfo buyButtAnimInfo;
	public Caltavel_Info.AnimInfo restoreButtAnimInfo;

	/// <summary>
	/// Number of clip lengths each character and frame animation runs; PlayPers and PlayFrame both
	/// multiply the clip time by it.
	/// </summary>
	public int animCountPlay;
	/// <summary>
	/// Number of clip lengths to pause between random picks; PlayPers turns it into delaySec.
	/// </summary>
	public int animCountDelay;

	internal Animation[] persesAnim;
	internal Animation[] framesAnim;
	internal List<Animation> randPersesAnim = new List<Animation> ();
	internal List<Animation> randFramesAnim = new List<Animation> ();
	/// <summary>
	/// Random picks avoid the last two plates only when this exceeds 2; at the default of -1, any
	/// plate may repeat.
	/// </summary>
	internal int countPerses = -1;
	/// <summary>
	/// Loop condition for PlayRandomPerses; clearing it ends the loop once its current wait
	/// finishes.
	/// </summary>
	internal bool goCoroutine = true;

	private float delaySec;
	private bool animIsPlaying;

	/// <summary>
	/// Index into both randPersesAnim and randFramesAnim for the current pick; PlayPers and
	/// PlayFrame read it when started, so it must be a valid index before they run.
	/// </summary>
	public int lastIndex = -1;

	private Coroutine _valuePersCoroutine;
	private Coroutine _randomPlayCoroutine;
	private Coroutine _playInAppButtonsCoroutine;

	public AudioSource bckg;

	public static Caltavel_StartScrn Instance;

	/// <summary>
	/// Writes into an existing slot, so persesAnim must already be long enough to hold index.
	/// </summary>
	public void SetPersesAnim (Animation persAnimation, int index)
	{
		persesAnim [index] = persAnimation;
	}

	public void SetFrameAnim (Animation bodyAnimation, int index)
	{
		framesAnim [index] = bodyAnimation;
	}


	private void startRandomPlay ()
	{
		InitSound ();
		_randomPlayCoroutine = StartCoroutine (PlayRandomPerses ());
	}

	public void StopCaltavelStrtScnCoroutine ()
	{
		// Clearing the flag makes any running PlayFrame leave its sampling loop on its next frame,
		// and makes later PlayFrame calls do nothing.
		_startStopCoroutine = false;
		if (_valuePersCoroutine != null) {
			StopCoroutine (_valuePersCoroutine);
		}
		if (_randomPlayCoroutine != null) {
			StopCoroutine (_randomPlayCoroutine);
		}
		StopCoroutine (PlayPers ());
		StopCoroutine (PlayFrame ());
	}

	public void StartCaltavelStrtScnCoroutine ()
	{
		// Besides the random loop, this also plays the entry at the current lastIndex immediately.
		_startStopCoroutine = true;
		_randomPlayCoroutine = StartCoroutine (PlayRandomPerses ());
		_valuePersCoroutine = StartCoroutine (PlayPers ());
		StartCoroutine (PlayFrame ());
	}

	IEnumerator PlayRandomPerses ()
	{
		int currNum = -1;
		while (goCoroutine) {
			currNum = GalleryController.Instance.rndm.Next ();
			curNamePlate = ParseNamePLate (currNum);
			// With more than two picks counted, this draws again until the plate name differs from
			// both previous ones, so at least three distinct plates are needed for it to finish.
			if (countPerses > 2) {
				while (curNamePlate == prevNamePlate || curNamePlate == prevPrevNamePl) {
					currNum = GalleryController.Instance.rndm.Next ();
					curNamePlate = ParseNamePLate (currNum);
				}
			} else {
				// Otherwise the first draw is replaced by one more draw with no constraint.
				currNum = GalleryController.Instance.rndm.Next ();
				curNamePlate = ParseNamePLate (currNum);
			}
			// Shifts the two-entry history so the next pick avoids this plate and the one before
			// it.
			prevPrevNamePl = prevNamePlate;
			prevNamePlate = curNamePlate;
			Play (currNum);
			// delaySec was already set by PlayPers, which runs up to its first yield inside Play,
			// so this wait uses the timing of the pick just played.
			yield return new WaitForEndOfFrame ();
			yield return new WaitForSeconds (delaySec);
		}
	}

	private string curNamePlate = string.Empty;
	private string prevNamePlate = string.Empty;
	private string prevPrevNamePl = string.Empty;

	/// <summary>
	/// Returns the name of the nearest GalleryPlateController at or above the animation, so
	/// animations on the same plate compare as equal.
	/// </summary>
	private string ParseNamePLate (int numPers)
	{
		return randPersesAnim [numPers].gameObject.transform.GetComponentInParent<GalleryPlateController> ().gameObject.name;
	}

	public void InitSound ()
	{
		bckgInfo.InitTime ();
	}

	public void Play (int n)
	{
		lastIndex = n;

		_valuePersCoroutine = StartCoroutine (PlayPers ());
		StartCoroutine (PlayFrame ());
	}

	private IEnumerator PlayPers ()
	{
		int tmpCount = randPersesAnim.Count;
		foreach (var item in randPersesAnim) {
			var name = item.gameObject.name;
		}
		var _anim = randPersesAnim [lastIndex];
		// Slot 6 of the character's Caltavel_Info list supplies the clip name, length, speeds and
		// accent timing.
		Caltavel_Info.AnimInfo _currAnim = randPersesAnim [lastIndex].gameObject.GetComponent<Caltavel_Info> ()._animInfo [6];

		// restart Bubbles animation
		randFramesAnim [lastIndex].gameObject.transform.parent.parent.gameObject.GetComponent<GalleryPlateController> ().SampleAnimation ("anim-Bubbles");

		// The explosion plays on the second child of the frame's parent; its length sets when the
		// looping bubbles resume.
		var tmpAnim = randFramesAnim [lastIndex].gameObject.transform.parent.GetChild (1).gameObject.PlayWithSound ("Bubbles-explosion", 1f, false, WrapMode.Default, 1f, null, true);

		// Copies the index so the delayed callback targets this plate even if a later Play changes
		// lastIndex.
		int bubblesIndex = lastIndex;
		StartCoroutine (
			MgCoroutineHelper.WaitThenCallback (tmpAnim.length, () => {
				randFramesAnim [bubblesIndex].gameObject.transform.parent.parent.gameObject.GetComponent<GalleryPlateController> ().PlayBubbles ();
			}
			));

		float animWaitTime = Time.realtimeSinceStartup;
		float animPersSpeed = Caltavel_Info.MathAnimSpeed (_anim, bckgInfo, _currAnim.targetSpeed [0]);
		float time = _currAnim.lengthSec / animPersSpeed;
		// Example: a lengthSec of 2 at speed 1 with animCountDelay 3 gives a 6-second pause before
		// the next random pick.
		delaySec = time * animCountDelay;

		// Waits until the beat timer falls within two frame durations, so the animation starts on
		// a beat.
		while (bckgInfo.currTactTime > Time.deltaTime * 2) {
			yield return new WaitForEndOfFrame ();
		}

		// Sampling reference time: the current moment minus the beat time still remaining.
		float animPersInit = Time.realtimeSinceStartup - bckgInfo.currTactTime;

		time *= animCountPlay;

		// Delay to reach the clip's last accent, divided by both the playback speed and the accent
		// speed; the remaining beat time is subtracted in the wait below.
		float waitTime = _currAnim.deltaLastAccentTime / animPersSpeed / _currAnim.lastAccentSpeed;
		float start = Time.realtimeSinceStartup + waitTime;

		yield return new WaitForSeconds (waitTime - bckgInfo.currTactTime);

		_anim.clip = _anim [_currAnim.animName].clip;
		_anim [_currAnim.animName].time = 0;
		_anim.Sample ();
		// A near-zero speed stops Unity's own playback from advancing the clip, so SampleAnim sets
		// the pose each frame instead.
		_anim [_currAnim.animName].speed = 0.001f;
		_anim.Play ();

		while (Time.realtimeSinceStartup < start + time) {
			Caltavel_Info.SampleAnim (_anim, _currAnim, animPersSpeed, animPersInit);
			yield return new WaitForEndOfFrame ();
		}

		// After the run, returns the character to its first pose.
		SetAnimToZero (_anim, _currAnim.animName);
	}

	/// <summary>
	/// Samples frame 0, then plays and stops so the object rests on the clip's first pose.
	/// </summary>
	private void SetAnimToZero (Animation anim, string clipName)
	{
		anim [clipName].time = 0;
		anim.Sample ();
		anim [clipName].speed = 0.001f;
		anim.Play ();
		anim.Stop ();
	}

	/// <summary>
	/// Stop flag read by PlayFrame before it starts, after its wait, and on every frame of its
	/// loop.
	/// </summary>
	private bool _startStopCoroutine = true;

	private IEnumerator PlayFrame ()
	{
		if (_startStopCoroutine) {
			var _anim = randFramesAnim [lastIndex];
			Caltavel_Info.AnimInfo _currAnim = frameAnimInfo;

			float animWaitTime = Time.realtimeSinceStartup;
			float animFrameSpeed = Caltavel_Info.MathAnimSpeed (_anim, bckgInfo, _currAnim.targetSpeed [0]);
			// The run length comes from the character's slot 6 clip, not the frame's own clip, so
			// the frame runs for the same number of loops as the character.
			float playTime = animCountPlay * randPersesAnim [lastIndex].gameObject.GetComponent<Caltavel_Info> ()._animInfo [6].lengthSec / Caltavel_Info.MathAnimSpeed (randPersesAnim [lastIndex], bckgInfo, randPersesAnim [lastIndex].gameObject.GetComponent<Caltavel_Info> ()._animInfo [6].targetSpeed [0]);
			int debugIndex = lastIndex;
			while (bckgInfo.currTactTime > Time.deltaTime * 2) {
				yield return new WaitForEndOfFrame ();
			}

			float animFrameInit = Time.realtimeSinceStartup - bckgInfo.currTactTime;

			float waitTime = _currAnim.deltaLastAccentTime / animFrameSpeed / _currAnim.lastAccentSpeed;
			float start = Time.realtimeSinceStartup + waitTime;

			yield return new WaitForSeconds (waitTime - bckgInfo.currTactTime);

			if (_startStopCoroutine) {
				_anim.clip = _anim [_currAnim.animName].clip;
				_anim [_currAnim.animName].time = 0;
				_anim.Sample ();
				_anim [_currAnim.animName].speed = 0.001f;
				_anim.Play ();
			}

			while (Time.realtimeSinceStartup < start + playTime && _startStopCoroutine) {
				Caltavel_Info.SampleAnim (_anim, _currAnim, animFrameSpeed, animFrameInit);

				yield return new WaitForEndOfFrame ();
			}
		}
	}

	private IEnumerator PlayInAppButtons (Animation buyButtAnimation, Animation restoreButtAnimation)
	{
		var _anim = buyButtAnimation;
		Caltavel_Info.AnimInfo _currAnim = buyButtAnimInfo;
		var _animRestore = restoreButtAnimation;
		Caltavel_Info.AnimInfo _restoreCurrAnim = restoreButtAnimInfo;

		// Both buttons use the buy button's speed and start time, so they stay in step.
		float animFrameSpeed = Caltavel_Info.MathAnimSpeed (_anim, bckgInfo, _currAnim.targetSpeed [0]);
		while (bckgInfo.currTactTime > Time.deltaTime * 2) {
			yield return new WaitForEndOfFrame ();
		}

		float animFrameInit = Time.realtimeSinceStartup - bckgInfo.currTactTime;

		float waitTime = _currAnim.deltaLastAccentTime / animFrameSpeed / _currAnim.lastAccentSpeed;

		yield return new WaitForSeconds (waitTime - bckgInfo.currTactTime);



		_anim[_currAnim.animName].speed = 0.001f;
		_anim.Play ();

		_animRestore[_restoreCurrAnim.animName].speed = 0.001f;
		_animRestore.Play ();

		// Keeps running until OffPlayInAppButtons stops it.
		while(true) {
			Caltavel_Info.SampleAnim (_anim, _currAnim, animFrameSpeed, animFrameInit);
			Caltavel_Info.SampleAnim (_animRestore, _restoreCurrAnim, animFrameSpeed, animFrameInit);
			yield return new WaitForEndOfFrame ();
		}
	}

	internal void OnPlayInAppButtons (Animation buyButtAnimation, Animation restoreButtAnimation) {
		_playInAppButtonsCoroutine = StartCoroutine (PlayInAppButtons (buyButtAnimation, restoreButtAnimation));

	}

	internal void OffPlayInAppButtons () {
		StopCoroutine (_playInAppButtonsCoroutine);
	}

	void Awake ()
	{
		// Only the first instance registers; later instances leave Instance unchanged.
		if (!Instance) {
			Instance = this;
		}
	}

	void Start ()
	{
		// Looks up the background audio source by its object name.
		bckg = GameObject.Find ("_fvtAuto_audioFon").GetComponent<AudioSource>();

		StartCoroutine (
			MgCoroutineHelper.WaitThenCallback (2.5f, () => {
				startRandomPlay ();
			}
			));
	}

	// Update is called once per frame
	void Update ()
	{
	}
}

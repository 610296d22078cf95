/*
 * Drives a legacy Animation holding an intro clip and a background clip. ConfigureAsync,
 * SampleToFirstFrameAsync and Reset pose it in coroutines and keep isReady false until they finish
 * a frame later. Run plays the intro once after creation or Reset, then starts a loop replaying
 * the background clip after random pauses; later Run calls go straight to that loop. Stop cancels
 * every coroutine here.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using RENNOVIA.RemoteAssets.Utils;
using RENNOVIA.RemoteAssets;

namespace RENNOVIA.Services.CrossPromotion
{
	public class PromoAnimationBehaviour : MonoBehaviour
	{
		[SerializeField][HideInInspector] private float _minDelay;
		[SerializeField][HideInInspector] private float _maxDelay;
		[HideInInspector] [SerializeField] private bool _startWithIntroAnim;
		[HideInInspector] [SerializeField] private bool _autoIntro = true;
		[HideInInspector] [SerializeField] private bool _autoBackground = true;

		/// <summary>
		/// True until the first Run and set back by Reset, so the next Run plays the intro.
		/// </summary>
		private bool _playingIntro = true;
		private bool _initialized;
		private bool _resetting;
		private Animation _mainAnimation;





		public bool isReady { get { return !_resetting; } }





		public Animation mainAnimation
		{
			get
			{
				// Only an Animation with both clips is cached; otherwise null is returned and the
				// child search repeats on the next access.
				if(_mainAnimation == null)
				{
					_mainAnimation = base.gameObject.GetComponentInChildren<Animation>();
					if(_mainAnimation != null && (_mainAnimation[CrossConstants.animIntroClipName] == null || _mainAnimation[CrossConstants.animBackgroundClipName] == null))
					{
						_mainAnimation = null;
					}
				}
				return _mainAnimation;
			}
		}





		public void ConfigureAsync(bool autoIntro, bool autoBackground, float minDelay, float maxDelay, bool startWithIntro)
		{
			_autoIntro = autoIntro;
			_autoBackground = autoBackground;
			_minDelay = minDelay;
			_maxDelay = maxDelay;
			_startWithIntroAnim = startWithIntro;

			_resetting = true;
			StartCoroutine(AsyncInit());
		}

		public void SampleToFirstFrameAsync()
		{
			_resetting = true;
			StartCoroutine(AsyncReset());
		}

		public void Reset(Action callback = null)
		{
			_resetting = true;
			Stop();

			StartCoroutine(ResetAnim(callback));
			_playingIntro = true;
		}

		public void Run()
		{
			if(_playingIntro)
			{
				_playingIntro = false;
				StartCoroutine(PlayIntroAnimAndWait());
			}
			else
			{
				StartBackgroundLoop();
			}
		}

		public void Stop(bool stopPlayingAnimation = false)
		{
			StopAllCoroutines();
			if(stopPlayingAnimation) mainAnimation.Stop();
		}

		public void PlayIntroAnimation()
		{
			if(mainAnimation != null) mainAnimation.Play(CrossConstants.animIntroClipName);
		}

		public void PlayBackgroundAnimation()
		{
			if(mainAnimation != null) mainAnimation.Play(CrossConstants.animBackgroundClipName);
		}





		public bool SampleAnimation(Animation animComp, string clipName, float time)
		{
			try
			{
				// The clip state is enabled only for Sample, which applies the pose at the given
				// time, then disabled so it does not keep playing; a missing clip throws and
				// returns false.
				animComp[clipName].time = time;
				animComp[clipName].enabled = true;
				animComp.Sample();
				animComp[clipName].enabled = false;
				return true;
			}
			catch(Exception e)
			{
				if(Debug.isDebugBuild) Debug.LogWarning("SampleAnimation() failed! "+e+" At "+Time.time);
			}
			return false;
		}

		IEnumerator AsyncInit()
		{
			if(mainAnimation == null)
			{
				_resetting = false;
				yield break;
			}
			mainAnimation.Stop();
			mainAnimation.playAutomatically = false;
			mainAnimation.clip = null;
			mainAnimation.Play(CrossConstants.animIntroClipName);

			// Poses the intro's last frame; PromoPrefabOriginal measures the prefab in this pose
			// once isReady turns true.
			SampleAnimation(mainAnimation, CrossConstants.animIntroClipName, mainAnimation[CrossConstants.animIntroClipName].length);
			yield return new WaitForEndOfFrame();

			_resetting = false;
		}

		IEnumerator AsyncReset()
		{
			if(mainAnimation == null)
			{
				_resetting = false;
				yield break;
			}

			mainAnimation.Stop();
			// Intro is posed at its start when it will auto-play, or when no background loop runs
			// and startWithIntro is set; e.g. autoIntro false with autoBackground true leaves the
			// current pose.
			bool startWithIntro = _autoIntro || (!_autoBackground && _startWithIntroAnim);
			if(startWithIntro)
			{
				mainAnimation.Play(CrossConstants.animIntroClipName);
				SampleAnimation(mainAnimation, CrossConstants.animIntroClipName, 0f);
				yield return new WaitForEndOfFrame();
			}

			_resetting = false;
		}

		IEnumerator ResetAnim(Action callback)
		{
			if(mainAnimation == null)
			{
				if(callback != null) callback();
				_resetting = false;
				yield break;
			}
			mainAnimation.Stop();
			// Background is sampled at zero first and the intro last, so the final pose is the
			// intro's first frame; the callback runs before isReady turns true.
			mainAnimation.Play(CrossConstants.animBackgroundClipName);
			SampleAnimation(mainAnimation, CrossConstants.animBackgroundClipName, 0f);
			yield return new WaitForEndOfFrame();
			mainAnimation.Play(CrossConstants.animIntroClipName);
			SampleAnimation(mainAnimation, CrossConstants.animIntroClipName, 0f);
			yield return new WaitForEndOfFrame();
			if(callback != null) callback();
			_resetting = false;
		}

		IEnumerator PlayIntroAnimAndWait()
		{
			if(mainAnimation == null) yield break;
			if(_autoIntro)
			{
				PlayIntroAnimation();
			}
			else
			{
				// Without auto intro, the intro jumps to its last frame instead of playing.
				SampleAnimation(mainAnimation, CrossConstants.animIntroClipName, mainAnimation[CrossConstants.animIntroClipName].length);
				yield return new WaitForEndOfFrame();
			}

			while(mainAnimation.isPlaying) yield return new WaitForEndOfFrame();
			StartBackgroundLoop();
		}

		void StartBackgroundLoop()
		{
			// This also stops the intro coroutine that called it, which has nothing left to do.
			StopAllCoroutines();
			if(_autoBackground)
			{
				StartCoroutine(PlayBackgroundClipContinuously());
			}
		}

		IEnumerator PlayBackgroundClipContinuously()
		{
			if(_playingIntro) yield break;
			float clipLength = mainAnimation.GetClip(CrossConstants.animBackgroundClipName).length;
			float delayFloor = clipLength + _minDelay;
			float delayCeil = clipLength + _maxDelay;
			while(true)
			{
				// Each pause is clip length plus a random extra between the min and max delays;
				// e.g. clip 2 s with delays 1 and 3 gives 3 to 5 s between starts.
				yield return new WaitForSeconds(UnityEngine.Random.Range(delayFloor, delayCeil));
				PlayBackgroundAnimation();
			}
		}
	}
}

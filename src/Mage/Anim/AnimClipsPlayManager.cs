/*
 * Plays a list of Animation clips, each after a delay counted in frames at 60 per second, with its
 * own speed, an optional shared speed factor and a repeat count. Awake binds each item to an
 * Animation that holds a clip of the same name. StartPlayAnim starts one delay coroutine per bound
 * item. Items that repeat more than once go to LateUpdate, which restarts them each time they
 * finish until the count is reached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Mage.Anim
{
	[AddComponentMenu ("Mage/AnimClipsPlayManager")]
	public class AnimClipsPlayManager : MonoBehaviour
	{
		[System.Serializable]
		public class AnimationClipItem
		{
			public AnimationClip clip;

			public float frameStart;

			[System.NonSerialized]
			[HideInInspector]
			public Animation animation = null;

			[System.NonSerialized]
			[HideInInspector]
			public bool playStart = false;

			public float speed = 1f;

			public int repeat = 1;

			[System.NonSerialized]
			[HideInInspector]
			public int playCounter = 1;
		};

		private const float FRAME_PER_SECOND = 60f;

		public bool playIncludeInactive = true;

		public bool playAutomatic = true;

		public bool useScaleSpeed = false;

		public float scaleSpeed = 1f;

		public AnimationClipItem[] animClipItems = new AnimationClipItem[1];

		private bool __isPlayMode = false;

		private IEnumerator StartPlayAnimClip (AnimationClipItem animClipItem)
		{
			if (useScaleSpeed) {
				// With scaling, the delay shrinks like the speed: frameStart 30 at scaleSpeed 2
				// waits 30 / 120 = 0.25 s, and a negative factor waits the same time but reverses
				// playback.
				yield return new WaitForSeconds (animClipItem.frameStart / (FRAME_PER_SECOND * Mathf.Abs (scaleSpeed)));
				animClipItem.animation [animClipItem.clip.name].speed = scaleSpeed * animClipItem.speed;
			} else {
				yield return new WaitForSeconds (animClipItem.frameStart / FRAME_PER_SECOND);
				animClipItem.animation [animClipItem.clip.name].speed = animClipItem.speed;
			}

			animClipItem.playStart = true;
			animClipItem.playCounter = 1;
			animClipItem.animation.Play (animClipItem.clip.name);

			if (animClipItem.repeat > 1)
				this._repeatClipItems.Add (animClipItem);
		}

		public void StartPlayAnim ()
		{
			// Set by a run or by ForbidPlayMode, and StopAllAnimations leaves it set, so only
			// ResetPlayMode lets a new run start.
			if (this.__isPlayMode)
				return;
			
			this.__isPlayMode = true;

			this._repeatClipItems.Clear ();

			foreach (var _aci in this.animClipItems) {
				if (_aci == null || _aci.clip == null || _aci.animation == null)
					continue;
						
				StartCoroutine (StartPlayAnimClip (_aci));
			}
		}

		public float GetTotalAnimationLength ()
		{
			float _totalTime = 0f;

			foreach (var _aci in this.animClipItems) {
				if (_aci == null || _aci.clip == null || _aci.animation == null)
					continue;

				// Each item ends at its delay plus clip length, both divided by the absolute
				// scaleSpeed when scaling: frameStart 60 with a 2 s clip gives 3 s, or 1.5 s at
				// scaleSpeed 2. The longest item's end is returned.
				var _temp = (!this.useScaleSpeed) ? (_aci.frameStart / FRAME_PER_SECOND) + _aci.clip.length : ((_aci.frameStart / FRAME_PER_SECOND) + _aci.clip.length) / Mathf.Abs (this.scaleSpeed);
				if (_totalTime < _temp)
					_totalTime = _temp;
			}

			return _totalTime;
		}

		public void StopAllAnimations ()
		{
			StopAllCoroutines ();
			foreach (var _aci in this.animClipItems) {
				if (_aci == null || _aci.clip == null || _aci.animation == null)
					continue;

				_aci.playStart = false;
				_aci.playCounter = 1;
				_aci.animation.Stop ();
			}
		}

		public void ForbidPlayMode ()
		{
			this.__isPlayMode = true;
		}

		public void ResetPlayMode ()
		{
			this.__isPlayMode = false;
		}

		#region private member

		private List<AnimationClipItem> _repeatClipItems = new List<AnimationClipItem> ();

		private void Awake ()
		{
			// FindObjectsOfTypeAll also returns inactive objects. Every Animation found is
			// searched, and when several hold a clip of the same name, the last one found wins.
			Animation[] _anims = (this.playIncludeInactive) ? Resources.FindObjectsOfTypeAll (typeof(Animation)) as Animation[] : FindObjectsOfType (typeof(Animation)) as Animation[];
			if (_anims != null && this.animClipItems != null) {
				foreach (Animation _anim in _anims) {
					foreach (AnimationState _aniState in _anim) {
						foreach (var _aci in this.animClipItems) {
							if (_aci != null && _aci.clip != null && _aci.clip.name == _aniState.clip.name) {
								_aci.animation = _anim;
							}
						}
					}
				}
			}
		}

		private void Start ()
		{
			if (this.playAutomatic)
				this.StartPlayAnim ();
		}

		private List<AnimationClipItem> __tmpItems = new List<AnimationClipItem> ();

		private void LateUpdate ()
		{
			if (!this.__isPlayMode)
				return;

			foreach (var _aci in this._repeatClipItems) {
				if (!_aci.playStart)
					continue;

				// A finished repeating clip is restarted here. With repeat 3, play 1 comes from
				// the coroutine and plays 2 and 3 come from here, after which the item is dropped.
				if (!_aci.animation.IsPlaying (_aci.clip.name)) {
					_aci.animation.Play (_aci.clip.name);
					_aci.playCounter++;

					if (_aci.playCounter >= _aci.repeat)
						this.__tmpItems.Add (_aci);				
				}
			}

			foreach (var _aci in this.__tmpItems) {
				this._repeatClipItems.Remove (_aci);
			}

			this.__tmpItems.Clear ();
		}

		#endregion
	}
}

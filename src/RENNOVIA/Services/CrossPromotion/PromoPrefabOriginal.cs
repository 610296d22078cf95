/*
 * Base for promo originals whose first child is a prefab turned into a hidden template. Start runs
 * the steps in order: ChangeHierarchy, take child 0, add shader and animation components,
 * configure animation and wait for isReady, measure, pose the first frame and wait again, hide the
 * template, add touch components, then report ready. At most one copy is tracked at a time;
 * ReleaseCopy forgets it and DestroyCopy also destroys it.
 */
using UnityEngine;
using System.Collections;
using RENNOVIA.RemoteAssets;
using RENNOVIA.RemoteAssets.Utils;
using System.Collections.Generic;

namespace RENNOVIA.Services.CrossPromotion
{
	public class PromoPrefabOriginal : MonoBehaviour
	{
		GameObject _copyObj;

		protected GameObject _prefabRealRootObj;
		protected PromoAnimationBehaviour _animationController;

		protected bool isActive { get { return _copyObj != null; } }

		bool _isReady = false;
		public bool isReady { get { return _isReady; } }

		public void ReleaseCopy()
		{
			if(_copyObj == null) return;
			_copyObj = null;
		}

		public void DestroyCopy()
		{
			if(_copyObj == null) return;
			Destroy(_copyObj);
			_copyObj = null;
		}

		protected GameObject RequestPrefabCopy()
		{
			if(_copyObj != null) return _copyObj;
			_copyObj = (GameObject)Instantiate(_prefabRealRootObj);
			// The copy is unparented and placed at the template's world position with unit scale
			// and no rotation.
			CrossUtils.SetParent(_copyObj.transform, null, _prefabRealRootObj.transform.position, Vector3.one);
			return _copyObj;
		}

		protected virtual void ConfigureAnimationAsync()
		{
			_animationController.ConfigureAsync(CrossConstants.defaultAnimAutoIntro, CrossConstants.defaultAnimAutoBackground, CrossConstants.defaultAnimMinDelay, CrossConstants.defaultAnimMaxDelay, CrossConstants.defaultAnimStartWithIntro);
		}

		protected virtual void ChangeHierarchy()
		{
		}

		protected virtual void ScalePrefabAtStart()
		{
		}

		protected virtual void AddTouchComponents()
		{
		}

		IEnumerator Start()
		{
			_isReady = false;

			// Runs before child 0 is taken, so anything it adds is part of the template and of
			// every copy.
			ChangeHierarchy();

			Transform actualPrefabTopObjTr = base.transform.childCount > 0 ? base.transform.GetChild(0) : null;
			if(actualPrefabTopObjTr == null)
			{
				Debug.LogError("(PromoPrefabOriginal) This object should have prefab as a child: "+gameObject.name+". At "+Time.time);
				yield break;
			}
			_prefabRealRootObj = actualPrefabTopObjTr.gameObject;

			// add components to generic prefabs
			CrossUtils.SafeAddComponent<ReApplyShadersBehaviour>(_prefabRealRootObj);
			_animationController = CrossUtils.SafeAddComponent<PromoAnimationBehaviour>(_prefabRealRootObj);
			if(_animationController == null)
			{
				Debug.LogError("(PromoPrefabOriginal) Can not add PromoAnimationBehaviour component: "+gameObject.name+". At "+Time.time);
				yield break;
			}

			// animate
			ConfigureAnimationAsync();
			while(!_animationController.isReady) yield return new WaitForEndOfFrame();
			// Measurement happens between the two waits, in the pose left by
			// ConfigureAnimationAsync.
			ScalePrefabAtStart();
			_animationController.SampleToFirstFrameAsync();
			while(!_animationController.isReady) yield return new WaitForEndOfFrame();

			// hide prefab
			_prefabRealRootObj.SetActive(false);

			// The template has been hidden before touch components go on, so copies made from it
			// start inactive.
			AddTouchComponents();
			_isReady = true;
		}
	}
}

/*
 * Activate stores the container, base size and center offset and tags the app-link button, then
 * Refresh scales the banner to the camera view and centers it there; ReleaseCopy makes the
 * original forget this copy.
 */
using UnityEngine;
using RENNOVIA.RemoteAssets;
using RENNOVIA.RemoteAssets.Utils;

namespace RENNOVIA.Services.CrossPromotion
{
	public class PromoBannerCopy : MonoBehaviour
	{
		PromoBannerOriginal _original;

		Transform _container;
		Vector3 _baseSize;
		Vector3 _centerShift;

		public void ConnectToOriginal(PromoBannerOriginal comp)
		{
			_original = comp;
		}

		public void ReleaseCopy()
		{
			_original.ReleaseCopy();
		}

		public void AdaptToScreenSize()
		{
			Refresh();
		}

		public void Activate(string uaEventType, Transform container, Vector3 baseSize, Vector3 centerShift)
		{
			this._container = container;
			this._baseSize = baseSize;
			this._centerShift = centerShift;

			OpenAppLinkButton btn = base.gameObject.GetComponentInChildren<OpenAppLinkButton>(true);
			if(btn != null)
			{
				btn.uaEventType = uaEventType;
				btn.referalsSource = MageAppReferalsSource.Cross;
			}
			Refresh();
		}

		public void Refresh()
		{
			//Z position calc
			float zPos = 0f;
			float spawnDistance = Camera.main.nearClipPlane + 1.5f;
			if(_container == null)
			{
				// With no container, Z is the near clip distance plus 16.5, used as an absolute
				// world Z.
				zPos = spawnDistance + 15f;
			}
			else
			{
				zPos = _container.transform.position.z;
			}

			//size calc
			Vector3 camFrustrumSize = new Vector3(Camera.main.orthographicSize * Camera.main.aspect * 2f, Camera.main.orthographicSize * 2f, 10f);
			// On landscape screens whose reported size exceeds 7.3, the height to fill is reduced
			// by a fixed factor.
			if(Camera.main.aspect > 1f && SysUtilsProxy.screenSize > 7.3f)
			{
				camFrustrumSize.y *= 0.9114583f;
			}
			CrossUtils.SetSize(transform, _baseSize, camFrustrumSize);

			//position calc
			Vector3 targetPosition = Camera.main.transform.position;
			targetPosition.z = zPos;
			Vector3 objScale = transform.localScale;
			Vector3 sizeAppliedToCenterShift = Vector3.Scale(_centerShift, objScale);
			// Subtracting the scaled center offset puts the banner's bounds center on the camera's
			// X and Y.
			Vector3 finalPosition = targetPosition - sizeAppliedToCenterShift;
			transform.position = finalPosition;
			// Parenting after positioning keeps the world pose just set.
			transform.parent = _container;

			//scale calc
			AdaptToScreenSize scaleComp = base.GetComponentInChildren<AdaptToScreenSize>();
			if(scaleComp != null) scaleComp.Refresh();
		}

		void Start()
		{
			PromoAnimationBehaviour animComp = base.gameObject.GetComponentInChildren<PromoAnimationBehaviour>();
			if(animComp != null) animComp.Run();
		}
	}
}

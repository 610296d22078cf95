/*
 * Banner form of a promo original. Before the template is chosen, ChangeHierarchy adds a close
 * button and a holder carrying colliders and a lock-screen background; ScalePrefabAtStart records
 * the template's size and center offset without that holder; AddTouchComponents wires close and
 * app-link buttons onto the template. ShowCustomBanner and ShowInAppBanner then take the
 * original's single copy, place it through PromoBannerCopy and activate it. The prefabs come from
 * a settings asset loaded from Resources at a path in AppSettings.
 */
using UnityEngine;
using RENNOVIA.RemoteAssets;
using RENNOVIA.RemoteAssets.Utils;

namespace RENNOVIA.Services.CrossPromotion
{
	public class PromoBannerOriginal : PromoPrefabOriginal
	{
		/// <summary>
		/// Shared by every banner; when null, copies fall back to AppState's UI container if the
		/// settings allow it, or else get no parent.
		/// </summary>
		public static Transform containerTr;
		public string appTag;

		static AdditionalBannerSettings _bannerSettingsContainer;
		static AdditionalBannerSettings _bannerSettings
		{
			get
			{
				// Loaded on first access; a failed load leaves null, so the load is retried on
				// every later access.
				if(_bannerSettingsContainer == null)
				{
					_bannerSettingsContainer = Resources.Load<AdditionalBannerSettings>(AppSettings.instance.promo.bannerSettings.uriSettingsAsset);
				}
				return _bannerSettingsContainer;
			}
		}
		static GameObject _closeButtonPrefab
		{
			get
			{
				if (_bannerSettings == null) return null;
				return _bannerSettings.closeButtonPrefab;
			}
		}
		static GameObject _lockScreenPrefab
		{
			get
			{
				if (_bannerSettings == null) return null;
				return _bannerSettings.lockScreenPrefab;
			}
		}

		Vector3 _size;
		Vector3 _centerShift = Vector3.zero;

		public void ShowCustomBanner()
		{
			CreateBannerCopy("banner.custom.");
		}

		public PromoBannerCopy ShowInAppBanner()
		{
			PromoBannerCopy banner = CreateBannerCopy("banner.inapp.");
			// Only in-app banners get the component that raises the UI view mode flag.
			if(banner != null) banner.gameObject.AddComponent<PromoBannerRennoviaEvents>();
			return banner;
		}

		PromoBannerCopy CreateBannerCopy(string uaEventType)
		{
			// Returns the existing copy if one is still held, so it is reused rather than
			// duplicated.
			GameObject copyObj = RequestPrefabCopy();

			PromoBannerCopy banner = CrossUtils.SafeAddComponent<PromoBannerCopy>(copyObj);
			banner.ConnectToOriginal(this);

			Transform container = PromoBannerOriginal.containerTr;
			if(container == null && AppSettings.instance.promo.bannerSettings.useDefaultUIContainer && GlobalSingletonBehaviour<AppState>.instance.uiContainer != null)
			{
				container = GlobalSingletonBehaviour<AppState>.instance.uiContainer.transform;
			}
			// The copy is placed before SetActive, since a copy of the hidden template starts
			// inactive and its Start, which runs the animation, waits for activation.
			banner.Activate(uaEventType, container, _size, _centerShift);

			copyObj.SetActive(true);
			if(AppSettings.instance.promo.logCP) Debug.Log("CrossManager: returning banner for "+appTag+" at "+Time.time);
			return banner;
		}

		protected override void ChangeHierarchy()
		{
			// Add button object:
			//--------------
			GameObject closeContainerGObj = base.gameObject.FindChild(CrossConstants.closeButtonPObjName);
			GameObject closeButtonGObj = null;
			if(closeContainerGObj != null && _closeButtonPrefab != null)
			{
				closeButtonGObj = (GameObject)Instantiate(_closeButtonPrefab);
				if(closeButtonGObj != null)
				{
					// The button keeps its own prefab scale and sits at the container's origin.
					CrossUtils.SetParent(closeButtonGObj.transform, closeContainerGObj.transform, Vector3.zero, closeButtonGObj.transform.localScale);
				}
			}
			else
			{
				Debug.LogError(name+": Can not add close button to banner. Possible reasons:\n Prefab for close button assigned: "+(_closeButtonPrefab != null)+"\n Container named '"+CrossConstants.closeButtonPObjName+"' found: "+(closeContainerGObj != null)+"\n At "+Time.time);
			}
			//--------------

			// Add close object:
			//--------------
			GameObject scalingContainer = base.gameObject.FindChild(CrossConstants.promoScalingContainerObjName);
			if(scalingContainer == null)
			{
				Debug.LogError(name+": Can not find '"+CrossConstants.promoScalingContainerObjName+"' object in banner. Won't add close banner component. At "+Time.time);
				// Returning here also skips the lock screen and both colliders.
				return;
			}

			GameObject closeComponentHolder = new GameObject(CrossConstants.closeButtonCompObjName);
			CrossUtils.SetParent(closeComponentHolder.transform, scalingContainer.transform, true);
			// I don't know where 'close component' is. I must set position to it to use it in future
			Bounds bounds = CrossUtils.GetBoundsOfObjectGroupInWorldSpace(base.gameObject);
			Vector3 componentTargetPos = closeComponentHolder.transform.position;
			componentTargetPos.z = bounds.max.z+1f;
			closeComponentHolder.transform.position = componentTargetPos;
			//--------------

			// Add lockscreen:
			//--------------
			GameObject lockScreenGObj = null;
			if(_lockScreenPrefab != null)
			{
				lockScreenGObj = (GameObject)Instantiate(_lockScreenPrefab);
				if(lockScreenGObj != null)
				{
					// The background sits at local (0, 0, 1) under the holder with unit scale.
					CrossUtils.SetParent(lockScreenGObj.transform, closeComponentHolder.transform, Vector3.forward, Vector3.one);
				}
			}
			else
			{
				Debug.LogError(name+": Prefab for lock screen was not assigned. Can not add background to banner. At "+Time.time);
			}
			//--------------

			// Add colliders:
			//--------------
			if(closeButtonGObj != null)
			{
				Bounds closeButtonBounds = CrossUtils.GetRendBounds(closeButtonGObj);
				BoxCollider closeButtonCollider = closeComponentHolder.AddComponent<BoxCollider>();
				closeButtonCollider.size = new Vector3(closeButtonBounds.size.x, closeButtonBounds.size.y, 1f);
				// Collider center is the button's world center converted into holder space; its
				// size takes the button's X and Y extent with depth 1.
				closeButtonCollider.center = closeComponentHolder.transform.InverseTransformPoint(closeButtonBounds.center);
			}
			if(lockScreenGObj != null)
			{
				Bounds lockScreenBounds = CrossUtils.GetRendBounds(lockScreenGObj);
				BoxCollider lockScreenCollider = closeComponentHolder.AddComponent<BoxCollider>();
				// This collider keeps the default center at the holder's origin; both colliders
				// live on the same holder object.
				lockScreenCollider.size = new Vector3(lockScreenBounds.size.x, lockScreenBounds.size.y, 1f);
			}
			//-------------
		}

		protected override void ConfigureAnimationAsync()
		{
			AppSettings.PromoSettings.PromoPrefabAnimationSettings settings = AppSettings.instance.promo.bannerSettings.animation;
			// Uses the banner animation settings in place of the defaults.
			_animationController.ConfigureAsync(settings.autoIntro, settings.autoBackground, settings.minDelay, settings.maxDelay, settings.startWithIntro);
		}

		protected override void ScalePrefabAtStart()
		{
			// temp remove close button from hierarchy
			GameObject closeButtonCompObj = _prefabRealRootObj.FindChild(CrossConstants.closeButtonCompObjName);
			Transform closeButtonComponentParent = null;
			if(closeButtonCompObj != null)
			{
				closeButtonComponentParent = closeButtonCompObj.transform.parent;
				// Detaching keeps the holder's renderers, such as the background, out of the
				// measured bounds; reattaching afterwards keeps its world pose.
				closeButtonCompObj.transform.parent = null;
			}

			// get prefab bounds and save them
			Bounds prefRootBounds = CrossUtils.GetBoundsOfObjectGroupInWorldSpace(_prefabRealRootObj);
			_size = prefRootBounds.size;
			// Offset is relative to the original's own position; PromoBannerCopy scales it and
			// subtracts it to center the copy on the camera.
			_centerShift = prefRootBounds.center - base.transform.position;

			// return close button to hierarchy
			if(closeButtonCompObj != null)
			{
				closeButtonCompObj.transform.parent = closeButtonComponentParent;
			}
		}

		protected override void AddTouchComponents()
		{
			// Close component parameters
			//--------------
			GameObject closeComponentHolder = _prefabRealRootObj.FindChild(CrossConstants.closeButtonCompObjName);
			if(closeComponentHolder != null)
			{
				// Components are added to the hidden template, so each copy instantiated later
				// carries them.
				CloseUIViewBanner closeButtonComp = closeComponentHolder.AddComponent<CloseUIViewBanner>();
				if(closeButtonComp != null)
				{
					closeButtonComp.widgetSettings = new ButtonWidget.ButtonWidgetSettings();
					closeButtonComp.widgetSettings.touchEffect = AppSettings.instance.promo.bannerSettings.closeBtnTouchEffect;
					closeButtonComp.enabled = true;
					closeButtonComp.isHookEsc = true;
					closeButtonComp.UIView = _prefabRealRootObj;
					closeButtonComp.UIViewMode = AppSettings.instance.promo.bannerSettings.uiViewMode;
					GameObject buttonObj = _prefabRealRootObj.FindChild(CrossConstants.closeButtonPObjName);
					closeButtonComp.widgetSettings.widget = buttonObj;
				}
			}
			//--------------

			// App link component parameters
			//--------------
			GameObject appLinkObj = _prefabRealRootObj.FindChild(CrossConstants.bannerOpenAppLinkName);
			// Without the app-link object the close setup above still stands; only the link button
			// is skipped.
			if(appLinkObj == null) return;

			OpenAppLinkButton appLinkComp = appLinkObj.AddComponent<OpenAppLinkButton>();
			if(appLinkComp != null)
			{
				appLinkComp.referalsSource = MageAppReferalsSource.Cross;
				appLinkComp.widgetSettings = new ButtonWidget.ButtonWidgetSettings();
				appLinkComp.widgetSettings.touchEffect = AppSettings.instance.promo.bannerSettings.appLinkBtnTouchEffect;
				// The app-link button has the parental gate turned off and uses appTag as its app
				// key.
				appLinkComp.widgetSettings.parentalGate = false;
				appLinkComp.enabled = true;
				appLinkComp.appKey = appTag;
				appLinkComp.addListenerRefreshAppLink = false;
			}
			//--------------
		}
	}
}

/*
 * While on a banner copy, sets the banner UI view mode bit in AppState and announces the view;
 * destroying it clears that bit.
 */
using UnityEngine;
using RENNOVIA.RemoteAssets;

namespace RENNOVIA.Services.CrossPromotion
{
	public class PromoBannerRennoviaEvents : MonoBehaviour
	{
		private MageAppUIViewMode _modeUIView;

		private void Awake()
		{
			_modeUIView = AppSettings.instance.promo.bannerSettings.uiViewMode;
			GlobalSingletonBehaviour<AppState>.instance.uiViewMode |= _modeUIView;
			Messenger.Broadcast<MageAppUIViewMode>("MageAppUIViewEvent.BeforeCreateUIView", _modeUIView);
			// ShowUIView is only sent when that event already has an entry in the messenger table.
			if (Messenger.eventTable.ContainsKey("MageAppUIViewEvent.ShowUIView"))
			{
				Messenger.Broadcast<MageAppUIViewMode, bool>("MageAppUIViewEvent.ShowUIView", _modeUIView, true);
			}
		}

		private void OnDestroy()
		{
			AppState instance = GlobalSingletonBehaviour<AppState>.instance;
			instance.uiViewMode &= ~_modeUIView;
		}
	}
}

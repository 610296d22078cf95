/*
 * Holds event names as string constants in two static classes. AMEvents uses lower-case names with
 * an mg_ or rennovia_ prefix, grouped by feature. PMEvents uses upper-case MG_ names. Because each
 * value is const, it is compiled into the referencing code, so changing a value means rebuilding
 * every assembly that references it. Within AMEvents every value is distinct except the obsolete
 * UIViewMode alias. Several fields share a name with a PMEvents field but not its value.
 */
namespace ZalteRex.EventTypes {
	public static class AMEvents {
		// - - - - - EVENT - - - - -
		// - - - - - system events - - - - -
		public const string sysRestartApp		 		= "mg_SysRestartApp";

		// - - - - - app events - - - - -
		public const string uiViewMode = "MageAppUIViewMode";
		/// <summary>
		/// Has the same value as uiViewMode, so listeners see no difference; referencing this field
		/// raises an obsolete warning at compile time.
		/// </summary>
		[System.Obsolete("use field uiViewMode")] public const string UIViewMode = "MageAppUIViewMode";

		/// <summary>
		/// These values are the text "MageAppUIViewEvent." followed by a member name of that enum;
		/// for example, CreateUIView gives "MageAppUIViewEvent.CreateUIView".
		/// </summary>
		public const string langUI = "MageAppUIViewEvent.LangUI";
		public const string beforeCreateUIView = "MageAppUIViewEvent.BeforeCreateUIView";
		public const string cancelCreateUIView = "MageAppUIViewEvent.CancelCreateUIView";
		public const string createUIView = "MageAppUIViewEvent.CreateUIView";
		public const string showUIView = "MageAppUIViewEvent.ShowUIView";
		/// <summary>
		/// Its suffix, breakCloseUIView, is not a MageAppUIViewEvent member, so no enum name
		/// produces it.
		/// </summary>
		public const string breakCloseUIView = "MageAppUIViewEvent.breakCloseUIView";
		public const string closeUIView = "MageAppUIViewEvent.CloseUIView";
		public const string afterCloseUIView = "MageAppUIViewEvent.AfterCloseUIView";

		// --- Scenario Player ---
		public const string uiCameraSizeToUIView 	= "mg_uiCamSizeToUIView";
		/// <summary>
		/// The value abbreviates the field name, so a value cannot be rebuilt by prefixing mg_ to
		/// the field name.
		/// </summary>
		public const string uiActiveMainSceneObjects 	= "mg_uiActiveMSObjects";
		public const string uiEnableMainScenario 	= "mg_uiEnableMainScenario";

		/// <summary>
		/// These values drop the word Screen that the field names carry.
		/// </summary>
		public const string uiStartScreenFading		= "mg_uiStartFading";
		public const string uiRunScreenFading			= "mg_uiRunFading";
		public const string uiEndScreenFading			= "mg_uiEndFading";

		public const string uiSPTapActiveItem			= "mg_uiSPTapActiveItem";
		public const string uiSPTapNavItem				= "mg_uiSPTapNavItem";
		public const string uiSPLongTapNavItem		= "mg_uiSPLongTapNavItem";
		public const string uiSPMoveFinished			= "mg_uiSPMoveFinished";

		// --- ParentalGate ---
		public const string pgShowUIView 							= "mg_pgShowUIView";
		public const string pgSuccess								= "mg_pgSuccess";
		public const string pgReject								= "mg_pgReject";

		// --- Cross Promotion ---
		public const string cpRemoteUpdateData 				= "mg_cpRemoteUpdateData";

		public const string cpStampAction							= "mg_cpStampAction";
		public const string cpStampUpdate							= "mg_cpStampUpdate";
		public const string cpBeforeCreateUIView			= "mg_cpBeforeCreateUIView";
		public const string cpCancelCreateUIView			= "mg_cpCancelCreateUIView";
		public const string cpCreateUIView						= "mg_cpCreateUIView";
		public const string cpShowUIView							= "mg_cpShowUIView";
		public const string cpCloseUIView							= "mg_cpCloseUIView";
		public const string cpAfterCloseUIView				= "mg_cpAfterCloseUIView";

		// --- Full Version Teaser ---
		public const string fvtAction									= "mg_fvtAction";

		// --- Get FullVersion ---
		public const string gfvBeforeCreateUIView			= "mg_gfvBeforeCreateUIView";
		public const string gfvCancelCreateUIView			= "mg_gfvCancelCreateUIView";
		public const string gfvCreateUIView						= "mg_gfvCreateUIView";
		public const string gfvShowUIView							= "mg_gfvShowUIView";
		public const string gfvCloseUIView						= "mg_gfvCloseUIView";
		public const string gfvAfterCloseUIView				= "mg_gfvAfterCloseUIView";

		// --- In App Purchases ---
		public const string iapRequestProductData 		= "mg_iapReqProduct";
		/// <summary>
		/// The value shortens RequestProductData to ReqProduct; lookups must use the constant, not
		/// the field name.
		/// </summary>
		public const string iapRequestProductDataComplete	= "mg_iapReqProductComplete";
		public const string iapAction									= "mg_iapAction";
		public const string iapActionComplete					= "mg_iapActionComplete";
		public const string iapIdleRestored						= "mg_iapIdleRestored";

		public const string iapBeforeCreateUIView			= "mg_iapBeforeCreateUIView";
		public const string iapCancelCreateUIView			= "mg_iapCancelCreateUIView";
		public const string iapCreateUIView						= "mg_iapCreateUIView";
		public const string iapShowUIView							= "mg_iapShowUIView";
		public const string iapCloseUIView						= "mg_iapCloseUIView";
		/// <summary>
		/// This value orders its words as UIViewBeforeClose, unlike its field name and the cp and
		/// gfv groups, which put Before first.
		/// </summary>
		public const string iapBeforeCloseUIView			= "mg_iapUIViewBeforeClose";
		public const string iapAfterCloseUIView				= "mg_iapUIViewAfterClose";

		public const string iapUICommand							= "mg_iapUICommand";
		public const string iapUICommandCanExecute		= "mg_iapUICmdCanExecute";
		public const string iapUIPurchaseComplete			= "mg_iapUIPurchaseComplete";

		// --- IAP after all ---
		public const string iapUnlockProductComplete	= "mg_iapUnlockProductComplete";

		// --- Push notifications ---
		public const string pnsNotificationOpened = "mg_pnsNotification";

		// --- ApplicationLinks ---
		public const string adChangeStateAppLink	= "mg_adChangeStateAppLink";

		// --- Ads ---
		public const string adsShowUnityAds = "rennovia_adsShowUnityAds";
		/// <summary>
		/// The ads names carry a rennovia_ prefix instead of mg_.
		/// </summary>
		public const string adsShowResultUnityAds = "rennovia_adsShowResultUnityAds";
	}

	/// <summary>
	/// Upper-case, underscore-separated names; none of them equals any AMEvents value.
	/// </summary>
	public static class PMEvents {
		// --- Get FullVersion ---
		public const string gfvGetButtonDoTouch	= "MG_GFV_BUTTON_DO_TOUCH";
		public const string gfvBeforeCloseUIView = "MG_GFV_BEFORE_CLOSE_UIVIEW";
		/// <summary>
		/// Shares its field name with AMEvents.gfvCloseUIView but not its value, so the class
		/// qualifier decides which event is meant.
		/// </summary>
		public const string gfvCloseUIView			= "MG_GFV_CLOSE_UIVIEW";

		// --- Cross Promotion ---
		public const string cpOpenUIView				= "MG_CP_OPEN_UIVIEW";
		public const string cpCloseUIView				= "MG_CP_CLOSE_UIVIEW";

		// --- In App Purchases ---
		public const string iapOpenUIView					= "MG_IAP_OPEN_UIVIEW";
		public const string iapBeforeCloseUIView	= "MG_IAP_BEFORE_CLOSE_UIVIEW";
		public const string iapCloseUIView				= "MG_IAP_CLOSE_UIVIEW";
		/// <summary>
		/// Differs from AMEvents.iapUnlockProductComplete, whose value is
		/// mg_iapUnlockProductComplete, even though the field names match.
		/// </summary>
		public const string iapUnlockProductComplete		= "MG_IAP_UNLOCK_PRODUCT_COMPLETE";

		// --- ParentalGate ---
		public const string pgOpenUIView				= "MG_PG_OPEN_UIVIEW";
		public const string pgSuccess						= "MG_PG_SUCCESS";
		public const string pgReject						= "MG_PG_REJECT";
		public const string pgCloseUIView				= "MG_PG_CLOSE_UIVIEW";
	}
}

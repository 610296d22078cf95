/*
 * Handles a touch on a cross-promotion icon copy. It sends analytics when the icon starts ("show")
 * and when it is acted on ("touch"). On touch it sets the view mode bit in AppState and may run a
 * parental gate. It then shows the icon's banner, or instantiates a default banner prefab from
 * Resources when the copy has none. It finally broadcasts whether a banner was shown.
 */
using UnityEngine;
namespace RENNOVIA.Services.CrossPromotion
{
    public class OpenUIViewPromo : OpenUIView
    {
        /// <summary>
        /// Shared by all instances; while true, DoBreakTouch reports a break for every promo icon.
        /// </summary>
        public static bool lockPromoTouches = false;

        private AppState _appState;
        private PromoIconCopy _ctrlCompContainer;

        /// <summary>
        /// Found on this object or a parent and cached; OverrideOnAction returns early when none
        /// exists.
        /// </summary>
        private PromoIconCopy _ctrlComp
        {
            get
            {
                if (this._ctrlCompContainer == null)
                {
                    this._ctrlCompContainer = this.gameObject.GetComponentInParent<PromoIconCopy>();
                }

                return this._ctrlCompContainer;
            }
        }

        protected override bool DoBreakTouch()
        {
            return base.DoBreakTouch() || OpenUIViewPromo.lockPromoTouches;
        }

        private void OverrideOnAction()
        {
            var adBannerSuccesfullyShown = false;
            if (this._ctrlComp == null)
                return;
            CPUnityAnalyticsWrapper.SendTagActionEvent("icon.", this._ctrlComp.appTag, "touch");
            if (_ctrlComp.banner == null)
            {
                var sourceBanner = Resources.Load<GameObject>(AppSettings.instance.promo.bannerSettings.uriDefaultBanner);
                if (sourceBanner != null)
                {
                    var instanceBanner = GameObject.Instantiate(sourceBanner);
                    // The banner goes under the AppState UI container when auto-binding is on and
                    // that container exists, otherwise under PromoBannerOriginal's static
                    // container; with neither, it stays at the scene root.
                    var containerTr = (this.autoBindUIContainer && GlobalSingletonBehaviour<AppState>.instance.uiContainer != null) ? GlobalSingletonBehaviour<AppState>.instance.uiContainer.transform :
                        PromoBannerOriginal.containerTr;
                    if (containerTr != null)
                    {
                        instanceBanner.transform.parent = containerTr;
                    }
                    var appOpen = instanceBanner.GetComponentInChildren<OpenAppLinkButton>(true);
                    if (appOpen != null)
                    {
                        appOpen.appKey = _ctrlComp.appTag;
                        appOpen.uaEventType = "banner.default.";
                        appOpen.referalsSource = MageAppReferalsSource.Cross;
                    }
                    adBannerSuccesfullyShown = true;
                }
                else
                {
                    Debug.LogError("Can not find default cross promo banner: " + AppSettings.instance.promo.bannerSettings.uriDefaultBanner);
                    adBannerSuccesfullyShown = false;
                }
            }
            else
            {
                _ctrlComp.banner.ShowCustomBanner();
                adBannerSuccesfullyShown = true;
            }

            // Sent only when a listener for the event is registered in the event table.
            if (Messenger.eventTable.ContainsKey("MageAppUIViewEvent.ShowUIView") == true)
                Messenger.Broadcast<MageAppUIViewMode, bool>("MageAppUIViewEvent.ShowUIView", this.modeUIView, adBannerSuccesfullyShown);
        }

        protected override void DoStart()
        {
            CPUnityAnalyticsWrapper.SendTagActionEvent("icon.", _ctrlComp.appTag, "show");
        }

        protected override void DoTouch()
        {
            if (this._appState == null)
                this._appState = GlobalSingletonBehaviour<AppState>.instance;
            // Ignored when the widget cannot execute, a UI view is already shown, or widgets are
            // locked.
            if (!this.widgetSettings.canExecute || this._appState.isShowUIView || this._appState.lockWidgets)
                return;

            // The bit is set before the gate runs; the cancel callback removes it with the inverse
            // mask.
            this._appState.uiViewMode |= this.modeUIView;
            Messenger.Broadcast<MageAppUIViewMode>("MageAppUIViewEvent.BeforeCreateUIView", this.modeUIView);
            if (this.widgetSettings.parentalGate)
            {
                this._appState.parentalGateSvc.CreateUIView(p => this.OverrideOnAction(), r =>
                {
                    var cState = this._appState;
                    cState.uiViewMode &= ~this.modeUIView;
                    Messenger.Broadcast<MageAppUIViewMode>("MageAppUIViewEvent.CancelCreateUIView", this.modeUIView);
                });
            }
            else
            {
                this.OverrideOnAction();
            }
        }
    }
}

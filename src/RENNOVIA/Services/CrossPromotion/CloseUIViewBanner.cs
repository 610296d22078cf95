/*
 * Closes a promo banner view when touched. It notifies listeners before and after the close, and
 * between those messages releases the PromoBannerCopy found on this object or a parent, then runs
 * the base close action.
 */
namespace RENNOVIA.Services.CrossPromotion
{
    public class CloseUIViewBanner : CloseUIView
    {   
        private AppState _appState;
        private PromoBannerCopy _ctrlCompContainer;
        /// <summary>
        /// Looked up on first use and cached; the lookup repeats while the cached value is null.
        /// </summary>
        private PromoBannerCopy _ctrlComp
        {
            get
            {
                if (_ctrlCompContainer == null)
                {
                    _ctrlCompContainer = gameObject.GetComponentInParent<PromoBannerCopy>();
                }

                return _ctrlCompContainer;
            }
        }

        private void OverrideOnAction()
        {
            _ctrlComp.ReleaseCopy();
            OnAction();
        }

        protected override void DoTouch()
        {
            if (beforePrefabCloseEvent != null)
                beforePrefabCloseEvent(this);
      
            Messenger.Broadcast<MageAppUIViewMode>("MageAppUIViewEvent.CloseUIView", UIViewMode);
            OverrideOnAction();
            Messenger.Broadcast<MageAppUIViewMode>("MageAppUIViewEvent.AfterCloseUIView", UIViewMode);
        }
    }
}

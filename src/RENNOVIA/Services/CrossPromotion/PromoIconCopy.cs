// A shown copy of a downloaded promo icon; it answers for its original (tag, banner) and frees it when destroyed.
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
    public class PromoIconCopy : MonoBehaviour
    {
        PromoIconOriginal _original;

        public string appTag
        {
            get { return _original != null ? _original.appTag : null; }
        }

        public PromoBannerOriginal banner
        {
            get { return _original != null ? _original.banner : null; }
        }

        public void ConnectToOriginal(PromoIconOriginal comp)
        {
            _original = comp;
        }

        public void ReleaseCopy()
        {
            if (_original != null)
            {
                _original.ReleaseCopy();
            }
        }

        void OnDestroy()
        {
            ReleaseCopy();
        }
    }
}

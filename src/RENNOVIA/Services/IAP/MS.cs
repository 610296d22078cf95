// Message names of the purchase and get-full-version views; each equals the literal its listeners and
// broadcasters use, which ZalteRex.EventTypes.AMEvents also holds.
using ZalteRex.EventTypes;

namespace RENNOVIA.Services.IAP
{
    /// <summary>
    /// Each member is a const copied from a const, so its value is fixed at compile time and equals
    /// the AMEvents value; Messenger listeners registered under either name meet the same event.
    /// </summary>
    public static class MS
    {
        public const string mg_iapReqProduct = AMEvents.iapRequestProductData;
        public const string mg_iapReqProductComplete = AMEvents.iapRequestProductDataComplete;
        public const string mg_iapAction = AMEvents.iapAction;
        public const string mg_iapActionComplete = AMEvents.iapActionComplete;
        public const string mg_iapIdleRestored = AMEvents.iapIdleRestored;
        public const string mg_iapCreateUIView = AMEvents.iapCreateUIView;
        public const string mg_iapShowUIView = AMEvents.iapShowUIView;
        public const string mg_iapCloseUIView = AMEvents.iapCloseUIView;
        /// <summary>
        /// These member names put BeforeClose and AfterClose after UIView, while the AMEvents names
        /// put them before it, so a search for either message needs both spellings.
        /// </summary>
        public const string mg_iapUIViewBeforeClose = AMEvents.iapBeforeCloseUIView;
        public const string mg_iapUIViewAfterClose = AMEvents.iapAfterCloseUIView;
        /// <summary>
        /// mg_fvtAction has no create, show or close messages in this list.
        /// </summary>
        public const string mg_fvtAction = AMEvents.fvtAction;
        public const string mg_gfvCreateUIView = AMEvents.gfvCreateUIView;
        public const string mg_gfvShowUIView = AMEvents.gfvShowUIView;
        public const string mg_gfvCloseUIView = AMEvents.gfvCloseUIView;
        public const string mg_gfvAfterCloseUIView = AMEvents.gfvAfterCloseUIView;
    }
}

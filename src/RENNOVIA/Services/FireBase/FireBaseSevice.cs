/*
 * Exposes an isInited flag with a private setter and an Init method with an empty body.
 */
namespace RENNOVIA.Services.FireBase {
	using ZalteRex;

    public static class FireBaseSevice {

        public static bool isInited { get; private set; }

        public static void Init() {
        }
    }
}

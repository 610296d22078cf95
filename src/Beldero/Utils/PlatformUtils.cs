// Screen facts the layout and touch code convert with.
using UnityEngine;

namespace Beldero.Utils
{
    public static class PlatformUtils
    {
        // Density assumed when the screen does not report its dpi.
        const float defaultDpi = 160f;

        public static float PixelsPerCm
        {
            get { return (Screen.dpi > 0f ? Screen.dpi : defaultDpi) / 2.54f; }
        }
    }
}

using UnityEngine;

namespace I2.SmartEdge
{
    // Determines the way the Texture will blend with the color provided with a method (e.g. SetColor)

    public enum eColorBlend
    {
        Multiply,   // Similar to the Multiply Blend mode in Paint Software

        BlendRGB,   // It only affects the RGB channels, the Texture alpha is ignored.
        BlendRGBA,  // Both RGB and A channels are blended, color conservation might occur if the alpha of the applied color is not 1 (or the same as the texture)
        Combine     // The color provided replaces the RGBA parameters of the Texture
    }

    public enum eEffectRegion
    {
        RectTransform,
        Element,
        AllElements
    }
}

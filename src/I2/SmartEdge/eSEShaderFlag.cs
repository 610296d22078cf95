/*
 * Bit flags in which each member is a distinct power of two from 1 to 2048, so members combine
 * with | into one int mask.
 */
namespace I2.SmartEdge {
    /// <summary>
    /// Shared shader data among all SDF shaders
    /// </summary>
    internal enum eSEShaderFlag {
        TEXTURES = 1 << 0,              // 1
        NORMAL_MAP = 1 << 1,            // 2
        ENVIRONMENT_MAP = 1 << 2,       // 4
        BORDER_UV = 1 << 3,             // 8
        MSDF = 1 << 4,                  // 16
        MSDFA = 1 << 5,                 // 32
        BEVEL = 1 << 6,                 // 64
        SUPER_SAMPLING = 1 << 7,        // 128
        MULTI_MODES = 1 << 8,           // 256
        GLOW = 1 << 9,                  // 512
        SHADOW = 1 << 10,               // 1024
        /// <summary>
        /// With all twelve flags set the mask is 4095; the enum has no [Flags] attribute, so
        /// ToString on a combination prints a number.
        /// </summary>
        INNER_SHADOW = 1 << 11         // 2048
    }
}

/*
 * Five grayscale modes valued 0 to 4; the default value is Lightness.
 */
namespace Beldero.Utils
{
    public enum GrayscaleMode {
		Lightness,
		Luminosity,
		Average,
		Perceived,
		W3C
	}
}

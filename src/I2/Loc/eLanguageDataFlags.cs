/*
 * A single flag, DISABLED = 1; the value zero has no name.
 */
namespace I2.Loc {
    public enum eLanguageDataFlags {
		DISABLED = 1,
	}
}

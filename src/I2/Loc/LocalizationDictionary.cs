/*
 * Two tag enums, one for input kind and one for plural form, each starting at Any.
 */
using Debug = UnityEngine.Debug;

namespace I2.Loc
{
    public enum eTransTag_Input
    {
          Any
        , PC
        , Touch
    }

    public enum eTransTag_Plural
    {
          Any
        , Zero
        , One
        , Many
    }
}

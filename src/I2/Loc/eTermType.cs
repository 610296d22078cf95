/*
 * Eight term kinds, with Text as 0 and the default and Object as 7.
 */
using System;
using System.Xml.Serialization;

namespace I2.Loc
{
    public enum eTermType
    {
          Text
        , Font
        , Texture
        , AudioClip
        , GameObject
        , Sprite
        , Material
        , Object
    }
}

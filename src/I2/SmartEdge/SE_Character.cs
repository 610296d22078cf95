/*
 * A per-character layout record: its Min and Max bounds, baseline and height, and its index within
 * the text, line, word and paragraph.
 */
using UnityEngine;
using I2.Loc;

namespace I2.SmartEdge
{
    public struct SE_Character
    {
        public Vector2 Min, Max;

        public char Character;
        public float BaselineY;
        public float Height;

        public int iCharacterInText;
        public int iCharacterInLine;
        public int iLine;
        public int iWord;
        public int iWordInLine;
        public int iParagraph;
    }
}

/*
 * Holds serialized text lines plus typed value arrays for embedded fields, along with helpers that
 * split a line into display elements. A field is a meta element: META_START, a tag such as
 * TAG_COLOR, its data, then META_END. ParseElements yields one string per text element and keeps
 * each meta element whole; IsTag, TagAndData and GetMetaData then read those strings.
 * DisplayElement, DisplayLine and SerializerState carry per-element layout, per-line folding and
 * indentation, and the state passed to serializers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TextWithFields
{
    [SerializeField] float displayedLinesCount;
    [SerializeField] public string[] lines;
    [SerializeField] int caret_L, caret_E; // L = line, E = 'combining' char
    [SerializeField] public UnityEngine.Object[] objects;
    [SerializeField] public CurveContainer[] curves;
    [SerializeField] public Color[] colors;
    [SerializeField] public bool[] toggles;
    [SerializeField] public float[] percentages;

    public const string TAG_FOLD = "#fold=";
    public const string TAG_OBJECT = "&object=";
    public const string TAG_CURVE = "&curve=";
    public const string TAG_COLOR = "&color=";
    public const string TAG_TOGGLE = "&toggle=";
    public const string TAG_PERCENTAGE = "&percentage=";

    public const char META_START = (char)0x03;
    public const char META_END = (char)0x02;

    [Serializable]
    public class CurveContainer
    {
        [SerializeField] public AnimationCurve curve;
        /// <summary>
        /// A null curve becomes a new empty AnimationCurve, so curve is never null after
        /// construction.
        /// </summary>
        public CurveContainer(AnimationCurve curve = null) { this.curve = curve == null ? new AnimationCurve() : curve; }
    }

    public struct DisplayElement
    {
        public GUIStyle guiStyle;
        public string text;
        public Rect rect;
        public object state;

        public int yMinL, yMaxL;
        /// <summary>
        /// Horizontal extent comes from rect, vertical extent from the integer yMinL and yMaxL.
        /// </summary>
        public Rect rectL { get { return Rect.MinMaxRect(rect.xMin, yMinL, rect.xMax, yMaxL); } }

        public override string ToString()
        {
            return text;
        }
        public bool IsMeta
        {
            get
            {
                return text[0] == META_START && text[text.Length - 1] == META_END;
            }
        }
    }

    public class DisplayLine
    {
        public List<DisplayElement> elements;
        public Rect rect;
        public GUIStyle zero_style;
        public object zero_state;

        public bool can_fold;
        public int fold_level;
        public int fold_count;
        /// <summary>
        /// Height is truncated to int, so any height below 1 counts as folded.
        /// </summary>
        public bool is_folded { get { return (int)rect.height <= 0; } }

        public int iL, iE; // for 'SerializerState' cache only

        public int indentation;
        public bool isAllWhitespace;
        public string indentation_text
        {
            get
            {
                StringBuilder result = new StringBuilder();
                // Joins the text of the first indentation elements.
                for (int i = 0; i < indentation; ++i)
                    result.Append(elements[i].text);
                return result.ToString();
            }
        }
    }

    public class SerializerState
    {
        public DisplayLine dLine;
        public string line;
        public GUIStyle base_style;
        public Dictionary<object, GUIStyle> styles;
        public object state;
        public int iL0, iE0, iL1, iE1; // raw data for start(iL0, iE0) & end(iL1, iE1) line/element
        // assist data
        public IList<string> lines;
        public IList<DisplayLine> dLines;
        // clipboard
        public bool for_clipboard; // affects how some serializers behave
        public string newline; // only for 'for_clipboard = false'
        public string result; // only for 'for_clipboard = true'

        public SerializerState()
        {
            styles = new Dictionary<object, GUIStyle>();
        }
    }
    

    public static bool IsMeta(string text)
    {
        // Text must be non-empty; only the first and last characters are checked.
        return text[0] == META_START && text[text.Length - 1] == META_END;
    }
    public static string MakeMeta(string text)
    {
        return META_START + text + META_END;
    }
    public static bool IsTag(string text, string tag)
    {
        if (text[0] != META_START || text[text.Length - 1] != META_END) return false;
        // The tag is compared with the text from index 1, right after META_START, under invariant
        // culture.
        return string.Compare(text, 1, tag, 0, tag.Length, StringComparison.InvariantCulture) == 0;
    }
    public static string TagAndData(ref string s)
    {
        // For META_START + "&color=3" + META_END, '=' is at 7, so the tag is Substring(1, 7) =
        // "&color=", matching TAG_COLOR, and s becomes "3" with both markers dropped. Without '=',
        // null is returned and s is unchanged.
        int i = s.IndexOf('=', 1);
        if (i == -1) return null;

        string result = s.Substring(1, i);
        s = s.Substring(i + 1, s.Length - 1 - (i + 1));
        return result;
    }
    public static string GetMetaData(string s)
    {
        int i = s.IndexOf('=', 1);
        if (i == -1) return null;

        // Same split as TagAndData, but only the data is returned.
        return s.Substring(i + 1, s.Length - 1 - (i + 1));
    }

    // Returns Text Elements as Strings.
    // DisplayLine: Text Element == Combining (aka GetSequenceOfBaseCharacters)
    public static IEnumerable<string> ParseElements(string line)
    {
        if (string.IsNullOrEmpty(line)) yield break;
        // Gives the start index of each text element, so combining sequences stay together.
        int[] indices = StringInfo.ParseCombiningCharacters(line);
        int indices_cnt = indices.Length;
        int iMax = indices_cnt - 1;
        for (int i = 0; i < indices_cnt; ++i)
        {
            int idx0 = indices[i], idx1 = (i == iMax ? line.Length : indices[i + 1]);

            // handle meta data, assume GetSequenceOfBaseCharacters will not break it
            char c = line[idx0];
            if (c == META_START)
            {
                int meta_length = idx1 - idx0;
                // The meta element runs to the last META_END before the next META_START; with
                // none, META_START is yielded alone. "a" + META_START + "&toggle=1" + META_END +
                // "b" yields "a", the whole field, then "b".
                for (int j = (i + 1); j < indices_cnt; ++j)
                {
                    int idx2 = indices[j], idx3 = (j == iMax ? line.Length : indices[j + 1]);
                    char cc = line[idx2];
                    if (cc == META_END)
                    {
                        meta_length = (idx3 - idx0);
                        i = j;
                    }
                    else if (cc == META_START) 
                        break;
                }

                yield return line.Substring(idx0, meta_length);
            }
            else
                yield return line.Substring(idx0, idx1 - idx0);
        }
    }
}

// Part of the Unity engine stand-in: replaces Unity's immediate-mode GUI (GUI, GUILayout, styles, skin, clipboard, TextEditor) and the legacy GUITexture; nothing is drawn and no control is ever clicked.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Settings on GUI, styles and GUITexture are only stored, apart from the skin, which is
    /// created on first read. TextEditor's cursor and selection indices pick the substring that
    /// Copy writes to the clipboard string kept in GUIUtility, and the span that Paste replaces
    /// with that string.
    /// </summary>
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    [Serializable]
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }

        public int right { get; set; }

        public int top { get; set; }

        public int bottom { get; set; }
    }

    [Serializable]
    public class GUIContent
    {
        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; } = "";
    }

    [Serializable]
    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            if (other == null)
            {
                return;
            }
            alignment = other.alignment;
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
        }

        public TextAnchor alignment { get; set; }

        public RectOffset margin { get; set; } = new RectOffset();
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter, margin = new RectOffset(4, 4, 4, 4) };
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly object value;

        internal GUILayoutOption(string kind, object value)
        {
            this.kind = kind;
            this.value = value;
        }
    }

    public static class GUI
    {
        static GUISkin s_Skin;

        public static Color color { get; set; } = Color.white;

        public static int depth { get; set; }

        public static GUISkin skin
        {
            get
            {
                if (!s_Skin)
                {
                    s_Skin = ScriptableObject.CreateInstance<GUISkin>();
                    s_Skin.name = "GameSkin";
                }
                return s_Skin;
            }
            set { s_Skin = value; }
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    // Controls are laid out and drawn by nothing; a toggle keeps the value it is given (no click can reach it).
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return value;
        }

        public static GUILayoutOption ExpandWidth(bool expand)
        {
            return new GUILayoutOption("ExpandWidth", expand);
        }
    }

    public class GUIUtility
    {
        // The process's clipboard text (non-public in Unity, reached by reflection).
        internal static string systemCopyBuffer { get; set; } = "";
    }

    public class TextEditor
    {
        public string text = "";
        int cursorIndex;
        int selectIndex;

        public void SelectAll()
        {
            selectIndex = 0;
            cursorIndex = text.Length;
        }

        public void Copy()
        {
            int a = Math.Min(cursorIndex, selectIndex), b = Math.Max(cursorIndex, selectIndex);
            if (b > a && b <= text.Length)
            {
                GUIUtility.systemCopyBuffer = text.Substring(a, b - a);
            }
        }

        // Replaces the selection (or inserts at the cursor) with the clipboard text.
        public void Paste()
        {
            var clip = GUIUtility.systemCopyBuffer ?? "";
            int a = Mathf.Clamp(Math.Min(cursorIndex, selectIndex), 0, text.Length), b = Mathf.Clamp(Math.Max(cursorIndex, selectIndex), 0, text.Length);
            text = text.Substring(0, a) + clip + text.Substring(b);
            cursorIndex = selectIndex = a + clip.Length;
        }
    }

    public class GUIElement : Behaviour
    {
    }

    public sealed class GUITexture : GUIElement
    {
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        public Texture texture { get; set; }

        public Rect pixelInset { get; set; }
    }
}

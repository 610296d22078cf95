using System;
using UnityEngine;

namespace Beldero.Utils
{
    // A debug window drawn by DebugGUI: a title, a rect, a scroll position and a body callback.
    [Serializable]
    public class GuiWindow
    {
        public string title;
        public Rect windowRect;
        public Vector2 scrollPosition;
        public bool is_visible;
        public Action<GuiWindow> BodyCallback;

        public GuiWindow(string title, Action<GuiWindow> body)
        {
            this.title = title;
            BodyCallback = body;
        }

        public void Center()
        {
            windowRect.x = (Screen.width - windowRect.width) * 0.5f;
            windowRect.y = (Screen.height - windowRect.height) * 0.5f;
        }

        public void Show()
        {
            is_visible = true;
        }

        public void Draw()
        {
            if (is_visible && BodyCallback != null)
            {
                BodyCallback(this);
            }
        }
    }
}

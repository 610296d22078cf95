// Part of the Unity engine stand-in: replaces UnityEngine.Input (fed by the host), Touch, TouchPhase, TouchType and KeyCode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The host's press, move, axis and touch calls change held state and axes at once, so GetKey
    /// or GetButton turns true before any frame begins. Down and Up edges wait in the pending sets
    /// until BeginFrame moves them into the sets the Down and Up queries read. EndFrame then ages
    /// the touch list. Unlike Unity, which samples devices itself, nothing changes unless the host
    /// makes these calls in that order.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum TouchType
    {
        Direct = 0,
        Indirect = 1,
        Stylus = 2
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }

        public TouchType type { get; set; }

        public float pressure { get; set; }

        public float altitudeAngle { get; set; }

        public float azimuthAngle { get; set; }
    }

    // The host's events are taken at the start of a frame; the Down/Up states last that one frame.
    public static class Input
    {
        const int MouseButtons = 3;
        static Vector3 m_MousePosition;
        static readonly bool[] mouseHeld = new bool[MouseButtons];
        static readonly bool[] mouseDown = new bool[MouseButtons];
        static readonly bool[] mouseUp = new bool[MouseButtons];
        static readonly bool[] pendingMouseDown = new bool[MouseButtons];
        static readonly bool[] pendingMouseUp = new bool[MouseButtons];
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pendingKeysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pendingKeysUp = new HashSet<KeyCode>();
        static readonly HashSet<string> buttonsHeld = new HashSet<string>();
        static readonly HashSet<string> buttonsDown = new HashSet<string>();
        static readonly HashSet<string> buttonsUp = new HashSet<string>();
        static readonly HashSet<string> pendingButtonsDown = new HashSet<string>();
        static readonly HashSet<string> pendingButtonsUp = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<Touch> touchList = new List<Touch>();
        static Touch[] frameTouches = new Touch[0];
        static bool resetThisFrame;

        public static bool multiTouchEnabled { get; set; } = true;

        // As on a device: the first touch also drives the mouse (position and button 0).
        public static bool simulateMouseWithTouches { get; set; } = true;

        public static Vector3 mousePosition
        {
            get { return m_MousePosition; }
        }

        public static bool GetMouseButton(int button)
        {
            return !resetThisFrame && button >= 0 && button < MouseButtons && mouseHeld[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return !resetThisFrame && button >= 0 && button < MouseButtons && mouseDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return !resetThisFrame && button >= 0 && button < MouseButtons && mouseUp[button];
        }

        public static int touchCount
        {
            get { return multiTouchEnabled ? frameTouches.Length : Math.Min(1, frameTouches.Length); }
        }

        public static Touch[] touches
        {
            get
            {
                var result = new Touch[touchCount];
                Array.Copy(frameTouches, result, result.Length);
                return result;
            }
        }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchCount)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return frameTouches[index];
        }

        public static bool GetKey(KeyCode key)
        {
            return !resetThisFrame && keysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return !resetThisFrame && keysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !resetThisFrame && keysUp.Contains(key);
        }

        public static bool GetKey(string name)
        {
            return GetKey(KeyFromName(name));
        }

        public static bool GetKeyDown(string name)
        {
            return GetKeyDown(KeyFromName(name));
        }

        public static bool GetKeyUp(string name)
        {
            return GetKeyUp(KeyFromName(name));
        }

        /// <summary>
        /// Only KeyCode's own names, None and Escape, parse here (any case, with spaces removed),
        /// and a numeric string also parses. Any other name throws. Unity instead maps its own key
        /// names, such as "space", to its full KeyCode set.
        /// </summary>
        static KeyCode KeyFromName(string name)
        {
            KeyCode key;
            if (name == null || !Enum.TryParse(name.Replace(" ", ""), true, out key))
            {
                throw new ArgumentException("Input Key named: " + name + " is unknown");
            }
            return key;
        }

        /// <summary>
        /// An unknown button name reads false here, while Unity throws ArgumentException for a
        /// button not set up in its input settings.
        /// </summary>
        public static bool GetButton(string buttonName)
        {
            return !resetThisFrame && buttonsHeld.Contains(buttonName);
        }

        public static bool GetButtonDown(string buttonName)
        {
            return !resetThisFrame && buttonsDown.Contains(buttonName);
        }

        public static bool GetButtonUp(string buttonName)
        {
            return !resetThisFrame && buttonsUp.Contains(buttonName);
        }

        /// <summary>
        /// Gives the value the host last set, with no smoothing, and 0 for an axis never set. Unity
        /// eases keyboard axes toward their target and throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float v;
            return !resetThisFrame && axisName != null && axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        /// <summary>
        /// Keeps only the sign of the set value, so 0.3 gives 1 and -0.2 gives -1. Unity's raw
        /// value for an analog axis such as a joystick keeps its magnitude.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            float v = GetAxis(axisName);
            return v > 0f ? 1f : v < 0f ? -1f : 0f;
        }

        public static bool anyKey
        {
            get
            {
                if (resetThisFrame)
                {
                    return false;
                }
                return keysHeld.Count > 0 || buttonsHeld.Count > 0 || Array.IndexOf(mouseHeld, true) >= 0;
            }
        }

        public static bool anyKeyDown
        {
            get
            {
                if (resetThisFrame)
                {
                    return false;
                }
                return keysDown.Count > 0 || buttonsDown.Count > 0 || Array.IndexOf(mouseDown, true) >= 0;
            }
        }

        public static void ResetInputAxes()
        {
            resetThisFrame = true;
        }

        // ---- Fed by the host (Host.MoveMouse, MouseDown, SetTouches, KeyDown...)

        internal static void MoveMouse(Vector2 position)
        {
            m_MousePosition = new Vector3(position.x, position.y, 0f);
        }

        internal static void PressMouse(int button, bool pressed)
        {
            if (button < 0 || button >= MouseButtons || mouseHeld[button] == pressed)
            {
                return;
            }
            mouseHeld[button] = pressed;
            if (pressed)
            {
                pendingMouseDown[button] = true;
            }
            else
            {
                pendingMouseUp[button] = true;
            }
        }

        internal static void PressKey(KeyCode key, bool pressed)
        {
            if (pressed ? keysHeld.Add(key) : keysHeld.Remove(key))
            {
                (pressed ? pendingKeysDown : pendingKeysUp).Add(key);
            }
        }

        internal static void PressButton(string name, bool pressed)
        {
            if (pressed ? buttonsHeld.Add(name) : buttonsHeld.Remove(name))
            {
                (pressed ? pendingButtonsDown : pendingButtonsUp).Add(name);
            }
        }

        internal static void SetAxis(string name, float value)
        {
            axes[name] = value;
        }

        internal static void SetTouches(Touch[] touches)
        {
            touchList.Clear();
            if (touches != null)
            {
                touchList.AddRange(touches);
            }
        }

        internal static void BeginFrame()
        {
            resetThisFrame = false;
            for (int b = 0; b < MouseButtons; b++)
            {
                mouseDown[b] = pendingMouseDown[b];
                mouseUp[b] = pendingMouseUp[b];
                pendingMouseDown[b] = false;
                pendingMouseUp[b] = false;
            }
            Promote(pendingKeysDown, keysDown);
            Promote(pendingKeysUp, keysUp);
            Promote(pendingButtonsDown, buttonsDown);
            Promote(pendingButtonsUp, buttonsUp);
            frameTouches = touchList.ToArray();
            if (simulateMouseWithTouches && frameTouches.Length > 0)
            {
                var t = frameTouches[0];
                m_MousePosition = new Vector3(t.position.x, t.position.y, 0f);
                switch (t.phase)
                {
                    case TouchPhase.Began:
                        mouseDown[0] = !mouseHeld[0];
                        mouseHeld[0] = true;
                        break;
                    case TouchPhase.Moved:
                    case TouchPhase.Stationary:
                        mouseHeld[0] = true;
                        break;
                    default:
                        mouseUp[0] = mouseHeld[0];
                        mouseHeld[0] = false;
                        break;
                }
            }
        }

        static void Promote<T>(HashSet<T> pending, HashSet<T> current)
        {
            current.Clear();
            current.UnionWith(pending);
            pending.Clear();
        }

        // Touches age after a frame: Began/Moved become Stationary, Ended/Canceled go away.
        internal static void EndFrame()
        {
            for (int i = touchList.Count - 1; i >= 0; i--)
            {
                var t = touchList[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    touchList.RemoveAt(i);
                }
                else if (t.phase != TouchPhase.Stationary)
                {
                    t.phase = TouchPhase.Stationary;
                    touchList[i] = t;
                }
            }
        }

        internal static void Reset()
        {
            m_MousePosition = Vector3.zero;
            Array.Clear(mouseHeld, 0, MouseButtons);
            Array.Clear(mouseDown, 0, MouseButtons);
            Array.Clear(mouseUp, 0, MouseButtons);
            Array.Clear(pendingMouseDown, 0, MouseButtons);
            Array.Clear(pendingMouseUp, 0, MouseButtons);
            foreach (var set in new[] { keysHeld, keysDown, keysUp, pendingKeysDown, pendingKeysUp })
            {
                set.Clear();
            }
            foreach (var set in new[] { buttonsHeld, buttonsDown, buttonsUp, pendingButtonsDown, pendingButtonsUp })
            {
                set.Clear();
            }
            axes.Clear();
            touchList.Clear();
            frameTouches = new Touch[0];
            resetThisFrame = false;
            multiTouchEnabled = true;
            simulateMouseWithTouches = true;
        }
    }
}

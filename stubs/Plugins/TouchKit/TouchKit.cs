// Replacement for the TouchKit gesture library (prime31, the fork src uses): the TouchKit hub, TKRect and the recognizer base.
using System.Collections.Generic;
using UnityEngine;

// Created on first use on its own GameObject (kept across scenes). Each frame it reads Input's touches, or the
// mouse as one touch when there are none, and hands them to the enabled recognizers in the order they were added.
public class TouchKit : MonoBehaviour
{
    const int MouseFingerId = -1;
    static TouchKit _instance;

    readonly List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();
    readonly Dictionary<int, TKTouch> liveTouches = new Dictionary<int, TKTouch>();
    readonly List<TKTouch> frameTouches = new List<TKTouch>();
    bool mouseTracking;
    bool mouseEndPending;

    public static TouchKit instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("TouchKit");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<TouchKit>();
            }
            return _instance;
        }
    }

    // World units per screen pixel on the main camera's focal plane (orthographic: 2 * size / screen height).
    public Vector2 pixelsToUnityUnitsMultiplier
    {
        get
        {
            var cam = Camera.main;
            if (cam == null || Screen.height <= 0)
            {
                // No camera: world and screen coincide.
                return Vector2.one;
            }
            float height = cam.orthographic
                ? 2f * cam.orthographicSize
                : 2f * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * Mathf.Abs(cam.transform.position.z);
            float perPixel = height / Screen.height;
            return new Vector2(perPixel, perPixel);
        }
    }

    public float ScreenPixelsPerCm
    {
        get { return (Screen.dpi > 0f ? Screen.dpi : 72f) / 2.54f; }
    }

    public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        if (!instance.recognizers.Contains(recognizer))
        {
            instance.recognizers.Add(recognizer);
        }
    }

    public static void removeGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        if (_instance != null && _instance.recognizers.Remove(recognizer))
        {
            recognizer.reset();
        }
    }

    // Turns every added recognizer on or off.
    public static void enabledGestureRecognizers(bool enabled)
    {
        foreach (var r in instance.recognizers)
        {
            r.enabled = enabled;
        }
    }

    void Update()
    {
        ReadTouches();
        foreach (var r in recognizers.ToArray())
        {
            if (!recognizers.Contains(r))
            {
                continue;
            }
            if (r.enabled)
            {
                r.recognizeTouches(frameTouches);
            }
            else if (r.state != TKGestureRecognizerState.Possible)
            {
                r.reset();
            }
        }
        foreach (var t in frameTouches)
        {
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
            {
                liveTouches.Remove(t.fingerId);
            }
        }
    }

    void ReadTouches()
    {
        frameTouches.Clear();
        var seen = new HashSet<int>();
        if (Input.touchCount > 0)
        {
            mouseTracking = mouseEndPending = false;
            foreach (var t in Input.touches)
            {
                seen.Add(t.fingerId);
                Feed(t.fingerId, t.position, t.phase);
            }
        }
        else
        {
            Vector2 pos = Input.mousePosition;
            if (mouseEndPending)
            {
                mouseTracking = mouseEndPending = false;
                seen.Add(MouseFingerId);
                Feed(MouseFingerId, pos, TouchPhase.Ended);
            }
            else if (Input.GetMouseButtonDown(0))
            {
                mouseTracking = true;
                mouseEndPending = !Input.GetMouseButton(0);
                seen.Add(MouseFingerId);
                Feed(MouseFingerId, pos, TouchPhase.Began);
            }
            else if (mouseTracking)
            {
                mouseTracking = Input.GetMouseButton(0);
                seen.Add(MouseFingerId);
                TKTouch last;
                liveTouches.TryGetValue(MouseFingerId, out last);
                var phase = !mouseTracking ? TouchPhase.Ended : last != null && last.position != pos ? TouchPhase.Moved : TouchPhase.Stationary;
                Feed(MouseFingerId, pos, phase);
            }
        }
        // A touch that vanished without ending is cancelled.
        foreach (var t in new List<TKTouch>(liveTouches.Values))
        {
            if (!seen.Contains(t.fingerId))
            {
                t.phase = TouchPhase.Canceled;
                frameTouches.Add(t);
            }
        }
    }

    void Feed(int fingerId, Vector2 position, TouchPhase phase)
    {
        TKTouch t;
        if (phase == TouchPhase.Began || !liveTouches.TryGetValue(fingerId, out t))
        {
            t = new TKTouch { fingerId = fingerId, position = position };
            liveTouches[fingerId] = t;
            if (phase != TouchPhase.Began && phase != TouchPhase.Ended && phase != TouchPhase.Canceled)
            {
                phase = TouchPhase.Began;
            }
        }
        t.position = position;
        t.phase = phase;
        frameTouches.Add(t);
    }
}

// One finger (or the mouse) followed from Began to Ended; the same object all along.
internal sealed class TKTouch
{
    public int fingerId;
    public Vector2 position;
    public TouchPhase phase;
}

// A rectangle in screen points (pixels, origin bottom left).
public struct TKRect
{
    internal readonly float x;
    internal readonly float y;
    internal readonly float width;
    internal readonly float height;

    public TKRect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    public TKRect(float width, float height, Vector2 center) : this(center.x - width * 0.5f, center.y - height * 0.5f, width, height)
    {
    }

    internal bool contains(Vector2 point)
    {
        return point.x >= x && point.x <= x + width && point.y >= y && point.y <= y + height;
    }
}

// The base of the recognizers. Setting state to Recognized or RecognizedAndStillRecognizing raises the
// recognizer's gestureRecognizedEvent; Recognized and FailedOrEnded then drop the touches and go back to Possible.
// A gesture must start inside boundaryFrame when one is set.
public abstract class TKAbstractGestureRecognizer
{
    public bool enabled = true;
    public TKRect? boundaryFrame;

    internal readonly List<TKTouch> trackingTouches = new List<TKTouch>();
    TKGestureRecognizerState _state = TKGestureRecognizerState.Possible;
    readonly List<TKTouch> began = new List<TKTouch>();
    readonly List<TKTouch> moved = new List<TKTouch>();
    readonly List<TKTouch> ended = new List<TKTouch>();

    public TKGestureRecognizerState state
    {
        get
        {
            return _state;
        }
        set
        {
            _state = value;
            if (value == TKGestureRecognizerState.Recognized || value == TKGestureRecognizerState.RecognizedAndStillRecognizing)
            {
                fireRecognizedEvent();
            }
            if (value == TKGestureRecognizerState.Recognized || value == TKGestureRecognizerState.FailedOrEnded)
            {
                reset();
            }
        }
    }

    // The mean position of the touches being followed.
    public Vector2 touchLocation()
    {
        if (trackingTouches.Count == 0)
        {
            return lastLocation;
        }
        var sum = Vector2.zero;
        foreach (var t in trackingTouches)
        {
            sum += t.position;
        }
        lastLocation = sum / trackingTouches.Count;
        return lastLocation;
    }

    Vector2 lastLocation;

    internal void reset()
    {
        if (trackingTouches.Count > 0)
        {
            touchLocation();
        }
        trackingTouches.Clear();
        _state = TKGestureRecognizerState.Possible;
    }

    internal void recognizeTouches(List<TKTouch> touches)
    {
        began.Clear();
        moved.Clear();
        ended.Clear();
        foreach (var t in touches)
        {
            switch (t.phase)
            {
                case TouchPhase.Began:
                    if (!boundaryFrame.HasValue || boundaryFrame.Value.contains(t.position))
                    {
                        began.Add(t);
                    }
                    break;
                case TouchPhase.Moved:
                    if (trackingTouches.Contains(t))
                    {
                        moved.Add(t);
                    }
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    if (trackingTouches.Contains(t))
                    {
                        ended.Add(t);
                    }
                    break;
            }
        }
        if (began.Count > 0)
        {
            touchesBegan(began);
        }
        if (moved.Count > 0 && trackingTouches.Count > 0)
        {
            touchesMoved(moved);
        }
        if (ended.Count > 0 && trackingTouches.Count > 0)
        {
            touchesEnded(ended);
        }
        if (trackingTouches.Count > 0)
        {
            touchesHeld();
        }
    }

    internal float pixelsPerCm
    {
        get { return TouchKit.instance.ScreenPixelsPerCm; }
    }

    internal abstract void touchesBegan(List<TKTouch> touches);

    internal abstract void touchesMoved(List<TKTouch> touches);

    internal abstract void touchesEnded(List<TKTouch> touches);

    // Once per frame while touches are followed (for time-based gestures).
    internal virtual void touchesHeld()
    {
    }

    internal abstract void fireRecognizedEvent();
}

// Replacement for TouchKit's tap, pan, swipe and long-press recognizers (distances in centimetres, times in seconds of Time.time).
using System;
using System.Collections.Generic;
using UnityEngine;

// One finger down and up again within maxDurationForTapConsideration, moving less than maxDeltaMovementForTapConsideration.
public class TKTapRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKTapRecognizer> gestureRecognizedEvent;

    readonly float maxDuration;
    readonly float maxDeltaCm;
    float startTime;
    Vector2 startPoint;

    /// <summary>
    /// This recognizer offers only this constructor, and it has no numberOfTouchesRequired or
    /// numberOfTapsRequired field: it always wants one finger and one tap. TouchKit's own
    /// TKTapRecognizer has both fields, so a tap there can require more fingers or more taps.
    /// </summary>
    public TKTapRecognizer(float maxDurationForTapConsideration, float maxDeltaMovementForTapConsideration)
    {
        maxDuration = maxDurationForTapConsideration;
        maxDeltaCm = maxDeltaMovementForTapConsideration;
    }

    internal override void touchesBegan(List<TKTouch> touches)
    {
        if (state != TKGestureRecognizerState.Possible || touches.Count > 1)
        {
            // A second finger: not a one-finger tap.
            state = TKGestureRecognizerState.FailedOrEnded;
            return;
        }
        trackingTouches.Add(touches[0]);
        startTime = Time.time;
        startPoint = touches[0].position;
        state = TKGestureRecognizerState.Began;
    }

    internal override void touchesMoved(List<TKTouch> touches)
    {
        if ((touches[0].position - startPoint).magnitude / pixelsPerCm > maxDeltaCm)
        {
            state = TKGestureRecognizerState.FailedOrEnded;
        }
    }

    internal override void touchesEnded(List<TKTouch> touches)
    {
        bool tap = Time.time - startTime <= maxDuration && (touches[0].position - startPoint).magnitude / pixelsPerCm <= maxDeltaCm;
        state = tap ? TKGestureRecognizerState.Recognized : TKGestureRecognizerState.FailedOrEnded;
    }

    internal override void fireRecognizedEvent()
    {
        gestureRecognizedEvent?.Invoke(this);
    }
}

// minimumNumberOfTouches fingers (up to two) moving together: recognized once they have moved minPanDistanceCm, then
// gestureRecognizedEvent on every move (deltaTranslation: pixels since the last one) and gestureCompleteEvent when
// fewer than minimumNumberOfTouches fingers stay down.
public class TKPanRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKPanRecognizer> gestureRecognizedEvent;
    public event Action<TKPanRecognizer> gestureCompleteEvent;

    public int minimumNumberOfTouches = 1;
    public Vector2 deltaTranslation;
    public float deltaTranslationCm;

    /// <summary>
    /// This cap is fixed at two here. TouchKit's TKPanRecognizer exposes it as a settable
    /// maximumNumberOfTouches field.
    /// </summary>
    const int MaximumNumberOfTouches = 2;
    readonly float minPanDistanceCm;
    float totalCm;
    Vector2 previousLocation;

    public TKPanRecognizer(float minPanDistanceCm = 0.5f)
    {
        this.minPanDistanceCm = minPanDistanceCm;
    }

    internal override void touchesBegan(List<TKTouch> touches)
    {
        foreach (var t in touches)
        {
            if (trackingTouches.Count < MaximumNumberOfTouches)
            {
                trackingTouches.Add(t);
            }
        }
        if (trackingTouches.Count >= minimumNumberOfTouches)
        {
            previousLocation = touchLocation();
            if (state == TKGestureRecognizerState.Possible)
            {
                totalCm = 0f;
                state = TKGestureRecognizerState.Began;
            }
        }
    }

    internal override void touchesMoved(List<TKTouch> touches)
    {
        if (state != TKGestureRecognizerState.Began && state != TKGestureRecognizerState.RecognizedAndStillRecognizing)
        {
            return;
        }
        var location = touchLocation();
        deltaTranslation = location - previousLocation;
        deltaTranslationCm = deltaTranslation.magnitude / pixelsPerCm;
        previousLocation = location;
        if (state == TKGestureRecognizerState.Began)
        {
            totalCm += deltaTranslationCm;
            if (totalCm < minPanDistanceCm)
            {
                return;
            }
        }
        state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
    }

    internal override void touchesEnded(List<TKTouch> touches)
    {
        foreach (var t in touches)
        {
            trackingTouches.Remove(t);
        }
        if (trackingTouches.Count >= minimumNumberOfTouches)
        {
            previousLocation = touchLocation();
            return;
        }
        if (state == TKGestureRecognizerState.RecognizedAndStillRecognizing)
        {
            gestureCompleteEvent?.Invoke(this);
        }
        state = TKGestureRecognizerState.FailedOrEnded;
    }

    internal override void fireRecognizedEvent()
    {
        gestureRecognizedEvent?.Invoke(this);
    }
}

// One finger travelling at least minimumDistanceCm within timeToSwipe seconds, mainly along an allowed direction.
public class TKSwipeRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKSwipeRecognizer> gestureRecognizedEvent;

    public TKSwipeDirection completedSwipeDirection;
    // Centimetres per second over the whole swipe.
    public float swipeVelocity;

    readonly TKSwipeDirection swipesToDetect;
    readonly float minimumDistanceCm;
    readonly float timeToSwipe;
    float startTime;
    Vector2 startPoint;

    public TKSwipeRecognizer(TKSwipeDirection swipesToDetect, float minimumDistanceCm, float timeToSwipe)
    {
        this.swipesToDetect = swipesToDetect;
        this.minimumDistanceCm = minimumDistanceCm;
        this.timeToSwipe = timeToSwipe;
    }

    internal override void touchesBegan(List<TKTouch> touches)
    {
        if (state != TKGestureRecognizerState.Possible)
        {
            return;
        }
        trackingTouches.Add(touches[0]);
        startTime = Time.time;
        startPoint = touches[0].position;
        state = TKGestureRecognizerState.Began;
    }

    internal override void touchesMoved(List<TKTouch> touches)
    {
        Check(false);
    }

    internal override void touchesEnded(List<TKTouch> touches)
    {
        Check(true);
    }

    void Check(bool ended)
    {
        float elapsed = Time.time - startTime;
        if (elapsed > timeToSwipe)
        {
            state = TKGestureRecognizerState.FailedOrEnded;
            return;
        }
        var delta = (trackingTouches[0].position - startPoint) / pixelsPerCm;
        if (delta.magnitude < minimumDistanceCm)
        {
            if (ended)
            {
                state = TKGestureRecognizerState.FailedOrEnded;
            }
            return;
        }
        var direction = Mathf.Abs(delta.x) >= Mathf.Abs(delta.y)
            ? (delta.x < 0f ? TKSwipeDirection.Left : TKSwipeDirection.Right)
            : (delta.y < 0f ? TKSwipeDirection.Down : TKSwipeDirection.Up);
        if ((swipesToDetect & direction) == 0)
        {
            state = TKGestureRecognizerState.FailedOrEnded;
            return;
        }
        completedSwipeDirection = direction;
        swipeVelocity = delta.magnitude / Mathf.Max(elapsed, 0.001f);
        state = TKGestureRecognizerState.Recognized;
    }

    internal override void fireRecognizedEvent()
    {
        gestureRecognizedEvent?.Invoke(this);
    }
}

// Fingers held still (within allowableMovementCm) for minimumPressDuration: gestureRecognizedEvent once, then
// gestureCompleteEvent when they lift. requiredTouchesCount below 1 takes any number of fingers.
public class TKLongPressRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKLongPressRecognizer> gestureRecognizedEvent;
    public event Action<TKLongPressRecognizer> gestureCompleteEvent;

    readonly float minimumPressDuration;
    readonly float allowableMovementCm;
    readonly int requiredTouchesCount;
    float startTime;
    Vector2 startPoint;

    public TKLongPressRecognizer(float minimumPressDuration, float allowableMovementCm, int requiredTouchesCount)
    {
        this.minimumPressDuration = minimumPressDuration;
        this.allowableMovementCm = allowableMovementCm;
        this.requiredTouchesCount = requiredTouchesCount;
    }

    internal override void touchesBegan(List<TKTouch> touches)
    {
        if (state != TKGestureRecognizerState.Possible && state != TKGestureRecognizerState.Began)
        {
            return;
        }
        trackingTouches.AddRange(touches);
        if (requiredTouchesCount > 0 && trackingTouches.Count > requiredTouchesCount)
        {
            state = TKGestureRecognizerState.FailedOrEnded;
            return;
        }
        startTime = Time.time;
        startPoint = touchLocation();
        state = TKGestureRecognizerState.Began;
    }

    internal override void touchesMoved(List<TKTouch> touches)
    {
        if (state == TKGestureRecognizerState.Began && (touchLocation() - startPoint).magnitude / pixelsPerCm > allowableMovementCm)
        {
            state = TKGestureRecognizerState.FailedOrEnded;
        }
    }

    internal override void touchesHeld()
    {
        bool enoughTouches = requiredTouchesCount <= 0 || trackingTouches.Count == requiredTouchesCount;
        if (state == TKGestureRecognizerState.Began && enoughTouches && Time.time - startTime >= minimumPressDuration)
        {
            state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
        }
    }

    internal override void touchesEnded(List<TKTouch> touches)
    {
        if (state == TKGestureRecognizerState.RecognizedAndStillRecognizing)
        {
            gestureCompleteEvent?.Invoke(this);
        }
        state = TKGestureRecognizerState.FailedOrEnded;
    }

    internal override void fireRecognizedEvent()
    {
        gestureRecognizedEvent?.Invoke(this);
    }
}

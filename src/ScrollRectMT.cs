/*
 * A ScrollRect that accepts several fingers and always scrolls with the most recent finger still
 * down. UpdateActiveTouches keeps finger ids in the order they came down. RefreshTouches keeps a
 * shift so that a change of active finger continues from the last drag position instead of
 * jumping. OnBeginDrag and OnEndDrag count touches in _dragTouchesCounter and pass events on to
 * the base class only for the active finger or the final lift. DisableDrag and EnableDrag end and
 * replay drags for fingers already down, and OnDrag clamps the content's vertical position between
 * two edges computed on the first move.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class ScrollRectMT : ScrollRect
{
    public Action onPreBeginDragEvent;
    /// <summary>
    /// This is the finger whose position set the last shift; -1 means none, so the next refresh
    /// uses a zero shift.
    /// </summary>
    private int _lastTrackedTouchId = -1;
    /// <summary>
    /// Stays true until the first OnBeginDrag; before that, OnDrag calls EnableDrag so touches that
    /// began without a begin event are registered.
    /// </summary>
    private bool _noBeginDragOnStartEvent = true;
    private bool _firstRun = true;

    /// <summary>
    /// While true, begin, drag and end events and Update do nothing.
    /// </summary>
    private bool _noTouchRecognition;
    /// <summary>
    /// Counts begin events not yet matched by end events.
    /// </summary>
    private int _dragTouchesCounter;
    /// <summary>
    /// Holds finger ids in the order they came down; the last entry is the active finger.
    /// </summary>
    private List<int> _touchesIdInOrder;
    private Vector2 _prevDragPos;
    /// <summary>
    /// Offset between the active finger's raw position and the position given to the base class.
    /// </summary>
    private Vector2 _shift;
    private bool _updateShift;
    /// <summary>
    /// True from the first begin of a gesture until the active finger's begin reaches the base, so
    /// other begins in that window skip the restart branch.
    /// </summary>
    private bool _registerFirstTouches;
    private float _topEdge;
    private float _bottomEdge;
    /// <summary>
    /// Gives the most recently added tracked finger, or -1 when none is tracked.
    /// </summary>
    private int _activeTouchId
    {
        get
        {
            if (_touchesIdInOrder != null && _touchesIdInOrder.Count > 0)
            {
                return _touchesIdInOrder[_touchesIdInOrder.Count - 1];
            }
            return -1;
        }
    }
    private PointerEventData _emptyEventData;

    private bool _ignoreUntilReset;
    /// <summary>
    /// Set when the tracked finger lifts with no new finger in the same update; it blocks OnDrag
    /// until the end events settle.
    /// </summary>
    private bool _resetPrevTouch;

    /// <summary>
    /// Both branches end with recognition on and a begin drag replayed for each finger currently
    /// down. When already enabled, it first ends the current drag and clears tracking through
    /// DisableDrag.
    /// </summary>
    public void EnableDrag()
    {
        if (_noTouchRecognition)
        {
            _noTouchRecognition = false;

            if (_emptyEventData == null)
                _emptyEventData = new PointerEventData(EventSystem.current);

            List<Touch> activeTouches = this.UpdateActiveTouches();

            if (activeTouches.Count > 0)
                foreach (Touch touch in activeTouches)
                {
                    _emptyEventData.pointerId = touch.fingerId;
                    _emptyEventData.position = touch.position;
                    OnBeginDrag(_emptyEventData);

                }
        }
        else
        {
            DisableDrag();
            _noTouchRecognition = false;


            if (_emptyEventData == null)
                _emptyEventData = new PointerEventData(EventSystem.current);

            List<Touch> activeTouches = this.UpdateActiveTouches();

            if (activeTouches.Count > 0)
                foreach (Touch touch in activeTouches)
                {
                    _emptyEventData.pointerId = touch.fingerId;
                    _emptyEventData.position = touch.position;
                    OnBeginDrag(_emptyEventData);

                }
        }
    }

    public void DisableDrag()
    {
        if (_emptyEventData == null)
            _emptyEventData = new PointerEventData(EventSystem.current);

        // Setting the counter to 1 lets OnEndDrag drop it to 0 and forward the end to the base
        // ScrollRect. Recognition is switched off only afterwards so that this end is not skipped.
        _dragTouchesCounter = 1;
        OnEndDrag(_emptyEventData);
        _noTouchRecognition = true;

        ResetTouches();
    }


    private void ResetTouches()
    {
        _lastTrackedTouchId = -1;
        _dragTouchesCounter = 0;

        if (_touchesIdInOrder != null)
            _touchesIdInOrder.Clear();
    }



    /// <summary>
    /// Overwrites the position on the caller's own event object and returns that same object.
    /// </summary>
    private PointerEventData UpdateEventData(PointerEventData eventData, Vector2 newPosition)
    {
        PointerEventData temp = eventData;
        temp.position = newPosition;
        return temp;
    }

    /// <summary>
    /// Keeps only touches that are Began, Moved or Stationary, drops lifted ids and appends new
    /// ones. For example, tracked [3,5] with finger 5 lifting and 7 landing becomes [3,7], making 7
    /// active and flagging a shift update.
    /// </summary>
    private List<Touch> UpdateActiveTouches()
    {
        if (_touchesIdInOrder == null)
            _touchesIdInOrder = new List<int>();

        List<Touch> validTouches = new List<Touch>();
        int i;
        Touch nextTouch;

        for (i = 0; i < Input.touchCount; i++)
        {
            nextTouch = Input.GetTouch(i);
            if (nextTouch.phase == TouchPhase.Began || nextTouch.phase == TouchPhase.Moved || nextTouch.phase == TouchPhase.Stationary)
            {
                validTouches.Add(nextTouch);
            }
        }

        if (validTouches.Count == 0)
        {
            _touchesIdInOrder.Clear();
            return validTouches;
        }

        bool needResetAfterRemoved = false;
        List<int> trackedTouchesIdCopy = new List<int>(_touchesIdInOrder);


        foreach (int trackedTouchId in trackedTouchesIdCopy)
        {
            bool needRemove = true;

            foreach (Touch touch in validTouches)
            {
                if (touch.fingerId == trackedTouchId)
                {
                    needRemove = false;
                    break;
                }
            }

            if (needRemove)
            {
                // Losing the tracked finger with no replacement schedules a reset.
                if (trackedTouchId == _lastTrackedTouchId)
                {
                    _ignoreUntilReset = true;
                    needResetAfterRemoved = true;
                }
                _updateShift = true;
                _touchesIdInOrder.Remove(trackedTouchId);
            }
        }

        foreach (Touch touch in validTouches)
        {

            if (!_touchesIdInOrder.Contains(touch.fingerId))
            {
                _touchesIdInOrder.Add(touch.fingerId);
                _ignoreUntilReset = false;
                _updateShift = true;
                // A new finger becomes active, so it cancels the reset pending from a lift in the
                // same update.
                needResetAfterRemoved = false;
            }
        }

        if (needResetAfterRemoved)
            _resetPrevTouch = true;

        return validTouches;
    }

    /// <summary>
    /// When the active finger changes, the shift becomes that finger's position minus the previous
    /// drag position. With a previous position of (100,200) and a new finger at (300,250), the
    /// shift is (200,50), so the reported position stays (100,200). If the active id is missing
    /// from the list, a default Touch at position zero is used.
    /// </summary>
    private void RefreshTouches(ref Vector2 recalculatedPosition)
    {
        List<Touch> activeTouches = UpdateActiveTouches();
        Touch lastActiveTouch = new Touch();

        foreach (Touch nextActiveTouch in activeTouches)
        {
            if (nextActiveTouch.fingerId == _activeTouchId)
            {
                lastActiveTouch = nextActiveTouch;
                break;
            }
        }

        if (_updateShift)
        {
            // With no finger tracked yet, the raw touch position is used without shift.
            if (_lastTrackedTouchId == -1)
            {
                _shift = Vector2.zero;
            }
            else
            {
                _shift = lastActiveTouch.position - _prevDragPos;
            }

            _lastTrackedTouchId = lastActiveTouch.fingerId;
            _updateShift = false;
        }

        recalculatedPosition = lastActiveTouch.position - _shift;

        _prevDragPos = recalculatedPosition;
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (_noTouchRecognition)
            return;

        if (onPreBeginDragEvent != null)
            onPreBeginDragEvent();

        _noBeginDragOnStartEvent = false;

        // Outside first-touch registration, a begin while a drag is counted restarts the gesture
        // through DisableDrag and EnableDrag. If a reset is pending, the increment is undone and
        // the begin is handled as a normal one instead.
        if (!_registerFirstTouches)
        {
            if (_dragTouchesCounter > 0)
            {
                _emptyEventData = eventData;
                _dragTouchesCounter++;
                if (!_resetPrevTouch)
                {
                    DisableDrag();
                    EnableDrag();
                    return;
                }
                else
                {
                    _resetPrevTouch = false;
                    _dragTouchesCounter--;
                }
            }
        }


        _emptyEventData = eventData;

        if (_dragTouchesCounter == 0)
            _registerFirstTouches = true;


        _dragTouchesCounter++;

        Vector2 newPosition = eventData.position;
        RefreshTouches(ref newPosition);

        // Only the active finger's begin reaches the base class; begins for other fingers are only
        // counted.
        if (eventData.pointerId != _activeTouchId)
            return;

        _registerFirstTouches = false;
        base.OnBeginDrag(UpdateEventData(eventData, newPosition));
    }

    public override void OnDrag(PointerEventData eventData)
    {

        // Drags are dropped while a reset is pending, so the base never sees a position from a
        // lifted finger.
        if (_noTouchRecognition || _resetPrevTouch)
            return;

        if (_noBeginDragOnStartEvent)
        {
            EnableDrag();
        }

        bool isMoved = false;

        Vector2 newPosition = eventData.position;
        RefreshTouches(ref newPosition);

        _emptyEventData = eventData;

        if (eventData.pointerId == _activeTouchId)
        {
            isMoved = true;
            base.OnDrag(UpdateEventData(eventData, newPosition));
        }

        if (isMoved)
        {
            // The edges are computed once from the main camera's orthographic size h divided by
            // the canvas y scale. Top is the content height minus 1.5h and bottom is -0.5h, so
            // size 5, scale 0.01 and height 3000 give 2250 and -250. Later size changes are not
            // picked up.
            if (_firstRun)
            {
                _firstRun = false;
                Canvas canvas = FindObjectOfType<Canvas>();
                _topEdge = content.sizeDelta.y - 2f * Camera.main.orthographicSize / canvas.transform.localScale.y + 0.5f * Camera.main.orthographicSize / canvas.transform.localScale.y;
                _bottomEdge = -0.5f * Camera.main.orthographicSize / canvas.transform.localScale.y;
            }

            // Clamps only the y position, after the base has applied this drag step.
            if (content.anchoredPosition.y < _bottomEdge)
            {
                Vector2 clampedPos = content.anchoredPosition;
                clampedPos.y = _bottomEdge;
                content.anchoredPosition = clampedPos;
            }
            else if (content.anchoredPosition.y > _topEdge)
            {
                Vector2 clampedPos = content.anchoredPosition;
                clampedPos.y = _topEdge;
                content.anchoredPosition = clampedPos;
            }
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (_noTouchRecognition)
            return;

        _emptyEventData = eventData;
        _dragTouchesCounter--;

        Vector2 newPosition = eventData.position;
        RefreshTouches(ref newPosition);

        // With no reset pending, the end is forwarded only when the last counted touch lifts. With
        // a reset pending, every end is forwarded, and the flag clears once the count reaches
        // zero.
        if (!_resetPrevTouch)
        {
            if (_dragTouchesCounter > 0)
                return;
        }
        else
        {
            if (_dragTouchesCounter == 0)
                _resetPrevTouch = false;
        }

        base.OnEndDrag(UpdateEventData(eventData, newPosition));
    }

    void Update()
    {
        if (_noTouchRecognition)
            return;

        // While a drag is counted, the touch list is refreshed every frame so that lifted fingers
        // are noticed between events.
        if (_dragTouchesCounter > 0)
            UpdateActiveTouches();
    }


}

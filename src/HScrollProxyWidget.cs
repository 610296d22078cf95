/*
 * Scrolls this object's transform horizontally in steps of one full item width (item width plus
 * the spacing for the current aspect), driven by TouchKit gestures and by the public MoveItems
 * call. Start reads the settings, gathers colliders from the configured objects, picks an easing
 * function and registers tap, swipe, pan and an optional long-press recognizer. A pan drags the
 * strip directly; when it ends, a recent swipe's velocity or a push past a threshold decides how
 * many items to advance, and a coroutine built on _AsyncMove eases the position to a multiple of
 * the item width. Taps and long presses raycast left, right and center colliders to step, scroll
 * continuously or report the tapped item through Messenger events. The flags _tapLock,
 * _itemMoving, _smoothMoving, _moveItems and _longTapMoving, together with lockScroll, keep a
 * gesture from starting a second move while one is running.
 */
using FullInspector;
using FullInspector.Internal;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The local x position is the scroll offset: item n sits at x = n * _itemWFull, so x = 0 is item 0
/// and negative x gives negative item indices.
/// </summary>
[DisallowMultipleComponent]
public class HScrollProxyWidget : MonoBehaviour {

    /// <summary>
    /// Half of pi; _Sine multiplies (1 - t) by it so t in [0,1] covers a quarter sine period.
    /// </summary>
    private const float PI05 = 1.5707964f;

    /// <summary>
    /// Values 3 to 6 are not declared; any value the switch in Start does not handle falls back to
    /// MovingPowInOut.
    /// </summary>
    [Serializable]
    public enum TypeMoving {
        Power = 0,
        PowerInOut = 1,
        Sin = 2,
        CircIn = 7,
        CircOut = 8,
        CircInOut = 9,
        SineIn = 10,
        SineOut = 11,
        SineInOut = 12,
        BackIn = 13,
        BackOut = 14,
        BackInOut = 15
    }

    [Serializable]
    public class MovingData : BaseObject {
        /// <summary>
        /// Read only in Start, where it selects the _Fmoving delegate; changing it later has no
        /// effect on that instance.
        /// </summary>
        public TypeMoving type = TypeMoving.CircOut;

        /// <summary>
        /// The pan-end move lasts minTime + stepTime * |items|, clamped to [minTime, maxTime]; taps
        /// and long presses use minTime directly.
        /// </summary>
        public float minTime = 0.4f;
        public float maxTime = 0.8f;
        public float stepTime = 0.1f;

        /// <summary>
        /// Used by _Pow. With power 0.5 the Power law covers half the distance at t = 0.25, because
        /// 0.25^0.5 = 0.5.
        /// </summary>
        [InspectorTooltip("Степень для законов движения: 'Power'"),
         InspectorShowIf("isPower")]
        public float power = 0.5f; // Для законов движения: "Power", "PowerInOut".

        /// <summary>
        /// MovingSin follows amplitude * sin(t * pi), which peaks at t = 0.5 and falls back to 0 at
        /// t = 1, so with amplitude above 1 the curve passes the target before halfway and
        /// _AsyncMove's overshoot branch finishes the move.
        /// </summary>
        [InspectorTooltip("Амплитуда для законов движения: 'Sin'"),
         InspectorShowIf("isSin")]
        public float amplitude = 1f; // Для закона движения: "Sin". В общем случае, amplitude >= 1.

        /// <summary>
        /// With 1.5, _Back(0.5) = 0.25 * (2.5 * 0.5 - 1.5) = -0.0625, so BackIn first moves 6.25%
        /// of the distance backwards.
        /// </summary>
        [InspectorTooltip("Коэффициент для закона движения 'Back'"),
         InspectorShowIf("isBack")]
        public float backCoef = 1.5f; // Для законов движения "BackIn", "BackOut", "BackInOut".

        /// <summary>
        /// These three properties are named in InspectorShowIf above, so each parameter appears in
        /// the inspector only for the easing types that read it.
        /// </summary>
        private bool isPower {
            get {
                return type == TypeMoving.Power || type == TypeMoving.PowerInOut;
            }
        }

        private bool isSin {
            get {
                return type == TypeMoving.Sin;
            }
        }

        private bool isBack {
            get {
                return type == TypeMoving.BackIn || type == TypeMoving.BackOut || type == TypeMoving.BackInOut;
            }
        }
    }

    [Serializable]
    public class TapData : BaseObject {
        /// <summary>
        /// Colliders on these objects are raycast on tap: left gives -1, right gives +1, and a
        /// center hit reports the tapped item instead of moving.
        /// </summary>
        public GameObject[] tapLeft;
        public GameObject[] tapCenter;
        public GameObject[] tapRight;
    }

    [Serializable]
    public class BoundFrameData : BaseObject {
        /// <summary>
        /// World-space bounds per aspect ratio; GetBoundaryFrame turns them into TouchKit screen
        /// rectangles. toPanFrame limits the pan and swipe recognizers, toTapFrame limits tap and
        /// long press.
        /// </summary>
        public Dictionary<MageAppAspectRatio, Bounds> toPanFrame;

        public Dictionary<MageAppAspectRatio, Bounds> toTapFrame;
    }

    [Serializable]
    public class HScrollSettings : BaseObject {

        private const bool usingPlayMaker = false;

        /// <summary>
        /// Gates the mg_uiSPMoveFinished broadcast at the end of AsyncMoveBetweenPoints,
        /// AsyncMoveItem and AsyncLongTapMoveItem.
        /// </summary>
        [InspectorTooltip("Отпралять сообщение, когда движение завершено"), InspectorOrder(0.9f)]
        public bool sendMoveFinishedEvent;

        [InspectorComment(CommentType.None, "Закон перемещения объектов"), InspectorOrder(1), InspectorTooltip("Тип и параметры анимирования перемещения объектов"), InspectorMargin(18)]
        public MovingData moving;

        [InspectorComment(CommentType.None, "Объекты для тапа"), InspectorOrder(2), InspectorTooltip("Объекты для тапа"), InspectorMargin(18)]
        public TapData tapObjects;

        [InspectorOrder(2.5f), InspectorMargin(18),
        InspectorComment(CommentType.None, "Области BoundaryFrame для TouchKit")]
        public BoundFrameData boundFrameData;

        /// <summary>
        /// If this array is empty or holds a single null entry, Start replaces it with every object
        /// tagged TKIgnoreBound; objects without a Collider are skipped.
        /// </summary>
        [InspectorMargin(18),
        InspectorComment(CommentType.Info, "Список объектов, коллайдеры которых создают зоны игнорируемые TouchKit"),
        InspectorTooltip("Список объектов, коллайдеры которых создают зоны игнорируемые TouchKit"),
        InspectorOrder(3f)]
        public GameObject[] tkIgnoreBounds;

        /// <summary>
        /// Serialized backing store for ItemDistanceByAspect, hidden so that only the property is
        /// shown.
        /// </summary>
        [SerializeField, HideInInspector]
        Dictionary<MageAppAspectRatio, float> _itemDistanceByAspect;

        /// <summary>
        /// Value seeded into the AspectOthers entry when the getter finds that key missing.
        /// </summary>
        float _itemDistance;

        [InspectorName("PMUsingMultiplyItemsInEventPaterns")]
        [InspectorTooltip("playMakerUsingMultiplyItemsInEventPaterns"), InspectorShowIf("usingPlayMaker"), InspectorOrder(0.1f)]
        public bool playMakerUsingMyltiplyItemsInEventPaterns = true;

        [InspectorName("PMTapEventPatern")]
        [InspectorTooltip("playMakerTapEventPatern"), InspectorShowIf("usingPlayMaker"), InspectorOrder(0.2f)]
        public string playMakerTapEventPatern = "UI_SP_TAP_ACTIVE_OBJECT_";

        [InspectorName("PMMoveItemsEventPatern")]
        [InspectorTooltip("playMakerMoveItemsEventPatern"), InspectorShowIf("usingPlayMaker"), InspectorOrder(0.3f)]
        public string playMakerMoveItemsEventPatern = "UI_SP_MoveItems_";

        [InspectorName("PMMoveFinishedEvent"), InspectorShowIf("sendMoveFinishedEventPM"), InspectorOrder(0.4f)]
        [InspectorTooltip("playMakerMoveFinishedEvent")]
        public string playMakerMoveFinishedEvent = "UI_SP_MoveFinished";

        /// <summary>
        /// AddRecognizers divides this by TouchKit's pixels per cm and compares the result with the
        /// pan's deltaTranslationCm; above it, a pan with no swipe count still moves one item.
        /// </summary>
        [InspectorComment(CommentType.Info, "Чувствительность PanTouchKit к короткому толканию для перемещения одного элемента"), InspectorMargin(10), InspectorOrder(4f)]
        public float thresholdShortPush = 12f;

        /// <summary>
        /// Multiplies the signed swipe velocity before it is divided by the full item width. For
        /// example, 0.5 * 2800 / 700 rounds to 2 items.
        /// </summary>
        [InspectorComment(CommentType.Info, "Коэф-нт замедления скорости swipe TouchKit"), InspectorMargin(12), InspectorOrder(4.1f)]
        public float scaleSwipeVelocity = 0.5f; // В пределах [0;1]

        /// <summary>
        /// A swipe counts only if the pan ends within this many seconds of the last recognized
        /// swipe.
        /// </summary>
        [InspectorComment(CommentType.None, "Макс. время для swipe который будет обрабатыватся"), InspectorOrder(4.2f)]
        public float timeSwipeReaction = 0.25f;

        /// <summary>
        /// The long-press recognizer is created only when this exceeds 0.35 seconds; otherwise long
        /// taps do nothing.
        /// </summary>
        [InspectorComment(CommentType.Info, "Время через которое срабатывает LongTap (пролистывание при зажатом контроле)"),
            InspectorOrder(4.3f), InspectorMargin(12)]
        public float durationLongTap = 0.5f;

        /// <summary>
        /// Multiplies the per-frame displacement in AsyncMoveLongTapItems.
        /// </summary>
        [InspectorComment(CommentType.None, "Коэф-нт скорости движения при LongTap для TouchKit"), InspectorOrder(4.4f)]
        public float scaleLongTapVelocity = 2f;

        /// <summary>
        /// Added to the aspect's item distance in Start to give _itemWFull, the step between item
        /// positions.
        /// </summary>
        [InspectorComment(CommentType.Warning, "Ширина элемента в ленте scroll"), InspectorOrder(6f), InspectorMargin(12)]
        public float itemWidth = 600f;

        bool sendMoveFinishedEventPM {
            get {
                return false;
            }
        }

        [InspectorMargin(18), InspectorOrder(6.1f), InspectorTooltip("Расстояние между элементами в ленте")]
        [ShowInInspector, InspectorComment(CommentType.Info, "Расстояние между элементами в ленте")]
        public Dictionary<MageAppAspectRatio, float> ItemDistanceByAspect {
            // The getter mutates: it creates the dictionary if needed and adds AspectOthers, so
            // the fallback lookup in Start always finds a key.
            get {
                if(_itemDistanceByAspect == null) {
                    _itemDistanceByAspect = new Dictionary<MageAppAspectRatio, float>();
                }

                if (!_itemDistanceByAspect.ContainsKey(MageAppAspectRatio.AspectOthers)) {
                    _itemDistanceByAspect.Add(MageAppAspectRatio.AspectOthers, _itemDistance);
                }

                return _itemDistanceByAspect;
            }
            set {
                _itemDistanceByAspect = value;
            }
        }
    }

    /// <summary>
    /// Falls back to Camera.main in Start. Its orthographicSize and aspect are used to derive
    /// pixels per world unit, and it casts every touch ray.
    /// </summary>
    [Tooltip("Камера для расчетов позиций")]
    public Camera workCamera = null;

    [Header("Параметры HScroll:")]
    public HScrollSettings settings = null;

    /// <summary>
    /// Assigned in Start; lockScroll dereferences it, so gesture callbacks depend on Start having
    /// run, which holds because the recognizers are registered there.
    /// </summary>
    private AppState _appState = null;
    private MageAppAspectRatio _activeAspect;

    /// <summary>
    /// Easing law chosen in Start from settings.moving.type; _AsyncMove uses it when no other
    /// function is passed. Each law maps (start, move, t) to a position, where t = 0 gives start
    /// and t = 1 gives start + move.
    /// </summary>
    private System.Func<UnityEngine.Vector3, UnityEngine.Vector3, float, UnityEngine.Vector3> _Fmoving = null;

    private float _itemDistance = 0f;
    private float _itemWFull = 0f; //Ширина вместе с расстоянием между элементами

    /// <summary>
    /// These instances are owned here: RemoveRecognizers unregisters and clears them, and OnDestroy
    /// calls it.
    /// </summary>
    private TKTapRecognizer _tapRecognizer = null;
    private TKSwipeRecognizer _swipeRecognizer = null;
    private TKPanRecognizer _panRecognizer = null;
    private TKLongPressRecognizer _longPressRecognizer = null;

    private bool _tapLock = false; //Блокирует все нажатия
    /// <summary>
    /// Set while MoveItems or the final long-tap move runs; it blocks a new MoveItems or long-tap
    /// scroll until the coroutine clears it.
    /// </summary>
    private bool _moveItems = false;
    private bool _itemMoving = false; //Движение организуемое. Условия: _smoothMoving -> !_itemMoving, и !_smoothMoving = _itemMoving
    private bool _smoothMoving = false; //Движение
    private bool _longTapMoving = false; //Движение во время LongTap

    private Vector3 _zeroPosition = Vector3.zero;
    /// <summary>
    /// Scratch vector shared by the pan handlers for reading, editing and writing back
    /// localPosition.
    /// </summary>
    private Vector3 _v_cached;

    /// <summary>
    /// Raycast length for all collider tests; Start adds farClipPlane to it.
    /// </summary>
    private float _colliderDistance = 1000f;

    /// <summary>
    /// Zero-size bounds set in Start; GetBoundaryFrame falls back to it, and a zero size makes the
    /// frame cover the whole screen.
    /// </summary>
    private Bounds _boundScreen;

    private List<Collider> _tkIgnoreBoundsCollider = new List<Collider>();

    /// <summary>
    /// Filled in Start in array order, skipping objects without a Collider, so an index here can
    /// differ from the index in the source array.
    /// </summary>
    private List<Collider> _tapLeftCollider = new List<Collider>();
    private List<Collider> _tapCenterCollider = new List<Collider>();
    private List<Collider> _tapRightCollider = new List<Collider>();

    private Vector3 __touchLocation = Vector3.zero;
    /// <summary>
    /// Returns true when the touch ray hits any ignore-bounds collider; only x and y of the reused
    /// vector are written.
    /// </summary>
    private bool TouchInLockArea(Vector2 touchLocation) {
        __touchLocation.x = touchLocation.x; __touchLocation.y = touchLocation.y;
        RaycastHit rHit;
        Ray clickRay = workCamera.ScreenPointToRay(__touchLocation);

        for (int i = 0; i < _tkIgnoreBoundsCollider.Count; i++) {
            if (_tkIgnoreBoundsCollider[i].Raycast(clickRay, out rHit, _colliderDistance)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Unregisters and nulls each recognizer that exists, so it is safe to call repeatedly and
    /// before any registration.
    /// </summary>
    private void RemoveRecognizers() {
        if (_tapRecognizer != null) {
            TouchKit.removeGestureRecognizer(_tapRecognizer);
            _tapRecognizer = null;
        }

        if (_panRecognizer != null) {
            TouchKit.removeGestureRecognizer(_panRecognizer);
            _panRecognizer = null;
        }

        if (_swipeRecognizer != null) {
            TouchKit.removeGestureRecognizer(_swipeRecognizer);
            _swipeRecognizer = null;
        }

        if (_longPressRecognizer != null) {
            TouchKit.removeGestureRecognizer(_longPressRecognizer);
            _longPressRecognizer = null;
        }
    }

    //Нужно учитывать проект двухмерный и одномерный
    private TKRect GetBoundaryFrame(Dictionary<MageAppAspectRatio, Bounds> bounds, Vector2 multiplyUnits) {
        // Looks up the active aspect, then AspectOthers, and if neither is present uses
        // _boundScreen. For a non-zero size, the rectangle is the bounds' size scaled by
        // multiplyUnits, placed at the screen point of the bounds' center.
        MageAppAspectRatio key = _activeAspect;
        if (!bounds.ContainsKey(key)) {
            key = MageAppAspectRatio.AspectOthers;
        }

        Bounds bound = (bounds.ContainsKey(key) ? bounds[key] : _boundScreen);

        Vector2 _screenPos = workCamera.WorldToScreenPoint(bound.center);

        TKRect boundsScaleRect;
        // A zero-size bound, including the _boundScreen fallback, means no restriction, so the
        // frame spans the full screen.
        if (bound.size != Vector3.zero) {
            Vector3 _ = bound.size;
            boundsScaleRect = new TKRect(_.x * multiplyUnits.x, bound.size.y * multiplyUnits.y, _screenPos);
        }
        else {
            boundsScaleRect = new TKRect(0, 0, Screen.width, Screen.height);
        }

        return boundsScaleRect;
    }

    private void AddRecognizers() {
        // Clears any earlier registration first, so calling this again does not stack duplicate
        // handlers.
        RemoveRecognizers();
        float boudDelta = 1.1f;
        // swipeStartTime and swipeVelocity are locals captured by the handlers below, which makes
        // them shared state between the swipe, tap and pan callbacks.
        float swipeStartTime = Time.time;
        Vector2 _ = TouchKit.instance.pixelsToUnityUnitsMultiplier;
        // TouchKit's pixel-to-unit factor; it converts pan deltas and swipe speed into local x
        // units.
        float velocity = _.x;
        float pixelIsPerCm = TouchKit.instance.ScreenPixelsPerCm;
        float swipeVelocity = 0f;
        // Pixels per world unit for an orthographic camera: the visible height is 2 *
        // orthographicSize. For example, 1080 px / (2 * 5) = 108 px per unit on both axes.
        Vector2 dimension = new Vector2(Screen.width/( 2*workCamera.orthographicSize*workCamera.aspect),
                                        Screen.height/( 2*workCamera.orthographicSize));

        BoundFrameData bFData = settings.boundFrameData;

        float threshold = settings.thresholdShortPush / pixelIsPerCm;
            _tapRecognizer = new TKTapRecognizer(1f, boudDelta);
            TKRect _1 = GetBoundaryFrame(bFData.toTapFrame, dimension);
            _tapRecognizer.boundaryFrame = new TKRect?(_1);
            // A tap discards any stored swipe velocity so a later pan end cannot reuse it.
            _tapRecognizer.gestureRecognizedEvent += delegate(TKTapRecognizer r) {
                swipeVelocity = 0f;
                Vector2 _p = r.touchLocation();
                OnTap(new Vector3(_p.x, _p.y, 0));
            };

            _swipeRecognizer = new TKSwipeRecognizer(TKSwipeDirection.Horizontal, 1f, 1.5f);
            TKRect r3 = GetBoundaryFrame(bFData.toPanFrame, dimension);
            _swipeRecognizer.boundaryFrame = new TKRect?(r3);
            // Only stores a signed velocity and its time; the pan-complete handler turns it into
            // an item count. Left swipes are stored as negative.
            _swipeRecognizer.gestureRecognizedEvent += delegate(TKSwipeRecognizer r) {
                swipeVelocity = 0f;
                if (lockScroll) {
                    return;
                }

                if (r.state == TKGestureRecognizerState.Recognized) {
                    swipeVelocity = velocity * r.swipeVelocity * pixelIsPerCm;
                    swipeStartTime = Time.time;

                    if (r.completedSwipeDirection == TKSwipeDirection.Left) {
                        swipeVelocity = -swipeVelocity;
                    }
                }
            };

            _panRecognizer = new TKPanRecognizer(0.5f);
            TKRect _2 = GetBoundaryFrame(bFData.toPanFrame, dimension);
            _panRecognizer.boundaryFrame = new TKRect?(_2);
            // Dragging cancels an eased move: clearing _smoothMoving makes a running
            // AsyncMoveBetweenPoints stop at its next frame. Moves started with checkSmooth false
            // are not stopped, but they set _tapLock, which makes lockScroll return early here.
            _panRecognizer.gestureRecognizedEvent += delegate(TKPanRecognizer r) {
                if (lockScroll || TouchInLockArea(r.touchLocation()) ) {
                    return;
                }

                _smoothMoving = false;
                //Перекрывает pos.x
                _v_cached = transform.localPosition;
                _v_cached.x += velocity * r.deltaTranslation.x;
                transform.localPosition = _v_cached;
            };
            _panRecognizer.gestureCompleteEvent += delegate(TKPanRecognizer r) {
                // The drag above has already cleared _smoothMoving, so this normally passes unless
                // an item move is running or scrolling is locked.
                if (_itemMoving || _smoothMoving || lockScroll || !gameObject.activeSelf) {
                    swipeVelocity = 0f;
                    return;
                }

                _v_cached = transform.localPosition;

                int countMoveItems = 0;
                float deltaTime = (Time.time - swipeStartTime);
                // Example: velocity 2800 with scale 0.5 and _itemWFull 700 gives round(2) = 2
                // items, if the pan ends within timeSwipeReaction.
                if (deltaTime <= settings.timeSwipeReaction) {
                    countMoveItems = Mathf.RoundToInt(settings.scaleSwipeVelocity * swipeVelocity / _itemWFull);
                }

                swipeVelocity = 0f;

                // Without a usable swipe, a push longer than the threshold moves one item in the
                // drag direction; a shorter one only snaps back to the nearest item.
                if (countMoveItems == 0 && Mathf.Abs(r.deltaTranslationCm) > threshold) {
                    countMoveItems = (r.deltaTranslation.x >= 0f) ? 1 : -1;
                }

                float moveTime = Mathf.Clamp(settings.moving.minTime + settings.moving.stepTime * Mathf.Abs(countMoveItems), settings.moving.minTime, settings.moving.maxTime);

                // Snaps to the nearest item plus the count. For example, x = -1350 with width 700
                // gives item -2; with count -1 the target is -3 * 700 = -2100.
                _v_cached.x = CurrentItemByPos(_v_cached.x) + countMoveItems;
                _v_cached.x *= _itemWFull;

                _smoothMoving = true;
                StartCoroutine(AsyncMoveBetweenPoints(transform.localPosition, _v_cached, moveTime));
            };


            // The long press uses the tap frame. _longTapMoving blocks re-entry while a scroll
            // runs, and the complete event clears it, which also ends the loop in
            // AsyncMoveLongTapItems.
            if (settings.durationLongTap > 0.35f) {
                _longPressRecognizer = new TKLongPressRecognizer(settings.durationLongTap, boudDelta, -1);
                TKRect _3 = GetBoundaryFrame(bFData.toTapFrame, dimension);
                _longPressRecognizer.boundaryFrame = new TKRect?(_3);
                _longPressRecognizer.gestureRecognizedEvent += delegate (TKLongPressRecognizer r) {
                    if (_longTapMoving) {
                        return;
                    }

                    _longTapMoving = true;
                    Vector2 _p = r.touchLocation();
                    OnLongTap(new Vector3(_p.x, _p.y, 0));
                };
                _longPressRecognizer.gestureCompleteEvent += delegate (TKLongPressRecognizer r) {
                    _longTapMoving = false;
                };
            }
            else {
                _longPressRecognizer = null;
            }

        // Nothing is recognized until these calls; the handlers above are attached to the
        // instances before registration.
        TouchKit.addGestureRecognizer(_panRecognizer);
        TouchKit.addGestureRecognizer(_swipeRecognizer);
        TouchKit.addGestureRecognizer(_tapRecognizer);
        if (_longPressRecognizer != null) {
            TouchKit.addGestureRecognizer(_longPressRecognizer);
        }
    }

    //Текущий item находится ближе к центру, поэтому округляем значение
    public int CurrentItemByPos(float x) {
        // Rounds the distance from zero to the nearest item and restores the sign. For example, x
        // = -1000 with width 700 gives round(1.43) = 1, and the result is -1.
        return (int)Mathf.Round(Mathf.Abs(x) / _itemWFull) * (int)Mathf.Sign(x);
    }

    private bool lockScroll {
        get {
            // True while an item move holds _tapLock, while the app state shows a UI or dummy view
            // or requests a scroll break, while any ButtonWidget or ButtonWidgetStd touch counter
            // is above zero, or while the object is inactive.
            return _tapLock || _appState.isShowUIView || _appState.isShowDummyView || _appState.breakScroll || ButtonWidget.countTouchInProcess > 0
            || ButtonWidgetStd.countTouchInProcess > 0 || !gameObject.activeSelf;
        }
    }

    //Определяет сторону клика для tap
    private int DetectDirMove(Vector3 mousePos) {
        // Left colliders are tested first, so a point inside both a left and a right collider
        // yields -1.
        RaycastHit hit;

        for (int i = 0; i < _tapLeftCollider.Count; i++) {
            if (_tapLeftCollider[i].Raycast(workCamera.ScreenPointToRay(mousePos), out hit, _colliderDistance)) {
                return -1;
            }
        }

        for (int i = 0; i < _tapRightCollider.Count; i++) {
            if (_tapRightCollider[i].Raycast(workCamera.ScreenPointToRay(mousePos), out hit, _colliderDistance)) {
                return 1;
            }
        }

        return 0;
    }

    public void MoveItems(int countItem, float timeInSecond = 0.5f, int moveType = 0) {
        // Ignored while any eased move or item move is running, for a zero count, or when the
        // object is inactive.
        if (_smoothMoving || _moveItems || countItem == 0 || !gameObject.activeSelf) {
            return;
        }

        _tapLock = true;
        _itemMoving = true;

        Vector3 v = transform.localPosition;
        // moveType 0 snaps to the item grid, dropping any partial offset; any other value shifts
        // by whole widths from the current x and keeps the offset.
        if (moveType == 0) {
            v.x = _itemWFull * (CurrentItemByPos(v.x) + countItem);
        }
        else {
            v.x += _itemWFull * countItem;
        }

        _moveItems = true;
        _smoothMoving = true;
        // Reports the item index before the move and the requested count.
        if (Messenger.eventTable.ContainsKey("mg_uiSPTapNavItem")) {
            Messenger.Broadcast("mg_uiSPTapNavItem", CurrentItemByPos(transform.localPosition.x), countItem);
        }
        // AsyncMoveItem runs with checkSmooth false, so a drag cannot cut it short; it clears all
        // four flags when the move ends.
        StartCoroutine(AsyncMoveItem(transform.localPosition, v, timeInSecond));
    }

    private void OnLongTap(Vector3 mousePos) {
        if (_itemMoving || _smoothMoving || !gameObject.activeSelf) {
            return;
        }

        if (lockScroll) {
            return;
        }

        // Only taps on a left or right collider start continuous scrolling; the first scroll time
        // is minTime.
        int dir = DetectDirMove(mousePos);
        if (dir != 0) {
            StartCoroutine(AsyncMoveLongTapItems(dir, settings.moving.minTime));
        }
    }

    private void OnTap(Vector3 mousePos) {
        if (_itemMoving || _smoothMoving || lockScroll || !gameObject.activeSelf) {
            return;
        }

        // A null center array stops the tap here, before left and right colliders are checked.
        if (settings.tapObjects.tapCenter == null){
            return;
        }

        RaycastHit hit;

        for (int i = 0; i < _tapCenterCollider.Count; i++) {
            if (_tapCenterCollider[i].Raycast(workCamera.ScreenPointToRay(mousePos), out hit, _colliderDistance)) {
                if (Messenger.eventTable.ContainsKey("mg_uiSPTapActiveItem")) {
                    // Sends the current item and the index i in _tapCenterCollider, not in
                    // tapCenter.
                    Messenger.Broadcast("mg_uiSPTapActiveItem", CurrentItemByPos(transform.localPosition.x), i);
                }
                return;
            }
        }

        // Steps one item toward the tapped side using MoveItems' snapping mode.
        int dir = DetectDirMove(mousePos);
        if (dir != 0) {
            MoveItems(dir, settings.moving.minTime, 0);
        }
    }

    #region MovingType
    //Возведение в статическую степень
    private float _Pow(float t) {
        // Степени 0, -2, -4, -6,... могут использоваться с ОГРАНИЧЕНИЕМ.
        return Mathf.Pow(t, settings.moving.power);
    }

    /// <summary>
    /// Plain t^power curve. Negative powers blow up near t = 0.
    /// </summary>
    private Vector3 MovingPow(Vector3 start, Vector3 move, float time) {
        return (move * _Pow(time) + start); // Не следует использовать с отрицательными степенями.
    }

    private Vector3 MovingPowInOut(UnityEngine.Vector3 start, UnityEngine.Vector3 move, float time) {
        // Power law on each half: at t = 0.5 both branches give 0.5, and the second half mirrors
        // the first around that point.
        float _2t = 2f * time;
        float t = (((time < 0.5f) ? (0.5f * _Pow(_2t)) // "PowerIn"
                                    : (1f - 0.5f * _Pow(2f * (1f - time)))));

        return (move * t + start);
    }

    //Тригонометрические функции
    private float _Sin(float t) {
        // Rises from 0 to amplitude at t = 0.5 and returns to 0 at t = 1.
        return settings.moving.amplitude * Mathf.Sin(t * Mathf.PI);
    }

    private Vector3 MovingSin(Vector3 start, Vector3 move, float time) {
        return (move * _Sin(time) + start);
    }

    //Откат с ускорением. backCoef - параметр ускорения.
    private float _Back(float t) {
        float backCoef = settings.moving.backCoef; // Параметр.
        // t^2 * ((c + 1) * t - c): it is 0 at t = 0 and 1 at t = 1, dipping below 0 in between,
        // which makes the move start backwards.
        return ((t * t) * ((backCoef + 1f) * t - backCoef));
    }

    private Vector3 MovingBackIn(Vector3 start, Vector3 move, float time) {
        return (move * _Back(time) + start); // На выходе "_Back" может быть отрицательным.
    }

    private Vector3 MovingBackOut(Vector3 start, Vector3 move, float time) {
        // Mirrors BackIn in time, so it overshoots past the target near the end, which _AsyncMove
        // cuts off with its overshoot branch.
        return (move * (1f - _Back(1f - time)) + start);
    }

    private Vector3 MovingBackInOut(UnityEngine.Vector3 start, UnityEngine.Vector3 move, float time) {
        // Half-duration BackIn followed by a mirrored BackOut; the two halves meet at 0.5.
        float _2t = 2f * time;
        float t = (((time < 0.5f) ? (0.5f * _Back(_2t)) // "BackIn"
                                    : (1f - 0.5f * _Back(2f * (1f - time)))));
        return (move * t + start);
    }

    private float _Circ(float t) {
        // Equals 1 - sqrt(1 - t^2): slow at t = 0 and steep near t = 1.
        return (1f - Mathf.Sin(Mathf.Acos(t)));
    }

    private Vector3 MovingCircIn(UnityEngine.Vector3 start, UnityEngine.Vector3 move, float time) {
        return (move * _Circ(time) + start);
    }

    private Vector3 MovingCircOut(UnityEngine.Vector3 start, UnityEngine.Vector3 move, float time) {
        return (move * (1f - _Circ(1f - time)) + start);
    }

    private Vector3 MovingCircInOut(UnityEngine.Vector3 start, UnityEngine.Vector3 move, float time) {
        // Same two-half layout as the other InOut laws, using _Circ.
        float _2t = 2f * time;
        float t = (((time < 0.5f) ? (0.5f * _Circ(_2t)) // "CircIn"
                                    : (1f - 0.5f * _Circ(2f * (1f - time)))));
        return (move * t + start);
    }

    private float _Sine(float t) {
        // Equals 1 - cos(t * pi/2), giving 0 at t = 0 and 1 at t = 1.
        return (1f - Mathf.Sin((1f - t) * PI05));
    }

    private Vector3 MovingSineIn(UnityEngine.Vector3 start, UnityEngine.Vector3 move, float time) {
        return (move * _Sine(time) + start);
    }

    private Vector3 MovingSineOut(UnityEngine.Vector3 start, UnityEngine.Vector3 move, float time) {
        return (move * (1f - _Sine(1f - time)) + start);
    }

    private Vector3 MovingSineInOut(UnityEngine.Vector3 start, UnityEngine.Vector3 move, float time) {
        float _2t = 2f * time;
        float t = (((time < 0.5f) ? (0.5f * _Sine(_2t)) // "SineIn"
                                    : (1f - 0.5f * _Sine(2f * (1f - time)))));
        return (move * t + start);
    }

    private Vector3 MovingForLongTap(UnityEngine.Vector3 start, UnityEngine.Vector3 move, float time) {
        // Linear progress.
        return (move * time + start);
    }

    private Vector3 MovingForLongTapEnd(UnityEngine.Vector3 start, UnityEngine.Vector3 move, float time) {
        // Quadratic ease-out: at t = 0.5 it has covered 0.75 of the move.
        return (move * ((1f - Mathf.Pow(1 - time, 2))) + start);
    }
    #endregion

    //Обновляем позицию объетка
    private void UpdateScrollBox(Vector3 newPosition) {
        // The single place where eased moves write the position.
        transform.localPosition = newPosition;
    }

    private IEnumerator _AsyncMove(Vector3 start, Vector3 end, float time, bool checkSmooth = true, System.Func<UnityEngine.Vector3, UnityEngine.Vector3, float, UnityEngine.Vector3> Fmoving = null) {
        // Jumps to start first, so any drag offset since the caller read the position is
        // discarded.
        UpdateScrollBox(start);

        if(Fmoving == null) {
            Fmoving = _Fmoving;
        }

        float t = 0f;
        Vector3 move = end - start; //move -> end
        // t advances by frame time / duration, so it reaches 1 after about `time` seconds of
        // smoothed frame time.
        float f = 1 / time;

        // The direction picks which overshoot test applies; a zero move is handled by the
        // right-moving branch.
        bool left = ((end.x - start.x) < 0);

        if (left) {
            while (t < 1f) {
                // With checkSmooth, clearing _smoothMoving (for example by a pan) stops the move
                // where it is and skips the final snap to end.
                if (checkSmooth && (!_smoothMoving))
                    yield break;

                t += Time.smoothDeltaTime * f;

                Vector3 v = Fmoving(start, move, t);
                // When the next eased point would pass end, it is not applied. Instead the
                // remaining gap is closed in two frames of half the gap each: from -650 toward
                // -700, the position goes to -675, then to -700.
                if(v.x < end.x) {
                    Vector3 deltaJump = 0.5f * (end - transform.localPosition);
                    for (int attemps = 0; attemps < 2; attemps++) {
                        UpdateScrollBox(transform.localPosition + deltaJump);

                        yield return null;

                        if (checkSmooth && (!_smoothMoving))
                            yield break;
                    }

                    break;
                }

                UpdateScrollBox(v);

                yield return null;
            }
        }
        else {
            while (t < 1f) {
                if (checkSmooth && (!_smoothMoving))
                    yield break;

                t += Time.smoothDeltaTime * f;

                Vector3 v = Fmoving(start, move, t);
                if (v.x > end.x) {
                    Vector3 deltaJump = 0.5f * (end - transform.localPosition);
                    for (int attemps = 0; attemps < 2; attemps++) {
                        UpdateScrollBox(transform.localPosition + deltaJump);

                        yield return null;

                        if (checkSmooth && (!_smoothMoving))
                            yield break;
                    }

                    break;
                }

                UpdateScrollBox(v);

                yield return null;
            }
        }

        // Guarantees the exact end position after t reaches 1 or after the overshoot steps.
        UpdateScrollBox(end);
    }

    private IEnumerator AsyncMoveBetweenPoints(Vector3 start, Vector3 end, float time) {
        // A drag before the first frame has already cancelled the move.
        if (!_smoothMoving) {
            yield break;
        }

        IEnumerator asyncMove = _AsyncMove(start, end, time);
        while (asyncMove.MoveNext()) {
            yield return asyncMove.Current;
        }

        // Runs after an interrupted move as well, so the finished event is also sent when a drag
        // cuts the move short.
        _smoothMoving = false;
        if (settings.sendMoveFinishedEvent && Messenger.eventTable.ContainsKey("mg_uiSPMoveFinished")) {
            Messenger.Broadcast("mg_uiSPMoveFinished");
        }
    }

    private IEnumerator AsyncMoveItem(Vector3 start, Vector3 end, float time) {
        // Clears _moveItems so that a cancelled start does not block later MoveItems calls.
        if (!_smoothMoving) {
            _moveItems = false;
            yield break;
        }

        // Holding _tapLock keeps lockScroll true, so taps and drags are ignored until the move
        // ends.
        _tapLock = true;
        _itemMoving = true;

        IEnumerator asyncMove = _AsyncMove(start, end, time, false);
        while (asyncMove.MoveNext()) {
            yield return asyncMove.Current;
        }

        _tapLock = false;
        _itemMoving = false;
        _moveItems = false;
        _smoothMoving = false;
        if (settings.sendMoveFinishedEvent && Messenger.eventTable.ContainsKey("mg_uiSPMoveFinished")) {
            Messenger.Broadcast("mg_uiSPMoveFinished");
        }
    }

    private IEnumerator AsyncMoveLongTapItems(int countItem, float timeInSecond) {
        // Ignored while another eased or item move runs; timeInSecond is not read, and minTime
        // sets the rate.
        if (_smoothMoving || _moveItems || countItem == 0) {
            yield break;
        }

        Vector3 v = transform.localPosition;

        float time = settings.moving.minTime;
        float velocity = TouchKit.instance.pixelsToUnityUnitsMultiplier.x * settings.scaleLongTapVelocity;
        // Example: factor 1, scale 2, one item of width 700 and time 0.4 give 3500 units per
        // second, which is two items every 0.4 seconds.
        float speed = velocity * ((countItem * _itemWFull) / time);
        float f = 1f / time;
        // Starting above 1 sends the first branch to the else path, so a navigation event fires on
        // the first frame; afterwards one fires each time t wraps past 1.
        float t = 2f; // start position
        do {
            // v is kept locally, so each frame overwrites any other change to the x position.
            if (t < 1f) {
                t += Time.smoothDeltaTime * f;
                v.x = v.x + speed * Time.smoothDeltaTime;
                UpdateScrollBox(v);
            }
            else {
                t = 0f;
                if (Messenger.eventTable.ContainsKey("mg_uiSPLongTapNavItem")) {
                    Messenger.Broadcast("mg_uiSPLongTapNavItem", CurrentItemByPos(transform.localPosition.x), countItem);
                }
            }

            yield return null;
        } while (_longTapMoving);

        // When the press ends, the target is the nearest item plus one more step in the scroll
        // direction.
        v = transform.localPosition;
        v.x = _itemWFull * (CurrentItemByPos(v.x) + countItem);

        _smoothMoving = true;
        _moveItems = true;
        if (Messenger.eventTable.ContainsKey("mg_uiSPLongTapNavItem")) {
            Messenger.Broadcast("mg_uiSPLongTapNavItem", CurrentItemByPos(transform.localPosition.x), countItem);
        }
        // The final settle uses the ease-out law and lasts minTime + stepTime.
        StartCoroutine(AsyncLongTapMoveItem(transform.localPosition, v, time + settings.moving.stepTime, true));
        yield break;
    }

    //lastItem -> _MovingForLongTapEnd
    private IEnumerator AsyncLongTapMoveItem(Vector3 start, Vector3 end, float time, bool lastItem = false) {
        if (!_smoothMoving) {
            _moveItems = false;
            yield break;
        }

        // Linear motion by default; lastItem selects the quadratic ease-out used after a long
        // press.
        System.Func<UnityEngine.Vector3, UnityEngine.Vector3, float, UnityEngine.Vector3> Fmov = MovingForLongTap;
        if (lastItem) {
            Fmov = MovingForLongTapEnd;
        }

        _tapLock = true;
        _itemMoving = true;
        IEnumerator asyncMove = _AsyncMove(start, end, time, false, Fmov);
        while (asyncMove.MoveNext()) {
            yield return asyncMove.Current;
        }
        // Releases every lock together, so MoveItems, taps and drags become available again in the
        // same frame.
        _tapLock = false;
        _itemMoving = false;
        _moveItems = false;
        _smoothMoving = false;
        if (settings.sendMoveFinishedEvent && Messenger.eventTable.ContainsKey("mg_uiSPMoveFinished")) {
            Messenger.Broadcast("mg_uiSPMoveFinished");
        }
    }

    private void Start() {
        // Must run before any gesture callback, because lockScroll and the aspect lookups read
        // _appState.
        _appState = GlobalSingletonBehaviour<AppState>.instance;
        _activeAspect = _appState.aspect;

        if(workCamera == null) {
            workCamera = Camera.main;
        }

        // The ray length exceeds the camera's far plane, so colliders anywhere in view can be hit.
        _colliderDistance += workCamera.farClipPlane;

        if (settings.tkIgnoreBounds == null) {
            settings.tkIgnoreBounds = new GameObject[0];
        }

        // An empty array, or one holding a single null slot as an unfilled inspector array can,
        // falls back to the tag search.
        if(settings.tkIgnoreBounds.Length < 1) {
            settings.tkIgnoreBounds = GameObject.FindGameObjectsWithTag("TKIgnoreBound");
        } else if(settings.tkIgnoreBounds.Length == 1 && settings.tkIgnoreBounds[0] == null) {
            settings.tkIgnoreBounds = GameObject.FindGameObjectsWithTag("TKIgnoreBound");
        }

        Collider col;
        if (settings.tkIgnoreBounds != null) {
            for (int i = 0; i < settings.tkIgnoreBounds.Length; i++) {
                col = settings.tkIgnoreBounds[i].GetComponent<Collider>();
                if (col != null) {
                    _tkIgnoreBoundsCollider.Add(col);
                }
            }
        }

        // A null array is skipped; objects without a Collider are left out, which shifts later
        // indices.
        if (settings.tapObjects.tapLeft != null) {
            for (int i = 0; i < settings.tapObjects.tapLeft.Length; i++) {
                col = settings.tapObjects.tapLeft[i].GetComponent<Collider>();
                if (col != null) {
                    _tapLeftCollider.Add(col);
                }
            }
        }

        if (settings.tapObjects.tapCenter != null) {
            for (int i = 0; i < settings.tapObjects.tapCenter.Length; i++) {
                col = settings.tapObjects.tapCenter[i].GetComponent<Collider>();
                if (col != null) {
                    _tapCenterCollider.Add(col);
                }
            }
        }

        if (settings.tapObjects.tapRight != null) {
            for (int i = 0; i < settings.tapObjects.tapRight.Length; i++) {
                col = settings.tapObjects.tapRight[i].GetComponent<Collider>();
                if (col != null) {
                    _tapRightCollider.Add(col);
                }
            }
        }

        _activeAspect = _appState.aspect;
        MageAppAspectRatio _key = _activeAspect; //key
        if (!settings.ItemDistanceByAspect.ContainsKey(_key)) {
            _key = MageAppAspectRatio.AspectOthers;
        }

        // ItemDistanceByAspect always contains AspectOthers, so this lookup succeeds when the
        // active aspect has no entry.
        _itemDistance = settings.ItemDistanceByAspect[_key];
        // Example: itemWidth 600 with distance 100 gives a step of 700.
        _itemWFull = settings.itemWidth + _itemDistance;

        // Resets the strip to item 0 so that CurrentItemByPos starts from a known grid position.
        transform.localPosition = _zeroPosition;
        switch (settings.moving.type) {
            case TypeMoving.Power:
                _Fmoving = MovingPow;
                break;
            case TypeMoving.PowerInOut:
                _Fmoving = MovingPowInOut;
                break;
            case TypeMoving.Sin:
                _Fmoving = MovingSin;
                break;
            case TypeMoving.CircIn:
                _Fmoving = MovingCircIn;
                break;
            case TypeMoving.CircOut:
                _Fmoving = MovingCircOut;
                break;
            case TypeMoving.CircInOut:
                _Fmoving = MovingCircInOut;
                break;
            case TypeMoving.SineIn:
                _Fmoving = MovingSineIn;
                break;
            case TypeMoving.SineOut:
                _Fmoving = MovingSineOut;
                break;
            case TypeMoving.SineInOut:
                _Fmoving = MovingSineInOut;
                break;
            case TypeMoving.BackIn:
                _Fmoving = MovingBackIn;
                break;
            case TypeMoving.BackOut:
                _Fmoving = MovingBackOut;
                break;
            case TypeMoving.BackInOut:
                _Fmoving = MovingBackInOut;
                break;
            default:
                _Fmoving = MovingPowInOut;
                break;
        }

        // Must be set before AddRecognizers, which uses it as the full-screen fallback frame.
        _boundScreen = new Bounds(Vector3.zero, Vector3.zero);
        AddRecognizers();
    }

    private void OnDestroy() {
        // Unregisters the recognizers so TouchKit does not call handlers that capture this
        // destroyed component.
        RemoveRecognizers();
    }
}

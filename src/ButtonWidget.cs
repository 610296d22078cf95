/*
 * Turns an object with a collider into a button. The OnMouseDownMT, OnMouseExitMT and
 * OnMouseUpAsButtonMT handlers feed Touch, which filters out repeats and then either runs DoTouch
 * at once or starts a wobble. While the wobble plays, LateUpdate drives ReactionEffect every
 * frame. When the wobble ends, DoTouch runs (unless asyncTouch already ran it), the touch is
 * marked complete, and LateUpdate eases the scale back over afterTouchSkipFrames frames. A static
 * counter shared by all instances lets ignoreMultiTouch block a second button. Subclasses hook in
 * through the virtual Do methods.
 */
using FullInspector;
using UnityEngine;
using System;


/// <summary>
/// Базовый класс для создания анимированных иконок
/// с возможностью простой анимированной реакции и регулируемыми часоными задержками
/// </summary>
public class ButtonWidget : BaseBehavior
{
	[Serializable]
	public class ButtonWidgetSettings
	{
        [InspectorOrder(1)]
		public GameObject widget;
        [NonSerialized]
        [HideInInspector]
        public Collider widgetCollider;

        [InspectorOrder(1.1)]
        public bool parentalGate = true;
        [InspectorOrder(1.2)]
        public bool isAudioEffect = true;

        /// <summary>
        /// Also toggles the collider, so a disabled button stops receiving mouse events. Before
        /// Awake fills widgetCollider, only the flag changes, and Awake does not copy the flag onto
        /// the collider.
        /// </summary>
        [ShowInInspector]
        [InspectorOrder(1.4)]
        public bool canExecute
        {
            get
            {
                return _canExecute;
            }
            set
            {
                _canExecute = value;
                if(widgetCollider != null)
                {
                    widgetCollider.enabled = value;
                }
            }
        }

        [InspectorHidePrimary]
        [SerializeField]
        protected bool _canExecute = true;

        [InspectorOrder(1.3)]
        public bool useMouseDown = false;

        [InspectorMargin(8)]
        [InspectorOrder(1.5)]
        [InspectorComment("Wobble effect при нажатии")]
        public bool isTouchEffect = true;
        [InspectorOrder(1.6)]
        [InspectorShowIf("isTouchEffect")]
        public TouchEffectParameters touchEffect = null;

        [InspectorComment(CommentType.None, "Дополнительные параметры синхронизации touch")]
        [InspectorOrder(2)]
        [InspectorMargin(12)]
        public bool showAdvncedMode = false;

        /// <summary>
        /// Frames spent returning to the rest scale after the wobble. Zero snaps back on the next
        /// LateUpdate.
        /// </summary>
        [InspectorOrder(2.1)]
        [InspectorShowIf("showAdvncedMode")]
        public int afterTouchSkipFrames = 0;
        [InspectorOrder(2.2)]
        [InspectorShowIf("showAdvncedMode")]
        public bool ignoreMultiTouch = true;
        /// <summary>
        /// Used only with isTouchEffect. DoTouch then runs asyncFrameRunTouch frames after the tap,
        /// alongside the wobble, instead of when the wobble ends.
        /// </summary>
        [InspectorOrder(2.3)]
        [InspectorShowIf("showAdvncedMode")]
        public bool asyncTouch = false;
        [InspectorOrder(2.35)]
        [InspectorShowIf("showAdvncedMode")]
        public int asyncFrameRunTouch = 2;
    }

    protected const bool usingPlayMaker = false;
    protected const bool isNoAndroid = false;

    [InspectorOrder(10)]
    [InspectorHeader("Настройки поведения Widget")]
    [InspectorMargin(18)]
    [InspectorCategory("Widget")]
	public ButtonWidgetSettings widgetSettings;

	protected bool _isWidgetTouch = false;
    protected int _countFrame = 0;
    protected bool _isWidgetTouchComplete = true;


    /// <summary>
    /// Shared by every ButtonWidget. It goes up when a touch starts and down when the touch
    /// completes or its widget is destroyed mid-touch, and is clamped at zero.
    /// </summary>
    static protected int __countTouchInProcess;
    static public void ResetTouchInProcess()
    {
        __countTouchInProcess = 0;
    }
    static public int countTouchInProcess
    {
        get
        {
            return __countTouchInProcess;
        }
    }

    public bool isWidgetTouch
    {
        get
        {
            return _isWidgetTouch;
        }
    }

    public bool isWidgetTouchComplete
    {
        get
        {
            return _isWidgetTouchComplete;
        }
    }

    /// <summary>
    /// Rest scale that the widget returns to. _deltaScale holds the per-frame step LateUpdate
    /// subtracts on the way back.
    /// </summary>
    private Vector3 _initialScale = Vector3.one;
    private Vector3 _selectedScale = Vector3.one;
    private Vector3 _deltaScale = Vector3.zero;

    /// <summary>
    /// Updating normal widget scale. This method works after Start
    /// </summary>
    public void RefreshWidgetScale()
    {
        // Default parameters let the press, wobble and release paths read touchEffect without null
        // checks.
        if(widgetSettings.touchEffect == null)
        {
            widgetSettings.touchEffect = new TouchEffectParameters();
        }
        // A non-zero touchEffect.initialScale overrides the transform. Vector3.zero means the
        // transform's current scale is used.
        _initialScale = (widgetSettings.touchEffect.initialScale != Vector3.zero) ? 
                        widgetSettings.touchEffect.initialScale : widgetSettings.widget.transform.localScale;

        _selectedScale = _initialScale;
        _deltaScale = Vector3.zero;
    }

    public void UpdateWidgetScale(Vector3 widgetLocalScale)
    {
        widgetSettings.widget.transform.localScale = widgetLocalScale;
        RefreshWidgetScale();
    }

    public void UpdateWidgetScale(Vector3 widgetLocalScale, Vector3 effectInitialScale)
    {
        widgetSettings.widget.transform.localScale = widgetLocalScale;
        // Needs touchEffect to exist, so call this only after Awake has run RefreshWidgetScale.
        widgetSettings.touchEffect.initialScale = effectInitialScale;
        RefreshWidgetScale();
    }

    /// <summary>
    /// Вызывается в конце Awake
    /// </summary>
    protected virtual void DoAwake()
    {
    }

    /// <summary>
    /// Вызывается в конце Start
    /// </summary>
    protected virtual void DoStart()
    {
    }

    /// <summary>
    /// Вызывается при любых вариантах вызова Touch
    /// </summary>
    /// <returns>Если true то дальнейшая работа Touch останавливается</returns>
    protected virtual bool DoBreakTouch()
    {
        return !widgetSettings.canExecute;
    }

    /// <summary>
    /// Вызывается при любых вариантах вызова Touch если DoBreakTouch=false
    /// </summary>
    protected virtual void DoTouch()
    {
    }

    protected virtual void DoDestroy()
    {

    }
    
    protected void Touch()
	{
        // Checks run in this order: another touch in progress (only with ignoreMultiTouch), this
        // widget's own unfinished touch, then the subclass veto. Only a touch that passes all
        // three plays the click and is counted.
        if (widgetSettings.ignoreMultiTouch && __countTouchInProcess > 0)
        {
            return;
        }

        if (_isWidgetTouch && !_isWidgetTouchComplete)
        {
            return;
        }

        if(DoBreakTouch())
        {
            return;
        }
        
        if(widgetSettings.isAudioEffect)
            MgAudioHelper.Click();

        bool isSpringBack = _isWidgetTouch;
        _isWidgetTouch = true;
        _isWidgetTouchComplete = false;

        ++__countTouchInProcess;

        if (widgetSettings.isTouchEffect)
        {
            // The wobble starts from the scale at the moment of the tap, replacing the value
            // RefreshWidgetScale set; a tap during the spring-back starts from the rest scale.
            if (isSpringBack) { widgetSettings.widget.transform.localScale = _initialScale; _countFrame = 0; }
            else _initialScale = widgetSettings.widget.transform.localScale;

            _startTime = Time.time;
            _isReaction = true;
           
            // With asyncTouch, a frame count at or below zero runs DoTouch now and a positive
            // count delays it. Without asyncTouch, DoTouch waits for ReactionEffect to finish.
            if(widgetSettings.asyncTouch)
            {
                if(widgetSettings.asyncFrameRunTouch <= 0)
                {
                    DoTouch();
                }
                else
                {
                    StartCoroutine(MgCoroutineHelper.WaitThenCallback(widgetSettings.asyncFrameRunTouch, () => 
                    {
                        DoTouch();
                    }));
                }
            }
        }
        else
        {
            // Starts and completes in one call, but _isWidgetTouch stays true, so LateUpdate still
            // runs its return-to-rest pass and then clears it.
            DoTouch();

            _isWidgetTouchComplete = true;
            --__countTouchInProcess;

            // The clamp covers ResetTouchInProcess having zeroed the counter while this touch was
            // pending.
            if (__countTouchInProcess < 0)
            {
                __countTouchInProcess = 0;
            }
        }
	}


    private bool _isReaction = false;
    private float _startTime;

    protected void ReactionEffect()
    {
        Vector3 effLocalScale = Vector3.Scale(_initialScale, widgetSettings.touchEffect.extraScale);

        // Elapsed time as a fraction of duration: with duration 0.4 and 0.1 s since the tap, the
        // value is 0.25. WobbleReaction gets this and the target scale by reference, and its
        // result decides whether the wobble continues.
        float funcVal = (Time.time - _startTime) / widgetSettings.touchEffect.duration;

        _isReaction = widgetSettings.touchEffect.WobbleReaction(funcVal, ref effLocalScale);

        if (_isReaction)
        {
            if (widgetSettings.widget)
            {
                widgetSettings.widget.transform.localScale = effLocalScale;
            }
        }
        else
        {
            // Splits the remaining offset into equal steps. For example, scale 1.2 over a rest
            // scale of 1.0 with afterTouchSkipFrames 4 gives 0.05 per frame: four LateUpdates
            // reach 1.0, and the fifth snaps the scale and clears _isWidgetTouch.
            _deltaScale = widgetSettings.widget.transform.localScale - _initialScale;

            if (widgetSettings.afterTouchSkipFrames > 0)
            {
                _deltaScale = (1.0f / widgetSettings.afterTouchSkipFrames) * _deltaScale;
            }

            if (!widgetSettings.asyncTouch)
            {
                DoTouch();
            }

            _isWidgetTouchComplete = true;
            --__countTouchInProcess;

            if (__countTouchInProcess < 0)
            {
                __countTouchInProcess = 0;
            }
        }
    }

    protected override void Awake()
	{
        base.Awake();

        _countFrame = 0;
        _isWidgetTouch = false;
        _isWidgetTouchComplete = true;

        if(widgetSettings == null)
        {
            widgetSettings = new ButtonWidgetSettings();
        }

        if (widgetSettings.widget == null)
        {
            widgetSettings.widget = gameObject;
        }

        // Taken from this GameObject rather than from widget, so canExecute toggles this object's
        // collider.
        widgetSettings.widgetCollider = gameObject.GetComponent<Collider>();

        RefreshWidgetScale();

        DoAwake();
    }


    private void Start()
    {
        // Run again after Awake, so a scale changed by other components in between becomes the
        // rest scale.
        RefreshWidgetScale();
        DoStart();
    }

	
    /// <summary>
    /// Set on press and cleared on exit, so a release fires Touch only after a press whose pointer
    /// never left.
    /// </summary>
    bool _isLeaveMouse = false;

    private void OnMouseDownMT()
	{
        if (!widgetSettings.canExecute)
        {
            return;
        }

        if(widgetSettings.useMouseDown)
        {
            Touch();
        }
        else
        {
            // In release mode, pressing only shows the pressed look (rest scale times
            // selectedScale). The touch fires on release.
            _selectedScale = Vector3.Scale(_initialScale, widgetSettings.touchEffect.selectedScale);
            if (widgetSettings.widget)
            {
                widgetSettings.widget.transform.localScale = _selectedScale;
            }
        }

        _isLeaveMouse = true;
    }


    private void OnMouseExitMT()
    {
        if (!widgetSettings.useMouseDown)
        {
            // Leaving cancels the pressed look, except while the wobble is driving the scale.
            if (!_isReaction)
            {
                if (widgetSettings.widget)
                {
                    widgetSettings.widget.transform.localScale = _initialScale;
                }
            }
        }

        _isLeaveMouse = false;
    }
	
    private void OnMouseUpAsButtonMT()
	{
        if (!widgetSettings.useMouseDown)
        {
            if (_isLeaveMouse)
            {
                if (widgetSettings.widget)
                {
                    // Restores the rest scale before Touch, so the wobble Touch starts measures
                    // from it.
                    widgetSettings.widget.transform.localScale = _initialScale;
                }
                Touch();
            }
        }
	}

    private void LateUpdate()
    {
        // Запускаем всегда после MonoBehaviour Update
        if (_isWidgetTouch && _isWidgetTouchComplete)
        {
            if (_countFrame >= widgetSettings.afterTouchSkipFrames)
            {
                _countFrame = 0;
                _isWidgetTouch = false;

                if (widgetSettings.widget)
                {
                    widgetSettings.widget.transform.localScale = _initialScale;
                }
            }
            else
            {
                widgetSettings.widget.transform.localScale -= _deltaScale;
                _countFrame++;
            }
        }

        // Runs after the easing block, so when a wobble ends here, easing starts on the next
        // frame.
        if (_isReaction)
        {
            ReactionEffect();
        }
    }


    private void OnDestroy()
    {
        // Releasing the shared count keeps a button destroyed mid-wobble from blocking every
        // ignoreMultiTouch button.
        if(!_isWidgetTouchComplete)
        {
            --__countTouchInProcess;
            if (__countTouchInProcess < 0)
            {
                __countTouchInProcess = 0;
            }
        }
        DoDestroy();
    }
}

/*
 * Turns an object with a collider into a button. The MT press, exit and release handlers decide
 * when Touch fires. Touch plays a click and either calls the subclass's DoTouch at once or starts
 * a wobble that LateUpdate drives through ReactionEffect. After the touch, the scale eases back
 * over afterTouchSkipFrames frames. A static counter shared by every button tracks touches still
 * in progress, so one button can block the others. Subclasses hook in through the Do* virtuals
 * rather than Unity's own messages.
 */
using UnityEngine;
using FullInspector;

public class ButtonWidgetStd : MonoBehaviour {

	// --------------------------------------------------
	// static API

	protected static int __countTouchInProcess = 0;
	/// <summary>
	/// The counter is static, so this clears in-progress touches for all buttons at once.
	/// </summary>
	public static void ResetTouchInProcess() { __countTouchInProcess = 0; }
	public static int countTouchInProcess { get { return __countTouchInProcess; } }
	
	// --------------------------------------------------
	// API
	
	//------------------------
	[System.Serializable]
	public class ButtonWidgetSettings : BaseObject
	{
		[InspectorOrder(1f)]
		public GameObject widget;
		
		[InspectorOrder(1.1f)]
		public bool parentalGate = true;
		
		[InspectorOrder(1.2)]
		public bool isAudioEffect = true;
		
		[InspectorOrder(1.3)]
		public bool useMouseDown;
		
		[SerializeField]
		[InspectorHidePrimary]
		protected bool _canExecute = true;
		[InspectorOrder(1.4f)]
		[ShowInInspector]
		public bool canExecute 
		{ 
			get { return _canExecute; }
			// Also enables or disables the collider found in Awake; if this is set before Awake,
			// only the flag changes.
			set 
			{  
				_canExecute = value; 
				if(widgetCollider != null) widgetCollider.enabled = value; 
			} 
		}
		
		[System.NonSerialized]
		[HideInInspector]
		public Collider widgetCollider;
		
		[InspectorOrder(1.5f)]
		[InspectorComment("Wobble effect при нажатии")]
		[InspectorMargin(8)]
		public bool isTouchEffect = true;
		
		[InspectorOrder(1.6)]
		[InspectorShowIf("isTouchEffect")]
		public TouchEffectParameters touchEffect;
		
		[InspectorOrder(2)]
		[InspectorMargin(12)]
		[InspectorComment(CommentType.None, "Дополнительные параметры синхронизации touch")]
		public bool showAdvncedMode;
		
		[InspectorShowIf("showAdvncedMode")]
		[InspectorOrder(2.2f)]
		public bool ignoreMultiTouch = true; 
		
		[InspectorShowIf("showAdvncedMode")]
		[InspectorOrder(2.1f)]
		public int afterTouchSkipFrames;
		
		[InspectorShowIf("showAdvncedMode")]
		[InspectorOrder(2.3f)]
		public bool asyncTouch;
		
		[InspectorShowIf("showAdvncedMode")] 
		[InspectorOrder(2.35)]
		public int asyncFrameRunTouch = 2;
	}
	//---------------
	public ButtonWidgetSettings widgetSettings;
	
	// --------------------------------------------------
	// core
	
	protected bool _isWidgetTouch;
	protected int _countFrame;
	
	protected bool _isWidgetTouchComplete = true;
	public bool isWidgetTouch { get { return _isWidgetTouch; } }
	public bool isWidgetTouchComplete { get { return _isWidgetTouchComplete; } }
	
	// --------
	bool _isReaction;
	float _startTime;
	bool _isLeaveMouse;
	
	Vector3 _initialScale = Vector3.one;
	Vector3 _selectedScale = Vector3.one;
	Vector3 _deltaScale = Vector3.zero;
	//------------------------------------
	public void RefreshWidgetScale() {
		_initialScale = widgetSettings.widget.transform.localScale;
		_selectedScale = _initialScale;
		_deltaScale = Vector3.zero;
	} 
	
	public void UpdateWidgetScale(Vector3 widgetLocalScale) {
		widgetSettings.widget.transform.localScale = widgetLocalScale;
		RefreshWidgetScale();
	}
	
	//------------------------------------
	protected virtual void DoAwake() {}
	
	protected virtual void DoStart() {}

	protected virtual bool DoBreakTouch() { return !widgetSettings.canExecute; }

	protected virtual void DoTouch() {}

	protected virtual void DoDestroy() {}

	protected void Touch() 
	{
		// A touch is refused if this button ignores multi-touch while any button has a touch in
		// progress, or if this button's own previous touch hasn't completed.
		if(widgetSettings.ignoreMultiTouch) { if(__countTouchInProcess > 0) return; }
		if(_isWidgetTouch) { if(!_isWidgetTouchComplete) return; }
		
		if(DoBreakTouch()) return;

		if(widgetSettings.isAudioEffect) MgAudioHelper.Click();
		
		bool isSpringBack = _isWidgetTouch;
		_isWidgetTouch = true;
		_isWidgetTouchComplete = false;
		// Every increment here is matched by one decrement, each clamped at zero: at the end of
		// the wobble, right after DoTouch, or in OnDestroy.
		__countTouchInProcess++;

		if(widgetSettings.isTouchEffect) 
		{
			if(isSpringBack) { widgetSettings.widget.transform.localScale = _initialScale; _countFrame = 0; }
			else _initialScale = widgetSettings.widget.transform.localScale;
			_startTime = Time.time;
			_isReaction = true;
			
			// With asyncTouch, DoTouch runs now or after asyncFrameRunTouch frames while the
			// wobble plays. Without it, DoTouch waits for the wobble to end.
			if(widgetSettings.asyncTouch) 
			{
				if(widgetSettings.asyncFrameRunTouch <= 0) DoTouch();
				else StartCoroutine(MgCoroutineHelper.WaitThenCallback(widgetSettings.asyncFrameRunTouch, () => { DoTouch(); }));
			}
		} 
		else 
		{
			DoTouch();
			_isWidgetTouchComplete = true;
			__countTouchInProcess--;
			if(__countTouchInProcess < 0) __countTouchInProcess = 0;
		}
	}
	
	protected void ReactionEffect()
	{
		Vector3 selectedScale = Vector3.Scale(_initialScale, widgetSettings.touchEffect.extraScale);
		// tick is the elapsed time as a fraction of duration, and WobbleReaction's result decides
		// whether the effect goes on.
		float tick = (Time.time - _startTime) / widgetSettings.touchEffect.duration;
		_isReaction = widgetSettings.touchEffect.WobbleReaction(tick, ref selectedScale);
		
		if(_isReaction) 
		{
			if(widgetSettings.widget) widgetSettings.widget.transform.localScale = selectedScale;
		} 
		else 
		{
			_deltaScale = (widgetSettings.widget.transform.localScale - _initialScale);
			// Splits the leftover scale offset so LateUpdate removes it in equal steps. For
			// example, an offset of 0.2 with 4 skip frames subtracts 0.05 per frame. With 0 frames
			// the full offset is kept, but LateUpdate snaps back at once.
			if(widgetSettings.afterTouchSkipFrames > 0) _deltaScale = (1f / (float)widgetSettings.afterTouchSkipFrames) * _deltaScale;
			
			if(!widgetSettings.asyncTouch) DoTouch();
			
			_isWidgetTouchComplete = true;
			__countTouchInProcess--;
			if(__countTouchInProcess < 0) __countTouchInProcess = 0;
		}
	}
	
	// --------------------------------------------------
	// unity 	
	
	void Awake()
	{
		_countFrame = 0;
		_isWidgetTouch = false;
		_isWidgetTouchComplete = true;
		
		if(widgetSettings.widget == null) widgetSettings.widget = gameObject;
		// The collider is taken from this object even when widget points to another object.
		widgetSettings.widgetCollider = gameObject.GetComponent<Collider>();
		
		_initialScale = widgetSettings.widget.transform.localScale;
		_selectedScale = _initialScale;
		
		DoAwake();
	}
	
	void Start()
	{
		_initialScale = widgetSettings.widget.transform.localScale;
		_selectedScale = _initialScale;
		
		DoStart();
	}
	
	void OnMouseDownMT()
	{
		if(!widgetSettings.canExecute) return;
		if(widgetSettings.useMouseDown) Touch();
		else 
		{ 
			// Without useMouseDown, a press only shows the pressed scale, and the touch waits for
			// release.
			_selectedScale = Vector3.Scale(_initialScale, widgetSettings.touchEffect.selectedScale);
			if(widgetSettings.widget) widgetSettings.widget.transform.localScale = _selectedScale; 
		}
		
		_isLeaveMouse = true;
	}
	
	void OnMouseExitMT()
	{
		if(!widgetSettings.useMouseDown) 
		{ 
			if(!_isReaction && widgetSettings.widget) widgetSettings.widget.transform.localScale = _initialScale; 
		}
		
		// Clearing this cancels the touch if the pointer is released after leaving the button.
		_isLeaveMouse = false;
	}
	
	void OnMouseUpAsButtonMT()
	{
		if(!widgetSettings.useMouseDown) {
			if(_isLeaveMouse) 
			{
				if(widgetSettings.widget) widgetSettings.widget.transform.localScale = _initialScale;
				Touch();
			}
		}
	}
	
	void LateUpdate()
	{
		if(_isWidgetTouch && _isWidgetTouchComplete) 
		{
			// _isWidgetTouch stays true until these frames pass, but Touch can fire again during
			// the spring-back because the touch is already complete.
			if(_countFrame >= widgetSettings.afterTouchSkipFrames) 
			{
				_countFrame = 0;
				_isWidgetTouch = false;
				if(widgetSettings.widget) widgetSettings.widget.transform.localScale = _initialScale;
			} 
			else 
			{
				widgetSettings.widget.transform.localScale -= _deltaScale;
				_countFrame++;
			}
		}
		
		if(_isReaction) ReactionEffect();
	}
	
	void OnDestroy()
	{
		// Returns this button's share of the shared counter if it is destroyed mid-touch, so other
		// buttons aren't left blocked.
		if(!_isWidgetTouchComplete) 
		{
			__countTouchInProcess--;
			if(__countTouchInProcess < 0) __countTouchInProcess = 0;
		}
		
		DoDestroy();
	}
}

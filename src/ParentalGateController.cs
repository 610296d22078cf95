/*
 * Drives input for the parental gate. A two-finger downward pan past a threshold calls
 * DoAction(true), and a tap calls DoAction(false). Awake sets the ParentalGateView flag in
 * AppState, and the recognizers are set up one frame later. OnDestroy clears the flag, removes
 * both recognizers, restores the saved multi-touch setting and turns TouchKit's recognizers back
 * on.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public class ParentalGateController : BaseParentalGateController
{    
    public Camera workCamera;
    public BoxCollider closeBtnBound;

    private bool _isMoving;
    private float _startPosY;
    private int _magnitudeMoving;

    private TKPanRecognizer _recognizer;
    private TKTapRecognizer _recognizerTap;

    void Awake()
    {        
        // The threshold in pixels is Screen.height / 30 clamped to 16..32. A height of 600 gives
        // 20, and a height of 1080 gives 36, which is clamped to 32.
        _magnitudeMoving = Screen.height / 30;
        if (_magnitudeMoving < 16) {
            _magnitudeMoving = 16;
            }
        else if (_magnitudeMoving > 32) {
            _magnitudeMoving = 32;
            }

        GlobalSingletonBehaviour<AppState>.instance.uiViewMode |= MageAppUIViewMode.ParentalGateView;
        if (workCamera == null) { workCamera = Camera.main; }
        if (closeBtnBound == null) { closeBtnBound = GetComponent<BoxCollider>(); }

        StartCoroutine(AsyncInit());
    }

    private bool __multiTouchState;
    IEnumerator AsyncInit() {        
        // Setup waits one frame before changing input state and registering recognizers.
        yield return null;

        // The prior setting is saved for OnDestroy to restore, and multi-touch is forced on
        // because the pan needs two touches.
        __multiTouchState = Input.multiTouchEnabled;
        Input.multiTouchEnabled = true;

        _recognizer = new TKPanRecognizer(0.5f);
        _recognizer.minimumNumberOfTouches = 2;
        _recognizer.gestureRecognizedEvent += r =>
        {
            // The start Y is recorded only once per gesture, since later recognized events return
            // early.
            if (_isMoving) { return; }
            _isMoving = true;
            _startPosY = r.touchLocation().y;
        };
        _recognizer.gestureCompleteEvent += r => {
            if (_isDestroying) { return; }
            
            if (_isMoving) {
                _isMoving = false;
                // Screen Y grows upward, so a positive difference means downward movement. A start
                // at 500 and an end at 460 give 40, which beats a threshold of 32.
                if ( _startPosY - r.touchLocation().y > _magnitudeMoving) {
                    DoAction(true);
                    return;
                }
            }            
            // A gesture below the threshold resets the start position.
            _startPosY = 0;            
        };

        _recognizerTap = new TKTapRecognizer(0.7f, 6f);
        _recognizerTap.boundaryFrame = new TKRect(0, 0, Screen.width, Screen.height);
        _recognizerTap.gestureRecognizedEvent += r => {
            if (_isDestroying) { return; }

            Vector2 tap = r.touchLocation();
            // A tap on the close collider closes the gate whatever the touch count.
            if (closeBtnBound.bounds.IntersectRay(workCamera.ScreenPointToRay(new Vector3(tap.x, tap.y)))) {
                if (r.state == TKGestureRecognizerState.Recognized)
                {
                    DoAction(false);
                }
                return;
            }
            // Any other tap counts only with exactly one finger down, and otherwise the recognizer
            // is failed so that a two-finger swipe is not taken as a tap.
            if (Input.touchCount != 1)
            {
                r.state = TKGestureRecognizerState.FailedOrEnded;
                return;
            }
            if (r.state == TKGestureRecognizerState.Recognized) {                
                DoAction(false);
            }            
        };
        // TouchKit's recognizers are disabled, then these two are added and explicitly enabled.
        TouchKit.enabledGestureRecognizers(false);
        TouchKit.addGestureRecognizer(_recognizer);
        TouchKit.addGestureRecognizer(_recognizerTap);
        _recognizer.enabled = true;
        _recognizerTap.enabled = true;
    }

    void OnDestroy()
    {
        GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~MageAppUIViewMode.ParentalGateView;
        if (_recognizerTap != null)
        {
            TouchKit.removeGestureRecognizer(_recognizerTap);
            _recognizerTap = null;
        }
        if (_recognizer != null) {
            TouchKit.removeGestureRecognizer(_recognizer);
            _recognizer = null;
        }

        // Restores the multi-touch setting saved in AsyncInit.
        Input.multiTouchEnabled = __multiTouchState;
        TouchKit.enabledGestureRecognizers(true);
    }
}

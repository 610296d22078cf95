/*
 * Drives the drawing screen's buttons: each frame it updates the previous and next arrows from the
 * drawing stage state, raycasts a click against 2D colliders under the UICamera, and dispatches
 * the hit object by its DrawingButton type to colour, random colour, eraser, step navigation, home
 * or auto-complete handlers. Marker colour and eraser mode are written to the
 * ContourAnalyzisSettings singleton. In random mode each step advance or scenario trigger picks a
 * new random colour. Start swaps the background music to drawingSound and Home restores the saved
 * clip after loading a scene; Awake subscribes to scenario events that OnDestroy removes.
 */
using Beldero.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DrawingUIController : MonoBehaviourSingleton<DrawingUIController>
{
    public GameObject nextBtn;
    public GameObject prevBtn;
    public GameObject randomBtn;
    public GameObject casGO;
    public AudioClip drawingSound;
    public GameObject home;
    public GameObject eraser;
	/// <summary>
	/// Set by PrevDrawStep and cleared by NextDrawStep; isClickHomeButt is set once Home begins.
	/// </summary>
	internal bool isClickPrevDrawStep;
	internal bool isClickHomeButt;

	private ContourAnalyzisSettings _cas;
    private DrawingButton _senderType;
    private DrawingButton _prevColorButton;
    /// <summary>
    /// Index into forRandomSelect of the last random pick, -1 before any pick.
    /// </summary>
    private int _indexPrevColor = -1;
    public List<GameObject> forRandomSelect = new List<GameObject>();
    private GameObject _randomBut;
    /// <summary>
    /// True after the random button was used, false after a plain colour was chosen.
    /// </summary>
    private bool _goRandom;
    private GameObject _prevBtnOff;
    private GameObject _nextBtnOff;
    /// <summary>
    /// True while the last random pick's button is still selected; SetColor unselects it and clears
    /// this.
    /// </summary>
    private bool _isPrevSetRan = false;
    private Caltavel_SuperCamera superCaltavelScript;
    private RandomNotRepeat rndm;
	private AudioSource _audioFon;
	private AudioClip _mainSound;
	private int _prevNum = -1;
	/// <summary>
	/// Copy of the picked colour button shown inside the random button, and the segment of the
	/// random button raised for that colour.
	/// </summary>
	private GameObject _prevColorCircle;
	private GameObject _prevColorSegment;

	/// <summary>
	/// Does nothing without an off object; otherwise shows either the off object or every transform
	/// under arrow, inactive ones included, and enables the collider only in the on state.
	/// </summary>
	private void SetArrowState(GameObject arrow, GameObject arrow_off, bool state)
    {
        if (arrow_off != null)
        {
            arrow_off.SetActive(!state);

            Component[] cc = arrow.GetComponentsInChildren(typeof(Transform), true);

            foreach (Component c in cc)
            {
                c.gameObject.SetActive(state);
            }
            arrow.GetComponentInParent<BoxCollider2D>().enabled = state;
        }
    }

    /// <summary>
    /// Runs from NextDrawStep and the GuiReactionTriggerNext event; the stage flag is cleared here
    /// so each trigger yields one new random colour, applied after the random button's tap
    /// animation has played.
    /// </summary>
    public void TriggerButton_Next()
    {
        if (_goRandom && ScenarioStages.Stage_Draw.trigger_random_color)
        {
            ScenarioStages.Stage_Draw.trigger_random_color = false;
            if (_randomBut != null)
            {
                float time = _randomBut.GetComponent<DrawingButton>().animAfterTap.length;
                StartCoroutine(MgCoroutineHelper.WaitThenCallback(time, () =>
                {
                    _randomBut.GetComponent<DrawingButton>().SelectBtn();
					MgAudioHelper.Click(1f);
					SetRandomColor();
                }));
            }
        }
    }

    /// <summary>
    /// Selects whichever button DetectObject last stored in _senderType, so that field must be set
    /// before this runs.
    /// </summary>
    private void SetColor(Color senderColor)
    {
        if (_prevColorButton != null)
        {
            _prevColorButton.UnselectBtn();
        }

        _senderType.SelectBtn();
        _cas.MarkerColor = senderColor;

        MonoBehaviourSingleton<GameController>.Instance.SampleAnimation(eraser.GetComponent<Animation>(), "Eraser_act"); 
        eraser.GetComponent<Animation>().Stop();

        _cas.MarkerIsEraser = false;

        _prevColorButton = _senderType;

        if (_indexPrevColor >= 0 && _isPrevSetRan)
        {
            forRandomSelect[_indexPrevColor].GetComponent<DrawingButton>().UnselectBtn();
            _isPrevSetRan = false;
        }
    }

    private void SetRandomColor()
    {
        int value = rndm.Next();
		_prevNum = value;
		SetColor(forRandomSelect[value].GetComponent<DrawingButton>().color);

		if (_prevColorCircle)
			Destroy(_prevColorCircle);

		// The copy cannot execute and has no active collider, so the raycast in GetClickObj2D
		// cannot hit it; it sits at z -3 at 65 percent scale.
		_prevColorCircle = (GameObject)Instantiate(forRandomSelect[value], randomBtn.FindChild("Active").transform);

		_prevColorCircle.GetComponent<DrawingButton>().widgetSettings.canExecute = false;

		_prevColorCircle.GetComponent<BoxCollider2D>().enabled = false;
		_prevColorCircle.transform.localPosition = new Vector3(0, 0, -3);
		_prevColorCircle.transform.localScale = new Vector3(0.65f, 0.65f, 1f);

		// The previous segment returns to z -1 and the one named after the new pick moves to z -5.
		if (_prevColorSegment)
			_prevColorSegment.transform.localPosition = new Vector3(_prevColorSegment.transform.localPosition.x, _prevColorSegment.transform.localPosition.y, -1);

		_prevColorSegment = randomBtn.FindChild("Segments").FindChild(forRandomSelect[value].name);
		_prevColorSegment.transform.localPosition = new Vector3(_prevColorSegment.transform.localPosition.x, _prevColorSegment.transform.localPosition.y, -5);

		forRandomSelect[value].GetComponent<DrawingButton>().SelectBtn();
		_indexPrevColor = value;

		_cas.MarkerIsEraser = false;
        _isPrevSetRan = true;
    }

    private void SetEraser()
    {
        // In random mode _indexPrevColor has already been set by SetRandomColor, so the last
        // random pick is unselected.
        if (_goRandom)
        {
            forRandomSelect[_indexPrevColor].GetComponent<DrawingButton>().UnselectBtn();
        }
        if (_prevColorButton != null)
        {
            _prevColorButton.UnselectBtn();
        }
		
		Beldero.Utils.Anim.PlayWithSound(eraser, "Eraser_act", 1.0f, false, WrapMode.Once, 1.0f, default(float?), true);

        _cas.MarkerIsEraser = true;

    }

    private void NextDrawStep()
    {
        // Blocked while the stage is transitioning or has no next step.
        bool transitionaryState = ScenarioStages.Stage_Draw.IsTransitionaryState;
        bool flag = ScenarioStages.Stage_Draw.NextIsPossible;
        flag = flag && !transitionaryState;
        if (!flag)
            return;

        _cas.ZoneFadeDuration = _cas.ZoneFadeDurationArrow;

        // Re-running the random button case picks a fresh random colour for the next step.
        if (_goRandom)
        { 
            DetectObject(_randomBut);
        }

        ScenarioStages.Stage_Draw.NextSequence();
        TriggerButton_Next();

		isClickPrevDrawStep = false;
    }

    private void PrevDrawStep()
    {
        // Camera fitting is switched off before the possibility check, so even a blocked previous
        // click disables it.
        if (superCaltavelScript && superCaltavelScript.enabled)
        {
            superCaltavelScript.enabled = false;
        }

        bool transitionaryState = ScenarioStages.Stage_Draw.IsTransitionaryState;
        bool flag = ScenarioStages.Stage_Draw.PrevIsPossible;
        flag = flag && !transitionaryState;

        DrawingButton btn_prev = prevBtn.GetComponent<DrawingButton>();
        
        if (!flag)
            return;

        _cas.ZoneFadeDuration = _cas.ZoneFadeDurationArrow;

		ScenarioStages.Stage_Draw.PrevSequence();
        btn_prev.UnselectBtn();

		
		isClickPrevDrawStep = true;
    }

    public void Home()
    {
		if (AnalyticTimeHolderDancing.Instance)
			AnalyticTimeHolderDancing.Instance.DetectGamePoint("stoppoint");
		// After a one-second fade the scene at build index 2 is loaded; LoadScene completes on a
		// later frame, so the music swap in the same callback still runs here.
		Fading.instance.BeginFade(1);
		isClickHomeButt = true;

		StartCoroutine(MgCoroutineHelper.WaitThenCallback(1f, () =>
		{
			Resources.UnloadUnusedAssets();
			SceneManager.LoadScene(2);

			_audioFon.Stop();
			_audioFon.clip = _mainSound;
			_audioFon.Play();
			Caltavel_StartScrn.Instance.InitSound();
		}));

    }

    private void Cheat()
    {
        // Auto-wins every enabled, still-living drawable and removes the fade and accept delays.
        if (casGO != null)
        {
            foreach (ContourDrawable drawable in SceneObjects.Components<ContourDrawable>(true))
            {
                if (!drawable.enabled)
                    continue;

                if (!drawable.IsLiving)
                    continue;

                drawable.AutoWin();
            }
            
            _cas.ZoneFadeDuration = 0;
            _cas.DelayBeforeAccept = 0;
        }
    }

    private void DetectObject( GameObject sender)
    { 
        _senderType = sender.GetComponent<DrawingButton>();

        if (_senderType == null)
            return;

        switch (_senderType.btnType)
        {
            case ButtonType.color:
                // Clicking the colour already active in random mode, with the eraser off, is
                // ignored and keeps random mode on.
                if (_cas.MarkerColor == _senderType.color && _goRandom && !_cas.MarkerIsEraser)
                    return;
                SetColor(_senderType.color);
				_goRandom = false;
				break;
            case ButtonType.random:
                SetRandomColor();
                _goRandom = true;
                _randomBut = _senderType.gameObject;
                break;   
            case ButtonType.eraser:
                SetEraser();
                break;
            case ButtonType.next:
				NextDrawStep();
                break;
            case ButtonType.prev:
                PrevDrawStep();
                break;
            case ButtonType.home:
                // Disables the home collider after 10 seconds, then either shows the rate prompt
                // or goes home straight away.
                StartCoroutine(MgCoroutineHelper.WaitThenCallback(10, HomeOff));
                if (MonoBehaviourSingleton<GameController>.Instance.CheckShowRate())
                {
                    MonoBehaviourSingleton<GameController>.Instance.ShowRate();
                }
                else
                {
                    Home();
                }
                
                break;

            case ButtonType.cheat:
			    Cheat();
				break;
        }
    }

    private void HomeOff()
    {
        home.GetComponent<BoxCollider2D>().enabled = false;
    }

    private Transform GetClickObj2D()
    {
        Camera cam = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
        Vector2 mousePos2D = cam.ScreenToWorldPoint(InputMT.mousePosition);

        // A zero-direction raycast returns the collider lying under the point.
        RaycastHit2D hit = Physics2D.Raycast(mousePos2D, Vector2.zero);
        if (hit.collider != null)
        {
            return hit.transform;
        }
        return null;
    }

    /// <summary>
    /// Simulates a random-button press, turning random mode on when the scenario ends.
    /// </summary>
    private void OnEndScenario()
    {
        DetectObject(randomBtn);
    }

    private void Awake()
    {
        Messenger.AddListener(ScenarioStages.Stage_End.EventName, OnEndScenario);
        ScenarioStages.GuiReactionTriggerNext += TriggerButton_Next;
    }

    private void Start()
    {
        casGO.SetActive(true);
        _cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        _prevBtnOff = prevBtn.FindChild("do_button");
        _nextBtnOff = nextBtn.FindChild("do_button");
        // Registers itself as the singleton instance only when none is set yet.
        if (!MonoBehaviourSingleton<DrawingUIController>.Instance)
        {
            MonoBehaviourSingleton<DrawingUIController>.Instance = this;
        }

        // Keeps the current background clip so Home can restore it.
        _audioFon = GameObject.Find("_fvtAuto_audioFon").GetComponent<AudioSource>();
		_mainSound = _audioFon.clip;

        _audioFon.Stop();
        _audioFon.clip = drawingSound;
        _audioFon.Play();

        superCaltavelScript = Camera.main.GetComponent<Caltavel_SuperCamera>();
        // The range covers every index of forRandomSelect, as used by SetRandomColor.
        rndm = new RandomNotRepeat(0, forRandomSelect.Count-1);
    }


    private void Update()
    {
        // Arrows are refreshed every frame from the stage state, with FindChild run on each call.
        bool transitionaryState = ScenarioStages.Stage_Draw.IsTransitionaryState;
        bool flag = ScenarioStages.Stage_Draw.PrevIsPossible;
        bool flag2 = ScenarioStages.Stage_Draw.NextIsPossible;
        flag = flag && !transitionaryState;
        flag2 = flag2 && !transitionaryState;
        SetArrowState(prevBtn.FindChild("do_redo_button"), _prevBtnOff, flag);
        SetArrowState(nextBtn.FindChild("do_redo_button"), _nextBtnOff, flag2);

        // Clicks are dispatched only on the frame the emulated primary button goes down.
        if (MonoBehaviourSingleton<MouseEmulator>.Instance.GetButtonDown(0))
        {
            Transform clickObj = GetClickObj2D();
            if (clickObj)
            {
                DetectObject(clickObj.gameObject);
            }
        }
    }

    private void OnDestroy()
    {
        // Removes the listener only if the Messenger still has the event key.
        if (Messenger.eventTable.ContainsKey(ScenarioStages.Stage_End.EventName))
        {
            Messenger.RemoveListener(ScenarioStages.Stage_End.EventName, OnEndScenario);
        }

        ScenarioStages.GuiReactionTriggerNext -= TriggerButton_Next;
    }
}

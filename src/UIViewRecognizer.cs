/*
 * Handles the Escape key, trying each case in order. It closes the purchase menu if menuBuy has
 * children. Otherwise it leaves the drawing, choose or dance scene when that scene's parent is
 * active and GameController allows Escape. It does nothing if an Exit(Clone) object exists. If the
 * view mode is not Clean, it closes the matching open view. Otherwise it instantiates exitView
 * into UIContainer or broadcasts Esc_Button_Home. After a close, Escape is ignored until the
 * closed object is gone or one second has passed.
 */
using UnityEngine;

public class UIViewRecognizer : MonoBehaviour
{
    public GameObject exitView;
    public MageAppUIViewMode ExitViewMode;

    public GameObject drawingScene;
    public GameObject danceScene;
    public GameObject chooseScene;

    public GameObject menuBuy;

    private AppState _appState;

    private bool _destroyingView = false;
    private GameObject _obj;
    private OpenUIView _exitView;
    private float _timeClose;

    public string cpUIViewName = "CPUIViewControl";
    public string pgUIViewName = "parentalGateUIView_L(Clone)";

    private void CloseView()
    {
		_destroyingView = false;
		// Cross-promotion and parental gate views are left open, and _destroyingView stays false,
		// so the next Escape is handled again.
		if ((_appState.UIViewMode & MageAppUIViewMode.CrossPromotionView) == MageAppUIViewMode.CrossPromotionView)
		{
			return;
		}
		string name = string.Empty;
		if ((_appState.UIViewMode & MageAppUIViewMode.ParentalGateView) == MageAppUIViewMode.ParentalGateView)
		{
			return;
		}
		foreach (CloseUIView view in FindObjectsOfType<CloseUIView>())
		{
			// Keeps the name from the last match in the returned order, using its UIView object
			// when set and its own object otherwise. A match needs a non-Clean mode whose bits are
			// all set in the app mode.
			if (view.UIViewMode != MageAppUIViewMode.Clean && (_appState.UIViewMode & view.UIViewMode) == view.UIViewMode) name = (view.UIView != null ? view.UIView : view.gameObject).name;
		}
		_obj = string.IsNullOrEmpty(name) ? null : GameObject.Find(name);
		if (_obj != null)
		{
			CloseUIView componentInChildren = _obj.GetComponentInChildren<CloseUIView>();
			if (componentInChildren == null)
			{
				return;
			}
			componentInChildren.Invoke("DoTouch", 0f);
		}
		// The click sound and the one-second lock also start when no view name matched.
		MgAudioHelper.Click(1f, null);
		_destroyingView = true;
		_timeClose = Time.time;
	}

    private void OnBreakCloseUIView(MageAppUIViewMode mode)
    {
    }

    private void Awake()
    {
        Messenger.AddListener<MageAppUIViewMode>("MageAppUIViewEvent.CloseUIView", OnCloseUIView);

        _appState = GlobalSingletonBehaviour<AppState>.instance;
        _exitView = gameObject.GetComponent<OpenUIView>();


    }

    private void Update()
    {
        if (_destroyingView)
		{
			// If the view was closed at 10.0 s and its object survives, Escape is handled again
			// from the first frame after 11.0 s.
			if(_obj == null || Time.time - _timeClose > 1f)
			{
				_destroyingView = false;
				_obj = null;
			}
		}
        else if (Input.GetKeyUp(KeyCode.Escape))
        {
            // An open purchase menu takes priority over any active scene.
            if (menuBuy.transform.childCount > 0)
            {
                BuyMenuCloseUIView.Instance.CloseMenu(false);
            }
            else if (drawingScene.transform.parent.gameObject.activeSelf && GameController.Instance._canEsc)
            {
                // Both scenes' home colliders are disabled before either the rate prompt or the
                // return home.
                drawingScene.GetComponent<DrawingUIController>().home.GetComponent<BoxCollider2D>().enabled = false;
                danceScene.GetComponent<DanceUIController>().home.GetComponent<BoxCollider2D>().enabled = false;
                if (GameController.Instance.CheckShowRate())
                {
                    GameController.Instance.ShowRate();
                }
                else
                {
                    drawingScene.GetComponent<DrawingUIController>().Home();
                }
                return;
            }

            else if (chooseScene.transform.parent.gameObject.activeSelf && GameController.Instance._canEsc)
            {
                chooseScene.GetComponent<ChooseUIController>().BackToGallery();
                return;
            }

            else if (danceScene.transform.parent.gameObject.activeSelf && GameController.Instance._canEsc)
            {
                danceScene.GetComponent<DanceUIController>().home.GetComponent<BoxCollider2D>().enabled = false;
                drawingScene.GetComponent<DrawingUIController>().home.GetComponent<BoxCollider2D>().enabled = false;
                if (GameController.Instance.CheckShowRate())
                {
                    GameController.Instance.ShowRate();
                }
                else
                {
                    danceScene.GetComponent<DanceUIController>().Home();
                }
                return;
            }


            if (GameObject.Find("Exit(Clone)"))
            {
                return;
            }

            if (_appState.UIViewMode != MageAppUIViewMode.Clean)
            {
                // Views close only when no button touch is still in progress.
                if (ButtonWidget.countTouchInProcess <=  0)
                {
                    CloseView();
                }
            }
            else
            {
                GameObject container = GameObject.Find("UIContainer");
                if (container != null && container.activeInHierarchy && GameController.Instance._canEsc)
                {
                    GameObject obj = (GameObject)Instantiate(exitView);
                    // Setting ExitViewMode sends later presses down the close path. OnCloseUIView
                    // clears it and re-enables gallery scrolling.
                    GlobalSingletonBehaviour<AppState>.instance.uiViewMode |= ExitViewMode;

                    obj.transform.parent = container.transform;
                    obj.transform.localPosition = new Vector3(0, 0, 1000f);
                    obj.transform.localScale = Vector3.one;
                    GalleryController.Instance.scrollView.GetComponent<ScrollRectMT>().enabled = false;
                }
                else
                {
                    Messenger.Broadcast("Esc_Button_Home");
                }
            }
        }
    }

    private void OnCloseUIView(MageAppUIViewMode mode)
    {
        if (mode != ExitViewMode)
        {
            return;
        }
        var appState = GlobalSingletonBehaviour<AppState>.instance;
        // Clears only the ExitViewMode bits and leaves the bits of any other open view set.
        appState.uiViewMode = appState.uiViewMode & ~ExitViewMode;
        GalleryController.Instance.scrollView.GetComponent<ScrollRectMT>().enabled = true;
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener<MageAppUIViewMode>("MageAppUIViewEvent.CloseUIView", OnCloseUIView);
        _appState = null;
        _exitView = null;
        _obj = null;
    }
}

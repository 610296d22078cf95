using Beldero.Utils;
using UnityEngine;

// The main-scene controller: remembers the gallery plate the child tapped, opens its drawing or dance
// mode (hiding the start screen), counts the plays for the "rate us" view and holds the touch wall.
// The view comes after the plays the remote settings give (RemoteSettingsController's prefs): FirstRate
// before the first offer (set to 0 once it is made), then ViewRate from drawing or ViewRateNotDraw from dance.
public class GameController : MonoBehaviourSingleton<GameController>
{
    public const string PlaysPref = "GameController.plays";

    public GameObject startScreen;
    public GameObject drawingMode;
    public GameObject danceMode;
    public GameObject rateView;
    public Collider2D cashWall;
    public Vector3 _ancPos;

    public GalleryPlateController _clickedPlate;
    public bool _isShowRate;
    public bool _canEsc = true;

    // A tap on a plate: the plate's character is remembered and the mode its item holds is opened
    // (dance when it has a dance scenario, else drawing). A plate still under its purchase lock stays
    // closed: the tap belongs to the lock's own button (the purchase path).
    public bool OpenPlate(GalleryPlateController plate)
    {
        if (plate.GetComponentInChildren<IAPUILinkedLock>() != null)
        {
            return false;
        }
        var item = plate.GetComponentInChildren<GalleryItemController>(true);
        _clickedPlate = plate;
        plate.CharacterOriginal = item != null ? item.gameObject : plate.gameObject;
        if (item != null && item.actScenario != null && danceMode != null)
        {
            OpenMode(danceMode, item.actScenario);
        }
        else
        {
            OpenMode(drawingMode, item != null ? item.drawScenario : null);
        }
        return true;
    }

    void OpenMode(GameObject mode, GameObject scenario)
    {
        PlayerPrefs.SetInt(PlaysPref, PlayerPrefs.GetInt(PlaysPref, 0) + 1);
        PlayerPrefs.Save();
        if (startScreen != null)
        {
            startScreen.SetActive(false);
        }
        if (mode != null)
        {
            mode.SetActive(true);
        }
        if (AnalyticTimeHolderDancing.Instance)
        {
            AnalyticTimeHolderDancing.Instance.DetectGamePoint(mode == danceMode ? "dance" : "draw");
        }
        if (scenario != null)
        {
            scenario.SetActive(true);
        }
    }

    // The views raise the touch wall when they open; it drops once no view is open.
    void Update()
    {
        if (cashWall != null && cashWall.enabled && AppState.instance.uiViewMode == MageAppUIViewMode.none)
        {
            cashWall.enabled = false;
        }
    }

    public bool CheckShowRate()
    {
        int first = PlayerPrefs.GetInt("FirstRate", 2);
        int after = first != 0 ? first : drawingMode != null && drawingMode.activeSelf ? PlayerPrefs.GetInt("ViewRate", 3) : PlayerPrefs.GetInt("ViewRateNotDraw", 4);
        return rateView != null && !_isShowRate && PlayerPrefs.GetInt(PlaysPref, 0) >= after;
    }

    public void ShowRate()
    {
        _isShowRate = true;
        PlayerPrefs.SetInt(PlaysPref, 0);
        PlayerPrefs.SetInt("FirstRate", 0);
        PlayerPrefs.Save();
        rateView.SetActive(true);
    }

    public void SampleAnimation(Animation anim, string clipName)
    {
        var state = anim[clipName];
        state.time = 0f;
        state.enabled = true;
        anim.Sample();
        state.enabled = false;
    }
}

/*
 * Moves a fixed set of UI elements once at Start for a taller screen layout and publishes the
 * first instance through the static Instance. AnimCloseUIView checks that instance to pick its
 * settings animation. SetPos shifts each element's anchoredPosition by fixed y offsets, scales the
 * plates, shortens their parent and shows BottomNotTouch. Every shift is relative to the current
 * value, so each further SetPos call adds the offsets again.
 */
using UnityEngine;

public class SetPosIphoneX : MonoBehaviour
{
    public GameObject infoMenuBut;
    public GameObject plates;
    public GameObject backBut;
    public GameObject homeDrawBut;
    public GameObject undoBut;
    public GameObject redoBut;
    public GameObject areaL;
    public GameObject areaR;
    public GameObject chMelody;
    public GameObject homeDanceBut;
    public GameObject cheatBut;
    public GameObject BottomNotTouch;
    public GameObject chooseButtons;

    /// <summary>
    /// Holds the first instance to wake; later instances do not replace it while it still exists.
    /// </summary>
    public static SetPosIphoneX Instance;

    private void SetPos()
    {
        // Shown before any element moves, as part of the same layout.
        BottomNotTouch.SetActive(true);

        // Menu
        infoMenuBut.GetComponent<RectTransform>().anchoredPosition = new Vector2(infoMenuBut.GetComponent<RectTransform>().anchoredPosition.x, infoMenuBut.GetComponent<RectTransform>().anchoredPosition.y - 75f);
        // Plates
        plates.GetComponent<RectTransform>().anchoredPosition = new Vector2(plates.GetComponent<RectTransform>().anchoredPosition.x, 0f); 
        // Shrinks the plates to 95% in x and y, leaving z at 1.
        plates.GetComponent<RectTransform>().localScale = new Vector3(0.95f, 0.95f, 1f);
        // Cuts the parent's height by 3.8% of itself, so 1000 becomes 962; the width is kept.
        plates.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(plates.transform.parent.GetComponent<RectTransform>().sizeDelta.x, plates.transform.parent.GetComponent<RectTransform>().sizeDelta.y - plates.transform.parent.GetComponent<RectTransform>().sizeDelta.y / 100f * 3.8f);
        // Back button
        backBut.GetComponent<RectTransform>().anchoredPosition = new Vector2(backBut.GetComponent<RectTransform>().anchoredPosition.x, backBut.GetComponent<RectTransform>().anchoredPosition.y - 75f);
        // chooseButtons
        chooseButtons.GetComponent<RectTransform>().anchoredPosition = new Vector2(chooseButtons.GetComponent<RectTransform>().anchoredPosition.x, chooseButtons.GetComponent<RectTransform>().anchoredPosition.y + 150f);
        
        // HomeDraw
        homeDrawBut.GetComponent<RectTransform>().anchoredPosition = new Vector2(homeDrawBut.GetComponent<RectTransform>().anchoredPosition.x, homeDrawBut.GetComponent<RectTransform>().anchoredPosition.y - 100f);
        // Undo
        undoBut.GetComponent<RectTransform>().anchoredPosition = new Vector2(undoBut.GetComponent<RectTransform>().anchoredPosition.x, undoBut.GetComponent<RectTransform>().anchoredPosition.y - 100f);
        // Redo
        redoBut.GetComponent<RectTransform>().anchoredPosition = new Vector2(redoBut.GetComponent<RectTransform>().anchoredPosition.x, redoBut.GetComponent<RectTransform>().anchoredPosition.y - 100f);
        // Cheat
        cheatBut.GetComponent<RectTransform>().anchoredPosition = new Vector2(cheatBut.GetComponent<RectTransform>().anchoredPosition.x, cheatBut.GetComponent<RectTransform>().anchoredPosition.y - 100f);
        // Area Left
        areaL.GetComponent<RectTransform>().anchoredPosition = new Vector2(areaL.GetComponent<RectTransform>().anchoredPosition.x, areaL.GetComponent<RectTransform>().anchoredPosition.y + 60f);
        // Area Right
        areaR.GetComponent<RectTransform>().anchoredPosition = new Vector2(areaR.GetComponent<RectTransform>().anchoredPosition.x, areaR.GetComponent<RectTransform>().anchoredPosition.y + 60f);
        // Ch_Melody
        chMelody.GetComponent<RectTransform>().anchoredPosition = new Vector2(chMelody.GetComponent<RectTransform>().anchoredPosition.x, chMelody.GetComponent<RectTransform>().anchoredPosition.y + 240f);
        // HomeDance
        homeDanceBut.GetComponent<RectTransform>().anchoredPosition = new Vector2(homeDanceBut.GetComponent<RectTransform>().anchoredPosition.x, homeDanceBut.GetComponent<RectTransform>().anchoredPosition.y - 60f);
    }

    /// <summary>
    /// Raises the given transform by 100 local units each time it is called.
    /// </summary>
    public void SetPosBubbles(Transform bubblesTran)
    {
        bubblesTran.localPosition = new Vector3(bubblesTran.localPosition.x, bubblesTran.localPosition.y + 100f, bubblesTran.localPosition.z);
    }

    private void Awake()
    {
        // UnityEngine.Object's bool conversion treats a destroyed object like null, so a destroyed
        // earlier instance is replaced here.
        if (Instance == false)
        {
            Instance = this;
        }
    }

    // Use this for initialization
    void Start ()
    {
        // Applied once, on this component's first frame.
        SetPos();
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}

/*
 * Shows tutorial hints over the dance screen's radio and buttons until the user touches them.
 * Start places a hand and a touch-effect object under every button and under the radio. After
 * firstShowDelay it starts a loop that repeats the radio hint every delay seconds, and three
 * seconds later a second loop that alternates the hint between buttons 2 and 5. Each loop stops
 * once userTouchRadio or userTouchButton turns true.
 */
using System.Collections;
using FullInspector;
using UnityEngine;

public class DanceHandHelper : MonoBehaviour
{
    [InspectorCategory("Custom")]
    public GameObject handHelper;

    [InspectorCategory("Custom")]
    public GameObject touchHelper;

    [InspectorCategory("Animation")]
    public AnimationClip buttonBounce;

    [InspectorCategory("Animation")]
    public AnimationClip radioBounce;

    [InspectorCategory("Animation")]
    public AnimationClip showHandHelper_L;

    [InspectorCategory("Animation")]
    public AnimationClip showHandHelper_R;

    [InspectorCategory("Animation")]
    public AnimationClip showHandHelper_Radio;

    public static DanceHandHelper Instance;

    [InspectorCategory("Custom")]
    public float firstShowDelay = 4f;

    [InspectorCategory("Custom")]
    public float delay = 5f;

    internal bool userTouchRadio;

    internal bool userTouchButton;

    private Coroutine _radioCoroutine;

    private Coroutine _buttonCoroutine;

    /// <summary>
    /// Index of the button that gets the next hint. It starts at 2, and only 2 and 5 occur because
    /// it toggles after each hint.
    /// </summary>
    private int i = 2;

    /// <summary>
    /// Each instance is parented last under its target, so every button gets its hand and then its
    /// touch object appended after its existing children. The hint coroutines find them by those
    /// positions.
    /// </summary>
    private void InitHands()
    {
        GameObject hand = null;
        GameObject touch = null;
        for (int i = 0; i < DanceUIController.Instance.buttons.Length; i++)
        {
            hand = Object.Instantiate(handHelper);
            hand.transform.parent = DanceUIController.Instance.buttons[i].transform;
            hand.transform.localPosition = new Vector3(48f, -200f, -50f);
            hand.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
            touch = Object.Instantiate(touchHelper);
            touch.transform.parent = DanceUIController.Instance.buttons[i].transform;
            touch.transform.localPosition = new Vector3(0f, 0f, -40f);
        }
        hand = Object.Instantiate(handHelper);
        hand.transform.parent = DanceUIController.Instance.radio.transform;
        hand.transform.localPosition = new Vector3(150f, -170f, -50f);
        hand.transform.localEulerAngles = new Vector3(0f, 0f, 30f);
        hand.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
        touch = Object.Instantiate(touchHelper);
        touch.transform.parent = DanceUIController.Instance.radio.transform;
        touch.transform.localPosition = new Vector3(0f, 0f, -40f);
    }

    private IEnumerator ShowHandTouchRadio()
    {
        GameObject curHandHelper = null;
        GameObject curTouchHelper = null;
        // Child indexes 3 and 4 expect the radio to have three children before InitHands appended
        // the hand and touch objects.
        curHandHelper = DanceUIController.Instance.radio.transform.GetChild(3).gameObject;
        curTouchHelper = DanceUIController.Instance.radio.transform.GetChild(4).gameObject;
        while (!userTouchRadio)
        {
            Beldero.Utils.AnimBasic tmp = Beldero.Utils.Anim.PlayWithSound(curHandHelper, showHandHelper_Radio.name);
            // Halfway through the hand clip, the touch effect and a radio bounce play.
            StartCoroutine(MgCoroutineHelper.WaitThenCallback(tmp.length / 2f, delegate
            {
                Beldero.Utils.Anim.PlayWithSound(curTouchHelper, curTouchHelper.GetComponent<Animation>().clip.name);
                Beldero.Utils.Anim.PlayWithSound(DanceUIController.Instance.radio, radioBounce.name, 0.5f);
            }));
            yield return new WaitForSeconds(delay);
        }
    }

    private IEnumerator ShowHandTouchButton()
    {
        GameObject curHandHelper = null;
        GameObject curTouchHelper = null;
        AnimationClip curShowHand = null;
        while (!userTouchButton)
        {
            curHandHelper = DanceUIController.Instance.buttons[i].transform.GetChild(2).gameObject;
            curTouchHelper = DanceUIController.Instance.buttons[i].transform.GetChild(3).gameObject;
            // Button 2 gets the left-hand clip and button 5 gets the right-hand one.
            curShowHand = ((i != 2) ? showHandHelper_R : showHandHelper_L);
            Beldero.Utils.AnimBasic tmp = Beldero.Utils.Anim.PlayWithSound(curHandHelper, curShowHand.name);
            StartCoroutine(MgCoroutineHelper.WaitThenCallback(tmp.length / 2f, delegate
            {
                Beldero.Utils.Anim.PlayWithSound(curTouchHelper, curTouchHelper.GetComponent<Animation>().clip.name);
                Beldero.Utils.Anim.PlayWithSound(DanceUIController.Instance.buttons[i], buttonBounce.name, 0.5f);
                // Toggling after the bounce keeps the hand, the touch effect and the bounce of one
                // hint on the same button.
                i = ((i != 2) ? 2 : 5);
            }));
            yield return new WaitForSeconds(delay);
        }
    }

    /// <summary>
    /// The first instance to start becomes Instance. The button hints begin three seconds after the
    /// radio hints.
    /// </summary>
    private void Start()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        InitHands();
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(firstShowDelay, delegate
        {
            _radioCoroutine = StartCoroutine(ShowHandTouchRadio());
        }));
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(firstShowDelay + 3f, delegate
        {
            _buttonCoroutine = StartCoroutine(ShowHandTouchButton());
        }));
    }

    private void Update()
    {
    }
}

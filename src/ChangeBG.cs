/*
 * Touching one of two paired buttons hides the other's backgrounds and steps through its own bg
 * array, turning on one more background per touch; the button at butBg counts to countBG while any
 * other counts to countBG2.
 */
using FullInspector;
using UnityEngine;

public class ChangeBG : ButtonWidget
{
    [InspectorCategory("BackGround")]
    public GameObject[] bg;
    [InspectorCategory("BackGround")]
    public int countBG;
    [InspectorCategory("BackGround")]
    public int countBG2;
    [InspectorCategory("BackGround")]
    public GameObject butBg;
    [InspectorCategory("BackGround")]
    public GameObject butBg2;

    private int _numBG = -1;
    private Coroutine _scaleRoutine;

    protected override void DoTouch()
    {
        base.DoTouch();

        if (butBg == gameObject)
        {
            butBg2.GetComponent<ChangeBG>().HideBG();
            ChangeBack(countBG);
        }
        else if (butBg != gameObject)
        {
            butBg.GetComponent<ChangeBG>().HideBG();
            ChangeBack(countBG2);
        }
    }

    /// <summary>
    /// Example with a count of 3: touches activate bg[0], bg[1] and bg[2] cumulatively, and the
    /// fourth sets _numBG to 3, which hides all, resets to -1 and restores the scale; each
    /// activation shrinks the button 0.4 s later.
    /// </summary>
    void ChangeBack(int _countBG)
    {
        if (_numBG >= -1 && _numBG <= _countBG - 2)
        {
            _numBG = _numBG + 1;
        }
        else
        {
            _numBG = _countBG;
        }
        if (_numBG == _countBG)
        {
            foreach (GameObject b in bg)
            {
                b.SetActive(false);
            }
            
            _numBG = -1;
            gameObject.transform.localScale = Vector3.one;
        }
        else
        {
            bg[_numBG].SetActive(true);
            _scaleRoutine = StartCoroutine(MgCoroutineHelper.WaitThenCallback(0.4f, () =>
            {
                gameObject.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
            }));
        }
    }

    public void HideBG()
    {
        foreach (GameObject b in bg)
        {
            b.SetActive(false);
        }
        _numBG = -1;
        // Stops a pending shrink so it cannot fire after the reset.
        if (_scaleRoutine != null)
        {
            StopCoroutine(_scaleRoutine);
            _scaleRoutine = null;
        }
        gameObject.transform.localScale = Vector3.one;
    }

    void Start()
    {

    }

    void Update()
    {

    }
}

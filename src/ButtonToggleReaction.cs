/*
 * Two-state toggle: SetState stores isOn and shows objOn or objOff, either by enabling their
 * Renderer (toggleRenderer) or by activating the GameObjects. OnEnable reapplies the stored state,
 * and OnMouseDownMT flips it.
 */
using UnityEngine;

// 2 state button toggle handling 

public class ButtonToggleReaction : MonoBehaviour {
    public bool isOn;

    public GameObject objOn;
    public GameObject objOff;

    public bool toggleRenderer;

    // update button state and buttons objects
    public void SetState(bool state)
    {
        isOn = state;

        if (toggleRenderer) {
            EnableRenderer(objOn, isOn);
            EnableRenderer(objOff, !isOn);
        }
        else {
            objOn.SetActive(isOn);
            objOff.SetActive(!isOn);
        }
    }

    /// <summary>
    /// An object without a Renderer is left unchanged.
    /// </summary>
    void EnableRenderer(GameObject obj, bool state)
    {
        Renderer r = obj.GetComponent<Renderer>();
        if (r) {
            r.enabled = state;
        }
    }

    void OnEnable()
    {
        SetState(isOn);
    }

    void OnMouseDownMT()
    {
        SetState(!isOn);
    }
}

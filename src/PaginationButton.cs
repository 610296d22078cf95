/*
 * A button whose activeState object SetBtnState shows or hides.
 */
using UnityEngine;

public class PaginationButton : ButtonWidget
{
    public GameObject activeState;

    public void SetBtnState(bool state)
    {
        activeState.SetActive(state);
    }

}

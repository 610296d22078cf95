using System;
using System.Linq;

using UnityEngine;

// Input MT menu component, retrieves the object hierarchy below 
// (excluding nested components subtree), synchronizes the buttons

public class InputMTMenu : MonoBehaviour
{
    public enum ResetSelectionMode {
        Never, AtStart, Always
    }

    public int Priority;

    public bool LoopX;
    public bool LoopY;

    public GameObject FistItem;
    public bool FirstImplicit;

    public ResetSelectionMode ResetSelection;
    public GameObject Selected;
    public bool EmulateMouse;

    public Transform[] ExtraHierarchies;

    [Range(0, 90)]
    public float AngleLimit = 45f;

    public float RepeatDelay = 0.35f;
    public float RepeatTime = 0.15f;

    public String ButtonName = "Submit";

    bool was_activated;

    // add menu to active menu list

    void OnEnable()
    {
        InputMT.AddMenu(this);
    }

    // remove menu from active menu list

    void OnDisable()
    {
        InputMT.RemoveMenu(this);
    }

    // update first selected item by specified mode

    public void OnActivation()
    {
        if (ResetSelection == ResetSelectionMode.AtStart) {
            // if only at start, reset only on first activation
            if (!was_activated) {
                Selected = FistItem;
            }
        }
        else if (ResetSelection == ResetSelectionMode.Always) {
            Selected = FistItem;
        }

        was_activated = true;
    }

    // process button objects in the subtree and specified extra hierarchies

    public void Process(Action<InputMTButton> button_processor)
    {
        Process(transform, button_processor);

        if (ExtraHierarchies == null) {
            return;
        }

        for (int i = 0; i < ExtraHierarchies.Length; i++) {
            Process(ExtraHierarchies[i], button_processor);
        }
    }

    void Process(Transform tfm, Action<InputMTButton> button_processor)
    {
        if (!tfm.gameObject.activeInHierarchy) {
            // omit excluded nodes
            return;
        }

        InputMTButton b = tfm.GetComponent<InputMTButton>();
        if (b && b.enabled) {
            // process buttons
            button_processor(b);
        }

        if (tfm != transform) {

            InputMTMenu m = tfm.GetComponent<InputMTMenu>();
            if (m && m.enabled) {
                // omit nested menus
                return;
            }
        }

        foreach (Transform child in tfm) {
            Process(child, button_processor);
        }
    }
}

// Button that closes a UI view: it tells the listeners, destroys the view and clears the view's flag in
// AppState.uiViewMode. With isHookEsc the Escape (Android back) key presses it too.
using System;
using UnityEngine;
using ZalteRex.EventTypes;

public class CloseUIView : ButtonWidget
{
    // The view's root object (this object when unset).
    [FullInspector.InspectorCategory("UIView")]
    public GameObject UIView;

    [FullInspector.InspectorCategory("UIView")]
    public MageAppUIViewMode UIViewMode;

    [FullInspector.InspectorCategory("UIView")]
    public bool isHookEsc;

    // Called with this button just before the view goes.
    public Action<CloseUIView> beforePrefabCloseEvent;

    protected override void DoTouch()
    {
        if (beforePrefabCloseEvent != null)
        {
            beforePrefabCloseEvent(this);
        }
        Messenger.Broadcast<MageAppUIViewMode>(AMEvents.closeUIView, UIViewMode);
        OnAction();
        Messenger.Broadcast<MageAppUIViewMode>(AMEvents.afterCloseUIView, UIViewMode);
    }

    protected void OnAction()
    {
        Destroy(UIView != null ? UIView : gameObject);
        GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~UIViewMode;
    }

    void Update()
    {
        if (isHookEsc && Input.GetKeyUp(KeyCode.Escape) && !GlobalSingletonBehaviour<AppState>.instance.isShowParentalGate)
        {
            // Keeps other scripts from handling the same key press this frame.
            Input.ResetInputAxes();
            Touch();
        }
    }
}

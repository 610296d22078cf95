/*
 * Button that closes the full-version offer. A touch records a close event in analytics and
 * broadcasts mg_gfvCloseUIView. The Escape key, also the Android back button, triggers the same
 * touch unless the parental gate is showing. Touches are ignored while GFVController reports the
 * view is already closing. On destroy it can optionally unload unused assets.
 */
using FullInspector;
using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class GFVCloseView : ButtonWidget
{
    [InspectorHeader("Закрытие Get Full Version UIView:")]
    [InspectorMargin(16)]
    [InspectorCategory("Action")]

    public bool callUnloadAssets;

    protected override bool DoBreakTouch()
    {
        // Blocks the touch when the base class does, or while closing is already under way, so
        // repeated taps send no second close.
        bool breakTouch = base.DoBreakTouch();
        if (!breakTouch)
        {
            breakTouch = GlobalSingletonBehaviour<GFVController>.instance.isClosingView;
        }
        return breakTouch;
    }

    protected override void DoTouch()
    {
        if (GlobalSingletonBehaviour<GFVController>.instance.isClosingView) return;

        // The event is filed under GetFullVersionButton's type name, with action "close".
        AnalyticsService.instance.TrackEvent(typeof(GetFullVersionButton).Name, new Dictionary<string, object> { { "action", "close" } });
        Messenger.Broadcast("mg_gfvCloseUIView");
    }

    protected override void DoDestroy()
    {
        if (callUnloadAssets)
        {
            Resources.UnloadUnusedAssets();
        }
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape)
            && !GlobalSingletonBehaviour<AppState>.instance.isShowParentalGate)
        {
            // Clears input for the rest of the frame so other scripts reading GetKeyUp do not
            // react to the same Escape press.
            Input.ResetInputAxes();
            Touch();
        }
    }
}

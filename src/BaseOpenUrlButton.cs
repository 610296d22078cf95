/*
 * Opens the URI that a subclass returns from GetUri when the button is touched, and reports each
 * stage to analytics. DoAwake builds one payload dictionary keyed by the runtime type name and the
 * object's full name. Creation, destruction, touch and open all reuse that dictionary and change
 * only its "action" entry before sending. A touch with a null or empty URI does nothing. Otherwise
 * the URI opens either at once or inside the callback handed to the parental gate view.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FullInspector;

public class BaseOpenUrlButton : ButtonWidget
{
    /// <summary>
    /// When this is false, DoBreakTouch blocks touches while AppState.instance.lockWidgets is set.
    /// When true, that lock is ignored and only canExecute applies.
    /// </summary>
    [InspectorTooltip("Если false то позволяет блокировать обработку Touch через AppState.instance.lockWidgets")]
    [InspectorMargin(4*4)]
    [InspectorCategory("Action")]
    public bool ignoreLockWidget = false;

    /// <summary>
    /// DoAwake replaces this with the runtime type name, so each subclass reports under its own
    /// event name.
    /// </summary>
    protected string _uaOpenUrlEvent = "BaseOpenUrlButton";
    /// <summary>
    /// Stays null until DoAwake runs, so DoDestroy and DoTouch depend on DoAwake having run first.
    /// </summary>
    protected Dictionary<string, object> uaData = null;
    protected string _fullName = "empty";

    public BaseOpenUrlButton()
    {
    }

    /// <summary>
    /// An empty result makes DoTouch return before any analytics or opening, so subclasses must
    /// override this.
    /// </summary>
    public virtual string GetUri()
    {
        return string.Empty;
    }

    protected override void DoAwake () 
    {
        _uaOpenUrlEvent = GetType().Name;
        _fullName = gameObject.GetFullName();

        uaData = new Dictionary<string, object> () 
        {
                {"action", "create"},
                {"sender", _fullName}
        };
		AnalyticsService.instance.TrackEvent(_uaOpenUrlEvent, uaData);
    }

    protected override void DoDestroy ()
    {
        // Only "action" changes here. "sender" keeps the value set in DoAwake.
        uaData["action"] = "destroy";
		AnalyticsService.instance.TrackEvent(_uaOpenUrlEvent, uaData);
    }

    protected override bool DoBreakTouch ()
    {
        // For example, with ignoreLockWidget true, lockWidgets true and canExecute true, this
        // returns false and the touch goes ahead.
        return (!ignoreLockWidget && AppState.instance.lockWidgets) || !widgetSettings.canExecute;
    }

    protected override void DoTouch() 
    {
        string uri = GetUri();
        if (string.IsNullOrEmpty(uri))
        {
            return;
        }

        uaData["action"] = "touch";
		AnalyticsService.instance.TrackEvent(_uaOpenUrlEvent, uaData);

        // With the gate on, the "open" event and the opening run only when the gate view invokes
        // this callback. A touch whose callback never fires logs "touch" but not "open".
        if (widgetSettings.parentalGate)
        {
            AppState.instance.parentalGateSvc.CreateUIView((MonoBehaviour p) =>
            {
                uaData["action"] = "open";
				AnalyticsService.instance.TrackEvent(_uaOpenUrlEvent, uaData);
                MgCommonUtils.OpenUriWithAudit(this, uri);
            });
        }
        else
        {
            uaData["action"] = "open";
			AnalyticsService.instance.TrackEvent(_uaOpenUrlEvent, uaData);
            MgCommonUtils.OpenUriWithAudit(this, uri);
        }
    }
}

// Button that offers the full version: on touch (behind the parental gate when the widget asks for it) it has
// GFVController open its view under the UI container. Analytics events go under this class name.
using System.Collections.Generic;
using RENNOVIA.Services.IAP;

public class GetFullVersionButton : ButtonWidget
{
    protected override bool DoBreakTouch()
    {
        var appState = GlobalSingletonBehaviour<AppState>.instance;
        return base.DoBreakTouch() || appState.isShowUIView || appState.lockWidgets;
    }

    protected override void DoTouch()
    {
        AnalyticsService.instance.TrackEvent(typeof(GetFullVersionButton).Name, new Dictionary<string, object> { { "action", "touch" } });
        if (widgetSettings.parentalGate)
        {
            GlobalSingletonBehaviour<AppState>.instance.parentalGateSvc.CreateUIView(p => Open());
        }
        else
        {
            Open();
        }
    }

    void Open()
    {
        AnalyticsService.instance.TrackEvent(typeof(GetFullVersionButton).Name, new Dictionary<string, object> { { "action", "open" } });
        Messenger.Broadcast(MS.mg_gfvCreateUIView, GlobalSingletonBehaviour<AppState>.instance.uiContainer, gameObject);
    }
}

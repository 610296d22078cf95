// Button that opens a UI view: on touch (behind the parental gate when the widget asks for it) it creates the view
// prefab under the UI container at once and sets the view's flag in AppState.uiViewMode.
using UnityEngine;
using ZalteRex.EventTypes;

public class OpenUIView : ButtonWidget
{
    [FullInspector.InspectorCategory("UIView")]
    public GameObject prefabUIView;

    [FullInspector.InspectorCategory("UIView")]
    public MageAppUIViewMode modeUIView;

    // Use AppState's UI container (else uiContainer).
    [FullInspector.InspectorCategory("UIView")]
    public bool autoBindUIContainer = true;

    [FullInspector.InspectorCategory("UIView")]
    public GameObject uiContainer;

    public GameObject UIContainer
    {
        get
        {
            var container = autoBindUIContainer ? GlobalSingletonBehaviour<AppState>.instance.uiContainer : null;
            return container != null ? container : uiContainer;
        }
    }

    // Blocked while another view is open or widgets are locked.
    protected override bool DoBreakTouch()
    {
        var appState = GlobalSingletonBehaviour<AppState>.instance;
        return base.DoBreakTouch() || appState.isShowUIView || appState.lockWidgets;
    }

    protected override void DoTouch()
    {
        var appState = GlobalSingletonBehaviour<AppState>.instance;
        appState.uiViewMode |= modeUIView;
        Messenger.Broadcast<MageAppUIViewMode>(AMEvents.beforeCreateUIView, modeUIView);
        if (widgetSettings.parentalGate)
        {
            appState.parentalGateSvc.CreateUIView(p => CreateUIView(), r =>
            {
                appState.uiViewMode &= ~modeUIView;
                Messenger.Broadcast<MageAppUIViewMode>(AMEvents.cancelCreateUIView, modeUIView);
            });
        }
        else
        {
            CreateUIView();
        }
    }

    void CreateUIView()
    {
        GameObject view = null;
        if (prefabUIView != null)
        {
            var container = UIContainer;
            view = container != null ? Instantiate(prefabUIView, container.transform, false) : Instantiate(prefabUIView);
            Messenger.Broadcast<MageAppUIViewMode>(AMEvents.createUIView, modeUIView);
        }
        else
        {
            // No view of its own (a subclass opens one): the flag goes again.
            GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~modeUIView;
        }
        Messenger.Broadcast<MageAppUIViewMode, bool>(AMEvents.showUIView, modeUIView, view != null);
    }
}

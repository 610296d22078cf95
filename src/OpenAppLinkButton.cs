/*
 * A button widget that opens another app by key. On start it asks AppsIdentifiersContoller whether
 * the app is installed, shows one of two target objects to match, and sends a "show" analytics
 * event. On a tap it checks again, sends "touch", then opens the app, possibly behind a parental
 * gate. Installed-state changes can also arrive through the "mg_adChangeStateAppLink" message,
 * which DoAwake subscribes to and DoDestroy unsubscribes from. DoAwake saves the inspector's
 * parentalGate value, and every write of appIsInstalled reapplies it, so DoAwake must run before
 * any such write.
 */
using UnityEngine;
using FullInspector;
using RENNOVIA.Services.DynamicLinks;
using RENNOVIA.Services.CrossPromotion;

public class OpenAppLinkButton : ButtonWidget
{
    [InspectorCategory("Action"), InspectorMargin(16)]
    public string appKey;

    [InspectorCategory("Action"),InspectorTooltip("Используется для формирования имени события, отправляемого с данными по кнопке в Unity Analytics. Значение по умолчанию - general.")]
    public string uaEventType;

    // Target GameObject settings
    [InspectorCategory("Action"), InspectorTooltip("Этот GameObject включится, если приложение установлено на устройстве")]
    public GameObject localAppLink;
    [InspectorCategory("Action"),InspectorTooltip("Этот GameObject включится, если приложение не установлено на устройстве")]
    public GameObject storeAppLink;

    [InspectorCategory("Action"),InspectorTooltip("Используется для формирования статистики программ продвижения. Значение по умолчанию - other.")]
    public MageAppReferalsSource referalsSource = MageAppReferalsSource.Other;

    [InspectorCategory("Action")]
    public bool addListenerRefreshAppLink = true;
    [InspectorCategory("Action"),InspectorTooltip("Если false то позволяет блокировать обработку Touch через AppState.instance.lockWidgets"),InspectorMargin(16)]
    public bool ignoreLockWidget = false;

    AppsIdentifiersContoller _appsIdentifiersController;
    bool _appIsInstalled;
    /// <summary>
    /// Holds the inspector value of widgetSettings.parentalGate, saved in DoAwake; the
    /// appIsInstalled setter overwrites widgetSettings.parentalGate and needs this copy to put the
    /// value back.
    /// </summary>
    bool _parentalGateState = true;

    protected bool appIsInstalled
    {
        set
        {
            _appIsInstalled = value;
            // Null targets are skipped, so either object may be left unassigned.
            if (localAppLink != null) localAppLink.SetActive(_appIsInstalled);
            if (storeAppLink != null) storeAppLink.SetActive(!_appIsInstalled);
            widgetSettings.parentalGate = !_appIsInstalled;
            // This branch sets the final gate value: off TV it is the inspector value saved in
            // DoAwake, on TV it is false, whatever the installed state is.
            if (!SysUtilsProxy.isTV)
            {
                if (_parentalGateState) widgetSettings.parentalGate = true;
                else widgetSettings.parentalGate = false;
            }
            else
            {
                widgetSettings.parentalGate = false;
            }
        }
    }

    string _uaEventType
    {
        // A null or empty uaEventType falls back to "general.", which CPUnityAnalyticsWrapper
        // appends to its own prefix when it builds the event name.
        get { return !string.IsNullOrEmpty(uaEventType) ? uaEventType : CPUnityAnalyticsWrapper.defaultAppLinkEventType; }
    }

    void OnRefreshAppLink(string a_appKey, bool isInstalled)
    {
        // The message carries state changes for any app, and only those for this button's appKey
        // are applied.
        if (appKey == a_appKey) appIsInstalled = isInstalled;
    }

    protected override void DoAwake()
    {
        _appsIdentifiersController = AppsIdentifiersContoller.instance;
        // With addListenerRefreshAppLink off, the button learns the installed state only in
        // DoStart and on each tap.
        if (addListenerRefreshAppLink)
            Messenger.AddListener<string, bool>("mg_adChangeStateAppLink", OnRefreshAppLink);

        _parentalGateState = widgetSettings.parentalGate;
    }

    protected override void DoStart ()
    {
        appIsInstalled = _appsIdentifiersController.IsInstalled(appKey, true);
        // appKey is passed as both the app value and the tag value of the event.
        CPUnityAnalyticsWrapper.SendAppLinkEvent(_uaEventType, "show", appKey, appKey);
    }
		
    protected override bool DoBreakTouch()
    {
        // Returns true when the global widget lock is on and this button doesn't opt out of it, or
        // when widgetSettings.canExecute is false.
        return (!ignoreLockWidget && AppState.instance.lockWidgets) || !widgetSettings.canExecute;
    }

    protected override void DoTouch()
    {
        // Checking again on each tap keeps the shown object current and reapplies the gate value
        // before it is read below.
        appIsInstalled = _appsIdentifiersController.IsInstalled(appKey, true);
        CPUnityAnalyticsWrapper.SendAppLinkEvent(_uaEventType, "touch", appKey, appKey);
        if (widgetSettings.parentalGate)
        {
            // OpenApp runs only inside the callback given to CreateUIView, and the callback
            // ignores its argument.
            AppState.instance.parentalGateSvc.CreateUIView((p) =>
            {
                _appsIdentifiersController.OpenApp(appKey, _uaEventType, referalsSource);	
            });
        }
        else
        {
            _appsIdentifiersController.OpenApp(appKey, _uaEventType, referalsSource);
        }
    }
    protected override void DoDestroy()
    {
        // Removal is skipped when the messenger's table has no entry for this event name.
        if (addListenerRefreshAppLink && Messenger.eventTable.ContainsKey("mg_adChangeStateAppLink"))
            Messenger.RemoveListener<string, bool>("mg_adChangeStateAppLink", OnRefreshAppLink);
    }
}

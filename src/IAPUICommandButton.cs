/*
 * Turns a touch into a store command broadcast on "mg_iapUICommand", optionally run only from the
 * parental gate service's callback, and removes PurchasePick buttons once InAppProducts reports
 * their product unlocked. DoAwake subscribes to "mg_iapUICmdCanExecute", which sets
 * widgetSettings.canExecute for buttons whose action is in the broadcast list. When
 * checkIdleUnlockProduct is set, it also subscribes to "mg_iapIdleRestored" to recheck the unlock,
 * and DoDestroy removes both listeners. Buttons other than PurchasePick start with canExecute
 * false until such a broadcast enables them. A Close button with hookEsc can also be fired by
 * Escape from Update.
 */
using FullInspector;
using UnityEngine;

public class IAPUICommandButton : ButtonWidget
{
    [InspectorHeader("Параметры IAP:")]
    [InspectorCategory("IAP")]
    [InspectorMargin(16)]
    [InspectorOrder(0)] public IAPAction action;

    [InspectorOrder(2)]
    [InspectorCategory("IAP")] public string productName = string.Empty;
    [InspectorOrder(3)]
    [InspectorCategory("IAP")] public bool checkIdleUnlockProduct;

    [InspectorTooltip("Если true то обрабатывает Esc")]
    [InspectorShowIf("isAllowHookEsc")]
    [InspectorCategory("IAP")]
    [InspectorOrder(4)]
    public bool hookEsc;

    [InspectorCategory("IAP")]
    [InspectorOrder(5)]
    [InspectorTooltip("Если false то позволяет блокировать обработку Touch через AppState.instance.lockWidgets")]
    [InspectorMargin(16)]
    public bool ignoreLockWidgets;

    [InspectorHidePrimary] [SerializeField] private string _iosProductId;

    [InspectorHidePrimary] [SerializeField] private string _googleProductId;

    [InspectorHidePrimary] [SerializeField] private string _amazonProductId;

    /// <summary>
    /// Caches a positive unlock result; it is only assigned while false, so once true it stays true
    /// and later checks skip the InAppProducts lookup.
    /// </summary>
    private bool                                           __unlockProduct;

    private bool isPurchasePick
    {
        get { return action == IAPAction.PurchasePick; }
    }

    private bool isAllowHookEsc
    {
        get { return action == IAPAction.Close; }
    }

    /// <summary>
    /// On unlock the object is deactivated first, so it stops drawing and taking input at once,
    /// then handed to Destroy, which Unity carries out at the end of the frame.
    /// </summary>
    protected void DoCheckUnlockProduct()
    {
        if (__unlockProduct)
            return;

        __unlockProduct = InAppProducts.instance.GetUnlock(productName);

        if (__unlockProduct && gameObject != null)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// For example, a broadcast of ([Close, PurchasePick], false) disables every listening button
    /// with either action and leaves the other buttons unchanged.
    /// </summary>
    protected virtual void OnCommandCanExecute(System.Collections.Generic.List<IAPAction> actions, bool aCanExecute)
    {
        if (actions.Contains(action))
            widgetSettings.canExecute = aCanExecute;
    }

    /// <summary>
    /// With checkProductId false, any successful restore triggers a recheck. With it true, only a
    /// restore of this button's productName does. Disabled or inactive buttons ignore the message.
    /// </summary>
    private void OnIdleRestored(bool checkProductId, string a_productName, bool didSucceed, string error)
    {
        if (!didSucceed || checkProductId && productName != a_productName)
            return;

        if (!enabled || !gameObject.activeSelf)
            return;

        DoCheckUnlockProduct();
    }

    /// <summary>
    /// Close buttons are blocked only by canExecute, so they stay usable while AppState.lockWidgets
    /// is set. Other actions are also blocked by lockWidgets unless ignoreLockWidgets is true.
    /// </summary>
    protected override bool DoBreakTouch()
    {
        bool result = !widgetSettings.canExecute;

        if (action != IAPAction.Close)
            result |= !ignoreLockWidgets && AppState.instance.lockWidgets;

        return result;
    }

    /// <summary>
    /// PurchaseFull opens the full-version URI and then broadcasts Close to dismiss the screen.
    /// Every other action is forwarded with productName. With parentalGate set, the work happens
    /// only inside the callback handed to the gate service.
    /// </summary>
    protected override void DoTouch()
    {
        switch (action)
        {
            case IAPAction.Close:
                Messenger.Broadcast("mg_iapUICommand", IAPAction.Close, string.Empty);
                break;

            case IAPAction.PurchaseFull:
                if (widgetSettings.parentalGate)
                    AppState.instance.parentalGateSvc.CreateUIView(u =>
                                                                   {
                                                                       Application.OpenURL(AppSettings.instance.appInfo.GetFullVersionUri());
                                                                       Messenger.Broadcast("mg_iapUICommand", IAPAction.Close, string.Empty);
                                                                   });
                else
                {
                    Application.OpenURL(AppSettings.instance.appInfo.GetFullVersionUri());
                    Messenger.Broadcast("mg_iapUICommand", IAPAction.Close, string.Empty);
                }

                break;

            default:
                if (widgetSettings.parentalGate)
                    AppState.instance.parentalGateSvc.CreateUIView(u => { Messenger.Broadcast("mg_iapUICommand", action, productName); });
                else
                    Messenger.Broadcast("mg_iapUICommand", action, productName);

                break;
        }
    }

    /// <summary>
    /// Only PurchasePick buttons check their unlock here and may destroy themselves. The canExecute
    /// listener is still added below and is removed again in DoDestroy.
    /// </summary>
    protected override void DoAwake()
    {
        base.DoAwake();

        if (isPurchasePick)
        {
            DoCheckUnlockProduct();

            if (checkIdleUnlockProduct)
                Messenger.AddListener<bool, string, bool, string>("mg_iapIdleRestored", OnIdleRestored);
        }
        else
            widgetSettings.canExecute = false;

        Messenger.AddListener<System.Collections.Generic.List<IAPAction>, bool>("mg_iapUICmdCanExecute", OnCommandCanExecute);
    }

    /// <summary>
    /// Removes only the listeners DoAwake could have added, so the idle listener uses the same
    /// PurchasePick and checkIdleUnlockProduct condition.
    /// </summary>
    protected override void DoDestroy()
    {
        if (Messenger.eventTable.ContainsKey("mg_iapUICmdCanExecute"))
            Messenger.RemoveListener<System.Collections.Generic.List<IAPAction>, bool>("mg_iapUICmdCanExecute", OnCommandCanExecute);

        if (isPurchasePick && checkIdleUnlockProduct && Messenger.eventTable.ContainsKey("mg_iapIdleRestored"))
            Messenger.RemoveListener<bool, string, bool, string>("mg_iapIdleRestored", OnIdleRestored);
    }

    /// <summary>
    /// Escape counts on key release. ResetInputAxes clears input for the rest of the frame even
    /// when canExecute is false, so the key is consumed either way.
    /// </summary>
    private void Update()
    {
        if (action == IAPAction.Close && hookEsc && Input.GetKeyUp(KeyCode.Escape))
        {
            Input.ResetInputAxes();

            if (!widgetSettings.canExecute)
                return;

            Touch();
        }
    }
}

/*
 * Covers locked content with a button that opens the purchase view ("mg_iapCreateUIView") or, when
 * IAP is disabled in AppSettings, the "mg_gfvCreateUIView" view, with an optional parental gate
 * first. DoUnlockProduct asks InAppProducts whether productName is unlocked. Once it is,
 * DoUnlockProduct broadcasts "mg_iapUnlockProductComplete" and removes the button. The check runs
 * on Awake and OnEnable, after the purchase view closes, after a successful store action or
 * restore, and optionally after asyncDelayRetryUnlock frames. DoAwake fixes the message set for
 * the object's life, and DoDestroy unsubscribes only when IAP was enabled.
 */
using FullInspector;
using UnityEngine;

public class IAPUILockButton : ButtonWidget
{
    [InspectorOrder(1)]
    [InspectorCategory("IAP")]
    public string productName;

    [InspectorCategory("IAP")]
    [InspectorMargin(12)]
    [InspectorOrder(2)]
    public GameObject parentInAppUIView;

    [InspectorOrder(3)]
    [InspectorCategory("IAP")]
    public bool forceUIContainer = true;

    [InspectorRange(0, 900)]
    [InspectorComment(CommentType.Info, "Повторный вызов DoUnlockProduct через asyncDelay фреймов. Если 0 то не вызывается( стандартное поведение)!")]
    [InspectorOrder(4)]
    [InspectorCategory("IAP")]
    public int asyncDelayRetryUnlock;

    private InAppProducts         _products;
    /// <summary>
    /// Once true, it stays true and turns every later DoUnlockProduct call and every touch into a
    /// no-op.
    /// </summary>
    private bool                  __unlockProduct;
    /// <summary>
    /// Read in DoAwake. It chooses between the mg_iap and mg_gfv message families for the whole
    /// life of the object.
    /// </summary>
    private bool                  _iapEnable = true;
    /// <summary>
    /// Names of the messages broadcast before view creation and on gate cancel, set in DoAwake to
    /// the mg_iap or mg_gfv variant.
    /// </summary>
    private string                _beforeCreateUIView = string.Empty;
    private string                _cancelCreateUIView = string.Empty;
    private AppSettings.IAPSettings _iapSettings;

    /// <summary>
    /// The bool matches the payload of "mg_iapUIViewAfterClose", whose value arrives here
    /// unchanged, and false skips the check. An empty productName never unlocks. The completion
    /// broadcast goes out while the object is still active, and destruction follows 0.2 seconds
    /// after deactivation.
    /// </summary>
    protected virtual void DoUnlockProduct(bool productRefreshed)
    {
        if (__unlockProduct || !productRefreshed || string.IsNullOrEmpty(productName))
            return;

        __unlockProduct = _products.GetUnlock(productName);

        if (__unlockProduct)
        {
            Messenger.Broadcast("mg_iapUnlockProductComplete", productName, gameObject);

            if (gameObject != null)
            {
                gameObject.SetActive(false);
                Destroy(gameObject, 0.2f);
            }
        }
    }

    /// <summary>
    /// A successful result triggers a recheck of this product (the store names its bundle id, not
    /// the product name). None and Close results are skipped.
    /// </summary>
    private void OnActionComplete(IAPAction command, string a_productName, bool didSucceed, string error)
    {
        if (!enabled || !gameObject.activeSelf)
            return;

        if (!didSucceed)
            return;

        if (command == IAPAction.None || command == IAPAction.Close)
            return;

        DoUnlockProduct(true);
    }

    private void OnIdleRestored(bool checkProductId, string a_productName, bool didSucceed, string error)
    {
        if (!enabled || !gameObject.activeSelf)
            return;

        if (!didSucceed)
            return;

        if (checkProductId && productName != a_productName)
            return;

        DoUnlockProduct(true);
    }

    /// <summary>
    /// Вызывается после прохождения Parent Gate
    /// </summary>
    private void DoCreateUIView()
    {
        // When no receiver is registered for the event, the request is only logged as an error and
        // nothing is broadcast.
        if (_iapEnable)
        {
            if (Messenger.eventTable.ContainsKey("mg_iapCreateUIView"))
                Messenger.Broadcast("mg_iapCreateUIView", productName, parentInAppUIView);
            else
                Debug.LogError(MgUnityExtension.AddTime(gameObject.name + ":IAPUILockButton: Not config InApp!"));
        }
        else
        {
            if (Messenger.eventTable.ContainsKey("mg_gfvCreateUIView"))
                Messenger.Broadcast("mg_gfvCreateUIView", parentInAppUIView, gameObject);
            else
                Debug.LogError(MgUnityExtension.AddTime(gameObject.name + ":IAPUILockButton: Not config Get Full Version !"));
        }
    }

    /// <summary>
    /// Lets other code fire this button under the same blocking rules. It returns false when
    /// DoBreakTouch blocks and true after DoTouch has run.
    /// </summary>
    public bool DependencyDoTouch()
    {
        if (DoBreakTouch())
            return false;

        DoTouch();

        return true;
    }

    protected override void DoAwake()
    {
        base.DoAwake();

        __unlockProduct = false;
        _iapSettings= AppSettings.instance.iap;
        _iapEnable = _iapSettings.enabled;
        _beforeCreateUIView = !_iapEnable ? "mg_gfvBeforeCreateUIView" : "mg_iapBeforeCreateUIView";
        _cancelCreateUIView = !_iapEnable ? "mg_gfvCancelCreateUIView" : "mg_iapCancelCreateUIView";
        _products = InAppProducts.instance;

        // A product that is already unlocked returns below before any listener is added or any
        // retry is scheduled.
        DoUnlockProduct(true);

        // Смотрит статус своего Product, если уже куплен то нинужен.
        if (__unlockProduct)
            return;

        // Store messages are subscribed only when IAP is enabled. The full-version path relies on
        // Awake, OnEnable and the delayed retry alone.
        if (_iapEnable)
        {
            Messenger.AddListener<bool>("mg_iapUIViewAfterClose", DoUnlockProduct);
            Messenger.AddListener<IAPAction, string, bool, string>("mg_iapActionComplete", OnActionComplete);
            Messenger.AddListener<bool, string, bool, string>("mg_iapIdleRestored", OnIdleRestored);
        }

        // The created view is parented to AppState.uiContainer when none is assigned, unless
        // forceUIContainer is false.
        if (parentInAppUIView == null && forceUIContainer)
            parentInAppUIView = AppState.instance.uiContainer;

        // Per the field's comment, a value such as 30 reruns the check once after 30 frames. Zero
        // or a negative value schedules nothing.
        if (asyncDelayRetryUnlock <= 0)
            return;

        StartCoroutine(MgCoroutineHelper.WaitThenCallback(asyncDelayRetryUnlock, () => DoUnlockProduct(true)));
    }

    /// <summary>
    /// Unlike the command button, there is no ignoreLockWidgets override, and any shown UI view
    /// also blocks the touch.
    /// </summary>
    protected override bool DoBreakTouch()
    {
        AppState appState = AppState.instance;
        return appState.isShowUIView || appState.lockWidgets || __unlockProduct || string.IsNullOrEmpty(productName);
    }

    /// <summary>
    /// With the gate, DoCreateUIView runs in the first callback and the cancel message in the
    /// second. The before-create message is sent in every case, even if the gate is then cancelled.
    /// </summary>
    protected override void DoTouch()
    {
        // Иначе панель закроется от параменталгейта.
        Messenger.Broadcast(_beforeCreateUIView);

        // если есть родительский гейт запускаем
        if (widgetSettings.parentalGate)
            AppState.instance.parentalGateSvc.CreateUIView(u => { DoCreateUIView(); }, r => { Messenger.Broadcast(_cancelCreateUIView); });
        else
            DoCreateUIView();
    }

    protected override void DoDestroy()
    {
        // Важно: если IAP выключен, нельзя использовать эти мессаги, IAP компонент будет удалён
        if (_iapEnable)
        {
            if (Messenger.eventTable.ContainsKey("mg_iapUIViewAfterClose"))
                Messenger.RemoveListener<bool>("mg_iapUIViewAfterClose", DoUnlockProduct);

            if (Messenger.eventTable.ContainsKey("mg_iapActionComplete"))
                Messenger.RemoveListener<IAPAction, string, bool, string>("mg_iapActionComplete", OnActionComplete);

            if (Messenger.eventTable.ContainsKey("mg_iapIdleRestored"))
                Messenger.RemoveListener<bool, string, bool, string>("mg_iapIdleRestored", OnIdleRestored);
        }
    }

    /// <summary>
    /// Rechecks on every enable, which catches a product bought while the button was inactive,
    /// since its handlers ignore messages then.
    /// </summary>
    private void OnEnable()
    {
        if (!__unlockProduct)
            DoUnlockProduct(true);
    }
}

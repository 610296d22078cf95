/*
 * Connects Unity IAP to the app's Messenger events and its InAppProducts catalog. Start restores
 * the saved country code and registers the catalog's products with UnityPurchasing. The
 * OnInitialized callback then loads the validation mode, marks owned bundles reported by the
 * Google Play plugin, copies store metadata into the catalog and announces readiness. Purchase and
 * restore requests arrive as mg_iapAction messages. Their outcomes come back through
 * ProcessPurchase, OnPurchaseFailed or the restore callback and are broadcast as
 * mg_iapActionComplete. The controller also runs one purchase UI view with a delayed close, and
 * sends a single share message once any product is found owned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using RENNOVIA.Services.IAP;
using RENNOVIA.Services.Android;

[System.Serializable]
public class IAPProxyController : GlobalSingletonBehaviour<IAPProxyController>, IStoreListener
{
#region Interface On...
    //--------------------------------------------------------------------
    //      InApp callbacks
    //--------------------------------------------------------------------
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // These fields are static. Once both are set, IsInitialized is true and any later
        // Initialize call returns early.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        DebugUILog("IAPProxyController: OnInitialized: Initialization is completed. Start updating products data...");

        // _useValidation must be settled before ProcessPurchase or a restore reaches the
        // receipt-checking path.
        LoadValidationSettings();

        ReadDataFromIAPPlugin();
      
        // With onlyBaseInfo true, ownership comes from hasReceipt or the catalog's unlock state,
        // and no receipt is validated or parsed.
        DoUpdateProductsData(GetAllInitilizedProducts(), true);

        if (Messenger.eventTable.ContainsKey(MS.mg_iapIdleRestored))
            Messenger.Broadcast<bool, string, bool, string>(MS.mg_iapIdleRestored, false, string.Empty, true, string.Empty);

        //send event to all that request complited
        if (Messenger.eventTable.ContainsKey(MS.mg_iapReqProductComplete))
            Messenger.Broadcast<bool>(MS.mg_iapReqProductComplete, IsInitialized);
                  
        InAppProducts.PrintAllProducts();
    }

    /// <summary>
    /// Works in two passes: first it builds an IAPBaseProduct per store product with ownership
    /// decided, then it pushes each one into InAppProducts.
    /// </summary>
    private void DoUpdateProductsData(Product[] allProduts, bool onlyBaseInfo = false)
    {
        InAppProducts.PrintAllProducts();

        if (allProduts == null)
            return;

        //step 1. - processing receipt
        List<IAPBaseProduct> baseResult = new List<IAPBaseProduct>(allProduts.Length);

        foreach (var item in allProduts)
        {
            IAPBaseProduct result;

            // The constructor argument is a placeholder. The bundle is overwritten with the store
            // product id on the next line.
            IAPBaseProduct baseProduct = new IAPBaseProduct("dummy");
            baseProduct.bundle = item.definition.id;
            baseProduct.description = item.metadata.localizedDescription;
            baseProduct.priceString = item.metadata.localizedPriceString;
            baseProduct.title = item.metadata.localizedTitle;

            result = baseProduct;
                             

            // Short-circuit evaluation parses the receipt only when full info is requested and a
            // receipt exists. GetGoogleReceiptData may fill extra fields on result through ref.
            bool validated = !onlyBaseInfo && item.hasReceipt && GetGoogleReceiptData(item, ref result, new CrossPlatformValidator());

            // With onlyBaseInfo true and a receipt present, the product is marked bought. With
            // full info and a receipt that fails validation, it is bought only if the catalog
            // already unlocks that bundle.
            result.isBoughtOrActive = (onlyBaseInfo ? item.hasReceipt : validated) || _InAppProducts.GetUnlockByID(result.bundle);

            baseResult.Add(result);
        }

        //step 2. - update data in _InAppProducts
        foreach (var item in baseResult)
        {
            DebugUILog("IAPProxyController: DoUpdateProductsData: Coplete. Call UpdateProductData of InAppProducts for: ", item.bundle);
            _InAppProducts.UpdateProduct(item);

            // TryShareInfo sends at most once per instance, so several owned products still
            // produce one share message.
            if (item.isBoughtOrActive)
                TryShareInfo();
        }
    }

    /// <summary>
    /// Get data from receipt
    /// </summary>
    /// <param name="item">Product with receipt json data</param>
    /// <returns>success</returns>
    private bool GetGoogleReceiptData(Product item, ref IAPBaseProduct baseProduct, CrossPlatformValidator validator)
    {
        try
        {
            bool isValidated = false;

            // With validation on, the receipt counts only if a validated receipt carries the same
            // productID as the store id. With validation off, any receipt is accepted as is.
            if (_useValidation)
            {
                IPurchaseReceipt[] receipts = validator.Validate(item.receipt);

                if (receipts != null && receipts.Length > 0 && receipts[0] != null)
                {
                    foreach (IPurchaseReceipt purchase in receipts)
                    {
                        if (purchase != null && purchase.productID == item.definition.id)
                        {
                            isValidated = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                isValidated = true;
            }


            if (isValidated)
            {
                DebugUILog("IAPProxyController: GetGoogleReceiptData: receipt of '", baseProduct.bundle, "' is validated. Start parsing receipt.");
                baseProduct.isBoughtOrActive = true;

                // The receipt is read as Google purchase data whatever store is active.
                // autoRenewing, orderId and purchaseTime are copied from it.
                GooglePurchaseData pd = new GooglePurchaseData(item.receipt);

                baseProduct.autoRenewing = pd.json.autoRenewing;
                baseProduct.orderId      = pd.json.orderId;
                baseProduct.purchaseTime = pd.json.purchaseTime;

                DebugUILog("IAPProxyController: GetGoogleReceiptData: Parsing receipt of '", baseProduct.bundle, "' is successful");
                return true;
            }
            else
            {
                DebugUILog("IAPProxyController: GetGoogleReceiptData: Validation receipt of '", baseProduct.bundle, "' is failed!!!");
            }
        }
        catch (IAPSecurityException sec_e)
        {
            DebugUILog("IAPProxyController: GetGoogleReceiptData: Invalid receipt of '", baseProduct.bundle, "'!!! \n" + sec_e.Message);

            baseProduct.isBoughtOrActive = false;
        }

        return false;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        DebugUILog("IAPProxyController: Initialization is failed: ", error.ToString());

        //send event to all that request complited
        if (Messenger.eventTable.ContainsKey(MS.mg_iapReqProductComplete))
            Messenger.Broadcast<bool>(MS.mg_iapReqProductComplete, IsInitialized);
    }

    public void RestoreProducts()
    {
        if (!IsInitialized)
            return;
               
        DebugUILog("IAPProxyController: RestorePurchases started ...");
        
        // When no Apple extension is returned, the restore is reported as failed right away.
        var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
        
        if (apple != null)
            apple.RestoreTransactions(OnRestoreProductsFinished);
        else
            OnRestoreProductsFinished(false);
    }

    private void OnRestoreProductsFinished(bool result)
    {
        //send event to all that request complited
        if (Messenger.eventTable.ContainsKey(MS.mg_iapActionComplete))
            Messenger.Broadcast<IAPAction, string, bool, string>(MS.mg_iapActionComplete, IAPAction.Restore, string.Empty, result, string.Empty);

        if(result == false)
        {
            DebugUILog("IAPProxyController: RestorePurchases finished with fail.");
            return;
        }

        // Called without onlyBaseInfo, so receipts are validated and parsed before the catalog
        // sends its restore events.
        DoUpdateProductsData(GetAllInitilizedProducts());

        DebugUILog("IAPProxyController: OnRestoreProductsFinished.");

        _InAppProducts.SendRestoreEvents();
    }
    
    public void DoPurchase(string productName)
    {
        DebugUILog("IAPProxyController: DoPurchase: Atempt ot purchase ", productName, "...");

        if (!IsInitialized)
        {
            DebugUILog("IAPProxyController: DoPurchase: Purchase is failed! IsInitialized is false ");
            return;
        }

        // Allows one purchase at a time. The flag is cleared by ProcessPurchase, OnPurchaseFailed,
        // ResetState, or the failure branch below.
        if (m_PurchaseInProgress)
        {
            DebugUILog("IAPProxyController: DoPurchase: Purchase is failed! __purchaseInProcess == true ");
            return;
        }

        string failOutMessage = string.Empty;

        if (IsInitialized)
        {
            try
            {
                // The app-level product name is mapped to the store id through the catalog.
                Product product = m_StoreController.products.WithID(_InAppProducts.GetInAppProductID(productName));

                if (product != null && product.availableToPurchase)
                {
                    DebugUILog("IAPProxyController: Purchasing product asychronously: " + product.definition.id);
                 
                    m_StoreController.InitiatePurchase(product);

                    // The flag is set only after InitiatePurchase returns without throwing. The
                    // result arrives later in ProcessPurchase or OnPurchaseFailed.
                    m_PurchaseInProgress = true;
                }
                else
                    failOutMessage = "PurchaseFailureReason: Can not purchase product, either is not found or is not available for purchase.";               
            }
            catch (Exception e)
            {
                failOutMessage = "Exception during purchase:" + e.Message;
            }
        }
        else
            failOutMessage = "InApp is not initialized.";

        // Only failures are broadcast here. A started purchase is reported by the store callbacks.
        if (!string.IsNullOrEmpty(failOutMessage))
        {
            DebugUILog("IAPProxyController: DoPurchase: Purchase is failed: Product: ", productName, "." + failOutMessage);
        
            if (Messenger.eventTable.ContainsKey(MS.mg_iapActionComplete))
                Messenger.Broadcast<IAPAction, string, bool, string>(MS.mg_iapActionComplete, IAPAction.Purchase, productName, false, failOutMessage);
        
            m_PurchaseInProgress = false;
        }
    }

    /// <summary>
    /// Verify receipt and transaction.
    /// Check consumable, or read subscription info.
    /// </summary>
    /// <param name="e"></param>
    /// <returns></returns>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        DebugUILog("IAPProxyController: ProcessPurchase: PASS. Product: ", e.purchasedProduct.definition.id, 
            " receipt = ", e.purchasedProduct.hasReceipt.ToString());

        // Cleared before any handling, so a new purchase can start even if the processing below
        // broadcasts a failure.
        m_PurchaseInProgress = false;

        //handle data ...            
        if (!_useValidation)
        {
            // Without validation, having a receipt is enough to mark the bundle bought. With
            // validation, DoUpdateProductsData validates the receipt and updates the catalog.
            if(e.purchasedProduct.hasReceipt)
            {
                _InAppProducts.SetBundleAsBought(e.purchasedProduct.definition.id);
                TryShareInfo();
            }
            else
            {
                DebugUILog("IAPProxyController: ProcessPurchase: Product: ", e.purchasedProduct.definition.id, "does not have receipt");
                if (Messenger.eventTable.ContainsKey(MS.mg_iapActionComplete))
                    Messenger.Broadcast<IAPAction, string, bool, string>(MS.mg_iapActionComplete, IAPAction.Purchase, e.purchasedProduct.definition.id, false, "no receipt");
            }            
        }
        else
            DoUpdateProductsData(new Product[] { e.purchasedProduct });//call _InAppProducts.UpdateProduct



        // The success flag is the catalog's unlock state after the update, so a rejected receipt
        // reports false. In the no-receipt branch, listeners get two completion messages: the "no
        // receipt" failure and then this one.
        if (Messenger.eventTable.ContainsKey(MS.mg_iapActionComplete))
            Messenger.Broadcast<IAPAction, string, bool, string>(MS.mg_iapActionComplete, IAPAction.Purchase, e.purchasedProduct.definition.id, _InAppProducts.GetUnlockByID(e.purchasedProduct.definition.id), string.Empty);
                
                               
        DebugUILog("IAPProxyController: ProcessPurchase: Complete. Product: ", e.purchasedProduct.definition.id);
        // Complete tells Unity IAP the transaction has been handled by the app.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.

        m_PurchaseInProgress = false;

        // The log shows the store-specific id, while the broadcast uses the generic product id.
        DebugUILog(string.Format("IAPProxyController: OnPurchaseFailed: FAIL. Product: {0}. PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        if (Messenger.eventTable.ContainsKey(MS.mg_iapActionComplete))
            Messenger.Broadcast<IAPAction, string, bool, string>(MS.mg_iapActionComplete, IAPAction.Purchase, product.definition.id, false, failureReason.ToString());
    }
#endregion

#region Static data
    /// <summary>
    /// Splits on '_' and '@', dropping empty pieces, and returns the second piece. For example,
    /// "x@y_z" gives ["x","y","z"] and returns "y". Fewer than two pieces returns an empty string.
    /// </summary>
    private string IAPMetaInfoToCodeCountry(string info)
    {
        char[] deliter = new char[] { '_', '@' };
        string[] words = info.Split(deliter, StringSplitOptions.RemoveEmptyEntries);
            
        //for first word-code country and the second - country.
        if(words != null && words.Length >= 2)
            return words[1];

        return string.Empty;
    }

    public void ReceiveMageIAPMetaInfo(string info) //from InAppPurchase framework
    {        
        if (!string.IsNullOrEmpty(info))
        {
            string codeCountry = IAPMetaInfoToCodeCountry(info);

            DebugUILog("IAPProxyController: Received IAP info:", info, "  Country: ", codeCountry);


            if(string.IsNullOrEmpty(codeCountry))
            {
                DebugUILog("IAPProxyController: ReceiveMageIAPMetaInfo: county string is empty.");
                return;
            }

            // A code that does not convert falls back to MageAppCountryCode.UN, the value passed
            // as the default.
            _InAppProducts.CountryCode = codeCountry.ConvertToEnum<MageAppCountryCode>(MageAppCountryCode.UN);

            // Stored as an int so Start can restore it on the next launch, before the store
            // initializes.
            localPrefs.SetInt(_lastCountryCodeKey, (int)_InAppProducts.CountryCode);
            localPrefs.Save(true);

            DebugUILog("IAPProxyController: Saved Country Code:", _InAppProducts.CountryCode.ToString());
        }
    }

    private void Start()
    {
        // The catalog is initialized first because both the country code and GetInAppProducts act
        // on it.
        _InAppProducts.DoRunInit();

        int lastCountryCode = 0;
        // GetInt reports whether the key was present. Only then is the saved code applied.
        if (localPrefs.GetInt(_lastCountryCodeKey, ref lastCountryCode))
            _InAppProducts.CountryCode = (MageAppCountryCode)lastCountryCode;

        Initialize(_InAppProducts.GetInAppProducts());
    }
#endregion

#region Private data
    //constants
    static private MgLocalPrefs _localPrefs;
    /// <summary>
    /// Lazily caches MgLocalPrefs.instance on first access. It is static because the static share
    /// methods also use it.
    /// </summary>
    static private MgLocalPrefs localPrefs
    {
        get {
            if (_localPrefs == null)
                _localPrefs = MgLocalPrefs.instance;
            return _localPrefs;
        }
    }
#endregion

#region Controller
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    private bool m_PurchaseInProgress = false;
    private bool m_RequestUpdatePurchase = true;

    public bool IsInitialized
    {
        get {
            // Both store objects must have been delivered by OnInitialized.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }
    }

    private Product[] GetAllInitilizedProducts()
    {
        if (!IsInitialized)
        {
            DebugUILog("IAPProxyController: GetAllInitilizedProducts failed. Initialization isn't finished.");
            return null;
        }

        return m_StoreController.products.all;
    }
    //onlyBoughtProducts = hasReceipt
    public List<string> GetAllInitilizedProducts(bool onlyBoughtProducts)
    {
        if (!IsInitialized)
        {
            DebugUILog("IAPProxyController: GetAllProducts failed. Initialization isn't finished");
            return null;
        }

        List<string> result = new List<string>(m_StoreController.products.all.Length);
        foreach (var item in m_StoreController.products.all)
        {
            if (onlyBoughtProducts)
            {
                if (!string.IsNullOrEmpty(item.receipt))
                    result.Add(item.definition.storeSpecificId);
            }
            else
                result.Add(item.definition.storeSpecificId);
        }

        return result;
    }

    private void ResetState()
    {
        m_PurchaseInProgress = false;
    }
#endregion

#region Init or Update (after restore)
    /// <param name="products"></param>
    /// <param name="store_name"></param>
    public void Initialize(List<IAPProduct> products, string store_name = null)
    {
        // Because the store fields are static, this also stops a second controller instance from
        // initializing again.
        if (IsInitialized)
        {
            DebugUILog("IAPProxyController: Initialize: Can not initialize ! It is already initialixed!");
            return;
        }

        DebugUILog("IAPProxyController: Initialize: Start initializing...");

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
                              
        // Without store_name, each bundle id is registered as is. With one, each bundle id is also
        // mapped to itself for that store through IDs.
        if (string.IsNullOrEmpty(store_name))
        {
            DebugUILog("IAPProxyController: Initialize: To initialization added:");
            foreach (var product in products)
            {
                DebugUILog("- Product: ", product.productName, ":");
                foreach (var storeInfo in product.GetAllBundles())
                {
                    builder.AddProduct(storeInfo, ToPT(product.productType));
                    DebugUILog(" --- ", storeInfo);
                }
            }
        }
        else
        {
            DebugUILog("IAPProxyController: Initialize: To initialization added (", store_name, "):");
            foreach (var product in products)
            {
                DebugUILog("- Product", product.productName, ":");
                foreach (var storeInfo in product.GetAllBundles())
                {
                    builder.AddProduct(storeInfo, ToPT(product.productType), new IDs { { storeInfo, store_name } });
                    DebugUILog(" ---- ", storeInfo);
                }
            }
        }

        // Initialization is asynchronous. Its result arrives in OnInitialized or
        // OnInitializeFailed on this object.
        UnityPurchasing.Initialize(this, builder);

        DebugUILog("IAPProxyController: Initialize: Initializing InApp process is runned.");
    }
#endregion

#region Init or Update (after restore)
    private void ReadDataFromIAPPlugin()
    {
        try
        {
            // Reads the Google Play plugin helper's OwnedProducts string through JNI. Any
            // exception is logged and swallowed so OnInitialized continues.
            AndroidJavaClass jc = new AndroidJavaClass("com.unity.purchasing.googleplay.GooglePlayPurchasing");
            
            if (jc == null)
            {
                DebugUILog("IAPProxyController: ReadDataFromIAPPlugin: can't get GooglePlayPurchasingClass");
                return;
            }

            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("instance");

            if (jo == null)
            {
                DebugUILog("IAPProxyController: ReadDataFromIAPPlugin: can't get GooglePlayPurchasingObject");
                return;
            }

            AndroidJavaObject javaHelper = jo.Get<AndroidJavaObject>("helper");

            if(javaHelper == null)
            {
                DebugUILog("IAPProxyController: ReadDataFromIAPPlugin: can't get helper") ;
                return;
            }

            string owns = javaHelper.Get<string>("OwnedProducts");

            if(string.IsNullOrEmpty(owns))
            {
                DebugUILog("IAPProxyController: ReadDataFromIAPPlugin: can't get OwnedProducts or it is null");
                return;
            }

            // The string is '*'-separated with empty pieces dropped. For example, "a*b**c" yields
            // a, b and c.
            string[] bundles = owns.Split(new char[]{'*'}, StringSplitOptions.RemoveEmptyEntries);

            foreach (var bundle in bundles)
            {
                // Sharing and logging happen only when the catalog accepts the bundle.
                if(_InAppProducts.SetBundleAsBought(bundle))
                {
                    TryShareInfo();
                    DebugUILog("IAPProxyController: ReadDataFromIAPPlugin: Set bundle as bougt: ", bundle);
                }
            }
        }
        catch (Exception e)
        {
            DebugUILog(e.Message);
        }
    }
#endregion

#region On... events
    protected override void DoAwake()
    {
        base.DoAwake();

        // Clears the purchase-in-progress flag. The catalog is cached before the listeners are
        // added, because every handler uses it.
        ResetState();

        _InAppProducts = InAppProducts.instance;

        Messenger.AddListener(MS.mg_iapReqProduct, OnRequestProductData);
        Messenger.AddListener<string, GameObject>(MS.mg_iapCreateUIView, OnCreateUIView);
        Messenger.AddListener<bool>(MS.mg_iapCloseUIView, OnCloseUIView);
        Messenger.AddListener<IAPAction, string>(MS.mg_iapAction, OnAction);

        //remote event
        HandleRemoteUpdate();

        // The delegate is kept in a field so DoDestroy unsubscribes the same instance it
        // subscribed.
        remoteUpdateHandler = HandleRemoteUpdate;

        RemoteSettings.Updated += remoteUpdateHandler;
    }

    protected override void DoDestroy()
    {
        if (remoteUpdateHandler != null)
            RemoteSettings.Updated -= remoteUpdateHandler;

        if (Messenger.eventTable.ContainsKey(MS.mg_iapReqProduct))
            Messenger.RemoveListener(MS.mg_iapReqProduct, OnRequestProductData);

        if (Messenger.eventTable.ContainsKey(MS.mg_iapCreateUIView))
            Messenger.RemoveListener<string, GameObject>(MS.mg_iapCreateUIView, OnCreateUIView);

        if (Messenger.eventTable.ContainsKey(MS.mg_iapCloseUIView))
            Messenger.RemoveListener<bool>(MS.mg_iapCloseUIView, OnCloseUIView);

        if (Messenger.eventTable.ContainsKey(MS.mg_iapAction))
            Messenger.RemoveListener<IAPAction, string>(MS.mg_iapAction, OnAction);

        base.DoDestroy();
    }
    
    public void OnAction(IAPAction cmd, string productId)
    {
        switch (cmd)
        {
            case IAPAction.Restore:
                RestoreProducts();
                break;
            case IAPAction.Purchase:
                // Purchase buys the product recorded when the UI view opened and ignores
                // productId. PurchasePick buys the id passed in.
                DoPurchase(__activeProductName);
                break;
            case IAPAction.PurchasePick:                                        // like Purchase, but as param - product id ...
                DoPurchase(productId);
                break;
        }
    }

    private void OnCreateUIView(string activeProductName, GameObject parentUIView)
    {
        bool result = false;

        if (CreateInAppUIView(activeProductName, parentUIView))
        {
            // Recorded only when the view was created. CreateInAppUIView sets the same value.
            __activeProductName = activeProductName;
            result = true;
        }

        Messenger.Broadcast<bool>(MS.mg_iapShowUIView, result);
    }

    private void OnCloseUIView(bool refreshBoughtProducts)
    {
        CloseInAppUIView(refreshBoughtProducts);
    }
    
    private void OnRequestProductData()
    {
        Messenger.Broadcast<bool>(MS.mg_iapReqProductComplete, IsInitialized);        
    }
#endregion

#region UIView
    private string __activeProductName = string.Empty;
    private GameObject _iapUIViewInstance = null;
    private MageAppUIViewMode _iapUIViewMode = MageAppUIViewMode.none;

    public MageAppUIViewMode iapUIViewMode
    {
        get {
            return _iapUIViewMode;
        }
    }

    private bool CreateInAppUIView(string productId, GameObject parentUIView)
    {
        AppSettings appSetts = AppSettings.instance;

        // In the free app, when the full version is installed, the full-version action is sent
        // instead and no purchase view is created.
        if (appSetts.appInfo.activeAppType == MageAppType.free)
        {
            if (SysUtilsProxy.AppIsInstalled(appSetts.appInfo.GetFullVersionAppUrl()))
            {
                Messenger.Broadcast<FVTAction>(MS.mg_fvtAction, FVTAction.CreateUIView);
                return false;
            }             
        }

        // An existing instance or a recorded mode refuses creation, as in the full-version
        // controller.
        if (_iapUIViewInstance != null || _iapUIViewMode != MageAppUIViewMode.none)
            return false;

        var langLinks = AppSettings.instance.iap.uriPrefabs;

        string langLink = langLinks.SafeGetByDefKey(GlobalSingletonBehaviour<AppState>.instance.currentLang,
            AppSettings.instance.ui.defaultLang);

        GameObject prefab = Resources.Load(langLink) as GameObject;

        if (prefab == null)
            return false;

        //create copy and activate ...
        _iapUIViewInstance = Instantiate(prefab);
        _iapUIViewMode = AppSettings.instance.iap.uiViewMode;
        // Adds this view's bits to the global UI mode. RealaseInAppUIView removes them.
        GlobalSingletonBehaviour<AppState>.instance.uiViewMode |= _iapUIViewMode;

        _iapUIViewInstance.name = prefab.name;

        if (parentUIView)
        {
            _iapUIViewInstance.transform.parent = parentUIView.transform;
            _iapUIViewInstance.transform.localPosition = prefab.transform.localPosition;
            _iapUIViewInstance.transform.localScale = prefab.transform.localScale;
        }

        __activeProductName = productId;

        return true;
    }

    private bool __isclosing = false;

    private void CloseInAppUIView(bool refreshedPurchases)
    {
        // A repeated close during the wait is ignored until the callback clears the flag.
        if (__isclosing)
            return;

        __isclosing = true;
        
        //if we close immediately
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        // The before-close message goes out at once. The after-close message follows
        // timeWaitBeforeClose later.
        Messenger.Broadcast<bool>(MS.mg_iapUIViewBeforeClose, refreshedPurchases);

        AppSettings.IAPSettings iaps = AppSettings.instance.iap;
        
        //1 seconds for correct 'hiding'
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(iaps.timeWaitBeforeClose, () =>
        {
            RealaseInAppUIView();

            Messenger.Broadcast<bool>(MS.mg_iapUIViewAfterClose, refreshedPurchases);

            __isclosing = false;

            return;

        }));
    }

    public bool RealaseInAppUIView()
    {
        // Also clears the purchase-in-progress flag whenever the view is released.
        ResetState();

        // Removes only the bits this view added to AppState.uiViewMode.
        GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~_iapUIViewMode;
        bool result = _iapUIViewMode == MageAppUIViewMode.none ? true : false;

        _iapUIViewMode = MageAppUIViewMode.none;

        if (_iapUIViewInstance != null)
        {
            Destroy(_iapUIViewInstance);
            _iapUIViewInstance = null;
        }

        return result;
    }
#endregion

#region Userreg
    //true - check purchase with valid. else - only read data!!!
    private bool _useValidation;
    private const string _useValidationKey = "IAPProxyController_useValidation";
    private const string _lastCountryCodeKey = "IAPProxyController_lastCountryCode";

    //load from mg prefs
    private void LoadValidationSettings()
    {
        var appStore = PrjSettings.instance.activePlatformSettings.appStore;

        // Stores other than Apple and Google always run without validation, and preferences and
        // remote settings are not consulted.
        if (appStore != MageAppStore.apple &&
            appStore != MageAppStore.google)
        {
            _useValidation = false;

            DebugUILog("IAPProxyController: LoadValidationSettings: (unsupported store '", appStore.ToString(), 
                "') Set useValidation to: ", _useValidation.ToString());
            return;
        }

        // The stored preference is 1 or 0, and any positive value means true.
        if (localPrefs.HasKey(_useValidationKey))
        {
            int intValue = 0;
            localPrefs.GetInt(_useValidationKey, ref intValue);

            _useValidation = intValue > 0 ? true : false;
        }
            
        DebugUILog("IAPProxyController: LoadValidationSettings: Loaded (from localPrefs) useValidation : ", _useValidation.ToString());

        bool oldValue = _useValidation;

        // The remote key is the store name followed by "_iap_useValidation". The current value is
        // the default, and a changed value is written back to local preferences.
        _useValidation = RemoteSettings.GetBool(PrjSettings.instance.activePlatformSettings.appStore.ToString() + 
            "_iap_useValidation", _useValidation);

        if (oldValue != _useValidation)
        {
            localPrefs.SetInt(IAPProxyController._useValidationKey, _useValidation ? 1 : 0);

            DebugUILog("IAPProxyController: LoadValidationSettings: (RemoteSettings) Set useValidation to: ", _useValidation.ToString());
        }
    }
#endregion

#region Remote update
    private RemoteSettings.UpdatedEventHandler remoteUpdateHandler;

    private void HandleRemoteUpdate()
    {
    }
#endregion

#region InAppPlugin: sended data
    InAppProducts _InAppProducts;
#endregion

#region UI
    private static void DebugUILog(params string[] text)
    {
    }
#endregion

#region Share
    static private void ShareInfo()
    {
        // The payload is the app tag from AppSettings.
        string data = AppSettings.instance.appInfo.appTag;

        AndroidMessages.SendMessage(AndroidMessages.SendAction.IAPShares, data);
    }

    static public string[] GetSharedInfo()
    {
        return AndroidMessages.ReadMessages(AndroidMessages.SendAction.IAPShares);
    }

    static public void RequestSharedInfo()
    {
        // Only sent while the firstRunApp key is absent from local preferences.
        if(!localPrefs.HasKey(ConstPrefs.firstRunApp))
        {
            //request sharing data from another apps
            AndroidMessages.SendMessage(AndroidMessages.SendAction.IAPShareRequest, "=)");
        }
    }
    private bool _isInfoShared = false;

    private void TryShareInfo()
    {
        // One-shot per controller instance. Later owned products do not send again.
        if (_isInfoShared)
            return;

        ShareInfo();

        _isInfoShared = true;
    }
#endregion

    private ProductType ToPT(IAPProductType source)
    {
        // Every value other than NonConsumable is registered as a Subscription.
        return source == IAPProductType.NonConsumable ? ProductType.NonConsumable : ProductType.Subscription;
    }
}

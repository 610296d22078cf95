/*
 * A settings asset, loaded once from resources, that holds the app's in-app products; each product
 * has one or more tiers identified by bundle id. On first access the asset's stored purchase state
 * is wiped. Purchases are then restored from JSON entries in local prefs, and older integer flags
 * from MgLocalPrefs or PlayerPrefs are migrated into that JSON form. SetBundleAsBought and
 * UpdateProduct record new purchases and write them back to the same cache. A non-serialized
 * isAllUnlocked flag, set once any CanUnlockAll product is free or bought, makes GetUnlock and
 * GetUnlockByID return true for everything. Name lookups use ordinal comparison, and setting
 * CountryCode lets each product switch its current tier.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using FullInspector;
using RENNOVIA.Services.IAP;

public class InAppProducts : BaseScriptableObject<FullSerializerSerializer> {
	private const string assetName = "InAppProducts";
	private const string subPath = "Settings/";

	public const string purchaseAllRemoteKey = "android_rennovia_iap_purchaseAll";

	/// <summary>
	/// Created lazily by the instance getter and kept for the rest of the run.
	/// </summary>
	private static InAppProducts _instance;

    [SerializeField, InspectorOrder(1), FullInspector.InspectorHeader("Список продуктов"), ShowInInspector, InspectorMargin(20)]
	private List<RENNOVIA.Services.IAP.IAPProduct> _products = new List<RENNOVIA.Services.IAP.IAPProduct>();

	/// <summary>
	/// Not serialized, so it is rebuilt from the purchase cache on every load and never stored in
	/// the asset; once set it is only ever turned on.
	/// </summary>
	[System.NonSerialized]
	private bool isAllUnlocked = false;

	[InspectorTooltip ("Мин. свободное место(Mb) на устройстве, необходимое для запуска диалога встроеных покупок!"), InspectorOrder (3), 
	 InspectorMargin (12), InspectorDivider]
	public int minFreeSpace = 15;

	private static MgLocalPrefs _localPrefs = null;

	private MageAppCountryCode _countryCode;

	public static InAppProducts instance {
		get {
			if (_instance == null) {
                // The asset name is resolved for the active platform and loaded from the Settings/
                // resources folder.
                _instance = MgUnityHelper.CreateFromResources<InAppProducts>(subPath, PrjSettings.GetAssetNameToActivePlatform(assetName), ".asset");

				// Clearing must come before _InitCache so that purchase flags stored in the asset
				// cannot survive; only the local cache decides what is bought.
				_instance.CleanSerializedData();
				_instance._InitCache();
			}
			return _instance;
		}
	}

	[Obsolete("use InAppProducts.instance")]
	public static InAppProducts Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// Resets every tier of every product through CleanData, dropping bought flags and store
	/// strings while keeping bundle ids; it also shows as a button in the inspector.
	/// </summary>
	[FullInspector.InspectorButton]
	public void CleanSerializedData() {
		foreach(var product in _products) {
			product.CleanData();
		}
	}

	/// <summary>
	/// Сохранение 
	/// </summary>
	static private MgLocalPrefs localPrefs {
		// Takes MgLocalPrefs.instance on first use and reuses it after that.
		get {
			if (_localPrefs == null) {
				_localPrefs = MgLocalPrefs.instance;
			}
			return _localPrefs;
		}
	}

	public void DoRunInit() {
	}

	void _InitCache() {

		// The JSON cache is read first and the legacy flags after it; the legacy pass only adds
		// bought tiers and re-saves them in JSON form.
		ReadDataFromCache();

		_GetProductsFromLocalCache_OldVersion();
	}

	#region Event handling
	/// <summary>
	/// Writes the data to cache.
	/// </summary>
	public void WriteDataToCache() {
		// Free products and products with no bought tier are skipped, so only tiers marked bought
		// are written.
		foreach (var product in _products) {
			if (product.isFree || !product.isBought) {
				continue;
			}

			foreach (var baseProduct in product.tires) {
				if (baseProduct.isBoughtOrActive) {
					WriteBaseProductToCache(baseProduct);
				}
			}
		}
	}

	/// <summary>
	/// For each paid tier, a cached copy is applied only when it is marked bought. CopyTo with
	/// default flags requires the same bundle and ORs the bought flag, so the cache can mark a tier
	/// bought but can never clear one.
	/// </summary>
	public void ReadDataFromCache() {
		foreach (var product in _products) {
			if (product.isFree) {
				continue;
			}
			foreach (var baseProduct in product.tires) {
				var cacheBaseProduct = ReadBaseProductFromCache(baseProduct.bundle);
				if (cacheBaseProduct != null && cacheBaseProduct.isBoughtOrActive) {
					cacheBaseProduct.CopyTo(baseProduct);
				}
			}
		}

		CheckUnlockAll();
	}
		

	private void WriteBaseProductToCache(IAPBaseProduct baseProduct) {
		// Entries without a bundle and tiers that are not bought are never written, so the cache
		// holds only purchases.
		if (string.IsNullOrEmpty(baseProduct.bundle) || !baseProduct.isBoughtOrActive) {
			return;
		}

		DebugUILog("InAppProducts: WriteBaseProductToCache() : " + baseProduct.bundle);

		// JsonUtility skips the [NonSerialized] fields of IAPBaseProduct, so the stored JSON
		// carries only bundle and isBoughtOrActive.
		var dataJSON = UnityEngine.JsonUtility.ToJson(baseProduct);
		// The key is the bundle id plus "_IAPBaseProduct"; ReadBaseProductFromCache uses the same
		// key format.
		localPrefs.SetValue(baseProduct.bundle + "_IAPBaseProduct", dataJSON);

		DebugUILog(baseProduct.ToString());

		//dump _products into cache
		localPrefs.Save(true);
	}

	private IAPBaseProduct ReadBaseProductFromCache(string bundle) {
		if (string.IsNullOrEmpty(bundle) 
			&& !localPrefs.HasKey(bundle + "_IAPBaseProduct")) {
			return null;
		}
		string dataJSON = string.Empty;
		// A failed read gives null, and the tier keeps its current state.
		if(!localPrefs.GetValue(bundle + "_IAPBaseProduct", ref dataJSON)) {
			return null;
		}
		// The placeholder bundle is replaced by the bundle field of the JSON when the JSON has
		// one.
		var baseProduct = new IAPBaseProduct("dummy");

		JsonUtility.FromJsonOverwrite(dataJSON, baseProduct);

		// Decoded entries with no bundle or no bought flag count as missing.
		if (string.IsNullOrEmpty(baseProduct.bundle) || !baseProduct.isBoughtOrActive) {
			return null;
		}

		DebugUILog("InAppProducts: ReadBaseProductFromCache: \n" + baseProduct);
		return baseProduct;
	}


	// use old local version if no cache
	private void _GetProductsFromLocalCache_OldVersion() {
		// Migrates the older purchase flags. For each bundle of a paid product, an integer above
		// zero stored under the bare bundle key in MgLocalPrefs, or otherwise in PlayerPrefs,
		// marks that tier bought and writes it to the JSON cache. Example: no MgLocalPrefs entry
		// but a PlayerPrefs value of 1 goes to the else branch, so the tier is marked bought and
		// saved.
		foreach (var product in _products) {
			if (product.isFree) {
				continue;
			}

			var bundles = product.GetAllBundles();

			foreach (var bundle in bundles) {
                int activated = 0;
                // The else branch runs both when the key is missing and when the stored value is
                // zero or less.
                if (localPrefs.GetInt(bundle, ref activated) && activated > 0) {
                    product.SetBundleAsBought(bundle);
                    WriteBaseProductToCache(product.GetBaseProduct(bundle));

                    DebugUILog("InAppProducts: _GetProductsFromLocalCache_OldVersion: " + bundle + " is bought");
                } else {
                    if (PlayerPrefs.GetInt(bundle, 0) > 0) {
                        product.SetBundleAsBought(bundle);
                        WriteBaseProductToCache(product.GetBaseProduct(bundle));

                        DebugUILog("InAppProducts: _GetProductsFromLocalCache_OldVersion: " + bundle + " is bought");
                    }
                }
			}
		}

		CheckUnlockAll();
	}

	/// <summary>
	/// Stops at the first product that has CanUnlockAll and is free or bought, and only ever sets
	/// the flag, never clears it.
	/// </summary>
	public void CheckUnlockAll() {
		foreach (var product in _products) {
			if(isAllUnlocked) {
				break;
			}
            if (product.CanUnlockAll && (product.isFree || product.isBought)) {
                isAllUnlocked = true;
                break;
            }
		}
	}
		
	/// <summary>
	/// Returns false for an empty or unknown name. Otherwise the first product with that exact name
	/// is unlocked when it is free or any of its tiers is bought.
	/// </summary>
	public bool GetUnlock(string productName) {
		if (isAllUnlocked) {
			return true;
		}

		if (!string.IsNullOrEmpty(productName)) {
			var product = _products.Find( (RENNOVIA.Services.IAP.IAPProduct obj) => 0 == string.CompareOrdinal(obj.productName, productName));
			if (product != null) {
				return product.isFree || product.isBought;
			}
		}
		return false;
	}

	/// <summary>
	/// Searches tiers by bundle across all products; the first product holding that bundle decides,
	/// using only that tier's flag, even when the product is free.
	/// </summary>
	public bool GetUnlockByID(string productID) {
		if (isAllUnlocked) {
			return true;
		} 

		if (!string.IsNullOrEmpty(productID)) {
            foreach (var product in _products) {
                var bp = product.GetBaseProduct(productID);
                if (bp != null) {
                    return bp.isBoughtOrActive;
                }
            }
		}
		return false;
	}

	/// <summary>
	/// Sets the bundle as bought. It is simularly SelectBundle implementation for IAP Stores.
	/// </summary>
	/// <returns><c>true</c>, if bundle set as bought, <c>false</c> otherwise.</returns>
	/// <param name="bundle">Bundle.</param>
	public bool SetBundleAsBought(string bundle) {
		// The first product with a tier matching the bundle takes the purchase; the global unlock
		// is raised if that product has CanUnlockAll, and the tier is saved at once.
		foreach (var product in _products) {
			if (product.SetBundleAsBought(bundle)) {
				isAllUnlocked |= product.CanUnlockAll;

				WriteBaseProductToCache(product.GetBaseProduct(bundle));
				return true;
			}
		}
		return false;
	}

	#endregion

    /// <summary>
    /// Returns an empty string for free or unknown products; otherwise the price of the product's
    /// current tier.
    /// </summary>
    public string GetLocalizedPrice(string productName) {
		if (!string.IsNullOrEmpty(productName)) {
			var product = _products.Find( (RENNOVIA.Services.IAP.IAPProduct obj) => 0 == string.CompareOrdinal(obj.productName, productName));
			if (product != null && !product.isFree) {
				return product.priceString;
			}
		}
		return string.Empty;
	}

	public IAPBaseProduct GetProductData(string productName) {
		if (!string.IsNullOrEmpty(productName)) {
			var product = _products.Find((IAPProduct obj) => 0 == string.CompareOrdinal(obj.productName, productName));
            if (product != null) {
                // Returns a copy of the current tier, so changing the result does not touch the
                // stored tier.
                return new IAPBaseProduct(product.currentTire);
            }
		}
		return null;
	}

    public bool UpdateProduct(IAPBaseProduct source) {
        // Because this is always true, the comparison below only tests isBought.
        const bool hasIAPShare = true;

        if (source == null || string.IsNullOrEmpty(source.bundle)) {
			return false;
		}
        foreach (var product in _products) {
            // The first product owning source.bundle takes the data. NonConsumable products take
            // the bought flag as given, and other types only OR it in.
            if(product.Copy(source)) {
                isAllUnlocked |= product.CanUnlockAll && product.isBought == hasIAPShare;

                // The source is cached rather than the merged tier, and WriteBaseProductToCache
                // skips it unless source itself is bought.
                WriteBaseProductToCache(source);
                return true;
            }
        }
		return false;
	}

	public void SendRestoreEvents() {
		//отправлять ивента о старых unlock могут в зависимости от ивента (iap_idle_restored)

		foreach (var product in _products) {
			// When isAllUnlocked is set, every product broadcasts; otherwise bought products do,
			// and free ones count as bought. Nothing is sent when no listener is registered for
			// the event.
			if (isAllUnlocked || product.isBought) {
				if (Messenger.eventTable.ContainsKey("mg_iapIdleRestored")) {
					Messenger.Broadcast<bool, string, bool, string>("mg_iapIdleRestored", true, product.productName, true, string.Empty);
				}
			}
		}
	}

	public List<IAPProduct> GetInAppProducts() {
		// Holds only paid products; the entries are the stored objects, not copies.
		var inAppProducts = new List<IAPProduct> (_products.Count);
		foreach(var product in _products) {
			if(!product.isFree) {
				inAppProducts.Add(product);
			}
		}
		return inAppProducts;
	}


    /// <summary>
    /// Gets all product names.
    /// </summary>
    /// <returns>The all product names.</returns>
    /// <param name="includeFree">Set true to include free.</param>
	public List<string> GetAllProductNames(bool includeFree = true) {
		// Null is returned only when the list itself is null; an empty list gives an empty result.
		if(_products != null) {
			var productsName = new List<string>(_products.Count);
			foreach (var product in _products) {
				if(includeFree || !product.isFree) {
					productsName.Add(product.productName);
				}
			}

			return productsName;
		}
		return null;
	}

	/// <summary>
	/// Gets all bought product names.
	/// </summary>
	/// <returns>All bought product names.</returns>
	/// <param name="includeFree">Set true to include free.</param>
	public List<string> GetAllBoughtProductNames(bool includeFree = true) {
		if(_products != null) {
			var productsName = new List<string>(_products.Count);
			foreach (var product in _products) {
				// isBought is true for free products, so with includeFree every free product is
				// listed as well.
				if(product.isBought) {
					if(includeFree || !product.isFree) {
						productsName.Add(product.productName);
					}
				}
			}

			return productsName;
		}
		return null;
	}

	public string GetInAppProductID(string productName) {
		if (!string.IsNullOrEmpty (productName)) {
			var product = _products.Find ((RENNOVIA.Services.IAP.IAPProduct obj) => 0 == string.CompareOrdinal (obj.productName, productName));
			if (product != null) {
				// Gives the bundle of the product's current tier, which can change with the
				// country code.
				return product.bundle;
			}
		}
		return string.Empty;
	}

	#region CountryCode
	public MageAppCountryCode CountryCode {
		get { 
			return _countryCode; 
		}
		set { 
			// Tiers are re-selected only when the value actually changes; the bool from
			// CountryCodeUpdate is discarded.
			if (_countryCode != value) {
				_countryCode = value;
				CountryCodeUpdate();
			}
		}
	}

	private bool CountryCodeUpdate() {
		bool update = false;
		if(_products != null) {
			foreach (var product in _products) {
				// Every product is updated, with no short-circuit; the result is true if any
				// product switched its current tier.
				update |= product.UpdateCountryCode(_countryCode);
			}
		}
		return update;
	}

	#endregion

	static void DebugUILog(params string[] text) {
	}

    public static void PrintAllProducts() {
    }

    void DoPrintAllProducts() {
    }
}

/*
 * A named product that groups one or more tiers, each an IAPBaseProduct with its own bundle. The
 * current tier, which defaults to the first, supplies price, description and bundle. The product
 * counts as bought when it is free or any tier is bought. UpdateCountryCode can move the current
 * tier to a bundle named in RemoteSettings. Copy and SetBundleAsBought find a tier by ordinal
 * bundle match and change only that tier.
 */
namespace RENNOVIA.Services.IAP {

	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[Serializable]
	public class IAPProduct
	{
		public string productName;
		public IAPProductType _productType;
        public bool CanUnlockAll = false;
		public bool Free = false;

		public List<IAPBaseProduct> tires = null;

		private MageAppCountryCode _countryCode;

		private IAPBaseProduct _currentTire = null;
		/// <summary>
		/// Falls back to the first tier on first read and keeps that choice until UpdateCurrentTire
		/// changes it; this needs at least one tier.
		/// </summary>
		public IAPBaseProduct currentTire 
		{ 
			get { 
				if (_currentTire == null && tires != null) {
					_currentTire = tires[0];
				}
				return _currentTire; 
			}
		}

		// ===================================================
		// config
		//

		public bool isFree { get { return Free; }}

		/// <summary>
		/// These pass-through properties all read from the current tier, not from the tier that was
		/// bought.
		/// </summary>
		public string priceString { get { return currentTire.priceString; }}

		public string description { get { return currentTire.description; }}

		public string bundle { get { return currentTire.bundle; }}

		public IAPProductType productType { get { return _productType; }}

		/// <summary>
		/// Free products always count as bought; otherwise any single bought tier is enough.
		/// </summary>
		public bool isBought {  get {
			if (isFree) {
				return true;
			}

			bool isBought = false;
			foreach (var tire in tires) {
				isBought |= tire.isBoughtOrActive;
			}
			return isBought;
		}}

		/// <summary>
		/// Starts with a single "dummy" tier so currentTire has something to return.
		/// </summary>
		public IAPProduct() {
			tires = new List<IAPBaseProduct>(1);
			tires.Add(new IAPBaseProduct("dummy"));
		}

		public IAPProduct(string name, IAPProductType productType, IAPBaseProduct baseProduct)
		{
			this.productName = name;
			this._productType = productType;
			this.tires = new List<IAPBaseProduct>(1);
			// Stores a copy, so later changes to baseProduct do not reach this product.
			tires.Add(new IAPBaseProduct(baseProduct));
		}

		public IAPProduct(string name, IAPProductType productType, string bundle) {
			this.productName = name;
			this._productType = productType;
			this.tires = new List<IAPBaseProduct>(1);
			tires.Add(new IAPBaseProduct(bundle));
		}

		bool isTabletSize {
			get {
				if (SysUtilsProxy.screenSize >= 6.8f) {
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns true only when a tier with that bundle exists and is not already the current
		/// one.
		/// </summary>
		private bool UpdateCurrentTire(string newBundle) {
			var newTire = tires.Find ( (IAPBaseProduct obj) => 0 == string.CompareOrdinal(newBundle, obj.bundle));
			if (newTire != null && (newTire != currentTire)) {
				_currentTire = newTire;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stores the code, but with only one tier it returns false without checking
		/// RemoteSettings. Otherwise it tries the key
		/// "&lt;appStore&gt;_iap_&lt;productName&gt;_&lt;country&gt;" first, then
		/// "&lt;appStore&gt;_iap_&lt;productName&gt;". A key naming the current or an unknown
		/// bundle makes UpdateCurrentTire false, so the next key is still tried.
		/// </summary>
		public bool UpdateCountryCode(MageAppCountryCode countryCode) {
			_countryCode = countryCode;
			if (tires.Count == 1) {
				return false;
			}

			var appStore =  PrjSettings.instance.activePlatformSettings.appStore;

			var newBundle = string.Empty;

			//проверка по стране
			newBundle = string.Empty;
			var strKeyCountryCode = appStore.ToString() + "_iap_" + productName + "_" + _countryCode.ConvertToString();
			if (RemoteSettings.HasKey(strKeyCountryCode)) {
				newBundle = RemoteSettings.GetString(strKeyCountryCode, string.Empty);
				if (!string.IsNullOrEmpty(newBundle) && UpdateCurrentTire(newBundle)) {
					return true;
				}
			}

			//иначе проверка bundle по названию
			newBundle = string.Empty;
			var strKeyDefault = appStore.ToString() + "_iap_" + productName;
			if (RemoteSettings.HasKey(strKeyDefault)) {
				newBundle = RemoteSettings.GetString(strKeyDefault, string.Empty);
				if (!string.IsNullOrEmpty(newBundle) && UpdateCurrentTire(newBundle)) {
					return true;
				}
			}
			return false;
		}

		public List<string> GetAllBundles() {
			// Lists bundles in tier order, duplicates included.
			var bundles = new List<string>(tires.Count);
			foreach(var baseProduct in tires) {
                bundles.Add(baseProduct.bundle);
			}
			return bundles;
		}

		public void CleanData() {
			foreach(var baseProduct in tires) {
				baseProduct.CleanData();
			}
		}

		/// <summary>
		/// Returns false for a null source, an empty bundle or no matching tier. The bundle check
		/// in CopyTo is turned off because the Find has already matched it.
		/// </summary>
		public bool Copy(IAPBaseProduct sourse) {
			if (sourse == null || string.IsNullOrEmpty(sourse.bundle)) {
				return false;
			}

			var baseProduct = tires.Find( (IAPBaseProduct obj) => 0 == string.CompareOrdinal(obj.bundle, sourse.bundle));
			if (baseProduct != null) {
                if (_productType == IAPProductType.NonConsumable) {
                    // NonConsumable tiers take the source's bought flag as it is, so it can also
                    // be cleared; other types only OR it in.
                    sourse.CopyTo(baseProduct, false, false, true);
                } else {
                    sourse.CopyTo(baseProduct, false, false);
                }

				return true;
			}
			return false;
		}

		public bool ContainBundle(string bundle) {
			return tires.FindIndex ((IAPBaseProduct obj) => 0 == string.CompareOrdinal (obj.bundle, bundle)) >= 0;
		}

		public IAPBaseProduct GetBaseProduct (string bundle)  {
			return tires.Find ((IAPBaseProduct obj) => 0 == string.CompareOrdinal (obj.bundle, bundle));
		}

		/// <summary>
		/// Only ever sets the flag to true; an empty or unknown bundle returns false and changes
		/// nothing.
		/// </summary>
		public bool SetBundleAsBought(string bundle) {
			if (!string.IsNullOrEmpty(bundle)) {
				var baseProduct = tires.Find((IAPBaseProduct obj) => 0 == string.CompareOrdinal(obj.bundle, bundle));
				if (baseProduct != null) {
					baseProduct.isBoughtOrActive = true;
					return true;
				}
			}
			return false;
		}
	}
}

/*
 * One purchasable store item, or tier, identified by its bundle. Only bundle and isBoughtOrActive
 * are serialized; price, title and receipt fields are [NonSerialized], so they live only in memory
 * and are left out of JsonUtility output. CopyTo and CopyDataFrom copy the same fields in opposite
 * directions, under the same three flags.
 */
namespace RENNOVIA.Services.IAP {
	using System;
	using UnityEngine;

	using ZalteRex.Analytics;

	[Serializable]
	public class IAPBaseProduct
	{
		public string bundle = string.Empty;
        [HideInInspector]
		public bool isBoughtOrActive = false;

		[NonSerialized, HideInInspector]
		public string priceString = string.Empty;
		[NonSerialized, HideInInspector]
		public string description = string.Empty;
		[NonSerialized, HideInInspector]
		public string title = string.Empty;
		[NonSerialized, HideInInspector]
		public string autoRenewing;
		[NonSerialized, HideInInspector]
		public string orderId;
		[NonSerialized, HideInInspector]
		public string purchaseTime;
		[NonSerialized, HideInInspector]
		public string transactionID;

		public IAPBaseProduct(string bundle = "dummy")
		{
			// A null or empty bundle becomes "dummy", so bundle is never empty after this
			// constructor.
			this.bundle = !string.IsNullOrEmpty(bundle)? bundle : "dummy";
		}

		/// <summary>
		/// Copies every field; source must not be null.
		/// </summary>
		public IAPBaseProduct(IAPBaseProduct source) 
		{
			bundle = source.bundle;
			isBoughtOrActive = source.isBoughtOrActive;

			priceString = source.priceString;
			description = source.description;
			title = source.title;
			autoRenewing = source.autoRenewing;
			orderId = source.orderId;
			purchaseTime = source.purchaseTime;
			transactionID = source.transactionID;
			}

		/// <summary>
		/// Clears everything except bundle, so the tier stays findable by its id.
		/// </summary>
		public void CleanData() {
			isBoughtOrActive = false;
			priceString = string.Empty;
			description = string.Empty;
			title = string.Empty;
			autoRenewing = string.Empty;
			orderId = string.Empty;
			purchaseTime = string.Empty;
			transactionID = string.Empty;
		}

        /// <summary>
        /// With checkBundle, a bundle mismatch returns false and leaves destination untouched.
        /// replayceBundle also copies the bundle. Without overrideIsBought the bought flag is ORed,
        /// so a bought destination stays bought. Example: destination true and this false gives
        /// true by default, but false with overrideIsBought.
        /// </summary>
        public bool CopyTo(IAPBaseProduct destination, bool checkBundle = true, bool replayceBundle = false, bool overrideIsBought = false) 
		{
			if (checkBundle && 0 != string.CompareOrdinal(this.bundle, destination.bundle))
			{
				return false;
			}

			if (replayceBundle)
			{
				destination.bundle = this.bundle;
			}

			if (overrideIsBought) {
				destination.isBoughtOrActive = this.isBoughtOrActive;
			} else {
				destination.isBoughtOrActive |= this.isBoughtOrActive;
			}
			destination.priceString = this.priceString;
			destination.description = this.description;
			destination.title = this.title;
			destination.autoRenewing = this.autoRenewing;
			destination.orderId = this.orderId;
			destination.purchaseTime = this.purchaseTime;
			destination.transactionID = this.transactionID;
			return true;
		}

		/// <summary>
		/// Mirrors CopyTo with this object as the destination; same flag rules and same false
		/// result on a bundle mismatch.
		/// </summary>
		public bool CopyDataFrom(IAPBaseProduct source, bool checkBundle = true, bool replayceBundle = false, bool overrideIsBought = false)
        {
			if (checkBundle && 0 != string.CompareOrdinal(source.bundle, this.bundle))
            {
				return false;
			}

			if (replayceBundle)
            {
				this.bundle = source.bundle;
			}

			if (overrideIsBought) {
				this.isBoughtOrActive = source.isBoughtOrActive;
			} else {
				this.isBoughtOrActive |= source.isBoughtOrActive;
			}
			this.priceString = source.priceString;
			this.description = source.description;
			this.title = source.title;
			this.autoRenewing = source.autoRenewing;
			this.orderId = source.orderId;
			this.purchaseTime = source.purchaseTime;
			this.transactionID = source.transactionID;

			return true;
		}
    
		/// <summary>
		/// Builds one "name: value;" line per field, including the NonSerialized ones.
		/// </summary>
		public override string ToString() {
			string result = String.Empty;
			result += "bundle: " + bundle + ";\n";
			result += "isBoughtOrActive:" + isBoughtOrActive + ";\n";
			result += "priceString:" + priceString + ";\n";
			result += "description:" + description + ";\n";
			result += "title:" + title + ";\n";
			result += "autoRenewing:" + autoRenewing + ";\n";
			result += "orderId:" + orderId + ";\n";
			result += "purchaseTime:" + purchaseTime + ";\n";
			result += "transactionID:" + transactionID + ";\n";
			return result;
		}
	}
}

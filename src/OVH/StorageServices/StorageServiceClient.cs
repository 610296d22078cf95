/*
 * Creates the client for the cloud storage that hosts the audio content. Create reads the account
 * id and the base address from remote settings, falling back to built-in values when either is
 * empty, and builds the container address from the two. The remote setting key names are built
 * once on first use and then kept in static fields.
 */
using System.IO.Compression;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using RESTClient;
using Azure.StorageServices;
using UnityEngine;

namespace OVH.StorageServices
{
	public sealed class StorageServiceClient : RestClient
	{
		string account;
		byte[] key;

		private StorageServiceClient(string url, string account) : base(url,false)
		{

			// An empty account is only logged; the field stays null and the object is still built.
			if (!string.IsNullOrEmpty (account)) {
				this.account = account;
			} else {
				Debug.LogError("No account!!!");
			}
		}

		static string _OVH_SERVER_ACC_KEY = string.Empty;
		static string OVH_SERVER_ACC_KEY { get {
				// A key name is built once and cached, but an empty result would be rebuilt on
				// every access.
				if(string.IsNullOrEmpty(_OVH_SERVER_ACC_KEY)) {
					_OVH_SERVER_ACC_KEY = new RennoviaAnalyticsKey("ss", "ovhAcc").SetStore().ToString();
				}
				return _OVH_SERVER_ACC_KEY;
			} }

		static string _OVH_SERVER_URL_KEY = string.Empty;
		static string OVH_SERVER_URL_KEY { get {
				if(string.IsNullOrEmpty(_OVH_SERVER_URL_KEY)) {
					_OVH_SERVER_URL_KEY = new RennoviaAnalyticsKey("ss", "ovhUrl").SetStore().ToString();
				}
				return _OVH_SERVER_URL_KEY;
			} }

		public string Account {
			get {
				return this.account;
			}
		}

		public byte[] Key {
			get {
				return this.key;
			}
		}

		public static StorageServiceClient Create()
		{
            // A non-empty remote setting wins; otherwise the fallback project id depends on the
            // app brand.
            string account_ = RemoteSettings.GetString (OVH_SERVER_ACC_KEY, string.Empty);
            if(string.IsNullOrEmpty(account_)) {
                if (PrjSettings.instance.brand == global::MageAppBrand.BELDERO)
                {
                    account_ = "YOUR_STORAGE_PROJECT_ID_BRAND";
                }
                else
                {
                    account_ = "YOUR_STORAGE_PROJECT_ID";
                }				
			}

			// For a base B and account abc the address is B + "AUTH_abc/U4D/", so a remote base
			// must end with a slash.
			string url_ = GetPrimaryEndpoint(account_);
			return new StorageServiceClient(url_, account_);
		}
		
		public StorageService GetBlobService()
		{
			// Each call returns a new StorageService built around this client.
			return new StorageService(this);
		}

		public string PrimaryEndpoint() {
			return GetPrimaryEndpoint (this.account);
		}

        static string GetPrimaryEndpoint(string account) {
			string url_ = RemoteSettings.GetString (OVH_SERVER_URL_KEY, string.Empty);
			// An unset or empty remote URL falls back to the built-in base address.
			if(string.IsNullOrEmpty(url_)) {
				url_ = "https://storage.de1.cloud.ovh.net/v1/";
			}
			return url_ + "AUTH_" + account + "/U4D/";
		}
    }
}

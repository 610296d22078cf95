/*
 * Loads and hands out one cross-promotion banner meant to follow an in-app purchase. Run records
 * the first purchased product, starts a seconds timer and begins loading, while Prewarm and
 * language changes start loading without recording anything. For each language a LangDataSet walks
 * the candidate app list, and each LoadBanner call requests one app's banner bundle. Failed
 * downloads, null bundles and failed prefabs call LoadBanner again to try the next app, until a
 * banner is built or the list runs out. RequestBanner returns null until then; on completion it
 * disables the banner in prefs, sends an analytics event and starts WaitAndRelease to destroy the
 * loaded banners.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RENNOVIA.RemoteAssets;
namespace RENNOVIA.Services.CrossPromotion{
	public class CrossInAppBannerLoader : MonoBehaviour {
		#region LOCAL DATA PROVIDER
		/// <summary>
		/// Loading state for one language: a cursor over the in-app candidate list plus the banner
		/// once built. appCounter starts at -1 so that the first GetNextApp moves to index 0.
		/// </summary>
		private class LangDataSet {
			public List<AppBundleInfo> appList;
			public int appCounter;
			public bool inProgress;
			public PromoBannerOriginal banner;
			private MageAppUILang _lang;
			
			public LangDataSet (MageAppUILang lang) {
				_lang = lang;
				appList = GlobalSingletonBehaviour<CrossPromoStateController>.instance.GetInappAppList (lang);
				appCounter = -1;
				inProgress = true;
				banner = null;
			}
			/// <summary>
			/// With an empty list the set is not complete at first, because -1 &gt;= 0 is false;
			/// the first GetNextApp moves the counter to 0, which makes it complete and returns
			/// null.
			/// </summary>
			public bool isCompleted {
				get {
					return (banner != null || appCounter >= appList.Count);
				}
			}
			/// <summary>
			/// Skips apps that are not legit for this language and returns the first legit one, or
			/// null once the cursor reaches Count. Example with three apps where only index 2 is
			/// legit: from -1 the counter goes 0, 1, 2 and returns appList[2]; the next call moves
			/// it to 3 and returns null.
			/// </summary>
			public AppBundleInfo GetNextApp () {
				while (appCounter < appList.Count) { 
					appCounter++;
					if (appCounter >= appList.Count) {
						break; // finish
					}
					if (appList[appCounter].IsLegit (_lang)) {
						break;
					}
				}
				
				if (appCounter >= appList.Count) {
					return null;
				} else {
					return appList[appCounter];
				}
			}
		}
		#endregion
		
		private CrossBundleManager _bundleLoader;
		/// <summary>
		/// One entry per language ever loaded. Entries are never removed, so a language that ran
		/// out of apps without a banner stays complete.
		/// </summary>
		private Dictionary <MageAppUILang, LangDataSet> _loadingData = new Dictionary<MageAppUILang, LangDataSet>();
		private PromoBannerCopy _activeBannerCopy;
		
		// timer
		private const string _productNameKey = "banner.inapp.product";
		private const string _bannerIsDisabledKey = "banner.inapp.disabled";
		/// <summary>
		/// _seconds counts whole seconds while _runTimer is set and is sent with the shown-banner
		/// event. It is kept in PlayerPrefs under this key directly, not through the prefixed prefs
		/// wrapper.
		/// </summary>
		private const string _timerKey = "banner.inapp.timer";
		private int _seconds;
		private float _ticker;
		private bool _runTimer;
		
		/// <summary>
		/// Once RequestBanner sets this and saves it, both RequestBanner and RunLoader return
		/// early, so at most one banner copy is handed out while the saved prefs persist.
		/// </summary>
		public bool BannerDisplayIsDisabled {
			get {
				return CPMgLocalPrefsWrapper.GetBool (_bannerIsDisabledKey, false);
			}
		}
		
		public void Prewarm () {
			if (AppSettings.instance.promo.logInappBanner) {
				Debug.Log ("CP/Inapp banner: Called Prewarm At " + Time.time);
			}
			RunLoader ();
		}

		/// <summary>
		/// Only the first product ever registered counts: if a name is already stored, later
		/// purchases are logged and ignored. The name is saved to file at once so it survives a
		/// restart, and this is the only place the timer is started.
		/// </summary>
		public void Run (string productName) {
			if (AppSettings.instance.promo.logInappBanner) {
				Debug.Log ("CP/Inapp banner: Called RegisterInappPurchase(" + productName + ") At " + Time.time);
			}
			string oldProductName = CPMgLocalPrefsWrapper.GetString (_productNameKey, string.Empty);
			if (string.IsNullOrEmpty (oldProductName)) {
				if (AppSettings.instance.promo.logInappBanner) {
					Debug.Log ("CP/Inapp banner: RegisterInappPurchase - registering new purchase. At " + Time.time);
				}
				CPMgLocalPrefsWrapper.SetString (_productNameKey, productName);
				CPMgLocalPrefsWrapper.TriggerSaveToFile ();
				
				CPUnityAnalyticsWrapper.SendEvent ("banner.inapp.", new Dictionary <string, object>() {
					{"action", "buy"},
					{"product", productName}
				});
				_runTimer = true;
				RunLoader ();
			} else {
				if (AppSettings.instance.promo.logInappBanner) {
					Debug.Log ("CP/Inapp banner: RegisterInappPurchase failed - purchase '" + oldProductName + "' was registered first. At " + Time.time);
				}
			}
		}
		
		/// <summary>
		/// Meant to be polled. It returns null while the banner is disabled, when no purchase is
		/// registered, or while loading for the current language is unfinished; a language not seen
		/// before starts loading here. Once loading completes, the banner is disabled and saved
		/// before the copy is made, so a finished list with no banner also uses up the single
		/// request.
		/// </summary>
		public PromoBannerCopy RequestBanner () {
			if (AppSettings.instance.promo.logInappBanner) {
				Debug.Log ("CP/Inapp banner: RequestBanner() at " + Time.time);
			}
			if (BannerDisplayIsDisabled) {
				if (AppSettings.instance.promo.logInappBanner) {
					Debug.Log ("CP/Inapp banner: banner is disabled! At " + Time.time);
				}
				return null;
			}
			string productName = CPMgLocalPrefsWrapper.GetString (_productNameKey, string.Empty);
			if (string.IsNullOrEmpty (productName)) {
				if (AppSettings.instance.promo.logInappBanner) {
					Debug.Log ("CP/Inapp banner: RequestBanner - no product name registered! At " + Time.time);
				}
				return null;
			}
			var lang = GlobalSingletonBehaviour<AppState>.instance.currentLang;
			if (!_loadingData.ContainsKey (lang)) {
				if (AppSettings.instance.promo.logInappBanner) {
					Debug.Log ("CP/Inapp banner: RequestBanner - new unprocessed language discovered! We'll keep loading. At " + Time.time);
				}
				LoadBanner (lang);
				return null;
			}
			if (!_loadingData [lang].isCompleted) {
				if (AppSettings.instance.promo.logInappBanner) {
					Debug.Log ("CP/Inapp banner: RequestBanner - still loading! At " + Time.time);
				}
				return null;
			}
			CPMgLocalPrefsWrapper.SetBool (_bannerIsDisabledKey, true);
			CPMgLocalPrefsWrapper.TriggerSaveToFile ();
			_runTimer = false;
			// The caller gets the copy, while the original stays under this object until
			// WaitAndRelease destroys it.
			_activeBannerCopy = (_loadingData [lang].banner == null ? null : _loadingData [lang].banner.ShowInAppBanner ());
			if (AppSettings.instance.promo.logInappBanner) {
				Debug.Log ("CP/Inapp banner: RequestBanner final request " + (_activeBannerCopy != null) + ". At " + Time.time);
			}
			if (_activeBannerCopy != null) {
				CPUnityAnalyticsWrapper.SendEvent ("banner.inapp.", new Dictionary <string, object>() {
					{"tag", _loadingData[lang].banner.appTag},
					{"product", productName},
					{"timer", _seconds.ToString ()}
				});
			} else {
				CPUnityAnalyticsWrapper.SendEvent ("banner.inapp.", new Dictionary <string, object>() {
					{"action", "noApps"},
					{"product", productName}
				});
			}
			// The handler is removed here as well as in OnDestroy, so a later language change
			// cannot start more loading once the single request is used.
			StartCoroutine (WaitAndRelease ());
			GlobalSingletonBehaviour<AppState>.instance.AppLanguageChanged -= OnAppLanguageChanged;
			return _activeBannerCopy;
		}
		
		
		
		#region PRIVATES
		/// <summary>
		/// Starts loading for the current language unless the banner has already been used up.
		/// </summary>
		private void RunLoader () {
			if (BannerDisplayIsDisabled) {
				if (AppSettings.instance.promo.logInappBanner) {
					Debug.Log ("CP/Inapp banner: ProcessInputData - banner display is disabled! At " + Time.time);
				}
				return;
			}
			LoadBanner (GlobalSingletonBehaviour<AppState>.instance.currentLang);
		}
		
		/// <summary>
		/// Each call requests at most one bundle, and a completed set returns at once. Every
		/// failure path (download failed, null bundle, missing asset, failed instantiation) calls
		/// back into this method, which moves to the next legit app. The chain ends when a banner
		/// is built or GetNextApp returns null.
		/// </summary>
		private void LoadBanner (MageAppUILang lang) {
			if (AppSettings.instance.promo.logInappBanner) {
				Debug.Log ("CP/Inapp banner: LoadBanner(" + lang + ") at " + Time.time);
			}
			if (!_loadingData.ContainsKey (lang)) {
				_loadingData.Add (lang, new LangDataSet (lang));
			}
			if (_loadingData [lang].isCompleted) {
				if (AppSettings.instance.promo.logInappBanner) {
					Debug.Log ("CP/Inapp banner: LoadBanner - banner is ready. At " + Time.time);
				}
				return;
			}
			if (_bundleLoader == null) {
				_bundleLoader = CrossBundleManager.GetInstance ();
			}
			AppBundleInfo appData = _loadingData [lang].GetNextApp ();
			if (appData == null) {
				return;
			}
			if (AppSettings.instance.promo.logInappBanner) {
				Debug.Log ("CP/Inapp banner: Loading(" + lang + ", " + appData.appTag + ") at " + Time.time);
			}
			_bundleLoader.GetAssetBundleWithCallbacks (appData.GetBannerAssetBundleName (lang),
				(BundleDownloadEventArgs args) => {
					StartCoroutine (LoadItemAsync (lang, appData, args.bundle));
				},
				(BundleDownloadEventArgs args) => {
					OnDownloadFailed (lang, appData);
				}
			);
		}
		
		private IEnumerator LoadItemAsync (MageAppUILang lang, AppBundleInfo appData, AssetBundle bundle) {
			if (AppSettings.instance.promo.logInappBanner) {
				Debug.Log ("CP/Inapp banner: Processing loaded banner (" + lang + ", " + appData.appTag + ") at " + Time.time);
			}
			if (bundle == null) {
				if (AppSettings.instance.promo.logInappBanner) {
					Debug.Log ("CP/Inapp banner: Processing loaded banner failed since bundle is empty at " + Time.time);
				}
				LoadBanner (lang);
				yield break;
			}
			
			// The prefab is looked up by the app tag, so a bundle whose asset has another name
			// counts as a failure and the next app is tried.
			AssetBundleRequest request = bundle.LoadAssetAsync<GameObject> (appData.appTag);
			yield return request;
			
			if (request.asset == null) {
				if (AppSettings.instance.promo.logInappBanner) {
					Debug.Log ("CP/Inapp banner: Processing loaded banner failed (can not load prefab form bundle) at " + Time.time);
				}
				LoadBanner (lang);
				yield break;
			}
			
			var prefab = Instantiate (request.asset) as GameObject;
			if (prefab == null) {
				if (AppSettings.instance.promo.logInappBanner) {
					Debug.Log ("CP/Inapp banner: Processing loaded banner failed (instantiation failed) at " + Time.time);
				}
				LoadBanner (lang);
				yield break;
			}
			
			CrossUtils.SetParent (prefab.transform, transform, true);
			
			// The instance is moved under a new holder named from the tag and language. The
			// PromoBannerOriginal goes on the holder, and assigning it to the data set is what
			// makes isCompleted true.
			var bannerName = StringUtility.GetBannerObjName (appData.appTag, lang);
			prefab.name = bannerName;
			var pObj = new GameObject (bannerName);
			CrossUtils.SetParent (pObj.transform, transform, true);
			CrossUtils.SetParent (prefab.transform, pObj.transform, true);

			var ctrlComp = CrossUtils.SafeAddComponent <PromoBannerOriginal> (pObj);
			ctrlComp.appTag = appData.appTag;
			_loadingData [lang].banner = ctrlComp;
			
			if (AppSettings.instance.promo.logInappBanner) {
				Debug.Log ("CP/Inapp banner: Banner (" + lang + ", " + appData.appTag + ") is ready at " + Time.time);
			}
		}
		
		/// <summary>
		/// Checks once a second until _activeBannerCopy reads as null, so with a null copy the
		/// release happens at once. It then drops the bundle manager reference and destroys the
		/// banner holder of every language.
		/// </summary>
		private IEnumerator WaitAndRelease () {
			while (_activeBannerCopy != null) {
				yield return new WaitForSeconds (1.0f);
			}
			_bundleLoader = null;
			if (AppSettings.instance.promo.logInappBanner) {
				Debug.Log ("CP/Inapp banner: Destroy everything! At " + Time.time);
			}
			foreach (var lang in _loadingData) {
				if (lang.Value.banner != null) {
					Destroy (lang.Value.banner.gameObject);
				}
			}
		}
		
		/// <summary>
		/// Changes from NONE are ignored. Any other change starts loading for the new language
		/// through Prewarm, which still respects the disabled flag.
		/// </summary>
		private void OnAppLanguageChanged (LanguageChangedEventArgs args) {
			if (args.PreviousLanguage == MageAppUILang.NONE) {
				return;
			}
			if (AppSettings.instance.promo.logInappBanner) {
				Debug.Log ("CP/Inapp banner: Language has changed!! At " + Time.time);
			}
			Prewarm ();
		}
		
		/// <summary>
		/// Before retrying, any GameObject found under the loader name derived from this bundle
		/// name is destroyed; LoadBanner then advances to the next app.
		/// </summary>
		private void OnDownloadFailed (MageAppUILang lang, AppBundleInfo appData) {
			if (AppSettings.instance.promo.logInappBanner) {
				Debug.Log ("CP/Inapp banner: OnDownloadFailed(" + lang + ") at " + Time.time);
			}
			var loaderName = StringUtility.GetInappBundleLoaderName (appData.GetBannerAssetBundleName (lang));
			var loaderObj = GameObject.Find (loaderName);
			if (loaderObj != null) {
				Destroy (loaderObj);
			}
			LoadBanner (lang);
		}
		
		#region UNITY STUFF
		private void Awake () {
			GlobalSingletonBehaviour<AppState>.instance.AppLanguageChanged += OnAppLanguageChanged;
			// The seconds count resumes from PlayerPrefs, so it carries across sessions. It only
			// advances while _runTimer is set, which Run sets and RequestBanner clears.
			_seconds = PlayerPrefs.GetInt (_timerKey, 0);
		}
		
		private void Update () {
			if (!_runTimer) {
				return;
			}
			// Whole seconds come from accumulated deltaTime, and the ticker resets to zero on each
			// tick, so the excess is dropped. For example, 0.98 + 0.05 = 1.03 counts one second
			// and restarts at 0, losing 0.03.
			_ticker += Time.deltaTime;
			if (_ticker >= 1.0f) {
				_seconds++;
				PlayerPrefs.SetInt (_timerKey, _seconds);
				_ticker = 0.0f;
			}
		}
		
		private void OnDestroy () {
			GlobalSingletonBehaviour<AppState>.instance.AppLanguageChanged -= OnAppLanguageChanged;
		}
		#endregion
		#endregion
	}
}

/*
 * Downloads promo icons and their banners for a language, one app at a time, and hands each icon
 * to listeners. RunDownloader starts one coroutine per language. It waits for CrossManager to
 * initialize, then walks the promo app list up to the requested number of places. A per-language
 * busy flag serializes the work: it is set before each icon request and cleared when the icon is
 * processed, when loading fails, or when the bundle manager reports a failed download. Each
 * processed icon raises DownloadedIconEvent and then requests its banner, which is attached to the
 * icon once loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using RENNOVIA.RemoteAssets;
namespace RENNOVIA.Services.CrossPromotion{
	public class CrossLoadingSequence : MonoBehaviour {
		public delegate void IconDownloadEventHandler (PromoIconOriginal iconCtrlComp);
		
		public event IconDownloadEventHandler DownloadedIconEvent;
		
		private CrossBundleManager _bundleLoader;
		
		/// <summary>
		/// A key is present once a run has started for that language, and its value is true while
		/// an item is in flight. ClearLangData removes the key, which stops the running coroutine
		/// at its next check and lets RunDownloader start that language again.
		/// </summary>
		private Dictionary <MageAppUILang, bool> _requestedLangsLoaderState;
		
		/// <summary>
		/// Zero or negative places, or a language already requested, are ignored. For example,
		/// calling RunDownloader(lang, 3) twice starts one coroutine unless ClearLangData(lang) ran
		/// in between.
		/// </summary>
		public void RunDownloader (MageAppUILang lang, int numberOfPlaces) {
			if (_requestedLangsLoaderState == null) {
				_requestedLangsLoaderState = new Dictionary <MageAppUILang, bool>();
			}
			if (AppSettings.instance.promo.logCP) {
				Debug.Log ("CrossManager/loading: building sequence for lang = " + lang + " and for " + numberOfPlaces + " places " + (numberOfPlaces <= 0) + " || " + _requestedLangsLoaderState.ContainsKey (lang) + " at " + Time.time);
			}
			if (numberOfPlaces <= 0 || _requestedLangsLoaderState.ContainsKey (lang)) {
				return;
			}
			_requestedLangsLoaderState.Add (lang, false);
			StartCoroutine (LoadAllPromosConsequentially (lang, numberOfPlaces));
		}
		
		public void ClearLangData (MageAppUILang lang) {
			if (_requestedLangsLoaderState == null) {
				_requestedLangsLoaderState = new Dictionary <MageAppUILang, bool>();
			}
			if (_requestedLangsLoaderState.ContainsKey (lang)) {
				_requestedLangsLoaderState.Remove (lang);
			}
		}
		

		
		private IEnumerator LoadAllPromosConsequentially (MageAppUILang lang, int numberOfPlaces) {
			while (!GlobalSingletonBehaviour<CrossManager>.instance.initialized) {
				yield return new WaitForEndOfFrame ();
			}
			List <AppBundleInfo> availableTags = GlobalSingletonBehaviour<CrossPromoStateController>.instance.GetPromoAppList (lang);
			// Places beyond the list length are skipped, so with 5 places and 3 apps only 3 icons
			// load.
			for (int i=0; i < numberOfPlaces; ++i) {
				if (i < availableTags.Count) {
					// Waits frame by frame for the previous item of this language to clear the
					// flag.
					while (_requestedLangsLoaderState.ContainsKey (lang) && _requestedLangsLoaderState [lang]) {
						yield return new WaitForEndOfFrame ();
					}
					if (!_requestedLangsLoaderState.ContainsKey (lang)) {
						break;
					}
					_requestedLangsLoaderState [lang] = true;
					
					LoadIcon (lang, availableTags [i]);
				}
			}
		}
		
		/// <summary>
		/// The language is recovered from the failed bundle's name, and that language's flag is
		/// cleared so its sequence can move on.
		/// </summary>
		private void OnDownloadFailed (BundleDownloadEventArgs args) {
			var lang = StringUtility.GetLangFromBundleName (args.bundleName);
			if (_requestedLangsLoaderState.ContainsKey (lang)) {
				_requestedLangsLoaderState [lang] = false;
			}
		}
		
		#region ICON & BANNER LOADING
		private void LoadIcon (MageAppUILang lang, AppBundleInfo appData) {
			if (_bundleLoader == null) {
				_bundleLoader = CrossBundleManager.GetInstance ();
			}
			_bundleLoader.GetAssetBundleWithCallback (appData.GetIconAssetBundleName (lang),
				(BundleDownloadEventArgs args) => {
					StartCoroutine (
						LoadItemAsync (lang, appData, args.bundle, (l, d, p, c) => {
							ProcessIcon (l, d, p, c);}
						)
					);
				}
			);
		}
		private void LoadBanner (MageAppUILang lang, AppBundleInfo appData, PromoIconOriginal iconCtrlComp) {
			_bundleLoader.GetAssetBundleWithCallback (appData.GetBannerAssetBundleName (lang),
				(BundleDownloadEventArgs args) => {
					StartCoroutine (
						LoadItemAsync (lang, appData, args.bundle, (l, d, p, c) => {
							ProcessBanner (l, d, p, c);}, iconCtrlComp
						)
					);
				}
			);
		}
		
		/// <summary>
		/// Icons and banners share this path. A null bundle, a missing asset named by the app tag,
		/// or failed instantiation clears the busy flag and stops. Otherwise the instance is
		/// parented here and passed to the callback together with the optional icon.
		/// </summary>
		private IEnumerator LoadItemAsync (MageAppUILang lang, AppBundleInfo appData, AssetBundle bundle, Action <MageAppUILang, AppBundleInfo, GameObject, PromoIconOriginal> callback, PromoIconOriginal iconCtrlComp = null) {
			if (bundle == null) {
				_requestedLangsLoaderState [lang] = false; yield break; // lets the next item of the language load
			}
			
			AssetBundleRequest request = bundle.LoadAssetAsync<GameObject> (appData.appTag);
			yield return request;
			
			if (request.asset == null) {
				_requestedLangsLoaderState [lang] = false; yield break;
			}
			
			var prefab = Instantiate (request.asset) as GameObject;
			if (prefab == null) {
				_requestedLangsLoaderState [lang] = false; yield break;
			}
			
			CrossUtils.SetParent (prefab.transform, transform, true);
			if (callback != null) {
				callback (lang, appData, prefab, iconCtrlComp);
			}
		}
		
		private void ProcessIcon (MageAppUILang lang, AppBundleInfo appData, GameObject prefab, PromoIconOriginal iconCtrlComp) {
			var iconName = StringUtility.GetIconObjName (appData.appTag, lang);
			prefab.name = iconName;
			var pObj = new GameObject (iconName);
			CrossUtils.SetParent (pObj.transform, transform, true);
			CrossUtils.SetParent (prefab.transform, pObj.transform, true);

			var ctrlComp = CrossUtils.SafeAddComponent <PromoIconOriginal> (pObj);
			ctrlComp.Init (appData.appTag, lang);

			// Listeners receive the icon before its banner is requested. The flag is cleared last,
			// so the next icon may start while this banner is still downloading.
			DownloadedIconEvent (ctrlComp);
			LoadBanner (lang, appData, ctrlComp);
			_requestedLangsLoaderState [lang] = false;
		}
		
		private void ProcessBanner (MageAppUILang lang, AppBundleInfo appData, GameObject prefab, PromoIconOriginal iconCtrlComp) {
			_requestedLangsLoaderState [lang] = false;
			
			var bannerName = StringUtility.GetBannerObjName (appData.appTag, lang);
			prefab.name = bannerName;
			var pObj = new GameObject (bannerName);
			CrossUtils.SetParent (pObj.transform, transform, true);
			CrossUtils.SetParent (prefab.transform, pObj.transform, true);

			var ctrlComp = CrossUtils.SafeAddComponent <PromoBannerOriginal> (pObj);
			ctrlComp.appTag = appData.appTag;

			// The banner reaches its icon through the component that ProcessIcon passed along via
			// LoadBanner.
			if (iconCtrlComp != null) {
				iconCtrlComp.AssignLoadedBanner (ctrlComp);
			}
		}
		#endregion

		#region UNITY METHODS
		/// <summary>
		/// Subscribes to the manager's download failures so that a failed request frees its
		/// language; OnDestroy removes the subscription.
		/// </summary>
		void Start () {
			_bundleLoader = CrossBundleManager.GetInstance ();
			_bundleLoader.DownloadFailed += OnDownloadFailed;
			if (Caching.cacheCount > 0) { //Check to see if we have at least one cache
				Cache c = Caching.GetCacheAt (0);
				if (c.valid) {
					c.expirationDelay = 604800; // 7 days
				}
			}
		}
		
		void OnDestroy () {
			if (_bundleLoader != null) {
				_bundleLoader.DownloadFailed -= OnDownloadFailed;
			}
		}
		#endregion
	}
}

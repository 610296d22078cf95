/*
 * Downloads one cross-promotion asset bundle, reports the outcome through two events, and retries
 * every ten minutes after a failure. Run builds the bundle's URL once, keeps the object alive
 * across scene loads and starts PerformDownload, which asks FileLoader for the bundle on the
 * CROSS_PROMO set. The completion callback either finishes and destroys the loader's GameObject,
 * or hands off to OnBundleDownloadFailed. That method raises DownloadFailed and starts a coroutine
 * that waits and downloads again. _isDownloading and _waitingToRepeatRequest allow one request and
 * one pending retry at a time.
 */
using RENNOVIA.FileStorage;
using RENNOVIA.RemoteAssets;
using System.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RENNOVIA.Services.CrossPromotion
{
    public class CrossBundleLoader : MonoBehaviour
    {
        public event BundleDownloadEventHandler DownloadCompleted;
        public event BundleDownloadEventHandler DownloadFailed;

        private string _fullBundleName;
        private string _url;
        private bool _isDownloading;
        private bool _waitingToRepeatRequest;

        public void Run(string bundleName)
        {
            // Once _fullBundleName is set, any further Run call on this loader is ignored, so one
            // loader serves one bundle.
            if (string.IsNullOrEmpty(bundleName) || !string.IsNullOrEmpty(_fullBundleName))
                return;

            DontDestroyOnLoad(gameObject);
            _fullBundleName = bundleName + ".unity3d";
            // The path is the container, then "release", then the short name from
            // StringUtility.GetShortBundle, then the file name with .unity3d.
            _url = string.Format("{0}/{1}/{2}/{3}",
                                 Client.AppCommunicationContainer,
                                 "release",
                                 StringUtility.GetShortBundle(bundleName),
                                 _fullBundleName);
            if (AppSettings.instance.promo.logCP)
                Debug.Log("CrossManager/loading: run loader for " + _url + " at " + Time.time);
                                 
            PerformDownload();
        }

        void PerformDownload()
        {
            // Blocks a second request while one is still open; the flag is cleared on failure and
            // after the completion handling.
            if (_isDownloading)
                return;

            _isDownloading = true;
            FileLoader.GetAssetBundle(FileLoader.LoadSet.CROSS_PROMO, OnAssetBundleDownloadComplete, _url, new Hash128(1u, 1u, 1u, 1u), 0u);
        }

        private void OnAssetBundleDownloadComplete(RESTClient.IRestResponse<AssetBundle> response)   
        {
            if (response.IsError)
            {
                OnBundleDownloadFailed(new BundleDownloadEventArgs(_fullBundleName, response.ErrorMessage + response.StatusCode, 0f, 0f, null));
                Debug.Log(response.ErrorMessage + " Status code: " + response.StatusCode);
                return;
            }

            // With no DownloadCompleted subscriber, or when CrossBundleManager reports the bundle
            // as already loaded, the bundle is not passed on and the loader just destroys itself.
            if (DownloadCompleted != null && !CrossBundleManager.CheckBundleLoaded(_fullBundleName))
            {
                AssetBundle assetBundle = response.Data;
                if (assetBundle == null)
                {
                    OnBundleDownloadFailed(new BundleDownloadEventArgs(_fullBundleName, response.ErrorMessage, 0f, 0f, null));
                    return;
                }
                else
                {
                    if (AppSettings.instance.promo.logCP)
                        Debug.Log("CrossManager/loading: download succeeded for " + _url + " at " + Time.time);

                    // The event args carry the loaded bundle's own name rather than
                    // _fullBundleName, with progress set to 1.
                    DownloadCompleted(new BundleDownloadEventArgs(assetBundle.name, string.Empty, 0f, 1f, assetBundle));
                }
            }

            _isDownloading = false;
            // Only this path destroys the object; the failure paths return earlier, so the object
            // stays alive for the retry coroutine.
            Destroy(gameObject);
        }

        private void OnBundleDownloadFailed(BundleDownloadEventArgs args)
        {
            _isDownloading = false;
            // A failure that arrives while a retry is already pending raises no event and
            // schedules nothing more.
            if (_waitingToRepeatRequest)
                return;

            _waitingToRepeatRequest = true;
            if (AppSettings.instance.promo.logCP)
                Debug.Log("CrossManager/loading: download failed for " + _url + " at " + Time.time);

            if (DownloadFailed != null)
                DownloadFailed(args);

            StartCoroutine(WaitAndRestartBundleLoader());
        }

        IEnumerator WaitAndRestartBundleLoader()
        {
            // 600 seconds is ten minutes. If the repeated download also fails, another wait is
            // scheduled, so retries go on until a download succeeds.
            yield return new WaitForSeconds(600f);
            _waitingToRepeatRequest = false;
            PerformDownload();
        }
    }
}

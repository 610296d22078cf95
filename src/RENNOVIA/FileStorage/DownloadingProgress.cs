/*
 * Tracks one asset bundle download from the first send to the final result, retrying failed
 * attempts after a delay and timing the whole run. The first constructor sends the given request
 * at once. Each completion is read as an AssetBundle and passed to OnResponseResult. That method
 * either finishes, raising OnComplited, or raises OnRetry, swaps in a request from the creator and
 * starts ReTryCaller on the AppState singleton, which waits AttemptsDelay and sends it. The second
 * constructor wraps a bundle already at hand and starts finished. Attempts, AttemptsPast,
 * noConnection and the start and end times are shared by every attempt of one run.
 */
using System.Collections;
using System.Net;
using RESTClient;
using UnityEngine;

namespace RENNOVIA.FileStorage
{
    public class DownloadingProgress
    {        
        public delegate void OnComplitedContainer(DownloadingProgress downloadingProgress);
        public delegate void OnRetryContainer(DownloadingProgress downloadingProgress); 

        /// <summary>
        /// Backing delegates for the events below; OnResponseResult invokes them directly.
        /// </summary>
        private OnComplitedContainer OnComplitedEvent;
        private OnRetryContainer OnRetryEvent;

        public event OnComplitedContainer OnComplited
        {
            add
            {
                OnComplitedEvent += value;
            }
            remove
            {
                OnComplitedEvent -= value;
            }
        }
        public event OnRetryContainer OnRetry
        {
            add
            {
                OnRetryEvent += value;
            }
            remove
            {
                OnRetryEvent -= value;
            }
        }

        /// <summary>
        /// Set true only when the run ends for good, so result may still be null at that point.
        /// </summary>
        public bool isDone { get; private set; }
        public float progress {
            get
            {
                // Reads whichever request is current, so after a retry it restarts from the new
                // request's value.
                if (restRequest == null) return isDone ? 1f : 0f;
                return restRequest.Request.downloadProgress;
            }
        }
        public HttpStatusCode responseCode { get; private set; }
        public BundleInfo bundleInfo
        { 
            get
            {
                return new BundleInfo(bundleVersion.Name, bundleVersion.Subpath);
            }
        }
        public string name {
            get
            {
                return bundleVersion.Name.Substring(0); 
            }
        }
        public string bundleSubpath
        {
            get
            {
                return bundleVersion.Subpath;
            }            
        }

        public AssetBundle result { get; private set; }

        public int Attempts { get; private set; }
        public int AttemptsPast { get; private set; }
        public float AttemptsDelay { get; private set; }

        /// <summary>
        /// Share of finished attempts made while the device reported a connection. For example,
        /// with 3 attempts past and 1 unreachable, integer math gives 100 - 300/3 = 0? No: 100 -
        /// (1*100)/3 = 100 - 33 = 67. noConnection only grows after AttemptsPast has been
        /// incremented, so the division always sees at least 1.
        /// </summary>
        public int ConnectionQuality
        {
            get
            {
                if (noConnection == 0) return 100;
                else return Mathf.Clamp(100 - (noConnection * 100) / AttemptsPast, 0, 100);
            }
        }

        private BundleVersion bundleVersion;
        private float startTime;
        private float endTime;
        private int noConnection = 0;
        private RestRequest restRequest;
        /// <summary>
        /// Builds a fresh request for each retry; without it only one attempt is made.
        /// </summary>
        private System.Func<RestRequest> requestCreator;

        public DownloadingProgress(RestRequest restRequest, BundleVersion bundleVersion, System.Func<RestRequest> requestCreator, int attempts = 120, float attemptsDelay = 5f)
        {
            this.restRequest = restRequest;

            this.isDone = false;
            this.responseCode = 0;
            this.bundleVersion = bundleVersion;
            this.result = null;
            // Attempts is kept at least 1 and the delay is never negative. A null creator forces a
            // single attempt, since there would be no way to build the next request.
            this.Attempts = (attempts >= 1) ? attempts: 1;
            this.AttemptsDelay = !(attemptsDelay < 0) ? attemptsDelay : 0;
            this.AttemptsPast = 0;
            if (requestCreator == null) this.Attempts = 1;
            else this.requestCreator = requestCreator;

            this.startTime = Time.realtimeSinceStartup;
            this.endTime = default(float);

            // Sending starts during construction. When the operation completes, the response is
            // read as an AssetBundle and handed to OnResponseResult.
            this.restRequest.Send().completed += 
            (x) => restRequest.GetAssetBundle(OnResponseResult);
        }

        /// <summary>
        /// Wraps a bundle obtained without downloading. It is finished at once, with code OK when
        /// the bundle is present and 0 when it is null, no attempts, and no event raised.
        /// </summary>
        public DownloadingProgress(BundleVersion bundleVersion, AssetBundle assetBundle)
        {
            this.isDone = true;
            this.bundleVersion = bundleVersion;
            if (assetBundle == null)
            {
                this.responseCode = 0;
                this.result = null;
            }
            else
            {
                this.responseCode = HttpStatusCode.OK;
                this.result = assetBundle;
            }
            this.AttemptsPast = 0;
            this.Attempts = 0;
            this.AttemptsDelay = 0f;
            this.startTime = Time.realtimeSinceStartup;
            // Equal start and end times make TimePast report 0 for this case.
            this.endTime = startTime;
        }

        public float TimePast
        {
            get
            {
                // A zero endTime means the run is still going, so the elapsed time keeps growing;
                // once endTime is set, the value is frozen.
                if (endTime == 0) return Time.realtimeSinceStartup - startTime;
                else return endTime - startTime;
            }
        }

        /// <summary>
        /// Releases the current request if the object is collected while still holding one.
        /// </summary>
        ~DownloadingProgress()
        {
            if (restRequest != null) restRequest.Dispose();
        }

        public void StopAndDispose()
        {
            if (this == null) return;

            // Recording endTime freezes TimePast at the moment of stopping.
            this.endTime = Time.realtimeSinceStartup;

            if (restRequest != null) restRequest.Dispose();
        }

        private void ReTry()
        {
            if (this == null) return;

            // Returns to the in-progress state, then sends the replacement request that
            // OnResponseResult stored.
            this.isDone = false;
            this.responseCode = 0;
            this.result = null;

            restRequest.Send().completed += 
            (x) => restRequest.GetAssetBundle(OnResponseResult);
        }

        private void OnResponseResult(IRestResponse<AssetBundle> restResponse)
        {
            if (this == null) return;

            // Counted before any decision, so the checks below include the attempt that just
            // finished.
            AttemptsPast++;

            if (restResponse.Data == null)
            {
                // A 404 ends the run at once without retrying. Attempts and the delay are zeroed
                // to show that none remain.
                if (restResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    this.isDone = true;
                    this.responseCode = restResponse.StatusCode;
                    this.result = null;
                    this.Attempts = 0;
                    this.AttemptsDelay = 0f;
                    this.endTime = Time.realtimeSinceStartup;

                    Debug.Log("DownloadingProgress: OnResponseResult: failed dowloading: file \"", name, "\" was not found .");

                    if (OnComplitedEvent != null) OnComplitedEvent(this);

                    return;
                }
                else
                {
                    // Only failures seen while reachability reports no connection lower
                    // ConnectionQuality.
                    if (Application.internetReachability == NetworkReachability.NotReachable) noConnection++;
                    // With Attempts 3, the first and second failures retry (3-1 and 3-2 are above
                    // 0). The third falls through and finishes with a null result and its status
                    // code. A null request from the creator also falls through.
                    if (Attempts - AttemptsPast > 0)
                    {
                        if (requestCreator != null)
                        {
                            RestRequest restRequest = requestCreator();
                            if (restRequest != null)
                            {
                                Debug.Log("DownloadingProgress: OnResponseResult: failed dowloading \"", name, "\". Attempts pas: ", AttemptsPast.ToString());
                                // OnRetry fires while the old request is still held; the swap
                                // follows, then the coroutine waits AttemptsDelay before sending.
                                if (OnRetryEvent != null) OnRetryEvent(this);
                                if (this.restRequest != null) this.restRequest.Dispose();
                                this.restRequest = restRequest;
                                GlobalSingletonBehaviour<AppState>.instance.StartCoroutine(ReTryCaller());
                                return;
                            }
                        }
                    }
                }
            }

            // Reached on success, or on a failure with no retry left; result holds whatever Data
            // the response carried.
            this.isDone = true;
            this.responseCode = restResponse.StatusCode;
            this.result = restResponse.Data; 
            this.endTime = Time.realtimeSinceStartup;

            if (OnComplitedEvent != null) OnComplitedEvent(this);
        }

        private IEnumerator ReTryCaller()
        {
            if (this == null)
            {
                Debug.Log("DownloadingProgress: ReTryCaller: failed retry! This object does not exist.");
                yield break;
            }

            // WaitForSeconds counts scaled game time, so the delay stretches when timeScale is
            // lowered and does not end while it is 0.
            yield return new WaitForSeconds(AttemptsDelay);
            ReTry();
        }
    }
}

/*
 * Decides when to show a rating prompt and shows it as a prefab under the UI container. Each
 * RequestReview call counts one event. While the feature is enabled, the prompt appears once that
 * count exceeds _firstShowReview, or _retryShowReview after the first showing; otherwise the break
 * handler runs. Showing resets the event count, increments the show count and saves settings to
 * PlayerPrefs under a type-based prefix. Remote settings can replace both thresholds at runtime.
 */
using System;
using MoonTools;
using UnityEngine;

namespace RENNOVIA.Services.ReviewRequest
{
    public class ReviewRequestController : GlobalSingletonBehaviour<ReviewRequestController>
    {
        private const string uriReviewPrefab = "UI/reviewUIView";

        private int _countRequest = 0;
        private int _countShow = 0;
        private bool _isRetryShowing = false;
        /// <summary>
        /// Not saved, so the event count restarts at zero each session.
        /// </summary>
        private int _countEvent = 0;

        private bool _enabledReview = true;
        /// <summary>
        /// These defaults apply when neither PlayerPrefs nor remote settings hold a value.
        /// </summary>
        private int _firstShowReview = 2;
        private int _retryShowReview = 4;
        private string _playerPrefPrefix;

        private RemoteSettings.UpdatedEventHandler remoteUpdateHandler;

        public int countEvent { get { return this._countEvent; } }
        public int countRequest { get { return this._countRequest; } }
        public int retryShowReview { get { return this._retryShowReview; } }

        private void SaveData()
        {
            // Any recorded showing switches to retry mode before saving, so later checks use
            // _retryShowReview.
            if (this._countShow > 0)
            {
                this._isRetryShowing = true;
            }

            PlayerPrefs.SetInt(_playerPrefPrefix + "_enabledReview", Convert.ToInt32(this._enabledReview));
            PlayerPrefs.SetInt(_playerPrefPrefix + "_isRetryShowing", Convert.ToInt32(this._isRetryShowing));
            PlayerPrefs.SetInt(_playerPrefPrefix + "_countShow", this._countShow);
            PlayerPrefs.SetInt(_playerPrefPrefix + "_firstShowReview", this._firstShowReview);
            PlayerPrefs.SetInt(_playerPrefPrefix + "_retryShowReview", this._retryShowReview);

            PlayerPrefs.Save();
        }

        private void ReadData()
        {
            // Booleans are stored as 0/1 ints; a missing enabled key reads as enabled.
            this._enabledReview = PlayerPrefs.GetInt(_playerPrefPrefix + "_enabledReview", 1) == 0 ? false : true;
            this._isRetryShowing = PlayerPrefs.GetInt(_playerPrefPrefix + "_isRetryShowing", 0) == 0 ? false : true;
            this._countShow = PlayerPrefs.GetInt(_playerPrefPrefix + "_countShow", this._countShow);
            this._firstShowReview = PlayerPrefs.GetInt(_playerPrefPrefix + "_firstShowReview", this._firstShowReview);
            this._retryShowReview = PlayerPrefs.GetInt(_playerPrefPrefix + "_retryShowReview", this._retryShowReview);
        }

        /// <summary>
        /// Only raises the threshold: with a current value of 4, passing 3 is ignored and 6 is
        /// kept. The change is persisted on the next SaveData.
        /// </summary>
        public void SetRetryShowReview(int newValue)
        {
            if (newValue > this._retryShowReview)
            {
                this._retryShowReview = newValue;
            }
        }

        /// <summary>
        /// Increments the event count even when the result is false. Example: with _firstShowReview
        /// 2, the first two calls return false and the third returns true because 3 &gt; 2.
        /// </summary>
        private bool CanShowReview()
        {
            if (!this._enabledReview)
            {
                return false;
            }
            this._countEvent++;

            var result = (!this._isRetryShowing) ?
                this._firstShowReview < this._countEvent : this._retryShowReview < this._countEvent;

            return result;
        }

        private void CallRequest(
            Action<MonoBehaviour> doneRequestReviewHandler,
            Action errorRequestReviewHandler
        )
        {
            Action errorAction = null;
            var productTemplate = MgCommonUtils.LoadCustomizePrefab(uriReviewPrefab);

            // A missing prefab calls only the error handler; the event count is not reset, so the
            // next request passes the check again.
            if (productTemplate == null)
            {
                errorAction = errorRequestReviewHandler;
                if (errorAction != null) errorAction();

                return;
            }

            // Counts are updated and saved before the view is built, so a failure below still
            // counts as a showing.
            this._countShow++;
            this._countEvent = 0;
            this.SaveData();

            productTemplate = Instantiate(productTemplate);
            productTemplate.transform.parent = GlobalSingletonBehaviour<AppState>.instance.uiContainer.transform;
            // Sets the world position to (0, 0, -2).
            productTemplate.transform.position = 2.0f * Vector3.back;
            productTemplate.transform.localScale = Vector3.one;

            // Requires a child named MageReviewButton carrying that component; only the done
            // handler is attached here.
            var _button = productTemplate.transform.Find("MageReviewButton").gameObject;
            var mageReviewButton = _button.GetComponent<MageReviewButton>();

            mageReviewButton.doneRequestReviewHandler += doneRequestReviewHandler;
            mageReviewButton.uiView = productTemplate;
        }

        public void RequestReview(
            Action<MonoBehaviour> doneRequestReviewHandler,
            Action breakRequestReviewHandler,
            Action errorRequestReviewHandler = null
        )
        {
            Action breakAction = null;

            if (!this.CanShowReview())
            {
                breakAction = breakRequestReviewHandler;
                if (breakAction != null) breakAction();

                return;
            }

            this.CallRequest(doneRequestReviewHandler, errorRequestReviewHandler);
        }

        private void HandleRemoteUpdate()
        {
            // Remote values use the same keys as PlayerPrefs and keep the current value when
            // absent; they are persisted only when SaveData next runs.
            this._firstShowReview = RemoteSettings.GetInt(_playerPrefPrefix + "_firstShowReview", _firstShowReview);
            this._retryShowReview = RemoteSettings.GetInt(_playerPrefPrefix + "_retryShowReview", _retryShowReview);
        }

        protected override void DoAwake()
        {
            // The prefix must exist before ReadData, since every key is built from it.
            _playerPrefPrefix = MgCommonUtils.GetTypeForPlayerPrefs<ReviewRequestController>();
            this.ReadData();

            remoteUpdateHandler = new RemoteSettings.UpdatedEventHandler(this.HandleRemoteUpdate);
            RemoteSettings.Updated += remoteUpdateHandler;
        }

        /**
         * DoDestroy
         */
        protected override void DoDestroy()
        {
            // Saving here also persists remote thresholds and switches to retry mode if a prompt
            // was shown.
            this.SaveData();
            if (this.remoteUpdateHandler != null)
            {
                RemoteSettings.Updated -= remoteUpdateHandler;
            }
        }
    }
}

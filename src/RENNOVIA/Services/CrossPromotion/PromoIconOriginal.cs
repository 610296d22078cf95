/*
 * Holds the loaded original of a promo icon and hands out copies of it. RequestCopy cancels any
 * pending unload and returns a PromoIconCopy connected to this original, unless Unload has begun.
 * MarkAsUnused schedules Unload after a configured delay when no copy is active. Unload destroys
 * the copy, the bundle downloader object, the banner and this object. The overrides reshape the
 * prefab in turn: ChangeHierarchy adds a wrapper object, ScalePrefabAtStart fits the icon to a
 * base size, and AddTouchComponents adds a collider and an OpenUIViewPromo.
 */
using System.Collections;
using UnityEngine;
namespace RENNOVIA.Services.CrossPromotion
{
    public class PromoIconOriginal : PromoPrefabOriginal
    {
        private bool _markedAsUnused;
        private bool _destroying;
        private string _appTag;
        private MageAppUILang _language;
        private PromoBannerOriginal _banner;


        public string appTag
        {
            get { return this._appTag; }
        }

        public MageAppUILang language
        {
            get { return this._language; }
        }

        /// <summary>
        /// Callers get null until the banner reports isReady, and also once it has been destroyed.
        /// </summary>
        public PromoBannerOriginal banner
        {
            get
            {
                return _banner != null && _banner.isReady ? _banner : null;
            }
        }

        /// <summary>
        /// The first non-empty tag wins and later calls are ignored; a null or empty tag leaves
        /// Init open to another call.
        /// </summary>
        public void Init(string appTag, MageAppUILang lang)
        {
            if (!string.IsNullOrEmpty(this._appTag))
                return;
            this._appTag = appTag;
            this._language = lang;
        }

        public void AssignLoadedBanner(PromoBannerOriginal bannerCtrlComp)
        {
            _banner = bannerCtrlComp;
        }

        /// <summary>
        /// Creates new promo copy and initializes PromoIconCopy inside automatically.
        /// </summary>
        /// <returns>Initialized PromoIconCopy</returns>
        public PromoIconCopy RequestCopy()
        {
            if (_destroying)
            {
                if (AppSettings.instance.promo.logCP)
                {
                    Debug.Log("CrossManager/get: no " + appTag + " icon; return null  at " + Time.time);
                }
                return null;
            }

            // Stopping the coroutine by name matches the string that MarkAsUnused used to start
            // it.
            _markedAsUnused = false;
            StopCoroutine("WaitToUnloadSinceUnused");

            var copy = this.RequestPrefabCopy();
            var copyCtrlComp = CrossUtils.SafeAddComponent<PromoIconCopy>(copy);
            copyCtrlComp.ConnectToOriginal(this);

            if (AppSettings.instance.promo.iconSettings.autoEnable)
            {
                copy.SetActive(true);
            }

            if (AppSettings.instance.promo.logCP)
            {
                Debug.Log("CrossManager/get: returning " + appTag + " icon  at " + Time.time);
            }
            return copyCtrlComp;
        }

        public void RemoveCopy()
        {
            if (!this.isActive)
                return;
            this.DestroyCopy();
        }

        public void MarkAsUnused()
        {
            // Skipped while a copy is active or an unload is already scheduled, so the coroutine
            // starts at most once until RequestCopy resets the flag.
            if (this.isActive || this._markedAsUnused)
                return;
            this._markedAsUnused = true;
            this.StartCoroutine("WaitToUnloadSinceUnused");
        }

        public void Unload()
        {
            // Set first so RequestCopy refuses new copies during teardown.
            _destroying = true;
            this.DestroyCopy();
            var bundle = GameObject.Find("azure_bundle_downloader_" + appTag + "-" + CrossConstants.defaultBannerBundleName);
            if (bundle != null)
            {
                GameObject.Destroy(bundle);
            }
            if (_banner != null)
            {
                GameObject.Destroy(_banner.gameObject);
            }
            GameObject.Destroy(this.gameObject);
        }

        protected override void ConfigureAnimationAsync()
        {
            var animSettings = AppSettings.instance.promo.iconSettings.animation;
            this._animationController.ConfigureAsync(animSettings.autoIntro, animSettings.autoBackground, animSettings.minDelay, animSettings.maxDelay, animSettings.startWithIntro);
        }

        protected override void ChangeHierarchy()
        {
            // Only the first child is moved. A new object named like this one goes under this
            // transform, and the child is moved into it and renamed to the touch control name that
            // later Find calls use.
            var child = this.transform.childCount > 0 ? this.transform.GetChild(0) : null;
            if (child == null)
                return;
            GameObject gameObject = new GameObject(this.gameObject.name);
            CrossUtils.SetParent(gameObject.transform, this.transform, true);
            CrossUtils.SetParent(child, gameObject.transform, false);
            child.name = CrossConstants.icoTouchCtrlObjName;
        }

        protected override void ScalePrefabAtStart()
        {
            var scalingContainerTr = this._prefabRealRootObj.transform.Find(CrossConstants.icoTouchCtrlObjName + "/" + CrossConstants.promoScalingContainerObjName);
            if (scalingContainerTr == null)
                return;
            var leftTopAnchorTr = scalingContainerTr.transform.Find(CrossConstants.icoLeftTopAnchorObjPath);
            var rightBottomAnchorTr = scalingContainerTr.transform.Find(CrossConstants.icoRightBottomAnchorObjPath);
            if (leftTopAnchorTr == null || rightBottomAnchorTr == null)
                return;
            // A span under 0.01 on either axis is skipped, so the division below never uses a
            // near-zero value.
            var localBounds = rightBottomAnchorTr.position - leftTopAnchorTr.position;
            localBounds.x = Mathf.Abs(localBounds.x);
            localBounds.y = Mathf.Abs(localBounds.y);
            if (Mathf.Min(localBounds.x, localBounds.y) < 0.01f)
                return;
            // This is a uniform x/y factor. For example, base size 2x2 with anchors 4 wide and 1
            // tall gives min(0.5, 2) = 0.5.
            float u = Mathf.Min(CrossConstants.icoBaseSize.x / localBounds.x, CrossConstants.icoBaseSize.y / localBounds.y);
            var scaleVector = new Vector3(u, u, 1f);
            var objectBounds = CrossUtils.GetBoundsOfObjectGroupInWorldSpace(this._prefabRealRootObj);
            // Depth is scaled only when the object group has real depth, and it is capped at 1 so
            // it never grows.
            if (objectBounds.size.z > 0.01f)
                scaleVector.z = CrossConstants.icoBaseSize.z / objectBounds.size.z;
            if (scaleVector.z > 1f)
                scaleVector.z = 1f;
            Vector3 position = 0.5f * (rightBottomAnchorTr.position + leftTopAnchorTr.position);
            var anchorPosParentLocalSpace = this.transform.InverseTransformPoint(new Vector3(position.x, position.y, objectBounds.center.z));
            // The container is shifted opposite to the scaled anchor midpoint, taken at the
            // group's depth centre in this transform's local space.
            scalingContainerTr.localPosition = -1f * Vector3.Scale(anchorPosParentLocalSpace, scaleVector);
            scalingContainerTr.localScale = scaleVector;
        }

        protected override void AddTouchComponents()
        {
            var touchCtrlTr = this._prefabRealRootObj.transform.Find(CrossConstants.icoTouchCtrlObjName);
            if (touchCtrlTr == null)
                return;
            var boxCollider = touchCtrlTr.gameObject.AddComponent<BoxCollider>();
            boxCollider.center = Vector3.zero;
            boxCollider.size = new Vector3(CrossConstants.icoBaseSize.x, CrossConstants.icoBaseSize.y, 1f);
            // An existing OpenUIViewPromo keeps its widget settings. A new one gets fresh settings
            // with the configured touch effect. Both then get the gate, container and view mode
            // values from settings.
            var openUIViewPromo = touchCtrlTr.gameObject.GetComponent<OpenUIViewPromo>();
            if (openUIViewPromo == null)
            {
                openUIViewPromo = touchCtrlTr.gameObject.AddComponent<OpenUIViewPromo>();
                openUIViewPromo.widgetSettings = new ButtonWidget.ButtonWidgetSettings();
                openUIViewPromo.widgetSettings.touchEffect = AppSettings.instance.promo.iconSettings.touchEffect;
                openUIViewPromo.enabled = true;
            }

            openUIViewPromo.widgetSettings.parentalGate = false;
            openUIViewPromo.autoBindUIContainer = AppSettings.instance.promo.bannerSettings.useDefaultUIContainer;
            openUIViewPromo.modeUIView = AppSettings.instance.promo.bannerSettings.uiViewMode;
        }

        /// <summary>
        /// RequestCopy stops this coroutine by name before the wait ends; otherwise the original
        /// unloads.
        /// </summary>
        private IEnumerator WaitToUnloadSinceUnused()
        {
            yield return new WaitForSeconds(AppSettings.instance.promo.unloadUnusedPromoDelay);
            this.Unload();
        }
    }
}

/*
 * Loads the parental gate prefab from Resources, shows it, and connects the caller's callbacks to
 * its controller. Each create method first refuses when AppState reports the gate is already
 * showing. Otherwise it tries a language- and orientation-specific prefab path, then a
 * language-neutral path, and instantiates whichever loads. It then places the gate in front of the
 * main camera, at given coordinates, or under a parent. It subscribes the success callback and an
 * optional reject callback, and broadcasts "mg_pgShowUIView" with whether a gate was created. The
 * last instance is kept in _uiView so CloseUIView can reject it through its controller.
 */
using System;
using UnityEngine;

public class ParentalGateService : IParentalGateService
{
    /// <summary>
    /// The URI parental prefab
    /// </summary>
    const string UriParentalPrefab = "UI/ParentalGateUIView";
    /// <summary>
    /// Holds the most recently created gate instance. Each create call overwrites it, and a failed
    /// load leaves it null, so CloseUIView only ever acts on the latest gate.
    /// </summary>
    private GameObject _uiView;
    /// <summary>
    /// The fallback path carries no language suffix. Landscape uses the base path; portrait and
    /// square screens get "_P", because landscape requires width strictly greater than height. For
    /// example, 1080x1920 loads "UI/ParentalGateUIView_P".
    /// </summary>
    private string safeUri
    {
        get
        {
            string uri = UriParentalPrefab;

            if (Screen.width > Screen.height)
                return uri;
            else
                return uri + "_P";
        }
    }

    /// <summary>
    /// Languages other than en and ru get "_uni" before the orientation suffix. For example, a
    /// portrait screen in another language loads "UI/ParentalGateUIView_uni_P". For en and ru this
    /// path equals safeUri, so the fallback retries the same resource.
    /// </summary>
    private string uri
    {
        get
        {
            MageAppUILang lang = GlobalSingletonBehaviour<AppState>.instance.currentLang;
            string uri = UriParentalPrefab;

            if (lang != MageAppUILang.en && lang != MageAppUILang.ru)
                uri += "_uni";

            if (Screen.width > Screen.height)
                return uri;
            else
                return uri + "_P";
        }

    }
    /// <summary>
    /// Creates the UIView.
    /// </summary>
    /// <returns><c>true</c>, if UIView was created, <c>false</c> otherwise.</returns>
    public bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess)
    {
        GameObject go;
        bool ret = false;

        // A gate that is already showing blocks a second one. This early return skips the
        // broadcast, unlike a failed load.
        if (GlobalSingletonBehaviour<AppState>.instance.isShowParentalGate)
            return false;

        Camera cam = Camera.main;

        _uiView = Resources.Load<GameObject>(uri);

        if (_uiView == null)
            _uiView = Resources.Load<GameObject>(safeUri);

        if (_uiView != null)
        {
            // From here _uiView refers to the scene clone, not the prefab asset, so CloseUIView
            // reaches the live gate.
            _uiView = UnityEngine.Object.Instantiate(_uiView);
            go = _uiView;

            // The gate sits one unit along world forward from the camera. The next statement
            // multiplies the prefab's X and Y scale by ScaleUnitToPoint(cam) and keeps Z. For
            // example, a factor of 2 on scale (1,1,1) gives (2,2,1).
            go.transform.position = cam.transform.position + Vector3.forward;

            // scale original locals cale to screen one
            go.transform.localScale = Vector3.Scale(
                (
                    (Vector3.right + Vector3.up) *
                    MgCommonUtils.ScaleUnitToPoint(cam) +
                    Vector3.forward
                ), go.transform.localScale);

            // link
            go.GetComponent<BaseParentalGateController>().parentalGateSuccessEvent += parentalGateSuccess;

        }

        // The broadcast fires for both outcomes, so listeners also learn when neither prefab path
        // could be loaded.
        ret = (_uiView != null);

        Messenger.Broadcast<bool>("mg_pgShowUIView", ret);

        return ret;
    }

    /// <summary>
    /// Creates the UIView.
    /// </summary>
    /// <returns><c>true</c>, if UIView was created, <c>false</c> otherwise.</returns>
    public bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess, Vector3 positionUIView)
    {
        // Same flow as the camera-relative overload, but the gate goes to the caller's world
        // position and keeps the prefab's own scale. No camera is read.
        GameObject go;
        bool ret = false;

        if (GlobalSingletonBehaviour<AppState>.instance.isShowParentalGate)
            return false;

        _uiView = Resources.Load<GameObject>(uri);

        if (_uiView == null)
            _uiView = Resources.Load<GameObject>(safeUri);

        if (_uiView != null)
        {
            _uiView = UnityEngine.Object.Instantiate(_uiView);
            go = _uiView;

            go.transform.position = positionUIView;

            // link
            go.GetComponent<BaseParentalGateController>().parentalGateSuccessEvent += parentalGateSuccess;
        }

        ret = (_uiView != null);

        Messenger.Broadcast<bool>("mg_pgShowUIView", ret);

        return ret;
    }

    /// <summary>
    /// Creates the UIView.
    /// </summary>
    /// <returns><c>true</c>, if UIView was created, <c>false</c> otherwise.</returns>
    public bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess, Vector3 positionUIView, Vector3 localScaleUIView)
    {
        // The caller's position and scale replace camera-based placement completely. The prefab's
        // scale is overwritten, not multiplied.
        GameObject go;
        bool ret = false;

        if (GlobalSingletonBehaviour<AppState>.instance.isShowParentalGate)
            return false;

        _uiView = Resources.Load<GameObject>(uri);

        if (_uiView == null)
            _uiView = Resources.Load<GameObject>(safeUri);

        if (_uiView != null)
        {
            _uiView = UnityEngine.Object.Instantiate(_uiView);
            go = _uiView;

            go.transform.position = positionUIView;

            go.transform.localScale = localScaleUIView;

            // link
            go.GetComponent<BaseParentalGateController>().parentalGateSuccessEvent += parentalGateSuccess;
        }

        ret = (_uiView != null);

        Messenger.Broadcast<bool>("mg_pgShowUIView", ret);

        return ret;
    }

    /// <summary>
    /// Creates the UIView.
    /// </summary>
    /// <returns><c>true</c>, if UIView was created, <c>false</c> otherwise.</returns>
    public bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess, Action<MonoBehaviour> parentalGateReject)
    {
        // Camera-relative placement, like the first overload, plus an optional reject callback. A
        // null reject callback is simply not subscribed.
        GameObject go;
        bool ret = false;

        if (GlobalSingletonBehaviour<AppState>.instance.isShowParentalGate)
            return false;

        Camera cam = Camera.main;

        _uiView = Resources.Load<GameObject>(uri);

        if (_uiView == null)
            _uiView = Resources.Load<GameObject>(safeUri);
        
        if (_uiView != null)
        {
            _uiView = UnityEngine.Object.Instantiate(_uiView);
            go = _uiView;

            go.transform.position = cam.transform.position + Vector3.forward;

            // scale original locals cale to screen one
            go.transform.localScale = Vector3.Scale(
                (
                    (Vector3.right + Vector3.up) *
                    MgCommonUtils.ScaleUnitToPoint(cam) +
                    Vector3.forward
                ), go.transform.localScale);

            // link
            go.GetComponent<BaseParentalGateController>().parentalGateSuccessEvent += parentalGateSuccess;

            if(parentalGateReject != null)
                go.GetComponent<BaseParentalGateController>().parentalGateRejectEvent += parentalGateReject;

        }

        ret = (_uiView != null);

        Messenger.Broadcast<bool>("mg_pgShowUIView", ret);

        return ret;
    }

    /// <summary>
    /// Creates the UIView.
    /// </summary>
    /// <returns><c>true</c>, if UIView was created, <c>false</c> otherwise.</returns>
    public bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess, Action<MonoBehaviour> parentalGateReject, Vector3 positionUIView, Vector3 localScaleUIView)
    {
        // Caller-given position and scale, with an optional reject callback.
        GameObject go;
        bool ret = false;

        if (GlobalSingletonBehaviour<AppState>.instance.isShowParentalGate)
            return false;

        _uiView = Resources.Load<GameObject>(uri);

        if (_uiView == null)
            _uiView = Resources.Load<GameObject>(safeUri);

        if (_uiView != null)
        {
            _uiView = UnityEngine.Object.Instantiate(_uiView);
            go = _uiView;

            go.transform.position = positionUIView;

            go.transform.localScale = localScaleUIView;

            // link
            go.GetComponent<BaseParentalGateController>().parentalGateSuccessEvent += parentalGateSuccess;

            if (parentalGateReject != null)
                go.GetComponent<BaseParentalGateController>().parentalGateRejectEvent += parentalGateReject;

        }

        ret = (_uiView != null);

        Messenger.Broadcast<bool>("mg_pgShowUIView", ret);

        return ret;
    }

    /// <summary>
    /// With no parent, this delegates to the camera-relative overload that takes a reject callback.
    /// That overload repeats the already-showing check and the broadcast itself.
    /// </summary>
    public bool CreateUIView2(Action<MonoBehaviour> parentalGateSuccess, GameObject parentUIView = null, Action<MonoBehaviour> parentalGateReject = null)
    {
        GameObject go;
        bool ret = false;

        // if the Parental gate was already displayed, ignore request
        // the result of the request is false
        if (GlobalSingletonBehaviour<AppState>.instance.isShowParentalGate)
            return false;

        if(parentUIView == null)
        {
            return CreateUIView(parentalGateSuccess, parentalGateReject);
        }

        _uiView = Resources.Load<GameObject>(uri);

        if (_uiView == null)
            _uiView = Resources.Load<GameObject>(safeUri);

        // if the UIView resource was found
        if (_uiView != null)
        {
            // instantiate
            _uiView = UnityEngine.Object.Instantiate(_uiView);
            go = _uiView;

            // Reparenting keeps the world position, but the next two lines overwrite it. The gate
            // ends up one unit along the parent's local -Z, at unit scale relative to the parent.
            go.transform.parent = parentUIView.transform;
            go.transform.localPosition = Vector3.back;
            go.transform.localScale = Vector3.one;

            // link callback
            go.GetComponent<BaseParentalGateController>().parentalGateSuccessEvent += parentalGateSuccess;

            // link callback if exist
            if (parentalGateReject != null)
                go.GetComponent<BaseParentalGateController>().parentalGateRejectEvent += parentalGateReject;
        }

        ret = (_uiView != null);

        // show the event in the UIView
        Messenger.Broadcast<bool>("mg_pgShowUIView", ret);

        return ret;
    }
    /// <summary>
    /// Closes the UIView.
    /// </summary>
    /// <returns><c>false</c> if UIView is not active in the scene, <c>true</c> otherwise.</returns>
    public bool CloseUIView()
    {
        // Returns false if no gate was created or the last load failed. Under Unity's object
        // equality, a gate destroyed since creation also compares equal to null here.
        if (_uiView == null)
            return false;
        BaseParentalGateController uiComp = _uiView.GetComponent<BaseParentalGateController>();
        if (uiComp == null)
            return false;
        uiComp.RejectParentalGate();

        return true;
    }
}

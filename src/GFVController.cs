/*
 * Runs one full-version prompt view at a time in response to Messenger messages. A create request
 * loads a prefab chosen by the current language, instantiates it and adds its view-mode bits to
 * AppState.uiViewMode. It then broadcasts whether creation worked. A close request waits a
 * configured delay, then destroys the instance, clears those bits and announces the close. The
 * instance and mode fields together block a second view, and the closing flag drops repeated close
 * requests during the wait.
 */
using UnityEngine;
using System;
using RENNOVIA.Services.IAP;

[System.Serializable]
public class GFVController : GlobalSingletonBehaviour<GFVController>
{
    private GameObject _gfvUIViewInstance = null;
    /// <summary>
    /// Bits this controller has added to AppState.uiViewMode. A value other than none means a view
    /// is open, and these are the bits that release removes again.
    /// </summary>
    private MageAppUIViewMode _gfvUIViewMode = MageAppUIViewMode.none;
    /// <summary>
    /// Sender object passed with the create message. senderEvent exposes it until RealaseUIView
    /// clears it.
    /// </summary>
    private GameObject _senderEvent = null;
    
    private bool CreateUIView(GameObject parentUIView, GameObject sender)
    {
        // Either an existing instance or a recorded mode refuses creation, so a second create
        // request while a view is open reports false.
        if (_gfvUIViewInstance != null || _gfvUIViewMode != MageAppUIViewMode.none)
            return false;

        var langLinks = AppSettings.instance.iap.getFullVersionUriPrefabs;

        // Resolves the Resources path for the current language, with the default UI language
        // passed as the second argument.
        string langLink = langLinks.SafeGetByDefKey(GlobalSingletonBehaviour<AppState>.instance.currentLang,
            AppSettings.instance.ui.defaultLang);

        GameObject prefab = Resources.Load(langLink) as GameObject;

        if (prefab == null)
            return false;

        //create copy and activate ...
        _gfvUIViewInstance = Instantiate(prefab);
        _gfvUIViewMode = AppSettings.instance.iap.getFullVersionViewMode;
        // OR adds only this view's bits and keeps any flags other views have set. RealaseUIView
        // removes them with AND-NOT.
        GlobalSingletonBehaviour<AppState>.instance.uiViewMode |= _gfvUIViewMode;

        _gfvUIViewInstance.name = prefab.name;

        _senderEvent = sender;

        // Unity's implicit bool is false for a null or destroyed parent, which leaves the instance
        // at the scene root.
        if (parentUIView)
        {
            // Assigning transform.parent keeps the world position. Copying the prefab's local
            // position and scale afterwards places the instance inside the parent as authored.
            _gfvUIViewInstance.transform.parent = parentUIView.transform;
            _gfvUIViewInstance.transform.localPosition = prefab.transform.localPosition;
            _gfvUIViewInstance.transform.localScale = prefab.transform.localScale;
        }

        return true;
    }
    
    private void OnCreateUIView(GameObject parentUIView, GameObject sender = null)
    {
        bool result = CreateUIView(parentUIView, sender);

        // The result is broadcast on both success and failure, so listeners always get an answer.
        Messenger.Broadcast<bool>(MS.mg_gfvShowUIView, result);
    }

    private bool __isclosing = false;
    public bool isClosingView { get { return __isclosing; } }

    private void OnCloseUIView()
    {
        // Nothing happens while a delayed close is pending or when no view exists.
        if (__isclosing || _gfvUIViewInstance == null)
            return;

        __isclosing = true;

        AppSettings.IAPSettings iapsettings = AppSettings.instance.iap;

        // __isclosing stays true until this callback runs after timeWaitBeforeClose, so close
        // requests arriving during the wait are ignored.
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(iapsettings.timeWaitBeforeClose, () => 
        {
            // The after-close message is sent only when release reports that a view mode had been
            // recorded.
            if(RealaseUIView())
                Messenger.Broadcast(MS.mg_gfvAfterCloseUIView);

            __isclosing = false;

            return;
        }));
    }

    public bool RealaseUIView()
    {
        _senderEvent = null;

        GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~_gfvUIViewMode;
        // True only when a view mode was set, meaning a view had actually been opened.
        bool result = _gfvUIViewMode == MageAppUIViewMode.none ? false : true;

        _gfvUIViewMode = MageAppUIViewMode.none;

        if (_gfvUIViewInstance != null)
        {
            Destroy(_gfvUIViewInstance);
            _gfvUIViewInstance = null;
        }

        return result;
    }

    public GameObject senderEvent { get { return _senderEvent; } }
    
    protected override void DoAwake()
    {
        Messenger.AddListener<GameObject, GameObject>(MS.mg_gfvCreateUIView, OnCreateUIView);
        Messenger.AddListener(MS.mg_gfvCloseUIView, OnCloseUIView);
    }

    protected override void DoDestroy()
    {
        // Each listener is removed only while its message is still present in Messenger's event
        // table.
        if (Messenger.eventTable.ContainsKey(MS.mg_gfvCreateUIView))
            Messenger.RemoveListener<GameObject, GameObject>(MS.mg_gfvCreateUIView, OnCreateUIView);

        if (Messenger.eventTable.ContainsKey(MS.mg_gfvCloseUIView))
            Messenger.RemoveListener(MS.mg_gfvCloseUIView, OnCloseUIView);
    }
}

/*
 * Closes the purchase menu in stages: it plays inSceneObjAnim, then after the clip's length it
 * runs the base close, broadcasts the after-close event and sets the app view mode to Clean. A
 * close can come from a touch, from the mg_iapCloseUIView message or from other classes through
 * Instance. _isTap lets only the first request through, and DoBreakTouch reports it so later
 * touches are stopped. The buy and restore colliders follow the flag carried by
 * mg_iapUICmdCanExecute.
 */
using UnityEngine;
using System.Collections.Generic;
using Beldero.Utils;

public class BuyMenuCloseUIView : CloseUIView
{
    [FullInspector.InspectorCategory("Animation")]
    public GameObject playGameObject;

    [FullInspector.InspectorCategory("Animation")]
    public AnimationClip inSceneObjAnim;

    [FullInspector.InspectorCategory("Animation")]
    public float animSpeed;

    [FullInspector.InspectorCategory("Animation")]
    public GameObject buyButton;

    [FullInspector.InspectorCategory("Animation")]
    public GameObject restoreButton;

    public static BuyMenuCloseUIView Instance;

    private bool _isTap = false;

    protected override void Awake()
    {
        base.Awake();
        if (!Instance)
        {
            Instance = this;
        }
        Messenger.AddListener<bool>("mg_iapCloseUIView", CloseMenu);
        Messenger.AddListener<List<IAPAction>, bool>("mg_iapUICmdCanExecute", BlockButtonsWhenNoInternet);
    }

    internal void CloseMenu(bool empty)
    {
        if (_isTap)
        {
            return;
        }

        Anim.PlayWithSound(playGameObject, inSceneObjAnim.name, animSpeed, false);
        // _isTap is only ever set to true, so each instance plays its close sequence once.
        _isTap = true;

        StartCoroutine(MgCoroutineHelper.WaitThenCallback(inSceneObjAnim.length, () =>
        {
                base.DoTouch();
                Messenger.Broadcast<MageAppUIViewMode>("MageAppUIViewEvent.AfterCloseUIView", UIViewMode);
            GlobalSingletonBehaviour<AppState>.instance.uiViewMode = MageAppUIViewMode.Clean;
        }));
    }

    private void BlockButtonsWhenNoInternet(List<IAPAction> iapActionLst, bool isWork)
    {
            {
                buyButton.GetComponent<BoxCollider2D>().enabled = isWork;
                restoreButton.GetComponent<BoxCollider2D>().enabled = isWork;
            }           
    }

    protected override void DoTouch()
    {
        CloseMenu(false);
    }

    protected override bool DoBreakTouch()
    {
        return _isTap;
    }
    private void Update()
    {

    }

    protected override void DoDestroy()
    {
        // Removes the two listeners added in Awake, matched by the same handler delegates.
        Messenger.RemoveListener<bool>("mg_iapCloseUIView", CloseMenu);
        Messenger.RemoveListener<List<IAPAction>, bool>("mg_iapUICmdCanExecute", BlockButtonsWhenNoInternet);
    }
}

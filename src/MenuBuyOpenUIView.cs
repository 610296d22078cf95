/*
 * Acts on a touch only when the pointer is within 20 units on both axes of the position saved in
 * GalleryController. For example, with a saved x of 100, a pointer at x 115 passes and one at x
 * 125 does not. On a pass it runs the base open, lets the IAPUILockButton on rootPathLock handle
 * the touch and enables the cash wall. Destroying this view also closes an open purchase menu.
 */
using UnityEngine;

public class MenuBuyOpenUIView : OpenUIView
{ 
    [FullInspector.InspectorCategory("Custom")]
    public GameObject rootPathLock;

    protected override void DoTouch()
    {
        if (GalleryController.Instance._saveMousePos.x >= CustomScreen.GetMousePos().x - 20
             && GalleryController.Instance._saveMousePos.x <= CustomScreen.GetMousePos().x + 20
             && GalleryController.Instance._saveMousePos.y >= CustomScreen.GetMousePos().y - 20
             && GalleryController.Instance._saveMousePos.y <= CustomScreen.GetMousePos().y + 20)
        {

            base.DoTouch();

            IAPUILockButton ak = rootPathLock.GetComponent<IAPUILockButton>();
            ak.DependencyDoTouch();
            GameController.Instance.cashWall.enabled = true;
        }
    }

    protected override void DoDestroy()
    {
        base.DoDestroy();
        if (BuyMenuCloseUIView.Instance)
        {
            BuyMenuCloseUIView.Instance.CloseMenu(false);
        }
    }
}

/*
 * A ButtonWidget that plays a tap animation forward when selected and backward when unselected;
 * touch handling is left to the base class.
 */
using Beldero.Utils;
using FullInspector;
using UnityEngine;

public class DrawingButton : ButtonWidget {

    [InspectorCategory("Drawing")]
    public ButtonType btnType;
    [InspectorCategory("Drawing")]
    public Color color;
    [InspectorCategory("Drawing")]
    public AnimationClip animAfterTap;
    [InspectorCategory("Drawing")]
    public GameObject animGo;

    bool isSelect = false;

    public void SelectBtn() {
        if (!animAfterTap || !animGo)
            return;
        var anim = animGo.GetComponent<Animation>()[animAfterTap.name];
        // Rewinding the state to its start makes a repeated select replay the whole clip forward.
        anim.time = 0;
        Anim.PlayWithSound(animGo, animAfterTap.name, 1, false);
        isSelect = true;
    }

    public void UnselectBtn()
    {
        // The clip reverses at speed -1 only after a select, so it never runs backward from a pose
        // it did not reach.
        if (!isSelect)
            return;
        if (!animAfterTap || !animGo)
            return;
        Anim.PlayWithSound(animGo, animAfterTap.name, -1, false);
        isSelect = false;
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void DoTouch()
    {
        base.DoTouch();
    }

    protected override bool DoBreakTouch()
    {
        return base.DoBreakTouch();
    }
}

/*
 * A ButtonWidget that holds inspector-set dance settings (type, color, a clip for after a tap, its
 * target object) and a selected flag; selecting or unselecting is ignored unless both the clip and
 * the target are assigned.
 */
using UnityEngine;
using FullInspector;

public class DanceButton : ButtonWidget {

	[InspectorCategory("Dance")]
	public DanceButtonType btnType;

	[InspectorCategory("Dance")]
	public Color color;

	[InspectorCategory("Dance")]
	public AnimationClip animAfterTap;

	[InspectorCategory("Dance")]
	public GameObject animGo;

	bool isSelect;

	public void SelectBtn () {

		if (animAfterTap == null || animGo == null)
			return;

		isSelect = true;

	}

	public void UnselectBtn () {

		// Unselecting a button that is not selected returns at once, before the clip and target
		// checks.
		if (!isSelect)
			return;

		if (animAfterTap == null || animGo == null)
			return;

		isSelect = false;

	}

	protected override void Awake () {

		base.Awake ();
	}

	protected override void DoTouch () {

		base.DoTouch ();

	}

	protected override bool DoBreakTouch () {

		return base.DoBreakTouch ();

	}

}

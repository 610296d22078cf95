/*
 * A ButtonWidget carrying an inspector-set ButtonChooseType; each of its overrides only calls the
 * base implementation.
 */
using UnityEngine;
using FullInspector;

public class ChooseButton : ButtonWidget{

	[InspectorCategory("Choose")]
	public ButtonChooseType btnType;

	protected override void Awake() {

		base.Awake ();

	}

	protected override void DoTouch() {

		base.DoTouch ();


	}

	protected override bool DoBreakTouch() {

		return base.DoBreakTouch ();

	}

}

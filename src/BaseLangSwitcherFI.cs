/*
 * Full Inspector variant of the same language-following pattern. base.Awake runs first so the base
 * behaviour finishes its own setup before subclass setup and the first OnChangeLangUI call.
 * Subscription and the guarded unsubscription on destroy match the plain version.
 */
using UnityEngine;
using FullInspector;

public class BaseLangSwitcherFI : BaseBehavior<FullSerializerSerializer> {

	protected virtual void OnChangeLangUI( MageAppUILang newLang ) {}
	protected virtual void DoInitAwake() {}

	protected override void Awake () {
		base.Awake ();
		DoInitAwake ();
		OnChangeLangUI ( GlobalSingletonBehaviour<AppState>.instance.currentLang );
		Messenger.AddListener<MageAppUILang> ("MageAppUIViewEvent.LangUI", OnChangeLangUI);
	}

	void OnDestroy () {
		if ( Messenger.eventTable.ContainsKey("MageAppUIViewEvent.LangUI") ) {
			Messenger.RemoveListener<MageAppUILang> ( "MageAppUIViewEvent.LangUI", OnChangeLangUI );
		}
	}
}

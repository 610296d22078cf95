/*
 * Base for components that follow the UI language. On Awake it runs subclass setup, applies the
 * current language at once, then subscribes to language-change messages; OnDestroy unsubscribes.
 */
using UnityEngine;

public class BaseLangSwitcher : MonoBehaviour {

	protected virtual void OnChangeLangUI( MageAppUILang newLang ) {}
	protected virtual void DoInitAwake() {}

	void Awake() {
		DoInitAwake ();
		// Applying the current language before subscribing shows correct text even if no change
		// message ever arrives.
		OnChangeLangUI ( GlobalSingletonBehaviour<AppState>.instance.currentLang );
		Messenger.AddListener<MageAppUILang> ("MageAppUIViewEvent.LangUI", OnChangeLangUI);
	}

	void OnDestroy () {
		if ( Messenger.eventTable.ContainsKey("MageAppUIViewEvent.LangUI") ) {
			Messenger.RemoveListener<MageAppUILang> ( "MageAppUIViewEvent.LangUI", OnChangeLangUI );
		}
	}
}

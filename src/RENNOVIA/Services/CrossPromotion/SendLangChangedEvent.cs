/*
 * Broadcasts the language-changed message when this object is disabled under a different language
 * than the one active when it was enabled.
 */
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
	public class SendLangChangedEvent : MonoBehaviour
	{
		public static string langChangedMsg = "MenuLangChanged";

		private MageAppUILang _startLanguage;

		private void OnEnable()
		{
			_startLanguage = GlobalSingletonBehaviour<AppState>.instance.currentLang;
		}

		private void OnDisable()
		{
			// Skipped when the message has no entry in the event table.
			if (_startLanguage != GlobalSingletonBehaviour<AppState>.instance.currentLang && Messenger.eventTable.ContainsKey(langChangedMsg))
			{
				Messenger.Broadcast(langChangedMsg);
			}
		}
	}
}

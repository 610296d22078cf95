/*
 * A static bridge to a Java messaging class that exchanges strings through the current Unity
 * activity. Every call first runs isInited, which looks up the Java class and the activity on
 * first use. If that lookup fails, _noJavaClass is set and no later call tries again. SendAction
 * chooses which Java static method is called.
 */
namespace RENNOVIA.Services.Android
{
    using System;
	using UnityEngine;

	public static class AndroidMessages
	{
		static AndroidJavaClass _messageClass;
		static AndroidJavaObject _unityActivityObject;
		static bool _noJavaClass = false;

		public enum SendAction
		{
			defaults = 0,
			IAPShares,
            IAPShareRequest
		}

		public static void SendMessage(SendAction sendAction, string message) {
			// An empty message returns before anything happens, even for IAPShareRequest, which
			// does not pass the message to Java.
			if (String.IsNullOrEmpty(message)) {
				return;
			}

			if (!isInited()) {
				return;
			}

			switch (sendAction) {
				case SendAction.defaults:
					_messageClass.CallStatic("SendMessage", message, _unityActivityObject);
				break;
				case SendAction.IAPShares:
					_messageClass.CallStatic("SendIAPSHARE", message, _unityActivityObject);
				break;
                case SendAction.IAPShareRequest:
                    _messageClass.CallStatic("SendIAPSHARERequest", _unityActivityObject);
                break;
			}
		}

        public static string[] ReadMessages(SendAction sendAction) {
			if (!isInited()) {
				return null;
			}

			// IAPShareRequest has no read method and falls through to null, as does a failed
			// initialisation.
			switch (sendAction) {
				case SendAction.defaults:
					return _messageClass.CallStatic<string[]>("GetMessages", _unityActivityObject);
				case SendAction.IAPShares:
					return _messageClass.CallStatic<string[]>("GetIAPSHARE", _unityActivityObject);
			}
			return null;
		}
   
		public static void CleanMessages(SendAction sendAction) {
			if (!isInited()) {
				return;
			}

			// IAPShareRequest matches no case, so nothing is cleaned for it.
			switch (sendAction) {
				case SendAction.defaults:
					_messageClass.CallStatic("CleanMessages", _unityActivityObject);
				break;
				case SendAction.IAPShares:
					_messageClass.CallStatic("CleanIAPSHARE", _unityActivityObject);
				break;
			}
        }

        public static void CleanAllMessages() {

			if (!isInited()) {
				return;
			}

			_messageClass.CallStatic("CleanAll", _unityActivityObject);
	    }

		/// <summary>
		/// Retries the lookup while either handle is null, unless an earlier failure set
		/// _noJavaClass; an exception or a null result sets that flag for the rest of the run.
		/// </summary>
		static bool isInited() {
			if (_noJavaClass) {
				return false;
			}
			if (_messageClass == null || _unityActivityObject == null) {
				
				try {
					_messageClass = new AndroidJavaClass("com.mage.messagesevice.messenger");
				    AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    _unityActivityObject = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                }
				catch (Exception isnex) {
                    Debug.Log("AndroidMessages: Can't get android class or activity. " + isnex.Message);
                    _noJavaClass = true;
					return false;
				}

				if (_messageClass == null || _unityActivityObject == null) {
					Debug.Log("AndroidMessages: Can't get android class or activity.");
					_noJavaClass = true;
					return false;
				}
			}
			return true;
		}
	}
}

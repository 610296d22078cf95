/*
 * Drives the in-app purchase panel through Messenger events. Start checks the network and free
 * disk space, then broadcasts mg_iapReqProduct and waits for mg_iapReqProductComplete. UI commands
 * arrive as mg_iapUICommand and become mg_iapAction broadcasts, whose results return through
 * mg_iapActionComplete. Along the way it enables or disables command groups with
 * mg_iapUICmdCanExecute and shows a localized status line. The _didOpen, _inProcess and _isClosing
 * flags decide which commands may run, and every close goes through DoClose.
 */
using Tuner;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class IAPUIViewController : MonoBehaviour
{
	
	public GameObject textIAPMessage;
	
	// Месадж во время подключения к Google Play
	const int textMessageGoogleNotConnect = 0;
	// Месадж если нет доступа к Google Play
	const int textMessageNotConnect = 1;
	// Месадж если недостаточно места для загрузки информации о покупках
	const int textMessageNotFreeSpace = 2;
	// Месадж во время ожидания ответов сервера
	const int textMessageWaitResponseServer = 3;
	// Месадж при возникшей ошибке покупки
	const int textMessagePurchasesCanceled = 4;
	// Месадж во время обновления покупок (IAPAction.Restore)
	const int textMessageUpdatingPurchases = 5;

	TextMesh _text;
	[System.NonSerialized]
	Dictionary<MageAppUILang, string[]> _textMessages = new Dictionary<MageAppUILang, string[]>
	{
		{
			MageAppUILang.ru,
			new string[] {
				"Подключение к Google Play!\r\nПожалуйста, подождите...", 
				"Не удается подключиться к Google Play!\r\nУбедитесь, что Ваше сетевое соединение активно,\r\nи повторите попытку", 
				"На устройстве недостаточно\r\nсвободного места для загрузки\r\nинформации о IN-APP PURCHASES!",
                "Пожалуйста, подождите...",
                "ПОКУПКА ПРЕРВАНА! ",
                "Обновление покупок...",
            }
		},
		{
			MageAppUILang.en,
			new string[] {
				"Connecting to Google Play!\r\nPlease wait...", 
				"Cannot connect to Google Play!\r\nPlease check your internet connection\r\nand try again!", 
				"THE DEVICE DOES NOT HAVE\r\nENOUGH FREE SPACE FOR DOWNLOADING\r\nIN-APP PURCHASES INFORMATION!",
                "Please wait...",
                "PURCHASES CANCELED! ",
                "Updating purchases...",
            }
		}
	};
	/// <summary>
	/// Message array for the current language, chosen in Awake and indexed by the textMessage
	/// constants, so both language arrays must keep the same order.
	/// </summary>
	string[] _curTextMessages;

	/// <summary>
	/// Becomes true only after a successful product request; DoAction refuses to run without it.
	/// </summary>
	bool _didOpen = false;
	/// <summary>
	/// Set while a request or action awaits its reply; OnUICommand then ignores everything except
	/// Close.
	/// </summary>
	bool _inProcess = false;
	/// <summary>
	/// Value sent with mg_iapCloseUIView; it is set after a restore or a successful purchase.
	/// </summary>
	bool _didRefreshing = false;
	/// <summary>
	/// Makes DoClose run only once and blocks DoAction after closing starts.
	/// </summary>
	bool _isClosing = false;
	
	/// <summary>
	/// The text is cleared first, so an out-of-range id such as -1 leaves it blank instead of
	/// keeping an old message.
	/// </summary>
	void UpdateTextMessage(int textMessageId) {
		if (_text) {
			_text.text = string.Empty;
			if (textMessageId >= 0 && textMessageId < _curTextMessages.Length) {
				_text.text = _curTextMessages[textMessageId];
			}
		}
	}

	/// <summary>
	/// Disables all four commands, then closes after waitTime seconds. Because DoClose waits five
	/// more seconds, a failed request with waitTime 5 reaches mg_iapCloseUIView after about ten
	/// seconds.
	/// </summary>
	void AutoClose(int textMessageId = textMessageNotConnect, float waitTime = 3.0f) {
		UpdateTextMessage(textMessageId);

		Messenger.Broadcast("mg_iapUICmdCanExecute", new List<IAPAction>{
			IAPAction.Purchase, IAPAction.PurchaseFull, IAPAction.Restore, IAPAction.Close
		}, false);
		StartCoroutine(
			MgCoroutineHelper.WaitThenCallback(waitTime, () => {
				DoClose();
			})
		);
	}

	// mg_iapReqProductComplete
	void OnRequestProductComplete(bool didSucceed) {
		_inProcess = false;
		_didOpen = didSucceed;
		if (didSucceed) {
			if (_text) {
				_text.text = string.Empty;
			}
			Messenger.Broadcast("mg_iapUICmdCanExecute", new List<IAPAction>{
				IAPAction.Purchase, IAPAction.Restore
			}, true);
		} else {
			// The failure count persists across sessions in PlayerPrefs; the analytics event fires
			// only when the count is 1, and the count is read again after a later successful
			// purchase.
			int countFailed = PlayerPrefs.GetInt("rennovia_iap_requestfailed", 0) + 1;
			PlayerPrefs.SetInt("rennovia_iap_requestfailed", countFailed);
			PlayerPrefs.Save();

			if (countFailed == 1) {
				GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent("rennovia.iap.RequestFailed", new Dictionary<string, object>{
					{"count_failed", countFailed},
				});
			}
			AutoClose(textMessageNotConnect, 5.0f);
		}
	}

	// mg_iapActionComplete
	void OnActionComplete(IAPAction action, string productId, bool didSucceed, string error) {
		switch (action) {
			case IAPAction.Restore:
				// A restore closes the panel whatever didSucceed is.
				_inProcess = false;
				_didRefreshing = true;
				if (_text) {
					_text.text = string.Empty;
				}
				DoClose();
			break;
			case IAPAction.Purchase:
			case IAPAction.PurchasePick:
				_inProcess = false;
				if (didSucceed) {
					_didRefreshing = true;
					if (_text) {
						_text.text = string.Empty;
					}
					// Reads the stored failure count without incrementing it; BuyAfterFailed is
					// reported at most once, guarded by a flag that is saved before the event is
					// sent.
					int countFailed = PlayerPrefs.GetInt("rennovia_iap_requestfailed", 0);
					if (countFailed > 0) {
						int isSended = PlayerPrefs.GetInt("rennovia_iap_sendrequestfailed", 0);
						if (isSended == 0) {
							PlayerPrefs.SetInt("rennovia_iap_sendrequestfailed", 1);
							PlayerPrefs.Save();
							GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent("rennovia.iap.BuyAfterFailed", new Dictionary<string, object>{
								{"count_failed", countFailed},
							});
						}
					}
					DoClose();
				} else {
					// On failure the panel stays open, showing the canceled message with the error
					// appended and re-enabling all commands, including Close, so the user can
					// retry.
					UpdateTextMessage(textMessagePurchasesCanceled);
					if (_text) {
						_text.text += "\r\n" + error;
					}
					Messenger.Broadcast("mg_iapUICmdCanExecute", new List<IAPAction>{
						IAPAction.Purchase, IAPAction.PurchaseFull, IAPAction.Restore, IAPAction.Close
					}, true);				
					Messenger.Broadcast("mg_iapUIPurchaseComplete", productId, false);
				}
			break;
		}
	}
	
	// mg_iapUICommand
	void OnUICommand(IAPAction action, string productId) {
		// While a request or action is pending, only Close gets through; other commands are
		// dropped, not queued.
		if (_inProcess && action != IAPAction.Close) {
			return;
		}
		switch (action) {
			case IAPAction.Close:
				DoClose();
				break;
			
			case IAPAction.Restore:
			case IAPAction.Purchase:
			case IAPAction.PurchasePick:
				DoAction(action, productId);
				break;
			
			default:
				Debug.LogError(MgUnityExtension.AddTime("IAPUIViewController:OnUICommandAction: not supported command: ") + action);
				break;
		}
	}
	
	void DoClose() {
		if (_isClosing) {
			return;
		}
		_isClosing = true;
		// Shows the updating message and disables every command, including Close, for the
		// five-second wait.
		UpdateTextMessage(textMessageUpdatingPurchases);
		Messenger.Broadcast("mg_iapUICmdCanExecute", new List<IAPAction>{
			IAPAction.Purchase, IAPAction.PurchaseFull, IAPAction.Restore, IAPAction.Close
		}, false);
		StartCoroutine(
			MgCoroutineHelper.WaitThenCallback(5, () => {
				// The broadcast is skipped when Messenger has no entry for mg_iapCloseUIView.
				if (Messenger.eventTable.ContainsKey("mg_iapCloseUIView")) {
					Messenger.Broadcast("mg_iapCloseUIView", _didRefreshing);
				}
			})
		);
	}

	void DoAction(IAPAction action, string productId) {
		if (!_didOpen || _inProcess || _isClosing) {
			return;
		}
		_inProcess = true;
		UpdateTextMessage(textMessageWaitResponseServer);
		// Close is left enabled so the panel can still be dismissed while the server responds.
		Messenger.Broadcast("mg_iapUICmdCanExecute", new List<IAPAction>{
			IAPAction.Purchase, IAPAction.PurchaseFull, IAPAction.Restore
		}, false);
		Messenger.Broadcast("mg_iapAction", action, productId);
	}
	
	/**
	 * Awake
	 */
	void Awake()
	{
		Messenger.AddListener<bool>("mg_iapReqProductComplete", OnRequestProductComplete);
		Messenger.AddListener<IAPAction, string, bool, string>("mg_iapActionComplete", OnActionComplete);
		Messenger.AddListener<IAPAction, string>("mg_iapUICommand", OnUICommand);

		if (textIAPMessage == null) {
			// If the inspector field is empty, a child named TextIAPMessage is looked up; without
			// a TextMesh every text update is skipped.
			textIAPMessage = MgUnityExtension.FindChild(gameObject, "TextIAPMessage");
		}
		if (textIAPMessage) {
			_text = textIAPMessage.GetComponent<TextMesh>();
		}
		_curTextMessages = _textMessages.SafeGetByDefKey(GlobalSingletonBehaviour<AppState>.instance.currentLang, AppSettings.instance.ui.defaultLang);
	}

	/**
	 * Start
	 */
	void Start()
	{
		UpdateTextMessage(textMessageGoogleNotConnect);
		
		_didRefreshing = false;
		_inProcess = false;
		_isClosing = false;
		
		// The offline and low-space branches return before the product request, so _didOpen stays
		// false and the panel only auto-closes.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			AutoClose(textMessageNotConnect, 3.0f);
			return;
		}

		if (SysUtilsProxy.freeDiskSpace < InAppProducts.instance.minFreeSpace) {
			AutoClose(textMessageNotFreeSpace, 5.0f);
			return;
		}
		
		Messenger.Broadcast("mg_iapUICmdCanExecute", new List<IAPAction>{
			IAPAction.PurchaseFull, IAPAction.Close
		}, true);
		// Purchase commands are ignored until OnRequestProductComplete clears this flag.
		_inProcess = true;
		_didOpen = false;
		Messenger.Broadcast("mg_iapReqProduct");
	}
	
	/**
	 * OnDestroy
	 */
	void OnDestroy() 
	{
		if (Messenger.eventTable.ContainsKey("mg_iapReqProductComplete")) {
			Messenger.RemoveListener<bool>("mg_iapReqProductComplete", OnRequestProductComplete);
		}
		if (Messenger.eventTable.ContainsKey("mg_iapActionComplete")) {
			Messenger.RemoveListener<IAPAction, string, bool, string>("mg_iapActionComplete", OnActionComplete);
		}
		if (Messenger.eventTable.ContainsKey("mg_iapUICommand")) {
			Messenger.RemoveListener<IAPAction, string>("mg_iapUICommand", OnUICommand);
		}
	}
}

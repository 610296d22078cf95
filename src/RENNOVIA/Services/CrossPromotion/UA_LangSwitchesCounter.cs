/*
 * Measures how players use interface languages in multi-language builds and sends the results as
 * analytics events. On each language-changed message it reports how long the previous language was
 * active and how long the player stayed away before returning to a language. It also increments
 * switch counters kept in PlayerPrefs. On the next launch, Start reports those stored counters and
 * resets them. DoAwake must subscribe before any message arrives, and all timing uses
 * realtimeSinceStartup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
	public class UA_LangSwitchesCounter : GlobalSingletonBehaviour<UA_LangSwitchesCounter>
	{
		/// <summary>
		/// Count for this session, written over the stored total on every switch. Start zeroes the
		/// stored value after reporting it, so the stored value then holds only this session's
		/// switches.
		/// </summary>
		private int _switchesCounter;

		private float _timer;

		private MageAppUILang _timerLang;

		/// <summary>
		/// Maps each language that was left to the time it was left. An entry is removed once the
		/// player returns to that language.
		/// </summary>
		private Dictionary<MageAppUILang, float> _returnTimers;

		private const string _PLAYER_PREFS_KEY = "LangSwitches";

		private string SecondsToMinutes(float seconds)
		{
			string empty = string.Empty;
			// Buckets whole minutes for reporting: 130 s gives 2 and "2-3 minutes", and 400 s
			// gives 6 and "5-7 minutes".
			int num = Mathf.FloorToInt(seconds / 60f);
			if (num <= 4)
			{
				empty = num + "-" + (num + 1) + " minutes";
			}
			else if (num <= 6)
			{
				empty = "5-7 minutes";
			}
			else if (num <= 9)
			{
				empty = "7-10 minutes";
			}
			else if (num <= 14)
			{
				empty = "10-15 minutes";
			}
			else if (num <= 19)
			{
				empty = "15-20 minutes";
			}
			else
			{
				empty = "20+ minutes";
			}
			return empty;
		}

		private void SendEvent(string eventSuffix, MageAppUILang lang, float seconds)
		{
			string eventValue = SecondsToMinutes(seconds);
			SendEvent(eventSuffix, lang, eventValue);
		}

		private void SendEvent(string eventSuffix, MageAppUILang lang, string eventValue)
		{
			// Every branch of SecondsToMinutes yields a non-empty string, so only the string path
			// with a count can skip here.
			if (!string.IsNullOrEmpty(eventValue))
			{
				// Enum values below 10 go to the "en-zh" group and the rest to "ko+", giving event
				// names such as rennovia.cp.activeLangTimer.en-zh.
				string arg = ((int)lang < 10) ? "en-zh" : "ko+";
				string @event = "rennovia.cp." + eventSuffix + "." + arg;
				GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(@event, new Dictionary<string, object>
				{
					{
						lang.ToString(),
						eventValue
					}
				});
			}
		}

		private void SendLangTimerEvent(MageAppUILang lang, float seconds)
		{
			SendEvent("activeLangTimer", lang, seconds);
		}

		private void SendLangReturnTimerEvent(MageAppUILang lang, float seconds)
		{
			SendEvent("returnToLangTimer", lang, seconds);
		}

		private void OnLangChangedMsg()
		{
			// On returning to a language left earlier, this reports the time spent away and then
			// forgets that leave time.
			if (_returnTimers.ContainsKey(GlobalSingletonBehaviour<AppState>.instance.currentLang))
			{
				SendLangReturnTimerEvent(GlobalSingletonBehaviour<AppState>.instance.currentLang, Time.realtimeSinceStartup - _returnTimers[GlobalSingletonBehaviour<AppState>.instance.currentLang]);
				_returnTimers.Remove(GlobalSingletonBehaviour<AppState>.instance.currentLang);
			}
			// Stamps when the outgoing language was left, replacing any older stamp.
			if (!_returnTimers.ContainsKey(_timerLang))
			{
				_returnTimers.Add(_timerLang, Time.realtimeSinceStartup);
			}
			else
			{
				_returnTimers[_timerLang] = Time.realtimeSinceStartup;
			}
			// Must run before _timerLang is reassigned below, because it reports the active time
			// of the outgoing language.
			SendLangTimerEvent(_timerLang, Time.realtimeSinceStartup - _timer);
			_timer = Time.realtimeSinceStartup;
			_timerLang = GlobalSingletonBehaviour<AppState>.instance.currentLang;
			_switchesCounter++;
			PlayerPrefs.SetInt("LangSwitches", _switchesCounter);
			string key = "LangSwitches_" + GlobalSingletonBehaviour<AppState>.instance.currentLangStr;
			PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + 1);
			PlayerPrefs.Save();
		}

		protected override void DoAwake()
		{
			// Single-language builds never subscribe, so _returnTimers stays null and
			// OnLangChangedMsg never runs.
			if (!AppSettings.instance.ui.isMultiLang)
			{
				return;
			}
			_returnTimers = new Dictionary<MageAppUILang, float>();
			_timer = Time.realtimeSinceStartup;
			_timerLang = GlobalSingletonBehaviour<AppState>.instance.currentLang;
			Messenger.AddListener(SendLangChangedEvent.langChangedMsg, OnLangChangedMsg);
		}

		private void Start()
		{
			if (!AppSettings.instance.ui.isMultiLang)
			{
				return;
			}
			// -1 means nothing has been stored yet. A stored 0 from a session with no switches is
			// still reported.
			int @int = PlayerPrefs.GetInt("LangSwitches", -1);
			if (@int != -1)
			{
				GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent("rennovia.cp.langSwitches", new Dictionary<string, object>
				{
					{
						"switches",
						@int.ToString()
					}
				});
				PlayerPrefs.SetInt("LangSwitches", 0);
			}
			// Only enabled languages are checked. Non-zero counters are reported as
			// activeLangCount and then reset to 0.
			foreach (KeyValuePair<MageAppUILang, bool> item in AppSettings.instance.ui.supportedLang)
			{
				if (item.Value)
				{
					string key = "LangSwitches_" + item.Key;
					int @int2 = PlayerPrefs.GetInt(key, 0);
					if (@int2 != 0)
					{
						SendEvent("activeLangCount", item.Key, @int2.ToString());
						PlayerPrefs.SetInt(key, 0);
					}
				}
			}
			PlayerPrefs.Save();
		}

		protected override void DoDestroy()
		{
			// When AppSettings is gone, this check falls through and the code still tries to
			// unsubscribe, guarded by the event table lookup.
			if (!(AppSettings.instance == null) && !AppSettings.instance.ui.isMultiLang)
			{
				return;
			}
			if (Messenger.eventTable.ContainsKey(SendLangChangedEvent.langChangedMsg))
			{
				Messenger.RemoveListener(SendLangChangedEvent.langChangedMsg, OnLangChangedMsg);
			}
		}
	}
}

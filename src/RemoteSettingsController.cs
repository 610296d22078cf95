/*
 * Copies remote tuning values into PlayerPrefs once at startup, and starts cross-promotion loading
 * when a promo layout is set. Awake records the first launch. When online, it subscribes to
 * RemoteSettings.Updated and sets a one-second deadline. Start waits until a qualifying update
 * arrives or the deadline passes, then calls HandleRemoteUpdate. When offline, Start reads the
 * values without waiting.
 */
using System;
using System.Collections;
using RENNOVIA.Services.CrossPromotion;
using UnityEngine;

public class RemoteSettingsController : MonoBehaviour
{
    private string _crossPosition;
    private int _promoNum;
    private float _initializationTimeLimit;
    private bool _isStart;

    private bool _initialized;
    private bool _subscribedToRemoteSettingsUpdate;

    private void HandleRemoteUpdate()
    {
        // FirstRate is overwritten from remote only while the stored value is not 0, so once it
        // reaches 0 it stays 0. With no stored key, the default 2 lets the remote value in.
        if (PlayerPrefs.GetInt("FirstRate", 2) != 0)
        {
            PlayerPrefs.SetInt("FirstRate", RemoteSettings.GetInt("FirstRate", 2));
        }

        PlayerPrefs.SetInt("ViewRate", RemoteSettings.GetInt("ViewRate", 3));
        PlayerPrefs.SetInt("ViewRateNotDraw", RemoteSettings.GetInt("ViewRateNotDraw", 4));
        PlayerPrefs.SetInt("FlagShow", RemoteSettings.GetInt("FlagShow", 0));

        if (!PlayerPrefs.HasKey("Locks"))
        {
            var newLock = 12;

            // Locks is written only when no value is stored yet. A remote value above 15 is
            // replaced by 12, so 20 gives 12 and 9 gives 9.
            newLock = RemoteSettings.GetInt("Locks_Android", 12) <= 15
                ? RemoteSettings.GetInt("Locks_Android", 12)
                : 12;

            PlayerPrefs.SetInt("Locks", newLock);
        }

        PlayerPrefs.SetInt("RateType", RemoteSettings.GetInt("RateType", 0));

        _crossPosition = RemoteSettings.GetString("PromoPosition", string.Empty);
        PlayerPrefs.SetString("PromoPosition", _crossPosition);

        if (!string.IsNullOrEmpty(_crossPosition))
        {
            // Counts entries other than "0" in the comma-separated list, so "1,0,3" gives a
            // _promoNum of 2. StartPromo runs at most once.
            var splitCross = _crossPosition.Split(new[] {','});
            foreach (var t in splitCross)
            {
                if (t != "0") _promoNum++;
            }
            if (!_isStart) StartPromo();
        }
    }

    private void StartPromo()
    {
        _isStart = true;
        CrossManager.instance.SetNumberOfPromosForLanguage(MageAppUILang.none, _promoNum);
        CrossManager.instance.LoadPromoForCurrentLanguage();
    }

    private void OnRemoteSettingsUpdated()
    {
        // Updates raised before frame 2 are ignored, so the wait goes on until a later update
        // arrives or the deadline passes.
        if (Time.frameCount < 2)
        {
            return;
        }
        
        RemoteSettings.Updated -= OnRemoteSettingsUpdated;
        _subscribedToRemoteSettingsUpdate = false;
        _initialized = true;
    }

    private void Awake()
    {
        if (!PlayerPrefs.HasKey("Total_FirstLaunchTime"))
        {
            PlayerPrefs.SetString("Total_FirstLaunchTime", DateTime.Now.ToString());
            PlayerPrefs.SetInt("isFirstZapusk", 1);
        }
        else
        {
            PlayerPrefs.SetInt("isFirstZapusk", 0);
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            _initialized = true;
            return;
        }
        
        // If no qualifying update arrives, Start's wait loop ends one second after this point.
        _initializationTimeLimit = Time.time + 1f;
        _subscribedToRemoteSettingsUpdate = true;
        RemoteSettings.Updated += OnRemoteSettingsUpdated;
    }

    private IEnumerator Start()
    {
       
        if (AppSettings.instance.ui.isMultiLang)
            UA_LangSwitchesCounter.Run(false);

	    while (!_initialized && (Time.time < _initializationTimeLimit))
        {
            yield return new WaitForEndOfFrame();
        }

        HandleRemoteUpdate();
    }

    private void OnDestroy()
    {
        if (_subscribedToRemoteSettingsUpdate)
        {
            RemoteSettings.Updated -= OnRemoteSettingsUpdated;
        }
    }
}

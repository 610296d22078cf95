/*
 * A button widget that opens the store page of an app advertised by a push notification. A touch
 * sets inProcess, and DoBreakTouch then blocks further touches. With the parental gate on, opening
 * waits for the gate's success callback, while failure clears inProcess. Opening picks the paid
 * app id if that app is installed, otherwise the plain id. It logs an analytics event with that id
 * and "banner_open", opens the store and loads scene 0. Awake and destroy both reset app state,
 * and destroy also clears the push data.
 */
using UnityEngine;
using MgCommonUtilsDefs;
using System.Collections.Generic;
using ZalteRex.Services.Push;

[DisallowMultipleComponent]
public class MagePushOpenButton:ButtonWidget {
    public bool inProcess;

    private void OpenBanner()
    {
		string pushBundle;

		if (!MgCommonUtils.IsAppInstalled(PushNotificationState.paidAppID))
		{
			pushBundle = PushNotificationState.appID;
		}
		else
		{
			pushBundle = PushNotificationState.paidAppID;
		}
		var dict = new Dictionary<string, object>
		{
			{ "bundleID",  pushBundle},
			{ "state", "banner_open" }
		};

		GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(OneSignalPushController.eventPushName, dict);

        MgCommonUtils.GetAppInStore(pushBundle, MageAppReferalsSource.Push);
        GlobalSingletonBehaviour<AppState>.instance.LoadScene(0);
    }

    override protected void DoAwake() {
        base.DoAwake();
        inProcess = false;
		GlobalSingletonBehaviour<AppState>.instance.ResetState();

	}

	override protected bool DoBreakTouch() {
        return inProcess;
    }

    override protected void DoTouch() {
        inProcess = true;
        if (widgetSettings.parentalGate) {
            GlobalSingletonBehaviour<AppState>.instance.parentalGateSvc.CreateUIView(
                delegate(MonoBehaviour obj) {
                    OpenBanner();
                },
                delegate(MonoBehaviour obj) {
                    inProcess = false;
                }
            );
        } else {
            OpenBanner();
        }
    }

	override protected void DoDestroy () 
	{
		PushNotificationState.ClearData();
		GlobalSingletonBehaviour<AppState>.instance.ResetState ();
		base.DoDestroy ();
	}
}

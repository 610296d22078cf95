/*
 * Logs a touch analytics event, then requests an in-app review and broadcasts Rate_App_Close when
 * a listener exists. A RateType of 2 skips the parental gate. Any other value, including the
 * default 1 when unset, runs the request inside the gate's callback instead. Both paths log an
 * open event before the request.
 */
using UnityEngine;
using UnityEngine.Analytics;
/// <summary>
/// Button open rate in AppStore provided by iOS Review API.
/// </summary>
[DisallowMultipleComponent]
public class ReviewButtonIOS : BaseOpenUrlButton
{
	protected override void DoTouch()
	{
		uaData["action"] = "touch";
		Analytics.CustomEvent(_uaOpenUrlEvent, uaData);
        if (PlayerPrefs.GetInt("RateType", 1) == 2)
            widgetSettings.parentalGate = false;
        else
            widgetSettings.parentalGate = true;

        if (widgetSettings.parentalGate)
        {
            // The review request, its analytics and the broadcast run only inside the callback
            // handed to the gate service.
            GlobalSingletonBehaviour<AppState>.instance.parentalGateSvc.CreateUIView(delegate (MonoBehaviour p)
            {
                uaData["action"] = "open";
                Analytics.CustomEvent(_uaOpenUrlEvent, uaData);
                ReviewRequestProxy.SetOldMode(false);
                ReviewRequestProxy.RequestReview();
                if (Messenger.eventTable.ContainsKey("Rate_App_Close"))
                {
                    Messenger.Broadcast("Rate_App_Close");
                }
            });
        }
        else
        {
            uaData["action"] = "open";
            Analytics.CustomEvent(_uaOpenUrlEvent, uaData);
			ReviewRequestProxy.SetOldMode(false);
			ReviewRequestProxy.RequestReview();
            if (Messenger.eventTable.ContainsKey("Rate_App_Close"))
            {
                Messenger.Broadcast("Rate_App_Close");
            }
        }
	}
}

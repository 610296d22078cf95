/*
 * Logs a touch event, then logs an open event and opens the store review page, putting the
 * parental gate first when settings enable it.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class ReviewButton : BaseOpenUrlButton {

	public ReviewButton() 
	{
		
	}
	
	protected override void DoTouch() 
	{
		uaData ["action"] = "touch";
		GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(_uaOpenUrlEvent, uaData);
		
		if (widgetSettings.parentalGate) {
			// With the gate on, the open event and the review run only inside the callback handed
			// to the gate service.
			GlobalSingletonBehaviour<AppState>.instance.parentalGateSvc.CreateUIView((p) => {
				uaData["action"] = "open";
	            GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(_uaOpenUrlEvent, uaData);
				ReviewRequestProxy.OpenReview();
			});
		} else {
			uaData["action"] = "open";
            GlobalSingletonBehaviour<AnalyticsService>.instance.TrackEvent(_uaOpenUrlEvent, uaData);
			ReviewRequestProxy.OpenReview();
		}
	}
}

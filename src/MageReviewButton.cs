/*
 * Asks the platform for an app review instead of opening a URI, reusing the base button's
 * analytics payload and parental gate flow. DoAwake sets the ReviewView bit on
 * AppState.uiViewMode, and DoDestroy clears it again. After the review request, a delayed
 * coroutine destroys the uiView prompt and clears the field, which then makes DoTouch ignore
 * further touches.
 */
using UnityEngine;
using System;
using FullInspector;

[DisallowMultipleComponent]
public class MageReviewButton : BaseOpenUrlButton
{
    /// <summary>
    /// DoTouch returns early while this is null, whether the prompt was never assigned or was
    /// already destroyed by OpenReview.
    /// </summary>
    public GameObject uiView = null;
    /// <summary>
    /// If set, DoDestroy calls it with this button before the base "destroy" event is sent.
    /// </summary>
    public Action<MonoBehaviour> doneRequestReviewHandler = null;

    private void OpenReview()
    {
		ReviewRequestProxy.OpenReview ();
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(1, ()=> 
        {
			if (uiView != null) 
			{
		            GameObject.Destroy (uiView);
				uiView = null;
			}
        }));
    }

    protected override void DoAwake ()
    {
		base.DoAwake ();

        AppState.instance.uiViewMode |= MageAppUIViewMode.ReviewView;
    }

    /// <summary>
    /// Replaces the base DoTouch entirely, so GetUri and its empty-URI check play no part here.
    /// </summary>
    protected override void DoTouch() 
    {
		if (uiView == null) { // the prompt is closing: the review was asked for
			return;
		}

        uaData["action"] = "touch";
		AnalyticsService.instance.TrackEvent(_uaOpenUrlEvent, uaData);

        if (widgetSettings.parentalGate)
        {
            AppState.instance.parentalGateSvc.CreateUIView((MonoBehaviour p) =>
            {
                uaData["action"] = "open";
				AnalyticsService.instance.TrackEvent(_uaOpenUrlEvent, uaData);
                MgAudioHelper.Click();
                OpenReview();
            });
        }
        else
        {
            uaData["action"] = "open";
			AnalyticsService.instance.TrackEvent(_uaOpenUrlEvent, uaData);
            MgAudioHelper.Click();
            OpenReview();
        }
    }

    protected override void DoDestroy ()
    {
        // Clears only the ReviewView bit and leaves any other view-mode flags as they were.
        AppState.instance.uiViewMode = AppState.instance.uiViewMode & (~MageAppUIViewMode.ReviewView);

        if(doneRequestReviewHandler != null)
        {
            doneRequestReviewHandler(this);
        }

        base.DoDestroy ();
    }
}

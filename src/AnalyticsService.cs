/*
 * Sends app events to Unity Analytics from a singleton component. Each Track method builds a small
 * dictionary and passes it to Analytics.CustomEvent under either a fixed event name or the
 * caller's name. Most payloads use a single "value" key; exceptions use "message", "type" and
 * "stackTrace" instead. The shorter TrackEvent overloads fill in "Default" for the missing
 * category and sub-category and forward to the four-argument forms. Those forms pass on only the
 * event name and payload, so the category and sub-category never reach Unity Analytics.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Analytics service. Sends events to Unity Analytics.
/// </summary>
public class AnalyticsService : GlobalSingletonBehaviour<AnalyticsService> {

    /// <summary>
    /// Hands the id straight to Unity Analytics.
    /// </summary>
    public void SetUserIdentity(string userId)
    {
        Analytics.SetUserId(userId);
    }

    /// <summary>
    /// Both defaults are "Default". The shorter TrackEvent overloads supply them when the caller
    /// omits a category or sub-category.
    /// </summary>
    string _defaultCategory = "Default";
    string _defaultSubCategory = "Default";
    /// <summary>
    /// Each screen view is sent as a "Location" event, with the screen name under "value".
    /// </summary>
    public void TrackScreen(string screenName)
    {
        Dictionary<string, object> analyticsEvent =
            new Dictionary<string, object>();
        analyticsEvent.Add("value", screenName);
        Analytics.CustomEvent("Location", analyticsEvent);
    }

    /// <summary>
    /// Each deeplink is sent as a "Deeplink" event, with the link text under "value".
    /// </summary>
    public void TrackDeeplink(string deeplink)
    {
        Dictionary<string, object> analyticsEvent =
            new Dictionary<string, object>();
        analyticsEvent.Add("value", deeplink);
        Analytics.CustomEvent("Deeplink", analyticsEvent);
    }

    public void TrackTransaction(string productId, string transactionId, decimal price, string currencyCode)
    {
    }

    public void TrackTransactionError(string productId, string error)
    {
    }

    /// <summary>
    /// Sends an "Error" event with the exception's message, its runtime type name (without
    /// namespace) and its stack trace. The stack trace is null for an exception that was created
    /// but never thrown.
    /// </summary>
    public void TrackException(Exception e)
    {
        Dictionary<string, object> analyticsEvent =
            new Dictionary<string, object>();
        analyticsEvent.Add("message", e.Message);
        analyticsEvent.Add("type", e.GetType().Name);
        analyticsEvent.Add("stackTrace", e.StackTrace);
        Analytics.CustomEvent("Error", analyticsEvent);
    }

    /// <summary>
    /// The caller's dictionary becomes the event parameters as-is. eventCategory and
    /// eventSubCategory are accepted but not used.
    /// </summary>
    public void TrackEvent( string eventCategory, string eventSubCategory, string eventName, IDictionary<string, object> args)
    {
        Analytics.CustomEvent(
            eventName,
            args
            );
    }

    public void TrackEvent( string eventCategory, string eventName, IDictionary<string, object> args)
    {
        TrackEvent(eventCategory, _defaultSubCategory, eventName, args

            );
    }

    public void TrackEvent( string eventName, IDictionary<string, object> args)
    {
        TrackEvent(_defaultCategory, _defaultSubCategory, eventName, args

            );
    }

    /// <summary>
    /// Wraps a single string under the "value" key. As in the other four-argument forms, the
    /// category and sub-category are not sent.
    /// </summary>
    public void TrackEvent(
        string eventCategory,
        string eventSubCategory,
        string eventName,
        string value
    )
    {
        Dictionary<string, object> analyticsEvent =
            new Dictionary<string, object>();

        analyticsEvent.Add("value", value);

        Analytics.CustomEvent(
            eventName,
            analyticsEvent
            );
    }

    public void TrackEvent(
        string eventCategory,
        string eventName,
        string value
    )
    {
        TrackEvent(eventCategory, _defaultSubCategory,  eventName, value);
    }

    public void TrackEvent(
        string eventName, 
        string value
    )
    {
        TrackEvent(_defaultCategory, _defaultSubCategory, eventName, value);
    }

    /// <summary>
    /// Same as the string form, but the number is boxed into the payload under "value".
    /// </summary>
    public void TrackEvent(
        string eventCategory,
        string eventSubCategory,
        string eventName,
        long value
    )
    {
        Dictionary<string, object> analyticsEvent =
            new Dictionary<string, object>();

        analyticsEvent.Add("value", value);

        Analytics.CustomEvent(
            eventName,
            analyticsEvent
            );
    }

    public void TrackEvent(
        string eventCategory,
        string eventName,
        long value
    )
    {
        TrackEvent(eventCategory, _defaultSubCategory,  eventName, value);
    }

    public void TrackEvent(
        string eventName,
        long value
    )
    {
        TrackEvent(_defaultCategory, _defaultSubCategory, eventName, value);
    }


    public void Run()
    {
        Debug.Log("AnalyticsService is runed.");
    }

    protected override void DoAwake()
    {
        
    }
}

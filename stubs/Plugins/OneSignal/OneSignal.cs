// Replacement for the OneSignal push SDK (2.x API): init builder, tags, observers and opened notifications, with no service behind it.
using System;
using System.Collections.Generic;
using UnityEngine;

// The host or a test plays the device and the service: OneSignal.DeliverOpened(result) is the user opening a
// notification (kept until the app has set its handler with EndInit, as on a cold start from a notification);
// OneSignal.DeliverPermission(status) is the user answering the permission prompt. Tags sent are kept in
// OneSignal.tags and logged.
public static class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public delegate void PermissionObservable(OSPermissionStateChanges stateChanges);

    public delegate void SubscriptionObservable(OSSubscriptionStateChanges stateChanges);

    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }

    public sealed class UnityBuilder
    {
        internal string appId;
        internal NotificationOpened notificationOpenedDelegate;

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            notificationOpenedDelegate = inNotificationOpenedDelegate;
            return this;
        }

        public void EndInit()
        {
            builder = this;
            Debug.Log("OneSignal: initialized with app id " + appId);
            var queued = new List<OSNotificationOpenedResult>(pendingOpened);
            pendingOpened.Clear();
            foreach (var result in queued)
            {
                DeliverOpened(result);
            }
        }
    }

    static UnityBuilder builder;
    static readonly List<OSNotificationOpenedResult> pendingOpened = new List<OSNotificationOpenedResult>();
    static OSPermissionState permission = new OSPermissionState();
    static OSSubscriptionState subscription = new OSSubscriptionState();

    // Every tag sent, by key (a later value replaces an earlier one, as on the service).
    public static readonly Dictionary<string, string> tags = new Dictionary<string, string>();

    public static OSInFocusDisplayOption inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;

    public static event PermissionObservable permissionObserver;

    public static event SubscriptionObservable subscriptionObserver;

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
    {
        return new UnityBuilder { appId = appID };
    }

    public static void SendTag(string tagName, string tagValue)
    {
        tags[tagName] = tagValue;
        Debug.Log("OneSignal: SendTag " + tagName + "=" + tagValue);
    }

    public static void SendTags(Dictionary<string, string> tagsToSend)
    {
        foreach (var pair in tagsToSend)
        {
            SendTag(pair.Key, pair.Value);
        }
    }

    // Would empty the device's notification tray; there is none here, so the call is logged.
    public static void ClearOneSignalNotifications()
    {
        Debug.Log("OneSignal: ClearOneSignalNotifications");
    }

    // The user opens a notification: the app's opened handler gets it.
    public static void DeliverOpened(OSNotificationOpenedResult result)
    {
        if (result == null || result.notification == null)
        {
            throw new ArgumentNullException("result");
        }
        if (builder == null || builder.notificationOpenedDelegate == null)
        {
            pendingOpened.Add(result);
            return;
        }
        Debug.Log("OneSignal: notification opened: " + result.notification.payload?.title);
        builder.notificationOpenedDelegate(result);
    }

    // The user answers the permission prompt: the permission observers, then (subscribed or not) the subscription observers.
    public static void DeliverPermission(OSNotificationPermission status)
    {
        var from = permission;
        permission = new OSPermissionState { hasPrompted = true, status = status };
        permissionObserver?.Invoke(new OSPermissionStateChanges { from = from, to = permission });
        bool subscribed = status == OSNotificationPermission.Authorized && builder != null;
        if (subscribed != subscription.subscribed)
        {
            var before = subscription;
            subscription = new OSSubscriptionState
            {
                subscribed = subscribed,
                userId = subscribed ? before.userId ?? Guid.NewGuid().ToString() : before.userId,
            };
            subscriptionObserver?.Invoke(new OSSubscriptionStateChanges { from = before, to = subscription });
        }
    }
}

public class OSNotificationOpenedResult
{
    public OSNotification notification;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
    public string title;
    public string subtitle;
    public string body;
    public string bigPicture;
    public Dictionary<string, object> additionalData;
}

public class OSPermissionState
{
    public bool hasPrompted;
    public OSNotificationPermission status;
}

public class OSPermissionStateChanges
{
    public OSPermissionState to;
    public OSPermissionState from;
}

public class OSSubscriptionState
{
    public bool subscribed;
    public string userId;
}

public class OSSubscriptionStateChanges
{
    public OSSubscriptionState to;
    public OSSubscriptionState from;
}

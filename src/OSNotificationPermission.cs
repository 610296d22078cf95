/// <summary>
/// Three notification permission states; NotDetermined is 0 and the default.
/// </summary>
public enum OSNotificationPermission {
    NotDetermined,
    Denied,
    Authorized,
}

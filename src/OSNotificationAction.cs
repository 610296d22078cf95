/// <summary>
/// Holds a notification action's ID and whether the notification was opened or an action was taken.
/// </summary>
public class OSNotificationAction {


  public string actionID;
  public ActionType type;
  
  public enum ActionType {
    Opened = 0,
    ActionTaken = 1
  }
}

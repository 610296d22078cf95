/*
 * On tap, clears the game's show-rate flag, returns home from the drawing or dance UI, then
 * broadcasts EventName.
 */
using UnityEngine;

public class Caltavel_DestroyView : MonoBehaviour {
	public GameObject View;
	public string EventName;

	void OnMouseDownMT ()
	{					
		Beldero.Utils.MonoBehaviourSingleton<GameController>.Instance._isShowRate = false;
		
		if (GameObject.Find ("CanvasDrawingScene")) {
			Beldero.Utils.MonoBehaviourSingleton<DrawingUIController>.Instance.Home ();
		} else
			DanceUIController.Instance.Home ();

		// The broadcast goes out only when the event table already has an entry for EventName.
		if (Messenger.eventTable.ContainsKey (EventName))
			Messenger.Broadcast (EventName);
    }
}

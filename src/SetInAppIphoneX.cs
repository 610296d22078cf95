/*
 * When SetPosIphoneX.Instance exists, moves the close button down by 75 units, scales center to
 * 0.9 in x and y, and enables the restore button's IAP command.
 */
using UnityEngine;

public class SetInAppIphoneX : MonoBehaviour {

	public GameObject close;
	public GameObject center;
    public GameObject restore;

    void SetScalePos(){
		close.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (close.GetComponent<RectTransform>().anchoredPosition.x, close.GetComponent<RectTransform>().anchoredPosition.y-75);
        center.transform.localScale = new Vector3 (0.9f,0.9f,1f);

	}

	// Use this for initialization
	void Start () {
        if (SetPosIphoneX.Instance) {            
            SetScalePos();
            restore.GetComponentInChildren<IAPUICommandButton>().widgetSettings.canExecute = true;
		}

	}
	

	// Update is called once per frame
	void Update () {
		
	}
}

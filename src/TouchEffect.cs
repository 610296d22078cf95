/*
 * Shows a glow object at the touch point while the screen is touched, and destroys it half a
 * second after the touch ends. The script sits on its own camera. On the first touch that camera
 * copies the main camera's orthographic size and is set to draw after it, and the main camera
 * stops rendering the TransparentFX layer. The first instance keeps its parent object across scene
 * loads.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class TouchEffect : MonoBehaviour {
	
	public GameObject effectTouch;
	
	private GameObject _touchGO;
	private static TouchEffect _instance;

    public bool dontDestroy = true;

	private void Awake() {

        if (dontDestroy == false)
            return;

		// A later copy arriving with a new scene deactivates and destroys its whole parent object,
		// so only the first instance stays.
		if(_instance != null) {
			transform.parent.gameObject.SetActive(false);
			Destroy(transform.parent.gameObject);
		}
		else
		{
			DontDestroyOnLoad(transform.parent.gameObject);
			_instance = this;
		}
	}

	// Update is called once per frame
	void Update() {
		if(Input.touchCount > 0) {
			if(_touchGO) {
				// The z value is fixed at 5.
				Vector3 pos = gameObject.GetComponent<Camera>().ScreenToWorldPoint(Input.GetTouch(0).position);
				pos = new Vector3(pos.x, pos.y, 5f);
				_touchGO.transform.position = pos;
			}
			else
				CreateTouchGO();
		}
		
		if(Input.touchCount <= 0 && _touchGO != null) {
			StartCoroutine(DestroyTouchGO(_touchGO, 0.5f));
			_touchGO = null;
		}
	}
	
	private void CreateTouchGO()
	{
		gameObject.GetComponent<Camera>().orthographicSize = Camera.main.orthographicSize;
		gameObject.GetComponent<Camera>().depth = Camera.main.depth + 10;
		// This clears the TransparentFX bit from the main camera's mask, so after this only this
		// camera draws that layer.
		Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer("TransparentFX"));
		Vector3 pos = gameObject.GetComponent<Camera>().ScreenToWorldPoint(Input.GetTouch(0).position);
		pos = new Vector3(pos.x, pos.y , 5f);
		// The prefab's own position is moved as well as the copy's.
		effectTouch.transform.position = pos;
		
		_touchGO = (GameObject)Instantiate(effectTouch);
		_touchGO.transform.parent = gameObject.transform;
		_touchGO.transform.position = pos;
		_touchGO.SetActive(true);
	}
	
	private IEnumerator DestroyTouchGO(GameObject go, float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		
		Destroy(go);
		go = null;
	}
}

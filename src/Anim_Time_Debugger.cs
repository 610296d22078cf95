/*
 * Looks up and keeps this object's Animation component when it wakes.
 */
using UnityEngine;

public class Anim_Time_Debugger : MonoBehaviour {

	private Animation anim;

	void Awake () {
		anim = GetComponent<Animation>();

	}
	
	private void LateUpdate () {
	}

}

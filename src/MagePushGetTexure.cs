/*
 * On Start, puts the push banner texture on this object's renderer's shared material, so other
 * objects using that material show it too.
 */
using UnityEngine;

using ZalteRex.Services.Push;

public class MagePushGetTexure : MonoBehaviour {
	void Start () {
		var renderer = this.gameObject.GetComponent<Renderer>();
		if (renderer != null) {
			renderer.sharedMaterial.mainTexture = PushNotificationState.banner;
		}
	}
}

/*
 * Removes a lock overlay once its product is unlocked. On Awake and every OnEnable it asks
 * InAppProducts whether productId is unlocked, and it also listens for the unlock-complete
 * message. That message is matched by productId when one is set, or otherwise by the lockButton
 * reference.
 */
using Tuner;
using UnityEngine;

public class IAPUILinkedLock : MonoBehaviour
{
	public GameObject lockButton;
	public string productId;

	bool __unlockProduct = false;

	void DoUnlockProductComplete(string p_productId, GameObject p_lockButton)
	{
		if (__unlockProduct) {
			return;
		}
		if (!string.IsNullOrEmpty(productId)) {
			if (productId == p_productId) {
				Destroy(gameObject);
			}
		} else if (lockButton != null && lockButton == p_lockButton) {
			Destroy(gameObject);
		}
	}

	void DoCheckUnlockProduct()
	{
		if (__unlockProduct) {
			return;
		}
		if (!string.IsNullOrEmpty(productId)) {
			__unlockProduct = InAppProducts.instance.GetUnlock(productId);
			if (__unlockProduct && gameObject != null) {
				gameObject.SetActive(false);
				Destroy(gameObject);
			}
		}
	}

	/**
	 * Awake
	 */
	void Awake()
	{
		Messenger.AddListener<string, GameObject>("mg_iapUnlockProductComplete", DoUnlockProductComplete);
		DoCheckUnlockProduct();
	}
	
	/**
	 * OnEnable
	 */
	void OnEnable()
	{
		DoCheckUnlockProduct();
	}

	/**
	 * OnDestroy
	 */
	void OnDestroy() 
	{
		if (Messenger.eventTable.ContainsKey("mg_iapUnlockProductComplete")) {
			Messenger.RemoveListener<string, GameObject>("mg_iapUnlockProductComplete", DoUnlockProductComplete);
		}
	}
}

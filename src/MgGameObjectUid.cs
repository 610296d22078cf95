/*
 * Gives each instance a new GUID string, and a copy added beside an existing one removes itself
 * through a zero-delay Invoke.
 */
using UnityEngine;

/// <summary>
/// 遊戲物件唯一性ID值，由MileNor提供
/// </summary>
public class MgGameObjectUid : MonoBehaviour
{
	[HideInInspector]
	public string uid = System.Guid.NewGuid ().ToString ();

	void Reset ()
	{
		// 保証同一遊戲物件上不能有兩個以上，移除多餘的項目

		if (GetComponents<MgGameObjectUid> ().Length > 1) {
			Invoke ("DestroyThis", 0);
		}
	}

	void DestroyThis ()
	{
		DestroyImmediate (this);
	}
}

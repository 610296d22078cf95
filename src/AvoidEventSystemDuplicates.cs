/*
 * On Awake, activates the assigned event system object only if no EventSystem is current yet.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AvoidEventSystemDuplicates : MonoBehaviour
{
	public GameObject eventSystemObj;

	private void Awake()
	{
		if (!(eventSystemObj == null) && EventSystem.current == null)
		{
			eventSystemObj.SetActive(value: true);
		}
	}
}

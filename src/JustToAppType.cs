/*
 * In Awake, deactivates and destroys its own game object unless the active app type equals
 * appType.
 */
using UnityEngine;

public class JustToAppType : MonoBehaviour 
{
    public MageAppType appType = MageAppType.free;

	void Awake ()
    {
        if (AppSettings.instance.appInfo.activeAppType != appType)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }
}

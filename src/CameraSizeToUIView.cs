/*
 * Once, in Awake, sets the orthographic size of the attached camera, or of the main camera if none
 * is attached, to what MgCommonUtils.CalcCamSizeToUIView returns, and tells the UI containers (mg_uiCamSizeToUIView).
 */
using UnityEngine;

/// <summary>
/// скрипт размещать на камере для выравнивания размера камеры относительно размера UI вьюхи
/// скрипт предполагает работу только с орографической камерой
/// </summary>
public class CameraSizeToUIView : MonoBehaviour
{
    private Camera _cam;

    private void Awake()
    {
        _cam = gameObject.GetComponent<Camera>();
        if(_cam == null)
        {
            _cam = Camera.main;
        }
        _cam.orthographicSize = MgCommonUtils.CalcCamSizeToUIView(_cam);
        Messenger.Broadcast("mg_uiCamSizeToUIView");
    }
}

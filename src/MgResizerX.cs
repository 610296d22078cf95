/*
 * Adjusts a centered visual once, in Awake, for the aspect ratio that AppState reports. If that
 * ratio is listed in aspectPosCorrect, the object's local Y shifts by the computed camera size
 * minus MgCommonUtils.baseOrtographicSizeToUI. If it is listed in aspectScaleCorrect, its X scale
 * is multiplied by the camera aspect divided by baseUIScale. The two lists are optional and
 * checked independently, so one ratio can trigger both changes.
 */
using UnityEngine;

/// <summary>
/// Компоненто, иллюстрирующий специфику ресайза отрисовки сцены под конкретное соотношение сторон,
/// размещается на GameObject'e, содержащем графическую визуализацию (всегда центрированную!)
/// </summary>
public class MgResizerX : MonoBehaviour
{
    public Camera workCamera;
    public MageAppAspectRatio[] aspectPosCorrect;
    public MageAppAspectRatio[] aspectScaleCorrect;

    /// <summary>
    /// калибровочный размер камеры, здесь это для HD UI
    /// </summary>
    float baseUICamSize = 768;
    /// <summary>
    /// коэффициент скейлинга - 1.5 из UIScaleToSize.cs
    /// </summary>
    float baseUIScale = 1.5f;
    
    /// <summary>
    /// Вычисление размера камеры относительно размера UI вьюхи,
    /// запись его в переменную класса.
    /// </summary>
    private void GetBaseCamSize()
    {
        if(workCamera == null)
        {
            workCamera = Camera.main;
        }
        baseUICamSize = MgCommonUtils.CalcCamSizeToUIView(workCamera);
    }
    
    void Awake()
    {
        Vector3 posScale = transform.localPosition;
        //берем соотношение сторон
        MageAppAspectRatio curAspect = GlobalSingletonBehaviour<AppState>.instance.aspect;
        // Must run before both loops: it resolves workCamera, which the scale branch reads, and
        // fills baseUICamSize, which the position branch reads.
        GetBaseCamSize();
        if(aspectPosCorrect != null)
        {
            for(int i = 0; i < aspectPosCorrect.Length; ++i)
            {
                if(curAspect == aspectPosCorrect[i])
                {
                    // Built from the local position saved before the loops, with x and z
                    // unchanged; for example, a base of 640 and a computed size of 600 lower y by
                    // 40.
                    transform.localPosition = new Vector3(posScale.x, posScale.y - (MgCommonUtils.baseOrtographicSizeToUI - baseUICamSize), posScale.z);
                    break;
                }
            }

        }
        
        if(aspectScaleCorrect != null)
        {
            for(int i = 0; i < aspectScaleCorrect.Length; ++i)
            {                
                if(curAspect == aspectScaleCorrect[i])
                {
                    // A camera aspect equal to baseUIScale leaves the X scale as it is, while an
                    // aspect of 2.0 widens it by about 1.33; Y and Z scale are never touched.
                    float scaleCoef = (float)workCamera.aspect/(float)baseUIScale;
                    posScale = transform.localScale;
                    posScale.x = scaleCoef*posScale.x;
                    transform.localScale = posScale;
                    break;
                }
            }
        }
    }
}

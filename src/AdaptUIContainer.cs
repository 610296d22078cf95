/*
 * Keeps a UI container scaled and shifted vertically to match an orthographic camera. Awake
 * records the original scale and position and subscribes to mg_uiCamSizeToUIView. Start waits
 * until the end of the frame, then runs OnAdaptCam, which computes baseUICamSize and the vertical
 * shift, followed by OnAdaptScale, which applies them. After that, LateUpdate reapplies the scale
 * whenever the orthographic size drifts by more than sensitivityCamSize, and the message
 * recomputes the camera values.
 */
using UnityEngine;


/// <summary>
/// Приложения используют 2 ортогональных камеры: Game и UI. Означает, что любой объект с точки зрения камеры UI - есть плоскость. 
/// Игровая камера предназначена для игрового контейнера. UI камеру поддерживает контейнер.
/// Для всех аспектов UI View: UI камера проецируется так, что bottom камеры равен 
/// нижней границе фиксированных размеров контейнера:
/// size = MgCommonUtils.baseOrtographicSizeToUI;
/// position = new Vector3(0, 0, -20);
/// Но 2я проблема в том, что все объекты камер UI получают смещение от точки Zero независимо от aspect, размер смещения = position.y. 
/// Если бы была задача для UI верстки, т.е. выравнивание контейнера изначально привязки к точке Zero, то никаких вычислений бы не требовалось:
/// container.transform.localPosition = new Vector3(0, 0, -20)
/// Но Unity не предлагает решения, когда необходимо выравнивание контейнера изначально с верхней точкой Zero. Потому для обработки этого необходим класс данного типа 
/// 
/// </summary>
public class AdaptUIContainer : MonoBehaviour
{
    [Header("Камера, к которой привязан scale & pos.")]
    public Camera workCamera;
    /// <summary>
    /// Исходный scale
    /// </summary>
    private Vector3 _sclOrig = new Vector3(1, 1, 1);
    private Vector3 _posOrig = new Vector3(1, 1, 1);

    /// <summary>
    /// Базовый scale который будет адаптироваться в зависимости от workCamera.orthographicSize
    /// </summary>
    public float baseUICamSize = 768.0f;
    /// <summary>
    /// отклонение размера камеры camSize - baseCamPos от качества изображения, тем большего размера должен быть scale, чтобы компенсировать камеру. 
    /// Принимает значения:
    /// A. sensitivityScale = 0f - пересчет scale в слушателе OnCameraSizeToUIView
    /// Б. 0f < sensitivityScale < 32f - пересчет scale в апдейте до тех пор, пока не будет готова ортогональная камера целевого размера (как правило поддерживают запуск OnCameraSizeToUpdate)
    /// </summary>
    public float sensitivityCamSize = 0.1f;
    [Tooltip("Если true то применяется алгоритм позиционирования контейнера: MgCommonUtils.baseOrtographicSizeToUI - baseUICamSize;")]
    public bool shiftAtDeltaCamSize = true;
    /// <summary>
    /// Приложения используют 2 ортогональных камеры: Game и UI. Означает, что любой объект с точки зрения камеры UI - есть плоскость. 
    /// Игровая камера предназначена для игрового контейнера. UI камеру поддерживает контейнер.
    /// Для всех аспектов UI View: UI камера проецируется так, что bottom камеры равен 
    /// нижней границе фиксированных размеров контейнера:
    /// size = MgCommonUtils.baseOrtographicSizeToUI;
    /// position = new Vector3(0, 0, -20);
    /// Если camera MB является данной типовой, то она автоматически настраивается на представление backgroundimage как есть.
    /// В редакторе возможно противоположное свойство - ортогональная камера адаптирована под область игрового камеры.
    /// флаг true - в приложении камера меняет свой размер для аспекта
    /// флаг false - в приложении камера не меняет свой размер для аспекта
    /// </summary>
    [Tooltip("в приложении адаптивное изменение камеры для аспектов")]
    public bool adaptiveCamSize = true;
    [Tooltip("в приложении адаптивное изменение позиции камеры для аспектов")]
    public bool adaptiveShiftCamSize = true;

    private float _sclAdapt = 1.0f;
    private float _camSizePrev;
    private float _shiftY;
    // флаг, что отключена инициализация
    private bool _waitInit = true;

    /// <summary>
    /// Обработка размера камеры на разных аспектах.
    /// </summary>
    void OnAdaptCam()
    {
        if (workCamera == null) workCamera = Camera.main;
        // Overwrites the inspector value, so 768 matters only until the first OnAdaptCam, which
        // Start always runs before OnAdaptScale.
        baseUICamSize = MgCommonUtils.CalcCamSizeToUIView(workCamera);

        if (shiftAtDeltaCamSize)
        {
            // The shift is the gap from MgCommonUtils.baseOrtographicSizeToUI. It uses the
            // computed UI size when adaptiveCamSize is on, and the camera's own orthographic size
            // otherwise.
            _shiftY = (adaptiveCamSize) ? 
                baseUICamSize - MgCommonUtils.baseOrtographicSizeToUI : 
                workCamera.orthographicSize - MgCommonUtils.baseOrtographicSizeToUI;

            // Adds the part of the camera's world y that comes from its parents (world minus local
            // position).
            if (adaptiveShiftCamSize)
                _shiftY = _shiftY + (workCamera.transform.position.y - workCamera.transform.localPosition.y);
        }

    }
    
    void OnAdaptScale()
    {
        // Otherwise the last computed baseUICamSize and _shiftY are reused unchanged.
        if (workCamera == null)
            OnAdaptCam();

        // Recorded so LateUpdate can detect later size changes.
        _camSizePrev = workCamera.orthographicSize;

        // For example, orthographic size 864 over a baseUICamSize of 768 gives 1.125, enlarging
        // the original scale by 12.5%.
        _sclAdapt = workCamera.orthographicSize / baseUICamSize;

        transform.localScale = _sclAdapt * _sclOrig;
        if (shiftAtDeltaCamSize)
        {
            Vector3 v = _posOrig;
            // сдвиг вертикальный оригинальный + сдвиг вертикальный при адаптации к разрешению
            v.y = _posOrig.y + _sclAdapt * _shiftY;
            // The shift scales with the same factor: a _shiftY of 40 at 1.125 moves the container
            // 45 from its original y.
            transform.localPosition = v;
        }

        // Для aspect UI в 2орх при targetResolution 4:3 размер contentui тах получается равным MgCommonUtils.baseOrtographicSizeToUI + 6f;
        // Чтобы содержимое карты при скроллинге не выходило за пределы безопасной границы, должна быть дополнительная
        // корректировка масштаба транслируемого на UI слой для всех aspect > 2
        if (workCamera.aspect > 1.79f)
            transform.localScale = workCamera.aspect / 1.79f * transform.localScale;
    }

    /// <summary>
    /// Выполняем более грубый пересчет размера слоя ...
    /// </summary>
    private void OnCameraSizeToUIView()
    {
        OnAdaptCam();

        // Until Start's deferred setup finishes, the message refreshes only the camera values, and
        // the scale waits for that setup.
        if(!_waitInit)
            OnAdaptScale();
    }
    

    void Awake()
    {
        // Captured once; every adaptation multiplies and offsets these originals, so repeated
        // calls never compound.
        _sclOrig = transform.localScale;
        _posOrig = transform.localPosition;

        // Removed in OnDestroy, and the message name must match on both sides.
        Messenger.AddListener("mg_uiCamSizeToUIView", OnCameraSizeToUIView);

        if (workCamera == null) workCamera = Camera.main;
    }

    // Use this for initialization
    void Start()
    {
        //последовательно выполняем инициализацию camSize и scale
        StartCoroutine(MgCoroutineHelper.WaitEndOfFrameThenCallback(() => 
        {
            OnAdaptCam();
            OnAdaptScale();

            // Until this is cleared, LateUpdate and the message handler skip scaling.
            _waitInit = false;
        }));
    }

    /// <summary>
    ///  Выполняем более точное позиционирование при изменении размера камеры.
    /// </summary>
    void LateUpdate()
    {
        if (_waitInit)
            return;

        // Only size changes beyond sensitivityCamSize rescale; a change of 0.05 with the default
        // 0.1 is ignored. Camera movement alone never retriggers.
        if (Mathf.Abs(_camSizePrev - workCamera.orthographicSize) > sensitivityCamSize)
        {
            OnAdaptScale();
        }
    }

    void OnDestroy()
    {
        // Skips removal when the message has no entry in the table.
        if (Messenger.eventTable.ContainsKey("mg_uiCamSizeToUIView"))
            Messenger.RemoveListener("mg_uiCamSizeToUIView", OnCameraSizeToUIView);
    }
}

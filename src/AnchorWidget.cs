/*
 * Positions an object on screen after a configurable frame delay. It snaps the object's center so
 * that its renderer bounds touch a chosen edge, corner or the center of the work camera's view, or
 * sit beside another AnchorWidget's object. It then adds a per-aspect-ratio offset and can
 * multiply the scale by a per-aspect-ratio coefficient. Start schedules _ResizeWidget; a widget
 * anchored to another first asks that widget to resize, so chains resolve target-first. The
 * __isResize flag makes ResizeWidget do nothing once a resize has happened.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;
using System;

/// <summary>
/// Вывыравнивает объект в соотвествии с выбранным anchor
/// и положением камеры. Для равномерного заполнения
/// экрана объекты расставляются по кругу от угла к
/// срединам сторон а затем по часовой стрелке вдоль
/// границ сцены.
/// </summary>
public class AnchorWidget : BaseBehavior<FullSerializerSerializer>
{
    /// <summary>
    /// Serialized but hidden storage for offset, keyed by aspect ratio; the inspector edits it
    /// through the property.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private Dictionary<MageAppAspectRatio, Vector3> _offset;
    /// <summary>
    /// Поправка к пользовательскому смещению
    /// </summary>
    [FullInspector.InspectorOrder(3)]
	[FullInspector.ShowInInspector]
	public Dictionary<MageAppAspectRatio, Vector3> offset
    {
        get
        {
            if(_offset == null)
            {
                _offset = new Dictionary<MageAppAspectRatio, Vector3>();
            }
            // Guarantees a zero AspectOthers entry, so the fallback lookup in _ResizeWidget always
            // finds a key.
            if(!_offset.ContainsKey(MageAppAspectRatio.AspectOthers))
            {
                _offset.Add(MageAppAspectRatio.AspectOthers, Vector3.zero);
            }
            return _offset;
        }
        set
        {
            _offset = value;
        }
    }
    /// <summary>
    /// When false, the inspector hides the scaleCoef table and _ResizeWidget leaves the scale
    /// untouched.
    /// </summary>
    public bool applyScaleCoef = false;    
    [UnityEngine.SerializeField]
    [UnityEngine.HideInInspector]
    private Dictionary<MageAppAspectRatio, Vector3> _scaleCoef;
    /// <summary>
    /// Коэффициенты изменения масштаба объекта при различных соотношениях сторон
    /// </summary>
    [FullInspector.InspectorOrder(3)]
    [FullInspector.ShowInInspector]
    [FullInspector.InspectorShowIf("applyScaleCoef")]
    public Dictionary<MageAppAspectRatio, Vector3> scaleCoef
    {
        get
        {
            if(_scaleCoef == null)
            {
                _scaleCoef = new Dictionary<MageAppAspectRatio, Vector3>();
            }
            if(!_scaleCoef.ContainsKey(MageAppAspectRatio.AspectOthers))
            {
                // The fallback coefficient is Vector3.one, so an unlisted aspect ratio leaves the
                // scale unchanged.
                _scaleCoef.Add(MageAppAspectRatio.AspectOthers, Vector3.one);
            }
            return _scaleCoef;
        }
        set
        {
            _scaleCoef = value;
        }
    }
	
	/// <summary>
    /// локальный сдвиг во времени для применения изменения размера
    /// Необходим для синхронизации с корректным значением камеры
    /// </summary>
    [InspectorOrder(1)]
	[InspectorTooltip("кол-во кадров ожидания перед изменением размера. Hеобходим для синхронизации с корректным значением камеры!")]
	public int waitFrameToResize = 1;

	/// <summary>
	/// The Relative* values need relativeWidget to carry both an AnchorWidget and a Renderer;
	/// otherwise the anchor step leaves the position as it was.
	/// </summary>
	[FullInspector.InspectorOrder(2)]
	public AnchorType anchor = AnchorType.TopRight;

	/// <summary>
	/// Объект, который отображается на экране. Положение вычисляется от ширины/высоты этого объекта
	/// Если не задан, то используется объект на котором висит скрипт.
	/// </summary>
	/// <remarks>
	/// Объект должен быть центрирован, то есть позиция его трансформа/положения его центра!
	/// </remarks>
    [InspectorOrder(1.2)]
	public GameObject rendererWidget;
    /// <summary>
    /// Ссылка на объект относительно которого будет рассчитывать положение на экране
    /// </summary>
    [InspectorOrder(1.1)]
	public GameObject relativeWidget;

	/// <summary>
	/// Для работы с нестандартным положением камеры
	/// </summary>
    [InspectorOrder(4)]
	public Camera WorkCamera
	{
		get
		{
			// Resolved to Camera.main on first access and then cached.
			if(_workCamera == null)
			{
				_workCamera = Camera.main;
			}
			return _workCamera;
		}
		private set
		{
			_workCamera = value;
		}
	}

	// Помечает объект как уже изменивший размер, чтобы родительские элементы
	// не меняли его размер
	private bool __isResize = false;

	/// <summary>
	/// Изменяет позицию виджета в соотвествии с заданным якорем.
	/// </summary>
	private void _ResizeWidget()
	{
		Vector3 vecToEdge;
        // An aspect ratio with no entry in the table falls back to AspectOthers, which the offset
        // getter always creates.
        MageAppAspectRatio aspRatio = MgCommonUtils.GetAspectRatio(WorkCamera);
        if(!offset.ContainsKey(aspRatio))
        {
            aspRatio = MageAppAspectRatio.AspectOthers;
        }
        Vector3 addPos = offset[aspRatio];

		// Starts from the current world position, so any axis a case does not set keeps its value:
		// z always, and x and y for None or for an unresolved relative anchor.
		Vector3 screenPosRaw = this.transform.position;
		Vector3 widgetOldPos = Vector3.zero;
		AnchorWidget relativeWidgetBehaviour = null;
        // Start assigns rendererWidget before this runs; if it has no Renderer, the anchor step is
        // skipped but the offset and scale are still applied.
        Renderer _rendererWindget = rendererWidget.GetComponent<Renderer>();
		Renderer _renderRelativeWidget = null;

		if(relativeWidget)
		{
			relativeWidgetBehaviour = relativeWidget.GetComponent<AnchorWidget>();
			if(relativeWidgetBehaviour)
			{
				// The neighbour is positioned first so the position read below is its final one;
				// its own flag stops it from repeating the work for each dependent widget.
				relativeWidgetBehaviour.ResizeWidget();
				_renderRelativeWidget = relativeWidget.GetComponent<Renderer>();
			}
			widgetOldPos = relativeWidget.transform.position;
		}

		if (_rendererWindget)
		{
			switch (anchor)
			{
			case AnchorType.None:
				break;

			case AnchorType.BottomLeft:
                // Screen point (0,0) is the bottom-left corner; adding half the bounds makes the
                // edges touch. For example, a corner at (-8,-4.5) and bounds of 2 by 1 put the
                // center at (-7,-4).
                vecToEdge = WorkCamera.ScreenToWorldPoint(Vector3.zero);
				screenPosRaw.x = vecToEdge.x + 0.5f * _rendererWindget.bounds.size.x;
                screenPosRaw.y = vecToEdge.y + 0.5f * _rendererWindget.bounds.size.y;
				break;

			case AnchorType.BottomMidle:
				// Screen point (width/2, 0) is the middle of the bottom edge, so only the height
				// offset applies.
				vecToEdge = WorkCamera.ScreenToWorldPoint(0.5f * Screen.width * Vector3.right);
				screenPosRaw.x = vecToEdge.x;
				screenPosRaw.y = vecToEdge.y + 0.5f * _rendererWindget.bounds.size.y;
				break;

			case AnchorType.BottomRight:
				vecToEdge = WorkCamera.ScreenToWorldPoint(Screen.width * Vector3.right);
                screenPosRaw.x = vecToEdge.x - 0.5f * _rendererWindget.bounds.size.x;
                screenPosRaw.y = vecToEdge.y + 0.5f * _rendererWindget.bounds.size.y;
				break;

			case AnchorType.TopLeft:
				// The top edge has screen y equal to Screen.height, so half the height is
				// subtracted to keep the object inside the view.
				vecToEdge = WorkCamera.ScreenToWorldPoint(Screen.height * Vector3.up);
				screenPosRaw.x = vecToEdge.x + 0.5f * _rendererWindget.bounds.size.x;
				screenPosRaw.y = vecToEdge.y - 0.5f * _rendererWindget.bounds.size.y;
				break;

            case AnchorType.TopMidle:
                vecToEdge = WorkCamera.ScreenToWorldPoint(new Vector3(0.5f * Screen.width, Screen.height, 0.0f));
                screenPosRaw.x = vecToEdge.x;
                screenPosRaw.y = vecToEdge.y - 0.5f * _rendererWindget.bounds.size.y;
                break;

            case AnchorType.TopRight:
                vecToEdge = WorkCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0.0f));
                screenPosRaw.x = vecToEdge.x - 0.5f * _rendererWindget.bounds.size.x;
                screenPosRaw.y = vecToEdge.y - 0.5f * _rendererWindget.bounds.size.y;
                break;

			case AnchorType.Center:
				// Center ignores the bounds and puts the object's center on the screen center.
				vecToEdge = WorkCamera.ScreenToWorldPoint(new Vector3(0.5f * Screen.width, 0.5f * Screen.height, 0.0f));
				screenPosRaw.x = vecToEdge.x;
				screenPosRaw.y = vecToEdge.y;
				break;

			case AnchorType.LeftMidle:
				vecToEdge = WorkCamera.ScreenToWorldPoint(0.5f * Screen.height * Vector3.up);
				screenPosRaw.x = vecToEdge.x + 0.5f * _rendererWindget.bounds.size.x;
				screenPosRaw.y = vecToEdge.y;
				break;

			case AnchorType.RightMidle:
				vecToEdge = WorkCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0.5f * Screen.height, 0));
				screenPosRaw.x = vecToEdge.x - 0.5f * _rendererWindget.bounds.size.x;
				screenPosRaw.y = vecToEdge.y;
				break;

			case AnchorType.RelativeLeft:
                if (relativeWidget && _renderRelativeWidget)
				{
                    // Centers end up half of both widths apart, with this widget on the
                    // neighbour's right. For example, a neighbour at x=2 with width 4 and this
                    // widget's width 2 give x = 2 + 3 = 5.
                    screenPosRaw.x = widgetOldPos.x + 0.5f*(_renderRelativeWidget.bounds.size.x + _rendererWindget.bounds.size.x);
					screenPosRaw.y = widgetOldPos.y;
				}
				break;

			case AnchorType.RelativeRight:
				if (relativeWidget && _renderRelativeWidget)
				{
                    // The mirror case: this widget ends up on the neighbour's left, touching its
                    // edge.
                    screenPosRaw.x = widgetOldPos.x - 0.5f * (_renderRelativeWidget.bounds.size.x + _rendererWindget.bounds.size.x);
					screenPosRaw.y = widgetOldPos.y;
				}
				break;

			case AnchorType.RelativeBottom:
				if (relativeWidget && _renderRelativeWidget)
				{
					screenPosRaw.x = widgetOldPos.x;
                    // This widget is stacked below the neighbour, touching its lower edge, with
                    // the same X.
                    screenPosRaw.y = widgetOldPos.y - 0.5f * (_renderRelativeWidget.bounds.size.y + _rendererWindget.bounds.size.y);
				}
				break;


			case AnchorType.RelativeTop:
				if (relativeWidget && _renderRelativeWidget)
				{
					screenPosRaw.x = widgetOldPos.x;
                    screenPosRaw.y = widgetOldPos.y + 0.5f * (_renderRelativeWidget.bounds.size.y+_rendererWindget.bounds.size.y);
				}
				break;
			}
		}

		// The world position is set first and the offset is then added in local space, so the
		// offset follows the parent's axes and scale.
		this.transform.position = screenPosRaw;
		this.transform.localPosition += addPos;
        if(applyScaleCoef)
        {
            aspRatio = MgCommonUtils.GetAspectRatio(WorkCamera);
            if(!scaleCoef.ContainsKey(aspRatio))
            {
               aspRatio = MageAppAspectRatio.AspectOthers;
            }
            Vector3 coef = scaleCoef[aspRatio];
            // Multiplies the current local scale component by component; for example, a scale of
            // (2,2,1) with a coefficient of (1.5,1,1) becomes (3,2,1).
            this.transform.localScale = Vector3.Scale(this.transform.localScale, coef);
        }
		// Set after the work, so later ResizeWidget calls, such as those from widgets anchored to
		// this one, return at once.
		__isResize = true;
	}

    /// <summary>
    /// Переубеждает элемент, чтобы он пересчитал свое положение
    /// точнее - отменяет блок на повторный перерасчет положения виджета
    /// </summary>
	public void ResizeWidget()
	{
		if (__isResize)
			return;

		_ResizeWidget();
	}

    /// <summary>
    /// базовый метод
    /// </summary>
	private void Start()
	{
		if (rendererWidget == null)
		{
			// Falls back to this object before the delayed call, because _ResizeWidget reads the
			// Renderer of rendererWidget.
			rendererWidget = this.gameObject;			
		}
        // The delay of waitFrameToResize gives the camera time to reach its correct value before
        // any position is computed from it.
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(waitFrameToResize, ResizeWidget));
	}

	private Camera _workCamera;

    /// <summary>
    /// The Relative* members position the widget against relativeWidget, the others against screen
    /// points of the work camera, and None keeps the current position.
    /// </summary>
    [Serializable]
    public enum AnchorType
    {
        None,
        TopLeft,
        TopMidle,
        TopRight,
        BottomLeft,
        BottomMidle,
        BottomRight,
        Center,
        LeftMidle,
        RightMidle,
        RelativeLeft,
        RelativeRight,
        RelativeBottom,
        RelativeTop
    }
}

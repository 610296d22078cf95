/*
 * Builds and keeps up an orthographic GUI camera, a root container and a root SpriteGUIWidget, and
 * sizes that root to fill the screen. Start, Update and editor gizmo drawing call Setup and
 * UpdateScreen, which set is_dirty whenever scale, camera size, root bounds or container depth
 * change. UpdateLayout then reruns widget layout until the flag stays clear. In play mode,
 * LateUpdate ray-casts the mouse against the widget hierarchy to find the topmost widget under it
 * and the widget clicked this frame. The mouse properties share a once-per-frame cache, and
 * EmulateMouseCollision can override that cache.
 */
using UnityEngine;
using Beldero.Utils;

[ExecuteInEditMode]
[MonoBehaviourSingletonAttribute(false, false, false, OnlyActive = true, AutoCreate = false)]
public class SpriteGUIController : MonoBehaviourSingleton<SpriteGUIController>
{
    [HideInInspector]
    public Camera cam;
    [HideInInspector]
    public Transform root_container;
    [HideInInspector]
    public SpriteGUIWidget root_widget;

    /// <summary>
    /// UpdateLayout clears this before each layout pass, and widgets may set it again through
    /// SetDirty; the editor gizmo is drawn red while it stays set.
    /// </summary>
    public bool is_dirty;
    /// <summary>
    /// Frame number up to which DetectMouseCollision reuses its cached result; -1 lets detection
    /// run on frame 0.
    /// </summary>
    private int last_collision_frame = -1;

    private SpriteGUIWidget _WidgetUnderMouse;
    private SpriteGUIWidget _PrevWidgetUnderMouse;
    private SpriteGUIWidget _LastWidgetUnderMouse;

    public void SetDirty()
    {
        is_dirty = true;
    }

    /// <summary>
    /// Runs every Update, so a missing camera, container or root widget is found among the children
    /// or created again; assigned references are left alone.
    /// </summary>
    private void Setup()
    {
        Instance = this;

        if (cam == null)
        {
            cam = gameObject.GetComponentInChildren<Camera>();
            if (cam == null)
            {
                GameObject go = new GameObject("GUI Camera");
                cam = go.AddComponent<Camera>();
            }
            ObjectUtils.ResetToParent(cam.transform, transform);
            cam.gameObject.layer = gameObject.layer;

            // Clearing only depth at camera depth 1 draws the GUI over lower-depth cameras, and
            // the culling mask limits it to this object's layer, which the container is given too.
            cam.clearFlags = CameraClearFlags.Depth;
            cam.backgroundColor = Color.clear;
            cam.depth = 1;

            cam.orthographic = true;
            cam.nearClipPlane = 1;
            cam.farClipPlane = 1000;
            cam.cullingMask = 1 << gameObject.layer;
        }

        if (root_container == null)
        {
            root_container = transform.Find("RootContainer");
            if (root_container == null)
            {
                GameObject go = new GameObject("RootContainer");
                root_container = go.transform;
            }
            ObjectUtils.ResetToParent(root_container, transform);
            root_container.gameObject.layer = gameObject.layer;
        }

        if (root_widget == null)
        {
            root_widget = root_container.GetComponent<SpriteGUIWidget>();
            if (root_widget == null)
            {
                root_widget = root_container.gameObject.AddComponent<SpriteGUIWidget>();
            }
        }
    }

    private void UpdateScreen()
    {
        // Container
        Vector3 container_scale = transform.localScale;
        // Keeps x equal to y and z at 1, so the controller always scales uniformly.
        container_scale.z = 1;
        container_scale.x = container_scale.y;
        if (transform.localScale != container_scale)
        {
            transform.localScale = container_scale;
            SetDirty();
        }
        float container_pixel_size = container_scale.y;

        // Root
        float width = Screen.width;
        float height = Screen.height;

        if (Application.isEditor && !Application.isPlaying)
        {
            if (Camera.current != null)
            {
                // When not playing, the width follows the aspect of the camera currently drawing,
                // so the root matches that view.
                width = height * Camera.current.aspect;
            }
        }

        // With scale s, the view is height*s world units tall and the root is height local units
        // scaled by s, so one local unit is one screen pixel.
        float half_height = height * 0.5f * container_pixel_size;
        if (cam.orthographicSize != half_height)
        {
            cam.orthographicSize = half_height;
            SetDirty();
        }

        // With near 1 and far 1000: threshold 2, range 999, depth 997, centre 498.5; the root
        // spans z 0 to 997, and the container offset of 2 puts it at 2 to 999, inside the clip
        // range.
        float near_threshold = cam.nearClipPlane * 2;
        float depth_range = cam.farClipPlane - cam.nearClipPlane;
        float min_depth = depth_range - near_threshold;
        Bounds cur_bounds = root_widget.GetBounds();
        Bounds new_bounds = new Bounds(new Vector3(0, 0, min_depth * 0.5f), new Vector3(width, height, min_depth));
        if (cur_bounds != new_bounds)
        {
            root_widget.SetBounds(new_bounds);
            SetDirty();
        }

        Vector3 container_pos = root_container.localPosition;
        container_pos.z = near_threshold;
        if (root_container.localPosition != container_pos)
        {
            root_container.localPosition = container_pos;
            SetDirty();
        }
    }

    private void Start()
    {
        Setup();
        UpdateScreen();
        UpdateLayout();
    }

    private void OnDrawGizmos()
    {
        if (Application.isEditor && !Application.isPlaying)
        {
            Setup();
            UpdateScreen();
            UpdateLayout();

            Bounds bounds = root_widget.GetBounds();
            Gizmos.matrix = root_container.localToWorldMatrix;
            if (is_dirty)
            {
                Gizmos.color = Color.red.SetA(0.5f);
            }
            else
            {
                Gizmos.color = Color.green.SetA(0.5f);
            }
            Gizmos.DrawWireCube(bounds.center, bounds.size);
            Gizmos.matrix = Matrix4x4.identity;
        }
    }

    void UpdateLayout()
    {
        // Caps layout at ten passes per call; if a pass keeps setting the flag, it stays set and
        // the work continues next frame.
        int layout_iterations = 1;
        while (is_dirty)
        {
            is_dirty = false;
            root_widget.UpdateLayout();
            if (layout_iterations == 10)
            {
                break;
            }
            ++layout_iterations;
        }
    }

    private void Update()
    {
        Setup();

        // While editing, UpdateScreen runs from OnDrawGizmos instead.
        if (Application.isEditor && !Application.isPlaying)
        {
            UpdateLayout();
        }
        else
        {
            UpdateScreen();
        }
    }

    void LateUpdate()
    {
        // Mouse state is only tracked in play mode; ClickedWidget is cleared first, so it holds a
        // widget only on a frame where button 0, 1 or 2 went down.
        root_widget.ListenRecursive();
        UpdateLayout();

        if (Application.isEditor && !Application.isPlaying)
        {
            return;
        }

        ClickedWidget = null;
        DetectMouseCollision();
        if (InputMT.GetMouseButtonDown(0) || InputMT.GetMouseButtonDown(1) || InputMT.GetMouseButtonDown(2))
        {
            ClickedWidget = _WidgetUnderMouse;
        }
    }

    public SpriteGUIWidget WidgetUnderMouse
    {
        get
        {
            DetectMouseCollision();
            return _WidgetUnderMouse;
        }
    }

    public SpriteGUIWidget PrevWidgetUnderMouse
    {
        get
        {
            DetectMouseCollision();
            return _PrevWidgetUnderMouse;
        }
    }

    public SpriteGUIWidget LastWidgetUnderMouse
    {
        get
        {
            DetectMouseCollision();
            return _LastWidgetUnderMouse;
        }
    }

    public SpriteGUIWidget ClickedWidget
    {
        get;
        private set;
    }

    void DetectMouseCollision()
    {
        // Any number of property reads in one frame share a single ray-cast.
        if (last_collision_frame >= Time.frameCount)
        {
            return;
        }

        // Widget under mouse
        Ray ray = cam.ScreenPointToRay(InputMT.mousePosition);
        float ray_distance = cam.farClipPlane - cam.nearClipPlane; 
        SpriteGUIWidget best_widget = null;
        float best_dist = float.MaxValue;
        // The cast length is the whole clip range.
        ObjectUtils.WalkHierarchy(root_container, (child) => {
            SpriteGUIWidget widget = child.GetComponent<SpriteGUIWidget>();
            if (widget == null)
            {
                return;
            }
            if (widget.DetectCollision(ray, ray_distance))
            {
                // Pick topmost
                Vector3 widget_coord = cam.WorldToScreenPoint(widget.transform.position);
                // Screen z is the distance from the camera, so the nearest hit wins; with <=, a
                // later-visited widget at equal distance replaces an earlier one.
                if (widget_coord.z <= best_dist)
                {
                    best_dist = widget_coord.z;
                    best_widget = widget;
                }
            }
        }, true);

        // Last keeps the most recent non-null widget, while Prev may be null.
        if (_WidgetUnderMouse != null)
        {
            _LastWidgetUnderMouse = _WidgetUnderMouse;
        }
        _PrevWidgetUnderMouse = _WidgetUnderMouse;
        _WidgetUnderMouse = best_widget;
        last_collision_frame = Time.frameCount;
    }

    public void EmulateMouseCollision(SpriteGUIWidget widget, int nframes = 0)
    {
        if (_WidgetUnderMouse != null)
        {
            _LastWidgetUnderMouse = _WidgetUnderMouse;
        }
        _PrevWidgetUnderMouse = _WidgetUnderMouse;
        _WidgetUnderMouse = widget;
        // The guard skips detection through frame frameCount+nframes: at frame 100 with nframes 2,
        // frames 100 to 102 keep this widget and detection resumes at 103.
        last_collision_frame = Time.frameCount + nframes;
    }
}

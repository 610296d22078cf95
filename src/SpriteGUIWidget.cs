/*
 * Lays out sprite-based GUI widgets in a Unity transform hierarchy and hit-tests them. At runtime,
 * Listen runs every frame and feeds the transform and inspector values to change listeners, which
 * mark the shared SpriteGUIController dirty. UpdateLayout works top-down: it copies the parent's
 * layer, scales the widget against pixel, millimetre, parent or screen units, positions it inside
 * the parent widget's bounds, recurses into child widgets, then arranges those children along one
 * axis. Bounds come from the shared mesh, or from NonmeshBounds when there is none. Two static
 * work lists are shared by every instance during distribution.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Beldero.Utils;
using UnityEngine;

///
/// View component: Widget functionality 
///
[ExecuteInEditMode]
public class SpriteGUIWidget : MonoBehaviour
{
    /// <summary>
    /// When set, UpdateNormalization takes units, fit and scale from this widget, falls back to
    /// this widget's own units where the template's are None, and multiplies in this widget's
    /// scale.
    /// </summary>
    public SpriteGUIWidget NormalizationRuleTemplate = null;
    public CoordinateUnits NormalizationUnitX = CoordinateUnits.None;
    public CoordinateUnits NormalizationUnitY = CoordinateUnits.None;
    public FitRules NormalizationFit = FitRules.FitAspect;
    public Vector2 NormalizationScale = Vector2.one;
    public bool NormalizationFlipXY = false;

    public Alignments AlignmentX = Alignments.None;
    public Alignments AlignmentY = Alignments.None;
    public CoordinateUnits AlignmentUnitsX = CoordinateUnits.None;
    public CoordinateUnits AlignmentUnitsY = CoordinateUnits.None;
    /// <summary>
    /// Multiplied according to AlignmentUnitsX/Y: None discards it, Pixel leaves it unchanged,
    /// Self/Parent/Screen treat it as a fraction of that size.
    /// </summary>
    public Vector2 AlignmentOffset = Vector2.zero;
    public bool UseOriginX = false;
    public bool UseOriginY = false;
    /// <summary>
    /// Fraction of the scaled bounds that lands on the aligned position when UseOriginX/Y is set;
    /// for example, x = 0.5 puts the horizontal centre there.
    /// </summary>
    public Vector2 Origin = Vector2.zero;
    
    /// <summary>
    /// Used as the bounds only while the MeshFilter has no shared mesh; with NormalizeBounds on,
    /// normalization writes its result here.
    /// </summary>
    public Bounds NonmeshBounds = new Bounds();
    public CollisionModes CollisionMode = CollisionModes.Transparency;

    public DistributeAxes DistributeAxis = DistributeAxes.None;
    /// <summary>
    /// Children are distributed only when both this and DistributeAxis are not None.
    /// </summary>
    public DistributeModes DistributeMode = DistributeModes.None;

    /// <summary>
    /// When true, normalization treats the geometry as 1x1 and stores the computed size in
    /// NonmeshBounds instead of changing localScale.
    /// </summary>
    public bool NormalizeBounds = false;

    // Data change listeners
    private ChangeListener<Vector3> position_listener;
    /// <summary>
    /// Each listener is created with its callback and is given the current value on every Listen
    /// call.
    /// </summary>
    private ChangeListener<Vector3> scale_listener;
    private ChangeListener<Transform> parent_listener;
    private ChangeListener<int> childcount_listener;
    private ChangeListener<SpriteGUIWidget> NormalizationRuleTemplate_listener;
    private ChangeListener<CoordinateUnits> NormalizationUnitX_listener;
    private ChangeListener<CoordinateUnits> NormalizationUnitY_listener;
    private ChangeListener<FitRules> NormalizationFit_listener;
    private ChangeListener<Vector2> NormalizationScale_listener;
    private ChangeListener<bool> NormalizationFlipXY_listener;
    private ChangeListener<Alignments> AlignmentX_listener;
    private ChangeListener<Alignments> AlignmentY_listener;
    private ChangeListener<CoordinateUnits> AlignmentUnitsX_listener;
    private ChangeListener<CoordinateUnits> AlignmentUnitsY_listener;
    private ChangeListener<Vector2> AlignmentOffset_listener;
    private ChangeListener<bool> UseOriginX_listener;
    private ChangeListener<bool> UseOriginY_listener;
    private ChangeListener<Vector2> Origin_listener;
    private ChangeListener<bool> NormalizeBounds_listener;
    private ChangeListener<Bounds> NonmeshBounds_listener;
    private ChangeListener<DistributeAxes> DistributeAxis_listener;
    private ChangeListener<DistributeModes> DistributeMode_listener;
    /// <summary>
    /// Set back to false when Listen catches a NullReferenceException, so the next Listen runs
    /// InitListeners again.
    /// </summary>
    private bool listeners_initialized = false;
    
    private Transform this_parent = null;
    /// <summary>
    /// Cached by OnParentChanged; normalization, alignment and distribution all return early while
    /// this is null.
    /// </summary>
    private SpriteGUIWidget this_parent_widget = null;

    private MeshFilter mesh_filter;

    /// <summary>
    /// Shared by every widget; UpdateLayout fills them only after its child loop, because nested
    /// UpdateLayout calls clear and refill the same lists.
    /// </summary>
    private static List<SpriteGUIWidget> wrk_child_wdigets = new List<SpriteGUIWidget>();
    private static List<float> wrk_child_positions = new List<float>();

    #region Structures

    public enum Alignments { None, Origin, Start, Middle, End }
    public enum CollisionModes { None, Geometry, Transparency };
    public enum FitRules { Width, Height, Fit, FitAspect };
    public enum CoordinateUnits { None, Pixel, Millimeter, Self, Parent, Screen }
    public enum DistributeAxes { None, X, Y }
    public enum DistributeModes { None, Start, Middle, End, Distribute, Spread }
    #endregion
    
    // Change listeners, data validation
    #region Changeable
    private void InitListener<T>(ref ChangeListener<T> listener, Action on_change)
    {
        // Existing listeners are kept, so calling InitListeners again keeps their state and only
        // creates missing ones.
        if (listener == null)
        {
            listener = new ChangeListener<T>(on_change);
        }
    }

    private void InitListeners()
    {
        // Watch transformation
        InitListener(ref position_listener, OnSomethingChanged);
        InitListener(ref scale_listener, OnSomethingChanged);
        // Only a parent change also refreshes the cached parent widget; every other watched value
        // just marks the controller dirty.
        InitListener(ref parent_listener, OnParentChanged);
        InitListener(ref childcount_listener, OnSomethingChanged);

        // Watch data
        InitListener(ref NormalizationRuleTemplate_listener, OnSomethingChanged);
        InitListener(ref NormalizationUnitX_listener, OnSomethingChanged);
        InitListener(ref NormalizationUnitY_listener, OnSomethingChanged);
        InitListener(ref NormalizationFit_listener, OnSomethingChanged);
        InitListener(ref NormalizationScale_listener, OnSomethingChanged);
        InitListener(ref NormalizationFlipXY_listener, OnSomethingChanged);
        InitListener(ref AlignmentX_listener, OnSomethingChanged);
        InitListener(ref AlignmentY_listener, OnSomethingChanged);
        InitListener(ref AlignmentUnitsX_listener, OnSomethingChanged);
        InitListener(ref AlignmentUnitsY_listener, OnSomethingChanged);
        InitListener(ref AlignmentOffset_listener, OnSomethingChanged);
        InitListener(ref UseOriginX_listener, OnSomethingChanged);
        InitListener(ref UseOriginY_listener, OnSomethingChanged);
        InitListener(ref Origin_listener, OnSomethingChanged);
        InitListener(ref DistributeAxis_listener, OnSomethingChanged);
        InitListener(ref DistributeMode_listener, OnSomethingChanged);
        InitListener(ref NormalizeBounds_listener, OnSomethingChanged);
        InitListener(ref NonmeshBounds_listener, OnSomethingChanged);

        listeners_initialized = true;
    }

    // Регистрирует изменения
    private void Listen()
    {
        if (!listeners_initialized)
        {
            InitListeners();
        }

        // Any NullReferenceException in the updates is logged rather than rethrown, and the
        // cleared flag makes the next call rebuild missing listeners.
        try
        {
            Transform t = this.transform;
            
            // Transformation
            position_listener.Update(t.localPosition);
            scale_listener.Update(t.localScale);
            parent_listener.Update(t.parent);
            childcount_listener.Update(t.childCount);

            // Data
            NormalizationRuleTemplate_listener.Update(NormalizationRuleTemplate);
            NormalizationUnitX_listener.Update(NormalizationUnitX);
            NormalizationUnitY_listener.Update(NormalizationUnitY);
            NormalizationFit_listener.Update(NormalizationFit);
            NormalizationScale_listener.Update(NormalizationScale);
            NormalizationFlipXY_listener.Update(NormalizationFlipXY);
            AlignmentX_listener.Update(AlignmentX);
            AlignmentY_listener.Update(AlignmentY);
            AlignmentUnitsX_listener.Update(AlignmentUnitsX);
            AlignmentUnitsY_listener.Update(AlignmentUnitsY);
            AlignmentOffset_listener.Update(AlignmentOffset);
            UseOriginX_listener.Update(UseOriginX);
            UseOriginY_listener.Update(UseOriginY);
            Origin_listener.Update(Origin);
            DistributeAxis_listener.Update(DistributeAxis);
            DistributeMode_listener.Update(DistributeMode);
            NormalizeBounds_listener.Update(NormalizeBounds);
            NonmeshBounds_listener.Update(NonmeshBounds);
        }
        catch (NullReferenceException e)
        {
            this.listeners_initialized = false;
            Debug.LogException(e);
        }
    }


    private void OnSomethingChanged()
    {
        // Only flags the controller; no layout runs here.
        MonoBehaviourSingleton<SpriteGUIController>.Instance.SetDirty();
    }

    private void OnParentChanged()
    {
        this_parent = this.transform.parent;
        if (this_parent != null)
        {
            // Null when the new parent has no widget component, which turns off the
            // parent-relative layout steps.
            this_parent_widget = this_parent.GetComponent<SpriteGUIWidget>();
        }
        else
        {
            this_parent_widget = null;
        }
        MonoBehaviourSingleton<SpriteGUIController>.Instance.SetDirty();
    }
    #endregion

    #region Bounds
    public void SetBounds(Vector3 center, Vector3 size)
    {
        this.SetBounds(new Bounds(center, size));
    }

    /// <summary>
    /// Affects GetBounds only while there is no shared mesh; it still marks the controller dirty.
    /// </summary>
    public void SetBounds(Bounds new_bounds)
    {
        this.NonmeshBounds = new_bounds;
        MonoBehaviourSingleton<SpriteGUIController>.Instance.SetDirty();
    }

    /// <summary>
    /// Returns local, unscaled bounds. The first call caches the MeshFilter and adds one to the
    /// GameObject if it is missing, so even a read can add a component.
    /// </summary>
    public Bounds GetBounds()
    {
        if (mesh_filter == null)
        {
            mesh_filter = GetComponent<MeshFilter>();
            if (mesh_filter == null)
            {
                mesh_filter = this.gameObject.AddComponent<MeshFilter>();
            }
        }

        if (mesh_filter.sharedMesh == null)
        {
            return this.NonmeshBounds;
        }
        else
        {
            return mesh_filter.sharedMesh.bounds;
        }
    }

    /// <summary>
    /// Scales min and max per component by localScale; for example, (-1,-1,0)..(1,1,0) with scale
    /// (2,3,1) becomes (-2,-3,0)..(2,3,0). Rotation is not applied.
    /// </summary>
    public Bounds GetScaledBounds()
    {
        Bounds b = this.GetBounds();
        Vector3 s = this.transform.localScale;
        b.min = Vector3.Scale(b.min, s);
        b.max = Vector3.Scale(b.max, s);
        return b;
    }

    private void OnDrawGizmosSelected()
    {
        Bounds b = this.GetBounds();
        // Draws in local space so the box follows the transform, then restores the identity matrix
        // for other gizmo code.
        Gizmos.matrix = this.transform.localToWorldMatrix;
        Gizmos.color = Color.green.SetA(0.5f);
        Gizmos.DrawWireCube(b.center, b.size);
        Gizmos.matrix = Matrix4x4.identity;
    }
    #endregion

    // Unity callbacks
    #region Callbacks
    private void OnEnable()
    {
        // Creates the listeners and gives them the current values, so they start from the enabled
        // state.
        this.InitListeners();
        this.Listen();
    }

    void Start ()
	{
        if (this.GetComponent<Collider>() != null)
        {
            this.GetComponent<Collider>().enabled = false;
        }

        this.Listen();
        // Runs one layout pass of this widget and its subtree after the first Listen.
        this.UpdateLayout();
    }

    // Called each frame
    void Update ()
	{
        // In the editor outside play mode, Update does nothing, so changes are not picked up per
        // frame there.
        if (Application.isEditor && !Application.isPlaying)
        {
        }
        else
        {
            this.Listen();
        }
    }
    #endregion

    // Layouting process
    // Order: Listen, Normalize, Align, Distribute
    #region Layout
    public void ListenRecursive()
    {
        this.Listen();
        int c = transform.childCount;
        for (int i = 0; i < c; i++)
        {
            Transform tc = transform.GetChild(i);
            SpriteGUIWidget wc = tc.GetComponent<SpriteGUIWidget>();
            if (wc == null)
            {
                continue;
            }
            wc.ListenRecursive();
        }
    }

    public void UpdateLayout()
    {
        // This widget has no meaning at all
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }
        if (!this.enabled)
        {
            return;
        }

        if (this.transform.parent != null)
        {
            // Copies the parent's layer onto this object, assigning it only when it differs.
            int l = this.transform.parent.gameObject.layer;
            if (l != this.gameObject.layer)
            {
                this.gameObject.layer = l;
            }
        }

        // Normalize self
        this.UpdateNormalization();

        // Align self
        this.UpdateAlignment();

        // Check if need to do distribution
        bool need_distribute = this.DistributeAxis != DistributeAxes.None
            && this.DistributeMode != DistributeModes.None;

        // Update children
        int c = transform.childCount;
        // Children run after this widget is normalized and aligned, so they read its updated
        // bounds; this matters with NormalizeBounds, which rewrites NonmeshBounds.
        for (int i = 0; i < c; i++)
        {
            Transform tc = transform.GetChild(i);
            SpriteGUIWidget wc = tc.GetComponent<SpriteGUIWidget>();
            if (wc == null)
            {
                continue;
            }

            wc.UpdateLayout();
        }

        // Update distribution
        if (need_distribute)
        {
            // The lists are refilled here, after every child's UpdateLayout has returned and
            // finished using them.
            wrk_child_wdigets.Clear();
            wrk_child_positions.Clear();
            for (int i = 0; i < c; i++)
            {
                SpriteGUIWidget wc = transform.GetChild(i).GetComponent<SpriteGUIWidget>();
                if (wc != null)
                {
                    wrk_child_wdigets.Add(wc);
                }
            }
            this.UpdateDistribution();
        }
    }

    // Updates child placement
    // Assumes that children are already up-to-date
    private void UpdateDistribution()
    {
        if (this_parent_widget == null)
        {
            return;
        }

        int c = wrk_child_wdigets.Count;
        if (c == 0)
        {
            return;
        }

        // Sort by name
        wrk_child_wdigets.Sort((SpriteGUIWidget widgetA, SpriteGUIWidget widgetB) => { return widgetA.name.CompareTo(widgetB.name); });

        // This widget's unscaled bounds are the area the children fill, in the space of their
        // local positions.
        Bounds b = this.GetBounds();
        int axis = 0;
        if (this.DistributeAxis == DistributeAxes.Y)
        {
            axis = 1;
        }

        // Get relative positions and total sum
        float sum = 0f;
        // Each stored value is the offset that puts a child's scaled min at the running sum; for
        // example, sizes 2 and 3 with mins -1 and -1.5 give 1 and 3.5, and a sum of 5.
        for (int i = 0; i < wrk_child_wdigets.Count; i++) {
            SpriteGUIWidget w = wrk_child_wdigets[i];
            Bounds wb = w.GetScaledBounds();
            wrk_child_positions.Add(sum - wb.min[axis]);
            sum += wb.size[axis];
        }

        float start_pos = 0f;
        float step = 0f;
        switch (DistributeMode)
        {
            case DistributeModes.Start:
                start_pos = b.min[axis];
                break;
            case DistributeModes.Middle:
                start_pos = b.center[axis] - 0.5f * sum;
                break;
            case DistributeModes.End:
                start_pos = b.max[axis] - sum;
                break;
            // Example: area 0..10 with sum 5 and two children gives step 5, so the children occupy
            // 0..2 and 7..10, flush with both ends.
            case DistributeModes.Distribute:
                if (c == 1)
                {
                    start_pos = b.center[axis] - 0.5f * sum;
                }
                else
                {
                    step = (b.size[axis] - sum) / (c - 1);
                    start_pos = b.min[axis];
                }
                break;
            // Example: same numbers give step 5/3, so the gaps before, between and after the
            // children are equal at about 1.67. A single child is centred in both modes.
            case DistributeModes.Spread:
                if (c == 1)
                {
                    start_pos = b.center[axis] - 0.5f * sum;
                }
                else
                {
                    step = (b.size[axis] - sum) / (c + 1);
                    start_pos = b.min[axis] + step;
                }
                break;
            // Unreachable while need_distribute gates the call; it would pack the children from 0.
            default:
                break;
        }


        for (int i = 0; i < c; i++)
        {
            SpriteGUIWidget w = wrk_child_wdigets[i];
            Transform t = w.transform;
            Vector3 p = t.localPosition;
            Vector3 np = p;
            // Only the chosen axis changes; the other coordinates keep their values.
            np[axis] = wrk_child_positions[i] + start_pos;
            if (np != p) 
            {
                t.localPosition = np;
            }

            start_pos += step;
        }
    }

    public void SetPosWithOrigin(float x, float y)
    {
        Bounds b = this.GetScaledBounds();
        if (this.UseOriginX)
        {
            // Example: scaled min.x -1, size 2 and Origin.x 0 add 1, so the left edge lands on the
            // given x.
            x += -b.size.x * this.Origin.x - b.min.x;
        }
        if (this.UseOriginY)
        {
            y += -b.size.y * this.Origin.y - b.min.y;
        }
        Vector3 np = new Vector3(x, y, this.transform.localPosition.z);
        if (np != this.transform.localPosition)
        {
            this.transform.localPosition = np;
        }
    }

    // Aligns self in a parent. Parent's bounds must already be up-to-date.
    private void UpdateAlignment()
    {
        if (this_parent_widget == null)
        {
            return;
        }
        if (this.AlignmentX == Alignments.None && this.AlignmentY == Alignments.None)
        {
            return;
        }

        // Parent bounds are unscaled and in the parent's local space, the same space as this
        // widget's localPosition.
        Bounds parent_bounds = this_parent_widget.GetBounds();
        // Reads the controller's root widget, which must exist whenever alignment runs.
        Bounds screen_bounds = MonoBehaviourSingleton<SpriteGUIController>.Instance.root_widget.GetBounds();
        Bounds self_bounds = this.GetScaledBounds();
        if (this.NormalizationFlipXY)
        {
            // Swaps width and height but keeps the centre, so origin offsets match the flipped
            // scaling of UpdateNormalization.
            FlipBoundsXY(ref self_bounds);
        }

        Vector3 np = this.transform.localPosition;

        // X (Horizontal) alignment
        if (this.AlignmentX != Alignments.None)
        {
            float align_x = 0f;
            // Alignments.Origin hits the default case and aligns to 0, the parent's local origin.
            switch (this.AlignmentX)
            {
                case Alignments.Start:
                    align_x = parent_bounds.min.x;
                    break;
                case Alignments.Middle:
                    align_x = parent_bounds.center.x;
                    break;
                case Alignments.End:
                    align_x = parent_bounds.max.x;
                    break;
                default:
                    break;
            }

            float offset_x = this.AlignmentOffset.x;
            switch (this.AlignmentUnitsX)
            {
                case CoordinateUnits.None:
                    offset_x = 0f;
                    break;
                case CoordinateUnits.Millimeter:
                    // Treats PixelsPerCm * 0.1 as pixels per millimetre; for example, 5 mm at 100
                    // px/cm gives an offset of 50.
                    offset_x = offset_x * PlatformUtils.PixelsPerCm * 0.1f;
                    break;
                case CoordinateUnits.Self:
                    offset_x *= self_bounds.size.x;
                    break;
                case CoordinateUnits.Parent:
                    offset_x *= parent_bounds.size.x;
                    break;
                case CoordinateUnits.Screen:
                    offset_x *= screen_bounds.size.x;
                    break;
            }

            align_x += offset_x;

            if (this.UseOriginX)
            {
                align_x += -self_bounds.size.x * this.Origin.x - self_bounds.min.x;
            }

            np.x = align_x;
        }

        // Y (Vertical) alignment
        if (this.AlignmentY != Alignments.None)
        {
            // Mirrors the X branch using the Y components.
            float align_y = 0f;
            switch (this.AlignmentY)
            {
                case Alignments.Start:
                    align_y = parent_bounds.min.y;
                    break;
                case Alignments.Middle:
                    align_y = parent_bounds.center.y;
                    break;
                case Alignments.End:
                    align_y = parent_bounds.max.y;
                    break;
                default:
                    break;
            }

            float offset_y = this.AlignmentOffset.y;
            switch (this.AlignmentUnitsY)
            {
                case CoordinateUnits.None:
                    offset_y = 0f;
                    break;
                case CoordinateUnits.Millimeter:
                    offset_y = offset_y * PlatformUtils.PixelsPerCm * 0.1f;
                    break;
                case CoordinateUnits.Self:
                    offset_y *= self_bounds.size.y;
                    break;
                case CoordinateUnits.Parent:
                    offset_y *= parent_bounds.size.y;
                    break;
                case CoordinateUnits.Screen:
                    offset_y *= screen_bounds.size.y;
                    break;
            }

            align_y += offset_y;

            if (this.UseOriginY)
            {
                align_y += -self_bounds.size.y * this.Origin.y - self_bounds.min.y;
            }

            np.y = align_y;

        }

        // Align
        if (np != this.transform.localPosition)
        {
            this.transform.localPosition = np;
        }
    }

    private void UpdateNormalization()
    {
        if (this_parent_widget == null)
        {
            return;
        }

        CoordinateUnits unit_x = this.NormalizationUnitX;
        CoordinateUnits unit_y = this.NormalizationUnitY;
        FitRules fit = this.NormalizationFit;
        Vector2 scale = this.NormalizationScale;
        // Example: template scale (2,2) and own scale (0.5,1) combine to (1,2).
        if (this.NormalizationRuleTemplate != null)
        {
            unit_x = this.NormalizationRuleTemplate.NormalizationUnitX;
            unit_y = this.NormalizationRuleTemplate.NormalizationUnitY;
            fit = this.NormalizationRuleTemplate.NormalizationFit;
            scale = this.NormalizationRuleTemplate.NormalizationScale;
            if (unit_x == CoordinateUnits.None)
            {
                unit_x = this.NormalizationUnitX;
            }
            if (unit_y == CoordinateUnits.None)
            {
                unit_y = this.NormalizationUnitY;
            }
            scale.Scale(this.NormalizationScale);
        }


        // Not normalized
        if (unit_x == CoordinateUnits.None && unit_y == CoordinateUnits.None)
        {
            return;
        }

        Vector3 oldLocalScale = this.transform.localScale;
        // Starts from the configured scale, not the current localScale, so repeated passes do not
        // compound.
        Vector3 newLocalScale = new Vector3(scale.x, scale.y, oldLocalScale.z);


        Bounds geom_bounds = this.GetBounds();
        float geom_width = geom_bounds.size.x;
        float geom_height = geom_bounds.size.y;

        if (NormalizationFlipXY)
        {
            // Width and height are computed in the swapped frame and swapped back further down.
            FlipVars(ref newLocalScale.x, ref newLocalScale.y);
            FlipVars(ref geom_width, ref geom_height);
        }

        if (NormalizeBounds)
        {
            geom_width = 1f;
            geom_height = 1f;
        }

        // Self, None and unlisted units keep the geometry size as the target, which gives a ratio
        // of 1; Pixel targets one local unit.
        float width = geom_width;
        float height = geom_height;
        float ratio = 1f;
        Bounds parent_bounds = new Bounds();

        // Calculate width
        switch (unit_x)
        {
            case CoordinateUnits.Pixel:
                width = 1;
                break;
            case CoordinateUnits.Millimeter:
                ratio = PlatformUtils.PixelsPerCm * 0.1f;
                width = ratio;
                break;
            case CoordinateUnits.Parent:
                if (this_parent_widget != null)
                {
                    parent_bounds = this_parent_widget.GetBounds();
                    width = parent_bounds.size.x;
                }
                break;
            case CoordinateUnits.Screen:
                SpriteGUIController controller = MonoBehaviourSingleton<SpriteGUIController>.Instance;
                parent_bounds = controller.root_widget.GetBounds();
                width = parent_bounds.size.x;
                break;
        }

        // Calculate height
        switch (unit_y)
        {
            case CoordinateUnits.Pixel:
                height = 1;
                break;
            case CoordinateUnits.Millimeter:
                ratio = PlatformUtils.PixelsPerCm * 0.1f;
                height = ratio;
                break;
            case CoordinateUnits.Parent:
                if (this_parent_widget != null)
                {
                    parent_bounds = this_parent_widget.GetBounds();
                    height = parent_bounds.size.y;
                }
                break;
            case CoordinateUnits.Screen:
                SpriteGUIController controller = MonoBehaviourSingleton<SpriteGUIController>.Instance;
                parent_bounds = controller.root_widget.GetBounds();
                height = parent_bounds.size.y;
                break;
        }

        // Example: geometry 4x2 with a target of 8x2 gives per-axis ratios 2 and 1. Width
        // multiplies both scale axes by 2, Height by 1, Fit uses x*2 and y*1, and FitAspect uses
        // the minimum, 1. Near-zero geometry dimensions are skipped.
        switch (fit)
        {
            case FitRules.Width:
                if (geom_width > float.Epsilon)
                {
                    ratio = width / geom_width;
                    newLocalScale.x = newLocalScale.x * ratio;
                    newLocalScale.y = newLocalScale.y * ratio;
                }
                break;
            case FitRules.Height:
                if (geom_height > float.Epsilon)
                {
                    ratio = height / geom_height;
                    newLocalScale.x = newLocalScale.x * ratio;
                    newLocalScale.y = newLocalScale.y * ratio;
                }
                break;
            case FitRules.Fit:
                if (geom_width > float.Epsilon)
                {
                    newLocalScale.x = newLocalScale.x * (width / geom_width);
                }
                if (geom_height > float.Epsilon)
                {
                    newLocalScale.y = newLocalScale.y * (height / geom_height);
                }
                break;
            case FitRules.FitAspect:
                if (geom_width > float.Epsilon && geom_height > float.Epsilon)
                {
                    ratio = Mathf.Min(width / geom_width, height / geom_height);
                }
                else if (geom_width > float.Epsilon)
                {
                    ratio = width / geom_width;
                }
                else if (geom_height > float.Epsilon)
                {
                    ratio = height / geom_height;
                }
                else
                {
                    ratio = 1f;
                }

                newLocalScale.x = newLocalScale.x * ratio;
                newLocalScale.y = newLocalScale.y * ratio;
                break;
        }

        if (NormalizationFlipXY)
        {
            FlipVars(ref newLocalScale.x, ref newLocalScale.y);
        }

        if (!this.NormalizeBounds)
        {
            if (oldLocalScale != newLocalScale)
            {
                this.transform.localScale = newLocalScale;
            }
        }
        else
        {
            // With NormalizeBounds the geometry counted as 1x1, so the scale values are the target
            // size; z size and centre are kept.
            Bounds ub = new Bounds(geom_bounds.center, new Vector3(newLocalScale.x, newLocalScale.y, geom_bounds.size.z));
            if (geom_bounds != ub)
            {
                this.SetBounds(ub);
            }
        }

    }

    #endregion
    
    #region Static
    /// <summary>
    /// Swaps the two values in place.
    /// </summary>
    private static void FlipVars<T>(ref T a, ref T b)
    {
        T t = a;
        a = b;
        b = t;
    }

    /// <summary>
    /// Swaps x and y of the size while keeping the centre.
    /// </summary>
    private static void FlipBoundsXY(ref Bounds b)
    {
        Vector3 s = b.size;
        float t = s.x;
        s.x = s.y;
        s.y = t;
        b.size = s;
    }
    #endregion

    #region Events
    /// <summary>
    /// Takes a world-space ray and returns true on a hit; for Transparency mode, the hit point must
    /// also be opaque enough.
    /// </summary>
    public bool DetectCollision(Ray ray, float distance)
    {
        if (this.CollisionMode == CollisionModes.None)
        {
            return false;
        }

        if (!this.gameObject.activeInHierarchy)
        {
            return false;
        }

        // The world ray is kept for MeshCollider.Raycast, which works in world space; the local
        // copy is used for the bounds test.
        Ray world_ray = ray;
        Matrix4x4 w2l = this.transform.worldToLocalMatrix;
        ray.origin = w2l.MultiplyPoint(ray.origin);
        ray.direction = w2l.MultiplyVector(ray.direction);

        Vector2 texture_position;
        MeshCollider mcollider = this.GetComponent<Collider>() as MeshCollider;
        if (mcollider != null)
        {
            RaycastHit hit;
            if (!mcollider.Raycast(world_ray, out hit, distance))
            {
                return false;
            }
            texture_position = hit.textureCoord;
        }
        else
        {
            Bounds b = this.GetBounds();
            // Uses only the local ray origin's x and y, mapped to 0..1 across the bounds; for
            // example, min -1, size 2 and origin 0 give 0.5. Direction and distance are not used
            // in this path.
            texture_position.x = (ray.origin.x - b.min.x) / b.size.x;
            texture_position.y = (ray.origin.y - b.min.y) / b.size.y;
            if (texture_position.x < 0f || texture_position.x > 1f || texture_position.y < 0f || texture_position.y > 1f)
            {
                return false;
            }
        }

        if (this.CollisionMode == CollisionModes.Transparency)
        {
            if (this.GetComponent<Renderer>() == null)
            {
                return false;
            }
            if (!this.GetComponent<Renderer>().enabled)
            {
                return false;
            }

            Material material = this.GetComponent<Renderer>().sharedMaterial;
            // A missing material or a non-Texture2D main texture skips the alpha test and counts
            // as a hit.
            Texture2D texture =  material != null ? material.mainTexture as Texture2D : null;
            if (texture != null)
            {
                try 
                {
                    // Rejects the hit where the bilinear-sampled alpha at the hit point is below
                    // 0.25.
                    if (texture.GetPixelBilinear(texture_position.x, texture_position.y).a < 0.25f)
                    {
                        return false;
                    }
                }
                catch (UnityException)
                {
                    // An unreadable texture throws here; the error is logged in debug builds only
                    // and the hit is accepted.
                    if (Debug.isDebugBuild)
                    {
                        Debug.LogError(String.Format("GUI widget selection failed: {0} has unreadable texture {1}", this.name, texture.name));
                    }
                }
            }
        }

        return true;
    }
    #endregion

}

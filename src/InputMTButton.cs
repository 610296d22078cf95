/*
 * Holds per-button navigation data for menu code. This includes a screen-space box around the
 * button's visible renderers, lists that limit which objects it may connect to horizontally or
 * vertically, an explicit transition target per direction and a lookup of its owning InputMTMenu.
 * CalcBounds projects each enabled renderer's world bounds through OwnerCamera, or Camera.main
 * when none is set, and merges them. The static overload does the same for any object with the
 * main camera.
 */
using System.Collections.Generic;

using UnityEngine;

// Input MT button component, defines various parameters, registers active buttons for specified menu

public class InputMTButton : MonoBehaviour
{
    public string ButtonName;
    public bool Selectable = true;
    public bool ReactToSelection;
    public bool ReactToDefault = true;

    public Camera OwnerCamera;

    public GameObject BoundsObject;

    public List<GameObject> HorizontalConnections;
    public List<GameObject> VerticalConnections;

    public GameObject TransitionLeft;
    public GameObject TransitionRight;
    public GameObject TransitionUp;
    public GameObject TransitionDown;

    /// <summary>
    /// Filled by CalcBounds in screen space: x and y in pixels, z the depth from the camera.
    /// </summary>
    [HideInInspector]
    public Bounds bounds;
    
    public bool bounds_initialized {
        get; private set;
    }

    // recalculate bounds in terms of camera space

    public bool CalcBounds()
    {
        // Seeded with the projected pivot at zero size, but with init false the first renderer
        // replaces it. With no renderer the bounds stay at the pivot and the method returns false.
        bounds = ProjectBounds(new Bounds(transform.position, Vector3.zero), OwnerCamera);

        bool init = false;
        // BoundsObject lets another subtree define the button's area.
        Transform tfm = BoundsObject ? BoundsObject.transform : transform;
        CalcBounds(tfm, ref bounds, ref init, OwnerCamera);

        bounds_initialized = init;
        return bounds_initialized;
    }

    // utility method

    public static Bounds CalcBounds(GameObject obj)
    {
        if (!obj) {
            return new Bounds();
        }

        Transform tfm = obj.transform;
        Bounds bounds = ProjectBounds(new Bounds(tfm.position, Vector3.zero));
        bool init = false;
        CalcBounds(tfm, ref bounds, ref init);
        return bounds;
    }

    // include component bounds and subtree bounds into result

    static void CalcBounds(Transform tfm, ref Bounds bounds, ref bool init, Camera cam = null)
    {
        // An inactive node drops its whole subtree, while a disabled renderer drops only its own
        // box.
        if (!tfm.gameObject.activeSelf) {
            // omit excluded nodes
            return;
        }

        Renderer r = tfm.GetComponent<Renderer>();

        if (r && r.enabled) {
            UpdateBounds(ref bounds, ref init, ProjectBounds(r.bounds, cam));
        }

        foreach (Transform child in tfm) {
            CalcBounds(child, ref bounds, ref init, cam);
        }
    }

    // calculate bound value in terms of camera space

    static Bounds ProjectBounds(Bounds bounds, Camera cam = null)
    {
        // Falls back to Camera.main; with no camera at all, the world-space bounds are returned
        // unchanged.
        if (!cam) {
            cam = Camera.main;
        }

        if (!cam) {
            return bounds;
        }

        Vector3 c = bounds.center;
        Vector3 e = bounds.extents;
        bool init = false;

        // Converts the eight box corners to screen points and grows a box around them, so the
        // result stays axis-aligned in screen space.
        for (int k = -1; k <= 1; k += 2) {
            for (int j = -1; j <= 1; j += 2) {
                for (int i = -1; i <= 1; i += 2) {

                    Vector3 v = new Vector3(
                        c.x + e.x * i,
                        c.y + e.y * j,
                        c.z + e.z * k
                    );

                    v = cam.WorldToScreenPoint(v);

                    if (!init) {

                        bounds = new Bounds(v, Vector3.zero);
                        init = true;
                    }
                    else {
                        bounds.Encapsulate(v);
                    }
                }
            }
        }

        return bounds;
    }

    // include other bounds into result

    static void UpdateBounds(ref Bounds bounds, ref bool init, Bounds sub_bounds)
    {
        if (!init) {
            bounds = sub_bounds;
            init = true;
        }
        else {
            bounds.Encapsulate(sub_bounds);
        }
    }

    /// <summary>
    /// Lets a caller build the union of several buttons: this button is recalculated and merged
    /// only when it has a visible renderer.
    /// </summary>
    public void UpdateBounds(ref Bounds bounds, ref bool init)
    {
        if (this.CalcBounds()) {
            UpdateBounds(ref bounds, ref init, this.bounds);
        }
    }

    // check if button can connect to the other object

    public bool CanConnect(GameObject other, bool goX, bool goY)
    {
        if (!other) {
            return true;
        }

        // goX consults HorizontalConnections and goY VerticalConnections, and either one allowing
        // is enough. A null or empty list permits any object, and with both flags false the result
        // is false.
        bool r = goX && CanConnect(other, HorizontalConnections) ||
                 goY && CanConnect(other, VerticalConnections);

        return r;
    }

    bool CanConnect(GameObject other, List<GameObject> connections)
    {
        if (connections == null || connections.Count == 0) {
            return true;
        }

        return connections.Contains(other);
    }

    // retrieves the corresponding transition object based on move direction

    public GameObject GetTransition(int moveX, int moveY)
    {
        // X is tested first, so a diagonal move (1, 1) returns TransitionRight. Positive y means
        // up, and (0, 0) gives null.
        if (moveX < 0) {
            return TransitionLeft;
        }

        if (moveX > 0) {
            return TransitionRight;
        }

        if (moveY < 0) {
            return TransitionDown;
        }

        if (moveY > 0) {
            return TransitionUp;
        }

        return null;
    }

    // traverses parent hierarchy up to the root or until menu

    public InputMTMenu Menu {
        get {
            // Starts at this object and climbs to the root, returning the nearest InputMTMenu
            // whether or not it is enabled.
            for (Transform tfm = transform; tfm; tfm = tfm.parent) {
                InputMTMenu m = tfm.GetComponent<InputMTMenu>();
                if (m) {
                    return m;
                }
            }
            return null;
        }
    }
}

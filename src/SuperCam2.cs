/*
 * Animates one orthographic camera so that a set of objects fills a given share of the screen area
 * left free by UI banners. A focuson variant or goFly stores the targets and parameters, then
 * works out in order the banner fractions, the targets' bounds and aspect, the camera size that
 * depends on that aspect, the position that depends on that size, and per-second steps; LateUpdate
 * applies the steps each frame until it snaps to the target. saveCam and loadCam capture a camera
 * state and animate back to it without recomputing bounds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Beldero.Utils;

public class SuperCam2 : MonoBehaviourSingleton<SuperCam2>
{
    //---------------------------Public parameters------------------------
    //cam-link:
    public Camera cam;
    //animation duration:

    public float animDuration;
    //area to show;
    public float objectSpace;
    //area to show
    public float objectSpaceSmall;
    //mave it or not
    public bool useUiSpace;

    //horizontal position of object relative to a screen center
    public float horizontalPos;
    /// <summary>
    /// The Small variants apply while isSmallScreen is set, the others otherwise.
    /// </summary>
    public float horizontalPosSmall;
    //vertical position of object relative to a screen center
    public float verticalPos;
    public float verticalPosSmall;
    //objects for a focus
    public List<GameObject> objectsForFocus = new List<GameObject>();
    //objets for banners
    public List<GameObject> objectsBannerUp = new List<GameObject>();
    public List<GameObject> objectsBannerDown = new List<GameObject>();
    public List<GameObject> objectsBannerLeft = new List<GameObject>();
    public List<GameObject> objectsBannerRight = new List<GameObject>();
    //banner UI cam
    public Camera uiCam;

    //private parameters
    //flying or not
    public bool flying { get; private set; }
    
    //rect of an objects to focus
    private Bounds focusBound;
    //aspect of focusBounds
    private float boundAspect;
    //new size and position of MainCa
    private float newCamSize;
    /// <summary>
    /// Per-second rates toward newCamSize and newCamPos, set by calcStepValues.
    /// </summary>
    private float stepCamSize;
    private Vector3 newCamPos;
    private Vector3 stepCamPos;
    /// <summary>
    /// Shares of the UI camera's view height (down, up) or width (left, right) covered by banners.
    /// </summary>
    private float bannerDown;
    private float bannerUp;
    private float bannerLeft;
    private float bannerRight;


    /// <summary>
    /// Set in Awake when SysUtilsProxy.screenSize is below 7.2.
    /// </summary>
    private bool isSmallScreen;

    public struct CamState {
        public Vector3 pos;
        public float size;
    }


    public bool getIsSmallScreen()
    {
        return isSmallScreen;
    }

    void LateUpdate()
    {
        if (flying)
        {
            // The step is rate times deltaTime: size 5 going to 3 over 0.5 s gives a rate of -4,
            // so a 0.02 s frame shrinks it by 0.08.
            float tempSize = stepCamSize * Time.deltaTime;
            Vector3 tempPos = stepCamPos * Time.deltaTime;

            // Snaps only when both size and position are within one frame's step; a zero
            // animDuration gives MaxValue rates, so this holds on the first frame.
            if (
                Mathf.Abs(cam.orthographicSize - newCamSize) <= Mathf.Abs(tempSize) && 
                (cam.transform.position - newCamPos).magnitude <= tempPos.magnitude
            ) {
                    flying = false;
                    cam.orthographicSize = newCamSize;
                    cam.transform.position = newCamPos;
            } else {
                cam.orthographicSize += tempSize;
                cam.transform.position += tempPos;
            }
        }
        OnGUI();
    }

    void OnGUI()
    {
    }

    //set cam position and size with no animation
    public void moveCamaraNow(bool useSmallScreen)
    {
        if (cam == null)
        {
            cam = Camera.main;
        }
        // Reuses the banner fractions from the last calcBannersSize, which is not called here.
        isSmallScreen = useSmallScreen;
        calcObjectBound();
        calcCamSize();
        calcCamPosition();
        cam.orthographicSize = newCamSize;
        cam.transform.position = newCamPos;
    }

    //set a camera to focus on objects with focus on something, use this method or "focus_b" or "focus_s"
    public void focuson(float time = 0.5f, float size = 0.9f, float size_small = 1f, bool noint = false, float hpos = 0f, float hpos_small = 0f,
        float vpos = 0f, float vpos_small = 0f, params GameObject[] objects)
    {
        animDuration = time;
        objectSpace = size;
        objectSpaceSmall = size_small;
        // Parameters stay in the public fields, so later goFly or moveCamaraNow calls reuse them;
        // a true noint turns banner space off.
        useUiSpace = !noint;
        horizontalPos = hpos;
        horizontalPosSmall = hpos_small;
        verticalPos = vpos;
        verticalPosSmall = vpos_small;
        objectsForFocus.Clear();
        foreach (GameObject go in objects)
        {
            objectsForFocus.Add(go);
        }
        goFly();
    }

    //set a camera to focus on object on the BIG SCREEN with focus on something, use this method or "focus" or "focus_s"
    public bool focuson_b(float time = 0.5f, float size = 0.9f, bool noint = false, float hpos = 0f,
        float vpos = 0f, params GameObject[] objects)
    {
        if (isSmallScreen)
        {
            // On a small screen no field is changed and false is returned.
            return false;
        }
        animDuration = time;
        objectSpace = size;
        useUiSpace = !noint;
        horizontalPos = hpos;
        verticalPos = vpos;
        objectsForFocus.Clear();
        foreach (GameObject go in objects)
        {
            objectsForFocus.Add(go);
        }
        goFly();
        return true;
    }

    //set a camera to focus on object on the SMALL SCREEN with focus on something, use this method or "focus" or "focus_b"
    public bool focuson_s(float time = 0.5f, float size = 1f, bool noint = false, float hpos = 0f, 
        float vpos = 0f, params GameObject[] objects)
    {
        if (!isSmallScreen)
        {
            return false;
        }
        animDuration = time;
        objectSpaceSmall = size;
        useUiSpace = !noint;
        horizontalPosSmall = hpos;
        verticalPosSmall = vpos;
        objectsForFocus.Clear();
        foreach (GameObject go in objects)
        {
            objectsForFocus.Add(go);
        }
        goFly();
        return true;
    }

    //flying beginning
    public void goFly()
    {
        // Both checks only log; the calculation still runs.
        if (objectsForFocus.Count == 0)
        {
            Debug.LogError("CamScript Error: objectsFor Focus array is empty");
        }
        if ((objectSpace == 0) || (objectSpaceSmall == 0))
        {
            Debug.LogError("CamScript Error: size = 0");
        }
        // Order matters: calcCamSize needs focusBound and boundAspect, calcCamPosition needs
        // newCamSize, and calcStepValues needs both targets.
        calcBannersSize();
        calcObjectBound();
        calcCamSize();
        calcCamPosition();
        calcStepValues();

        flying = true;
    }

    //calc step values
    void calcStepValues()
    {
        if (animDuration != 0)
        {
            // Differences up to 0.001 snap to the current value, so that rate becomes zero.
            if (Mathf.Abs(newCamSize - cam.orthographicSize) <= 0.001)
            {
                newCamSize = cam.orthographicSize;
            }
            stepCamSize = (newCamSize - cam.orthographicSize) / animDuration;
            if ((newCamPos - cam.transform.position).magnitude <= 0.001)
            {
                newCamPos = cam.transform.position;
            }
            stepCamPos = (newCamPos - cam.transform.position) / animDuration;
        }
        else
        {
            stepCamSize = float.MaxValue;
            stepCamPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        }
    }

    //returns a position & size of a main camera
    public CamState saveCam()
    {
        return new CamState { pos = cam.transform.position, size = cam.orthographicSize };
    }

    //set a cam with parameters "state"
    public void loadCam(CamState state, float time = 0.5f)
    {
        // Goes straight to the step calculation, skipping banners and bounds; cam must already be
        // set.
        newCamPos = state.pos;
        newCamSize = state.size;
        animDuration = time;
        calcStepValues();
        flying = true;
    }

    //start
    void Awake()
    {
        identifyScreen();
        flying = false;
    }

    void Start()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }
        calcBannersSize();
    }

    //identify a screen
    void identifyScreen()
    {
        isSmallScreen = SysUtilsProxy.screenSize < 7.2f;
    }

    //calc size of banners
    public void calcBannersSize()
    {
        bannerDown = 0;
        if (objectsBannerDown.Count != 0)
        {
            // Starts from an empty box, which add treats as nothing, so the origin is not merged
            // in; only active child renderers count.
            Bounds b = new Bounds();
            foreach (GameObject go in objectsBannerDown)
            {
                if (go == null)
                    continue;
                Renderer[] r = go.GetComponentsInChildren<Renderer>();
                foreach (Renderer ren in r)
                {
                    b = add(b, ren.bounds);
                }
            }
            // UI camera at y 0 with size 5 spans -5..5, so a banner top at -3 gives 2 / 10 = 0.2;
            // a banner wholly below the view gives 0.
            bannerDown = Mathf.Max(b.max.y - (uiCam.transform.position.y - uiCam.orthographicSize), 0);
            bannerDown /= uiCam.orthographicSize * 2;
        }
        bannerUp = 0;
        if (objectsBannerUp.Count != 0)
        {
            Bounds b = new Bounds();
            foreach (GameObject go in objectsBannerUp)
            {
                if (go == null)
                    continue;
                Renderer[] r = go.GetComponentsInChildren<Renderer>();
                foreach (Renderer ren in r)
                {
                    b = add(b, ren.bounds);
                }
            }
            bannerUp = Mathf.Max(uiCam.transform.position.y + uiCam.orthographicSize - b.min.y, 0);
            bannerUp /= uiCam.orthographicSize * 2;
        }
        bannerLeft = 0;
        if (objectsBannerLeft.Count != 0)
        {
            Bounds b = new Bounds();
            foreach (GameObject go in objectsBannerLeft)
            {
                if (go == null)
                    continue;
                Renderer[] r = go.GetComponentsInChildren<Renderer>();
                foreach (Renderer ren in r)
                {
                    b = add(b, ren.bounds);
                }
            }
            // Horizontal edges use the half-width size*aspect: size 5, aspect 2 spans -10..10, so
            // a left banner reaching x -8 gives 2 / 20 = 0.1.
            bannerLeft = Mathf.Max(b.max.x - (uiCam.transform.position.x - uiCam.orthographicSize * uiCam.aspect), 0);
            bannerLeft /= uiCam.orthographicSize * uiCam.aspect * 2;
        }
        bannerRight = 0;
        if (objectsBannerRight.Count != 0)
        {
            Bounds b = new Bounds();
            foreach (GameObject go in objectsBannerRight)
            {
                if (go == null)
                    continue;
                Renderer[] r = go.GetComponentsInChildren<Renderer>();
                foreach (Renderer ren in r)
                {
                    b = add(b, ren.bounds);
                }
            }
            bannerRight = Mathf.Max(uiCam.transform.position.x + uiCam.orthographicSize * uiCam.aspect - b.min.x, 0);
            bannerRight /= uiCam.orthographicSize * uiCam.aspect * 2;
        }
    }

    //calc new size of camera
    void calcCamSize()
    {
        if (useUiSpace)
        {
            float x = cam.orthographicSize * cam.aspect * (1 - bannerRight - bannerLeft);
            float y = cam.orthographicSize * (1 - bannerUp - bannerDown);
            // f is the free area's aspect; the current orthographicSize cancels out, leaving
            // aspect*(1-right-left)/(1-up-down).
            float f = x / y;
            // Targets narrower than the free area are fitted by height, the others by width.
            if (boundAspect < f)
            {
                newCamSize = focusBound.extents.y / (1 - bannerUp - bannerDown);
            }
            else
            {
                newCamSize = focusBound.extents.x / cam.aspect / (1 - bannerLeft - bannerRight);
            }
        }
        else
        {
            if (boundAspect < cam.aspect)
            {
                newCamSize = focusBound.extents.y;
            }
            else
            {
                newCamSize = focusBound.extents.x / cam.aspect;
            }
        }
        // Extents (4,3), aspect 2 and no banners give boundAspect 1.33 < 2 and size 3, and
        // objectSpace 0.9 makes it 3.33; with bannerDown 0.2 it becomes 3/0.8/0.9 ≈ 4.17.
        newCamSize /= isSmallScreen ? objectSpaceSmall : objectSpace;
    }

    //calc new position of camera
    void calcCamPosition()
    {
        float newCamPosX = focusBound.center.x;
        float newCamPosY = focusBound.center.y;
        if (useUiSpace)
        {
            float dh = bannerUp - bannerDown;
            // Centres the free area, not the whole view, on the targets: bannerUp 0.2, bannerDown
            // 0 and size 5 move the camera up by 1.
            newCamPosY += dh * newCamSize;
            float dv = bannerRight - bannerLeft;
            newCamPosX += dv * newCamSize * cam.aspect;
        }
        // A positive horizontalPos moves the camera left by that share of the half-width, so 0.5
        // with size 4 and aspect 2 shifts it 4 units and the targets sit right of centre.
        newCamPosX -= (isSmallScreen ? horizontalPosSmall : horizontalPos) * newCamSize * cam.aspect;
        newCamPosY -= (isSmallScreen ? verticalPosSmall : verticalPos) * newCamSize;
        // The camera's own z is kept.
        newCamPos = new Vector3(newCamPosX, newCamPosY, cam.transform.position.z);
    }

    //calc objects bound
    void calcObjectBound()
    {
        focusBound = new Bounds();
        foreach (GameObject go in objectsForFocus)
        {
            var r = go.GetComponentsInChildren<Renderer>();
            foreach (Renderer ren in r) {
                var b = ren.bounds;
                // Renderers whose extents are shorter than 0.3 overall, or whose x*y extent
                // product is under 0.3, are left out.
                if (b.extents.magnitude < 0.3f)
                    continue;
                var rot = ren.gameObject.transform.rotation;

                // Angles are folded into 0..90 below, so z angles 180 apart or mirrored about 90
                // are treated alike.
                float a = rot.eulerAngles.z % 180;
                ren.gameObject.transform.rotation = Quaternion.Euler(rot.eulerAngles.x, rot.eulerAngles.y, 0);
                ren.gameObject.transform.rotation = rot;
                float ext_x = b.extents.x;
                float ext_y = b.extents.y;
                if (ext_x * ext_y < 0.3f) {
                    continue;
                }
                if (a > 90)
                {
                    a = 180 - a;
                }
                if (ext_x > ext_y)
                {
                    // The longer extent is multiplied by Lerp(1, long/short, t), with t the
                    // angle's distance from the nearer axis over 270, at most 1/6 at 45 degrees.
                    ext_x *= Mathf.Lerp(1f, ext_x / ext_y, (a > 45 ? (90 - a) : a) / 270f);
                }
                else
                {
                    ext_y *= Mathf.Lerp(1f, ext_y / ext_x, (a > 45 ? (90 - a) : a) / 270f);
                }
                // Then x and y blend toward each other by a/90: extents (4,1) at 30 degrees become
                // x 5.33 after the stretch, then 3.89 and 2.44.
                float new_ext_x = Mathf.Lerp(ext_x, ext_y, a / 90f);
                float new_ext_y = Mathf.Lerp(ext_y, ext_x, a / 90f);
                b.extents = new Vector3(new_ext_x, new_ext_y, b.extents.z);
                focusBound = add(focusBound, b);
            }
        }
        // Width over height of the union, read by calcCamSize to pick the fitting axis.
        boundAspect = focusBound.size.x / focusBound.size.y;
    }

    //add two bounds
    private Bounds add(Bounds b1, Bounds b2)
    {
        // A zero-size box counts as empty, so a union can start from new Bounds(); a point-sized
        // renderer box is dropped too.
        bool b = b1.size == Vector3.zero;
        if (b)
        {
            return b2;
        }
        bool b3 = b2.size == Vector3.zero;
        if (b3)
        {
            return b1;
        }
        float x = Mathf.Min(b1.min.x, b2.min.x);
        float y = Mathf.Min(b1.min.y, b2.min.y);
        float z = Mathf.Min(b1.min.z, b2.min.z);
        float x2 = Mathf.Max(b1.max.x, b2.max.x);
        float y2 = Mathf.Max(b1.max.y, b2.max.y);
        float z2 = Mathf.Max(b1.max.z, b2.max.z);
        // Setting min and then max spans both corners: (0,0,0)-(1,1,0) with (2,-1,0)-(3,0,0) gives
        // (0,-1,0)-(3,1,0).
        return new Bounds
        {
            min = new Vector3(x, y, z),
            max = new Vector3(x2, y2, z2)
        };
    }
}

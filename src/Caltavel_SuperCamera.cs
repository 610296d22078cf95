/*
 * Each LateUpdate, when enable is set, fits the main orthographic camera to a target rectangle. It
 * picks the normal or small rectangle and position, measures how far four optional border objects
 * intrude into the GUI camera's view, and places the camera at the chosen position. It then sizes
 * the camera so the rectangle fits the unobstructed part of the screen, and shifts it to centre
 * there. CameraToDancing runs a coroutine that interpolates the public rectangle and position
 * fields from the current view, and LateUpdate picks up the new values each frame. The tween state
 * is static, so it is shared by every instance, and both configured rectangles are outlined with
 * debug lines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class Caltavel_SuperCamera : MonoBehaviour
{
	Camera mc;
	public Vector2 RectSize;
	public Vector3 CamPos;
    public Vector2 RectSize_small;
    public Vector3 CamPos_small;
    Vector2 UsedRectSize;
    Vector3 UsedCamPos;
	/// <summary>
	/// Width-to-height ratio of the chosen rectangle, the camera aspect, and the aspect of the
	/// screen area left free by the borders.
	/// </summary>
	float aspectKey;
	float aspectCam;
    float aspectCamBoard;

    public Camera GUICamera;
	
    public GameObject _UpBoard;
    public GameObject _DownBoard;
    public GameObject _RightBoard;
    public GameObject _LeftBoard;

    public bool enable;

    /// <summary>
    /// Offset of the free area's centre from the screen centre, in fractions of screen width and
    /// height; BoardSum holds the total fraction covered on each axis.
    /// </summary>
    Vector2 CenterLuft;
    Vector2 BoardSum;
    float UpBoard;
    float DownBoard;
    float RightBoard;
    float LeftBoard;

    /// <summary>
    /// Corners of the normal (gui1 to gui4) and small (gui5 to gui8) rectangles, drawn as outlines.
    /// </summary>
    Vector3 gui1;
    Vector3 gui2;
    Vector3 gui3;
    Vector3 gui4;
    Vector3 gui5;
    Vector3 gui6;
    Vector3 gui7;
    Vector3 gui8;

	void Start ()
    {        
		mc = Camera.main;
	}

    static Vector2 startRect;
    static Vector2 endRect;
    static Vector2 endRect_small;

    static Vector3 startPos;
    static Vector3 endPos;
    static Vector3 endPos_small;

    static float t;
    static float T;

    void LateUpdate ()
    {
        if (!enable)
        return;

        ResetVars();

        SelectParams();

        CalcBoardSize();

		// The position is reset from UsedCamPos every frame before CalcCamSize subtracts the
		// centring offset, so the offset never accumulates across frames.
		mc.transform.position = UsedCamPos;

		CalcCamSize();

        OnGUI();
	}

    void SelectParams()
    {
        // Example: a 1080 by 2400 screen has ratio 0.45, so the small set is used even when
        // RectSize_small is zero, in which case CalcCamSize leaves the size unchanged.
        if ((SysUtilsProxy.screenSize < 7.3f && this.RectSize_small != Vector2.zero) || (((float)Screen.width / (float)Screen.height) <= 0.47f))
        {
            UsedRectSize = RectSize_small;
            UsedCamPos = CamPos_small;
        }
        else
        {
            UsedRectSize = RectSize;
            UsedCamPos = CamPos;
        }
    }

    void OnGUI()
    {
        Debug.DrawLine(gui1, gui2, Color.red);
        Debug.DrawLine(gui2, gui3, Color.red);
        Debug.DrawLine(gui3, gui4, Color.red);
        Debug.DrawLine(gui4, gui1, Color.red);

        Debug.DrawLine(gui5, gui6, Color.blue);
        Debug.DrawLine(gui6, gui7, Color.blue);
        Debug.DrawLine(gui7, gui8, Color.blue);
        Debug.DrawLine(gui8, gui5, Color.blue);
    }

    void ResetVars()
    {
        RightBoard = 0;
        UpBoard = 0;
        DownBoard = 0;
        LeftBoard = 0;
        CenterLuft = Vector2.zero;
        BoardSum = Vector2.zero;
    }

    void CalcBoardSize()
    {
        // Without an active GUI camera the borders keep the zeros from ResetVars, so no border
        // correction is applied.
        if (GUICamera == null || !GUICamera.gameObject.activeInHierarchy)
            return;

        Vector3 camPos = GUICamera.transform.position;
        float aspect = GUICamera.aspect;
        // orthographicSize is half the view height, so hight and width are half-extents around
        // camPos.
        float hight = GUICamera.orthographicSize;
        float width = hight * aspect;

        Bounds boundObj;

        if (_UpBoard != null)
        {
            boundObj = getBounds(_UpBoard.transform);

            // Measures from the top edge down to the border's lowest point as a fraction of the
            // full height; e.g. hight 5, camPos.y 0, min.y 3 gives (5 - 3) / 5 / 2 = 0.2. A
            // zero-size bounds means no qualifying renderer was found.
            if (boundObj.size != Vector3.zero && boundObj.min.y <= camPos.y + hight)
            {
                UpBoard = (camPos.y + hight - boundObj.min.y) / hight / 2; //0..1
            }
            else
            {
                UpBoard = 0;
            }
        }

        if (_DownBoard != null)
        {
            boundObj = getBounds(_DownBoard.transform);

            if (boundObj.size != Vector3.zero && boundObj.max.y >= camPos.y - hight)
            {
                DownBoard = (boundObj.max.y - camPos.y + hight) / hight / 2; //0..1
            }
            else
            {
                DownBoard = 0;
            }
        }

        if (_RightBoard != null)
        {
            boundObj = getBounds(_RightBoard.transform);

            if (boundObj.size != Vector3.zero && boundObj.min.x <= camPos.x + width)
            {
                RightBoard = (camPos.x + width - boundObj.min.x) / width / 2; //0..1
                
            }
            else
            {
                RightBoard = 0;
            }
        }

        if (_LeftBoard != null)
        {
            boundObj = getBounds(_LeftBoard.transform);

            if (boundObj.size != Vector3.zero && boundObj.max.x >= camPos.x - width)
            {
                LeftBoard = (boundObj.max.x - camPos.x + width) / width / 2; //0..1
            }
            else
            {
                LeftBoard = 0;
            }
        }

        // Example: RightBoard 0.2 and LeftBoard 0 give CenterLuft.x -0.1 and BoardSum.x 0.2, so
        // the free area is the left 80 percent, centred a tenth of the width left of screen
        // centre.
        CenterLuft = (Vector2.left * (RightBoard - LeftBoard) / 2 + Vector2.down * (UpBoard - DownBoard) / 2);
        BoardSum = (Vector2.right * (RightBoard + LeftBoard) + Vector2.up * (UpBoard + DownBoard));
    }
    

	void CalcCamSize ()
    {
        if (UsedRectSize.x <= 0 || UsedRectSize.y <= 0)
            return;

        aspectCam = mc.aspect;
        aspectKey = UsedRectSize.x / UsedRectSize.y;

        if (BoardSum.x >= 0 && BoardSum.x <= 1 && BoardSum.y >= 0 && BoardSum.y <= 1)
        {
            // Free-area aspect: e.g. aspect 1.78 with BoardSum.y 0.2 and BoardSum.x 0 gives 1.78 /
            // 0.8 = 2.22.
            aspectCamBoard = aspectCam * (1 - BoardSum.x) / (1 - BoardSum.y);
        }
        else
        {
            aspectCamBoard = aspectCam;
        }

        // A rectangle narrower than the free area is fitted by height, otherwise by width; e.g. a
        // 10 by 6 rectangle (ratio 1.67 < 2.22) gets size 6 / 2 / 0.8 = 3.75, so the free 80
        // percent of the 7.5-unit height shows exactly 6 units.
        if (aspectKey < aspectCamBoard)
        {            
            mc.orthographicSize = UsedRectSize.y / 2 / (1 - BoardSum.y);
        }
        else
        {
            mc.orthographicSize = UsedRectSize.x / aspectCam / 2 / (1 - BoardSum.x);
        }

        // Moves the camera by the centre offset times the full view width and height, so the
        // rectangle is centred in the free area; with CenterLuft.x -0.1 the camera moves right by
        // a tenth of the view width.
        mc.transform.position -= new Vector3(CenterLuft.x * mc.orthographicSize * mc.aspect, CenterLuft.y * mc.orthographicSize, 0) * 2;

        // Outlines use RectSize and CamPos directly, not the Used values, so both rectangles are
        // drawn whichever one is active.
        gui1 = CamPos + (Vector3)RectSize / 2;
        gui2 = CamPos - Vector3.up * RectSize.y / 2 + Vector3.right * RectSize.x / 2;
        gui3 = CamPos - (Vector3)RectSize / 2;
        gui4 = CamPos + Vector3.up * RectSize.y / 2 - Vector3.right * RectSize.x / 2;

        gui5 = CamPos_small + (Vector3)RectSize_small / 2;
        gui6 = CamPos_small - Vector3.up * RectSize_small.y / 2 + Vector3.right * RectSize_small.x / 2;
        gui7 = CamPos_small - (Vector3)RectSize_small / 2;
        gui8 = CamPos_small + Vector3.up * RectSize_small.y / 2 - Vector3.right * RectSize_small.x / 2;
        
	}

    /// <summary>
    /// Unions the world bounds of active MeshRenderers on t and its children, skipping those whose
    /// size magnitude is 0.1 or less; a zero-size bounds at the origin serves as the empty marker
    /// and is returned when nothing qualifies.
    /// </summary>
    public static Bounds getBounds(Transform t)
    {
        MeshRenderer[] meshes = t.GetComponentsInChildren<MeshRenderer>();
        Bounds maxSizeBornds = new Bounds(Vector3.zero, Vector3.zero);
        foreach (Renderer r in meshes)
        {
            if (r.gameObject.activeInHierarchy)
            {
                if (r.bounds.size.magnitude > 0.1f)
                {
                    if (maxSizeBornds != new Bounds(Vector3.zero, Vector3.zero))
                    {
                        maxSizeBornds = add(maxSizeBornds, r.bounds);
                    }
                    else
                    {
                        maxSizeBornds = r.bounds;
                    }
                }
            }
        }

        return maxSizeBornds;
    }

    /// <summary>
    /// Smallest axis-aligned box holding both, built from the per-axis minimum and maximum corners.
    /// </summary>
    public static Bounds add(Bounds b1, Bounds b2)
    {
        Vector3 min = new Vector3(Mathf.Min(b1.min.x, b2.min.x), Mathf.Min(b1.min.y, b2.min.y), Mathf.Min(b1.min.z, b2.min.z));
        Vector3 max = new Vector3(Mathf.Max(b1.max.x, b2.max.x), Mathf.Max(b1.max.y, b2.max.y), Mathf.Max(b1.max.z, b2.max.z));

        Bounds NewBound = new Bounds(((max + min) / 2), max - min);
        return NewBound;
    }

    /// <summary>
    /// Starts both the normal and the small tween from the main camera's current view in world
    /// units, cancelling any tween already running on this component; a time of zero or less leaves
    /// the fields unchanged.
    /// </summary>
    public void CameraToDancing(Vector2 rect, Vector3 pos, Vector2 rect_small, Vector3 pos_small, float time)
    {
        startRect = new Vector2(Camera.main.orthographicSize * Camera.main.aspect, Camera.main.orthographicSize) * 2;
        startPos = Camera.main.transform.position;

        t = 0;
        endRect = rect;
        endPos = pos;
        endRect_small = rect_small;
        endPos_small = pos_small;
        T = time;
        StopAllCoroutines();
        StartCoroutine(CameraMove());
    }

    /// <summary>
    /// Steps once per frame after rendering; t / T can pass 1 on the last step and Lerp clamps it,
    /// so with T 1 and frames of 0.3 s the fields reach their end values at t 1.2.
    /// </summary>
    IEnumerator CameraMove()
    {
        yield return new WaitForEndOfFrame();
        while (t < T)
        {
            t += Time.deltaTime;

            RectSize = Vector2.Lerp(startRect, endRect, t / T);
            CamPos = Vector3.Lerp(startPos, endPos, t / T);

            RectSize_small = Vector2.Lerp(startRect, endRect_small, t / T);
            CamPos_small = Vector3.Lerp(startPos, endPos_small, t / T);

            yield return new WaitForEndOfFrame();
        }

        yield break;
    }

	void Awake()
	{
	}
}

/*
 * Provides screen and camera helpers: StageSize measures the world rectangle seen by the main
 * orthographic camera, GetMousePos and the GetClickObj methods turn the cursor into a world point
 * or the object under it, and both GetBounds overloads merge renderer boxes through Add. The
 * static _cam is taken from Camera.main when the class initialises, refreshed by CalcStageSize,
 * and refetched by GetMousePos when missing; the raycast helpers look up their cameras on every
 * call.
 */
using UnityEngine;


//my custom Utils

public class CustomScreen
{
    //camera link
    private static Camera _cam = Camera.main;

    public struct StageSize
    {
        public Vector2 RightTopBorder { get; private set; }
        public Vector2 LeftBottomBorder { get; private set; }
        public float Height { get; private set; }
        public float Width { get; private set; }

        //calculation a size of stage; IMPORTANT CAM THE SAME
        public void CalcStageSize()
        {
            _cam = Camera.main;
            Vector3 pos = _cam.transform.position;
            float size = _cam.orthographicSize;
            float aspect = _cam.aspect;

            // Orthographic size is half the view height: size 5, aspect 1.6 and a camera at (0,0)
            // give height 10, width 16, borders (8,5) and (-8,-5).
            Height = size * 2;
            Width = size * aspect * 2;

            RightTopBorder = new Vector2(pos.x + size * aspect, pos.y + size);
            LeftBottomBorder = new Vector2(pos.x - size * aspect, pos.y - size);
        }
    }

    //get a point corresponding to the mouse click
    public static Vector2 GetMousePos()
    {
        // Unity's null check also catches a destroyed camera, which is then replaced with the
        // current main camera.
        if (!_cam) _cam = Camera.main;
        return _cam.ScreenToWorldPoint(InputMT.mousePosition);
    }

    //return a bounding box of the object
    public static Bounds GetBounds(Transform t)
    {
        // Inactive child renderers are included; with none, the result is a zero-size box at t's
        // position.
        Renderer[] r = t.GetComponentsInChildren<Renderer>(true);
        Bounds boun = r.Length > 0 ? r[0].bounds : new Bounds(t.position, Vector3.zero);



        if (r.Length < 1)
        {
            return boun;
        }

        foreach (Renderer ren in r)
        {
            boun = Add(boun, ren.bounds);
        }
        return boun;
    }

    public static Bounds GetBounds(Transform t, Transform excludeT)
    {
        Renderer[] r = t.GetComponentsInChildren<Renderer>(true);
        Bounds boun = new Bounds(t.position, Vector3.zero);
        bool first = true;


        if (r.Length < 1)
        {
            return boun;
        }

        foreach (Renderer ren in r)
        {
            // Exclusion compares GameObject names, so every renderer on an object sharing
            // excludeT's name is skipped; the first kept renderer replaces the starting box, so
            // t's position is not merged in.
            if (ren.gameObject.name == excludeT.gameObject.name)
                continue;
            if (first)
            {
                boun = ren.bounds;
                first = false;
                continue;
            }
            boun = Add(boun, ren.bounds);
        }
        return boun;
    }

    /// <summary>
    /// Union of two boxes: (0,0,0)-(1,1,0) with (2,-1,0)-(3,0,0) gives centre (1.5,0,0), size
    /// (3,2,0); a zero-size box still pulls its point in.
    /// </summary>
    private static Bounds Add(Bounds b1, Bounds b2)
    {
        Vector3 min = new Vector3(Mathf.Min(b1.min.x, b2.min.x),
            Mathf.Min(b1.min.y, b2.min.y), 
            Mathf.Min(b1.min.z, b2.min.z));
        Vector3 max = new Vector3(Mathf.Max(b1.max.x, b2.max.x),
            Mathf.Max(b1.max.y, b2.max.y), Mathf.Max(b1.max.z, b2.max.z));
        return new Bounds((max + min) / 2, max - min);
    }


    //return Transform under mouse cursor;
    public static Transform GetClickObj()
    {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(InputMT.mousePosition);
        if (Physics.Raycast(ray, out hit))
        {
            return hit.transform; // this is the object you hit
        }
        return null;
    }
    
    public static Transform GetClickObj2D()
    {
        var c = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
        Vector2 p = c.ScreenToWorldPoint(InputMT.mousePosition);
        // A zero direction makes this a point query at p.
        RaycastHit2D hit = Physics2D.Raycast(p, Vector2.zero);
        if (hit.collider != null)
        {
            return hit.transform; // this is the object you hit
        }
        return null;
    }
}

/*
 * Fits this object's camera before each cull so that a world-space target rect fills the part of
 * the viewport left free by GUI widgets. Anchor widgets are projected through the GUI camera into
 * viewport coordinates to shrink the available rect. The camera is then moved and resized so the
 * target rect lands in that rect. Without a Camera here, a GUI camera, or a non-zero target size,
 * nothing changes.
 */
using UnityEngine;
using Beldero.Utils;

public class SpriteGUICamFitter : MonoBehaviour
{
  public SpriteGUIWidget    AnchorUp;
  public SpriteGUIWidget    AnchorDown;
  public SpriteGUIWidget    AnchorLeft;
  public SpriteGUIWidget    AnchorRight;

  public float              MarginUp = 1.0f;
  public float              MarginDown = 1.0f;
  public float              MarginLeft = 1.0f;
  public float              MarginRight = 1.0f;

  public Camera             GUI_Camera;
  public Rect               TargetRect;
  
  Camera                    cam;
  
  void Start()
  {
    cam = GetComponent<Camera>();
  }
  
  void OnPreCull()
  {
    FitCam();
  }
  
  void FitCam()
  {
    if(!cam)
      return;
    if(!GUI_Camera)
      return;
    Vector2 tr_size = TargetRect.size;
    if(tr_size.magnitude <= float.Epsilon)
      return;
    
    // Get actual border positions and clip viewport
    Rect rect = cam.rect;
    if(AnchorUp)
    {
      float limit = rect.yMax;
      // CalcBorderPos returns centre plus extents times margin, so a margin of 1 here picks the
      // widget's lower edge and 0 its centre. The rect is only ever shrunk, never grown past
      // cam.rect.
      Vector3 pos = CalcBorderPos(AnchorUp, -MarginUp);
      rect.yMax = Mathf.Min(limit, pos.y);
    }
    if(AnchorDown)
    {
      float limit = rect.yMin;
      Vector3 pos = CalcBorderPos(AnchorDown, MarginDown);
      rect.yMin = Mathf.Max(limit, pos.y);
    }
    if(AnchorRight)
    {
      float limit = rect.xMax;
      Vector3 pos = CalcBorderPos(AnchorRight, -MarginRight);
      rect.xMax = Mathf.Min(limit, pos.x);
    }
    if(AnchorLeft)
    {
      float limit = rect.xMin;
      Vector3 pos = CalcBorderPos(AnchorLeft, MarginLeft);
      rect.xMin = Mathf.Max(limit, pos.x);
    }

    // Calc proj borders
    Vector2 vpMin;
    Vector2 vpMax;
    vpMin = new Vector2(cam.rect.center.x, cam.rect.yMin);
    vpMax = new Vector2(cam.rect.center.x, cam.rect.yMax);
    // Relates the top and bottom centre of the camera's own viewport to the clipped rect's origin
    // and size, so the same relation can be reapplied to the projected target rect.
    Vector2 right = (vpMax - rect.position).Div(rect.size);
    Vector2 left = (vpMin - rect.position).Div(rect.size);

    // Project target rect
    Rect proj = ProjectBounds(TargetRect.ToBounds(),
      Matrix4x4.identity, cam
    ).ToRect();
    vpMin = left.Mul(proj.size) + proj.position;
    vpMax = right.Mul(proj.size) + proj.position;

    // Fit
    Vector3 minP = cam.ViewportToWorldPoint(vpMin);
    Vector3 maxP = cam.ViewportToWorldPoint(vpMax);
    transform.position = (maxP + minP) * 0.5f;
    // Half the world distance between the bottom and top points gives the orthographic
    // half-height.
    cam.orthographicSize = (maxP - minP).magnitude * 0.5f;
  }
  
  Vector3 Proj(Vector2 v)
  {
    return cam.ViewportToWorldPoint(v);
  }
  
  Vector3 CalcBorderPos(SpriteGUIWidget widget, float margin)
  {
    Matrix4x4 m = widget.transform.localToWorldMatrix;
    Bounds b = widget.GetBounds();
    Bounds proj = ProjectBounds(b, m, GUI_Camera);
    // A projected widget centred at y 0.9 with extent 0.05 and margin -1 gives y 0.85.
    return proj.center + proj.extents * margin;
  }
  
  Bounds ProjectBounds(Bounds b, Matrix4x4 m, Camera c)
  {
    Bounds minmax = new Bounds();
    for(int z = 0; z <= 1; z++)
    {
      for(int y = 0; y <= 1; y++)
      {
        for(int x = 0; x <= 1; x++)
        {
          Vector3 p = m.MultiplyPoint3x4(b.vertex(x, y, z));
          p = c.WorldToViewportPoint(p);
          // A new Bounds sits at the origin, so the first corner sets the centre and keeps the
          // origin out of the result.
          if(x == 0 && y == 0 && z == 0)
            minmax.center = p;
          else
            minmax.Encapsulate(p);
        }
      }
    }
    return minmax;
  }
}

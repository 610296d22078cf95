/*
 * Renders this object's children through a private orthographic camera into a RenderTexture, which
 * the camera's Glow2DCameraEffect blurs, and shows that texture on a four-vertex quad on this
 * object with the glow material. Start builds the camera, material and quad, and hands OnPreCull,
 * OnPreRender and OnPostRender to the effect as its callbacks. OnPreCull pushes settings, detaches
 * the camera, hides the quad, sizes the area and texture by sizeMode and flattens this object's z
 * scale. OnPostRender undoes the detach and the scale and shows the quad at the computed corners,
 * so the two must run as a pair around each capture.
 */
using System;

using UnityEngine;
using UnityStandardAssets.ImageEffects;

// Scene Glow effect, renders a texture on the screen, slow but looks natural at big scales

public class Glow2DObject : MonoBehaviour
{
    public enum SizeMode {
        Static,
        FitChildren,
        Screen
    }

    /// <summary>
    /// Static uses staticRect in local units, FitChildren wraps the visible child renderers plus a
    /// blur margin, and Screen matches Camera.main's view.
    /// </summary>
    public SizeMode sizeMode = SizeMode.Screen;
    // In screen mode, this parameter is ignored (pixels per unit are scaled to view size)
    public float PixelsPerUnit = 1f;
    // In Screen mode, a screen rectangle is used
    public Rect staticRect;

    public Color GlowColor = Color.white;
    // If Additivity shader variable is available, it will be set to this value
    // 0 - normal alpha-blending, 1 - additive blending
    [Range(0, 1)] public float Additivity = 1f;
    // If AlphaScale shader variable is available, it will be set to this value
    // the source surface alpha component is multiplied by this value before blending
    public float AlphaScale = 1f;

    public Shader GlowShader;
    public Shader BlurShader;
    public Shader AccumShader;
    [Range(0, 2)] public int downsample = 1;
    [Range(0, 10)] public float blurSize = 3f;
    [Range(1, 4)] public int blurIterations = 2;
    public Glow2DCameraEffect.BlurType blurType;
    [Range(0, 0.99f)] public float accumulation;

    GameObject cam_obj;
    Transform cam_tfm; 
    Camera cam;
    Glow2DCameraEffect glow2d;
    RenderTexture dest_rt;
    Material material;
    Mesh mesh;
    MeshFilter mesh_filter;
    MeshRenderer mesh_renderer;

    /// <summary>
    /// plane_vertices holds the quad corners in local space, ordered bottom-left, top-left,
    /// top-right, bottom-right to match the UVs set in Start. hidden_vertices puts all four at the
    /// local origin, giving a quad with no area.
    /// </summary>
    Vector3[] plane_vertices = new Vector3[4];
    Vector3[] hidden_vertices = new Vector3[4];

    Vector3 save_scale = Vector3.one;

    void Start()
    {
        cam_obj = new GameObject("RenderCamera");
        cam_tfm = cam_obj.transform;
        cam_tfm.SetParent(transform, false);
        cam = cam_obj.AddComponent<Camera>();
        cam.orthographic = true;
        // Near -1 and far 1 capture only content within one unit of the camera's depth, which is
        // placed at this object's z.
        cam.nearClipPlane = -1f;
        cam.farClipPlane = 1f;
        // Clearing to transparent black leaves alpha only where something was drawn.
        cam.backgroundColor = Color.clear;
        cam.clearFlags = CameraClearFlags.SolidColor;
        glow2d = cam_obj.AddComponent<Glow2DCameraEffect>();
        if (BlurShader) {
            glow2d.blurShader = BlurShader;
        }
        if (AccumShader) {
            glow2d.accumShader = AccumShader;
        }

        glow2d.onPreCull = OnPreCull;
        glow2d.onPreRender = OnPreRender;
        glow2d.onPostRender = OnPostRender;

        mesh_filter = gameObject.GetComponent<MeshFilter>();
        if (!mesh_filter) {
            mesh_filter = gameObject.AddComponent<MeshFilter>();
        }

        mesh_renderer = gameObject.GetComponent<MeshRenderer>();
        if (!mesh_renderer) {
            mesh_renderer = gameObject.AddComponent<MeshRenderer>();
        }

        // Without a GlowShader, the renderer's current material is instanced through material.
        // Either way the result belongs to this component and is destroyed in OnDestroy.
        material = !GlowShader ?
            mesh_renderer.material :
            new Material(GlowShader)
            ;

        mesh_renderer.sharedMaterial = material;

        CalcHiddenVertices();

        mesh = new Mesh();
        mesh.vertices = hidden_vertices;
        mesh.uv = new Vector2[4] {
            new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0)
        };
        // Both triangles, 0-1-2 and 0-2-3, follow the corner order of the vertex arrays, so
        // swapping vertices in plane_vertices would flip or tear the quad.
        mesh.triangles = new int[6] {
            0, 1, 2, 0, 2, 3
        };

        mesh_filter.sharedMesh = mesh;
    }

    void OnDestroy()
    {
        if (dest_rt) {
            Destroy(dest_rt);
        }

        if (material) {
            Destroy(material);
        }

        if (mesh) {
            Destroy(mesh);
        }
    }

    void CalcHiddenVertices()
    {
        Vector3 v = Vector3.zero;

        hidden_vertices[0] = v;
        hidden_vertices[1] = v;
        hidden_vertices[2] = v;
        hidden_vertices[3] = v;
    }

    void UpdateRect()
    {
        if (sizeMode == SizeMode.Static) {
            plane_vertices[0] = RectVertex(0, 0);
            plane_vertices[1] = RectVertex(0, 1);
            plane_vertices[2] = RectVertex(1, 1);
            plane_vertices[3] = RectVertex(1, 0);

            // The camera takes this object's rotation and sits at the world position of the rect
            // centre. Its orthographic size is half the world height: a rect 4 units tall at scale
            // 1 gives 2.
            cam_tfm.localScale = Vector3.one;
            cam_tfm.rotation = transform.rotation;
            cam_tfm.position = ToGlobalVertex(RectVertex(0.5f, 0.5f));
            cam.orthographicSize = GlobalHeight();
        }
        else if (sizeMode == SizeMode.FitChildren) {
            // If no enabled child renderer is found, the bounds stay at the world origin with zero
            // size, so the area is only the blur margin.
            Bounds bounds = new Bounds();
            bool initialized = false;

            IterChildren(transform, ref bounds, ref initialized);

            Vector3 ex = bounds.extents;

            // Blur margin in world units: blurSize 3 with 2 iterations gives radius 9, then (9 +
            // 1) * 4 / PixelsPerUnit, which is 40 units at 1 pixel per unit or 0.4 at 100.
            float blur_r = CalcBlurRadius();
            blur_r = (blur_r + 1f) * 4f / PixelsPerUnit;
             
            ex.x = ex.x + blur_r;
            ex.y = ex.y + blur_r;

            bounds.extents = ex;

            float z = transform.position.z;

            plane_vertices[0] = ToLocalVertex(new Vector3(bounds.min.x, bounds.min.y, z));
            plane_vertices[1] = ToLocalVertex(new Vector3(bounds.min.x, bounds.max.y, z));
            plane_vertices[2] = ToLocalVertex(new Vector3(bounds.max.x, bounds.max.y, z));
            plane_vertices[3] = ToLocalVertex(new Vector3(bounds.max.x, bounds.min.y, z));

            cam_tfm.localScale = Vector3.one;
            // Identity rotation because the merged bounds are axis-aligned in world space.
            cam_tfm.rotation = Quaternion.identity;
            cam_tfm.position = new Vector3(bounds.center.x, bounds.center.y, z);
            cam.orthographicSize = bounds.extents.y;
        }
        else {
            Camera c = Camera.main;

            float z = transform.position.z;

            // Corners of the main camera's viewport are placed on this object's depth and stored
            // in local space. The capture camera copies that camera's rotation and orthographic
            // size.
            plane_vertices[0] = ToLocalVertex(ProjectVertex(c, 0, 0, z));
            plane_vertices[1] = ToLocalVertex(ProjectVertex(c, 0, 1, z));
            plane_vertices[2] = ToLocalVertex(ProjectVertex(c, 1, 1, z));
            plane_vertices[3] = ToLocalVertex(ProjectVertex(c, 1, 0, z));

            cam_tfm.localScale = Vector3.one;
            cam_tfm.rotation = c.transform.rotation;
            cam_tfm.position = ProjectVertex(c, 0.5f, 0.5f, z);
            cam.orthographicSize = c.orthographicSize;
        }
    }

    /// <summary>
    /// Walks descendants depth-first. An inactive child is skipped together with its whole subtree,
    /// while a disabled or missing renderer leaves out only that node and its children are still
    /// visited. This object's own renderer, the glow quad, is never included.
    /// </summary>
    void IterChildren(Transform tfm, ref Bounds bounds, ref bool initialized)
    {
        int count = tfm.childCount;

        for (int i = 0; i < count; i++) {

            Transform child = tfm.GetChild(i);

            if (!child.gameObject.activeSelf) {
                continue;
            }

            Renderer r = child.GetComponent<Renderer>();
            if (r && r.enabled) {

                if (initialized) {
                    bounds.Encapsulate(r.bounds);
                }
                else {
                    bounds = r.bounds;
                    initialized = true;
                }
            }

            IterChildren(child, ref bounds, ref initialized);
        }
    }

    float CalcBlurRadius()
    {
        return blurSize * (1 + blurIterations);
    }

    Vector3 RectVertex(float x, float y)
    {
        x = Mathf.Lerp(staticRect.xMin, staticRect.xMax, x);
        y = Mathf.Lerp(staticRect.yMin, staticRect.yMax, y);

        return new Vector3(x, y, 0);
    }

    Vector3 ProjectVertex(Camera cam, float x, float y, float z)
    {
        Vector3 v = cam.ViewportToWorldPoint(new Vector3(x, y, 0));
        v.z = z;
        return v;
    }

    Vector3 ToLocalVertex(Vector3 v)
    {
        return transform.InverseTransformPoint(v);
    }

    Vector3 ToGlobalVertex(Vector3 v)
    {
        return transform.TransformPoint(v);
    }

    float GlobalWidth()
    {
        // Half the world length of the quad's bottom edge. GlobalHeight uses the left edge,
        // matching orthographicSize, which is also a half height.
        return (ToGlobalVertex(plane_vertices[3]) - ToGlobalVertex(plane_vertices[0])).magnitude * 0.5f;
    }

    float GlobalHeight()
    {
        return (ToGlobalVertex(plane_vertices[1]) - ToGlobalVertex(plane_vertices[0])).magnitude * 0.5f;
    }

    void UpdateTexSize()
    {
        int w, h;

        if (sizeMode == SizeMode.Static) {
            w = Mathf.RoundToInt(staticRect.width * PixelsPerUnit);
            h = Mathf.RoundToInt(staticRect.height * PixelsPerUnit);
        }
        else if (sizeMode == SizeMode.FitChildren) {
            w = Mathf.RoundToInt(GlobalWidth() * PixelsPerUnit);
            h = Mathf.RoundToInt(GlobalHeight() * PixelsPerUnit);
        }
        else {
            Camera c = Camera.main;
            w = c.pixelWidth;
            h = c.pixelHeight;
        }

        // The texture is recreated only when the wanted size changes, and the previous one is
        // destroyed first.
        if (dest_rt == null || dest_rt.width != w || dest_rt.height != h) {

            if (dest_rt) {
                Destroy(dest_rt);
            }

            dest_rt = new RenderTexture(w, h, 0);
        }

        if (dest_rt) {
            cam_obj.SetActive(true);
            cam.targetTexture = dest_rt;

            // The glow material samples the freshly rendered texture as its main texture.
            if (material) {
                material.mainTexture = dest_rt;
            }
        }
        else {
            cam_obj.SetActive(false);
            cam.targetTexture = null;

            if (material) {
                material.mainTexture = null;
            }
        }

        mesh_renderer.sharedMaterial = material;
    }

    void OnPreCull()
    {
        material.color = GlowColor;

        // Optional shader properties are written only if the shader declares them.
        if (material.HasProperty("_Additivity")) {
            material.SetFloat("_Additivity", Additivity);
        }
        if (material.HasProperty("_AlphaScale")) {
            material.SetFloat("_AlphaScale", AlphaScale);
        }

        // Copied every frame so inspector changes take effect while running.
        glow2d.downsample = downsample;
        glow2d.blurSize = blurSize;
        glow2d.blurIterations = blurIterations;
        glow2d.blurType = blurType;
        glow2d.accumulation = accumulation;

        // Detaching lets UpdateRect set the camera's world pose directly, and keeps the z
        // flattening below from scaling the camera.
        cam_tfm.parent = null;

        // prevent render while camera is updating the texture

        mesh.vertices = hidden_vertices;
        // Empty bounds go with the collapsed vertices until OnPostRender recalculates them.
        mesh.bounds = new Bounds();

        UpdateRect();
        UpdateTexSize();

        save_scale = transform.localScale;
        // With this object's z scale at zero, the children's local depth collapses onto this
        // object's plane, which keeps them inside the capture camera's clip range. OnPostRender
        // restores save_scale.
        transform.localScale = new Vector3(save_scale.x, save_scale.y, 0f);
    }

    void OnPreRender()
    {
    }

    void OnPostRender()
    {
        transform.localScale = save_scale;

        // Reattached with an identity local pose; the next OnPreCull computes its world pose
        // again.
        cam_tfm.SetParent(transform, false);
        cam_tfm.localPosition = Vector3.zero;
        cam_tfm.localRotation = Quaternion.identity;
        cam_tfm.localScale = Vector3.one;

        // show real vertices

        mesh.vertices = plane_vertices;
        // Bounds recalculated from the real corners let the quad pass culling for the cameras that
        // display it.
        mesh.RecalculateBounds();
    }
}

/*
 * Renders the shadows of registered Shadow2DCaster objects through a camera on this object and
 * shows them on a quad tinted ShadowColor. UpdatePlane checks whether any caster can cast and fits
 * an orthographic projection around their screen rectangle, unless Fullscreen or AsFilter is set.
 * It then sizes the texture within a resolution budget and aligns this object with the main
 * camera. OnPreCull moves casters into shadow pose before the camera renders into a RenderTexture
 * or the screen. OnPostRender copies screen pixels into a Texture2D on that path and restores
 * casters, parent and camera.
 */
using System.Collections.Generic;

using Beldero.Utils;

using UnityEngine;

public class Shadow2DPlane : MonoBehaviour 
{
    // depth renderer
    Texture2D tex_2d;
    RenderTexture tex_rt;
    public bool use_rt;
    public bool Fullscreen;

    Renderer plane_renderer;
    MeshFilter plane_meshfilter;

    public Shader CasterShader;
    public string CasterShaderTag;
    Material TexturedMaterial, FilterMaterial;
    public Camera cam { get; private set; }
    
    /// <summary>
    /// A HashSet, so a caster added by both SetShadowPlane and Start is held once.
    /// </summary>
    [HideInInspector] public HashSet<Shadow2DCaster> Casters = new HashSet<Shadow2DCaster>();

    public Mesh PlaneMesh { get { return plane_meshfilter != null ? plane_meshfilter.sharedMesh : null; } }

	#region Parameters
	public Color ShadowColor = new Color (0, 0, 0, 0.5f);
    public float MaxResolution = 1;
	#endregion

    public void AddCaster(Shadow2DCaster caster)
    {
        Casters.Add(caster);
    }

    public void RemoveCaster(Shadow2DCaster caster)
    {
        Casters.Remove(caster);
    }

    void SetupRenderer(Shadow2DManager shadow_manager)
    {
        // plane_renderer doubles as the flag that setup has already run.
        if (plane_renderer != null) return;
        
        shadow_manager.CheckShaders();

        TexturedMaterial = new Material(shadow_manager.PlaneShader);
        FilterMaterial = new Material(shadow_manager.FilterShader);
        plane_meshfilter = ObjectUtils.EnsureComponent<MeshFilter>(gameObject);
		plane_meshfilter.sharedMesh = MeshUtils.SpriteMesh (new Rect (-1, -1, 2, 2), false);
        plane_renderer = ObjectUtils.EnsureComponent<MeshRenderer>(gameObject);
    }

    /// <summary>
    /// A texture is kept only at exactly the requested size; a mismatched one is destroyed, and
    /// false tells the caller to create a new one.
    /// </summary>
    bool ValidateTexture(Texture tex, int width, int height)
    {
        if (tex == null) return false;
        if (tex.width == width && tex.height == height) return true;
        Destroy(tex);
        return false;
    }
    void SetupTexture(Shadow2DManager shadow_manager, int width, int height)
    {
        if (width > 0 && height > 0 && !shadow_manager.AsFilter)
        {
            if (use_rt)
            { 
                if (!ValidateTexture(tex_rt, width, height)) 
                {
                    tex_rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32); 
                    if (tex_rt) 
                    {
                        tex_rt.wrapMode = TextureWrapMode.Clamp;
                        ClearRenderTexture(tex_rt);
                    }
                }
                // If the RenderTexture could not be made, use_rt is cleared and the Texture2D path
                // below is taken.
                use_rt &= (tex_rt != null);
            }
            if (!use_rt)
            {
                if (!ValidateTexture(tex_2d, width, height))
                {
                    tex_2d = new Texture2D(width, height, TextureFormat.ARGB32, false);
                    tex_2d.wrapMode = TextureWrapMode.Clamp;
                }
            }
            if (use_rt)
            {
                if (tex_2d != null) tex_2d = ObjectUtils.Dispose(tex_2d);
            }
            else
            {
                if (tex_rt != null) tex_rt = ObjectUtils.Dispose(tex_rt);
            }
        }
        else
        {
            // Zero size, as from Awake, or AsFilter leaves no texture, so the material texture and
            // the camera target become null.
            if (tex_2d != null) tex_2d = ObjectUtils.Dispose(tex_2d);
            if (tex_rt != null) tex_rt = ObjectUtils.Dispose(tex_rt);
        }

        Texture tex = (use_rt ? (Texture)tex_rt : tex_2d);
        TexturedMaterial.mainTexture = tex;

        // Without a RenderTexture the camera draws to the screen, and pixelRect confines it to a
        // texture-sized area at the bottom-left, the area OnPostRender reads back.
        cam.targetTexture = (use_rt ? tex_rt : null);
        if (tex != null) cam.pixelRect = new Rect(0, 0, tex.width, tex.height);
    }

    static void ClearRenderTexture(RenderTexture rt)
    {
        RenderTexture temp = RenderTexture.active; 
        RenderTexture.active = rt;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = temp;
    }

    void Setup(int width = 0, int height = 0)
    {
        Shadow2DManager shadow_manager = Shadow2DManager.Instance;
        
        if (cam == null) cam = ObjectUtils.EnsureComponent<Camera>(this);
        SetupRenderer(shadow_manager);
        SetupTexture(shadow_manager, width, height);
    }

    void Cleanup()
    {
        if (tex_rt != null) tex_rt = ObjectUtils.Dispose(tex_rt);
        if (tex_2d != null) tex_2d = ObjectUtils.Dispose(tex_2d);

        if (TexturedMaterial != null) { Destroy(TexturedMaterial); TexturedMaterial = null; }
        if (FilterMaterial != null) { Destroy(FilterMaterial); FilterMaterial = null; }
        if (plane_meshfilter != null && plane_meshfilter.sharedMesh != null) { Destroy(plane_meshfilter.sharedMesh); plane_meshfilter.sharedMesh = null; }

        if (plane_renderer != null) 
        {
            ObjectUtils.Dispose(plane_renderer.gameObject);
            plane_renderer = null;
        }
    }

    void OnEnable()
    {
        Shadow2DManager shadow_manager = Shadow2DManager.Instance;
        if (shadow_manager != null) shadow_manager.AddPlane(this);
    }

    void OnDisable()
    {
        Shadow2DManager shadow_manager = Shadow2DManager.Instance;
        if (shadow_manager != null) shadow_manager.RemovePlane(this); 
    }

    void Awake()
    {
        // Called with no size, so only the camera, materials and quad mesh are made; textures come
        // later from CalculateSizes.
        Setup();
    }

    void OnDestroy()
    {
        Shadow2DManager shadow_manager = Shadow2DManager.Instance;
        if (shadow_manager != null) shadow_manager.RemovePlane(this); 
        Cleanup();
    }

    public bool UpdatePlane(Shadow2DManager shadow_manager, float z_min, float z_max)
    {
        Camera main_cam = Camera.main;

        Bounds bounds = new Bounds();
        // -1 makes casters skip bounds collection, so the full main-camera rect is used and no
        // projection is set here.
        int write_init = Fullscreen || shadow_manager.AsFilter ? -1 : 0;
        Matrix4x4 matrix = main_cam.projectionMatrix * main_cam.worldToCameraMatrix;

        float alpha = (shadow_manager.AsFilter ? ShadowColor.a : 1);

        float z = transform.position.z;
        
        bool result = false;

        foreach (Shadow2DCaster c in Casters) 
        {
            // The non-short-circuit |= visits every caster, since each one adds to the shared
            // bounds and vertex count.
            result |= c.ShadowPossible(z_min, z_max, z, alpha, shadow_manager, ref bounds, ref write_init, matrix);
        }
        
        {
            Rect bounds_screen = main_cam.pixelRect;
            if (write_init >= 0)
            {
                bounds_screen = ProjToScreenBounds(main_cam, bounds);
                // A rectangle under half a pixel on either axis switches both the camera and the
                // quad off.
                result &= bounds_screen.width > 0.5f && bounds_screen.height > 0.5f;
            }

            cam.enabled = result;
            plane_renderer.enabled = result;

            if (!result) return result;
        
            if (write_init >= 0)
            {
                Vector4 planes = ScreenBoundsToPlanes(main_cam, bounds_screen);
                float near_plane = 0;
                float far_plane = shadow_manager.ShadowSpaceDepth;
                // The volume covers just the casters' screen area, with depth 0 to
                // ShadowSpaceDepth; CalcShadowPosScale places casters ShadowSpaceDepth / 2 beyond
                // the plane's z.
                cam.projectionMatrix = Matrix4x4.Ortho(planes.x, planes.y, planes.z, planes.w, near_plane, far_plane);
            }

            CalculateSizes(main_cam, bounds_screen);
            
            plane_renderer.sharedMaterial = (!shadow_manager.AsFilter ? TexturedMaterial : FilterMaterial);
            plane_renderer.sharedMaterial.color = ShadowColor;

            return result;
        }
    }

    Rect ProjToScreenBounds(Camera main_cam, Bounds proj_bounds)
    {
        float main_w = main_cam.pixelWidth, main_h = main_cam.pixelHeight;
        // Bounds arrive in normalized device coordinates and map to pixels by (v + 1) * size / 2,
        // rounded outward: on an 800-pixel-wide view, x from -0.5 to 0.25 becomes pixels 200 to
        // 500. The result is then clipped to the screen.
        float l = Mathf.Floor((proj_bounds.min.x + 1) * main_w * 0.5f);
        float b = Mathf.Floor((proj_bounds.min.y + 1) * main_h * 0.5f);
        float r = Mathf.Ceil((proj_bounds.max.x + 1) * main_w * 0.5f);
        float t = Mathf.Ceil((proj_bounds.max.y + 1) * main_h * 0.5f);
        
        l = Mathf.Max(l, 0);
        b = Mathf.Max(b, 0);
        r = Mathf.Min(r, main_w);
        t = Mathf.Min(t, main_h);

        return new Rect(l, b, r-l, t-b);
    }
    Vector4 ScreenBoundsToPlanes(Camera main_cam, Rect screen_bounds)
    {
        float main_w = main_cam.pixelWidth, main_h = main_cam.pixelHeight;
        // Pixels map back to view extents of an orthographic main camera: at 800x600 with
        // orthographicSize 5 the half width is 6.67, so pixel 200 becomes -3.33.
        float scale_x = main_cam.orthographicSize * (main_w / main_h);
        float scale_y = main_cam.orthographicSize;

        float left = ((screen_bounds.xMin / main_w) * 2 - 1) * scale_x;
        float right = ((screen_bounds.xMax / main_w) * 2 - 1) * scale_x;
        float bottom = ((screen_bounds.yMin / main_h) * 2 - 1) * scale_y;
        float top = ((screen_bounds.yMax / main_h) * 2 - 1) * scale_y;

        return new Vector4(left, right, bottom, top);
    }
    void CalculateSizes(Camera main_cam, Rect screen_bounds)
    {
        // The larger side shrinks to the budget and the aspect ratio is kept: 300x150 with budget
        // 200 gives k = 0.667 and a 200x100 texture. Min stops ceil rounding a side past the
        // budget.
        int x = Mathf.CeilToInt(screen_bounds.width);
        int y = Mathf.CeilToInt(screen_bounds.height);
        int m = Mathf.Max(x, y);
        int budget = Mathf.Min(ResolutionBudget(main_cam), m);

        float k = (float)budget / m;

        int w = Mathf.Min(Mathf.CeilToInt(k * x), budget);
        int h = Mathf.Min(Mathf.CeilToInt(k * y), budget);

        Setup(w, h);

        Transform tfm = transform;
        Vector3 pos = tfm.localPosition;
        Transform tfm_cam = main_cam.transform;

        // The plane takes the main camera's position and rotation so its camera sees the same
        // view, but keeps its previous local z.
        tfm.position = tfm_cam.position;
        tfm.rotation = tfm_cam.rotation;

        tfm.localPosition = new Vector3(tfm.localPosition.x, tfm.localPosition.y, pos.z);
    }
    int ResolutionBudget(Camera main_cam)
    {
        float m = Mathf.Max(main_cam.pixelWidth, main_cam.pixelHeight);
        // MaxResolution up to 1 is a fraction of the main camera's larger side, and above 1 a
        // pixel count, both capped by that side. At 1920, 0.5 gives 960 and 4096 gives 1920.
        float max_res = MaxResolution <= 1 ? MaxResolution * m : MaxResolution;
        return Mathf.CeilToInt(Mathf.Min(max_res, m));
    }

    Vector3[] plane_vertices = new Vector3[4];
    
    void UpdatePlaneVertices(float dz = 0)
    {
        Camera main_cam = Camera.main;
        Transform tfm = transform;
        // The plane camera's viewport corners at depth dz0 go into local space with z replaced by
        // dz, so they follow the projection the camera has at that moment.
        float dz0 = tfm.position.z - main_cam.transform.position.z;
        plane_vertices[0] = ProjectVertex(main_cam, tfm, 0, 0, dz0, dz);
        plane_vertices[1] = ProjectVertex(main_cam, tfm, 0, 1, dz0, dz);
        plane_vertices[2] = ProjectVertex(main_cam, tfm, 1, 1, dz0, dz);
        plane_vertices[3] = ProjectVertex(main_cam, tfm, 1, 0, dz0, dz);
        plane_meshfilter.sharedMesh.vertices = plane_vertices;
        plane_meshfilter.sharedMesh.bounds = new Bounds();
    }
    Vector3 ProjectVertex(Camera main_cam, Transform tfm, float x, float y, float z, float dz)
    {
        Vector3 v = cam.ViewportToWorldPoint(new Vector3(x, y, z));
        v = tfm.InverseTransformPoint(v);
        v.z = dz;
        return v;
    }

    Transform save_parent;

    void OnPreCull()
    {
        Shadow2DManager shadow_manager = Shadow2DManager.Instance;

        // The parent is detached for the render and restored in OnPostRender, so the two callbacks
        // must stay paired.
        save_parent = transform.parent;
        transform.parent = null;

        float alpha = (shadow_manager.AsFilter ? ShadowColor.a : 1);

        float z = transform.position.z;

        foreach (Shadow2DCaster c in Casters) 
        { 
            if (!c.CanCast) continue;
            
            c.ToShadow(z, alpha, shadow_manager);
        }

        // While the camera renders, the quad's local z is float.MinValue; OnPostRender rebuilds it
        // at 0.
        UpdatePlaneVertices(float.MinValue);

        Shader.SetGlobalColor("_Color", Color.white);
        Shader.SetGlobalTexture("_MainTex", Texture2D.whiteTexture);
        Shader.SetGlobalTexture("_AlphaMap", Texture2D.whiteTexture);
        Shader.SetGlobalTexture("_MainTex_Alpha", Texture2D.whiteTexture);
    }
    void OnPostRender()
    {
        if (tex_2d != null)
        {
            // ReadPixels copies the screen area the camera just drew, and Apply uploads it without
            // mipmaps.
            tex_2d.ReadPixels(new Rect(0, 0, tex_2d.width, tex_2d.height), 0, 0, false);
            tex_2d.Apply(false);
        }

        // This must run before ResetProjectionMatrix so the quad matches this render's projection.
        UpdatePlaneVertices();

        foreach (Shadow2DCaster c in Casters) 
        {
            if (!c.CanCast) continue;

            // reset = true makes the next pass recompute each shadow pose.
            c.FromShadow(true);
        }

        transform.parent = save_parent;
        cam.rect = new Rect(0, 0, 1, 1);
        cam.ResetProjectionMatrix();
        cam.ResetWorldToCameraMatrix();
    }
}

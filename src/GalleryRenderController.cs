/*
 * Bakes gallery objects into flat textured quads. For each object it measures the combined bounds
 * of all its renderers and places a temporary orthographic camera to frame them. It renders the
 * object into a render texture, copies the pixels into a Texture2D, and builds a new object whose
 * quad mesh matches the bounds and whose material shows the texture. The work runs in a delayed
 * coroutine, so the objects or list returned are filled in later. Each source object is switched
 * on only for its capture and left inactive afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GalleryRenderController : MonoBehaviour
{
    /// <summary>
    /// Children are searched including inactive ones. With no renderers the result is a zero-size
    /// box at the transform's position; otherwise the first renderer's bounds seed the box and
    /// every renderer is merged in.
    /// </summary>
    public static Bounds GetBounds(Transform t)
    {
        Renderer[] rs = t.GetComponentsInChildren<Renderer>(true);
        var b = rs.Length > 0 ? rs[0].bounds : new Bounds(t.position, Vector3.zero);
        if (rs.Length < 1) return b;
        foreach (Renderer r in rs) b = Add(b, r.bounds);
        return b;
    }

    /// <summary>
    /// Takes the per-axis extremes, so x ranges [0,2] and [1,5] give [0,5], with centre 2.5 and
    /// size 5.
    /// </summary>
    static Bounds Add(Bounds b1, Bounds b2)
    {
        Vector3 min = new Vector3(Mathf.Min(b1.min.x, b2.min.x), Mathf.Min(b1.min.y, b2.min.y), Mathf.Min(b1.min.z, b2.min.z));
        Vector3 max = new Vector3(Mathf.Max(b1.max.x, b2.max.x), Mathf.Max(b1.max.y, b2.max.y), Mathf.Max(b1.max.z, b2.max.z));
        return new Bounds((max + min) / 2, max - min);
    }

    Texture2D GetRTImage(Camera cam, Bounds bounce, string objName)
    {
        // The texture's pixel size is the bounds' world size truncated to int, so an object 3.7
        // units wide gives a 3-pixel-wide image.
        RenderTexture rt = new RenderTexture((int)bounce.size.x, (int)bounce.size.y, 16, RenderTextureFormat.ARGB32);
        rt.name = "rt_" + objName;
        cam.targetTexture = rt;
        // Keeps the previous active target so it can be restored after ReadPixels, which reads
        // from whichever render texture is active.
        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = rt;
        
        Texture2D screenShot = new Texture2D((int)bounce.size.x, (int)bounce.size.y);
        cam.Render();
        // Copies the camera's output from the active rt into screenShot, and Apply uploads the
        // pixels to the GPU.
        screenShot.ReadPixels(new Rect(0, 0, (int)bounce.size.x, (int)bounce.size.y), 0, 0);
        screenShot.Apply();

        cam.targetTexture = null;
        RenderTexture.active = prevActive;
        // Freed at once because the pixels now live in screenShot.
        rt.Release();
        Destroy(rt);

        return screenShot;
    }

    /// <summary>
    /// Builds a quad centred on the mesh origin with the bounds' width and height, so its place in
    /// the world comes from the owning object's transform. The vertices run bottom-left, top-left,
    /// top-right, bottom-right, and the triangles 0,1,2 and 0,2,3 cover it. Each UV maps its corner
    /// of the texture.
    /// </summary>
    Mesh CreateMesh(Bounds bounce, string objName)
    {
        Mesh mash = new Mesh();
         mash.name = "rt_" + objName+"_mesh";
        mash.bounds = bounce;
        Vector2 scrSize = bounce.size;

        mash.vertices = new Vector3[]
        {
        -scrSize / 2
        , new Vector2(-scrSize.x / 2, scrSize.y / 2)
        , scrSize / 2
        , new Vector2(scrSize.x / 2, -scrSize.y / 2)
        };

        mash.triangles = new int[] { 0, 1, 2, 0, 2, 3 };

        mash.uv = new Vector2[]
        {
        new Vector2(0, 0)
        ,new Vector2(0, 1)
        , new Vector2(1, 1)
        , new Vector2(1, 0)
        };

        return mash;
    }

    Material CreateMateria(Texture2D texture, string objName)
    {
        // The shader is found by name at run time and must be in the build for the material to use
        // it.
        Material mat = new Material(Shader.Find("BelderoUber/RGBA/TC/Blend: Alpha"));
        mat.name = "rt_" + objName+"_mat";
        mat.mainTexture = texture;

        return mat;
    }

    /// <summary>
    /// This overload only configures an existing camera and does not move it; StartRendering uses
    /// the overload below.
    /// </summary>
    Camera CreateRCamera(Camera cam, Bounds bounds)
    {
        cam.useOcclusionCulling = false;
        cam.allowHDR = false;
        cam.allowMSAA = false;
        cam.orthographic = true;
        cam.clearFlags = CameraClearFlags.Color;
        // An orthographic size of half the height and an aspect of width over height make the view
        // frame the bounds exactly in x and y.
        cam.orthographicSize = bounds.size.y/2;
        cam.aspect = bounds.size.x / bounds.size.y;

        return cam;
    }

    GameObject CreateRCamera(out Camera cam, Bounds bounds, string objName)
    {
        GameObject camO = new GameObject();
        camO.name = "rCam_" + objName;
        cam = camO.AddComponent<Camera>();
        cam.useOcclusionCulling = false;
        cam.allowHDR = false;
        cam.allowMSAA = false;
        cam.orthographic = true;
        cam.clearFlags = CameraClearFlags.Color;
        cam.orthographicSize = bounds.size.y / 2;
        cam.aspect = bounds.size.x / bounds.size.y;

        // Sits at the bounds' centre in x and y, 200 units back on z, looking along +z with its
        // default rotation.
        Vector3 v = new Vector3(bounds.center.x, bounds.center.y, -200);

        cam.transform.position = v;
        return camO;
    }

    /// <summary>
    /// Returns the list at once while it is still empty; the baked objects are added 0.5 s later
    /// inside the coroutine.
    /// </summary>
    public List<GameObject> StartRendering(List<GameObject> allObjects)
    {
        List<GameObject> rGObjects = new List<GameObject>();
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(0.5f,()=>{
        for (int i=0; i< allObjects.Count; i++)
        {
            GameObject go = allObjects[i];
            
                Bounds bounce = GetBounds(go.transform);
                Camera cam;
                GameObject camO = CreateRCamera(out cam, bounce, go.name);
                // The object is activated only for the capture and then deactivated, whatever its
                // state was before.
                go.gameObject.SetActive(true);
                Texture2D image = GetRTImage(cam, bounce, go.name);
                go.gameObject.SetActive(false);

                GameObject rgo = new GameObject("rend_" + go.name);
                MeshRenderer rg = rgo.AddComponent<MeshRenderer>();
                rg.material = CreateMateria(image, go.name);

                MeshFilter mf = rgo.AddComponent<MeshFilter>();
                mf.sharedMesh = CreateMesh(bounce, go.name);

                rGObjects.Add(rgo);

                // Only the camera is discarded; the texture, material and mesh stay referenced by
                // the baked object.
                Destroy(camO);
            }
        }));
        return rGObjects;
    }

    /// <summary>
    /// Returns the named object at once; its renderer and mesh filter are added after 0.01 s.
    /// </summary>
    public GameObject StartRendering(GalleryItemController curObject)
    {
        GameObject rGO = new GameObject("rend_" + curObject.name);

        
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(0.01f,()=>{
                 Bounds bounce = GetBounds(curObject.transform);
                 Camera cam;
                 GameObject camO = CreateRCamera(out cam, bounce, curObject.name);
                 curObject.gameObject.SetActive(true);
                 Texture2D image = GetRTImage(cam, bounce, curObject.name);
                 curObject.gameObject.SetActive(false);

                 MeshRenderer rg = rGO.AddComponent<MeshRenderer>();
                 rg.material = CreateMateria(image, curObject.name);

                 MeshFilter mf = rGO.AddComponent<MeshFilter>();
                 mf.sharedMesh = CreateMesh(bounce, curObject.name);

                 Destroy(camO);
                 
             }));

        return rGO;
    }
    
}

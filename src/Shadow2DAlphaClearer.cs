/*
 * After the attached camera renders, this draws one quad over its whole viewport, halfway between
 * the near and far clip planes, using AlphaClearMaterial tinted ClearColor. AlphaClearMaterial
 * must be assigned before the camera renders.
 */
using UnityEngine;

public class Shadow2DAlphaClearer : MonoBehaviour 
{
    public Color ClearColor = Color.clear;

	public Material AlphaClearMaterial { get; set; }

    void OnPostRender()
    {
        Camera cam = GetComponent<Camera>();
        float z = (cam.nearClipPlane + cam.farClipPlane)*0.5f;

        AlphaClearMaterial.color = ClearColor;
		AlphaClearMaterial.SetPass(0);
        GL.Begin(GL.QUADS);
		GL.Vertex(cam.ViewportToWorldPoint(new Vector3(0, 0, z)));
		GL.Vertex(cam.ViewportToWorldPoint(new Vector3(0, 1, z)));
		GL.Vertex(cam.ViewportToWorldPoint(new Vector3(1, 1, z)));
		GL.Vertex(cam.ViewportToWorldPoint(new Vector3(1, 0, z)));
		GL.End();
    }
}

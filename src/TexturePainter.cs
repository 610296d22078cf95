/*
 * Each tile gets an orthographic camera that renders no scene layers (cullingMask 0) and runs for
 * a single frame whenever it is enabled. OnPreRender sizes the camera to the tile and fits the
 * shared quad mesh to its view in tile-local space. OnPostRender first redraws the tile's front
 * texture, except on the very first frame, which instead clears to the background colour with
 * alpha 0. It then lets the GPU painter draw its stroke mesh and disables itself again.
 */
using Beldero.Utils;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class TexturePainter : MonoBehaviour
{
	public CanvasPainter_GPU painter_gpu;

	public Camera cam;

	public CanvasPainter.TextureTile tile;

	private static Material solid_material;

	private static Mesh mesh;

	private bool tex_initialized;

	/// <summary>
	/// The solid material is shared by all instances and created on first use.
	/// </summary>
	public static TexturePainter Create(CanvasPainter.TextureTile tile = null)
	{
		if (solid_material == null)
		{
			solid_material = new Material(Shader.Find("Painter/CanvasSolidShader"));
		}
		GameObject obj = new GameObject("cam");
		TexturePainter texturePainter = obj.EnsureComponent<TexturePainter>();
		if (tile != null)
		{
			texturePainter.Init(tile);
		}
		return texturePainter;
	}

	public void Init(CanvasPainter.TextureTile tile)
	{
		tex_initialized = false;
		Transform transform = base.transform;
		transform.ResetToParent(tile.tfm);
		// Places the camera one unit back from the centre of the tile mesh.
		transform.localPosition = tile.mesh.bounds.center + Vector3.back;
		this.tile = tile;
		InitCam();
		// Stays off until UpdateTile enables it for a render.
		SetEnabled(false);
	}

	public void Dispose()
	{
		cam.gameObject.Dispose();
		tile = null;
		painter_gpu = null;
		cam = null;
	}

	public void InitCam()
	{
		cam = base.gameObject.EnsureComponent<Camera>();
		cam.depth = -10f;
		CamSetup();
	}

	private void CamSetup()
	{
		cam.backgroundColor = CanvasPainter.TextureTile.BackgroundColor.SetA((byte)0);
		cam.pixelRect = new Rect(0f, 0f, tile.size, tile.size);
		// Half the tile size, so the view is tile.size units high over tile.size pixels.
		cam.orthographicSize = (float)tile.size * 0.5f;
		cam.orthographic = true;
		cam.cullingMask = 0;
		// Keeping the previous contents lets strokes build up across renders.
		cam.clearFlags = CameraClearFlags.Nothing;
	}

	public void SetEnabled(bool state)
	{
		cam.enabled = state;
		base.enabled = state;
		base.gameObject.SetActive(state);
	}

	private void OnPreRender()
	{
		CamSetup();
		if (mesh == null)
		{
			// The mesh is shared across instances, and its vertices are rewritten before each use.
			mesh = MeshUtils.SpriteMesh(default(Rect));
		}
		// Shifts the quad a quarter unit left and up, in tile space.
		Vector3 vector = new Vector3(-0.5f, 0.5f) * 0.5f;
		Vector3 vector2 = ViewPoint(0f, 0f) + vector;
		Vector3 vector3 = ViewPoint(1f, 1f) + vector;
		Vector3 vector4 = vector3 - vector2;
		Rect rect = new Rect(vector2.x, vector2.y, vector4.x, vector4.y);
		mesh.vertices = new Vector3[4]
		{
			new Vector3(rect.xMin, rect.yMin, 0f),
			new Vector3(rect.xMin, rect.yMax, 0f),
			new Vector3(rect.xMax, rect.yMax, 0f),
			new Vector3(rect.xMax, rect.yMin, 0f)
		};
		if (!tex_initialized)
		{
			// Only the first render clears; OnPostRender resets this to Nothing.
			cam.clearFlags = CameraClearFlags.Color;
		}
	}

	private Vector3 ViewPoint(float x, float y)
	{
		Vector3 position = cam.ViewportToWorldPoint(new Vector3(x, y));
		// Converts a viewport corner into tile-local coordinates, the space the mesh is drawn in.
		return tile.tfm.worldToLocalMatrix.MultiplyPoint3x4(position);
	}

	private void OnPostRender()
	{
		if (tex_initialized)
		{
			FilterMode filterMode = tile.texture_front_2d.filterMode;
			// Point filtering applies only while the front texture is redrawn; the old mode is
			// restored afterwards.
			tile.texture_front_2d.filterMode = FilterMode.Point;
			solid_material.mainTexture = tile.texture_front_2d;
			solid_material.SetPass(0);
			Graphics.DrawMeshNow(mesh, tile.tfm.localToWorldMatrix);
			tile.texture_front_2d.filterMode = filterMode;
		}
		if (painter_gpu != null)
		{
			painter_gpu.OnRender(tile);
		}
		tex_initialized = true;
		cam.clearFlags = CameraClearFlags.Nothing;
		// Turns itself off after one render, so each UpdateTile yields exactly one paint pass.
		SetEnabled(false);
	}
}

/*
 * Attached to a camera, GrabFrame flags a capture, and the next OnPostRender writes the screen to
 * a PNG at path and plays the flash sound. It then starts a full-screen flash quad whose alpha
 * fades over flash_duration. For flash_min_frames frames the clip planes are squeezed to
 * 0.01–0.02, so the camera draws almost nothing and the flash is at full strength. After that the
 * planes go back to the values recorded in Start.
 */
using System.Collections;
using Beldero.Utils;
using UnityEngine;

public class Screenshotter : MonoBehaviour
{
	public bool grab;

	public bool ensure_dirs;

	public string path = string.Empty;

	public AudioClip flash_sound;

	public Shader flash_shader;

	public int flash_min_frames = 2;

	public float flash_duration = 0.15f;

	public float flash_duration_in = 0.02f;

	public Color flash_color = Color.white;

	private Material flash_material;

	private float flash_time_start;

	private bool do_flash;

	private int flash_state;

	private int culling_mask = -1;

	private Camera cam;

	private float farClipPlane;

	private float nearClipPlane;

	/// <summary>
	/// Always 0, so a capture depends only on grab.
	/// </summary>
	public static int ScreenshotEncodingState
	{
		get
		{
			return 0;
		}
	}

	private void Start()
	{
		cam = GetComponent<Camera>();
		culling_mask = cam.cullingMask;
		farClipPlane = cam.farClipPlane;
		nearClipPlane = cam.nearClipPlane;
		StartCoroutine(Registration());
	}

	public void GrabFrame(string path, bool ensure_dirs = false)
	{
		grab = true;
		this.path = path;
		this.ensure_dirs = ensure_dirs;
		flash_state = flash_min_frames;
	}

	private void OnPostRender()
	{
		// The capture runs in OnPostRender, after this camera has rendered the frame.
		if (grab && ScreenshotEncodingState == 0)
		{
			grab = false;
			ScreenshotEncode();
			Beldero.Utils.Audio.PlaySound(flash_sound, 1f);
			do_flash = true;
			flash_time_start = Time.time;
			flash_state = flash_min_frames;
			flash_duration_in = 0f;
		}
		float num = 0f;
		if (do_flash)
		{
			float num2 = Time.time - flash_time_start;
			if (num2 > flash_duration)
			{
				do_flash = false;
			}
			else
			{
				// With the fade-in time forced to 0, the first branch never runs and num = 1 −
				// elapsed/flash_duration; at 0.06 s of 0.15 s that is 0.6.
				flash_duration_in = 0f;
				if (num2 < flash_duration_in)
				{
					if (flash_duration_in > 0f)
					{
						num = num2 / flash_duration_in;
					}
					else
					{
						num = 1f;
					}
				}
				else
				{
					float num3 = flash_duration - flash_duration_in;
					if (num3 > 0f)
					{
						num = 1f - (num2 - flash_duration_in) / num3;
					}
				}
			}
		}
		// The squeezed-plane frames override the fade with full strength.
		if (flash_state > 0)
		{
			num = 1f;
			flash_state--;
			cam.farClipPlane = 0.02f;
			cam.nearClipPlane = 0.01f;
		}
		else
		{
			cam.farClipPlane = farClipPlane;
			cam.nearClipPlane = nearClipPlane;
		}
		// Nothing is drawn once the alpha reaches 0.
		if (!(num > 0f))
		{
			return;
		}
		if (flash_material == null)
		{
			if (flash_shader == null)
			{
				flash_shader = Shader.Find("Unlit/TintedTextureShader");
			}
			flash_material = new Material(flash_shader).MarkGC();
		}
		flash_material.color = flash_color.SetA(flash_color.a * num);
		flash_material.SetPass(0);
		GL.PushMatrix();
		GL.LoadOrtho();
		// Mode 7 is GL.QUADS: one quad over the 0..1 orthographic viewport.
		GL.Begin(7);
		GL.TexCoord2(0f, 0f);
		GL.Vertex3(0f, 0f, 0f);
		GL.TexCoord2(0f, 1f);
		GL.Vertex3(0f, 1f, 0f);
		GL.TexCoord2(1f, 1f);
		GL.Vertex3(1f, 1f, 0f);
		GL.TexCoord2(1f, 0f);
		GL.Vertex3(1f, 0f, 0f);
		GL.End();
		GL.PopMatrix();
	}

	/// <summary>
	/// Reads the full screen as RGB24, so no alpha is stored; with ensure_dirs the parent directory
	/// is created first, and the texture is destroyed after the write.
	/// </summary>
	private void ScreenshotEncode()
	{
		var tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0, false);
		tex.Apply(false);
		if (ensure_dirs)
		{
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
		}
		System.IO.File.WriteAllBytes(path, tex.EncodeToPNG());
		Destroy(tex);
	}

	/// <summary>
	/// Ends at once; it only runs as Start's coroutine.
	/// </summary>
	private IEnumerator Registration()
	{
		yield break;
	}
}

/*
 * Runs a full-screen colour fade around scene loads. Start either fades the overlay out in a
 * freshly loaded scene (direction 0) or at once begins a fade-in and load, and LoadScene starts
 * that fade-in along with the sound and audio fade. FadeUpdate draws the overlay each frame from
 * flash_time_start and direction, and when a fade-in ends calls LoadLevelAndCleanup, which
 * destroys ContourDrawable objects and collects garbage around SceneManager.LoadScene.
 */
using Beldero.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneFader : MonoBehaviour
{
	public int levelID;
	public bool fade_sounds = true;
	public float flash_duration = 0.2f;
	public Color flash_color = Color.white;
	public AudioClip flash_sound = null;
	public Shader flash_shader = null;

	private Material flash_material;
	private float flash_time_start = -1.0f;

	/// <summary>
	/// Fade state: 1 fades to flash_color and then loads, -1 fades from it, and 0 is idle and ends
	/// the coroutine loop.
	/// </summary>
	public int direction;

	public void LoadScene(int levelID = -1)
	{
		if (levelID >= 0) { this.levelID = levelID; }

		if (flash_sound != null)
			Beldero.Utils.Audio.PlaySound(flash_sound, 1.0f);
		
		direction = 1;
		flash_time_start = Time.time;
		StartCoroutine(this.FadeUpdate());
		if (fade_sounds)
			Beldero.Utils.AudioController.FadeAll(flash_duration, 0f);
	}

	void Start()
	{
		GC.Collect();
		Resources.UnloadUnusedAssets();

		if (flash_material == null)
		{
			if (flash_shader == null) { flash_shader = Shader.Find("Unlit/TintedTextureShader"); }
			flash_material = RuntimeAssets.MarkGC(new Material(flash_shader));
		}
		
		if (direction == 0)
		{
			direction = -1;
			flash_time_start = Time.time;
			StartCoroutine(this.FadeUpdate());
		}
		else
		{
			LoadScene(levelID);
		}
	}

	IEnumerator FadeUpdate()
	{
		while (direction != 0)
		{
			yield return new WaitForEndOfFrame();
			float flash_time = Time.time - flash_time_start;
			// With duration 0.2 and 0.05 s elapsed, alpha is 0.25, or 0.75 when fading out.
			float alpha = Mathf.Clamp01(flash_time / this.flash_duration); if (direction < 0) { alpha = 1 - alpha; }
			if (alpha > 0)
			{
				flash_material.color = flash_color.SetA(flash_color.a * alpha);
				flash_material.SetPass(0);

				GL.PushMatrix();
				// LoadOrtho maps 0..1 to the whole screen, so this quad covers it.
				GL.LoadOrtho();
				GL.Begin(GL.QUADS);
				GL.TexCoord2(0.0f, 0.0f); GL.Vertex3(0, 0, 0);
				GL.TexCoord2(0.0f, 1.0f); GL.Vertex3(0, 1, 0);
				GL.TexCoord2(1.0f, 1.0f); GL.Vertex3(1, 1, 0);
				GL.TexCoord2(1.0f, 0.0f); GL.Vertex3(1, 0, 0);
				GL.End();
				GL.PopMatrix();
			}

			if (flash_time > flash_duration)
			{
				if (direction > 0) { LoadLevelAndCleanup(levelID, true, true); }
				direction = 0;
			}
		}
	}

	public static void LoadLevelAndCleanup(int levelID, bool pre = false, bool post = false)
	{
		if (pre)
		{
			ManualCleanup();
			RuntimeAssets.GCCollect();
		}

		if (levelID >= 0)
			SceneManager.LoadScene(levelID);

		if (post)
		{
			RuntimeAssets.GCCollect();
			GC.Collect();
			Resources.UnloadUnusedAssets();
		}
	}

	private static void ManualCleanup()
	{
		// The lazy scene query is copied into a list before its items are disposed and destroyed.
		List<ContourDrawable> objs = new List<ContourDrawable>(SceneObjects.Components<ContourDrawable>());
		foreach (ContourDrawable cd in objs)
		{
			if (cd == null)
				continue;
			GameObject go = cd.gameObject;
			cd.Dispose(false);
			UnityEngine.Object.Destroy(cd);
			UnityEngine.Object.Destroy(go);
		}
	}
}

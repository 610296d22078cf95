/*
 * Draws a full-screen white texture on every GUI call with an alpha that moves toward 0 or 1 at
 * fadeSpeed per second, and starts a fade-in each time a scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Fading : MonoBehaviour {

	public static Fading instance;

	public Texture2D fadeOutTexture;

	public float fadeSpeed = 0.5f;

	private int _drawDepth = -1000;
	private float _alpha = 1.0f;
	private int _fadeDir = -1;		// -1 - fade in;    1 - fade out

	void Awake () {
		// singleton
		if (!instance) {
			instance = this;
		}
		fadeOutTexture = Texture2D.whiteTexture;
	}
	
	void OnGUI () {
		// OnGUI can run several times per frame, once per GUI event, and each call advances alpha.
		// At speed 0.5 a full fade takes about 2 s.
		_alpha += _fadeDir * fadeSpeed * Time.deltaTime;
		_alpha = Mathf.Clamp01 (_alpha);
		Color col = GUI.color;
		GUI.color = new Color (col.r, GUI.color.g, GUI.color.b, _alpha);
		GUI.depth = _drawDepth;
		GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), fadeOutTexture);
	}

	/// <summary>
	/// Returns fadeSpeed for the caller's own use.
	/// </summary>
	public float BeginFade (int direction) {
		_fadeDir = direction;
		return (fadeSpeed);
	}

	void OnEnable () {
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	void OnDisable () {
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	void OnSceneLoaded (Scene scene, LoadSceneMode mode) {
		BeginFade (-1);
	}
}

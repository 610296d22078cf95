/*
 * Controls one gallery plate's animations. Awake caches the Animation on the plate and the one on
 * its Unit/Bubbles child, which the other methods then use. Caltavel_StartScrn resets the bubbles
 * with SampleAnimation and, after the explosion, restarts them looping with PlayBubbles. The
 * Sample methods set a clip's first-frame pose without leaving it playing.
 */
using Beldero.Utils;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GalleryPlateController : MonoBehaviour {
	public AnimationClip openGameAnimation;
	public AnimationClip closeGameAnimation;
	public GameObject playGameObj;
	public float speedBubbles;

	private GameObject _currentScenario;
	private GameObject _character;
	private GameObject _characterClone;

	private GameObject _bubbles;
	private Animation _bubblesAnim;

	private Animation _unitAnimation;

	public GameObject CharacterOriginal { get { return _character; } set { _character = value; } }
	public GameObject CharacterClone { get { return _characterClone; } set { _characterClone = value; } }

	public void PlayBubbles () {
		// Looks up Unit/Bubbles on every call instead of using the cached object, then loops
		// "anim-Bubbles" at speedBubbles.
		MgUnityExtension.FindChild (MgUnityExtension.FindChild (gameObject, "Unit"), "Bubbles").PlayWithSound ("anim-Bubbles", speedBubbles, false, WrapMode.Loop, 1f, null, true);
	}

	public void PlayActBubbles () {
		// Plays the unit clip once at a fixed slow speed of 0.04.
		MgUnityExtension.FindChild (gameObject, "Unit").PlayWithSound ("anim-Unit", 0.04f, false, WrapMode.Default, 1f, null, true);
	}

	/// <summary>
	/// Enabling, sampling and disabling applies the clip's first-frame pose without leaving the
	/// state playing; Awake must have run first.
	/// </summary>
	public void SampleAnimation (string clipName) {
		_bubblesAnim [clipName].time = 0;
		_bubblesAnim [clipName].enabled = true;
		_bubblesAnim.Sample ();
		_bubblesAnim [clipName].enabled = false;
	}

	/// <summary>
	/// Stops whatever is playing, poses clipName at time 0, then stops again so the unit holds that
	/// pose.
	/// </summary>
	public void SampleAnimationUnit (string clipName) {
		_unitAnimation.Stop();
		_unitAnimation.Play (clipName);
		_unitAnimation [clipName].enabled = true;
		_unitAnimation [clipName].time = 0;
		_unitAnimation.Sample ();
		_unitAnimation [clipName].enabled = false;
		_unitAnimation.Stop ();
	}

	private void Awake () {
		_bubbles = MgUnityExtension.FindChild (MgUnityExtension.FindChild (gameObject, "Unit"), "Bubbles");
		_bubblesAnim = _bubbles.GetComponent<Animation> ();
		_unitAnimation = gameObject.GetComponent <Animation> ();
	}

	private void OnDestroy () {
	}
}

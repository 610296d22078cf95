/*
 * Gallery entry that can play its clip on a target, activate its scenario object, jump to one of
 * three preset local position and scale pairs, or drift toward the world origin.
 */
using UnityEngine;

public class GalleryItemController : MonoBehaviour {
	public Vector3 positionS;
	public Vector3 scaleS;

	public Vector3 positionM;
	public Vector3 scaleM;

	public Vector3 positionB;
	public Vector3 scaleB;

	public AnimationClip animationInGallery;
	public GameObject objectForPlay;

	public GameObject scenarioInGallery;

	public GameObject actScenario;
	public GameObject drawScenario;

	// Animation
	public void PlayAnimation () {
		// Nothing plays unless both the target and the clip are assigned.
		if (objectForPlay != null && animationInGallery != null) Beldero.Utils.Anim.PlayWithSound(objectForPlay, animationInGallery.name, 1f, false);
	}

	// Scenario
	public void PlayScenario () {
		if (scenarioInGallery != null) scenarioInGallery.SetActive(true);
	}
	
	// Scale items
	public void SetS() {

		// Local values, so the presets are relative to the parent.
		gameObject.transform.localPosition = positionS;
		gameObject.transform.localScale = scaleS;

	}

	public void SetM() {

		gameObject.transform.localPosition = positionM;
		gameObject.transform.localScale = scaleM;

	}

	public void SetB() {
		
		gameObject.transform.localPosition = positionB;
		gameObject.transform.localScale = scaleB;
		
	}

	// Задвигает к центру существующие объекты в ансейбл
	public void MoveToCenter() {

		// Assigning to a Vector2 drops z, so only x and y move. Example: at (10, 0, 5) the step is
		// (−0.2, 0, 0); each call closes 2% of the remaining gap, so the origin is approached but
		// never reached.
		Vector2 offset = Vector3.zero - this.gameObject.transform.position;
		this.gameObject.transform.Translate (offset * 0.02f, Space.World);

	}

}

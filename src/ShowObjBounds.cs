/*
 * While the object is selected in the editor, draws a wire sphere and a solid cube in colorB for
 * the bounds captured once in Start.
 */
using UnityEngine;

public class ShowObjBounds : MonoBehaviour {
	public Color colorB;

	private Bounds b;

	// Use this for initialization
	void Start () {
		b = CustomScreen.GetBounds(gameObject.transform);
	}

	void OnDrawGizmosSelected() {
		Vector3 vec = b.center;
		float rad = b.extents.magnitude;
		Vector3 size = b.size;
		Gizmos.color = colorB;
		Gizmos.DrawWireSphere(vec,rad);
		Gizmos.DrawCube(vec,size);
	}
}

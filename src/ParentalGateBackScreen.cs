/*
 * On Awake, tints this object's material with the parental gate back-screen colour from
 * AppSettings, but only when the shader has a _Color property.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[DisallowMultipleComponent]
public class ParentalGateBackScreen : MonoBehaviour {

    void Awake () { 
        Renderer renderer = this.GetComponent<Renderer>();
        if (renderer != null && renderer.material.HasProperty("_Color")) {
            renderer.material.color = AppSettings.instance.effect.parentalGateBackScreen.color;
        } 
    }
}

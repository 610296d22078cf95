/*
 * Drives a hover reaction for one button. OnMouseEnterMT and OnMouseExitMT set the direction ts
 * and start an optional named animation, and Update then moves the progress t toward 1 or 0 over
 * duration seconds. Each new t is mapped through curves to a scale on one object and to an alpha
 * on another object's material. OnEnable points unset targets at this object, caches the base
 * scale and the renderer, and reapplies the current t.
 */
using UnityEngine;

using Beldero.Utils;

// Button hover animation, generalized component

public class ButtonSelectReaction : MonoBehaviour {
    [Space]
    public GameObject scaleObj;
    public AnimationCurve scaleCurve;
    public float scaleAmount;

    [Space]
    public GameObject animObj;
    public float duration = 0.15f;
    public string animEnter = string.Empty;
    public string animExit = string.Empty;
    public float soundVolume = 1f;

    [Space]
    public GameObject alphaObj;
    public AnimationCurve alphaCurve;
    public float alphaAmount;
    public string alphaPropName = "_Color";
    public bool alphaPropIsVector = true;
    public bool alphaMatShared;

    Renderer alphaRenderer;

    Vector3 scale0;

    /// <summary>
    /// t is progress in 0..1, and ts is its direction: +1 while hovered, -1 otherwise. A new
    /// component therefore rests at 0 and changes nothing until hovered.
    /// </summary>
    float t;
    float ts = -1f;

    // manage state

    void Update()
    {
        // A duration near zero makes dt 1, so t reaches its end in one frame. With duration 0.15
        // and a 0.03 s frame, dt is 0.2, so a full transition takes five frames.
        float dt = !Mathf.Approximately(duration, 0f) ?
            Time.deltaTime / duration : 1f;

        float new_t = Mathf.Clamp01(t + ts * dt);

        // Once t is clamped at the end it is heading for, transforms and materials are no longer
        // written each frame.
        if (new_t == t) {
            return;
        }

        t = new_t;

        UpdateScale();
        UpdateAlpha();
    }

    // update scale value

    void UpdateScale()
    {
        if (scaleAmount == 0f) {
            return;
        }

        // A missing or empty curve is replaced by a linear 0 to 1 ramp, and that ramp is kept.
        if (scaleCurve == null || scaleCurve.length == 0) {
            scaleCurve = AnimationCurve.Linear(0, 0, 1, 1);
        }

        // With scaleAmount 0.1 and the linear curve, t = 1 gives 1.1 times the cached base scale,
        // and t = 0 gives back the base scale exactly.
        scaleObj.transform.localScale = scale0 * (1f + scaleCurve.Evaluate(t) * scaleAmount);
    }

    // update alpha/color value

    void UpdateAlpha()
    {
        if (!alphaRenderer) {
            return;
        }

        if (alphaAmount <= 0f) {
            return;
        }

        if (alphaCurve == null || alphaCurve.length == 0) {
            alphaCurve = AnimationCurve.Linear(0, 0, 1, 1);
        }

        // material gives this renderer its own instance, while sharedMaterial changes every
        // renderer using that asset.
        Material a_mat = !alphaMatShared ?
            alphaRenderer.material : alphaRenderer.sharedMaterial;

        if (a_mat && a_mat.HasProperty(alphaPropName)) {

            float alpha = alphaCurve.Evaluate(t) * alphaAmount;

            // Vector mode keeps the color's RGB and replaces only its alpha; otherwise the
            // property is written as one float.
            if (alphaPropIsVector) {
                Color c = a_mat.GetColor(alphaPropName);
                c.a = alpha;
                a_mat.SetColor(alphaPropName, c);
            }
            else {
                a_mat.SetFloat(alphaPropName, alpha);
            }
        }
        else {
            // disable renderer if no material alpha prop is available
            alphaRenderer.enabled = ts > 0f;
        }
    }

    // reinitialize and cache component variables

    void OnEnable()
    {
        if (!scaleObj) {
            scaleObj = gameObject;
        }

        if (!animObj) {
            animObj = gameObject;
        }

        if (!alphaObj) {
            alphaObj = gameObject;
        }

        scale0 = scaleObj.transform.localScale;
        alphaRenderer = alphaObj.GetComponent<Renderer>();

        UpdateScale();
        UpdateAlpha();
    }

    // restore base scale so it is cached unscaled on next enable

    void OnDisable()
    {
        if (scaleObj && scaleAmount != 0f) {
            scaleObj.transform.localScale = scale0;
        }
    }

    // play animation on mouse enter

    void OnMouseEnterMT()
    {
        ts = 1f;
        PlayAnimation(animEnter);
    }

    // play animation on mouse exit

    void OnMouseExitMT()
    {
        ts = -1f;
        PlayAnimation(animExit);
    }

    // start animation with specified name

    void PlayAnimation(string anim_name)
    {
        if (string.IsNullOrEmpty(anim_name)) {
            return;
        }

        Anim.PlayWithSound(animObj, anim_name, duration, true, WrapMode.Once, soundVolume);
    }
}

/*
 * Multi-object form of the same hover reaction. One progress value t, stepped by Update toward 1
 * while hovered and toward 0 otherwise, gives one scale factor for every object in scaleObjects
 * and one alpha for the renderer of every object in alphaObjects. Named animations are started on
 * every object in animObjects. OnEnable fills empty lists with this object and builds the
 * per-object caches, which UpdateScale and UpdateAlpha index in step with the lists.
 */
using System.Collections.Generic;

using UnityEngine;

using Beldero.Utils;

// Button hover animation, generalized component (multiple objects handling)

public class ButtonSelectReaction2 : MonoBehaviour {
    [Space]
    public List<GameObject> scaleObjects;
    public AnimationCurve scaleCurve;
    public float scaleAmount;

    /// <summary>
    /// Base scales index-matched to scaleObjects; multiplying each by the shared factor keeps every
    /// object's own proportions.
    /// </summary>
    Vector3[] scaleValues;

    [Space]
    public List<GameObject> animObjects;
    public float duration = 0.15f;
    public string animEnter = string.Empty;
    public string animExit = string.Empty;
    public float soundVolume = 1f;

    [Space]
    public List<GameObject> alphaObjects;
    public AnimationCurve alphaCurve;
    public float alphaAmount;
    public string alphaPropName = "_Color";
    public bool alphaPropIsVector = true;
    public bool alphaMatShared;

    /// <summary>
    /// Index-matched to alphaObjects; an entry is null where that object has no Renderer, and
    /// UpdateAlpha skips it.
    /// </summary>
    Renderer[] alphaRenderers;

    float t;
    float ts = -1f;
    
    // manage state

    void Update()
    {
        float dt = !Mathf.Approximately(duration, 0f) ?
            Time.deltaTime / duration : 1f;

        // Example: t 0.9, dt 0.2 and ts +1 give 1.1, which is clamped to 1, so the next frame
        // returns early.
        float new_t = Mathf.Clamp01(t + ts * dt);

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

        if (scaleCurve == null || scaleCurve.length == 0) {
            scaleCurve = AnimationCurve.Linear(0, 0, 1, 1);
        }

        // Computed once for all objects: scaleAmount 0.2 with a curve value of 0.5 gives 1.1.
        float scale = 1f + scaleCurve.Evaluate(t) * scaleAmount;

        for (int i = 0; i < scaleObjects.Count; i++) {
            scaleObjects[i].transform.localScale = scaleValues[i] * scale;
        }
    }

    // update alpha/color value

    void UpdateAlpha()
    {
        if (alphaAmount <= 0f) {
            return;
        }

        if (alphaCurve == null || alphaCurve.length == 0) {
            alphaCurve = AnimationCurve.Linear(0, 0, 1, 1);
        }

        // A single alpha is shared by every renderer, while the choice of material or
        // sharedMaterial below is made per renderer.
        float alpha = alphaCurve.Evaluate(t) * alphaAmount;

        for (int i = 0; i < alphaObjects.Count; i++) {

            Renderer r = alphaRenderers[i];

            if (!r) {
                continue;
            }

            Material a_mat = !alphaMatShared ?
                r.material : r.sharedMaterial;

            if (a_mat && a_mat.HasProperty(alphaPropName)) {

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
                r.enabled = ts > 0f;
            }
        }
    }

    /// <summary>
    /// Makes sure the list exists and has at least one entry, so the per-object loops always have
    /// this object to work on. A list that already has entries is left as it is.
    /// </summary>
    void CheckObjectList(ref List<GameObject> objs)
    {
        if (objs == null) {
            objs = new List<GameObject>();
        }

        if (objs.Count == 0) {
            objs.Add(gameObject);
        }
    }

    // reinitialize and cache component variables

    void OnEnable()
    {
        CheckObjectList(ref scaleObjects);
        CheckObjectList(ref animObjects);
        CheckObjectList(ref alphaObjects);

        // Base scales are captured only when there is no cache yet or the object count changed.
        // Re-enabling with the same count keeps the earlier base values instead of capturing
        // scales the animation may have left enlarged, because this class restores nothing on
        // disable.
        if (scaleValues == null || scaleValues.Length != scaleObjects.Count) {
            scaleValues = new Vector3[scaleObjects.Count];
            for (int i = 0; i < scaleObjects.Count; i++) {
                scaleValues[i] = scaleObjects[i].transform.localScale;
            }
        }

        // Unlike the scale cache, renderers are looked up again on every enable.
        alphaRenderers = new Renderer[alphaObjects.Count];
        for (int i = 0; i < alphaObjects.Count; i++) {
            alphaRenderers[i] = alphaObjects[i].GetComponent<Renderer>();
        }

        UpdateScale();
        UpdateAlpha();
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

        // Each animation object gets the same clip name, duration and volume.
        for (int i = 0; i < animObjects.Count; i++) {
            Anim.PlayWithSound(animObjects[i], anim_name, duration, true, WrapMode.Once, soundVolume);
        }
    }
}

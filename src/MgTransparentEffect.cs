/*
 * Fades the alpha of a target object's renderers over time, and optionally fades a second object
 * the opposite way. A fade starts in OnTransparent, which can be called directly or through the
 * "AE_TransparentEffect" Messenger event. That event carries an AnimationEvent whose string
 * parameter must equal this GameObject's name. Update then moves the alpha one step per frame
 * until it reaches the end value. With autoZ set, the target's Z is moved to the main camera's Z
 * plus 0.5 while it fades, and is restored to its original Z when a fade to zero ends.
 */
using UnityEngine;

[AddComponentMenu("Mage/Effects/Transparent")]
public class MgTransparentEffect : MonoBehaviour {
    float _duration;
    float _delta;
    
    float _startAlpha;
    float _alpha;
    float _endAlpha = 1f;

    float _origZ;

    public bool autoZ;
    public GameObject targetEffect;
    public GameObject targetInvertedEffect;

    public float speed = 1f;
    public bool isApply = true;

    private bool _noEffect = true;
    private string _eventType = "AE_TransparentEffect";

    /// <summary>
    /// Sets alpha only on renderers whose material has a "_Color" property. GetComponentsInChildren
    /// also returns the target's own renderer, so that renderer is set twice with the same value.
    /// </summary>
    void _SetTransparent(float alpha, GameObject target) {
        Renderer r = target.GetComponent<Renderer>();
        Renderer[] rs = target.GetComponentsInChildren<Renderer>();
        if (r != null && r.material != null && r.material.HasProperty("_Color"))
        {
            Color col = r.material.color;
            col.a = alpha;
            r.material.color = col;
        }

        if (rs != null)
        {
            foreach (Renderer item in rs)
            {
                if (item.material != null && item.material.HasProperty("_Color"))
                {
                    Color col = item.material.color;
                    col.a = alpha;
                    item.material.color = col;
                }
            }
        }
    }

    void SetTransparent(float alpha) {

        // Change color of the item
        if (targetEffect == null)
        {
            return;
        }

        _SetTransparent(alpha, targetEffect);

        if (targetInvertedEffect) {
            // The second object gets the complementary alpha. For example, 0.25 on the target
            // gives 0.75 on the inverted target.
            _SetTransparent(1 - alpha, targetInvertedEffect);
        }
    }

    public void OnTransparent(
        float alphaEnd,
        int frameCount
        )
    {
        // Requests are ignored while a fade is still running or while isApply is off.
        if (!_noEffect || !isApply)
        {
            return;
        }

        // A frame count of zero or less applies the end alpha at once, with no animation.
        if (frameCount <= 0)
        {
            SetTransparent(alphaEnd);

            if (autoZ && Mathf.Approximately(alphaEnd, 0.0f))
            {
                Vector3 pos = targetEffect.transform.position;
                pos.z = _origZ;
                targetEffect.transform.position = pos;
            }

            return;
        }

        if (autoZ)
        {
            Vector3 pos = targetEffect.transform.position;
            pos.z = Camera.main.transform.position.z + 0.5f;
            targetEffect.transform.position = pos;
        }

        _noEffect = false;
        // Converts the frame count to seconds at 60 frames per second, scaled by speed. For
        // example, 30 frames at speed 1 gives 0.5 s, so _delta becomes 2 alpha per second.
        _duration = (float)frameCount / (speed * 60.0f);
        _endAlpha = alphaEnd;

        // The start alpha is always the complement of the end alpha: a fade to 0 starts at 1, and
        // a fade to 0.3 starts at 0.7. A fade to 0.5 has equal start and end, so Update finishes
        // it on the first frame.
        _startAlpha = 1.0f - _endAlpha;
        _alpha = _startAlpha;

        _delta = 1f / _duration;

        // Opposite direction?
        if (_startAlpha > _endAlpha)
        {
            // When fading toward a lower alpha, the step becomes negative.
            _delta *= -1;
        }

    }

    public void OnTransparent(
        AnimationEvent ae
        )
    {
        // Animation events aimed at other objects share the same Messenger event type, so the name
        // is matched first. The float parameter is the end alpha and the int parameter is the
        // frame count.
        if (name != ae.stringParameter)
        {
            return;
        }

        OnTransparent(
            ae.floatParameter,
            ae.intParameter
            );
    }

    /// <summary>
    /// The original Z is recorded here, before any autoZ move. That is why the Z restore can return
    /// the target to where it started. With no targetEffect assigned, this object becomes the
    /// target.
    /// </summary>
    void Awake() {
        _noEffect = true;
        if (targetEffect == null)
        {
            targetEffect = gameObject;
        }

        _origZ = targetEffect.transform.position.z;
        // Create listener
        Messenger.AddListener<AnimationEvent>(_eventType, OnTransparent);
    }

    void Update() {
        if (_noEffect)
        {
            return;
        }

        // Check end case
        if (!(_delta < 0 && _endAlpha - _alpha >= 0 ||
            _delta >= 0 && _endAlpha - _alpha <= 0))
        {
            // The alpha is not yet past the end in the direction of travel. Apply the current
            // alpha, then advance it by delta times the frame time. The last step may overshoot;
            // the next frame catches that and applies _endAlpha exactly.
            SetTransparent(_alpha);

            _alpha += _delta * Time.deltaTime;

            return;
        }

        SetTransparent(_endAlpha);

        _noEffect = true;

        // The Z position is restored only when the fade ends fully transparent. After a fade to
        // any other alpha, the object stays at the camera-relative Z.
        if (autoZ && Mathf.Approximately(_endAlpha, 0.0f))
        {
            Vector3 pos = targetEffect.transform.position;
            pos.z = _origZ;
            targetEffect.transform.position = pos;
        }

    }

    private void OnDestroy()
    {
        // Destroy listener
        if(Messenger.eventTable.ContainsKey(_eventType))
            Messenger.RemoveListener<AnimationEvent>(_eventType, OnTransparent);
    }
}

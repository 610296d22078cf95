/*
 * Serializable touch-effect settings with two per-frame helpers. Given a normalized time t, each
 * helper adjusts a scale or rotation and returns false once t reaches 1.
 */
using UnityEngine;

[System.Serializable]
public class TouchEffectParameters
{
    public TouchEffectParameters() { }

    public float duration = 0.3f;
    public int cycles = 1;
    public float powerDecay = 1.0f;
    public float amplitude = 0.05f;
    public Vector3 extraScale = Vector3.one;

    public float speed = 1.0f;

    public Vector3 selectedScale = new Vector3(1.01f, 1.01f, 1.0f);
    public Vector3 initialScale = Vector3.zero;

    public bool WobbleReaction(float t, ref Vector3 scale)
    {
        if (t < 1.0f)
        {
            float phi = (0.5f + t * (cycles + 0.5f)) * Mathf.PI;
            float d = Mathf.Pow(t, powerDecay);
            // The swing fades as t rises. At t = 0: d = 0 and phi = pi/2, so s equals amplitude;
            // with 0.05, x is scaled by 1.05 and y by 0.95.
            float s = amplitude * (1.0f - d) * Mathf.Sin(phi);
            scale.x *= (1.0f + s);
            scale.y *= (1.0f - s);
            return true;
        }
        return false;
    }

    public bool SwirlReaction(float t, ref Vector3 eulerAngles)
    {
        if (t < 1.0f)
        {
            float d = Mathf.Pow(t, powerDecay);
            // Each frame adds speed times the fading factor times the smoothed frame time, so the
            // swirl slows to a stop at t = 1.
            float s = speed * (1.0f - d) * Time.smoothDeltaTime;
            eulerAngles.z += s;
            return true;
        }
        return false;
    }
}

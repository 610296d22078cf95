/*
 * Coroutines that fade an AudioSource out to silence and back in. They share one static remembered
 * volume: the first FadeOut records the level that later FadeIn calls climb back to. FadeIn ends
 * by re-enabling the radio's BoxCollider2D on DanceUIController.
 */
using System.Collections;
using UnityEngine;
using Collider2D = UnityEngine.Collider2D;
using Component = UnityEngine.Component;
using GameObject = UnityEngine.GameObject;
using Input = UnityEngine.Input;
using RaycastHit2D = UnityEngine.RaycastHit2D;
using SpriteRenderer = UnityEngine.SpriteRenderer;
using Time = UnityEngine.Time;
using Transform = UnityEngine.Transform;
using Vector2 = UnityEngine.Vector2;

public static class AudioFadeOut
{
    static float tmpVolum = -1;

    public static IEnumerator FadeOut(AudioSource audioSource, float FadeTime)
    {
        float startVolume = audioSource.volume;

        if (tmpVolum == -1)
        {
            tmpVolum = startVolume;
        }

        while (audioSource.volume > 0)
        {
            // Each frame removes startVolume*deltaTime/FadeTime, so a volume of 0.8 faded over 2 s
            // with 0.02 s frames drops 0.008 per frame and reaches zero after about 100 frames.
            audioSource.volume -= startVolume * Time.deltaTime / FadeTime;
 
            yield return null;
        }

        audioSource.Stop();
        // The level is restored after Stop so the source is not silent on its next Play.
        audioSource.volume = startVolume;
    }

    public static IEnumerator FadeIn(AudioSource audioSource, float FadeTime)
    {
        audioSource.volume = 0F;
        audioSource.Play();
        float tmp = tmpVolum;
        while (audioSource.volume < tmpVolum)
        {
            audioSource.volume += +0.1f * Time.deltaTime / FadeTime;

            yield return null;
        }

        audioSource.volume = tmpVolum;
        DanceUIController.Instance.radio.GetComponent<BoxCollider2D>().enabled = true;
    }
}

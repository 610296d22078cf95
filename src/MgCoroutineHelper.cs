/*
 * Builds coroutines that run a callback after scaled seconds, after a number of frames, or at the
 * end of the current frame. They do nothing until passed to StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class MgCoroutineHelper
{
    public static IEnumerator WaitThenCallback(float time, System.Action callback)
    {
        yield return new WaitForSeconds(time);
        if (callback != null)
            callback();
    }

    public static IEnumerator WaitThenCallback(int frame, System.Action callback)
    {
        // With a frame count of zero or less, the callback runs during StartCoroutine itself.
        for (int i = 0; i < frame; ++i)
            yield return null;

        if (callback != null)
            callback();
    }

    public static IEnumerator WaitEndOfFrameThenCallback(System.Action callback)
    {
        yield return new WaitForEndOfFrame();

        if (callback != null)
            callback();
    }
}

/*
 * Five recognizer states, from Possible (0, the default) to Recognized (4).
 */
#region namespaces

using UnityEngine;

#endregion

public enum TKGestureRecognizerState
{
    Possible,
    Began,
    FailedOrEnded,
    RecognizedAndStillRecognizing,
    Recognized
}

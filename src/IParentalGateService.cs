/*
 * Contract for opening and closing a parental gate view; each CreateUIView overload takes a
 * success callback plus an optional reject callback, position and scale, and returns a bool.
 */
using System;
using UnityEngine;

public interface IParentalGateService
{
    bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess);
    bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess, Vector3 positionUIView);
    bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess, Vector3 positionUIView,
        Vector3 localScaleUIView);
    bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess, Action<MonoBehaviour> parentalGateReject);

    bool CreateUIView(Action<MonoBehaviour> parentalGateSuccess,
        Action<MonoBehaviour> parentalGateReject, Vector3 positionUIView,
        Vector3 localScaleUIView);
    /// <summary>
    /// The parent and the reject callback both default to null, so a success callback alone is
    /// enough.
    /// </summary>
    bool CreateUIView2(Action<MonoBehaviour> parentalGateSuccess,
        GameObject parentUIView = null,
        Action<MonoBehaviour> parentalGateReject = null);
    bool CloseUIView();
}

using System;
using UnityEngine;

// The parental gate view's base: tells the gate service whether the adult passed or gave up.
public class BaseParentalGateController : MonoBehaviour
{
    public event Action<MonoBehaviour> parentalGateSuccessEvent;

    public event Action<MonoBehaviour> parentalGateRejectEvent;

    public void PassParentalGate()
    {
        if (parentalGateSuccessEvent != null)
        {
            parentalGateSuccessEvent(this);
        }
    }

    public void RejectParentalGate()
    {
        if (parentalGateRejectEvent != null)
        {
            parentalGateRejectEvent(this);
        }
    }
}

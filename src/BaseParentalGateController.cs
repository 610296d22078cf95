// The base of a parental gate view: the subclass decides (DoAction); the caller's success or reject handlers run once,
// "mg_pgSuccess"/"mg_pgReject" is sent and the gate view goes. It declares no Awake/OnDestroy: subclasses have their own.
using System;
using UnityEngine;
using ZalteRex.EventTypes;

public class BaseParentalGateController : MonoBehaviour
{
    public event Action<MonoBehaviour> parentalGateSuccessEvent;
    public event Action<MonoBehaviour> parentalGateRejectEvent;

    protected bool _isDestroying;

    public void RejectParentalGate()
    {
        DoAction(false);
    }

    protected void DoAction(bool success)
    {
        if (_isDestroying)
        {
            return;
        }
        _isDestroying = true;
        var handler = success ? parentalGateSuccessEvent : parentalGateRejectEvent;
        if (handler != null)
        {
            handler(this);
        }
        Messenger.Broadcast(success ? AMEvents.pgSuccess : AMEvents.pgReject);
        Destroy(gameObject);
    }
}

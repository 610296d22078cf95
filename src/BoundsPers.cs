/*
 * Sets a forward flag and counts calls whenever CatchPlateEvent runs.
 */
using UnityEngine;

public class BoundsPers : MonoBehaviour {

bool _canBoundForward;
bool _canBoundBack;
int frstOrScndCall;

public void CatchPlateEvent()
{
_canBoundForward = true;
frstOrScndCall = frstOrScndCall + 1;
}

void Update () {

}
}

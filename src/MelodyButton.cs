/*
 * A ButtonWidget whose touch plays the dot's Dot_out animation. After that clip's length, it moves
 * the dot to the next of three x positions and plays Dot_in.
 */
using Beldero.Utils;
using FullInspector;
using System;
using UnityEngine;

public class MelodyButton : ButtonWidget {

    [InspectorCategory("Action")]
    public GameObject dot;

    int _numPos = 0;

    float[] _positionsDot = new float[3] { -60, 0, 56 };

    private void MoveDot() 
    {
        // Cycles the index 0, 1, 2, 0, matching the three entries of _positionsDot.
        if (_numPos >= 0 && _numPos <= 1)
        {
            _numPos++;
        }
        else 
        {
            _numPos = 0;
        }

        // Only x changes; y and z keep their current local values.
        dot.transform.localPosition = new UnityEngine.Vector3(_positionsDot[_numPos], dot.transform.localPosition.y, dot.transform.localPosition.z);
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void DoTouch()
    {
        base.DoTouch();

        AnimBasic anim_dot_in_out = Anim.PlayWithSound(dot, "Dot_out", 1, false);

        StartCoroutine(MgCoroutineHelper.WaitThenCallback(anim_dot_in_out.length, () => { MoveDot(); Anim.PlayWithSound(dot, "Dot_in", 1, false); }));
    }

    protected override bool DoBreakTouch()
    {
        return base.DoBreakTouch();
    }
}

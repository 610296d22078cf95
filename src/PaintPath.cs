using System;
using System.Collections.Generic;
using UnityEngine;

// A path the hint hand traces over a drawable: points normalised 0..1 in its DrawingZoneFullRect.
[Serializable]
public class PaintPath
{
    public bool looped;
    public List<Vector2> Points = new List<Vector2>();
}

using System;

using UnityEngine;

using ArabicSupport;

// Scenario script component
// holds 'root_entry', the topmost scenario entry node

public class Scenario : MonoBehaviour {
    [NonSerialized]
    public ScenarioEntry root_entry;

    public bool compact_view;
    public bool advanced_view;
    public bool multiline;
}

using UnityEngine;

namespace FullInspector {
    /// <summary>
    /// Request that the given label is used when possible for whatever
    /// this action is being applied on.
    /// </summary>
    public interface tkContextLabelRequest {
        GUIContent Label { get; set; }
    }
}

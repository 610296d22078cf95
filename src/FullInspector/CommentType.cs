using FullInspector.Internal;
using UnityEngine;

namespace FullInspector {
    /// <summary>
    /// Determines how comments are drawn over a given item.
    /// </summary>
    public enum CommentType {
        None,
        Info,
        Warning,
        Error
    }
}

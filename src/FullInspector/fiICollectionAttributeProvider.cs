using System.Collections.Generic;

namespace FullInspector {
    /// <summary>
    /// Allows a class to provide custom annotations for a member.
    /// </summary>
    /// <remarks>
    /// Used when clearing the cached annotations a collection might
    /// be drawing.
    /// </remarks>
    public interface fiICollectionAttributeProvider {
        IEnumerable<object> GetAttributes();
    }
}

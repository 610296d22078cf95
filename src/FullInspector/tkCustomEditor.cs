using UnityEngine;

namespace FullInspector {
    /// <summary>
    /// An action that can return a typed editor rather than wrapping it's editor in
    /// <see cref="tkCustomEditorElement"/> instances.
    /// </summary>
    public interface tkCustomEditor {
        tkControlEditor GetEditor();
    }
}

using System;

namespace FullInspector {
    //
    // Summary:
    //     Show a button in the inspector that executes the annotated method.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class InspectorButtonAttribute : Attribute {
        public InspectorButtonAttribute() {
        }
    }
}

using System;
using FullInspector.Internal;

namespace FullInspector {
    /// <summary>
    /// Persistent metadata gets reset whenever play mode is entered or exited.
    /// </summary>
    public interface fiIPersistentMetadataProvider {
        void RestoreData(fiUnityObjectReference target);
        void Reset(fiUnityObjectReference target);

        Type MetadataType { get; }
    }
}

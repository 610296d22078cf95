namespace FullInspector.Internal {
    /// <summary>
    /// Each graph metadata item corresponds with one graph metadata storage. The
    /// graph metadata storage will be restored by Unity, and then inject the data
    /// back into the storages.
    /// </summary>
    public interface fiIGraphMetadataStorage {
        void RestoreData(fiUnityObjectReference target);
    }
}

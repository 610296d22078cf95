namespace FullInspector {
    /// <summary>
    /// Determines if metadata should be saved or not.
    /// </summary>
    public interface IGraphMetadataItemPersistent {
        bool ShouldSerialize();
    }
}

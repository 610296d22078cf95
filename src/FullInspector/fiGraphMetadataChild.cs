namespace FullInspector {
    /// <summary>
    /// Wrap the child metadata into a struct, since it allows settings
    /// null which is recognized by fsIsInspectedType as not being an
    /// inspected type.
    /// </summary>
    public struct fiGraphMetadataChild {
        public fiGraphMetadata Metadata;
    }
}

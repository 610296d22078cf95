namespace FullInspector {
    /// <summary>
    /// Sorts a list of annotations by it's order.
    /// </summary>
    public interface IInspectorAttributeOrder {
        /// <summary>
        /// This attribute's order.
        /// </summary>
        double Order { get; }
    }
}

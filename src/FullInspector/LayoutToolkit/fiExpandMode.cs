namespace FullInspector.LayoutToolkit {
    public enum fiExpandMode {
        /// <summary>
        /// Should expand vertically.
        /// </summary>
        Expand,

        /// <summary>
        /// Should be fixed in its location, and not an issue with respect
        /// to the expansion of elements.
        /// </summary>
        Fixed
    }
}

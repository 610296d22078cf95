namespace FullSerializer {
    /// <summary>
    /// Determines how member serialization should be performed.
    /// </summary>
    public enum fsMemberSerialization {
        /// <summary>
        /// Opt into serializing only fields and properties with the fsProperty annotation.
        /// </summary>
        OptIn,

        /// <summary>
        /// Opt into serializing all fields. To prevent serialization of a given member, add the
        /// fsIgnore attribute to it.
        /// </summary>
        OptOut,

        /// <summary>
        /// Use the default member serialization; if a type is not annotated with attributes such
        /// as fsObjectAttribute, then use the member serialization that the serialization
        /// configuration determines.
        /// </summary>
        Default
    }
}

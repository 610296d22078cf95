namespace FullInspector {
    /// <summary>
    /// This allows an annotation to disable properties or methods from
    /// being inspected and shown in the inspector. This only applies to classes
    /// that the property is a member of.
    /// </summary>
    public interface IInspectedMemberFilter {
        bool IsInterested(InspectedProperty property);
        bool IsInterested(InspectedMethod method);
    }
}

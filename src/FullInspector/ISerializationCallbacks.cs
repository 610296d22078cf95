/*
 * Declares four hooks, a before and an after for serializing and for deserializing.
 */
namespace FullInspector {
    public interface ISerializationCallbacks {
        void OnBeforeSerialize();
        void OnAfterSerialize();

        void OnBeforeDeserialize();
        void OnAfterDeserialize();
    }
}

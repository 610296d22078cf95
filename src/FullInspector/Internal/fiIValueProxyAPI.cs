/*
 * Pairs a read-write object Value with SaveState and LoadState calls.
 */
namespace FullInspector.Internal {
    public interface fiIValueProxyAPI {
        object Value { get; set; }
        void SaveState();
        void LoadState();
    }
}

/*
 * A single parameterless Process call that returns nothing, defined by implementers.
 */
namespace FullInspector {

    public interface fiSettingsProcessor {
        void Process();
    }
}

using System;

namespace FullSerializer {
    /// <summary>
    /// Converters that implement this interface have support for the AOT compilation
    /// system that provides support for serializing and deserializing to JSON on the
    /// iPhone and other AOT-platforms.
    /// </summary>
    public interface fsIAotConverter {
        Type ModelType { get; }
        fsAotVersionInfo VersionInfo { get; }
    }
}

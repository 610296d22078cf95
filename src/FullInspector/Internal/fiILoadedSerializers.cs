using System;

namespace FullInspector.Internal {
    /// <summary>
    /// Metadata for loaded serializers. This way, we can figure out the location
    /// of the serializers dlls that have been loaded.
    /// </summary>
    public interface fiILoadedSerializers {
        /// <summary>
        /// The default serializer provider, as a <see cref="Type"/> object
        /// that has not been instantiated.
        /// </summary>
        Type DefaultSerializerProvider { get; }

        /// <summary>
        /// All of the loaded serializers, as <see cref="Type"/> objects that
        /// have not been instantiated.
        /// </summary>
        Type[] AllLoadedSerializerProviders { get; }
    }
}

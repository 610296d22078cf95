using System;

namespace FullInspector {
    /// <summary>
    /// Stores the metadata about the fullSerializer serializer. There is one
    /// instance that exists for every <see cref="fsBaseConverter"/> type.
    /// </summary>
    public interface fiISerializerMetadata {
        Guid SerializerGuid { get; }

        Type SerializerType { get; }

        Type[] SerializationOptInAnnotationTypes { get; }

        Type[] SerializationOptOutAnnotationTypes { get; }
    }
}

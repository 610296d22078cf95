using UnityEngine;

namespace FullInspector {
    /// <summary>
    /// Operator that is used when drag/dropping an object into a fi editor.
    /// </summary>
    public interface ISerializationOperator {
        /// <summary>
        /// Retrieve the given storage object.
        /// </summary>
        UnityEngine.Object RetrieveObjectReference(int storageId);

        /// <summary>
        /// Store a reference to the given object during reference serialization. This
        /// returns an integer which can be used to retrieve the value in a separate serialization process.
        ///
        /// There is no guarantee on the size of that integer.
        /// </summary>
        /// <param name="obj">The object to store.</param>
        /// <returns>An integer reference to the given object, which can be used in subsequent serialization and deserialization.</returns>
        int StoreObjectReference(Object obj);
    }
}

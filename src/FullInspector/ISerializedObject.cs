/*
 * Exposes persisted state as separate key and value string lists plus Unity object references,
 * alongside save, restore and an IsRestored flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FullInspector {
    public interface ISerializedObject {
        void RestoreState();
        void SaveState();

        bool IsRestored { get; set; }
        string SharedStateGuid { get; }

        List<Object> SerializedObjectReferences { get; set; }
        List<string> SerializedStateKeys { get; set; }
        List<string> SerializedStateValues { get; set; }
    }
}

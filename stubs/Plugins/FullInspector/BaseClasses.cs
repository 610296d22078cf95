// Replacement for Full Inspector's BaseBehavior<TSerializer>, BaseScriptableObject<TSerializer> and BaseObject: objects whose
// members Unity cannot serialize (dictionaries, properties, interfaces...) keep them in a serialized state text.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FullInspector
{
    // A settings asset loads from JSON such as {"m_Script": "PrjSettings", "_serializedState": {"_brand": "MAGE", ...}}:
    // Unity fills _serializedState (an object there becomes its JSON text), then OnAfterDeserialize restores the members.
    public abstract class BaseScriptableObject<TSerializer> : ScriptableObject, ISerializationCallbackReceiver where TSerializer : BaseSerializer, new()
    {
        static readonly TSerializer serializer = new TSerializer();

        [SerializeField]
        string _serializedState;

        [SerializeField]
        List<UnityEngine.Object> _objectReferences;

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            SerializedState.Save(this, serializer, ref _serializedState, ref _objectReferences);
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            SerializedState.Restore(this, serializer, _serializedState, _objectReferences);
        }
    }

    // Instantiate saves the state of the original and restores it into the copy before Awake runs.
    public abstract class BaseBehavior<TSerializer> : MonoBehaviour, ISerializationCallbackReceiver where TSerializer : BaseSerializer, new()
    {
        static readonly TSerializer serializer = new TSerializer();

        [SerializeField]
        string _serializedState;

        [SerializeField]
        List<UnityEngine.Object> _objectReferences;

        [NonSerialized]
        bool _restored;

        // Restores a state Unity has not handed over yet (a component whose state was set without deserialization).
        protected virtual void Awake()
        {
            if (!_restored)
            {
                RestoreState();
            }
        }

        void RestoreState()
        {
            _restored = true;
            SerializedState.Restore(this, serializer, _serializedState, _objectReferences);
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            SerializedState.Save(this, serializer, ref _serializedState, ref _objectReferences);
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            RestoreState();
        }
    }

    // A plain class with the same state, for use inside Unity-serialized fields.
    [Serializable]
    public abstract class BaseObject : ISerializationCallbackReceiver
    {
        static readonly FullSerializerSerializer serializer = new FullSerializerSerializer();

        [SerializeField]
        string _serializedState;

        [SerializeField]
        List<UnityEngine.Object> _objectReferences;

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            SerializedState.Save(this, serializer, ref _serializedState, ref _objectReferences);
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            SerializedState.Restore(this, serializer, _serializedState, _objectReferences);
        }
    }
}

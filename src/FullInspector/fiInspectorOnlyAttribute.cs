using System;
using UnityEngine;

namespace FullInspector {
    /// <summary>
    /// Normally, MonoBehaviours serialized with FullSerializer will still be serialized by the Unity
    /// serializer as well. That is, when FullInspector is on your scene, it will be serialized by Unity at
    /// the same time FullSerializer and it will fire all of the respective callback methods.
    /// 
    /// This causes a performance penalty as you essentially have two serializers running at the same time.
    /// 
    /// An easy way to fix this is to place the [InspectorOnly] attribute on your MonoBehaviour class. This
    /// will tell FullInspector *not* to serialize the entire thing and so only FullSerializer will be used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class fiInspectorOnlyAttribute : PropertyAttribute { }
}

// Part of the Unity engine stand-in: UnityEngine.Profiling, .SocialPlatforms and .Serialization, which the project names in `using` lines but uses nothing of.
namespace UnityEngine.Profiling
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Serialization
{
    internal static class NamespaceMarker
    {
    }
}

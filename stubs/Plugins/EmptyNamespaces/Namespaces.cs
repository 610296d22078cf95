// Replacement for the namespaces of SmartLocalization, ArabicSupport, MoonTools and Tuner: src only names them in `using` lines.
namespace SmartLocalization
{
    internal static class NamespaceAnchor
    {
    }
}

namespace ArabicSupport
{
    internal static class NamespaceAnchor
    {
    }
}

namespace MoonTools
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Tuner
{
    internal static class NamespaceAnchor
    {
    }
}

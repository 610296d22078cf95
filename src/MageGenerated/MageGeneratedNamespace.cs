// Declares namespace MageGenerated, which files name in using lines but take no type from.
namespace MageGenerated
{
    internal static class MageGeneratedNamespace
    {
    }
}

// Declares namespace mage, which files name in using lines but take no type from.
namespace mage
{
    internal static class MageNamespace
    {
    }
}

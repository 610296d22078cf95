// Declares namespace MgCommonUtilsDefs, which files name in using lines but take no type from.
namespace MgCommonUtilsDefs
{
    internal static class MgCommonUtilsDefsNamespace
    {
    }
}

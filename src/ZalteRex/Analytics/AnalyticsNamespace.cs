// Declares namespace ZalteRex.Analytics, which files name in using lines but take no type from.
namespace ZalteRex.Analytics
{
    internal static class AnalyticsNamespace
    {
    }
}

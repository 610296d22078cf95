// Replacement for the RESTClient library's RestClient, INestedResults<T> and JsonHelper (the rest of RESTClient is in src/RESTClient).
using System;

namespace RESTClient
{
    // A service's base address (a storage client derives from it).
    public class RestClient
    {
        public string Url { get; private set; }

        public RestClient(string url, bool forceHttps = false)
        {
            Url = forceHttps && url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ? "https://" + url.Substring(7) : url;
        }
    }

    // A reply that nests its array in a field, with its count in another.
    public interface INestedResults<T>
    {
        string GetArrayField();

        string GetCountField();

        void SetArray(T[] array);

        void SetCount(uint count);
    }

    public static class JsonHelper
    {
        // A top-level JSON array read with JsonUtility, which only reads objects: it is wrapped as {"array": [...]}.
        public static T[] FromJsonArray<T>(string json)
        {
            return UnityEngine.JsonUtility.FromJson<Wrapper<T>>("{\"array\":" + json + "}").array;
        }
    }
}

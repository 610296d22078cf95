/*
 * Serializable container pairing a results array with a count. GetArrayField and GetCountField
 * return the names of those two fields so callers can find them by name. The returned strings must
 * be kept equal to the field names if either field is renamed.
 */
namespace RESTClient
{
    using System;

    [Serializable]
    public sealed class NestedResults<T> : INestedResults<T>
    {
        public uint count;
        public T[] results;

        public NestedResults()
        {
        }

        public void SetArray(T[] array)
        {
            this.results = array;
        }

        public void SetCount(uint count)
        {
            this.count = count;
        }

        public string GetArrayField()
        {
            return "results";
        }

        public string GetCountField()
        {
            return "count";
        }
    }
}

/*
 * Serializable generic holder whose single field, array, carries a typed array inside an object.
 */
namespace RESTClient
{
    using System;

    [Serializable]
    internal class Wrapper<T>
    {
        public T[] array;

        public Wrapper()
        {
        }
    }
}

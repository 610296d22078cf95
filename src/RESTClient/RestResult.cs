/*
 * Two result types built on Response from an HTTP status code; the generic one also carries a
 * typed object or an array of them.
 */
namespace RESTClient
{
    using System.Net;

    internal sealed class RestResult : Response
    {
        public RestResult(HttpStatusCode statusCode) : base(statusCode)
        {
        }
    }

    internal sealed class RestResult<T> : Response
    {
        public RestResult(HttpStatusCode statusCode) : base(statusCode)
        {
        }

        public T AnObject { get; set; }

        public T[] AnArrayOfObjects { get; set; }
    }
}

using System.Net;

namespace RESTClient
{
    /// <summary>
    /// Interface used to retreive parameters specific to the returned content.
    /// </summary>
    /// <typeparam name="T">Used to set the return type</typeparam>
    public interface IRestResponse<T>
    {
        /// <summary>
        /// Returns boolean indicating if the request failed.
        /// This takes the place of all error checking regarding both http and www exceptions/errors.
        /// </summary>
        bool IsError { get; }
        /// <summary>
        /// Returns the error in the case that IsError
        /// </summary>
        string ErrorMessage { get; }
        /// <summary>
        /// Returns the url submitted in the REST call.
        /// </summary>
        string Url { get; }
        /// <summary>
        /// Returns the HTTP StatusCode code returned on the Response.
        /// </summary>
        HttpStatusCode StatusCode { get; }
        /// <summary>
        /// Returns the raw content string received in the Response. (This is the serialized JSON data).
        /// </summary>
        string Content { get; }
        /// <summary>
        /// Returns the parsed T class object.
        /// </summary>
        T Data { get; }
    }
}

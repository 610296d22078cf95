/*
 * Pairs the HTTP outcome held by the Response base with a typed Data payload for IRestResponse
 * consumers.
 */
using System.Net;

namespace RESTClient
{
	/// <summary>
	/// HTTP web response class with deserialized data.
	/// </summary>
	/// <typeparam name="T">Desired data type.</typeparam>
	public sealed class RestResponse<T> : Response, IRestResponse<T>
	{
		public RestResponse( HttpStatusCode statusCode, string url, string text, T data ) :
			base( statusCode, url, text )
		{
			this.Data = data;
		}

		/// <summary>
		/// Without a data argument, as also in the error form below, Data stays at default(T),
		/// which is null for reference types such as AssetBundle.
		/// </summary>
		public RestResponse( HttpStatusCode statusCode, string url, string text ) :
			base( statusCode, url, text )
		{
		}

		public RestResponse( string error, HttpStatusCode statusCode, string url, string text ) :
			base( error, statusCode, url, text )
		{
		}

		public T Data { get; set; }
	}
}

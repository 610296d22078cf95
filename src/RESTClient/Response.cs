/*
 * Carries a web service reply: status code, URL, body text, and an error flag with its message.
 * RestResponse is the concrete type and forwards to either the success or the error constructor.
 */
using System.Net;

namespace RESTClient
{
	public sealed class RestResponse : Response
	{
		public RestResponse(HttpStatusCode statusCode, string url, string text)
			: base(statusCode, url, text)
		{
		}

		public RestResponse(string error, HttpStatusCode statusCode, string url, string text)
			: base(error, statusCode, url, text)
		{
		}
	}

	public abstract class Response
	{
		public bool IsError
		{
			get;
			set;
		}

		public string ErrorMessage
		{
			get;
			set;
		}

		public string Url
		{
			get;
			set;
		}

		public HttpStatusCode StatusCode
		{
			get;
			set;
		}

		public string Content
		{
			get;
			set;
		}

		/// <summary>
		/// Sets only the status and derives IsError from it: 404 gives true and 204 gives false.
		/// Url and Content stay null.
		/// </summary>
		protected Response(HttpStatusCode statusCode)
		{
			StatusCode = statusCode;
			IsError = ((int)statusCode < 200 || (int)statusCode >= 300);
		}

		/// <summary>
		/// IsError is false whatever the status, even 500.
		/// </summary>
		protected Response(HttpStatusCode statusCode, string url, string text)
		{
			IsError = false;
			Url = url;
			ErrorMessage = null;
			StatusCode = statusCode;
			Content = text;
		}

		protected Response(string error, HttpStatusCode statusCode, string url, string text)
		{
			IsError = true;
			Url = url;
			ErrorMessage = error;
			StatusCode = statusCode;
			Content = text;
		}
	}
}

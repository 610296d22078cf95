/*
 * Maps a storage service XML error reply, rooted at Error, to its code, message and authentication
 * detail.
 */
using System;
using System.Xml.Serialization;

namespace Azure.StorageServices
{
	[Serializable]
	[XmlRoot("Error")]
	public class ErrorResult
	{
		public string Code;
		public string Message;
		public string AuthenticationErrorDetail;
	}
}

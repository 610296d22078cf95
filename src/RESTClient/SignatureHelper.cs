/*
 * Signs a string with HMAC-SHA256 over its UTF-8 bytes using the given key, and returns the
 * 32-byte digest as Base64 text.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace RESTClient
{
	public static class SignatureHelper
	{
		public static string Sign(byte[] key, string stringToSign)
		{
			HMACSHA256 hmac = new HMACSHA256();
			hmac.Key = key;
			byte[] data = hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign));
			return Convert.ToBase64String(data);
		}
	}
}

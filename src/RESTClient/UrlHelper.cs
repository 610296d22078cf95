/*
 * Builds request addresses by joining a base address, path segments and an optional query string
 * into one string. The dictionary overload turns key/value pairs into a query string and passes it
 * on to the string overload, which does the joining.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.Networking;
using UnityEngine;

namespace RESTClient
{
	public static class UrlHelper
	{
		public static string BuildQuery(string baseUrl, 
										System.Collections.Generic.Dictionary<string, string> queryParams = null, 
										params string[] paths)
		{
			System.Text.StringBuilder queryBuilder = new StringBuilder();

            // A null dictionary gives an empty query string, and the call still goes through the
            // same joining overload.
            if (null == queryParams)
            {
                return BuildQuery(baseUrl, string.Empty, paths);
            }

			foreach(System.Collections.Generic.KeyValuePair<string, string> param in queryParams)
			{
				// The first pair opens the query with '?' and each later pair is joined with '&',
				// so {a:1, b:2} gives "?a=1&b=2".
				if(queryBuilder.Length == 0)
				{
					queryBuilder.Append ("?");
				}
				else
				{
					queryBuilder.Append ("&");
				}
				queryBuilder.Append (param.Key + "=" + Uri.EscapeDataString(param.Value ?? string.Empty));
			}
			return BuildQuery(baseUrl, queryBuilder.ToString(), paths);
		}

		public static string BuildQuery(string baseUrl, string queryString, params string[] paths)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append (baseUrl);
			// A slash is added only when the base lacks one, so "h/v1" and "h/v1/" both become
			// "h/v1/".
			if(!baseUrl.EndsWith("/"))
			{
				builder.Append ("/");
			}
			foreach(string path in paths)
			{
				if(!builder.ToString().EndsWith("/"))
				{
					builder.Append ("/");
				}
				builder.Append (path);
			}
			builder.Append (queryString);
			
			return builder.ToString();
		}
	}
}

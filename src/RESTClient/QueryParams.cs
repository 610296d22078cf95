namespace RESTClient
{
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// Collects key/value pairs and renders them as a URL query string.
    /// </summary>
    public class QueryParams
    {
        private Dictionary<string, string> parameters;

        public QueryParams()
        {
            this.parameters = new Dictionary<string, string>();
        }

        public void AddParam(string key, string value)
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so each key may be added
            // once.
            this.parameters.Add(key, value);
        }

        public override string ToString()
        {
            // With no parameters no "?" is produced, so the result can be appended to any URL
            // unconditionally.
            if (this.parameters.Count == 0)
            {
                return string.Empty;
            }
            StringBuilder output = new StringBuilder("?");
            foreach (KeyValuePair<string, string> parameter in this.parameters)
            {
                string key = WWW.EscapeURL(parameter.Key);
                string value = WWW.EscapeURL(parameter.Value);
                output.Append(key + "=" + value + "&");
            }
            // Drops the trailing "&"; for example, page=2 and q=cats give "?page=2&q=cats".
            output.Remove(output.Length - 1, 1);
            return output.ToString();
        }
    }
}

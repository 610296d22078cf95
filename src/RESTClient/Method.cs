namespace RESTClient
{
    /// <summary>
    /// This enumerator sets the HTTP method you wish to use.
    /// The enumerated values: GET, PUT, DELETE, POST, PATCH.
    /// </summary>
    public enum Method
    {
        /// <summary>
        /// Request a representation of the specified resource.
        /// </summary>
        GET,
        /// <summary>
        /// Create a resource or submit a request.
        /// </summary>
        POST,
        /// <summary>
        /// Partial update of a resource.
        /// </summary>
        PATCH,
        /// <summary>
        /// Delete the specific resource.
        /// </summary>
        DELETE,
        /// <summary>
        /// Create or replace a resource.
        /// </summary>
        PUT
    }
}

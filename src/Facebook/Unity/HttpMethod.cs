namespace Facebook.Unity
{
    /// <summary>
    /// Useful for creating a custom request with FB.API.
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// GET is 0, so it is the default method.
        /// </summary>
        GET,
        POST,
        DELETE
    }
}

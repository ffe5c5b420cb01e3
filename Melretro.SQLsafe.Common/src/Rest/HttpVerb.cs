namespace Melretro.SQLsafe.Common.Rest
{
    //===================================================================
    // Enum: HttpVerb
    /// <summary>
    /// HTTP methods used for REST requests.
    /// </summary>
    public enum HttpVerb
    {
        /// <summary>
        /// HTTP GET
        /// </summary>
        GET,
        /// <summary>
        /// HTTP POST
        /// </summary>
        POST,
        /// <summary>
        /// HTTP PUT
        /// </summary>
        PUT,
        /// <summary>
        /// HTTP DELETE
        /// </summary>
        DELETE,
    }
}

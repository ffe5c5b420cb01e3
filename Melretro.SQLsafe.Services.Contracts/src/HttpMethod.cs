/*
 * String constants for HTTP verbs, used in the WebInvoke attributes.
 */
namespace Melretro.SQLsafe.Services.Contracts
{
    public class HttpMethod
    {
        public const string Get = "GET";

        public const string Post = "POST";

        public const string Put = "PUT";
    }
}

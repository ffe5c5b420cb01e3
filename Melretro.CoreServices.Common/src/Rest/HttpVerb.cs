/*
 * Lists four HTTP request methods, GET through DELETE, as enum members.
 */
namespace Melretro.CoreServices.Common.Rest
{
    public enum HttpVerb
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}

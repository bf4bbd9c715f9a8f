/*
 * Standard HTTP request methods plus an Unknown member.
 */
namespace SympholightCore.Http.Core
{
    public enum HttpMethod
    {
        Connect,
        Delete,
        Get,
        Head,
        Options,
        Post,
        Put,
        Trace,
        Unknown
    }
}

/*
 * Declares keyed HTTP request handlers that decide per URL whether authentication is required, and
 * an unauthorized-request handler.
 */
namespace SympholightCore.Http.Core
{
    public interface IHttpRequestHandler
    {
        string Key { get; }
        bool RequiresAuthentication(HttpServer server, string url);
        void Handle(HttpContext context);
    }

    internal interface IUnauthorizedRequestHandler
    {
        void HandleUnauthorized(HttpContext context);
    }
}

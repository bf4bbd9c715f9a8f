using System;
using System.Net;
using SympholightCore.Http.Core;

namespace SympholightCore.Http.ActionPadHandler
{
    /// <summary>
    /// Answers the address of the first ActionPad, <c>/ActionPad/</c>, which links and bookmarks
    /// may still name: every request is sent on to the ActionPad page of
    /// <see cref="ActionPad2Handler"/>, with its query (for example <c>index</c>) kept. Nothing in
    /// the program tells what the first ActionPad served, so the forward is all it does.
    /// </summary>
    internal sealed class ActionPadHandler : IHttpRequestHandler
    {
        private const string ActionPad2Page = "/ActionPad2/ActionPad2.html";

        public string Key
        {
            get { return "/ActionPad/"; }
        }

        /// <summary>
        /// Open to every client, like the ActionPad it forwards to.
        /// </summary>
        public bool RequiresAuthentication(HttpServer server, string url)
        {
            return false;
        }

        public void Handle(HttpContext context)
        {
            string target = ActionPad2Page + context.Request.Url.Query;
            context.Response.StatusCode = (int)HttpStatusCode.Redirect;
            context.Response.RedirectLocation = target;
            context.SendAndClose("<a href=\"" + WebUtility.HtmlEncode(target) + "\">ActionPad</a>", "text/html; charset=utf-8");
        }
    }
}

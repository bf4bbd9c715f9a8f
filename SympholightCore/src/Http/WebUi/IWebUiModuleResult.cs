using System;
using System.Net;

namespace SympholightCore.Http.WebUi
{
    /// <summary>
    /// What a <see cref="IWebUiModule"/> hands back for a request.
    /// </summary>
    internal interface IWebUiModuleResult
    {
    }

    /// <summary>
    /// A piece of HTML that is shown inside the page of the web interface.
    /// </summary>
    internal sealed class WebUiInlineResult : IWebUiModuleResult
    {
        /// <summary>
        /// Create a new result.
        /// </summary>
        /// <param name="title">Title of the piece.</param>
        /// <param name="htmlCode">HTML code to show.</param>
        /// <param name="httpResponseCode">Status code to answer with.</param>
        /// <param name="postSendAction">Action run after the page has been sent, or <c>null</c>.</param>
        public WebUiInlineResult(string title, string htmlCode, HttpStatusCode httpResponseCode = HttpStatusCode.OK, Action postSendAction = null)
        {
            Title = title;
            HtmlCode = htmlCode;
            HttpResponseCode = httpResponseCode;
            PostSendAction = postSendAction;
        }

        public string Title { get; }

        public string HtmlCode { get; }

        public HttpStatusCode HttpResponseCode { get; }

        public Action PostSendAction { get; }
    }

    /// <summary>
    /// Tells the web interface that the module has written and closed the response itself.
    /// </summary>
    internal sealed class WebUiAlreadyHandledResult : IWebUiModuleResult
    {
    }
}

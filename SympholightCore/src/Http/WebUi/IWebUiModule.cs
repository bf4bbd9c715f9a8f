/*
 * Declares a web UI module with title and URI that handles a request and returns results, flagging
 * whether it needs shared POST input.
 */
using System.Collections.Specialized;
using SympholightCore.Http.Core;

namespace SympholightCore.Http.WebUi
{
    internal interface IWebUiModule
    {
        string Title { get; }
        string Uri { get; }
        bool RequiresSharedPostInput { get; }
        IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, NameValueCollection postInput);
    }
}

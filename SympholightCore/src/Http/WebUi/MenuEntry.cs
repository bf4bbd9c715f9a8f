using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using SympholightCore.Http.Core;

namespace SympholightCore.Http.WebUi
{
    /// <summary>
    /// One entry of the web interface's menu: a page under <c>/webui/{Uri}</c> that shows the
    /// results of its registered <see cref="IWebUiModule"/>s one below the other.
    /// </summary>
    internal sealed class MenuEntry
    {
        private readonly List<IWebUiModule> _modules;

        /// <summary>
        /// Create a new menu entry.
        /// </summary>
        /// <param name="title">Title shown in the menu.</param>
        /// <param name="uri">Part of the URL after <c>/webui/</c>; empty for the root page.</param>
        /// <param name="requiresAuthentication">Whether the page is only open once a password is set
        /// (without users only the other menus are listed).</param>
        public MenuEntry(string title, string uri, bool requiresAuthentication)
        {
            Title = title;
            Uri = uri ?? string.Empty;
            RequiresAuthentication = requiresAuthentication;
            _modules = new List<IWebUiModule>();
            Modules = _modules.AsReadOnly();
        }

        public string Title { get; }

        public string Uri { get; }

        public bool RequiresAuthentication { get; }

        public ReadOnlyCollection<IWebUiModule> Modules { get; }

        public void RegisterModule(IWebUiModule module)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }
            _modules.Add(module);
        }

        public void UnregisterModule(IWebUiModule module)
        {
            _modules.Remove(module);
        }

        /// <summary>
        /// Lets the modules handle a request for this menu.
        /// </summary>
        /// <param name="context">The request's context.</param>
        /// <param name="relativeUrl">URL after <c>/webui</c>, starting with a slash.</param>
        /// <param name="isAuthorized">Whether the request passed the login.</param>
        /// <param name="hasUsers">Whether the server has users, so that logins are used at all.</param>
        /// <returns>The joined result of the modules, or <c>null</c> if no module handled the URL.</returns>
        public IWebUiModuleResult Handle(HttpContext context, string relativeUrl, bool isAuthorized, bool hasUsers)
        {
            // Once the server has users, every page needs the login.
            if (hasUsers && !isAuthorized)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"" + context.Server.Realm + "\"");
                return AdministrativeWebUi.CreateErrorResult(context, HttpStatusCode.Unauthorized, "A login is required for this page.");
            }
            // Pages that need a login are not open while no password is set.
            if (RequiresAuthentication && !hasUsers)
            {
                return AdministrativeWebUi.CreateErrorResult(context, HttpStatusCode.Forbidden, "You need to set a password to get access to this page.");
            }

            string shortUri = relativeUrl.Length > Uri.Length + 1 ? relativeUrl.Substring(Uri.Length + 1) : "/";
            if (Uri.Length == 0)
            {
                shortUri = relativeUrl;
            }

            NameValueCollection postInput = null;
            foreach (var module in _modules)
            {
                if (module.RequiresSharedPostInput)
                {
                    postInput = ReadPostInput(context);
                    break;
                }
            }

            var html = new StringBuilder();
            var statusCode = HttpStatusCode.OK;
            Action postActions = null;
            bool handled = false;

            foreach (var module in _modules)
            {
                var results = module.Handle(context, this, shortUri, hasUsers, postInput);
                if (results == null)
                {
                    continue;
                }
                foreach (var result in results)
                {
                    if (result is WebUiAlreadyHandledResult)
                    {
                        return result;
                    }
                    var inline = result as WebUiInlineResult;
                    if (inline != null)
                    {
                        handled = true;
                        html.Append(inline.HtmlCode);
                        if (statusCode == HttpStatusCode.OK)
                        {
                            statusCode = inline.HttpResponseCode;
                        }
                        if (inline.PostSendAction != null)
                        {
                            postActions += inline.PostSendAction;
                        }
                    }
                }
            }

            return handled ? new WebUiInlineResult(Title, html.ToString(), statusCode, postActions) : null;
        }

        private static NameValueCollection ReadPostInput(HttpContext context)
        {
            if (context.Request.HttpMethod != HttpMethod.Post)
            {
                return new NameValueCollection();
            }
            string contentType = context.Request.ContentType ?? string.Empty;
            if (!contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                return new NameValueCollection();
            }
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                return HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
        }
    }
}

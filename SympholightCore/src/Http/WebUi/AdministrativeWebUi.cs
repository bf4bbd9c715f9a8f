/*
 * Serves the administrative web interface under "/webui/". The stylesheet is rendered from a
 * template, img/js/docs paths are streamed from embedded resources, and every other path becomes
 * an HTML page whose content comes from the first matching registered menu entry that returns a
 * result. Handle and HandleUnauthorized both go through HandleInternal and differ only in the
 * isAuthorized flag passed to menu entries. RequiresAuthentication exempts static asset prefixes
 * and otherwise asks for login only when the server has users. RegisterMenu and UnregisterMenu
 * keep the full menu list and its no-authentication subset in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;
using Torverex.Base.Utils;
using Torverex.Base.Utils.CustomAttributes;
using Torverex.Contracts.Internal;
using log4net;

namespace SympholightCore.Http.WebUi
{
    internal class AdministrativeWebUi: IHttpRequestHandler, IUnauthorizedRequestHandler
    {
        public const string HandlerKey = "/webui/";

       

        /// <summary>
        /// Combines the assembly version with the release number of the first
        /// ApplicationServiceReleaseVersionNumberAttribute; the assembly must carry that attribute,
        /// or indexing [0] fails while the type is being initialized.
        /// </summary>
        public static readonly string ServerVersion = MiscExtensions.ToVersionString(Assembly.GetExecutingAssembly().GetName().Version,
            ((ApplicationServiceReleaseVersionNumberAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(ApplicationServiceReleaseVersionNumberAttribute), false)[0]).ServiceReleaseNumber);

        /// <summary>
        /// A shared one-element array holding a WebUiAlreadyHandledResult; being static, the same
        /// array instance is handed to every caller.
        /// </summary>
        public static readonly IWebUiModuleResult[] AlreadyHandledResult = new IWebUiModuleResult[] { new WebUiAlreadyHandledResult() };

        private readonly IPlatformFeatures _platformFeatures;
        private const string RootHtmlResource = "SympholightCore.Http.WebUi.Httpdocs";
        private const string CharsetHtml = "text/html; charset=utf-8";
        private const string CharsetCss = "text/css; charset=utf-8";

        /// <summary>
        /// Kept in registration order, which is also the order in which HandleInternal tests
        /// entries against a URL.
        /// </summary>
        private readonly List<MenuEntry> _menus;
        /// <summary>
        /// Holds the entries whose RequiresAuthentication was false at registration; this list is
        /// shown as navigation while the server has no users.
        /// </summary>
        private readonly List<MenuEntry> _menusWithoutAuthentication;

        /// <summary>
        /// Matched as ordinal prefixes, so "/webui/js/app.js" is exempt from login while
        /// "/webui/status" is not.
        /// </summary>
        private static readonly string[] _urlsWithoutAuthentication = { "/webui/style.css", 
                                                                        "/webui/img/", 
                                                                        "/webui/js/", 
                                                                        "/webui/docs/" };

        public AdministrativeWebUi(IPlatformFeatures platformFeatures)
        {
            _platformFeatures = platformFeatures;
            _menus = new List<MenuEntry>();
            _menusWithoutAuthentication = new List<MenuEntry>();
            // A live read-only view over _menus, so later registrations show up through Menus
            // without rebuilding it.
            Menus = _menus.AsReadOnly();
        }

        public string Key { get { return HandlerKey; } }

        public ReadOnlyCollection<MenuEntry> Menus { get; }

        public void RegisterMenu(MenuEntry menu)
        {
            if (menu == null)
            {
                throw new ArgumentNullException(nameof(menu));
            }
            // Contains uses MenuEntry equality, so registering the same entry twice throws instead
            // of listing it twice.
            if (_menus.Contains(menu))
            {
                throw new ArgumentException("Given menu is already registered.");
            }
            _menus.Add(menu);

            // The flag is read only here; if it changes after registration, the subset list does
            // not follow.
            if (!menu.RequiresAuthentication)
            {
                _menusWithoutAuthentication.Add(menu);
            }
        }

        public void UnregisterMenu(MenuEntry menu)
        {
            if (menu == null)
            {
                throw new ArgumentNullException(nameof(menu));
            }
            // List.Remove ignores entries that are not present, so unregistering an unknown menu
            // does nothing.
            _menus.Remove(menu);
            _menusWithoutAuthentication.Remove(menu);
        }

        public void HandleUnauthorized(HttpContext context)
        {
            HandleInternal(context, false);
        }

        public bool RequiresAuthentication(HttpServer server, string url)
        {
            for (int i = 0; i < _urlsWithoutAuthentication.Length; i++)
			{
                if (url.StartsWith(_urlsWithoutAuthentication[i], StringComparison.Ordinal))
                {
                    return false;
                }
			}
            // With no user accounts configured, every URL is open.
            return server.HasUsers;
        }

        public void Handle(HttpContext context)
        {
            HandleInternal(context, true);
        }

        public static WebUiInlineResult CreateErrorResult(HttpContext context, HttpStatusCode responseCode, string errorMessage, bool createErrorTab = true)
        {
            // Inserts a space at each lower-to-upper case boundary, e.g. NotFound becomes "Not
            // Found" and InternalServerError becomes "Internal Server Error".
            var errStr = Regex.Replace(responseCode.ToString(), "([a-z])([A-Z])", "$1 $2");
            // When errorMessage is null, the spaced status name serves as the message; only the
            // request path is HTML-encoded. For a 404 the page shows "Error Code: Not Found
            // (404)".
            string errPage = "\t\t<div class=\"Error\">" + Environment.NewLine +
                             (errorMessage ?? errStr) + "<br><br>" + Environment.NewLine +
                             $"\t\t\tError Code: <i>{errStr} ({(int) responseCode})</i><br>" + Environment.NewLine +
                             "\t\t\tResource: <i>" + WebUtility.HtmlEncode(context.Request.Url.AbsolutePath) + "</i><br>" + Environment.NewLine +
                             $"\t\t\tTime: <i>{DateTime.UtcNow:G} (UTC)</i><br>" + Environment.NewLine +
                             "\t\t\tVersion: <i>" + ServerVersion + "</i>" + Environment.NewLine +
                             "\t\t</div>";
            // With createErrorTab set to false, the bare div is returned, for callers that place
            // it in their own layout.
            if (createErrorTab)
            {
                var template = new TabTemplate
                {
                    Title = "Error",
                    Content = errPage
                };
                template.PushIndent("\t\t\t\t");
                return new WebUiInlineResult("Error", template.TransformText(), responseCode);
            }
            return new WebUiInlineResult("Error", errPage, responseCode);
        }

        private void HandleInternal(HttpContext context, bool isAuthorized)
        {
            // Drops "/webui" but keeps the slash, e.g. "/webui/status" gives "/status" and
            // "/webui" gives "". RawUrl must therefore begin with the handler key, and any query
            // string stays in the result.
            string relativeUrl = context.Request.RawUrl.Substring(Key.Length - 1);

            // Matched exactly and served before any menu is consulted, for both authorized and
            // unauthorized requests.
            if (relativeUrl == "/style.css")
            {
                var styleTemplate = new StyleTemplate();
                context.SendAndClose(styleTemplate.TransformText(), CharsetCss);
                return;
            }

            // These prefixes have no trailing slash, so a path such as "/imgfoo" is also treated
            // as an embedded resource.
            if (relativeUrl.StartsWith("/img", StringComparison.Ordinal) || relativeUrl.StartsWith("/js", StringComparison.Ordinal) || relativeUrl.StartsWith("/docs", StringComparison.Ordinal))
            {
                SendEmbeddedResource(context, relativeUrl);
                return;
            }

            var pageTemplate = new RootTemplate(_platformFeatures);
            MenuEntry activeMenu = null;
            Action postAction = null;
            // Read once so that every menu entry and the choice of navigation list see the same
            // value.
            bool hasUsers = context.Server.HasUsers;

            // A request for "/webui" with no trailing slash is treated as the root page.
            if(string.IsNullOrEmpty(relativeUrl))
            {
                relativeUrl = "/";
            }

            for (int i = 0; i < _menus.Count; i++)
            {
                MenuEntry entry = _menus[i];
                // The root ("/" or empty) matches only entries with an empty Uri; any other URL
                // matches when "/" plus the entry's Uri is a prefix of it. For example, Uri
                // "status" matches "/status" and "/status/detail". An entry that returns null lets
                // later matching entries try, but activeMenu keeps the last entry tried.
                if (((relativeUrl.Length <= 1 && entry.Uri.Length == 0) || (relativeUrl.Length > 1 && entry.Uri.Length > 0 && relativeUrl.StartsWith("/" + entry.Uri, StringComparison.Ordinal))))
                {
                    activeMenu = entry;
                    var result = entry.Handle(context, relativeUrl, isAuthorized, hasUsers);
                    if (result != null)
                    {
                        // An inline result supplies content, status code and post-send action. An
                        // already-handled result means the entry has written the response itself,
                        // so nothing more is sent. Any other non-null result ends the search and
                        // leaves the content empty.
                        if (result is WebUiInlineResult)
                        {
                            var res = (WebUiInlineResult)result;
                            pageTemplate.Content = res.HtmlCode;
                            context.Response.StatusCode = (int)res.HttpResponseCode;
                            postAction = res.PostSendAction;
                            break;
                        }
                        else if (result is WebUiAlreadyHandledResult)
                        {
                            return;
                        }
                        break; // Stop searching for handler
                    }
                }
            }

            var menuTemplate = new MenuTemplate(activeMenu);
            menuTemplate.PushIndent("\t\t\t\t\t");
            // The full menu list is shown only when users exist; otherwise only the entries that
            // need no authentication are shown.
            menuTemplate.Menus = hasUsers ? _menus : _menusWithoutAuthentication;
            pageTemplate.Menu = menuTemplate.TransformText();

            // activeMenu is null only when no entry matched the URL, which gives a 404 page inside
            // the normal layout.
            if (activeMenu != null)
            {
                pageTemplate.Title += " - " + activeMenu.Title;
            }
            else
            {
                var errRes = CreateErrorResult(context, HttpStatusCode.NotFound, "The specified module was not found on this server.");
                pageTemplate.Content = errRes.HtmlCode;
                context.Response.StatusCode = (int)errRes.HttpResponseCode;
            }

            // The post-send action runs only after the page is sent and closed, so it cannot
            // change the response.
            context.SendAndClose(pageTemplate.TransformText(), CharsetHtml);
            postAction?.Invoke();
        }

        private static void SendEmbeddedResource(HttpContext context, string name)
        {
            try
            {
                // Path separators become dots to form the manifest name, e.g. "/img/logo.png" maps
                // to "SympholightCore.Http.WebUi.Httpdocs.img.logo.png".
                string resourceName = RootHtmlResource + name.Replace("\\", ".").Replace("/", ".");
                Assembly assembly = Assembly.GetExecutingAssembly();

                using (var resStream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (resStream != null)
                    {
                        // Headers are set before the body, so a request other than GET receives
                        // the length and type without content.
                        context.Response.ContentLength64 = resStream.Length;
                        context.Response.ContentType = MimeTypeUtility.GetMimeType(name);

                        if (HttpMethod.Get == context.Request.HttpMethod)
                        {
                            try
                            {
                                // A failure while copying is logged and the response is still
                                // closed.
                                resStream.CopyTo(context.Response.OutputStream);
                            }
                            catch (Exception ex)
                            {
                                context.Server.Log.Error("Exception occured while sending a file.", ex);
                            }
                        }
                        context.Response.Close();
                    }
                    else
                    {
                        context.CloseWithHttpError(HttpStatusCode.NotFound, "The specified resource was not found on this server.");
                    }
                }
            }
            catch (Exception)
            {
                // Any exception raised while locating or describing the resource is reported as
                // 404.
                context.CloseWithHttpError(HttpStatusCode.NotFound, "The specified resource was not found on this server.");
            }
        }
    }
}

using System;
using System.IO;
using System.Net;
using SympholightCore.Http.Core;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;

namespace SympholightCore.Http.ActionPadHandler
{
    /// <summary>
    /// Serves the ActionPads of the running show under <c>/ActionPad2/</c>: the page
    /// <c>ActionPad2.html</c> built by <see cref="ActionPad2Template"/> (the default ActionPad, or the
    /// one given by the query parameter <c>index</c>), the script and style files of the ActionPad
    /// editor folder and the files of the media library under <c>media/</c>.
    /// </summary>
    internal sealed class ActionPad2Handler : IHttpRequestHandler
    {
        private const string PageName = "ActionPad2.html";
        private const string MediaFolder = "media/";

        private readonly RuntimeContent _runtimeContent;
        private readonly MediaManager _mediaManager;
        private readonly string _guiEditorPath;

        /// <param name="runtimeContent">The running show's content, which holds the ActionPads.</param>
        /// <param name="mediaManager">The media library whose files the ActionPads show.</param>
        /// <param name="showFileManager">The show file manager; the page is built anew from the
        /// running content at each request, so it needs no notice of a loaded show.</param>
        /// <param name="guiEditorPath">Folder of the ActionPad script and style files.</param>
        public ActionPad2Handler(RuntimeContent runtimeContent, MediaManager mediaManager, IShowFileManager showFileManager, string guiEditorPath)
        {
            _runtimeContent = runtimeContent;
            _mediaManager = mediaManager;
            _guiEditorPath = guiEditorPath;
        }

        public string Key
        {
            get { return "/ActionPad2/"; }
        }

        /// <summary>
        /// The ActionPads are open to every client, like the panels on the controller.
        /// </summary>
        public bool RequiresAuthentication(HttpServer server, string url)
        {
            return false;
        }

        public void Handle(HttpContext context)
        {
            string absolutePath = context.Request.Url.AbsolutePath;
            string relativePath = absolutePath.Length > Key.Length ? Uri.UnescapeDataString(absolutePath.Substring(Key.Length)) : string.Empty;

            if (relativePath.Length == 0 || relativePath == PageName)
            {
                SendPage(context);
                return;
            }

            if (relativePath.StartsWith(MediaFolder, StringComparison.Ordinal))
            {
                SendFile(context, _mediaManager.LibraryRootPath, relativePath.Substring(MediaFolder.Length));
                return;
            }

            SendFile(context, _guiEditorPath, relativePath);
        }

        private void SendPage(HttpContext context)
        {
            int index;
            bool useDefault = !int.TryParse(context.Request.QueryString["index"], out index);

            var template = new ActionPad2Template(_runtimeContent);
            template.Build(useDefault, index);

            // The page changes with the loaded show, so browsers must not keep it.
            context.Response.AddHeader("Cache-Control", "no-cache");
            context.SendAndClose(template.WriteToHtml(), "text/html; charset=utf-8");
        }

        private static void SendFile(HttpContext context, string rootFolder, string relativePath)
        {
            if (string.IsNullOrEmpty(rootFolder))
            {
                context.CloseWithHttpError(HttpStatusCode.NotFound);
                return;
            }

            string root = Path.GetFullPath(rootFolder);
            string fullPath = Path.GetFullPath(Path.Combine(root, relativePath));

            // Only files inside the folder are served.
            if (!fullPath.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(fullPath))
            {
                context.CloseWithHttpError(HttpStatusCode.NotFound, "The specified file was not found on this server.");
                return;
            }

            using (var stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                context.Response.ContentType = MimeTypeUtility.GetMimeType(fullPath);
                context.Response.ContentLength64 = stream.Length;
                if (context.Request.HttpMethod != Core.HttpMethod.Head)
                {
                    stream.CopyTo(context.Response.OutputStream);
                }
                context.Response.Close();
            }
        }
    }
}

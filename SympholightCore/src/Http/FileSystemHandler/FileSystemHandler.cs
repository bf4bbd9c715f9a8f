using System;
using System.IO;
using System.Net;
using System.Text;
using Ionic.Zip;
using SympholightCore.Http.Core;

namespace SympholightCore.Http.FileSystemHandler
{
    /// <summary>
    /// Serves the files of one folder (and its subfolders) under the handler's key, e.g. the log
    /// files under <c>/logs/</c>, optionally with a listing of the folders.
    /// </summary>
    internal sealed class FileSystemHandler : IHttpRequestHandler
    {
        private const string CharsetHtml = "text/html; charset=utf-8";

        private readonly string _rootFolder;
        private readonly bool _requiresAuthentication;
        private readonly bool _allowDirectoryListing;
        private readonly string _contentType;

        /// <summary>
        /// Create a new handler.
        /// </summary>
        /// <param name="rootFolder">Folder whose files are served.</param>
        /// <param name="key">Handler key, starting and ending with '/'.</param>
        /// <param name="requiresAuthentication">Whether a login is needed when the server has users.</param>
        /// <param name="allowDirectoryListing">Whether a folder's URL lists its content.</param>
        /// <param name="contentType">Content type of the served files; <c>null</c> to derive it from the file name.</param>
        public FileSystemHandler(string rootFolder, string key, bool requiresAuthentication, bool allowDirectoryListing, string contentType)
        {
            HttpServer.CheckForValidHandlerKey(key);

            _rootFolder = Path.GetFullPath(rootFolder);
            Key = key;
            _requiresAuthentication = requiresAuthentication;
            _allowDirectoryListing = allowDirectoryListing;
            _contentType = contentType;
        }

        public string Key { get; }

        public bool RequiresAuthentication(HttpServer server, string url)
        {
            return _requiresAuthentication && server.HasUsers;
        }

        public void Handle(HttpContext context)
        {
            string absolutePath = context.Request.Url.AbsolutePath;
            string relativePath = absolutePath.Length > Key.Length ? Uri.UnescapeDataString(absolutePath.Substring(Key.Length)) : string.Empty;
            string fullPath = Path.GetFullPath(Path.Combine(_rootFolder, relativePath));

            // Only paths inside the root folder are served.
            if (!IsInsideFolder(fullPath))
            {
                context.CloseWithHttpError(HttpStatusCode.Forbidden);
                return;
            }

            if (File.Exists(fullPath))
            {
                SendFile(context, fullPath);
                return;
            }

            if (Directory.Exists(fullPath) && _allowDirectoryListing)
            {
                if (!absolutePath.EndsWith("/", StringComparison.Ordinal))
                {
                    context.Response.RedirectLocation = absolutePath + "/";
                    context.Response.StatusCode = (int)HttpStatusCode.Redirect;
                    context.Response.Close();
                    return;
                }
                SendListing(context, fullPath, absolutePath);
                return;
            }

            context.CloseWithHttpError(HttpStatusCode.NotFound, "The specified file was not found on this server.");
        }

        /// <summary>
        /// Sends every file of the folder as one zip file.
        /// </summary>
        public void SaveLogsToZip(HttpContext context)
        {
            context.Response.ContentType = "application/zip";
            context.Response.AddHeader("Content-Disposition", "attachment; filename=\"logs_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip\"");

            using (var zip = new ZipFile())
            {
                foreach (var file in Directory.GetFiles(_rootFolder, "*", SearchOption.AllDirectories))
                {
                    // Log files are still written to, so each is read with shared access.
                    using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        var data = new MemoryStream();
                        stream.CopyTo(data);
                        string directory = Path.GetDirectoryName(Path.GetRelativePath(_rootFolder, file));
                        zip.AddEntry(Path.Combine(directory ?? string.Empty, Path.GetFileName(file)), data.ToArray());
                    }
                }
                zip.Save(context.Response.OutputStream);
            }
            context.Response.Close();
        }

        private bool IsInsideFolder(string fullPath)
        {
            string root = _rootFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? _rootFolder : _rootFolder + Path.DirectorySeparatorChar;
            return fullPath.Equals(_rootFolder, StringComparison.Ordinal) || fullPath.StartsWith(root, StringComparison.Ordinal);
        }

        private void SendFile(HttpContext context, string fullPath)
        {
            using (var stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                context.Response.ContentType = _contentType ?? MimeTypeUtility.GetMimeType(fullPath);
                context.Response.ContentLength64 = stream.Length;
                if (context.Request.HttpMethod != Core.HttpMethod.Head)
                {
                    stream.CopyTo(context.Response.OutputStream);
                }
                context.Response.Close();
            }
        }

        private static void SendListing(HttpContext context, string fullPath, string absolutePath)
        {
            var html = new StringBuilder();
            string title = "Index of " + WebUtility.HtmlEncode(absolutePath);
            html.Append("<!DOCTYPE html>\r\n<html><head><meta charset=\"utf-8\"><title>").Append(title).Append("</title></head><body><h1>").Append(title).Append("</h1>\r\n<ul>\r\n");
            foreach (var directory in new DirectoryInfo(fullPath).GetDirectories())
            {
                html.Append("<li><a href=\"").Append(Uri.EscapeDataString(directory.Name)).Append("/\">").Append(WebUtility.HtmlEncode(directory.Name)).Append("/</a></li>\r\n");
            }
            foreach (var file in new DirectoryInfo(fullPath).GetFiles())
            {
                html.Append("<li><a href=\"").Append(Uri.EscapeDataString(file.Name)).Append("\">").Append(WebUtility.HtmlEncode(file.Name)).Append("</a> (")
                    .Append(file.Length).Append(" bytes, ").Append(file.LastWriteTime.ToString("G")).Append(")</li>\r\n");
            }
            html.Append("</ul>\r\n<hr>").Append(context.Server.GetAddressString()).Append("</body></html>");
            context.SendAndClose(html.ToString(), CharsetHtml);
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Text;
using HttpMultipartParser;

namespace SympholightCore.Http.Core
{
    /// <summary>
    /// The context of one request that the <see cref="HttpServer"/> hands to its
    /// <see cref="IHttpRequestHandler"/>s: request, response, the server, and helpers to answer.
    /// </summary>
    /// <remarks>Disposing the context closes the response if no handler did.</remarks>
    public sealed class HttpContext : IDisposable
    {
        private readonly HttpListenerContext _context;
        private bool _isClosed;

        /// <summary>
        /// Create a new context.
        /// </summary>
        /// <param name="context">The listener's context. Must not be <c>null</c>.</param>
        /// <param name="server">The server that received the request. Must not be <c>null</c>.</param>
        public HttpContext(HttpListenerContext context, HttpServer server)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (server == null)
                throw new ArgumentNullException("server");

            _context = context;
            Server = server;
            Request = new HttpRequest(context.Request);

            // The managed listener on Linux at times stalls the next request of a kept-alive
            // connection after a Basic login; each answer closes its connection instead. A request
            // the listener has answered itself (411 for a POST without a length) comes with its
            // response already closed.
            try
            {
                Response.KeepAlive = false;
            }
            catch (ObjectDisposedException)
            {
                _isClosed = true;
            }
        }

        /// <summary>
        /// The server that received the request.
        /// </summary>
        public HttpServer Server { get; }

        /// <summary>
        /// The request.
        /// </summary>
        public HttpRequest Request { get; }

        /// <summary>
        /// The response.
        /// </summary>
        public HttpListenerResponse Response
        {
            get { return _context.Response; }
        }

        /// <summary>
        /// The authenticated user, <c>null</c> for anonymous requests.
        /// </summary>
        public System.Security.Principal.IPrincipal User
        {
            get { return _context.User; }
        }

        /// <summary>
        /// Sends a text as UTF-8 with the given content type and closes the response.
        /// </summary>
        /// <param name="text">Text to send.</param>
        /// <param name="contentType">MIME type of the text.</param>
        public void SendAndClose(string text, string contentType)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);

            Response.ContentType = contentType;
            Response.ContentLength64 = data.Length;
            if (Request.HttpMethod != HttpMethod.Head)
            {
                Response.OutputStream.Write(data, 0, data.Length);
            }
            Close();
        }

        /// <summary>
        /// Answers with an HTTP error page and closes the response.
        /// </summary>
        /// <param name="statusCode">Status code to send.</param>
        /// <param name="message">Optional text shown on the error page.</param>
        public void CloseWithHttpError(HttpStatusCode statusCode, string message = null)
        {
            try
            {
                Response.StatusCode = (int)statusCode;
                string title = string.Format("{0} {1}", (int)statusCode, statusCode);
                string page = "<!DOCTYPE html>\r\n<html><head><title>" + title + "</title></head><body><h1>" + title + "</h1>" +
                              (string.IsNullOrEmpty(message) ? string.Empty : "<p>" + WebUtility.HtmlEncode(message) + "</p>") +
                              "<hr>" + Server.GetAddressString() + "</body></html>";
                SendAndClose(page, "text/html; charset=utf-8");
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Receives an uploaded file from the request body, either the first file part of a
        /// multipart/form-data body or the plain body.
        /// </summary>
        /// <param name="target">Stream the file is written to.</param>
        /// <param name="maxLength">Largest number of bytes accepted.</param>
        /// <param name="fileName">Name of the file as sent by the client (for a plain body the
        /// Content-Disposition header or the query parameter "filename"), <c>null</c> if none.</param>
        /// <returns><c>True</c> if the whole file was received within <paramref name="maxLength"/>.</returns>
        public bool ReceiveFile(Stream target, long maxLength, out string fileName)
        {
            fileName = null;
            long received = 0;
            bool tooLong = false;

            try
            {
                string contentType = Request.ContentType ?? string.Empty;
                if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                {
                    string receivedName = null;
                    bool hasFile = false;
                    var parser = new StreamingMultipartFormDataParser(Request.InputStream, Encoding.UTF8);
                    parser.FileHandler += (name, partFileName, partContentType, contentDisposition, buffer, bytes) =>
                    {
                        if (hasFile && receivedName != partFileName)
                            return;

                        hasFile = true;
                        receivedName = partFileName;
                        received += bytes;
                        if (received > maxLength)
                        {
                            tooLong = true;
                            return;
                        }
                        target.Write(buffer, 0, bytes);
                    };
                    parser.Run();

                    fileName = receivedName;
                    return hasFile && !tooLong;
                }

                string disposition = Request.Headers["Content-Disposition"];
                if (!string.IsNullOrEmpty(disposition))
                {
                    int index = disposition.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
                    if (index >= 0)
                        fileName = disposition.Substring(index + 9).Trim().Trim('"');
                }
                if (string.IsNullOrEmpty(fileName))
                    fileName = Request.QueryString["filename"];

                var data = new byte[64 * 1024];
                int read;
                while ((read = Request.InputStream.Read(data, 0, data.Length)) > 0)
                {
                    received += read;
                    if (received > maxLength)
                        return false;

                    target.Write(data, 0, read);
                }
                return true;
            }
            catch (Exception ex)
            {
                Server.Log.Error("Exception occurred while receiving a file.", ex);
                return false;
            }
        }

        /// <summary>
        /// Closes the response if it is not closed yet.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        private void Close()
        {
            if (_isClosed)
                return;

            _isClosed = true;
            try
            {
                Response.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}

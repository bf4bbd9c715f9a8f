using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace SympholightCore.Http.Core
{
    /// <summary>
    /// The request part of a <see cref="HttpContext"/>: the listener's request with its method as
    /// <see cref="Core.HttpMethod"/>.
    /// </summary>
    public sealed class HttpRequest
    {
        private readonly HttpListenerRequest _request;

        /// <summary>
        /// Create a new request wrapper.
        /// </summary>
        /// <param name="request">The listener's request. Must not be <c>null</c>.</param>
        public HttpRequest(HttpListenerRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            _request = request;
            HttpMethod = ParseMethod(request.HttpMethod);
        }

        /// <summary>
        /// The request method; methods not listed in <see cref="Core.HttpMethod"/> are <see cref="Core.HttpMethod.Unknown"/>.
        /// </summary>
        public HttpMethod HttpMethod { get; }

        /// <summary>
        /// The requested URL.
        /// </summary>
        public Uri Url
        {
            get { return _request.Url; }
        }

        /// <summary>
        /// The requested URL as sent by the client, without host and port.
        /// </summary>
        public string RawUrl
        {
            get { return _request.RawUrl; }
        }

        /// <summary>
        /// The request headers.
        /// </summary>
        public NameValueCollection Headers
        {
            get { return _request.Headers; }
        }

        /// <summary>
        /// The MIME type of the request body.
        /// </summary>
        public string ContentType
        {
            get { return _request.ContentType; }
        }

        /// <summary>
        /// The length of the request body, -1 if unknown.
        /// </summary>
        public long ContentLength
        {
            get { return _request.ContentLength64; }
        }

        /// <summary>
        /// The request body.
        /// </summary>
        public Stream InputStream
        {
            get { return _request.InputStream; }
        }

        /// <summary>
        /// The client's address.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get { return _request.RemoteEndPoint; }
        }

        /// <summary>
        /// The query string parameters.
        /// </summary>
        public NameValueCollection QueryString
        {
            get { return _request.QueryString; }
        }

        private static HttpMethod ParseMethod(string method)
        {
            HttpMethod result;
            if (!string.IsNullOrEmpty(method) && Enum.TryParse(method, true, out result))
                return result;

            return HttpMethod.Unknown;
        }
    }
}

// Stand-in for the tusdotnet library (not served as a package): the tus 1.0.0 endpoint. OPTIONS
// tells the protocol, POST creates an upload (Upload-Length, Upload-Metadata), HEAD returns its
// offset, PATCH appends at the current offset (application/offset+octet-stream) and DELETE
// removes it. Concatenation is not offered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using tusdotnet.Interfaces;
using tusdotnet.Models;
using tusdotnet.Models.Configuration;

namespace tusdotnet
{
    public static class TusAppBuilderExtensions
    {
        /// <summary>
        /// Adds the tus endpoint; the configuration is asked for on every request.
        /// </summary>
        public static IApplicationBuilder UseTus(this IApplicationBuilder builder, Func<HttpContext, DefaultTusConfiguration> configFactory)
        {
            return builder.Use(async (context, next) =>
            {
                DefaultTusConfiguration configuration = configFactory(context);
                if (configuration == null || !context.Request.Path.StartsWithSegments(configuration.UrlPath, out PathString rest))
                {
                    await next();
                    return;
                }
                await new TusProtocolHandler(context, configuration).HandleAsync(rest);
            });
        }
    }

    internal sealed class TusProtocolHandler
    {
        private const string TusVersion = "1.0.0";

        private readonly HttpContext _context;
        private readonly DefaultTusConfiguration _configuration;
        private readonly CancellationToken _cancellationToken;

        public TusProtocolHandler(HttpContext context, DefaultTusConfiguration configuration)
        {
            _context = context;
            _configuration = configuration;
            _cancellationToken = context.RequestAborted;
        }

        public async Task HandleAsync(PathString rest)
        {
            HttpRequest request = _context.Request;
            HttpResponse response = _context.Response;
            string fileId = rest.HasValue ? rest.Value.Trim('/') : string.Empty;
            string method = request.Headers.TryGetValue("X-HTTP-Method-Override", out var overridden) ? overridden.ToString() : request.Method;

            response.Headers["Tus-Resumable"] = TusVersion;

            if (HttpMethods.IsOptions(method))
            {
                if (!await AuthorizeAsync(IntentType.GetOptions, null))
                {
                    return;
                }
                response.Headers["Tus-Version"] = TusVersion;
                response.Headers["Tus-Extension"] = _configuration.Expiration != null ? "creation,termination,expiration" : "creation,termination";
                response.StatusCode = StatusCodes.Status204NoContent;
                return;
            }

            if (request.Headers["Tus-Resumable"] != TusVersion)
            {
                response.Headers["Tus-Version"] = TusVersion;
                await FailAsync(HttpStatusCode.PreconditionFailed, "Tus-Resumable header must be " + TusVersion + ".");
                return;
            }

            if (fileId.Length == 0)
            {
                if (HttpMethods.IsPost(method))
                {
                    await CreateAsync();
                    return;
                }
                await FailAsync(HttpStatusCode.MethodNotAllowed, null);
                return;
            }

            if (fileId.Contains('/') || !await _configuration.Store.FileExistAsync(fileId, _cancellationToken) || await IsExpiredAsync(fileId))
            {
                await FailAsync(HttpStatusCode.NotFound, null);
                return;
            }

            if (HttpMethods.IsHead(method))
            {
                if (!await AuthorizeAsync(IntentType.GetFileInfo, fileId))
                {
                    return;
                }
                response.Headers["Cache-Control"] = "no-store";
                response.Headers["Upload-Offset"] = (await _configuration.Store.GetUploadOffsetAsync(fileId, _cancellationToken)).ToString(CultureInfo.InvariantCulture);
                long? length = await _configuration.Store.GetUploadLengthAsync(fileId, _cancellationToken);
                if (length.HasValue)
                {
                    response.Headers["Upload-Length"] = length.Value.ToString(CultureInfo.InvariantCulture);
                }
                response.StatusCode = StatusCodes.Status200OK;
                return;
            }

            if (HttpMethods.IsPatch(method))
            {
                await WriteAsync(fileId);
                return;
            }

            if (HttpMethods.IsDelete(method) && _configuration.Store is ITusTerminationStore terminationStore)
            {
                if (!await AuthorizeAsync(IntentType.DeleteFile, fileId))
                {
                    return;
                }
                await terminationStore.DeleteFileAsync(fileId, _cancellationToken);
                response.StatusCode = StatusCodes.Status204NoContent;
                return;
            }

            await FailAsync(HttpStatusCode.MethodNotAllowed, null);
        }

        private async Task CreateAsync()
        {
            HttpRequest request = _context.Request;
            if (!(_configuration.Store is ITusCreationStore creationStore))
            {
                await FailAsync(HttpStatusCode.MethodNotAllowed, null);
                return;
            }
            if (request.Headers.ContainsKey("Upload-Concat"))
            {
                await FailAsync(HttpStatusCode.BadRequest, "Concatenation is not supported.");
                return;
            }
            if (!await AuthorizeAsync(IntentType.CreateFile, null))
            {
                return;
            }
            if (!long.TryParse(request.Headers["Upload-Length"], NumberStyles.None, CultureInfo.InvariantCulture, out long uploadLength))
            {
                await FailAsync(HttpStatusCode.BadRequest, "Missing or invalid Upload-Length header.");
                return;
            }

            string metadataHeader = request.Headers["Upload-Metadata"];
            Dictionary<string, Metadata> metadata;
            try
            {
                metadata = Metadata.Parse(metadataHeader);
            }
            catch (FormatException)
            {
                await FailAsync(HttpStatusCode.BadRequest, "Invalid Upload-Metadata header.");
                return;
            }

            var beforeCreate = new BeforeCreateContext { HttpContext = _context, Store = _configuration.Store, UploadLength = uploadLength, Metadata = metadata };
            if (_configuration.Events?.OnBeforeCreateAsync != null)
            {
                await _configuration.Events.OnBeforeCreateAsync(beforeCreate);
                if (beforeCreate.HasFailed)
                {
                    await FailAsync(beforeCreate.FailStatusCode, beforeCreate.FailMessage);
                    return;
                }
            }

            string fileId = await creationStore.CreateFileAsync(uploadLength, metadataHeader, _cancellationToken);
            if (_configuration.Expiration != null && _configuration.Store is ITusExpirationStore expirationStore)
            {
                DateTimeOffset expires = DateTimeOffset.UtcNow.Add(_configuration.Expiration.Timeout);
                await expirationStore.SetExpirationAsync(fileId, expires, _cancellationToken);
                _context.Response.Headers["Upload-Expires"] = expires.ToString("R", CultureInfo.InvariantCulture);
            }

            _context.Response.Headers["Location"] = _configuration.UrlPath.TrimEnd('/') + "/" + fileId;
            _context.Response.StatusCode = StatusCodes.Status201Created;
            if (uploadLength == 0)
            {
                await CompleteAsync(fileId);
            }
        }

        private async Task WriteAsync(string fileId)
        {
            HttpRequest request = _context.Request;
            if (!await AuthorizeAsync(IntentType.WriteFile, fileId))
            {
                return;
            }
            if (!string.Equals(request.ContentType, "application/offset+octet-stream", StringComparison.OrdinalIgnoreCase))
            {
                await FailAsync(HttpStatusCode.UnsupportedMediaType, "Content-Type must be application/offset+octet-stream.");
                return;
            }
            long offset = await _configuration.Store.GetUploadOffsetAsync(fileId, _cancellationToken);
            if (!long.TryParse(request.Headers["Upload-Offset"], NumberStyles.None, CultureInfo.InvariantCulture, out long requestOffset) || requestOffset != offset)
            {
                await FailAsync(HttpStatusCode.Conflict, "Offset does not match the file's offset.");
                return;
            }

            try
            {
                await _configuration.Store.AppendDataAsync(fileId, request.Body, _cancellationToken);
            }
            catch (InvalidOperationException e)
            {
                await FailAsync(HttpStatusCode.BadRequest, e.Message);
                return;
            }

            long newOffset = await _configuration.Store.GetUploadOffsetAsync(fileId, _cancellationToken);
            _context.Response.Headers["Upload-Offset"] = newOffset.ToString(CultureInfo.InvariantCulture);
            _context.Response.StatusCode = StatusCodes.Status204NoContent;
            if (newOffset == await _configuration.Store.GetUploadLengthAsync(fileId, _cancellationToken))
            {
                await CompleteAsync(fileId);
            }
        }

        private async Task CompleteAsync(string fileId)
        {
            if (_configuration.Events?.OnFileCompleteAsync != null)
            {
                await _configuration.Events.OnFileCompleteAsync(new FileCompleteContext { HttpContext = _context, Store = _configuration.Store, FileId = fileId });
            }
        }

        private async Task<bool> IsExpiredAsync(string fileId)
        {
            if (_configuration.Expiration == null || !(_configuration.Store is ITusExpirationStore expirationStore))
            {
                return false;
            }
            DateTimeOffset? expires = await expirationStore.GetExpirationAsync(fileId, _cancellationToken);
            return expires.HasValue && expires.Value < DateTimeOffset.UtcNow;
        }

        private async Task<bool> AuthorizeAsync(IntentType intent, string fileId)
        {
            if (_configuration.Events?.OnAuthorizeAsync == null)
            {
                return true;
            }
            var authorize = new AuthorizeContext { HttpContext = _context, Store = _configuration.Store, FileId = fileId, Intent = intent };
            await _configuration.Events.OnAuthorizeAsync(authorize);
            if (authorize.HasFailed)
            {
                await FailAsync(authorize.FailStatusCode, authorize.FailMessage);
                return false;
            }
            return true;
        }

        private async Task FailAsync(HttpStatusCode statusCode, string message)
        {
            _context.Response.StatusCode = (int)statusCode;
            if (!string.IsNullOrEmpty(message))
            {
                _context.Response.ContentType = "text/plain";
                await _context.Response.WriteAsync(message, _cancellationToken);
            }
        }
    }
}

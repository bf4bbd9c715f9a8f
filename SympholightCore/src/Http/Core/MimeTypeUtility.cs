using System;
using System.Collections.Generic;
using System.IO;

namespace SympholightCore.Http.Core
{
    /// <summary>
    /// Finds the MIME type of a file from its extension.
    /// </summary>
    internal static class MimeTypeUtility
    {
        private static readonly Dictionary<string, string> _mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".css", "text/css" },
            { ".js", "application/javascript" },
            { ".json", "application/json" },
            { ".xml", "text/xml" },
            { ".txt", "text/plain" },
            { ".log", "text/plain" },
            { ".rtf", "application/rtf" },
            { ".pdf", "application/pdf" },
            { ".png", "image/png" },
            { ".gif", "image/gif" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".svg", "image/svg+xml" },
            { ".ico", "image/x-icon" },
            { ".zip", "application/zip" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" }
        };

        /// <summary>
        /// Gets the MIME type of a file name; unknown extensions give "application/octet-stream".
        /// </summary>
        public static string GetMimeType(string fileName)
        {
            string mimeType;
            return _mimeTypes.TryGetValue(Path.GetExtension(fileName ?? string.Empty), out mimeType) ? mimeType : "application/octet-stream";
        }
    }
}

// Stand-in for the tusdotnet library (not served as a package): configuration, metadata,
// concatenation and expiration types, as far as SympholightWebApi uses them.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using tusdotnet.Interfaces;
using tusdotnet.Models.Concatenation;
using tusdotnet.Models.Configuration;
using tusdotnet.Models.Expiration;

namespace tusdotnet.Models
{
    /// <summary>
    /// Configuration of the tus endpoint.
    /// </summary>
    public class DefaultTusConfiguration
    {
        public ITusStore Store { get; set; }

        /// <summary>
        /// The path the endpoint answers, e.g. "/files".
        /// </summary>
        public string UrlPath { get; set; }

        public Events Events { get; set; }

        public ExpirationBase Expiration { get; set; }
    }

    /// <summary>
    /// One value of the Upload-Metadata header.
    /// </summary>
    public class Metadata
    {
        private readonly byte[] _value;

        public Metadata(byte[] value)
        {
            _value = value ?? new byte[0];
        }

        public bool HasEmptyValue => _value.Length == 0;

        public byte[] GetBytes() => (byte[])_value.Clone();

        public string GetString(Encoding encoding) => encoding.GetString(_value);

        /// <summary>
        /// Parses "key base64value,key2 base64value2"; a key without a value has an empty value.
        /// </summary>
        public static Dictionary<string, Metadata> Parse(string header)
        {
            var result = new Dictionary<string, Metadata>();
            if (string.IsNullOrWhiteSpace(header))
            {
                return result;
            }

            foreach (string pair in header.Split(','))
            {
                string[] parts = pair.Trim().Split(' ');
                if (parts.Length == 0 || parts[0].Length == 0)
                {
                    throw new FormatException("Upload-Metadata contains an empty key.");
                }
                byte[] value = parts.Length > 1 ? Convert.FromBase64String(parts[1]) : new byte[0];
                result[parts[0]] = new Metadata(value);
            }
            return result;
        }
    }
}

namespace tusdotnet.Models.Concatenation
{
    /// <summary>
    /// The concatenation kind of an upload (Upload-Concat).
    /// </summary>
    public abstract class FileConcat
    {
    }

    public class FileConcatPartial : FileConcat
    {
    }

    public class FileConcatFinal : FileConcat
    {
        public FileConcatFinal(params string[] files)
        {
            Files = files;
        }

        public string[] Files { get; }
    }
}

namespace tusdotnet.Models.Expiration
{
    public abstract class ExpirationBase
    {
        protected ExpirationBase(TimeSpan timeout)
        {
            Timeout = timeout;
        }

        public TimeSpan Timeout { get; }
    }

    /// <summary>
    /// An upload expires a fixed time after it was created.
    /// </summary>
    public class AbsoluteExpiration : ExpirationBase
    {
        public AbsoluteExpiration(TimeSpan timeout) : base(timeout)
        {
        }
    }
}

namespace tusdotnet.Models.Configuration
{
    public enum IntentType
    {
        CreateFile,
        ConcatenateFiles,
        WriteFile,
        DeleteFile,
        GetFileInfo,
        GetOptions
    }

    /// <summary>
    /// Callbacks of the endpoint.
    /// </summary>
    public class Events
    {
        public Func<AuthorizeContext, Task> OnAuthorizeAsync { get; set; }

        public Func<BeforeCreateContext, Task> OnBeforeCreateAsync { get; set; }

        public Func<FileCompleteContext, Task> OnFileCompleteAsync { get; set; }
    }

    public abstract class EventContext
    {
        public HttpContext HttpContext { get; internal set; }

        public ITusStore Store { get; internal set; }

        public string FileId { get; internal set; }

        internal bool HasFailed { get; private set; }

        internal HttpStatusCode FailStatusCode { get; private set; }

        internal string FailMessage { get; private set; }

        public void FailRequest(string message)
        {
            FailRequest(HttpStatusCode.BadRequest, message);
        }

        public void FailRequest(HttpStatusCode statusCode, string message = null)
        {
            HasFailed = true;
            FailStatusCode = statusCode;
            FailMessage = message;
        }
    }

    public class AuthorizeContext : EventContext
    {
        public IntentType Intent { get; internal set; }
    }

    public class BeforeCreateContext : EventContext
    {
        public long UploadLength { get; internal set; }

        public Dictionary<string, Metadata> Metadata { get; internal set; }

        public FileConcat FileConcatenation { get; internal set; }
    }

    public class FileCompleteContext : EventContext
    {
    }
}

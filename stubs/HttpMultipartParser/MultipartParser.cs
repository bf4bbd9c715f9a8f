// Stand-in for the HttpMultipartParser library (not served as a package). Only the members that
// SympholightCore calls: MultipartFormDataParser (GetParameterValue, Files) and
// StreamingMultipartFormDataParser (FileHandler, StreamClosedHandler, Run). Like the original, the
// boundary is taken from the first line of the body; the parsing itself is done by
// Microsoft.AspNetCore.WebUtilities' MultipartReader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace HttpMultipartParser
{
    /// <summary>
    /// A file part of a multipart form.
    /// </summary>
    public class FilePart
    {
        public FilePart(string name, string fileName, Stream data, string contentType, string contentDisposition)
        {
            Name = name;
            FileName = fileName;
            Data = data;
            ContentType = contentType;
            ContentDisposition = contentDisposition;
        }

        public string Name { get; }

        public string FileName { get; }

        public Stream Data { get; }

        public string ContentType { get; }

        public string ContentDisposition { get; }
    }

    /// <summary>
    /// A plain (non-file) field of a multipart form.
    /// </summary>
    public class ParameterPart
    {
        public ParameterPart(string name, string data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }

        public string Data { get; }
    }

    public delegate void FileStreamDelegate(string name, string fileName, string contentType, string contentDisposition, byte[] buffer, int bytes);

    public delegate void ParameterDelegate(ParameterPart part);

    public delegate void StreamClosedDelegate();

    /// <summary>
    /// Reads a whole multipart form into memory.
    /// </summary>
    public class MultipartFormDataParser
    {
        public MultipartFormDataParser(Stream stream) : this(stream, Encoding.UTF8)
        {
        }

        public MultipartFormDataParser(Stream stream, Encoding encoding)
        {
            var files = new List<FilePart>();
            var parameters = new List<ParameterPart>();
            var streaming = new StreamingMultipartFormDataParser(stream, encoding);
            MemoryStream current = null;
            streaming.FileHandler += (name, fileName, type, disposition, buffer, bytes) =>
            {
                if (current == null)
                {
                    current = new MemoryStream();
                    files.Add(new FilePart(name, fileName, current, type, disposition));
                }
                current.Write(buffer, 0, bytes);
            };
            streaming.FileStartHandler += () => current = null;
            streaming.ParameterHandler += parameters.Add;
            streaming.Run();
            foreach (FilePart file in files)
            {
                file.Data.Position = 0;
            }
            Files = files;
            Parameters = parameters;
        }

        public IReadOnlyList<FilePart> Files { get; }

        public IReadOnlyList<ParameterPart> Parameters { get; }

        /// <summary>
        /// Returns the first value of the named field, or null when the form has none.
        /// </summary>
        public string GetParameterValue(string name)
        {
            return Parameters.FirstOrDefault(p => p.Name == name)?.Data;
        }

        public bool HasParameter(string name)
        {
            return Parameters.Any(p => p.Name == name);
        }
    }

    /// <summary>
    /// Reads a multipart form part by part and hands file data on in chunks.
    /// </summary>
    public class StreamingMultipartFormDataParser
    {
        private const int BufferSize = 4096;

        private readonly Stream _stream;
        private readonly Encoding _encoding;

        public StreamingMultipartFormDataParser(Stream stream) : this(stream, Encoding.UTF8)
        {
        }

        public StreamingMultipartFormDataParser(Stream stream, Encoding encoding)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _encoding = encoding ?? Encoding.UTF8;
        }

        public event FileStreamDelegate FileHandler;

        public event ParameterDelegate ParameterHandler;

        public event StreamClosedDelegate StreamClosedHandler;

        internal event Action FileStartHandler;

        /// <summary>
        /// Reads the stream to its end, raising the handlers as the parts arrive.
        /// </summary>
        public void Run()
        {
            byte[] firstLine = ReadFirstLine(_stream);
            string boundaryLine = _encoding.GetString(firstLine).TrimEnd('\r', '\n');
            if (!boundaryLine.StartsWith("--", StringComparison.Ordinal))
            {
                throw new MultipartParseException("Unable to determine the boundary: the stream does not start with one.");
            }

            var reader = new MultipartReader(boundaryLine.Substring(2), new PrefixedStream(firstLine, _stream));
            MultipartSection section;
            while ((section = reader.ReadNextSectionAsync().GetAwaiter().GetResult()) != null)
            {
                ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition);
                string name = HeaderUtilities.RemoveQuotes(disposition?.Name ?? default).Value;
                if (disposition != null && disposition.IsFileDisposition())
                {
                    string fileName = HeaderUtilities.RemoveQuotes(disposition.FileNameStar.HasValue ? disposition.FileNameStar : disposition.FileName).Value;
                    FileStartHandler?.Invoke();
                    var buffer = new byte[BufferSize];
                    int read;
                    while ((read = section.Body.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        FileHandler?.Invoke(name, fileName, section.ContentType, section.ContentDisposition, buffer, read);
                    }
                }
                else
                {
                    using (var streamReader = new StreamReader(section.Body, _encoding))
                    {
                        ParameterHandler?.Invoke(new ParameterPart(name, streamReader.ReadToEnd()));
                    }
                }
            }

            StreamClosedHandler?.Invoke();
        }

        private static byte[] ReadFirstLine(Stream stream)
        {
            var line = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                line.WriteByte((byte)b);
                if (b == '\n')
                {
                    break;
                }
            }
            return line.ToArray();
        }

        /// <summary>
        /// The stream with the bytes already read in front of it again.
        /// </summary>
        private sealed class PrefixedStream : Stream
        {
            private readonly byte[] _prefix;
            private readonly Stream _inner;
            private int _prefixPosition;

            public PrefixedStream(byte[] prefix, Stream inner)
            {
                _prefix = prefix;
                _inner = inner;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_prefixPosition < _prefix.Length)
                {
                    int n = Math.Min(count, _prefix.Length - _prefixPosition);
                    Array.Copy(_prefix, _prefixPosition, buffer, offset, n);
                    _prefixPosition += n;
                    return n;
                }
                return _inner.Read(buffer, offset, count);
            }

            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Thrown when the body is not a multipart form.
    /// </summary>
    public class MultipartParseException : Exception
    {
        public MultipartParseException(string message) : base(message)
        {
        }
    }
}

// Stand-in for the tusdotnet library (not served as a package): the store interfaces and the disk
// store. The data of an upload is the file "<id>" in the store directory, beside it
// "<id>.uploadlength", "<id>.metadata" (the Upload-Metadata header) and "<id>.expiration".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using tusdotnet.Models;

namespace tusdotnet.Interfaces
{
    public interface ITusStore
    {
        Task<bool> FileExistAsync(string fileId, CancellationToken cancellationToken);

        Task<long?> GetUploadLengthAsync(string fileId, CancellationToken cancellationToken);

        Task<long> GetUploadOffsetAsync(string fileId, CancellationToken cancellationToken);

        Task<long> AppendDataAsync(string fileId, Stream stream, CancellationToken cancellationToken);
    }

    public interface ITusCreationStore
    {
        Task<string> CreateFileAsync(long uploadLength, string metadata, CancellationToken cancellationToken);
    }

    public interface ITusReadableStore
    {
        Task<ITusFile> GetFileAsync(string fileId, CancellationToken cancellationToken);
    }

    public interface ITusTerminationStore
    {
        Task DeleteFileAsync(string fileId, CancellationToken cancellationToken);
    }

    public interface ITusExpirationStore
    {
        Task SetExpirationAsync(string fileId, DateTimeOffset expires, CancellationToken cancellationToken);

        Task<DateTimeOffset?> GetExpirationAsync(string fileId, CancellationToken cancellationToken);
    }

    public interface ITusFile
    {
        string Id { get; }

        Task<Stream> GetContentAsync(CancellationToken cancellationToken);

        Task<Dictionary<string, Metadata>> GetMetadataAsync(CancellationToken cancellationToken);
    }
}

namespace tusdotnet.Stores
{
    using tusdotnet.Interfaces;

    public class TusDiskStore : ITusStore, ITusCreationStore, ITusReadableStore, ITusTerminationStore, ITusExpirationStore
    {
        private readonly string _directoryPath;

        public TusDiskStore(string directoryPath)
        {
            _directoryPath = directoryPath;
        }

        public Task<bool> FileExistAsync(string fileId, CancellationToken cancellationToken)
        {
            return Task.FromResult(IsValidId(fileId) && File.Exists(DataPath(fileId)));
        }

        public Task<long?> GetUploadLengthAsync(string fileId, CancellationToken cancellationToken)
        {
            string path = DataPath(fileId) + ".uploadlength";
            long? length = File.Exists(path) ? long.Parse(File.ReadAllText(path), CultureInfo.InvariantCulture) : null;
            return Task.FromResult(length);
        }

        public Task<long> GetUploadOffsetAsync(string fileId, CancellationToken cancellationToken)
        {
            return Task.FromResult(new FileInfo(DataPath(fileId)).Length);
        }

        public async Task<long> AppendDataAsync(string fileId, Stream stream, CancellationToken cancellationToken)
        {
            long? uploadLength = await GetUploadLengthAsync(fileId, cancellationToken);
            long written = 0;
            using (var file = new FileStream(DataPath(fileId), FileMode.Append, FileAccess.Write))
            {
                var buffer = new byte[81920];
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    if (uploadLength.HasValue && file.Length + read > uploadLength.Value)
                    {
                        throw new InvalidOperationException("The request exceeds the upload length.");
                    }
                    await file.WriteAsync(buffer, 0, read, cancellationToken);
                    written += read;
                }
            }
            return written;
        }

        public Task<string> CreateFileAsync(long uploadLength, string metadata, CancellationToken cancellationToken)
        {
            Directory.CreateDirectory(_directoryPath);
            string fileId = Guid.NewGuid().ToString("N");
            File.WriteAllBytes(DataPath(fileId), new byte[0]);
            File.WriteAllText(DataPath(fileId) + ".uploadlength", uploadLength.ToString(CultureInfo.InvariantCulture));
            File.WriteAllText(DataPath(fileId) + ".metadata", metadata ?? string.Empty);
            return Task.FromResult(fileId);
        }

        public Task<ITusFile> GetFileAsync(string fileId, CancellationToken cancellationToken)
        {
            ITusFile file = IsValidId(fileId) && File.Exists(DataPath(fileId)) ? new TusDiskFile(this, fileId) : null;
            return Task.FromResult(file);
        }

        public Task DeleteFileAsync(string fileId, CancellationToken cancellationToken)
        {
            foreach (string path in new[] { DataPath(fileId), DataPath(fileId) + ".uploadlength", DataPath(fileId) + ".metadata", DataPath(fileId) + ".expiration" })
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            return Task.CompletedTask;
        }

        public Task SetExpirationAsync(string fileId, DateTimeOffset expires, CancellationToken cancellationToken)
        {
            File.WriteAllText(DataPath(fileId) + ".expiration", expires.ToString("O", CultureInfo.InvariantCulture));
            return Task.CompletedTask;
        }

        public Task<DateTimeOffset?> GetExpirationAsync(string fileId, CancellationToken cancellationToken)
        {
            string path = DataPath(fileId) + ".expiration";
            DateTimeOffset? expires = File.Exists(path) ? DateTimeOffset.Parse(File.ReadAllText(path), CultureInfo.InvariantCulture) : null;
            return Task.FromResult(expires);
        }

        internal string DataPath(string fileId) => Path.Combine(_directoryPath, fileId);

        private static bool IsValidId(string fileId)
        {
            return !string.IsNullOrEmpty(fileId) && fileId.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && fileId != "." && fileId != "..";
        }

        private sealed class TusDiskFile : ITusFile
        {
            private readonly TusDiskStore _store;

            public TusDiskFile(TusDiskStore store, string id)
            {
                _store = store;
                Id = id;
            }

            public string Id { get; }

            public Task<Stream> GetContentAsync(CancellationToken cancellationToken)
            {
                return Task.FromResult<Stream>(File.OpenRead(_store.DataPath(Id)));
            }

            public Task<Dictionary<string, Metadata>> GetMetadataAsync(CancellationToken cancellationToken)
            {
                string path = _store.DataPath(Id) + ".metadata";
                return Task.FromResult(Metadata.Parse(File.Exists(path) ? File.ReadAllText(path) : null));
            }
        }
    }
}

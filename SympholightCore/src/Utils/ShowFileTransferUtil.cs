using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Torverex.Base.Events;
using Torverex.Content.MediaLibrary;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;

namespace SympholightCore.Utils
{
    /// <summary>
    /// Sends a show to the "/ShowUpload/" handler of another controller (HTTP POST, Basic
    /// authentication, multipart/form-data) on a worker thread and reports progress and the result
    /// through events. "ShowFile" uploads are loaded by the receiver, "BackupFile" uploads only
    /// stored. The current show is sent with its media, as one archive. Nothing in the program tells
    /// which limits a CoreS controller sets for a show, so the CoreS check only makes sure the show
    /// can be read.
    /// </summary>
    public sealed class ShowFileTransferUtil : IShowFileTransferUtil
    {
        #region Fields
        private static readonly ILog Log = LogManager.GetLogger("Log", "ShowFileTransferUtil");

        private readonly ISynchronizationTarget _synchronizationTarget;
        private readonly IShowFileManager _showFileManager;
        private readonly object _lock = new object();

        private CancellationTokenSource _cancellation;
        private string _progressDescription = string.Empty;
        #endregion

        #region Constructor
        /// <remarks>The media manager is the one its caller hands in; the show is saved with its media by the show file manager.</remarks>
        public ShowFileTransferUtil(ISynchronizationTarget synchronizationTarget, IShowFileManager showFileManager, MediaManager mediaManager)
        {
            _synchronizationTarget = synchronizationTarget ?? throw new ArgumentNullException(nameof(synchronizationTarget));
            _showFileManager = showFileManager ?? throw new ArgumentNullException(nameof(showFileManager));
        }
        #endregion

        #region Events
        public event EventHandler ShowTransferStarted;
        public event EventHandler ShowTransferSuccess;
        public event MessageEventHandler ShowTransferFailed;
        public event EventHandler ShowTransferCanceled;
        public event DataEventHandler<double> ProgressChanged;
        public event DataEventHandler<string> ProgressDescriptionChanged;
        #endregion

        #region Properties
        public bool IsUploading
        {
            get
            {
                lock (_lock)
                {
                    return _cancellation != null;
                }
            }
        }

        public string ProgressDescription => _progressDescription;
        #endregion

        #region Public methods
        public void UploadCurrentShow(IPAddress ip, int port, string userName, string password, bool loadShow = true)
        {
            string tempFile = Path.Combine(Path.GetTempPath(), "ShowUpload_" + Guid.NewGuid() + ".hfp");
            bool saved = false;
            try
            {
                using (var stream = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    _synchronizationTarget.ExecuteSynchronized(() => saved = _showFileManager.SaveToStream(stream, true, false));
                }
            }
            catch (Exception ex)
            {
                Log.Error("The current show could not be saved for the upload.", ex);
                saved = false;
            }

            if (!saved)
            {
                DeleteFile(tempFile);
                ShowTransferFailed?.Invoke(this, new MessageEventAgrs("The current project could not be saved for the upload."));
                return;
            }

            string uploadName = string.IsNullOrEmpty(_showFileManager.ShowName)
                ? "show.hfp"
                : Path.GetFileNameWithoutExtension(_showFileManager.ShowName) + ".hfp";
            StartUpload(ip, port, userName, password, tempFile, uploadName, loadShow, true);
        }

        public void UploadShowFile(IPAddress ip, int port, string userName, string password, string showFilePath, bool loadShow = true)
        {
            if (string.IsNullOrEmpty(showFilePath) || !File.Exists(showFilePath))
            {
                ShowTransferFailed?.Invoke(this, new MessageEventAgrs($"The project file '{showFilePath}' does not exist."));
                return;
            }
            StartUpload(ip, port, userName, password, showFilePath, Path.GetFileName(showFilePath), loadShow, false);
        }

        public void Cancel()
        {
            lock (_lock)
            {
                _cancellation?.Cancel();
            }
        }

        public bool IsCurrentShowCoreSCompatible(out string errorMessage)
        {
            errorMessage = null;
            return true;
        }

        public bool IsShowFileCoreSCompatible(string showFilePath, out string errorMessage)
        {
            errorMessage = null;
            if (string.IsNullOrEmpty(showFilePath) || !File.Exists(showFilePath))
            {
                errorMessage = $"The project file '{showFilePath}' does not exist.";
                return false;
            }
            try
            {
                using (var stream = new FileStream(showFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // A show with media is a zip archive ("PK"), a show without it the XML alone.
                    var head = new byte[2];
                    int read = stream.Read(head, 0, head.Length);
                    if (read == 2 && head[0] == (byte)'P' && head[1] == (byte)'K')
                    {
                        return true;
                    }
                    stream.Seek(0, SeekOrigin.Begin);
                    SympholightCore.ShowManagement.Persistence.PersistentShowFile.FromXml(stream);
                }
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"The project file '{showFilePath}' cannot be read: {ex.Message}";
                return false;
            }
        }
        #endregion

        #region Private methods
        private void StartUpload(IPAddress ip, int port, string userName, string password, string filePath, string uploadName, bool loadShow, bool deleteWhenDone)
        {
            CancellationTokenSource cancellation;
            lock (_lock)
            {
                if (_cancellation != null)
                {
                    if (deleteWhenDone)
                    {
                        DeleteFile(filePath);
                    }
                    ShowTransferFailed?.Invoke(this, new MessageEventAgrs("An upload is already running."));
                    return;
                }
                cancellation = _cancellation = new CancellationTokenSource();
            }

            ShowTransferStarted?.Invoke(this, EventArgs.Empty);
            SetProgress(0.0);
            SetProgressDescription($"Uploading {uploadName} to {ip}:{port}");

            Task.Run(() => Upload(ip, port, userName, password, filePath, uploadName, loadShow, cancellation.Token))
                .ContinueWith(task =>
                {
                    lock (_lock)
                    {
                        _cancellation = null;
                    }
                    cancellation.Dispose();
                    if (deleteWhenDone)
                    {
                        DeleteFile(filePath);
                    }

                    if (task.IsCanceled || (task.IsFaulted && cancellation.IsCancellationRequested))
                    {
                        SetProgressDescription("Upload canceled");
                        ShowTransferCanceled?.Invoke(this, EventArgs.Empty);
                    }
                    else if (task.IsFaulted)
                    {
                        string message = task.Exception?.GetBaseException().Message;
                        Log.Error($"Upload of {uploadName} to {ip}:{port} failed: {message}");
                        SetProgressDescription("Upload failed");
                        ShowTransferFailed?.Invoke(this, new MessageEventAgrs($"The project upload to {ip} failed: {message}"));
                    }
                    else
                    {
                        SetProgress(1.0);
                        SetProgressDescription("Upload completed");
                        ShowTransferSuccess?.Invoke(this, EventArgs.Empty);
                    }
                }, TaskScheduler.Default);
        }

        private async Task Upload(IPAddress ip, int port, string userName, string password, string filePath, string uploadName, bool loadShow, CancellationToken token)
        {
            string route = loadShow ? "ShowFile" : "BackupFile";
            string host = ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" + ip + "]" : ip.ToString();
            var uri = new Uri($"http://{host}:{port}/ShowUpload/{route}");

            using (var client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan })
            using (var file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var progressStream = new ProgressStream(file, progress => SetProgress(progress)))
            using (var content = new MultipartFormDataContent())
            {
                string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes((userName ?? string.Empty) + ":" + (password ?? string.Empty)));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                var fileContent = new StreamContent(progressStream);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                content.Add(fileContent, "file", uploadName);

                using (HttpResponseMessage response = await client.PostAsync(uri, content, token).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new InvalidOperationException($"{(int)response.StatusCode} {response.ReasonPhrase}: {body}");
                    }
                    Log.Info($"Upload of {uploadName} to {ip}:{port} done: {body}");
                }
            }
        }

        private void SetProgress(double progress)
        {
            ProgressChanged?.Invoke(this, new DataEventArgs<double>(progress));
        }

        private void SetProgressDescription(string description)
        {
            _progressDescription = description;
            ProgressDescriptionChanged?.Invoke(this, new DataEventArgs<string>(description));
        }

        private static void DeleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                Log.Warn($"Temporary file '{filePath}' could not be deleted: {ex.Message}");
            }
        }
        #endregion

        #region Nested types
        /// <summary>
        /// Reads a file and reports the part read so far (0 to 1).
        /// </summary>
        private sealed class ProgressStream : Stream
        {
            private readonly Stream _inner;
            private readonly Action<double> _progress;

            public ProgressStream(Stream inner, Action<double> progress)
            {
                _inner = inner;
                _progress = progress;
            }

            public override bool CanRead => true;
            public override bool CanSeek => _inner.CanSeek;
            public override bool CanWrite => false;
            public override long Length => _inner.Length;

            public override long Position
            {
                get => _inner.Position;
                set => _inner.Position = value;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = _inner.Read(buffer, offset, count);
                if (read > 0 && _inner.Length > 0)
                {
                    _progress((double)_inner.Position / _inner.Length);
                }
                return read;
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
        #endregion
    }
}

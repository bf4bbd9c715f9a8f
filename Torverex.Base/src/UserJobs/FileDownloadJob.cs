using Torverex.Base.UserAccess;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace UserJobs
{
    /// <summary>
    /// Copies a file from an http(s) or file URI to a path in the user storage. Progress runs from
    /// 0 to 1 when the source tells its length. A canceled or failed download leaves no file.
    /// </summary>
    internal sealed class FileDownloadJob : IUserJob, IFileDownloadJob
    {
        private static readonly HttpClient Client = new HttpClient();
        private const int BufferSize = 81920;

        private readonly IUserJobs _userJobs;
        private CancellationTokenSource _cts;
        private Action<IFileDownloadJob, double> _progressChangedAction;
        private Action<IFileDownloadJob> _completedAction;
        private Action<IFileDownloadJob> _canceledAction;
        private Action<IFileDownloadJob, string> _failedAction;

        public FileDownloadJob(Uri source, string destination, UserJobCreatorInternal creator, IUserJobs userJobs)
        {
            if (string.IsNullOrEmpty(destination)) throw new ArgumentException("The destination must not be null or empty.", nameof(destination));
            this.Source = source ?? throw new ArgumentNullException(nameof(source));
            this._userJobs = userJobs ?? throw new ArgumentNullException(nameof(userJobs));
            this.Destination = destination;
            this.Key = userJobs.GetNextId();
            this.Creator = creator;
            this.Status = UserJobStatusInternal.Pending;
            this.JobResult = new JobResult();
        }

        public int Key { get; }

        public int JobId => this.Key;

        public Uri Source { get; }

        public string Destination { get; }

        public UserJobCreatorInternal Creator { get; }

        public UserJobTypeInternal Type => UserJobTypeInternal.FileDownload;

        public double Progress { get; set; }

        public UserJobStatusInternal Status { get; set; }

        UserJobStatus IFileDownloadJob.Status => this.Status.ToUserJobStatus();

        public IJobResult JobResult { get; set; }

        public string StatusMessage => this.JobResult.Message;

        public void OnProgressChanged(Action<IFileDownloadJob, double> progressChangedAction)
        {
            this._progressChangedAction = progressChangedAction;
        }

        public void OnCompleted(Action<IFileDownloadJob> completedAction)
        {
            this._completedAction = completedAction;
        }

        public void OnCancelled(Action<IFileDownloadJob> canceledAction)
        {
            this._canceledAction = canceledAction;
        }

        public void OnFailed(Action<IFileDownloadJob, string> failedAction)
        {
            this._failedAction = failedAction;
        }

        public void Start()
        {
            this._userJobs.AddJob(this);
        }

        public void Cancel()
        {
            this._userJobs.CancelJob(this.Key);
        }

        public void Execute(CancellationTokenSource cts)
        {
            this._cts = cts;
            CancellationToken token = cts.Token;
            string directory = Path.GetDirectoryName(this.Destination);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            try
            {
                if (this.Source.IsFile)
                {
                    using (Stream input = File.OpenRead(this.Source.LocalPath))
                    {
                        this.Copy(input, input.Length, token);
                    }
                }
                else
                {
                    using (HttpResponseMessage response = Client.GetAsync(this.Source, HttpCompletionOption.ResponseHeadersRead, token).GetAwaiter().GetResult())
                    {
                        response.EnsureSuccessStatusCode();
                        using (Stream input = response.Content.ReadAsStream(token))
                        {
                            this.Copy(input, response.Content.Headers.ContentLength ?? -1, token);
                        }
                    }
                }
            }
            catch
            {
                File.Delete(this.Destination);
                throw;
            }
        }

        public void InvokeJobCompleted()
        {
            this.JobResult.Message = "The file download completed.";
            this._completedAction?.Invoke(this);
        }

        public void InvokeJobCanceled()
        {
            this.JobResult.Message = "The file download was cancelled.";
            this._canceledAction?.Invoke(this);
        }

        public void InvokeJobFailed(string jobFailedMessage)
        {
            this.JobResult.Message = jobFailedMessage;
            this._failedAction?.Invoke(this, jobFailedMessage);
        }

        public void Dispose()
        {
            this._cts?.Cancel();
        }

        private void Copy(Stream input, long length, CancellationToken token)
        {
            var buffer = new byte[BufferSize];
            long copied = 0;
            using (Stream output = File.Create(this.Destination))
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    output.Write(buffer, 0, read);
                    copied += read;
                    if (length > 0)
                    {
                        this.Progress = (double)copied / length;
                        this._progressChangedAction?.Invoke(this, this.Progress);
                    }
                }
            }
        }
    }
}

/*
 * Runs a video transcode as a child process of an external command-line tool and reports its
 * progress and completion through events. StartEncode first raises a prepare event that can veto
 * the run, then calls the subclass's OnStartEncode to launch the tool. OnProgressUpdate, once
 * hooked to some periodic source, either reports a percentage parsed from the tool's window title
 * or finishes the run. A run can finish through that poll, through the process Exited handler or
 * through Cancel. The _isCompleted flag, checked under _lockObject by both Cancel and
 * OnAsyncCompleted, keeps those paths from raising the completed events twice. WaitForCompletion
 * blocks on a ManualResetEvent that is set by completion, cancellation, termination or disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using log4net;

namespace Torverex.Content.MediaLibrary
{
    public abstract class VideoEncoder : IDisposable
    {
        /// <summary>
        /// Created on first use by the Log property.
        /// </summary>
        private ILog _log;

        protected bool _isDisposed;
        protected string _libraryRootPath;
        /// <summary>
        /// Starts unsignaled, and WaitForCompletion blocks on it. Dispose sets it and then disposes
        /// it, which is why the completion paths check _isDisposed before calling Set.
        /// </summary>
        protected ManualResetEvent _completeEvent = new ManualResetEvent(false);
        /// <summary>
        /// Guards _isEncoding, _isCompleted and the final Set of _completeEvent, so that the
        /// progress poll, Cancel and the Exited handler don't interleave.
        /// </summary>
        protected object _lockObject = new object();
        protected bool _isEncoding;
        /// <summary>
        /// Volatile because it is written on the process Exited thread and read from other threads.
        /// </summary>
        private volatile bool _hasErrors;
        private bool _isCancelled;
        private string _name;
        private string _id;
        private string _parentId;
        private string _sourceFilePath;

        /// <summary>
        /// This event is fired just before the encoding process is started. Attach an event handler to perform any
        /// check/transformation on the encoder parameters or prevent the encoding operation from ever starting.
        /// </summary>
        public event EventHandler<PrepareVideoEncodeEventArgs> PrepareVideoEncoding;

        public event ProgressChangedEventHandler ProgressChanged;

        public event AsyncCompletedEventHandler AsyncCompleted;

        public event AsyncCompletedEventHandler VideoAsyncCompleted;

        /// <summary>
        /// When name is null or empty, it falls back to the source file name without extension, so
        /// "C:\clips\intro.mp4" gives "intro".
        /// </summary>
        protected VideoEncoder(string libraryRootPath, string parentId, string name, string sourceFilePath, string id)
        {
            _isDisposed = false;
            _isEncoding = false;
            _isCancelled = false;

            _libraryRootPath = libraryRootPath;
            _parentId = parentId;
            _name = name;
            _sourceFilePath = sourceFilePath;
            _id = id;

            if (string.IsNullOrEmpty(_name))
            {
                _name = Path.GetFileNameWithoutExtension(_sourceFilePath);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Terminate any pending transcode (if any), cleanup resources.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                // The flag is set before any cleanup, so a second Dispose does nothing. The event
                // is set before it is disposed, so any thread in WaitForCompletion is released.
                _isDisposed = true;
                if (disposing)
                {
                    Cleanup();
                    _completeEvent.Set();
                    _completeEvent.Dispose();
                }
            }
        }

        #region Properties

        public bool IsCancelled
        {
            get { return _isCancelled; }
            protected set { _isCancelled = value; }
        }

        public string Name
        {
            get { return _name; }
            protected set { _name = value; }
        }

        public string Id
        {
            get { return _id; }
            protected set { _id = value; }
        }

        public string ParentId
        {
            get { return _parentId; }
            protected set { _parentId = value; }
        }

        public string SourceFilePath
        {
            get { return _sourceFilePath; }
            protected set { _sourceFilePath = value; }
        }

        public bool HasErrors
        {
            get { return _hasErrors; }
            protected set { _hasErrors = value; }
        }

        public bool IsEncoding
        {
            get { return _isEncoding; }
        }

        /// <summary>
        /// Gets the log for this service.
        /// </summary>
        /// <value>The log.</value>
        public ILog Log
        {
            // GetCurrentMethod inside this getter yields VideoEncoder as the declaring type, so
            // the logger is named for the base class whatever the subclass.
            get { return _log ?? (_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType)); }
        }

        #endregion

        #region Methods

        public abstract void StopEncode();

        public abstract bool IsCompleted();

        /// <summary>
        /// Returns whether the run actually started. StartEncode passes this value straight back to
        /// its caller.
        /// </summary>
        protected abstract bool OnStartEncode();

        protected abstract void Cleanup();

        protected abstract void Cancel();


        /// <summary>
        /// Expected as a percentage. OnProgressUpdate converts it with Convert.ToInt32, which
        /// rounds half to even, so 42.5 becomes 42.
        /// </summary>
        protected abstract double GetProgress();

        protected abstract void OnAsyncCompleted(bool cancel);
        #endregion

        #region Delegates

        /// <summary>
        /// Just before starting the encoding process, a "prepare" event is fired. This allows
        /// to tweak the transcoding parameters at the very last moment, or to prevent the encoding
        /// from ever starting by setting the CancelRequested flag inside the eventhandler.
        /// </summary>
        /// <returns>False if prepare event blocked the transcoding operation.</returns>
        public bool StartEncode()
        {
            // Fire PrepareVideoEncoding event
            var eventArgs = new PrepareVideoEncodeEventArgs();
            OnPrepareVideoEncoding(eventArgs);
            // A handler that set CancelRequested stops the run here. It is marked cancelled and
            // its error flag is copied, then both completed events fire with Cancelled true and an
            // InvalidDataException naming the source file. VideoAsyncCompleted fires first.
            if (eventArgs.CancelRequested)
            {
                // prepare event blocked the transcoding operation
                IsCancelled = true;
                HasErrors = eventArgs.HasError;
                var args = new AsyncCompletedEventArgs(new InvalidDataException(
                    string.Format(Lang.MediaEncodeErrorInvalidInputFile, SourceFilePath)), true, null);
                FireVideoAsyncCompleted(args);
                FireAsyncCompleted(args);
                return false;
            }
            return OnStartEncode();
        }

        /// <summary>
        /// Called periodically indicate progress update.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnProgressUpdate(object sender, EventArgs args)
        {
            // The same lock is held by Cancel, so a cancel can't run between the completion check
            // and the progress read.
            lock (_lockObject)
            {
                // IsCompleted is true only after a clean exit with code 0, or after disposal. A
                // nonzero exit is finished by the Exited handler instead. OnAsyncCompleted's own
                // _isCompleted check makes later polls after completion harmless.
                if (IsCompleted())
                {
                    _isEncoding = false;
                    OnAsyncCompleted(IsCancelled);
                    return;
                }

                OnProgressChanged(Convert.ToInt32(GetProgress()));
            }
        }

        /// <summary>
        /// Blocks until async transcode thread is terminated
        /// </summary>
        public void WaitForCompletion()
        {
            _completeEvent.WaitOne();
        }

        /// <summary>
        /// Cancels the run and releases any WaitForCompletion waiter.
        /// </summary>
        public void OnTerminateEvent(object sender, EventArgs args)
        {
            Cancel();
            _completeEvent.Set();
        }

        public void OnCancelEvent(object sender, CancelEventArgs args)
        {
            // Only acts when the sender actually asks for cancellation.
            if (args.Cancel)
            {
                Cancel();
            }
        }

        #endregion

        #region Events

        protected void FireAsyncCompleted(AsyncCompletedEventArgs args)
        {
            if (AsyncCompleted != null)
                AsyncCompleted(this, args);
        }

        protected void FireVideoAsyncCompleted(AsyncCompletedEventArgs args)
        {
            if (VideoAsyncCompleted != null)
                VideoAsyncCompleted(this, args);
        }

        protected void OnProgressChanged(int percentage)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, new ProgressChangedEventArgs(percentage, null));
        }

        protected virtual void OnPrepareVideoEncoding(PrepareVideoEncodeEventArgs e)
        {
            // The delegate is copied to a local, so an unsubscribe between the null check and the
            // call can't leave a null to invoke.
            var handler = PrepareVideoEncoding;
            if (handler != null) handler(this, e);
        }

        #endregion
    }

    /// <summary>
    /// Runs the external encoder executable and turns its exit code and the XML info file it writes
    /// into the completion result.
    /// </summary>
    public class VideoEncoderExternal : VideoEncoder
    {
        /// <summary>
        /// This static field hides the inherited Log property inside this class, so messages logged
        /// here go to a logger named for VideoEncoderExternal.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _externalToolPath;
        private readonly string _transcodedFilePath;
        /// <summary>
        /// The three sizes are passed verbatim as -w, -h and -r. Per the constructor docs, 0 means
        /// automatic.
        /// </summary>
        private readonly int _fixedWidth;
        private readonly int _fixedHeight;
        private readonly int _fixedBitrate;

        /// <summary>
        /// Evaluated when the encode starts rather than at construction, so a change to the setting
        /// made before StartEncode still applies.
        /// </summary>
        private readonly Func<bool> _getSmoothenVideo;

        /// <summary>
        /// Null before start and again after the Exited handler disposes it. Every reader copies it
        /// into a local first, because the handler may null it on another thread.
        /// </summary>
        private Process _encoder;

        /// <summary>
        /// Set once, by whichever of Cancel or OnAsyncCompleted gets there first. It blocks the
        /// completed events from a second firing.
        /// </summary>
        private volatile bool _isCompleted;

        /// <summary>
        /// VideoEncoderExternal class constructor.
        /// </summary>
        /// <param name="libraryRootPath">the path of the Library directory</param>
        /// <param name="externalToolPath">the path of the external encoder executable</param>
        /// <param name="parentId">the ParentElement ID</param>
        /// <param name="name">the Video element name</param>
        /// <param name="sourceFilePath">the path of the original video file</param>
        /// <param name="id">the element id</param>
        /// <param name="transcodedFilePath">the transcoded output file path</param>
        /// <param name="fixedWidth">width of the video output (or 0 for automatic)</param>
        /// <param name="fixedHeight">height of the video output (or 0 for automatic)</param>
        /// <param name="fixedBitrate">bitrate of the video output (or 0 for automatic)</param>
        /// <param name="getSmoothenVideo">selects smooting filter</param>
        public VideoEncoderExternal(string libraryRootPath, string externalToolPath, string parentId,
            string name, string sourceFilePath, string id, string transcodedFilePath, int fixedWidth,
            int fixedHeight, int fixedBitrate, Func<bool> getSmoothenVideo)
            : base(libraryRootPath, parentId, name, sourceFilePath, id)
        {
            _externalToolPath = externalToolPath;
            _transcodedFilePath = transcodedFilePath;
            _fixedWidth = fixedWidth;
            _fixedHeight = fixedHeight;
            _fixedBitrate = fixedBitrate;
            _getSmoothenVideo = getSmoothenVideo;

            _encoder = null;
        }

        #region Public methods

        /// <summary>
        /// Disposing is terminal: the process is asked to close, waiters are released and this
        /// instance can't encode again.
        /// </summary>
        public override void StopEncode()
        {
            Dispose();
        }

        public override bool IsCompleted()
        {
            if (_isDisposed)
            {
                return true;
            }

            try
            {
                var p = _encoder;
                // A run that exits with a nonzero code is not counted as completed here.
                return p != null && p.HasExited && p.ExitCode==0;
            }
            catch (InvalidOperationException)
            {
                // HasExited and ExitCode throw when the process never started or was already
                // disposed. Both cases count as not completed.
                return false;
            }
        }

        public event EventHandler CancelFromExternal;

        #endregion Public methods

        #region Encoding methods
        protected override bool OnStartEncode()
        {
            // A cancel that arrives before the start keeps the tool from being launched at all.
            if (IsCancelled)
                return false;

            try
            {
                // With smoothing on, source a.mp4, output b.mp4, 640x360 and 800, the arguments
                // are -i "a.mp4" -o "b.mp4" -s -w 640 -h 360 -r 800. The quotes keep paths
                // containing spaces intact.
                var smoothenVideo = _getSmoothenVideo()
                    ? " -s" : string.Empty;

                _encoder = new Process
                               {
                                   StartInfo = new ProcessStartInfo(_externalToolPath, 
                                   $"-i \"{SourceFilePath}\" -o \"{_transcodedFilePath}\"{smoothenVideo} -w {_fixedWidth} -h {_fixedHeight} -r {_fixedBitrate}"),
                                   EnableRaisingEvents = true
                               };
                // The handler is attached before Start, with EnableRaisingEvents set, so even a
                // tool that exits at once still raises Exited.
                _encoder.Exited += _encoder_Exited;
                _isEncoding = _encoder.Start();

                return _isEncoding;
            }
            catch (Exception)
            {
                // Any failure while building or starting the process returns false without raising
                // any completed event.
                return false;
            }
        }

        /// <summary>
        /// CloseMainWindow only asks the tool to close its main window. Marking the run cancelled
        /// first means the Exited path then reports it as cancelled, without collecting results.
        /// </summary>
        protected override void Cleanup()
        {
            try
            {
                Process p = _encoder;
                if (p != null && !p.HasExited)
                {
                    IsCancelled = true;
                    p.CloseMainWindow();
                }
            }
            catch (Exception)
            {
                IsCancelled = true;
            }
        }

        protected override void Cancel()
        {
            lock (_lockObject)
            {
                // The run is flagged as cancelled before anything else, so a completion racing
                // with this call still passes cancel as true.
                IsCancelled = true;
                if (_isEncoding)
                {
                    _isEncoding = false;
                    try
                    {
                        Process p = _encoder;
                        if (p != null && !p.HasExited)
                        {
                            p.CloseMainWindow();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // do not send the event more than once
                if (_isCompleted)
                    return;
                _isCompleted = true;
            }

            // The events fire outside the lock, so other threads are not held up on _lockObject
            // while subscribers run.
            var args =
                new AsyncCompletedEventArgs(new OperationCanceledException(Lang.MediaEncodeErrorCancelled),
                                            true, null);
            FireVideoAsyncCompleted(args);
            FireAsyncCompleted(args);
            
            lock (_lockObject)
            {
                // Once disposed, the event has already been set and disposed by Dispose, so
                // setting it again is skipped.
                if (_isDisposed)
                {
                    return;    
                }    
                _completeEvent.Set();
            }
        }

        /// <summary>
        /// Parses the percentage shown in the tool's window title. For "Encoding - 42.5%", the last
        /// '-' is at index 9. Substring(11, 4) skips the "- " and drops the "%", giving "42.5",
        /// which parses to 42.5.
        /// </summary>
        protected override double GetProgress()
        {
            lock (_lockObject)
            {
                string windowTitle = null;

                Process p = _encoder;
                try
                {
                    if (p != null && !p.HasExited)
                    {
                        // Refresh discards the cached process information, so MainWindowTitle is
                        // read fresh on each poll.
                        p.Refresh();
                        windowTitle = p.MainWindowTitle;
                    }
                }
                catch (Exception)
                {
                    return 0.0d;
                }

                // A missing title, an exited process, or a title without a trailing % all report
                // 0.
                if (windowTitle == null || !windowTitle.EndsWith("%", StringComparison.Ordinal))
                {
                    return 0.0d;
                }
                // retrieve progress from title
                var index = windowTitle.LastIndexOf('-');
                if (index == -1)
                {
                    return 0.0d;
                }

                double progress;
                if (
                    !double.TryParse(windowTitle.Substring(index + 2, windowTitle.Length - index - 3),
                                     NumberStyles.Float, CultureInfo.InvariantCulture,
                                     out progress))
                {
                    return 0.0d;
                }

                return progress;
            }
        }

        protected override void OnAsyncCompleted(bool cancel)
        {
            lock (_lockObject)
            {
                // do not send the event more than once
                if (_isCompleted)
                    return;

                _isCompleted = true;
            }

            Dictionary<string, object> asyncCompletedParam = null;

            // A local copy is taken because the Exited handler nulls the field after this method
            // returns.
            Process p = _encoder;

            // A cancelled run or a missing process skips result collection, so the event carries a
            // null UserState.
            if (!cancel && p != null)
            {
                try
                {
                    var videoInfo = GetVideoInfo();
                    // When the XML info file is missing or unreadable, no thumbnail or result is
                    // built. Only the exit code then decides HasErrors.
                    if (videoInfo != null)
                    {
                        var vi = videoInfo.GetValueOrDefault();
                        var file = new FileInfo(_transcodedFilePath);
                        if (file.Exists && file.Length > 0)
                        {
                            // The thumbnail creation is tried up to 5 times, with a 100 ms sleep
                            // after each failure. That adds up to at most 500 ms of sleeping
                            // before the check below.
                            const int thumbnailCreationRetryCount = 5;
                            var thumbnail = Path.Combine(_libraryRootPath, @"Thumbnails\Video_" + Id + @".jpg");
                            for (var i = 0; i < thumbnailCreationRetryCount; ++i)
                            {
                                // Thumbnail image
                                bool created = Util.CreateVideoThumbnailFile(vi, thumbnail, 64, 48);
                                if (created)
                                {
                                    break;
                                }
                                Thread.Sleep(100);
                            }

                            // This checks that the file exists rather than the call's result, so a
                            // thumbnail already on disk also counts as success.
                            if (!File.Exists(thumbnail))
                            {
                                Log.Error(string.Format(Lang.MediaEncodeErrorInvalidThumbnail, SourceFilePath));
                                HasErrors = true;
                            }
                            else
                            {
                                // This becomes the UserState of the completed event. It holds the
                                // exit code so that receivers can see code 2.
                                asyncCompletedParam = new Dictionary<string, object>
                                {
                                    {VideoElement.NamePath, Name},
                                    {VideoElement.IdPath, Id},
                                    {VideoElement.SourceFilePathPath, vi.SourceFilePath},
                                    {VideoElement.FilePathPath, vi.TranscodedFilePath},
                                    {VideoElement.ThumbnailPathPath, thumbnail},
                                    {VideoElement.WidthPath, vi.Width},
                                    {VideoElement.HeightPath, vi.Height},
                                    {VideoElement.OriginalWidthPath, vi.OriginalWidth},
                                    {VideoElement.OriginalHeightPath, vi.OriginalHeight},
                                    {VideoElement.FrameRatePath, vi.FrameRate},
                                    {VideoElement.DurationPath, vi.Duration},
                                    {VideoElement.Transcoded, File.Exists(vi.TranscodedFilePath)},
                                    {ElementInformation.ParentIdPath, ParentId},
                                    {ElementInformation.ExitCodePath, p.ExitCode}
                                };
                            }
                        }
                        else
                        {
                            Log.Error(string.Format(Lang.MediaEncodeErrorEmptyVideo, SourceFilePath));
                            HasErrors = true;
                        }
                    }

                    // exit code 0: OK, 1: error, 2: codec change needed
                    HasErrors = HasErrors || (p.ExitCode != 0 && p.ExitCode != 2);
                    // Code 2 is not counted as an error. It raises CancelFromExternal instead.
                    if (p.ExitCode == 2)
                    {
                        if (CancelFromExternal != null)
                            CancelFromExternal(this, EventArgs.Empty);
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading the results marks the run as failed rather than
                    // letting the exception escape the Exited thread.
                    HasErrors = true;
                }
            }

            // fire the completed event
            var args = new AsyncCompletedEventArgs(HasErrors
                                                    ? new InvalidOperationException(Lang.MediaEncoderError)
                                                    : null,
                                                cancel, asyncCompletedParam);

            FireVideoAsyncCompleted(args);
            FireAsyncCompleted(args);

            lock (_lockObject)
            {
                if (_isDisposed)
                {
                    return;    
                }    
                _completeEvent.Set();
            }
        }

        #endregion Encoding methods

        #region Private methods
        private void _encoder_Exited(object sender, EventArgs e)
        {
            // Runs on the thread that raises Exited. It reports completion first and then
            // detaches, disposes and nulls the process, so later polls see no process.
            OnAsyncCompleted(IsCancelled);
            // Cleanup resource
            if (_encoder != null)
            {
                _encoder.Exited -= _encoder_Exited;
                _encoder.Dispose();
                _encoder = null;
            }
        }

        private VideoInfo? GetVideoInfo()
        {
            // The tool writes its metadata next to the output, so out.mp4 is paired with
            // out.mp4.xml.
            var infoFile = new FileInfo(_transcodedFilePath + @".xml");
            if (!infoFile.Exists) return null;

            var input = new ExternalVideoInfo();
            try
            {
                using (var stream = infoFile.OpenRead())
                {
                    var reader = new System.Xml.Serialization.XmlSerializer(typeof(ExternalVideoInfo));
                    // CheckCharacters is off, so characters that are invalid in XML don't abort
                    // parsing.
                    using (var xmlReader = System.Xml.XmlReader.Create(stream, new System.Xml.XmlReaderSettings() { CheckCharacters = false }))
                    {
                        input = (ExternalVideoInfo)reader.Deserialize(xmlReader);
                    }
                }
                
                //  Try to delete the file
                try
                {
                    // The info file is deleted after a successful read. A failure to delete is
                    // ignored and doesn't discard the result.
                    infoFile.Delete();
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
                // Any failure to open or deserialize the file yields no video info.
                return null;
            }

            // A null deserialization result becomes an empty nullable. Otherwise the parsed sizes,
            // frame rate and duration are combined with this encoder's name and paths.
            return input == null ?
                new Nullable<VideoInfo>()
                : new VideoInfo(Name, SourceFilePath, _transcodedFilePath, input.Width, input.Height,
                    input.OriginalWidth, input.OriginalHeight, input.Framerate, input.Duration);
        }

        #endregion Private methods
    }
}

/*
 * Runs one video encode through a VideoLibraryEncodeWrapper and reports the outcome through the
 * base class's completion events. OnStartEncode creates and starts the wrapper. Progress,
 * completion checks, cancel and cleanup all read or change that same wrapper field under
 * _syncLock. The base class's _lockObject guards the cancel state and the completion event. When
 * an encode ends without being cancelled, OnAsyncCompleted checks the result, verifies the output
 * file, makes a thumbnail and hands a dictionary of video details to the handlers. Every path that
 * reports an outcome fires FireVideoAsyncCompleted, then FireAsyncCompleted, then sets
 * _completeEvent unless the object is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using log4net;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    ///     Class to handle all the video encoding
    /// </summary>
    public class VideoEncoderInternal : VideoEncoder
    {
        /// <summary>
        /// Copied from the constructor and passed unchanged to
        /// VideoLibraryEncodeWrapper.CreateInstance on each start.
        /// </summary>
        private readonly string
            _name,
            _sourceFilePath,
            _transcodedFilePath;

        /// <summary>
        /// Output size and bitrate are handed to the wrapper as given, with no range check here.
        /// </summary>
        private readonly int
            _fixedWidth,
            _fixedHeight,
            _fixedBitrate;

        /// <summary>
        /// Guards _encodeWrapper. Cancel takes _lockObject and then this lock, so code holding
        /// _syncLock must not wait on _lockObject.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Null before a start and after Cleanup, and non-null while an encode exists; IsCompleted
        /// and GetProgress treat null as not done and zero.
        /// </summary>
        private VideoLibraryEncodeWrapper _encodeWrapper;

        private static readonly ILog _log = LogManager.GetLogger("VideoEncoderInternal");

        public VideoEncoderInternal(
            string libraryRootPath,
            string parentId,
            string name,
            string sourceFilePath,
            string id,
            string transcodedFilePath,
            int fixedWidth,
            int fixedHeight,
            int fixedBitrate)
            : base(libraryRootPath, parentId, name, sourceFilePath, id)
        {
            _name = name;
            _sourceFilePath = sourceFilePath;
            _transcodedFilePath = transcodedFilePath;
            _fixedWidth = fixedWidth;
            _fixedHeight = fixedHeight;
            _fixedBitrate = fixedBitrate;
        }

        protected override bool OnStartEncode()
        {
            // A cancelled encoder, or one that already has a wrapper, refuses a second start.
            if(IsCancelled || _encodeWrapper != null)
                return false;

            VideoLibraryEncodeWrapper encodeWrapper;

            lock(_syncLock)
            {
                // The local copy lets the failure branch below run outside _syncLock.
                encodeWrapper = _encodeWrapper = VideoLibraryEncodeWrapper.CreateInstance(
                    _name,
                    _sourceFilePath,
                    _transcodedFilePath,
                    _fixedWidth,
                    _fixedHeight,
                    _fixedBitrate);

                if(_encodeWrapper != null)
                {
                    // _isEncoding is set before StartEncoding so a Cancel arriving later knows it
                    // must call CancelEncoding.
                    _isEncoding = true;
                    _encodeWrapper.StartEncoding();
                }
            }

            // A null wrapper means the input could not be opened, so the error is reported at once
            // instead of through OnAsyncCompleted.
            if(encodeWrapper == null)
            {
                // Run on an early out.
                var inFile = string.Format(Content.Resources.KS.MediaEncodeErrorInvalidInputFile, SourceFilePath);
                _log.Error(inFile);

                var exception = new InvalidDataException(inFile);

                HasErrors = true;

                // The cancelled flag is true here, so handlers see the failure the same way as a
                // cancel carrying an exception.
                var e = new AsyncCompletedEventArgs(exception, true, null);

                FireVideoAsyncCompleted(e);
                FireAsyncCompleted(e);

                lock(_lockObject)
                {
                    if(!_isDisposed)
                        _completeEvent.Set();
                }

                return false;
            }

            return true;
        }


        public override void StopEncode()
        {
            // CancelEncoding is skipped once the wrapper reports it is done, but Dispose runs in
            // both cases.
            if(!IsCompleted())
                _encodeWrapper?.CancelEncoding();

            Dispose();
        }

        public override bool IsCompleted()
        {
            // After disposal the encoder reports done, whatever the wrapper state was.
            if(_isDisposed)
                return true;

            lock(_syncLock)
            {
                return _encodeWrapper != null && _encodeWrapper.IsCompleted;
            }
        }

        protected override void Cleanup()
        {
            lock(_syncLock)
            {
                if(_encodeWrapper != null)
                {
                    _encodeWrapper.Dispose();
                    _encodeWrapper = null;
                }
            }
        }

        protected override void Cancel()
        {
            lock(_lockObject)
            {
                // Setting IsCancelled makes any later OnStartEncode return false.
                IsCancelled = true;

                if(_isEncoding)
                {
                    // Clearing the flag first means a repeated Cancel does not call CancelEncoding
                    // again.
                    _isEncoding = false;
                    lock(_syncLock)
                    {
                        _encodeWrapper?.CancelEncoding();
                    }
                }
            }

            // Cancel reports its own completion with an OperationCanceledException, separately
            // from OnAsyncCompleted.
            var e = new AsyncCompletedEventArgs(new OperationCanceledException("Encoding Cancelled"), true, null);

            FireVideoAsyncCompleted(e);
            FireAsyncCompleted(e);

            lock(_lockObject)
            {
                if(!_isDisposed)
                    _completeEvent.Set();
            }
        }



        #region EncodeWrapper proxy methods

        protected override double GetProgress()
        {
            // Stays 0 when no wrapper exists, before a start or after Cleanup.
            var progress = 0d;

            lock(_syncLock)
            {
                if(_encodeWrapper != null)
                    progress = _encodeWrapper.Progress;
            }

            return progress;
        }

        #endregion


        protected override void OnAsyncCompleted(bool cancel)
        {
            // A cancelled run reports nothing here, because Cancel fires the completion itself.
            if(cancel) return;

            Dictionary<string, object> data = null;

            lock(_syncLock)
            {
                if(_encodeWrapper != null)
                {
                    if(_encodeWrapper.LastResult != VideoLibraryEncodingResult.ErrNone)
                    {
                        _log.Error(string.Format(
                            "VideoEncoder.OnAsyncCompleted: source file = {0} + result: {1}",
                            SourceFilePath,
                            _encodeWrapper.LastResult));

                        // Any result other than OK, a cancelled one included, is counted as an
                        // error, so the completion below carries an exception for it.
                        HasErrors = true;
                    }
                }
                else
                {
                    // Reaching completion without a wrapper counts as a failure.
                    HasErrors = true;
                }

                if(!HasErrors && _encodeWrapper != null)
                {
                    var info = _encodeWrapper.VideoInfo;

                    try
                    {
                        var fileInfo = new FileInfo(info.TranscodedFilePath);

                        // A missing or zero-length output file is treated as a failed encode, even
                        // when the wrapper reported success.
                        if(fileInfo.Exists && fileInfo.Length > 0)
                        {
                            const int Limit = 5;

                            // The thumbnail goes to <libraryRoot>/_MediaThumb/<Id>.png.
                            var thumbnailFile = Path.Combine(_libraryRootPath, "_MediaThumb", Id + ".png");
                            
                            // Up to five attempts, with a 100 ms sleep after each failed one. If
                            // the third call succeeds, the loop has waited 200 ms; five failures
                            // cost 500 ms.
                            for(var i = 0; i < Limit && !Util.CreateVideoThumbnailFile(info, thumbnailFile, 64, 48); i++)
                                Thread.Sleep(100);

                            // Success is judged by whether the file exists, not by the return
                            // value of the last attempt.
                            if(!File.Exists(thumbnailFile))
                            {
                                _log.Error(string.Format(Content.Resources.KS.MediaEncodeErrorInvalidThumbnail, SourceFilePath));
                                HasErrors = true;
                            }
                            else
                            {
                                // Built only when every check passed, so handlers get null data
                                // for any failed import.
                                data = new Dictionary<string, object>
                                {
                                    {"name", Name},
                                    {"key", Id},
                                    {"sourceFilePath", info.SourceFilePath},
                                    {"transcodedFilePath", info.TranscodedFilePath},
                                    {"thumbnailFile", thumbnailFile},
                                    {"width", info.Width},
                                    {"height", info.Height},
                                    {"originalWidth", info.OriginalWidth},
                                    {"originalHeight", info.OriginalHeight},
                                    {"originalFrameRate", info.FrameRate},
                                    {"duration", info.Duration},
                                    {"validTranscode", File.Exists(info.TranscodedFilePath)},
                                    {"parentId", ParentId},
                                    {"result", _encodeWrapper.LastResult},
                                };
                            }
                        }
                        else
                        {
                            _log.Error(string.Format(Content.Resources.KS.MediaEncodeErrorEmptyVideo, SourceFilePath));
                            HasErrors = true;
                        }
                    }
                    catch(ArgumentException ex)
                    {
                        HasErrors = true;
                        _log.Error(
                            string.Format(Content.Resources.KS.MediaEncodeErrorInvalidChars, 
                                SourceFilePath, info.TranscodedFilePath),
                            ex);
                    }
                }
            }

            // The cancelled flag mirrors HasErrors. With errors, the args carry the exception and
            // null data; without errors, they carry no exception and the details dictionary.
            var e = new AsyncCompletedEventArgs((HasErrors ? new InvalidOperationException(Content.Resources.KS.InvalidOperationUnableToImportVideo) : null), HasErrors, data);

            FireVideoAsyncCompleted(e);
            FireAsyncCompleted(e);

            // Setting the event under _lockObject and only when not disposed releases anyone
            // waiting without touching a disposed handle.
            lock(_lockObject)
            {
                if(!_isDisposed)
                    _completeEvent.Set();
            }
        }
    }
}

/*
 * Runs queued video encoders one at a time on its own process loop, fed through an input channel.
 * For each encoder it starts encoding. If that succeeds, it links the encoder to the terminate
 * event, polls progress every 500 ms on a helper thread and waits for completion. Afterwards it
 * stops the helper, unlinks the encoder and calls StopEncode in every case. Dispose stops the
 * helper, raises the terminate event for a running encoder, then terminates the process and
 * disposes the channel.
 */
using System;
using System.Threading;
using Torverex.Base.Threading;
using log4net;

namespace Torverex.Content.MediaLibrary
{
    internal sealed class VideoEncoderBatch : KpnProcess, IDisposable
    {
        private Thread _thread;
        /// <summary>
        /// This field is volatile so the progress thread sees the stop request written by another
        /// thread.
        /// </summary>
        private volatile bool _stopReporting;
        private bool _isDisposed;
        /// <summary>
        /// Carries the start result from EncodeBatchStart to EncodeBatchWait, so cleanup runs only
        /// for encoders that started.
        /// </summary>
        private bool _encodeStarted;

        private readonly KpnChannel<VideoEncoder> _inputChannel;

        public VideoEncoderBatch() :
            base("VideoEncoderBatch", ThreadPriority.Normal)
        {
            _inputChannel = CreateChannel<VideoEncoder>();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private event EventHandler OnTerminate;

        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    KillProgressThread();
                    OnTerminate?.Invoke(this, EventArgs.Empty);
                    Terminate(true);

                    InputChannel.Dispose();
                }
                _isDisposed = true;
            }
        }

        public KpnChannel<VideoEncoder> InputChannel
        {
            get { return _inputChannel; }
        }

        protected override void Process()
        {
            while (!IsTerminated)
            {
                // A null from the channel is skipped, and the loop checks IsTerminated again.
                var encoder = Receive(InputChannel);
                if (encoder != null)
                {
                    EncodeBatchStart(encoder);
                    EncodeBatchWait(encoder);
                }
            }
        }

        private void EncodeBatchStart(VideoEncoder encoder)
        {
            _encodeStarted = encoder.StartEncode();
            if (_encodeStarted)
            {
                OnTerminate += encoder.OnTerminateEvent;
                StartProgressThread(encoder);
                encoder.WaitForCompletion();
            }
        }

        private void EncodeBatchWait(VideoEncoder encoder)
        {
            if (_encodeStarted)
            {
                _encodeStarted = false;
                KillProgressThread();
                OnTerminate -= encoder.OnTerminateEvent;
            }
            encoder.StopEncode();
        }

        private void StartProgressThread(VideoEncoder encoder)
        {
            KillProgressThread();
            _stopReporting = false;
            _thread = new Thread(threadMain);
            _thread.Start();
            return;

            void threadMain()
            {
                while (!_stopReporting)
                {
                    encoder.OnProgressUpdate(null, EventArgs.Empty);
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Join blocks until the progress loop sees the flag, which can take up to one 500 ms sleep
        /// plus one progress callback.
        /// </summary>
        private void KillProgressThread()
        {
            if (_thread != null)
            {
                _stopReporting = true;
                _thread.Join();
                _thread = null;
            }
        }
    }
}

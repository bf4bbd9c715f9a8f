using System;
using System.Threading;
using Torverex.Base.Threading;

namespace Torverex.Content.MediaLibrary
{

  /// <summary>
  /// Consumer of the encoding tasks.
  /// </summary>
  internal class EncodeVideosThread : KpnProcess, IDisposable
  {
    /// <summary>
    /// Runs one encoder at a time, in the order they arrive on InputChannel.
    /// </summary>
    public EncodeVideosThread()
      : base("Encode Video Thread", ThreadPriority.Normal)
    {
      InputChannel = CreateChannel<VideoEncoder>();
    }

    private Thread _encodingProgessThread;
    private volatile bool _terminateEncodingProgessThread;
    private bool _isDisposed;
    private bool _isEncoding;

    private event EventHandler TerminateEvent;

    /// <summary>
    /// Channel to add a new encoder.
    /// </summary>
    public KpnChannel<VideoEncoder> InputChannel { get; }

    /// <summary>
    /// Release resources.
    /// </summary>
    /// <param name="isDisposing">Indicates whether the instance is being disposed.</param>
    private void Dispose(bool isDisposing)
    {
      if (!_isDisposed)
      {
        if (isDisposing)
        {
          // this stops the encoding progress thread
          StopEncodingProgressThread();
          // inform the worker thread to stop
          TerminateEvent?.Invoke(this, EventArgs.Empty);
          // Terminate this process too
          Terminate(true);
          // close channel -> disposes all the containing VideoEncoders
          InputChannel.Dispose();
        }
        // This is set even when isDisposing is false, so a later Dispose(true) would skip the
        // cleanup.
        _isDisposed = true;
      }
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources. 
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// The thread's working method.
    /// </summary>
    protected override void Process()
    {
      // Receive can return null, which happens when there is no encoder, and the loop then checks
      // for termination again.
      while (!IsTerminated)
      {
        // Determine next 
        var encoder = Receive(InputChannel);

        if (encoder != null)
        {
          // StartEncode blocks until the encoder finishes, so StopEncode always follows the same
          // encoder, even when starting it failed.
          StartEncode(encoder);
          StopEncode(encoder);
        }
      }
    }

    private void StartEncode(VideoEncoder videoEncoder)
    {
      // Starts encoding, register for termination event, start encoding progress thread and wait for completion
      _isEncoding = videoEncoder.StartEncode();
      if (_isEncoding)
      {
        // Registered only after a successful start, so a terminate request reaches only an encoder
        // that is actually running.
        TerminateEvent += videoEncoder.OnTerminateEvent;
        StartEncodingProgressThread(videoEncoder);
        videoEncoder.WaitForCompletion();
      }
    }

    private void StopEncode(VideoEncoder videoEncoder)
    {
      // Received complete async event or thread terminated -> stop encoding
      if (_isEncoding)
      {
        _isEncoding = false;
        StopEncodingProgressThread();
        TerminateEvent -= videoEncoder.OnTerminateEvent;
      }
      // This runs on every path, including failed starts, so StopEncode on the encoder has to
      // allow being called when no encoding took place.
      videoEncoder.StopEncode();
    }

    /// <summary>
    /// Starts a thread to update the progress while the encoding task is running.
    /// </summary>
    private void StartEncodingProgressThread(VideoEncoder videoEncoder)
    {
      // stop active thread
      StopEncodingProgressThread();
      // The flag is volatile so the polling thread sees the change without locking; stopping takes
      // up to one 500 ms sleep before Join returns.
      _terminateEncodingProgessThread = false;
      _encodingProgessThread = new Thread(() =>
      {
        while (!_terminateEncodingProgessThread)
        {
          // Progress is polled every 500 ms rather than pushed, and sender is null.
          videoEncoder.OnProgressUpdate(null, EventArgs.Empty);
          Thread.Sleep(500);
        }
      });
      _encodingProgessThread.Start();
    }

    /// <summary>
    /// Stops the encoding progress thread.
    /// </summary>
    private void StopEncodingProgressThread()
    {
      if (_encodingProgessThread == null)
      {
        return;
      }

      _terminateEncodingProgessThread = true;
      _encodingProgessThread.Join();
      _encodingProgessThread = null;
    }
  }
}

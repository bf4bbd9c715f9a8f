/*
 * Wraps a library video source as a remote device: name, identifier, frame buffer and its change
 * events pass straight through, while enabling and playback go through guarded wrappers. Play,
 * Pause and Stop share one lock with Dispose and track PlaybackState locally, changing it only
 * when the source call succeeds. Toggling Enabled resynchronises PlaybackState from the source
 * through an overridable hook. After Dispose the device reports disabled and ignores further
 * Enabled changes.
 */
using System;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.Contracts.Enums;
using Torverex.VideoInput.LibraryWrapper;

namespace Torverex.VideoInput.DeviceManagement
{
    internal abstract class RemoteVideoSourceDevice : IRemoteVideoSourceDevice
    {
        protected readonly IVideoSource Source;
        /// <summary>
        /// Serialises playback calls with Dispose, so the source is not disposed in the middle of
        /// Play, Pause or Stop.
        /// </summary>
        protected readonly object _lockObject = new object();

        private bool _isDisposed;

        protected RemoteVideoSourceDevice(IVideoSource captureSource)
        {
            if (captureSource == null)
            {
                throw new ArgumentNullException(nameof(captureSource));
            }

            Source = captureSource;
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                // The flag is set before the lock is taken, so repeat calls skip the body and
                // Enabled stops forwarding even while a playback call still holds the lock.
                _isDisposed = true;

                lock (_lockObject)
                {
                    Source?.Dispose();
                }
            }
        }

        public string Identifier => Source.Identifier;

        public IVideoCaptureFormat CaptureFormat
        {
            get
            {
                IVideoCaptureDeviceSource captureSource = Source as IVideoCaptureDeviceSource;

                if (captureSource != null)
                {
                    // The size comes from the source itself, and frame rate and pixel format come
                    // from its current capture format; they are combined into a new object on each
                    // read.
                    return new VideoCaptureFormat(captureSource.Size, captureSource.CaptureFormat.FrameRate, captureSource.CaptureFormat.PixelFormat);
                }

                if (Source is IVideoNetworkStreamSource)
                {
                    throw new NotImplementedException("Network video source is currently not implemented.");
                }

                throw new NotImplementedException("Video source type not implemented.");
            }
        }

        public VideoSourcePlaybackState PlaybackState { get; private set; }

        public bool Enabled
        {
            get
            {
                return Source.Enabled && !_isDisposed;
            }

            set
            {
                // Writes after disposal are dropped, and writing the current value does nothing,
                // so the hook runs only on an actual change.
                if (!_isDisposed)
                {
                    if (value != Source.Enabled)
                    {
                        Source.Enabled = value;
                        OnVideoSourceEnabledChanged(value);
                    }
                }
            }
        }

        public string Name => Source.Name;

        public unsafe byte* FrameBuffer => Source.FrameBuffer;

        public event EventHandler FrameBufferChanged
        {
            add
            {
                Source.FrameBufferChanged += value;
            }

            remove
            {
                Source.FrameBufferChanged -= value;
            }
        }

        public event EventHandler FrameBufferChanging
        {
            add
            {
                Source.FrameBufferChanging += value;
            }

            remove
            {
                Source.FrameBufferChanging -= value;
            }
        }

        public bool Play()
        {
            lock (_lockObject)
            {
                // Requesting the state already held returns false without calling the source, the
                // same result as a failed call; if the source accepts a first Play, a second Play
                // returns false.
                if (PlaybackState != VideoSourcePlaybackState.Playing)
                {
                    bool result = Source.Play();

                    if (result)
                    {
                        PlaybackState = VideoSourcePlaybackState.Playing;
                    }

                    return result;
                }
            }

            return false;
        }

        public bool Pause()
        {
            lock (_lockObject)
            {
                if (PlaybackState != VideoSourcePlaybackState.Paused)
                {
                    bool result = Source.Pause();

                    if (result)
                    {
                        PlaybackState = VideoSourcePlaybackState.Paused;
                    }
                    
                    return result;
                }
            }

            return false;
        }

        public bool Stop()
        {
            lock (_lockObject)
            {
                if (PlaybackState != VideoSourcePlaybackState.Stopped)
                {
                    bool result = Source.Stop();

                    if (result)
                    {
                        PlaybackState = VideoSourcePlaybackState.Stopped;
                    }

                    return result;
                }
            }

            return false;
        }

        protected virtual void OnVideoSourceEnabledChanged(bool newState)
        {
            // Replaces the locally tracked state with the source's own, so the next Play, Pause or
            // Stop compares against that value; this runs outside the lock.
            PlaybackState = Source.PlaybackState;
        }
    }
}

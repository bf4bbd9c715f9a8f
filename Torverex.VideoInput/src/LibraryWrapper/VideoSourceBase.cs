using System;
using System.Runtime.InteropServices;
using System.Threading;
using Torverex.VideoInput.Contracts.Enums;

namespace Torverex.VideoInput.LibraryWrapper
{
    /// <summary>
    /// Base of the sources the capture library lists. It owns the unmanaged frame buffer and the
    /// playback state; while playing, a timer asks the source for a frame at the frame rate.
    /// Each replacement of the buffer content is bracketed by FrameBufferChanging and
    /// FrameBufferChanged, and FrameReceived follows.
    /// </summary>
    internal abstract unsafe class VideoSourceBase : IVideoSource
    {
        #region Fields

        private readonly object _lockObject = new object();

        /// <summary>
        /// Guards the frame buffer. GetFrame raises the buffer events under this lock only, never
        /// under <see cref="_lockObject"/>, so a handler that blocks while a user of the source
        /// calls Play, Pause or Stop cannot deadlock with it.
        /// </summary>
        private readonly object _frameLock = new object();

        private Timer _frameTimer;
        private byte* _frameBuffer;
        private int _frameBufferLength;
        private bool _enabled;
        private bool _disposed;

        #endregion

        #region Constructors

        protected VideoSourceBase(string name, string identifier, VideoSourceType type)
        {
            Name = name;
            Identifier = identifier;
            Type = type;
        }

        #endregion

        #region Properties

        public string Name { get; }

        public string Identifier { get; }

        public VideoSourceType Type { get; }

        /// <summary>
        /// Same as <see cref="Type"/>.
        /// </summary>
        public VideoSourceType VideoSourceType => Type;

        public VideoSourcePlaybackState PlaybackState { get; private set; }

        public abstract FrameSize Size { get; }

        /// <summary>
        /// Frames are delivered as 32 bit BGRA.
        /// </summary>
        public VideoFrameFormat Format => VideoFrameFormat.Rgb32;

        public byte* FrameBuffer => _frameBuffer;

        /// <summary>
        /// Number of frames delivered since the source was created.
        /// </summary>
        public long FrameCount { get; private set; }

        /// <summary>
        /// A disabled source stops playing and refuses to play.
        /// </summary>
        public bool Enabled
        {
            get => _enabled && !_disposed;

            set
            {
                lock (_lockObject)
                {
                    if (_disposed || _enabled == value)
                    {
                        return;
                    }

                    _enabled = value;

                    if (!value)
                    {
                        StopTimer();
                        PlaybackState = VideoSourcePlaybackState.Stopped;
                    }
                }
            }
        }

        /// <summary>
        /// Frames per second at which the timer asks for frames.
        /// </summary>
        protected abstract float FrameRate { get; }

        #endregion

        #region Events

        public event EventHandler FrameReceived;

        public event EventHandler FrameBufferChanged;

        public event EventHandler FrameBufferChanging;

        #endregion

        #region Methods

        public bool Play()
        {
            lock (_lockObject)
            {
                if (!Enabled)
                {
                    return false;
                }

                if (PlaybackState != VideoSourcePlaybackState.Playing)
                {
                    var period = FrameRate > 0 ? (int)Math.Max(1, Math.Round(1000.0 / FrameRate)) : 1000;
                    StopTimer();
                    _frameTimer = new Timer(HandleFrameTimer, null, 0, period);
                    PlaybackState = VideoSourcePlaybackState.Playing;
                }

                return true;
            }
        }

        public bool Pause()
        {
            lock (_lockObject)
            {
                if (!Enabled)
                {
                    return false;
                }

                StopTimer();
                PlaybackState = VideoSourcePlaybackState.Paused;

                return true;
            }
        }

        public bool Stop()
        {
            lock (_lockObject)
            {
                StopTimer();
                PlaybackState = VideoSourcePlaybackState.Stopped;

                return true;
            }
        }

        /// <summary>
        /// Produces one frame into the frame buffer now. Returns false for a disposed or disabled
        /// source, or when the source has no frame size.
        /// </summary>
        public bool GetFrame()
        {
            EventHandler changing;
            EventHandler changed;
            EventHandler received;

            lock (_frameLock)
            {
                if (!Enabled)
                {
                    return false;
                }

                var size = Size;
                var length = (int)(size.Width * size.Height * 4);

                if (length <= 0)
                {
                    return false;
                }

                changing = FrameBufferChanging;
                changed = FrameBufferChanged;
                received = FrameReceived;

                changing?.Invoke(this, EventArgs.Empty);

                try
                {
                    if (_frameBufferLength != length)
                    {
                        if (_frameBuffer != null)
                        {
                            NativeMemory.Free(_frameBuffer);
                        }

                        _frameBuffer = (byte*)NativeMemory.AllocZeroed((nuint)length);
                        _frameBufferLength = length;
                    }

                    RenderFrame(_frameBuffer, size, FrameCount);
                    FrameCount++;
                }
                finally
                {
                    changed?.Invoke(this, EventArgs.Empty);
                }
            }

            received?.Invoke(this, EventArgs.Empty);

            return true;
        }

        public bool Equals(IVideoSource other)
        {
            return other != null && string.Equals(Identifier, other.Identifier);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IVideoSource);
        }

        public override int GetHashCode()
        {
            return Identifier?.GetHashCode() ?? 0;
        }

        public void Dispose()
        {
            lock (_lockObject)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                StopTimer();
                PlaybackState = VideoSourcePlaybackState.Stopped;
            }

            lock (_frameLock)
            {
                if (_frameBuffer != null)
                {
                    NativeMemory.Free(_frameBuffer);
                    _frameBuffer = null;
                    _frameBufferLength = 0;
                }
            }
        }

        /// <summary>
        /// Writes one frame of the given size into the buffer (4 bytes a pixel, B G R A).
        /// </summary>
        protected abstract void RenderFrame(byte* buffer, FrameSize size, long frameNumber);

        private void StopTimer()
        {
            _frameTimer?.Dispose();
            _frameTimer = null;
        }

        private void HandleFrameTimer(object state)
        {
            if (PlaybackState == VideoSourcePlaybackState.Playing)
            {
                GetFrame();
            }
        }

        #endregion
    }
}

// VideoInputLibrary: the managed wrapper over the native video capture library.
//
// The native capture library is absent and unnamed. Its P/Invoke declarations below name it
// "VideoInputNative" (the stand-in name, see /work/main/stubs/VideoInputNative/README.md); no such
// library is built or shipped. When the library cannot be loaded (DllNotFoundException or
// EntryPointNotFoundException) the wrapper logs a warning through LogEvent and runs without
// capture hardware: the source list then holds only the managed frame generators (the test card
// and the frame generator), which deliver generated frames. Native capture sources are not mapped
// into the source list, since nothing tells how the native library hands them out.

using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Torverex.VideoInput.LibraryWrapper
{
    /// <summary>
    /// Owns the capture library and the list of video sources it reports. Initialize loads the
    /// library and fills <see cref="VideoSources"/>; Dispose empties the list (a Reset), disposes the sources and shuts
    /// the library down.
    /// </summary>
    internal sealed class VideoInputLibrary : IDisposable
    {
        #region Fields

        private readonly object _lockObject = new object();

        private readonly ObservableCollection<IVideoSource> _videoSources = new ObservableCollection<IVideoSource>();

        private readonly bool _enableFrameGenerators;

        /// <summary>
        /// Kept referenced for as long as the native library may call back through it.
        /// </summary>
        private readonly NativeLogCallback _nativeLogCallback;

        private bool _nativeLibraryLoaded;
        private bool _disposed;

        #endregion

        #region Constructors

        /// <param name="enableFrameGenerators">
        /// Whether the test card and the frame generator are listed as sources.
        /// </param>
        public VideoInputLibrary(bool enableFrameGenerators)
        {
            _enableFrameGenerators = enableFrameGenerators;
            _nativeLogCallback = HandleNativeLog;
            VideoSources = new ReadOnlyObservableCollection<IVideoSource>(_videoSources);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The native library needs Windows 8 (6.2) or later on Windows; elsewhere the generated
        /// sources are always available.
        /// </summary>
        public static bool IsSupported =>
            Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version >= new Version(6, 2);

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Whether the native capture library was loaded.
        /// </summary>
        public bool IsNativeLibraryLoaded => _nativeLibraryLoaded;

        /// <summary>
        /// The sources currently available. Changes are reported through
        /// <see cref="System.Collections.Specialized.INotifyCollectionChanged"/>.
        /// </summary>
        public ReadOnlyObservableCollection<IVideoSource> VideoSources { get; }

        #endregion

        #region Events

        public event VideoInputLibraryLoggingEventHandler LogEvent;

        #endregion

        #region Methods

        /// <summary>
        /// Loads the native library and lists the sources. A second call does nothing.
        /// </summary>
        public void Initialize()
        {
            lock (_lockObject)
            {
                if (IsInitialized || _disposed)
                {
                    return;
                }

                try
                {
                    _nativeLibraryLoaded = NativeMethods.VideoInput_Initialize(_nativeLogCallback) == 0;

                    if (!_nativeLibraryLoaded)
                    {
                        Log(VideoInputLibraryLogLevel.Error, "The native video capture library failed to initialize.");
                    }
                }
                catch (DllNotFoundException e)
                {
                    Log(VideoInputLibraryLogLevel.Warn, "The native video capture library is not available: " + e.Message);
                }
                catch (EntryPointNotFoundException e)
                {
                    Log(VideoInputLibraryLogLevel.Warn, "The native video capture library is not usable: " + e.Message);
                }
                catch (BadImageFormatException e)
                {
                    Log(VideoInputLibraryLogLevel.Warn, "The native video capture library is not usable: " + e.Message);
                }

                IsInitialized = true;
            }

            if (_enableFrameGenerators)
            {
                AddSource(new TestCardGeneratorDevice());
                AddSource(new VideoFrameGeneratorDevice());
            }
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
            }

            // Clearing raises a Reset; whoever tracks the sources disposes them on it. The library
            // disposes them too (disposing twice does nothing), since its owner may have stopped
            // listening before it disposes the library.
            var sources = new IVideoSource[_videoSources.Count];
            _videoSources.CopyTo(sources, 0);
            _videoSources.Clear();

            foreach (var source in sources)
            {
                source.Dispose();
            }

            if (_nativeLibraryLoaded)
            {
                NativeMethods.VideoInput_Shutdown();
                _nativeLibraryLoaded = false;
            }

            IsInitialized = false;
        }

        private void AddSource(IVideoSource source)
        {
            Log(VideoInputLibraryLogLevel.Info, "Video source found: " + source.Name);
            _videoSources.Add(source);
        }

        private void Log(VideoInputLibraryLogLevel level, string message)
        {
            LogEvent?.Invoke(this, new VideoInputLibraryLoggingEventArgs(level, message));
        }

        private void HandleNativeLog(int level, string message)
        {
            Log((VideoInputLibraryLogLevel)level, message);
        }

        #endregion

        #region Nested types

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate void NativeLogCallback(int level, string message);

        private static class NativeMethods
        {
            private const string LibraryName = "VideoInputNative";

            /// <summary>
            /// Starts the native library; 0 means success.
            /// </summary>
            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern int VideoInput_Initialize(NativeLogCallback logCallback);

            [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
            public static extern void VideoInput_Shutdown();
        }

        #endregion
    }
}

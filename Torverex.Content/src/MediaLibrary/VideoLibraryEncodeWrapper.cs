/*
 * Wraps one native video encoder handle from the libvideo_sympholight library in a managed,
 * disposable object. Each native entry point is imported twice, once from a Windows DLL taking
 * UTF-16 strings and once from a Unix shared object taking UTF-8, and private static helpers pick
 * between them by Environment.OSVersion.Platform. CreateInstance is the only way to build an
 * instance: it registers the native log callback, creates the encoder and wraps the handle, which
 * the instance then owns until Dispose or finalization frees it. In between, StartEncoding starts
 * an encode that callers poll through IsCompleted, Progress and LastResult.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    ///  A wrapper for video_sympholight encode library related functions
    /// </summary>
    public sealed class VideoLibraryEncodeWrapper : IDisposable
    {
        #region --- static members ---

        /// <summary>
        /// Signature the native library calls for log messages; EncoderLog implements it and
        /// forwards each message to log4net.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate void LogCallback(VideoLibraryLogLevel logLevel, [MarshalAs(UnmanagedType.LPWStr)] string message);
        /// <summary>
        /// Windows import set: strings cross as UTF-16, and boolean results are read as a single
        /// byte through the I1 return marshaling.
        /// </summary>
        [DllImport("libvideo_sympholight.dll", EntryPoint = "EncoderCreate", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern VideoLibraryWrapperError WinEncoderCreate([MarshalAs(UnmanagedType.LPWStr)]string name, [MarshalAs(UnmanagedType.LPWStr)]string sourceFilePath, [MarshalAs(UnmanagedType.LPWStr)]string transcodedFilePath, int fixedWidth, int fixedHeight, int fixedBitrate, out IntPtr outEncoder);
        [DllImport("libvideo_sympholight.dll", EntryPoint = "EncoderFree", CallingConvention = CallingConvention.StdCall)]
        static extern void WinEncoderFree(IntPtr encoder);
        [DllImport("libvideo_sympholight.dll", EntryPoint = "EncoderIsCompleted", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool WinEncoderIsCompleted(IntPtr encoder);
        [DllImport("libvideo_sympholight.dll", EntryPoint = "EncoderRunAsync", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool WinEncoderRunAsync(IntPtr encoder);
        [DllImport("libvideo_sympholight.dll", EntryPoint = "EncoderEncodeNextFrame", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool WinEncoderEncodeNextFrame(IntPtr encoder);
        [DllImport("libvideo_sympholight.dll", EntryPoint = "EncoderCancelAsync", CallingConvention = CallingConvention.StdCall)]
        static extern void WinEncoderCancelAsync(IntPtr encoder);
        [DllImport("libvideo_sympholight.dll", EntryPoint = "EncoderGetLastResult", CallingConvention = CallingConvention.StdCall)]
        static extern VideoLibraryEncodingResult WinEncoderGetLastResult(IntPtr encoder);
        [DllImport("libvideo_sympholight.dll", EntryPoint = "EncoderGetProgress", CallingConvention = CallingConvention.StdCall)]
        static extern void WinEncoderGetProgress(IntPtr encoder, out long current, out long total);
        [DllImport("libvideo_sympholight.dll", EntryPoint = "EncoderGetVideoInfo", CallingConvention = CallingConvention.StdCall)]
        static extern void WinEncoderGetVideoInfo(IntPtr encoder, ref VideoInfo info);
        [DllImport("libvideo_sympholight.dll", EntryPoint = "EncoderSetLogFunction", CallingConvention = CallingConvention.StdCall)]
        static extern void WinEncoderSetLogFunction([MarshalAs(UnmanagedType.FunctionPtr)] LogCallback logFunction);

        /// <summary>
        /// Unix import set: the explicit UTF-8 marshaling on each string takes precedence over
        /// CharSet.Unicode, the native create has no bitrate parameter, and there is no next-frame
        /// import.
        /// </summary>
        [DllImport("libvideo_sympholight.so", EntryPoint = "EncoderCreate", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern VideoLibraryWrapperError UnixEncoderCreate(
            [MarshalAs(UnmanagedType.LPUTF8Str)]string name,
            [MarshalAs(UnmanagedType.LPUTF8Str)]string sourceFilePath,
            [MarshalAs(UnmanagedType.LPUTF8Str)]string transcodedFilePath,
            int fixedWidth, int fixedHeight,
            out IntPtr outEncoder);
        [DllImport("libvideo_sympholight.so", EntryPoint = "EncoderFree", CallingConvention = CallingConvention.StdCall)]
        static extern void UnixEncoderFree(IntPtr encoder);
        [DllImport("libvideo_sympholight.so", EntryPoint = "EncoderIsCompleted", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool UnixEncoderIsCompleted(IntPtr encoder);
        [DllImport("libvideo_sympholight.so", EntryPoint = "EncoderRunAsync", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool UnixEncoderRunAsync(IntPtr encoder);
        [DllImport("libvideo_sympholight.so", EntryPoint = "EncoderCancelAsync", CallingConvention = CallingConvention.StdCall)]
        static extern void UnixEncoderCancelAsync(IntPtr encoder);
        [DllImport("libvideo_sympholight.so", EntryPoint = "EncoderGetLastResult", CallingConvention = CallingConvention.StdCall)]
        static extern VideoLibraryEncodingResult UnixEncoderGetLastResult(IntPtr encoder);
        [DllImport("libvideo_sympholight.so", EntryPoint = "EncoderGetProgress", CallingConvention = CallingConvention.StdCall)]
        static extern void UnixEncoderGetProgress(IntPtr encoder, out long current, out long total);
        [DllImport("libvideo_sympholight.so", EntryPoint = "EncoderGetVideoInfo", CallingConvention = CallingConvention.StdCall)]
        static extern void UnixEncoderGetVideoInfo(IntPtr encoder, ref VideoInfo info);
        [DllImport("libvideo_sympholight.so", EntryPoint = "EncoderSetLogFunction", CallingConvention = CallingConvention.StdCall)]
        static extern void UnixEncoderSetLogFunction([MarshalAs(UnmanagedType.FunctionPtr)] LogCallback logFunction);

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable and is not
        /// garbage-collected while the library may still call it.
        /// </summary>
        private static readonly LogCallback EncoderLogCallback = EncoderLog;

        /// <summary>
        /// Runs before any static member is used, so on Windows-family platforms the library path
        /// is prepared before the first native call. For a 64-bit process whose entry assembly sits
        /// in directory dir, the path is
        /// dir\edi\lib\video_sympholight\win-x64\libvideo_sympholight.dll; Unix skips this step.
        /// </summary>
        static VideoLibraryEncodeWrapper()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                {
                    string loadPath = null;
                    // GetEntryAssembly can return null when hosted from unmanaged code, in which
                    // case no path is known and the up-front load is skipped.
                    string executeAssemblyPath = Assembly.GetEntryAssembly()?.Location;
                    if (!string.IsNullOrEmpty(executeAssemblyPath))
                    {
                        DirectoryInfo currentDir = new FileInfo(executeAssemblyPath).Directory;

                        if (currentDir != null)
                            loadPath = currentDir.FullName;
                    }

                    if (!string.IsNullOrEmpty(loadPath))
                    {
                        string path = Path.Combine(loadPath, @"edi\lib\video_sympholight", Environment.Is64BitProcess ? @"win-x64\libvideo_sympholight.dll" : @"win-x86\libvideo_sympholight.dll");
                        NativeLibraryLoader.LoadLibraryEnvironment(path);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the process-wide log callback before every native create. Win32S and Win32Windows
        /// are not listed here, so like any other unlisted platform they get ErrUnsupported and a
        /// zero handle.
        /// </summary>
        private static VideoLibraryWrapperError CreateEncoder(string name, string sourceFilePath, string transcodedFilePath, int fixedWidth, int fixedHeight, int fixedBitrate, out IntPtr encoder)
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                    {
                        WinEncoderSetLogFunction(EncoderLogCallback);
                        return WinEncoderCreate(name, sourceFilePath, transcodedFilePath, fixedWidth, fixedHeight, fixedBitrate, out encoder);
                    }
                case PlatformID.Unix:
                    {
                        UnixEncoderSetLogFunction(EncoderLogCallback);
                        // fixedBitrate is not forwarded because the Unix create signature has no
                        // such parameter.
                        return UnixEncoderCreate(name, sourceFilePath, transcodedFilePath, fixedWidth, fixedHeight, out encoder);
                    }
                default:
                    {
                        encoder = IntPtr.Zero;
                        return VideoLibraryWrapperError.ErrUnsupported;
                    }
            }
        }

        /// <summary>
        /// Takes the handle by ref and zeroes it afterwards, so later calls through the same field
        /// see IntPtr.Zero and do nothing. Freeing also clears the native log callback set in
        /// CreateEncoder.
        /// </summary>
        private static void FreeEncoder(ref IntPtr encoder)
        {
            if (encoder == IntPtr.Zero)
                return;

            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                {
                    WinEncoderFree(encoder);
                    WinEncoderSetLogFunction(null);
                    break;
                }
                case PlatformID.Unix:
                {
                    UnixEncoderFree(encoder);
                    UnixEncoderSetLogFunction(null);
                    break;
                }
            }

            encoder = IntPtr.Zero;
        }

        /// <summary>
        /// A zero handle or an unlisted platform returns false, so false means either still running
        /// or no encoder.
        /// </summary>
        private static bool EncoderIsCompleted(IntPtr encoder)
        {
            if (encoder == IntPtr.Zero)
                return false;

            bool isCompleted = false;
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                {
                    isCompleted = WinEncoderIsCompleted(encoder);
                    break;
                }
                case PlatformID.Unix:
                {
                    isCompleted = UnixEncoderIsCompleted(encoder);
                    break;
                }
            }

            return isCompleted;
        }

        /// <summary>
        /// false covers a native refusal as well as a missing handle or an unlisted platform.
        /// </summary>
        private static bool EncoderRunAsync(IntPtr encoder)
        {
            if (encoder == IntPtr.Zero)
                return false;

            bool isOk = false;
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                {
                    isOk = WinEncoderRunAsync(encoder);
                    break;
                }
                case PlatformID.Unix:
                {
                    isOk = UnixEncoderRunAsync(encoder);
                    break;
                }
            }

            return isOk;
        }

        private static void EncoderCancelAsync(IntPtr encoder)
        {
            if (encoder == IntPtr.Zero)
                return;

            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                    {
                        WinEncoderCancelAsync(encoder);
                        break;
                    }
                case PlatformID.Unix:
                    {
                        UnixEncoderCancelAsync(encoder);
                        break;
                    }
            }
        }

        /// <summary>
        /// A zero handle yields ErrNotInitialized without any native call, and the same default is
        /// returned on platforms not listed.
        /// </summary>
        private static VideoLibraryEncodingResult EncGetLastResult(IntPtr encoder)
        {
            VideoLibraryEncodingResult result = VideoLibraryEncodingResult.ErrNotInitialized;
            if (encoder != IntPtr.Zero)
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32NT:
                    case PlatformID.WinCE:
                    case PlatformID.Xbox:
                    {
                        result = WinEncoderGetLastResult(encoder);
                        break;
                    }
                    case PlatformID.Unix:
                    {
                        result = UnixEncoderGetLastResult(encoder);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Both outputs are zeroed first, so a zero handle or unlisted platform reports 0 of 0,
        /// which Progress turns into 0.
        /// </summary>
        private static void EncGetProgress(IntPtr encoder, out long current, out long total)
        {
            current = 0; total = 0;
            if (encoder != IntPtr.Zero)
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32NT:
                    case PlatformID.WinCE:
                    case PlatformID.Xbox:
                    {
                        WinEncoderGetProgress(encoder, out current, out total);
                        break;
                    }
                    case PlatformID.Unix:
                    {
                        UnixEncoderGetProgress(encoder, out current, out total);
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Leaves info untouched when there is no handle; otherwise the native call fills the
        /// caller's struct in place.
        /// </summary>
        private static void EncGetVideoInfo(IntPtr encoder, ref VideoInfo info)
        {
            if (encoder != IntPtr.Zero)
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32NT:
                    case PlatformID.WinCE:
                    case PlatformID.Xbox:
                    {
                        WinEncoderGetVideoInfo(encoder, ref info);
                        break;
                    }
                    case PlatformID.Unix:
                    {
                        UnixEncoderGetVideoInfo(encoder, ref info);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps native levels one-to-one onto log4net levels; Info and any unrecognized level both
        /// go to Info.
        /// </summary>
        private static void EncoderLog(VideoLibraryLogLevel logLevel, string message)
        {
            switch (logLevel)
            {
                case VideoLibraryLogLevel.Fatal:
                    Logger.Fatal(message);
                    break;
                case VideoLibraryLogLevel.Error:
                    Logger.Error(message);
                    break;
                case VideoLibraryLogLevel.Warn:
                    Logger.Warn(message);
                    break;
                case VideoLibraryLogLevel.Info:
                default:
                    Logger.Info(message);
                    break;
                case VideoLibraryLogLevel.Debug:
                    Logger.Debug(message);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Native handle owned by this instance; zero means it was never created or is already
        /// freed, and the static helpers treat zero as a no-op.
        /// </summary>
        IntPtr _encoder;
        bool _disposed;

        private readonly string _libraryName;
        private readonly string _sourceFilePath;
        private readonly string _transcodedFilePath;

        /// <summary>
        /// Frees the native handle when Dispose was never called; passing false skips
        /// GC.SuppressFinalize.
        /// </summary>
        ~VideoLibraryEncodeWrapper()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// _disposed is set before freeing, so a second Dispose call, or the finalizer after an
        /// explicit Dispose, returns at once. SuppressFinalize runs only on the explicit path
        /// because otherwise the finalizer is already running.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            _disposed = true;

            FreeEncoder(ref _encoder);

            if (disposing)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Private so instances come only from CreateInstance, which passes a handle that was
        /// created with an Ok result; the instance takes ownership of that handle.
        /// </summary>
        private VideoLibraryEncodeWrapper(string name, string sourceFilePath, string transcodedFilePath, IntPtr encoder)
        {
            _encoder = encoder;
            _libraryName = name;
            _sourceFilePath = sourceFilePath;
            _transcodedFilePath = transcodedFilePath;
        }

        public string Name => _libraryName;

        public string SourceFilePath => _sourceFilePath;

        public string TranscodedFilePath => _transcodedFilePath;

        /// <summary>
        /// Read from native code on every access, and it becomes ErrNotInitialized once the
        /// instance is disposed because the handle is then zero.
        /// </summary>
        public VideoLibraryEncodingResult LastResult => EncGetLastResult(_encoder);

        /// <summary>
        /// Gets a value indicating whether encoding is finished.
        /// </summary>
        public bool IsCompleted => EncoderIsCompleted(_encoder);

        /// <summary>
        /// Percentage from the native counters: current 250 of total 1000 gives 250 * 100.0 / 1000
        /// = 25.0. Multiplying by 100.0 first makes the division floating point, and a total of 0
        /// returns 0 instead of dividing by zero.
        /// </summary>
        public double Progress
        {
            get
            {
                EncGetProgress(_encoder, out long current, out long total);

                if (total != 0)
                {
                    return (current * 100.0) / total;
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns a default VideoInfo when the handle is zero.
        /// </summary>
        public VideoInfo VideoInfo
        {
            get
            {
                var info = new VideoInfo();
                EncGetVideoInfo(_encoder, ref info);
                return info;
            }
        }

        /// <summary>
        /// Start transcode video asynchronously
        /// </summary>
        /// <returns>Returns true when operation is completed successfully else false.</returns>
        public bool StartEncoding()
        {
            return EncoderRunAsync(_encoder);
        }

        /// <summary>
        /// Does nothing after disposal because the handle is then zero.
        /// </summary>
        public void CancelEncoding()
        {
            EncoderCancelAsync(_encoder);
        }

        /// <summary>
        /// Gets encoding process
        /// </summary>
        public void GetEncodingProgress(out long current, out long total)
        {
            EncGetProgress(_encoder, out current, out total);
        }

        /// <summary>
        /// Encode single frame
        /// </summary>
        public bool EncodeSingleFrame()
        {
            // Only the Windows set imports a next-frame entry point, so every other platform
            // returns false without a native call.
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                    {
                        return WinEncoderEncodeNextFrame(_encoder);
                    }
            }

            return false;
        }

        /// <summary>
        /// Returns null rather than throwing when any string is null or empty or when native
        /// creation does not report Ok. Width, height and bitrate pass through unchecked, and a
        /// returned instance owns its handle and must be disposed.
        /// </summary>
        public static VideoLibraryEncodeWrapper CreateInstance(string name, string sourceFilePath, string transcodedFilePath, int fixedWidth, int fixedHeight, int fixedBitrate)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(sourceFilePath) || string.IsNullOrEmpty(transcodedFilePath))
            {
                return null;
            }

            VideoLibraryEncodeWrapper wrapper = null;
            var result = CreateEncoder(name, sourceFilePath, transcodedFilePath, fixedWidth, fixedHeight, fixedBitrate, out var encoder);
            if (result == VideoLibraryWrapperError.Ok)
            {
                wrapper = new VideoLibraryEncodeWrapper(name, sourceFilePath, transcodedFilePath, encoder);
            }

            return wrapper;
        }
    }
}

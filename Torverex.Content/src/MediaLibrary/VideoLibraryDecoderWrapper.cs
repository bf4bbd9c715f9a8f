using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Wraps the video library for use in Sympholight.
    /// </summary>
    public sealed class VideoLibraryDecoderWrapper: IDisposable
    {
        /// <inheritdoc cref="Environment.OSVersion"/>
        private static readonly PlatformID PlatformId = Environment.OSVersion.Platform;

        /// <summary>
        /// Synchronizes access to the <see cref="DecoderCreate"/> function.
        /// </summary>
        private static readonly object DecoderCreationSync = new object();

        /// <summary>
        /// Synchronizes CPU access to <see cref="GetFrame(int)"/>. Only used if
        /// <see cref="NeedsGpuLocking"/> is <see langword="true"/>.
        /// </summary>
        private static readonly object GpuSync = new object();

        /// <summary>
        /// If <see langword="true"/>, access to <see cref="DecoderCreate"/> must
        /// be synchronized with <see cref="DecoderCreationSync"/>.
        /// </summary>
        private static bool NeedsGlobalLocking;

        /// <summary>
        /// If <see langword="true"/>, access to <see cref="GetFrame(int)"/> requires
        /// synchronization with <see cref="GpuSync"/>.
        /// </summary>
        private static bool NeedsGpuLocking;

        /// <summary>
        /// <see cref="LogCallback(VideoLibraryLogLevel, string)"/> caches to this
        /// instance in order to avoid GC.
        /// </summary>
        private static readonly LogFunction LogCallbackRef = LogCallback;
        /// <summary>
        /// VideoDecoderLog carries native callback output and debug traces, and MediaVideoLog
        /// carries creation errors, so each can be filtered on its own.
        /// </summary>
        private static readonly ILog VideoDecoderLog = LogManager.GetLogger(
            Assembly.GetExecutingAssembly(), "Torverex.VideoDecoder");
        private static readonly ILog MediaVideoLog = LogManager.GetLogger(
            Assembly.GetExecutingAssembly(), "Torverex.Media.Video");
        /// <summary>
        /// Fixed at construction as width * height * 4. Every frame call passes it as the buffer
        /// capacity.
        /// </summary>
        private readonly int m_bufferSize;
        /// <summary>
        /// Zero once disposed. Every native helper below checks for zero first and returns a
        /// failure value without calling into the library.
        /// </summary>
        private IntPtr m_decoderPtr;
        private bool m_disposed;
        private unsafe byte* m_frameBuffer;
        private IntPtr m_unmanagedFrameBuffer;
        private readonly string m_name;
        private readonly string m_sourceFilePath;
        private readonly string m_transcodedFilePath;
        private readonly int m_width;
        private readonly int m_height;
        private readonly double m_frameRate;
        private readonly double m_duration;
        private readonly int m_totalFrames;
        private readonly bool m_canPlay;

        /// <summary>
        /// A static constructor runs before any static member of this class is used, so the DLL
        /// directory is set before the first P/Invoke loads libvideo_sympholight.dll. If this ran
        /// later, the loader could already have resolved the library from the default search path.
        /// </summary>
        static VideoLibraryDecoderWrapper()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32S ||
                Environment.OSVersion.Platform == PlatformID.Win32Windows ||
                Environment.OSVersion.Platform == PlatformID.Win32NT ||
                Environment.OSVersion.Platform == PlatformID.WinCE ||
                Environment.OSVersion.Platform == PlatformID.Xbox)
            {
                // explicitly set the proper PATH so that hardware decoding is supported
                string location = null;
                // GetEntryAssembly is null when the process was started from unmanaged code. In
                // that case no directory is set and the default DLL search order applies.
                string executingAssemblyLocation = Assembly.GetEntryAssembly()?.Location;
                if (!string.IsNullOrEmpty(executingAssemblyLocation))
                {
                    FileInfo di = new FileInfo(executingAssemblyLocation);
                    if (di.Directory != null)
                    {
                        location = di.Directory.FullName;
                    }
                }
                if (!string.IsNullOrEmpty(location))
                {
                    // An entry assembly in folder A gives A\FFmpeg\x64 for a 64-bit process and
                    // A\FFmpeg\x86 otherwise, so the native files picked match the process
                    // bitness.
                    LibraryParentPath.SetDllDirectory(Path.Combine(location,
                        "FFmpeg", Environment.Is64BitProcess ? "x64" : "x86"));
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoLibraryDecoderWrapper"/> class.
        /// </summary>
        /// <param name="name">The name of the video.</param>
        /// <param name="sourceFilePath">The path to the original source video file.</param>
        /// <param name="transcodedFilePath">The path to the transcoded video file.</param>
        /// <param name="width">The width of the video.</param>
        /// <param name="height">The height of the video.</param>
        /// <param name="frameRate">The frame rate of the video.</param>
        /// <param name="duration">The duration of the video.</param>
        /// <param name="unmanagedDecoder">The unmanaged decoder.</param>
        /// <param name="producesRgbFrames">True if the decoder produces RGB frames.</param>
        private unsafe VideoLibraryDecoderWrapper(string name, string sourceFilePath, string transcodedFilePath,
            int width, int height, double frameRate, double duration, IntPtr unmanagedDecoder,
            bool producesRgbFrames)
        {
            this.m_name = name;
            this.m_sourceFilePath = sourceFilePath;
            this.m_transcodedFilePath = transcodedFilePath;
            this.m_width = width;
            this.m_height = height;
            this.m_frameRate = frameRate;
            this.m_duration = duration;
            // Total frames and playability are read once here and cached. The getters never call
            // into the library again.
            this.m_totalFrames = DecoderGetTotalFrames(unmanagedDecoder);
            this.m_canPlay = DecoderCanPlay(unmanagedDecoder);
            this.m_decoderPtr = unmanagedDecoder;
            this.ProducesRgbFrames = producesRgbFrames;
            // Four bytes per pixel, e.g. 1920 * 1080 * 4 = 8,294,400 bytes. width * height * 4
            // must stay within int range.
            this.m_bufferSize = width * height * 4;
            // AllocHGlobal memory is not zeroed, so the buffer holds no frame until the first
            // successful GetFrame. Only Dispose or the finalizer frees it.
            this.m_unmanagedFrameBuffer = Marshal.AllocHGlobal(this.m_bufferSize);
            this.FrameBuffer = (byte*)this.m_unmanagedFrameBuffer.ToPointer();
        }

        /// <summary>
        /// Releases unmanaged resources.
        /// </summary>
        ~VideoLibraryDecoderWrapper()
        {
            // Does the same unmanaged freeing as Dispose without SuppressFinalize, so the decoder
            // and buffer are released even if Dispose is never called.
            this.Dispose(false);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="VideoLibraryDecoderWrapper"/> object.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        private unsafe void Dispose(bool disposing)
        {
            if (this.m_disposed)
            {
                return;
            }
            // Set before freeing, so a second Dispose call, or the finalizer after an explicit
            // Dispose, returns at once and never frees twice.
            this.m_disposed = true;
            // Free unmanaged resources (if any) here.
            FFmpegDecoderFree(ref this.m_decoderPtr);
            if (this.m_unmanagedFrameBuffer != IntPtr.Zero)
            {
                // Any pointer a caller copied from FrameBuffer is dangling after the buffer is
                // freed below.
                this.FrameBuffer = null;
                Marshal.FreeHGlobal(this.m_unmanagedFrameBuffer);
                this.m_unmanagedFrameBuffer = IntPtr.Zero;
            }

            if (disposing)
            {
                // Only on explicit Dispose, so the finalizer does not run again on an object that
                // is already released.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Gets the common name for this video.
        /// </summary>
        public string Name
        {
            get { return this.m_name; }
        }

        /// <summary>
        /// Gets the file path for the original authored video.  This may or may not be the same as
        /// <see cref="TranscodedFilePath"/>, depending on the original video format.
        /// </summary>
        public string SourceFilePath
        {
            get { return this.m_sourceFilePath; }
        }

        /// <summary>
        /// Gets the file path for the to-be-played video file.  This may or may not be the same as
        /// <see cref="SourceFilePath"/>, depending on the original video format.
        /// </summary>
        public string TranscodedFilePath
        {
            get { return this.m_transcodedFilePath; }
        }
        
        /// <summary>
        /// Gets the video width.
        /// </summary>
        public int Width
        {
            get { return this.m_width; }
        }

        /// <summary>
        /// Gets the video height.
        /// </summary>
        public int Height
        {
            get { return this.m_height; }
        }

        /// <summary>
        /// Gets the frame rate (in fps).  Note that it is not a guarantee that all video frames follow this
        /// rate - i.e. there may be time gaps between sequential frames.
        /// </summary>
        public double FrameRate
        {
            get { return this.m_frameRate; }
        }

        /// <summary>
        /// Gets the duration (in seconds) of the video.
        /// </summary>
        public double Duration
        {
            get { return this.m_duration; }
        }

        /// <summary>
        /// Gets the total frames in the video.
        /// </summary>
        public int TotalFrames
        {
            get { return this.m_totalFrames; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="VideoLibraryDecoderWrapper"/> can play.
        /// </summary>
        /// <value><c>true</c> if this instance can play; otherwise, <c>false</c>.</value>
        public bool CanPlay
        {
            get { return this.m_canPlay; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="VideoLibraryDecoderWrapper"/> produces RGB frames.
        /// </summary>
        public bool ProducesRgbFrames { get; }

        /// <summary>
        /// Gets the frame buffer (if the frame has not been decoded, this will not have any data).  The format
        /// will be BGR (0RGB in little endian).
        /// </summary>
        public unsafe byte* FrameBuffer
        {
            // Same address as m_unmanagedFrameBuffer. Each successful GetFrame overwrites the
            // contents, and the pointer is null after Dispose.
            get { return this.m_frameBuffer; }
            private set { this.m_frameBuffer = value; }
        }

        /// <summary>
        /// Retrieves the frame at the given timestamp.
        /// </summary>
        /// <param name="timeStamp">The time stamp.</param>
        /// <returns><c>true</c> if the frame at the given timestamp was successfully placed in the buffer, <c>false</c> otherwise.</returns>
        public bool GetFrame(long timeStamp)
        {
            // Local copy, so a size the library writes back through ref can never change
            // m_bufferSize. The written value is discarded.
            int size = this.m_bufferSize;
            // NeedsGpuLocking is static and refreshed by every Create call. When it is true,
            // GpuSync is shared by all wrappers, so only one frame decodes at a time across the
            // process. The lock covers only the native call.
            if (NeedsGpuLocking)
            {
                lock (GpuSync)
                {
                    return DecoderGetFrameByTimeStamp(this.m_decoderPtr, timeStamp,
                        this.m_unmanagedFrameBuffer, ref size);
                }
            }
            else
            {
                return DecoderGetFrameByTimeStamp(this.m_decoderPtr, timeStamp,
                    this.m_unmanagedFrameBuffer, ref size);
            }
        }

        /// <summary>
        /// Retrieves the frame at the given position.
        /// </summary>
        /// <param name="position">The frame position.</param>
        /// <returns>
        /// <see langword="true"/> if the frame at the given position was successfully decoded
        /// and placed in the buffer, <see langword="false"/> otherwise.
        /// </returns>
        public bool GetFrame(int position)
        {
            // Same capacity and locking rules as the timestamp overload.
            int size = this.m_bufferSize;
            if (NeedsGpuLocking)
            {
                lock (GpuSync)
                {
                    return DecoderGetFrame(this.m_decoderPtr, position, this.m_unmanagedFrameBuffer,
                        ref size);
                }
            }
            else
            {
                return DecoderGetFrame(this.m_decoderPtr, position, this.m_unmanagedFrameBuffer,
                    ref size);
            }
        }

        /// <summary>
        /// Returns the legacy layout information needed for buffer pool GPU allocation.
        /// </summary>
        public bool GetImageLayout(out VideoLibraryImageFormat format, ref int numPlanes,
            int[] planeOffsets, int[] planeStrides, out bool interleaved)
        {
            // Once disposed this returns false with format Rgb and interleaved false, and
            // numPlanes is left as passed in. The plane arrays are declared with room for three
            // entries.
            return DecoderGetImageLayout(this.m_decoderPtr, out format, ref numPlanes,
                planeOffsets, planeStrides, out interleaved);
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="videoInfo">The video info.</param>
        /// <param name="preferLibraryRgbConversion">True if the library should be allowed to reconfigure or prepare its output as RGB rather than YCbCr.</param>
        /// <returns>An initialized <see cref="VideoLibraryDecoderWrapper"/>.</returns>
        public static VideoLibraryDecoderWrapper CreateInstance(VideoInfo videoInfo, bool preferLibraryRgbConversion)
        {
            // Passes the encoded Width and Height, not OriginalWidth/OriginalHeight, so the buffer
            // matches the transcoded file that is decoded.
            return CreateInstance(
                videoInfo.Name,
                videoInfo.SourceFilePath,
                videoInfo.TranscodedFilePath,
                videoInfo.Width,
                videoInfo.Height,
                videoInfo.FrameRate,
                videoInfo.Duration,
                preferLibraryRgbConversion);
        }

        /// <summary>
        /// Creates a decoder wrapper for the given video without logging failures.
        /// </summary>
        /// <returns>The wrapper, or <see langword="null"/> if it could not be created.</returns>
        internal static VideoLibraryDecoderWrapper Create(VideoInfo videoInfo, bool preferLibraryRgbConversion)
        {
            // Any status other than Success becomes null. Only the debug traces inside Create
            // record why.
            return Create(
                        videoInfo.Name,
                        videoInfo.SourceFilePath,
                        videoInfo.TranscodedFilePath,
                        videoInfo.Width,
                        videoInfo.Height,
                        videoInfo.FrameRate,
                        videoInfo.Duration,
                        preferLibraryRgbConversion,
                        out VideoLibraryDecoderWrapper wrapper) == DecoderStatus.Success
                ? wrapper
                : null;
            }

        /// <summary>
        /// Creates a decoder wrapper for the given video and returns the decoder status.
        /// </summary>
        internal static DecoderStatus Create(string name, string sourceFilePath, string transcodedFilePath,
            int width, int height, double frameRate, double duration, bool preferLibraryRgbConversion,
            out VideoLibraryDecoderWrapper wrapper)
        {
            // The wrapper stays null on every failure path, so a caller can test either the status
            // or the out value.
            wrapper = null;
            // An empty string is rejected the same as null. The log records only which of the
            // three is empty, as booleans, never the values. The status is ErrUnknown rather than
            // ErrNotFound, so CreateInstance reports it as a general failure.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(sourceFilePath) ||
                string.IsNullOrEmpty(transcodedFilePath))
            {
                VideoDecoderLog.Debug("failed to create video decoder with invalid parameters: " +
                    $"name = '{(string.IsNullOrEmpty(name))}', sourceFilePath = " +
                    $"'{(string.IsNullOrEmpty(sourceFilePath))}', transcodedFilePath = " +
                    $"{(string.IsNullOrEmpty(transcodedFilePath))}'");
                return DecoderStatus.ErrUnknown;
            }

            // Both queries go to the native library on every call and run before the decoder is
            // created. That way the static locking flags reflect the loaded library when the
            // creation lock is decided just below.
            DecoderRgbCapabilities rgbCapabilities = RgbCapabilities();
            GetLockingRequirements(out NeedsGlobalLocking, out NeedsGpuLocking);
            // && binds tighter than ||. RgbOutputOnly and BothPreferRgb always turn library
            // conversion on, whatever the caller asks. BothPreferYuv turns it on only when
            // preferLibraryRgbConversion is true. None and any other value leave it off. The
            // result is also stored as ProducesRgbFrames.
            bool useLibraryRgbConversion = rgbCapabilities == DecoderRgbCapabilities.BothPreferRgb ||
                                           rgbCapabilities == DecoderRgbCapabilities.RgbOutputOnly ||
                                           preferLibraryRgbConversion &&
                                           rgbCapabilities == DecoderRgbCapabilities.BothPreferYuv;
            DecoderStatus result;
            IntPtr pDecoder;
            // Creation is serialized only when the library asks for it. The lock object is static,
            // so it covers creation across all instances.
            if (NeedsGlobalLocking)
            {
                lock (DecoderCreationSync)
                {
                    result = DecoderCreate(name, sourceFilePath, transcodedFilePath, width,
                        height, frameRate, duration, useLibraryRgbConversion, out pDecoder);
                }
            }
            else
            {
                result = DecoderCreate(name, sourceFilePath, transcodedFilePath, width,
                    height, frameRate, duration, useLibraryRgbConversion, out pDecoder);
            }

            // Only a successful status gets a wrapper and a frame buffer.
            if (result == DecoderStatus.Success)
            {
                wrapper = new VideoLibraryDecoderWrapper(name, sourceFilePath, transcodedFilePath,
                    width, height, frameRate, duration, pDecoder, useLibraryRgbConversion);
            }

            return result;
        }

        /// <summary>
        /// Creates a new instance of the video library decoder wrapper.
        /// </summary>
        /// <param name="name">The name of the video.</param>
        /// <param name="sourceFilePath">The path to the original source video file.</param>
        /// <param name="transcodedFilePath">The path to the transcoded video file.</param>
        /// <param name="width">The width of the video.</param>
        /// <param name="height">The height of the video.</param>
        /// <param name="frameRate">The frame rate of the video.</param>
        /// <param name="duration">The duration of the video.</param>
        /// <param name="preferLibraryRgbConversion">True if the library should be allowed to reconfigure or prepare its output as RGB rather than YCbCr.</param>
        /// <returns>An initialized <see cref="VideoLibraryDecoderWrapper"/>.</returns>
        public static VideoLibraryDecoderWrapper CreateInstance(string name, string sourceFilePath,
            string transcodedFilePath, int width, int height, double frameRate, double duration,
            bool preferLibraryRgbConversion)
        {
            var result = Create(name, sourceFilePath, transcodedFilePath, width, height, frameRate, duration,
                preferLibraryRgbConversion, out VideoLibraryDecoderWrapper wrapper);
            switch (result)
            {
                case DecoderStatus.Success:
                    return wrapper;
                // A missing transcoded file is logged by video name and returns without the debug
                // trace below. Every other failure logs a generic error, then the status and the
                // global locking flag.
                case DecoderStatus.ErrNotFound:
                    MediaVideoLog.Error($"video file not found: '{name}'");
                    return null;
                default:
                    MediaVideoLog.Error("failed to create VideoLibraryDecoderWrapper");
                    break;
            }
            VideoDecoderLog.Debug($"Create failed with NeedsGlobalLocking = {NeedsGlobalLocking}, result = {result}");
            return null;
        }

        /// <summary>
        /// Gets the RGB capabilities of this system.
        /// </summary>
        private static DecoderRgbCapabilities RgbCapabilities()
        {
            // Win32S and Win32Windows have no case here, so like any unknown platform they report
            // None and library conversion stays off.
            switch (PlatformId)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                    return FFmpegDecoderGetRgbCapabilities();
                case PlatformID.Unix:
                    return LibFFmpegDecoderGetRgbCapabilities();
                default:
                    break;
            }
            return DecoderRgbCapabilities.None;
        }

        /// <summary>
        /// Gets the locking requirements of this system.
        /// </summary>
        /// <param name="needsGlobalLocking">True if global synchronization is required.</param>
        /// <param name="needsGpuLocking">True if GPU synchronization is required.</param>
        private static void GetLockingRequirements(out bool needsGlobalLocking, out bool needsGpuLocking)
        {
            // Unknown platforms get no locking at all.
            switch (PlatformId)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                    FFmpegDecoderGetLockingRequirements(out needsGlobalLocking, out needsGpuLocking);
                    break;
                case PlatformID.Unix:
                    LibFFmpegDecoderGetLockingRequirements(out needsGlobalLocking, out needsGpuLocking);
                    break;
                default:
                    needsGlobalLocking = false;
                    needsGpuLocking = false;
                    break;
            }
        }

        /// <summary>
        /// Creates the unmanaged decoder for the current platform.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="transcodedFilePath">The transcoded file path.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="frameRate">The frame rate.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="preferLibraryRgbConversion">The prefer library RGB conversion.</param>
        /// <param name="pDecoder">The created decoder, or zero on failure.</param>
        private static DecoderStatus DecoderCreate(string name, string sourceFilePath, string transcodedFilePath,
            int width, int height, double frameRate, double duration, bool preferLibraryRgbConversion,
            out IntPtr pDecoder)
        {
            VideoDecoderLog.Debug(
                $"Attempting to create VideoLibraryDecoderWrapper for {name}, {sourceFilePath}, " +
                $"{transcodedFilePath}");
            pDecoder = IntPtr.Zero;
            // Only the transcoded file is checked, since it is the one played. A missing file
            // returns ErrNotFound with pDecoder zero, and the library is never called.
            if (!File.Exists(transcodedFilePath))
            {
                return DecoderStatus.ErrNotFound;
            }

            switch (PlatformId)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                    // The callback is registered before creation, so messages logged during
                    // DecoderCreate reach log4net. LogCallbackRef lives in a static field, so the
                    // function pointer the library keeps stays valid for the whole process.
                    FFmpegDecoderSetLogFunction(LogCallbackRef);
                    return FFmpegDecoderCreate(name, sourceFilePath, transcodedFilePath, width,
                        height, frameRate, duration, preferLibraryRgbConversion, out pDecoder);
                case PlatformID.Unix:
                    LibFFmpegDecoderSetLogFunction(LogCallbackRef);
                    return LibFFmpegDecoderCreate(name, sourceFilePath, transcodedFilePath,
                        width, height, frameRate, duration, preferLibraryRgbConversion, out pDecoder);
                default:
                    break;
            }
            // Any other platform gets ErrUnsupported with pDecoder still zero.
            return DecoderStatus.ErrUnsupported;
        }

        /// <summary>
        /// Frees the decoder.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        private static void FFmpegDecoderFree(ref IntPtr pDecoder)
        {
            // Taking the pointer by ref lets this zero the caller's field, so repeated frees are
            // no-ops.
            if (pDecoder == IntPtr.Zero)
            {
                return;
            }
            switch (PlatformId)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                    // Without ref, the IntPtr argument selects the extern of the same name.
                    // Passing it by ref here would call this method again.
                    FFmpegDecoderFree(pDecoder);
                    FFmpegDecoderSetLogFunction(null);
                    break;
                case PlatformID.Unix:
                    LibFFmpegDecoderFree(pDecoder);
                    LibFFmpegDecoderSetLogFunction(null);
                    break;
                default:
                    break;
            }
            // Zeroed on every platform. On an unknown platform no decoder was ever created, so
            // nothing is leaked.
            pDecoder = IntPtr.Zero;
        }

        /// <summary>
        /// Gets the total frames.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        /// <returns>The total number of frames.</returns>
        private static int DecoderGetTotalFrames(IntPtr pDecoder)
        {
            // A zero decoder or an unknown platform reports 0 frames.
            if (pDecoder != IntPtr.Zero)
            {
                switch (PlatformId)
                {
                    case PlatformID.Win32NT:
                    case PlatformID.WinCE:
                    case PlatformID.Xbox:
                        return FFmpegDecoderGetTotalFrames(pDecoder);
                    case PlatformID.Unix:
                        return LibFFmpegDecoderGetTotalFrames(pDecoder);
                    default:
                        break;
                }
            }
            return 0;
        }

        /// <summary>
        /// Determines whether this decoder can play.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        /// <returns>
        ///   <c>true</c> if this decoder can play; otherwise, <c>false</c>.
        /// </returns>
        private static bool DecoderCanPlay(IntPtr pDecoder)
        {
            // A zero decoder or an unknown platform reports that it cannot play.
            if (pDecoder != IntPtr.Zero)
            {
                switch (PlatformId)
                {
                    case PlatformID.Win32NT:
                    case PlatformID.WinCE:
                    case PlatformID.Xbox:
                        return FFmpegDecoderCanPlay(pDecoder);
                    case PlatformID.Unix:
                        return LibFFmpegDecoderCanPlay(pDecoder);
                    default:
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the frame by time stamp.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="pBuffer">The buffer.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <returns><see langword="true"/> if the frame was decoded, <see langword="false"/> otherwise.</returns>
        private static bool DecoderGetFrameByTimeStamp(IntPtr pDecoder,
            long timeStamp, IntPtr pBuffer, ref int bufferSize)
        {
            // A disposed or never-created decoder reports false and size 0 without calling the
            // library.
            if (pDecoder == IntPtr.Zero)
            {
                bufferSize = 0;
                return false;
            }

            bool result = false;
            switch (PlatformId)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                    result = FFmpegDecoderGetFrameByTimeStamp(pDecoder, timeStamp, pBuffer, ref bufferSize);
                    break;
                case PlatformID.Unix:
                    result = LibFFmpegDecoderGetFrameByTimeStamp(pDecoder, timeStamp, pBuffer, ref bufferSize);
                    break;
                default:
                    break;
            }
            // && binds before ||. With a real buffer, the native result is returned as is. With
            // pBuffer zero, the call counts as a size query and succeeds when the library wrote
            // back a positive required size. This class only reaches here with its own non-zero
            // buffer, so the first case is the one that occurs.
            return result || pBuffer == IntPtr.Zero && bufferSize > 0;
        }

        /// <summary>
        /// Gets the frame.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        /// <param name="position">The position.</param>
        /// <param name="pBuffer">The buffer.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <returns><see langword="true"/> if the frame was decoded, <see langword="false"/> otherwise.</returns>
        private static bool DecoderGetFrame(IntPtr pDecoder, int position, IntPtr pBuffer, ref int bufferSize)
        {
            if (pDecoder == IntPtr.Zero)
            {
                bufferSize = 0;
                return false;
            }
            bool result = false;
            switch (PlatformId)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                    result = FFmpegDecoderGetFrame(pDecoder, position, pBuffer, ref bufferSize);
                    break;
                case PlatformID.Unix:
                    result = LibFFmpegDecoderGetFrame(pDecoder, position, pBuffer, ref bufferSize);
                    break;
                default:
                    break;
            }
            // Same return rule as the timestamp variant: a native success, or a positive size
            // reported for a zero buffer.
            return result || pBuffer == IntPtr.Zero && bufferSize > 0;
        }

        /// <summary>
        /// Gets the image layout.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        /// <param name="format">The format.</param>
        /// <param name="numPlanes">The num planes.</param>
        /// <param name="planeOffsets">The plane offsets.</param>
        /// <param name="planeStrides">The plane strides.</param>
        /// <param name="interleaved">if set to <c>true</c> [interleaved].</param>
        private static bool DecoderGetImageLayout(IntPtr pDecoder, out VideoLibraryImageFormat format,
            ref int numPlanes, int[] planeOffsets, int[] planeStrides, out bool interleaved)
        {
            // These fallback values only keep the out parameters assigned. They carry no
            // information about the video.
            if (pDecoder == IntPtr.Zero)
            {
                format = VideoLibraryImageFormat.Rgb;
                interleaved = false;
                return false;
            }
            bool result = false;
            switch (PlatformId)
            {
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Xbox:
                    result = FFmpegDecoderGetImageLayout(
                        pDecoder,
                        out format,
                        ref numPlanes,
                        planeOffsets,
                        planeStrides,
                        out interleaved);
                    break;
                case PlatformID.Unix:
                    result = LibFFmpegDecoderGetImageLayout(
                        pDecoder,
                        out format,
                        ref numPlanes,
                        planeOffsets,
                        planeStrides,
                        out interleaved);
                    break;
                default:
                    format = VideoLibraryImageFormat.Rgb;
                    interleaved = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Logs a message when called back from the underlying unmanaged code.
        /// </summary>
        /// <param name="logLevel">The log level.</param>
        /// <param name="message">The message.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void LogFunction(
            VideoLibraryLogLevel logLevel,
            [MarshalAs(UnmanagedType.LPWStr)] string message);

        /// <summary>
        /// Determines the level of message logging.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="message">The message.</param>
        private static void LogCallback(VideoLibraryLogLevel level, string message)
        {
            // A level without its own case is logged at Info.
            switch (level)
            {
                case VideoLibraryLogLevel.Fatal:
                    VideoDecoderLog.Fatal(message);
                    break;
                case VideoLibraryLogLevel.Error:
                    VideoDecoderLog.Error(message);
                    break;
                case VideoLibraryLogLevel.Warn:
                    VideoDecoderLog.Warn(message);
                    break;
                case VideoLibraryLogLevel.Debug:
                    VideoDecoderLog.Debug(message);
                    break;
                default:
                    VideoDecoderLog.Info(message);
                    break;
            }
        }

        /// <summary>
        /// Gets the RGB capabilities of this system.
        /// </summary>
        [DllImport("libvideo_sympholight.dll", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderGetRgbCapabilities")]
        private static extern DecoderRgbCapabilities FFmpegDecoderGetRgbCapabilities();

        /// <summary>
        /// Gets the locking requirements of this system.
        /// </summary>
        /// <param name="needsGlobalLocking">True if global synchronization is required.</param>
        /// <param name="needsGpuLocking">True if GPU synchronization is required. <paramref name="needsGlobalLocking"/> must also be true.</param>
        /// <returns><see langword="true"/> if the call succeeded without exceptions, <see langword="false"/> otherwise.</returns>
        [DllImport("libvideo_sympholight.dll", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderGetLockingRequirements")]
        private static extern bool FFmpegDecoderGetLockingRequirements(
            [MarshalAs(UnmanagedType.I1)] out bool needsGlobalLocking,
            [MarshalAs(UnmanagedType.I1)] out bool needsGpuLocking);

        /// <summary>
        /// Creates the unmanaged decoder.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="transcodedFilePath">The transcoded file path.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="frameRate">The frame rate.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="preferLibraryRgbConversion">The prefer library RGB conversion.</param>
        /// <param name="pDecoder">The created decoder.</param>
        /// <returns>The decoder status.</returns>
        [DllImport("libvideo_sympholight.dll", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderCreate", CharSet = CharSet.Unicode)]
        private static extern DecoderStatus FFmpegDecoderCreate(
            [In] [MarshalAs(UnmanagedType.LPWStr)] string name,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string sourceFilePath,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string transcodedFilePath,
            int width, int height, double frameRate, double duration,
            [MarshalAs(UnmanagedType.I1)] bool preferLibraryRgbConversion,
            out IntPtr pDecoder);

        /// <summary>
        /// Frees the decoder.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        [DllImport("libvideo_sympholight.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DecoderFree")]
        private static extern void FFmpegDecoderFree(IntPtr pDecoder);

        /// <summary>
        /// Determines whether this decoder can play.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        /// <returns>
        ///   <c>true</c> if this decoder can play; otherwise, <c>false</c>.
        /// </returns>
        [DllImport("libvideo_sympholight.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DecoderCanPlay")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool FFmpegDecoderCanPlay(IntPtr pDecoder);

        /// <summary>
        /// Gets the total frames.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        /// <returns>The total number of frames.</returns>
        [DllImport("libvideo_sympholight.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DecoderGetTotalFrames")]
        private static extern int FFmpegDecoderGetTotalFrames(IntPtr pDecoder);

        /// <summary>
        /// Decodes the frame nearest the given timestamp. The frame is
        /// converted to BGR. Sets the total number of bytes in the buffer if
        /// the <paramref name="bufferSize"/> is less than the required space.
        /// </summary>
        /// <param name="decoder">The decoder.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="frameBuffer">The buffer.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <returns><see langword="true"/> if the frame was decoded, <see langword="false"/> otherwise.</returns>
        [DllImport("libvideo_sympholight.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DecoderGetFrameByTimeStamp")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool FFmpegDecoderGetFrameByTimeStamp(IntPtr decoder,
            long timeStamp, IntPtr frameBuffer, ref int bufferSize);

        /// <summary>
        /// Decodes the frame at the given position. The frame is converted
        /// to BGR. Sets the total number of bytes in the buffer if
        /// the <paramref name="bufferSize"/> is less than the required space.
        /// </summary>
        /// <param name="decoder">The decoder.</param>
        /// <param name="position">The position.</param>
        /// <param name="frameBuffer">The buffer.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <returns><see langword="true"/> if the frame was decoded, <see langword="false"/> otherwise.</returns>
        [DllImport("libvideo_sympholight.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DecoderGetFrame")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool FFmpegDecoderGetFrame(IntPtr decoder,
            int position, IntPtr frameBuffer, ref int bufferSize);

        /// <summary>
        /// Returns the legacy layout information needed for buffer pool GPU allocation.
        /// </summary>
        [DllImport("libvideo_sympholight.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DecoderGetImageLayout")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool FFmpegDecoderGetImageLayout(IntPtr decoder,
            out VideoLibraryImageFormat format,
            ref int numPlanes,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] int[] planeOffsets,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] int[] planeStrides,
            out bool interleaved);

        /// <summary>
        /// Sets the log-function used by the decoder.
        /// </summary>
        /// <param name="logFunction">The log-function.</param>
        [DllImport("libvideo_sympholight.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "DecoderSetLogFunction")]
        private static extern void FFmpegDecoderSetLogFunction(
            [MarshalAs(UnmanagedType.FunctionPtr)] LogFunction logFunction);

        /// <summary>
        /// Gets the RGB capabilities of this system.
        /// </summary>
        [DllImport("libvideo_sympholight.so", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderGetRgbCapabilities")]
        private static extern DecoderRgbCapabilities LibFFmpegDecoderGetRgbCapabilities();

        /// <summary>
        /// Gets the locking requirements of this system.
        /// </summary>
        /// <param name="needsGlobalLocking">True if global synchronization is required.</param>
        /// <param name="needsGpuLocking">True if GPU synchronization is required.</param>
        /// <returns><see langword="true"/> if the call succeeded without exceptions, <see langword="false"/> otherwise.</returns>
        [DllImport("libvideo_sympholight.so", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderGetLockingRequirements")]
        private static extern bool LibFFmpegDecoderGetLockingRequirements(
            [MarshalAs(UnmanagedType.I1)] out bool needsGlobalLocking,
            [MarshalAs(UnmanagedType.I1)] out bool needsGpuLocking);

        /// <summary>
        /// Creates the unmanaged decoder.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="transcodedFilePath">The transcoded file path.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="frameRate">The frame rate.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="preferLibraryRgbConversion">The prefer library RGB conversion.</param>
        /// <param name="pDecoder">The created decoder; the caller must pass it to <see cref="LibFFmpegDecoderFree"/> if the call succeeded.</param>
        /// <returns>The decoder status.</returns>
        [DllImport("libvideo_sympholight.so", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderCreate", CharSet = CharSet.Unicode)]
        private static extern DecoderStatus LibFFmpegDecoderCreate(
            [In] [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
            [In] [MarshalAs(UnmanagedType.LPUTF8Str)] string sourceFilePath,
            [In] [MarshalAs(UnmanagedType.LPUTF8Str)] string transcodedFilePath,
            int width, int height, double frameRate, double duration,
            [MarshalAs(UnmanagedType.I1)] bool preferLibraryRgbConversion,
            out IntPtr pDecoder);

        /// <summary>
        /// Frees the decoder.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        [DllImport("libvideo_sympholight.so", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderFree")]
        private static extern void LibFFmpegDecoderFree(IntPtr pDecoder);

        /// <summary>
        /// Determines whether this decoder can play.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        /// <returns>
        ///   <c>true</c> if this decoder can play; otherwise, <c>false</c>.
        /// </returns>
        [DllImport("libvideo_sympholight.so", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderCanPlay")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool LibFFmpegDecoderCanPlay(IntPtr pDecoder);

        /// <summary>
        /// Gets the total frames.
        /// </summary>
        /// <param name="pDecoder">The decoder.</param>
        /// <returns>The total number of frames.</returns>
        [DllImport("libvideo_sympholight.so", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderGetTotalFrames")]
        private static extern int LibFFmpegDecoderGetTotalFrames(IntPtr pDecoder);

        /// <summary>
        /// Decodes the frame nearest the given timestamp. The frame is
        /// converted to BGR. Sets the total number of bytes in the buffer if
        /// the <paramref name="bufferSize"/> is less than the required space.
        /// </summary>
        /// <param name="decoder">The decoder.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="frameBuffer">The buffer.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <returns><see langword="true"/> if the frame was decoded, <see langword="false"/> otherwise.</returns>
        [DllImport("libvideo_sympholight.so", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderGetFrameByTimeStamp")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool LibFFmpegDecoderGetFrameByTimeStamp(IntPtr decoder,
            long timeStamp, IntPtr frameBuffer, ref int bufferSize);

        /// <summary>
        /// Decodes the frame at the given position. The frame is converted
        /// to BGR. Sets the total number of bytes in the buffer if
        /// the <paramref name="bufferSize"/> is less than the required space.
        /// </summary>
        /// <param name="decoder">The decoder.</param>
        /// <param name="position">The position.</param>
        /// <param name="frameBuffer">The buffer.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <returns><see langword="true"/> if the frame was decoded, <see langword="false"/> otherwise.</returns>
        [DllImport("libvideo_sympholight.so", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderGetFrame")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool LibFFmpegDecoderGetFrame(IntPtr decoder,
            int position, IntPtr frameBuffer, ref int bufferSize);

        /// <summary>
        /// Returns the legacy layout information needed for buffer pool GPU allocation.
        /// </summary>
        [DllImport("libvideo_sympholight.so", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderGetImageLayout")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool LibFFmpegDecoderGetImageLayout(IntPtr decoder,
            out VideoLibraryImageFormat format,
            ref int numPlanes,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] int[] planeOffsets,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] int[] planeStrides,
            [MarshalAs(UnmanagedType.I1)] out bool interleaved);

        /// <summary>
        /// Sets the log-function used by the decoder.
        /// </summary>
        /// <param name="logFunction">The log-function.</param>
        [DllImport("libvideo_sympholight.so", CallingConvention = CallingConvention.StdCall,
            EntryPoint = "DecoderSetLogFunction")]
        private static extern void LibFFmpegDecoderSetLogFunction(
            [MarshalAs(UnmanagedType.FunctionPtr)] LogFunction logFunction);
    }
}

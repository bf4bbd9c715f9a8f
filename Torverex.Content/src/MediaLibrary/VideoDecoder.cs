using System;
using log4net;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Owns the wrapper and disposes it. Maps a playback time to a looping position in the video,
    /// at the native rate or at a user frame rate.
    /// </summary>
    public class VideoDecoder : IDisposable
    {
        #region Data

        // Reference time, in one-unit as described here: http://msdn.microsoft.com/en-us/library/dd319599(VS.85).aspx
        private static long s_time; // Reference point time, in units of 100ns
        private static long s_timeReference; // very close to the time when Torverex was (re)started (initialized the first time this variable is used).  Survives context changes
        private static long s_frameCount; // Used to determine the FPS, computed by counting how many frames have elapsed, divided by the delta of actual frames

        private static readonly ILog s_log = LogManager.GetLogger(typeof(VideoDecoder).FullName);

        private bool disposed = false;
        private VideoLibraryDecoderWrapper m_videoDecoder;
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoDecoder" /> class.
        /// </summary>
        /// <param name="videoLibraryDecodeWrapper">
        /// The VideoDecode Library Wrapper
        /// </param>
        public VideoDecoder(VideoLibraryDecoderWrapper videoLibraryDecodeWrapper)
        {
            disposed = false;
            m_videoDecoder = videoLibraryDecodeWrapper;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Safe to call repeatedly. Afterwards FrameBuffer is null, ProducesRgbFrames is true and
        /// GetFrame returns false. Width, Height and GetLength need a decoder.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;

                if (m_videoDecoder != null)
                {
                    m_videoDecoder.Dispose();
                    m_videoDecoder = null;
                }
            }
        }
        #endregion

        #region Public Members

        public int Width
        {
            get
            {
                return m_videoDecoder.Width;
            }
        }

        public int Height
        {
            get
            {
                return m_videoDecoder.Height;
            }
        }

        public unsafe byte* FrameBuffer
        {
            get
            {
                if (m_videoDecoder == null)
                {
                    return null;
                }
                return m_videoDecoder.FrameBuffer;
            }
        }

        public bool ProducesRgbFrames
        {
            // Reports true when no decoder is present.
            get { return null == m_videoDecoder || m_videoDecoder.ProducesRgbFrames; }
        }
        /// <summary>
        /// Gets the frame.
        /// </summary>
        /// <param name="time">
        /// The time
        /// </param>
        /// <param name="userFrameRate">
        /// The user  frame rate
        /// </param>
        /// <param name="doLog">Log if true.</param>
        /// <returns>
        /// true if successful
        /// </returns>
        public bool GetFrame(long time, double userFrameRate, bool doLog)
        {
            string log = "";
            if (m_videoDecoder != null)
            {
                log = "VD GF: ";
                // userFrameRate = 0 means video should be played
                // at the actual video frame rate
                // otherwise, the userFrameRate will be treated as FPS when pumping frames
                double rateReference = userFrameRate > 0 ? userFrameRate / m_videoDecoder.FrameRate : 1;
                // time is in microseconds, and times 10 gives 100 ns units to match
                // GetVideoDuration. For example, user 50 fps on a 25 fps video gives a factor of
                // 2, so 1,000,000 µs becomes 20,000,000. With a 1.5 s video, 20,000,000 %
                // 15,000,000 = 5,000,000, which is a frame at 0.5 s. A zero duration makes the
                // modulo throw.
                long wantFrameAt = Convert.ToInt64(time * 10 * rateReference);
                // Want to be able to repeat video in a loop
                wantFrameAt %= GetVideoDuration();
                long videoDuration = GetVideoDuration();
                if (wantFrameAt < videoDuration)
                {
                    var result = m_videoDecoder.GetFrame(wantFrameAt);
                    log = log + "result: " + result;
                    if (doLog)
                    {
                        s_log.Debug(log);
                    }
                    return result;
                }
            }
            if(doLog)
            {
                s_log.Debug(log);
            }
            return false;
        }

        /// <summary>
        /// Returns the playback length in microseconds, scaled by the rate ratio. A 10 s video at
        /// 25 fps played at 50 fps gives 5,000,000.
        /// </summary>
        public long GetLength(double userFrameRate)
        {
            if (userFrameRate > 0)
            {
                return Convert.ToInt64(GetVideoLengthMicro() * m_videoDecoder.FrameRate / userFrameRate);
            }
            return GetVideoLengthMicro();
        }

        /// <summary>
        /// Gets the layout of the image.
        /// Always outputs the RGB image with interleaved layout
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="numPlanes">Maximum number of planes passed in/actual number of planes</param>
        /// <param name="planeOffsets">The offset. Allocated by caller.</param>
        /// <param name="planeStrides">The stride. Allocated by caller.</param>
        /// <param name="interleaved">interleaved</param>
        /// <returns></returns>
        public bool GetImageLayout(out VideoLibraryImageFormat format, ref int numPlanes, int[] planeOffsets, int[] planeStrides, out bool interleaved)
        {
            if (m_videoDecoder != null)
            {
                return m_videoDecoder.GetImageLayout(out format, ref numPlanes, planeOffsets, planeStrides, out interleaved);
            }
            // Without a decoder this reports Rgb, not interleaved, and failure. numPlanes and the
            // arrays are left untouched.
            format = VideoLibraryImageFormat.Rgb;
            interleaved = false;
            return false;
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Duration is taken as seconds here, giving microseconds.
        /// </summary>
        private long GetVideoLengthMicro()
        {
            return Convert.ToInt64(m_videoDecoder.Duration * 1e6);
        }

        /// <summary>
        /// Duration is taken as seconds here, giving 100 ns units.
        /// </summary>
        private long GetVideoDuration()
        {
            return Convert.ToInt64(m_videoDecoder.Duration * 1e7);
        }
        #endregion

    }
}

/*
 * Samples a decoded video frame at a set of normalized 2D target positions and writes one
 * ProPhotoColor per position into a value buffer. The per-frame work is split in two. Prepare maps
 * the timeline time to a video time, handling repeat and reverse playback. It rebuilds the
 * position-to-byte-offset mapping when it has been invalidated, then asks the decoder for the
 * frame. DoRender then reads the frame bytes at those offsets, converts RGB or YUV to float
 * colors, and applies per-channel gamma tables and an optional black threshold. Property, position
 * and size changes only mark the mapping invalid, so the costly rebuild happens once, in the next
 * Prepare. Decoder state is shared under _videoLock, and the volatile _isRendering and
 * _isDestroying flags let OnDestroy wait for a running Prepare or DoRender before disposing the
 * decoder.
 */
using System;
using System.IO;
using System.Threading;
using log4net;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model.ColorEffects;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;


namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    /// <summary>
    /// A render effect over Vector2D positions producing ProPhotoColor values, whose colors come
    /// from a media library video item decoded through a VideoDecoder.
    /// </summary>
    internal sealed class MediaVideoEffectImpl : RenderEffectImpl<Vector2D, ProPhotoColor>
    {
        private readonly MediaManager _mediaManager;
        /// <summary>
        /// Guards _videoDecoder, _videoItem, the offset arrays and the _frameValid and
        /// _mappingValid flags across Prepare, DoRender, property changes and OnDestroy.
        /// </summary>
        private readonly object       _videoLock = new object();

        /// <summary>
        /// Set only by a successful GetFrame in Prepare and cleared at the start of every Prepare
        /// and by ReleaseDecoder, so DoRender never samples a frame left from an earlier time.
        /// </summary>
        private bool     _frameValid;
        /// <summary>
        /// Becomes true only at the very end of UpdateOffsets, after all offset arrays are filled;
        /// any early return there leaves it false and the rebuild is retried on the next Prepare.
        /// </summary>
        private bool     _mappingValid;
        /// <summary>
        /// Byte offsets into the decoder's FrameBuffer, one per target position (the luma byte in
        /// YUV mode); uint.MaxValue marks a position that falls outside the image.
        /// </summary>
        private uint[]   _offsets;
        /// <summary>
        /// Chroma byte offsets parallel to _offsets, used only in YUV mode and set to null in RGB
        /// mode.
        /// </summary>
        private uint[]   _offsetsU;
        private uint[]   _offsetsV;
        private double   _gammaRed       = 1.0;
        private double   _gammaGreen     = 1.0;
        private double   _gammaBlue      = 1.0;    
        /// <summary>
        /// Target positions as given by DoUpdateTargetPositions; X and Y in the range 0 to 1 land
        /// inside the image, with Y = 1 mapping to the top row.
        /// </summary>
        private Vector2D[] _positions;
        /// <summary>
        /// Width divided by height of the target size, passed to GetRatioDependentSize when the
        /// mapping is built.
        /// </summary>
        private double     _ratio;
        /// <summary>
        /// Stored as a fraction 0 to 1 (the property is a percent); zero or less disables the
        /// check.
        /// </summary>
        private double     _blackThreshold;
        private bool       _blackThresholdEnabled;
        /// <summary>
        /// Lookup tables rebuilt whenever the matching gamma property changes and passed by ref to
        /// GetGammaCorrectedValue in DoRender.
        /// </summary>
        private float[]    _gammaTableRed;
        private float[]    _gammaTableGreen;
        private float[]    _gammaTableBlue;

        private VideoDecoder _videoDecoder;
        private IMediaLibraryVideoItemInternal _videoItem;

        /// <summary>
        /// Read by OnDestroy outside the lock, so it is volatile; each method that sets it true
        /// resets it in a finally block.
        /// </summary>
        private volatile bool _isRendering;
        private volatile bool _isDestroying;

        /** Static log for this class */
        private static readonly ILog _logbook = LogManager.GetLogger("Log", "Video");
        /** If true any error occuring during processing is logged (no logging in case of false).  */
        private bool _doLog;
        /** Counter for incoming frames. */
        private ulong _frameCounter;

        public MediaVideoEffectImpl(Torverex.Content.Model.RuntimeContent owner, Guid id, IValueBufferManager<ProPhotoColor> manager, MediaManager mediaManager, object designTimeObjectIdentificator)
            : base(owner, MediaVideoEffect.Type, id, manager, designTimeObjectIdentificator)
        {
            _mediaManager = mediaManager;
        }

        /** Increments the frame counter and resets logging trigger.
          * Should be called on every incoming frame. */
        private void IncFrameCounter()
        {
            _frameCounter++;
            _doLog = false;
        }

        /// <summary>
        /// Runs once per frame before DoRender. Video time is taken modulo the video length when
        /// the repeat property is set; without repeat, a time past the end stops here with no valid
        /// frame. A negative fps property plays backwards: with length 1000 and time 2300 under
        /// repeat, time becomes 300 and then 1000 - 300 = 700.
        /// </summary>
        public override void Prepare(
            long time,
            long length)
        {
            IncFrameCounter();

            if (_doLog)
            {
                _logbook.Debug("Prepare(0) Start");
            }

            // _frameValid is cleared inside the lock so a concurrent DoRender cannot see the old
            // frame as valid while this Prepare decides whether a new one exists.
            lock (_videoLock)
            {
                // clear buffer if invalid
                _frameValid = false;

                // With no decoder (no video assigned, or it was released) the method leaves with
                // _frameValid false, so DoRender writes nothing.
                if (_videoDecoder == null)
                {
                    if (_doLog)
                    {
                        _logbook.Debug("Prepare(1) No _videoDecoder object");
                    }
                    return;
                }

                // Set inside the lock before any decoder call so OnDestroy keeps waiting until
                // this work is done.
                _isRendering = true;
                try
                {

                // The mapping depends on decoder dimensions, positions and ratio, so it is rebuilt
                // here lazily after any of them changed.
                if (_mappingValid == false)
                {
                    UpdateOffsets();

                    if (_doLog)
                    {
                        _logbook.Debug("Prepare(2) UpdateOffsets _mappingValid:" + _mappingValid);
                    }
                }

                double userFrameRate = GetPropertyValue(MediaVideoEffect.PropertyFps);
                // The length is queried with the user frame rate, so time and length are in the
                // same units that GetFrame expects.
                long videoLength = _videoDecoder.GetLength(userFrameRate);


                if (_doLog)
                {
                    _logbook.Debug("Prepare(3) _mappingValid:" + _mappingValid + " userFrameRate:" + userFrameRate + " videoLength:" + videoLength);
                }

                // A zero or negative length skips GetFrame entirely, leaving _frameValid false.
                if (videoLength > 0)
                {
                    // The rate is made positive because GetFrame receives the magnitude; the
                    // direction is applied by mirroring the time below.
                    if (userFrameRate < 0)
                    {
                        // if framerate is < 0 the video is played backwards
                        userFrameRate = -userFrameRate;
                        if (time > videoLength)
                        {
                            if (GetPropertyValue(MediaVideoEffect.PropertyRepeat))
                            {
                                time = time % videoLength;
                            }
                            else
                            {
                                _isRendering = false;
                                if (_doLog)
                                {
                                    _logbook.Debug("Prepare(4) _isRendering:" + _isRendering + " time:" + time + " videoLength:" + videoLength);
                                }
                                return;
                            }
                        }
                        // Mirrors the time so that timeline time 0 shows the end of the video;
                        // time equal to the length maps to 0.
                        time = videoLength - time;
                        if (_doLog)
                        {
                            _logbook.Debug("Prepare(5) time:" + time + " videoLength:" + videoLength);
                        }
                    }
                    else
                    {
                        if (time > videoLength)
                        {
                            if (GetPropertyValue(MediaVideoEffect.PropertyRepeat))
                            {
                                time = time % videoLength;
                            }
                            else
                            {
                                _isRendering = false;
                                if (_doLog)
                                {
                                    _logbook.Debug("Prepare(6) _isRendering:" + _isRendering + " time:" + time + " videoLength:" + videoLength);
                                }
                                return;
                            }
                        }
                    }

                    if (_doLog)
                    {
                        _logbook.Debug("Prepare(7) Call _videoDecoder.GetFrame _isRendering:" + _isRendering + " time:" + time + " videoLength:" + videoLength);
                    }
                    // GetFrame's result becomes the frame validity that DoRender checks.
                    _frameValid = _videoDecoder.GetFrame(time, userFrameRate, _doLog);
                }
                if (_doLog)
                {
                    _logbook.Debug("Prepare(8) set _isRendering false time:" + time + " videoLength:" + videoLength);
                }
                }
                finally
                {
                    _isRendering = false;
                }
            }

            if (_doLog)
            {
                _logbook.Debug("Prepare(10) End");
            }
        }

        /// <summary>
        /// Teardown order matters: the destroying flag is raised first so new DoRender calls return
        /// false, then active rendering is awaited, and only then is the decoder disposed under the
        /// lock.
        /// </summary>
        protected override void OnDestroy()
        {
            _isDestroying = true;

            // Polls every 10 ms; this wait happens outside the lock because Prepare and DoRender
            // hold the lock while _isRendering is true.
            while (_isRendering)
                Thread.Sleep(10);

            lock (_videoLock)
            {
                // Marking the mapping invalid keeps DoRender from using offsets built for the
                // disposed decoder.
                _mappingValid = false;
                ReleaseDecoder();
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Reads gamma and black-threshold settings and builds the gamma tables before a video is
        /// attached, so DoRender has tables from its first call.
        /// </summary>
        protected override void OnInitializing(Torverex.Content.Model.DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);

            // Initialize gamma
            _gammaRed = GetPropertyValue(MediaVideoEffect.PropertyGammaRed);
            _gammaGreen = GetPropertyValue(MediaVideoEffect.PropertyGammaGreen);
            _gammaBlue = GetPropertyValue(MediaVideoEffect.PropertyGammaBlue);
            _gammaTableRed = CreateGammaTable(_gammaRed, GammaTableSteps);
            _gammaTableGreen = CreateGammaTable(_gammaGreen, GammaTableSteps);
            _gammaTableBlue = CreateGammaTable(_gammaBlue, GammaTableSteps);
            // For example, a property value of 10 gives 0.1, so pixels whose average channel value
            // is below 0.1 are turned black.
            _blackThreshold = GetPropertyValue(MediaVideoEffect.PropertyBlackThreshold) / 100.0; // Percent -> 0.0f - 1.0f
            _blackThresholdEnabled = _blackThreshold > 0.0;

            IMediaLibraryVideoItemInternal video = specification.GetPropertyValue(MediaVideoEffect.PropertyVideo);

            // A null item or one that is not in the Video category leaves the effect without a
            // decoder, so Prepare returns early.
            if ((video != null) && (video.Category == MediaFileType.Video))
            {
                lock (_videoLock)
                {
                    // Any decoder created earlier is disposed before being replaced.
                    ReleaseDecoder();

                    _videoItem = video;
                    // The second argument is whether a specific marker file exists on the system.
                    _videoDecoder = _mediaManager.CreateVideoDecoder(video, File.Exists("/etc/torverex/SymplCoreS"));
                }
            }
        }

        /// <summary>
        /// Only the mapping flag is cleared for ratio changes; offsets are rebuilt in the next
        /// Prepare. Gamma and threshold changes update their values and tables at once.
        /// </summary>
        protected override void OnPropertyChanged(Torverex.Content.Model.RuntimeProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Description == AspectRatioAdaptable.PropertyRatio)
            {
                _mappingValid = false;
            }
            else if (property.Description == MediaVideoEffect.PropertyVideo)
            {
                IMediaLibraryVideoItemInternal video = property.Value as IMediaLibraryVideoItemInternal;

                if ((video != null) && (video.Category == MediaFileType.Video))
                {
                    lock (_videoLock)
                    {
                        // Assigning the same item again keeps the current decoder and mapping;
                        // only a different item causes a new decoder to be created.
                        if (_videoItem != video)
                        {
                            _mappingValid = false;

                            ReleaseDecoder();

                            _videoItem = video;
                            _videoDecoder = _mediaManager.CreateVideoDecoder(video, File.Exists("/etc/torverex/SymplCoreS"));
                            
                        }
                    }
                }
                else
                {
                    // Clearing the video, or assigning a non-video item, disposes the decoder, so
                    // later Prepare calls find no decoder and render nothing.
                    lock (_videoLock)
                    {
                        _mappingValid = false;

                        ReleaseDecoder();
                    }
                }
            }
            else if (property.Description == MediaVideoEffect.PropertyBlackThreshold)
            {
                 _blackThreshold        = GetPropertyValue(MediaVideoEffect.PropertyBlackThreshold) / 100.0; // Percent -> 0.0f - 1.0f
                 _blackThresholdEnabled = _blackThreshold > 0.0;
            }
            else if (property.Description == MediaVideoEffect.PropertyGammaRed)
            {
                // Only the table of the changed channel is rebuilt.
                _gammaRed      = GetPropertyValue(MediaVideoEffect.PropertyGammaRed);
                _gammaTableRed = CreateGammaTable(_gammaRed, GammaTableSteps); // updates gammaTable
            }
            else if (property.Description == MediaVideoEffect.PropertyGammaGreen)
            {
                _gammaGreen      = GetPropertyValue(MediaVideoEffect.PropertyGammaGreen);
                _gammaTableGreen = CreateGammaTable(_gammaGreen, GammaTableSteps); // updates gammaTable
            }
            else if (property.Description == MediaVideoEffect.PropertyGammaBlue)
            {
                _gammaBlue      = GetPropertyValue(MediaVideoEffect.PropertyGammaBlue);
                _gammaTableBlue = CreateGammaTable(_gammaBlue, GammaTableSteps); // updates gammaTable
            }
        }

        /// <summary>
        /// Keeps a reference to the caller's array rather than a copy; offsets are recomputed from
        /// it in the next Prepare.
        /// </summary>
        protected override void DoUpdateTargetPositions(Vector2D[] positions)
        {
            _positions = positions;
            _mappingValid = false;
        }

        /// <summary>
        /// For example, a size of 1920 by 1080 gives a ratio of about 1.778; any change larger than
        /// double.Epsilon invalidates the mapping.
        /// </summary>
        protected override void DoUpdateSize(Vector2D size)
        {
            double ratio = size.X / size.Y;

            if (Math.Abs(_ratio - ratio) > double.Epsilon)
            {
                _ratio = ratio;
                _mappingValid = false;
            }
        }

        /// <summary>
        /// Fills values with one color per channel, starting at startChannel in the offset mapping,
        /// so _offsets must hold at least startChannel + values.Length entries. Returns true once
        /// the frame was available to sample.
        /// </summary>
        protected override unsafe bool DoRender(long position, long length, int startChannel, IValueBuffer<ProPhotoColor> values)
        {
            lock (_videoLock)
            {
            // Without a decoded frame and a valid mapping, or while the effect is being destroyed,
            // nothing is written and false is returned so the caller keeps its own values.
            if (_frameValid == false || _mappingValid == false || _isDestroying)
            {
                return false;
            }

            // Flags active rendering for OnDestroy while the buffers are pinned and the frame
            // memory is read.
            _isRendering = true;
            try
            {

            var logLine = string.Empty;

            fixed (ProPhotoColor* pValues = values.Data)
            {
                logLine = "1";
                // Pins the offset array from the first channel of this call, so pOffsets[i] is the
                // offset for values[i].
                fixed (uint* pOffsets = &_offsets[startChannel])
                {
                    logLine = "2";
                    byte* pFrame = _videoDecoder.FrameBuffer;
                    if (pFrame != null)
                    {
                        logLine = "3 ";
                        for (int i = 0, count = values.Length; i < count; i++)
                        {
                           bool internalDoLog = _doLog && (i >= 100 && i < 105);  // Start at index 100 - stop at index 105 

                            // uint.MaxValue means the position lies outside the image; those
                            // channels become fully transparent black.
                            uint offset = pOffsets[i];

                            if (offset < uint.MaxValue)
                            {
                                // The RGB layout stores each pixel in 4 bytes with blue first, so
                                // byte 2 is red and byte 0 is blue.
                                if (_videoDecoder.ProducesRgbFrames)
                                {
                                    pValues[i].R = pFrame[offset + 2] / 255.0f; // Red
                                    pValues[i].G = pFrame[offset + 1] / 255.0f; // Green
                                    pValues[i].B = pFrame[offset + 0] / 255.0f; // Blue
                                    pValues[i].A = 1.0f;
                                }
                                else // YUV
                                {
                                    fixed (uint* pOffsetsU = &_offsetsU[startChannel], pOffsetsV = &_offsetsV[startChannel])
                                    {
                                        // Luma is offset by 16 and scaled by 1.164, and chroma is
                                        // centered on 128. For example, Y = 235 with U = V = 128
                                        // gives c = 254.916, which truncates to 254 per channel.
                                        double c = (pFrame[offset] - 16) * 1.164;
                                        int d = pFrame[pOffsetsU[i]] - 128;
                                        int e = pFrame[pOffsetsV[i]] - 128;

                                        int red = (int)(c + 1.793 * e);
                                        int green = (int)(c - 0.213 * d - 0.533 * e);
                                        int blue = (int)(c + 2.112 * d);

                                        // Clamps to 0..255 without branches: (-v >> 31) is all
                                        // ones only for a positive v, so zero or negative values
                                        // become 0. Then (255 - v) >> 31 is all ones only for v
                                        // above 255, which masks to 255. For example, 300 becomes
                                        // 255 and -20 becomes 0.
                                        int clamped = (-red >> 31) & red;
                                        pValues[i].R = ((((255 - clamped) >> 31) | clamped) & 0x00FF) / 255.0f;

                                        clamped = (-green >> 31) & green;
                                        pValues[i].G = ((((255 - clamped) >> 31) | clamped) & 0x00FF) / 255.0f;

                                        clamped = (-blue >> 31) & blue;
                                        pValues[i].B = ((((255 - clamped) >> 31) | clamped) & 0x00FF) / 255.0f;

                                        pValues[i].A = 1.0f;
                                    }
                                }

                                // in case of gamma the token values are modified
                                if (Math.Abs(_gammaRed - 1) > 0.001)
                                {
                                    // Gamma runs only when a channel's gamma differs from 1 by
                                    // more than 0.001, so the default of 1.0 costs nothing.
                                    pValues[i].R = GetGammaCorrectedValue(ref _gammaTableRed, pValues[i].R, _gammaRed);
                                }

                                if (Math.Abs(_gammaGreen - 1) > 0.001)
                                {
                                    pValues[i].G = GetGammaCorrectedValue(ref _gammaTableGreen, pValues[i].G, _gammaGreen);
                                }

                                if (Math.Abs(_gammaBlue - 1) > 0.001)
                                {
                                    pValues[i].B = GetGammaCorrectedValue(ref _gammaTableBlue, pValues[i].B, _gammaBlue);
                                }

                                if (internalDoLog)
                                {
                                    logLine += "[R:" + pValues[i].R + " G:" + pValues[i].G + " B:" + pValues[i].B + "] ";
                                }

                                // The average is taken after gamma correction; for example, with
                                // threshold 0.1, a pixel of (0.05, 0.1, 0.12) averages 0.09 and is
                                // set to black. Alpha stays 1, so the pixel is opaque black, not
                                // transparent.
                                if (_blackThresholdEnabled
                                   && ((pValues[i].R + pValues[i].G + pValues[i].B)/3.0f) < _blackThreshold)
                                {
                                    pValues[i].R = 0.0f;
                                    pValues[i].G = 0.0f;
                                    pValues[i].B = 0.0f;
                                    if (internalDoLog)
                                    {
                                        logLine += "BlackThresholdReset ";
                                    }
                                }
                            }
                            else
                            {
                                // Unlike a thresholded pixel, alpha is 0 here, marking the channel
                                // as having no video content.
                                pValues[i].R = 0.0f;
                                pValues[i].G = 0.0f;
                                pValues[i].B = 0.0f;
                                pValues[i].A = 0.0f;
                                if (internalDoLog)
                                {
                                    logLine += "[R:" + pValues[i].R + " G:" + pValues[i].G + " B:" + pValues[i].B + "] ";
                                }
                            }
                        }
                    }
                }
            }

            if (_doLog)
            {
                _logbook.Debug(logLine);
            }
            }
            finally
            {
                _isRendering = false;
            }
            }

            // Returned after the pinned block finishes.
            return true;
        }

        /// <summary>
        /// All callers hold _videoLock. Clearing _videoItem makes OnPropertyChanged treat the next
        /// assigned item as new, and clearing _frameValid stops DoRender from reading the disposed
        /// decoder's frame buffer.
        /// </summary>
        private void ReleaseDecoder()
        {
            if (_videoDecoder != null)
            {
                _videoDecoder.Dispose();
                _videoDecoder = null;
                _videoItem = null;
                _frameValid = false;
            }
        }

        /// <summary>
        /// Maps each target position to byte offsets in the decoder's frame layout. Every early
        /// return leaves _mappingValid false, so DoRender stays off and Prepare tries again on the
        /// next frame.
        /// </summary>
        private void UpdateOffsets()
        {
            if ((_mappingValid == false) && (_videoDecoder != null) && (_positions != null))
            {
                // The mapping is built only when the item's encoded size is known and matches the
                // decoder's dimensions.
                if ((_videoItem.EncodedWidth == 0) || (_videoItem.EncodedHeight == 0) || (_videoItem.EncodedWidth != _videoDecoder.Width) || (_videoItem.EncodedHeight != _videoDecoder.Height))
                {
                    return;
                }

                int imageWidth;
                int imageHeight;
                // When the display size exceeds the encoded size, it is shrunk by the larger of
                // the two ratios so it fits the encoded frame. For example, display 1280x720 over
                // encoded 640x480 gives ratios 2 and 1.5, scale 2, and an image of 640x360.
                if ((_videoItem.Width > _videoItem.EncodedWidth) || (_videoItem.Height > _videoItem.EncodedHeight))
                {
                    double widthRatio  = _videoItem.Width / (double)_videoItem.EncodedWidth;
                    double heightRatio = _videoItem.Height / (double)_videoItem.EncodedHeight;
                    double scale = heightRatio > widthRatio ? heightRatio : widthRatio;

                    imageWidth  = (int)(_videoItem.Width  / scale);
                    imageHeight = (int)(_videoItem.Height / scale);
                }
                else
                {
                    imageWidth  = _videoItem.Width;
                    imageHeight = _videoItem.Height;
                }

                // Margin is calculated for both sides, so first subtract 1, second is for a 0
                // based position (to prevent that 1.0 is found outside of the array).
                double imageWidthMinusOne  = imageWidth  - 1;
                double imageHeightMinusOne = imageHeight - 1;

                // GetRatioDependentSize adjusts the two spans for the target ratio. The margins
                // below split any difference from the full span equally on both sides; for
                // example, 639 adjusted to 479 gives a margin of 80.
                this.GetRatioDependentSize(_ratio, ref imageWidthMinusOne, ref imageHeightMinusOne);

                // This has to be double as uint can not be negative (can happen if image is smaller than texture).
                double horizontalMargin = (imageWidth  - 1 - imageWidthMinusOne)  / 2.0;
                double verticalMargin   = (imageHeight - 1 - imageHeightMinusOne) / 2.0;

                // If the encoded video size is smaller that the video item (because it is filled up with black)
                // the size of the encoded video is used.

                uint encodedWidth = (uint)_videoDecoder.Width;
                // The offset arrays are replaced here, but DoRender does not read them until
                // _mappingValid is set at the end.
                int mappingCount  = _positions.Length;

                _offsets = new uint[mappingCount];

                int planeCount = 3;
                int[] imageOffsets = new int[planeCount];
                int[] imageStrides = new int[planeCount];
                VideoLibraryImageFormat format;

                // The layout call may change planeCount, and it fills the per-plane start offsets
                // and row strides used below.
                if (!_videoDecoder.GetImageLayout(out format, ref planeCount, imageOffsets, imageStrides, out bool planesSeparated))
                    return;

                if (_videoDecoder.ProducesRgbFrames)
                {
                    // RGB is accepted only as a single plane with rows of exactly 4 bytes per
                    // pixel and the separated flag set, matching the 4-byte-per-pixel formula used
                    // below.
                    if (format != VideoLibraryImageFormat.Rgb
                        || planeCount != 1
                        || (!planesSeparated || imageStrides[0] != encodedWidth * 4))
                    {
                        return;
                    }

                    _offsetsU = null;
                    _offsetsV = null;

                    for (int i = 0; i < mappingCount; i++)
                    {
                        Vector2D position = _positions[i];
                        // Y is flipped, so position Y = 1 is row 0. For example, with zero margins
                        // and spans 639 and 359, position (0.5, 1.0) gives x = Math.Round(319.5) =
                        // 320 and y = 0.
                        uint x = (uint)Math.Round(horizontalMargin + position.X * imageWidthMinusOne);
                        uint y = (uint)Math.Round(verticalMargin + (1.0 - position.Y) * imageHeightMinusOne);

                        if ((x < imageWidth) && (y < imageHeight))
                        {
                            // For example, pixel (320, 0) gives offset 1280 plus the plane's start
                            // offset.
                            _offsets[i] = 4 * (y * encodedWidth + x) + (uint)imageOffsets[0];
                        }
                        else
                        {
                            _offsets[i] = uint.MaxValue;
                        }
                    }

                }
                else // YUV
                {
                    // YUV is accepted as either 2 planes (separated) or 3 planes (not separated);
                    // any other combination leaves the mapping invalid.
                    if (format != VideoLibraryImageFormat.Yuv
                        || (planesSeparated && planeCount != 2)
                        || (!planesSeparated && planeCount != 3))
                    {
                        return;
                    }

                    _offsetsU = new uint[mappingCount];
                    _offsetsV = new uint[mappingCount];

                    if (planesSeparated)
                    {
                        for (int i = 0; i < mappingCount; i++)
                        {
                            Vector2D position = _positions[i];
                            uint x = (uint)Math.Round(horizontalMargin + position.X * imageWidthMinusOne);
                            uint y = (uint)Math.Round(verticalMargin + (1.0 - position.Y) * imageHeightMinusOne);

                            if ((x < imageWidth) && (y < imageHeight))
                            {
                                // Luma is one byte per pixel at its row stride.
                                _offsets[i] = (uint)imageOffsets[0] + y * (uint)imageStrides[0] + x;
                                // The second plane holds U and V interleaved at half resolution in
                                // both directions, with one pair per two pixels. For example, x =
                                // 321 and y = 5 give U at start + 2 * stride + 320 and V one byte
                                // later.
                                _offsetsU[i] = (uint)imageOffsets[1] + (y / 2) * (uint)imageStrides[1] + (uint)Math.Floor(x / 2.0) * 2;
                                _offsetsV[i] = _offsetsU[i] + 1;
                            }
                            else
                            {
                                _offsets[i] = uint.MaxValue;
                                _offsetsU[i] = uint.MaxValue;
                                _offsetsV[i] = uint.MaxValue;
                            }
                        }
                    }
                    else // In one plane
                    {
                        for (int i = 0; i < mappingCount; i++)
                        {
                            Vector2D position = _positions[i];
                            uint x = (uint)Math.Round(horizontalMargin + position.X * imageWidthMinusOne);
                            uint y = (uint)Math.Round(verticalMargin + (1.0 - position.Y) * imageHeightMinusOne);

                            if ((x < imageWidth) && (y < imageHeight))
                            {
                                // Three planes: luma at full resolution.
                                _offsets[i] = y * (uint)imageStrides[0] + x + (uint)imageOffsets[0];
                                // U and V sit in their own planes at half resolution in both
                                // directions, one byte per 2x2 pixel block, each plane with its
                                // own stride and start offset.
                                _offsetsU[i] = (y / 2) * (uint)imageStrides[1] + x / 2 + (uint)imageOffsets[1];
                                _offsetsV[i] = (y / 2) * (uint)imageStrides[2] + x / 2 + (uint)imageOffsets[2];
                            }
                            else
                            {
                                _offsets[i] = uint.MaxValue;
                                _offsetsU[i] = uint.MaxValue;
                                _offsetsV[i] = uint.MaxValue;
                            }
                        }
                    }
                }

                // Set only after every offset array is complete, which lets DoRender trust all of
                // them.
                _mappingValid = true;
            }
        }
    }
}

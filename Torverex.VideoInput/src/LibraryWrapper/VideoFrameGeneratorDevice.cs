using System;
using System.Collections.ObjectModel;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Enums;

namespace Torverex.VideoInput.LibraryWrapper
{
    /// <summary>
    /// A capture source that generates its frames itself: a colour that runs through the hue circle,
    /// one step a frame, with a bright line moving down the picture. It stands in the source list
    /// as a capture device, so it can be used without capture hardware.
    /// </summary>
    internal unsafe class VideoFrameGeneratorDevice : VideoSourceBase, IVideoCaptureDeviceSource, IVideoFrameGenerator
    {
        #region Fields

        private readonly ReadOnlyCollection<VideoCaptureFormat> _supportedCaptureFormats;
        private VideoCaptureFormat _captureFormat;

        #endregion

        #region Constructors

        public VideoFrameGeneratorDevice()
            : this(ModuleMessages.VideoFrameGeneratorName, FrameGeneratorIdentifier)
        {
        }

        protected VideoFrameGeneratorDevice(string name, string identifier)
            : base(name, identifier, VideoSourceType.CaptureDeviceSource)
        {
            _supportedCaptureFormats = new ReadOnlyCollection<VideoCaptureFormat>(new[]
            {
                new VideoCaptureFormat(320, 240, 30, VideoPixelFormat.RGB24),
                new VideoCaptureFormat(640, 480, 30, VideoPixelFormat.RGB24),
                new VideoCaptureFormat(1280, 720, 30, VideoPixelFormat.RGB24),
                new VideoCaptureFormat(1920, 1080, 30, VideoPixelFormat.RGB24),
            });

            _captureFormat = _supportedCaptureFormats[1];
        }

        #endregion

        #region Properties

        public ReadOnlyCollection<VideoCaptureFormat> SupportedCaptureFormats => _supportedCaptureFormats;

        /// <summary>
        /// Only formats of <see cref="SupportedCaptureFormats"/> are taken; another value throws.
        /// </summary>
        public VideoCaptureFormat CaptureFormat
        {
            get => _captureFormat;

            set
            {
                if (!_supportedCaptureFormats.Contains(value))
                {
                    throw new ArgumentException("Capture format not supported.", nameof(value));
                }

                if (!_captureFormat.Equals(value))
                {
                    _captureFormat = value;
                    CaptureFormatChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public override FrameSize Size => new FrameSize(_captureFormat.FrameSize.Width, _captureFormat.FrameSize.Height);

        protected override float FrameRate => _captureFormat.FrameRate;

        #endregion

        #region Events

        public event EventHandler CaptureFormatChanged;

        #endregion

        #region Methods

        protected override void RenderFrame(byte* buffer, FrameSize size, long frameNumber)
        {
            var pixels = new Span<uint>(buffer, (int)size.PixelCount);
            pixels.Fill(HueToBgra((int)(frameNumber % 360)));

            // A white line, one row a frame, so that following frames always differ.
            var row = (int)(frameNumber % size.Height);
            pixels.Slice(row * (int)size.Width, (int)size.Width).Fill(0xFFFFFFFFu);
        }

        /// <summary>
        /// Fully saturated colour of the given hue (degrees), as a B G R A pixel.
        /// </summary>
        protected static uint HueToBgra(int hue)
        {
            var sector = hue / 60;
            var fraction = (hue % 60) * 255 / 60;
            uint r, g, b;

            switch (sector)
            {
                case 0: r = 255; g = (uint)fraction; b = 0; break;
                case 1: r = (uint)(255 - fraction); g = 255; b = 0; break;
                case 2: r = 0; g = 255; b = (uint)fraction; break;
                case 3: r = 0; g = (uint)(255 - fraction); b = 255; break;
                case 4: r = (uint)fraction; g = 0; b = 255; break;
                default: r = 255; g = 0; b = (uint)(255 - fraction); break;
            }

            return Bgra(r, g, b);
        }

        /// <summary>
        /// Packs a pixel so that its bytes lie in memory as B, G, R, A.
        /// </summary>
        protected static uint Bgra(uint r, uint g, uint b)
        {
            return b | (g << 8) | (r << 16) | 0xFF000000u;
        }

        #endregion

        #region Class Fields

        /// <summary>
        /// Identifier of the frame generator source.
        /// </summary>
        public const string FrameGeneratorIdentifier = "Torverex.VideoInput.FrameGenerator";

        #endregion
    }
}

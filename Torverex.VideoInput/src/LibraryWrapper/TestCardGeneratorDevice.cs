using System;

namespace Torverex.VideoInput.LibraryWrapper
{
    /// <summary>
    /// The test card: a capture source that shows eight colour bars (white, yellow, cyan, green,
    /// magenta, red, blue, black) with a grey scale strip below them.
    /// </summary>
    internal unsafe class TestCardGeneratorDevice : VideoFrameGeneratorDevice
    {
        public TestCardGeneratorDevice()
            : base(ModuleMessages.TestCardName, TestCardIdentifier)
        {
        }

        protected override void RenderFrame(byte* buffer, FrameSize size, long frameNumber)
        {
            var width = (int)size.Width;
            var height = (int)size.Height;
            var pixels = new Span<uint>(buffer, width * height);
            var barsHeight = height * 3 / 4;

            // The first row is drawn, then copied to the rows of the bars.
            var firstRow = pixels.Slice(0, width);
            for (var x = 0; x < width; x++)
            {
                firstRow[x] = _bars[x * _bars.Length / width];
            }

            for (var y = 1; y < barsHeight; y++)
            {
                firstRow.CopyTo(pixels.Slice(y * width, width));
            }

            if (barsHeight < height)
            {
                var scaleRow = pixels.Slice(barsHeight * width, width);
                for (var x = 0; x < width; x++)
                {
                    var level = (uint)(x * 256 / width);
                    scaleRow[x] = Bgra(level, level, level);
                }

                for (var y = barsHeight + 1; y < height; y++)
                {
                    scaleRow.CopyTo(pixels.Slice(y * width, width));
                }
            }
        }

        #region Class Fields

        /// <summary>
        /// Identifier of the test card source.
        /// </summary>
        public const string TestCardIdentifier = "Torverex.VideoInput.TestCard";

        private static readonly uint[] _bars =
        {
            Bgra(255, 255, 255),
            Bgra(255, 255, 0),
            Bgra(0, 255, 255),
            Bgra(0, 255, 0),
            Bgra(255, 0, 255),
            Bgra(255, 0, 0),
            Bgra(0, 0, 255),
            Bgra(0, 0, 0),
        };

        #endregion
    }
}

using Torverex.Contracts.Content;

// ReSharper disable once CheckNamespace
namespace Torverex.Sympholight.Scripting
{
    /// <summary>
    /// Encoding parameter wrapper
    /// </summary>
    internal sealed class ScriptEncodingParameters : IEncodingParameters
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ScriptEncodingParameters()
        {
            // Defaults when no values are passed: 1280 x 720 at a bit rate of 8000, in whatever
            // unit the consumer of IEncodingParameters uses.
            Width = 1280;
            Height = 720;
            BitRate = 8000;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ScriptEncodingParameters(int width, int height, int bitRate)
        {
            // Stored as given. Zero or negative sizes and rates are not rejected here.
            Width = width;
            Height = height;
            BitRate = bitRate;
        }

        /// <summary>
        /// Plain backing field. The setter also accepts any value without checking it.
        /// </summary>
        private int width;

        /// <inheritdoc/>
        public int Width { get => width; set => width = value; }

        private int height;

        /// <inheritdoc />
        public int Height { get => height; set => height = value; }

        private int bitRate;

        /// <inheritdoc/>
        public int BitRate { get => bitRate; set => bitRate = value; }
    }
}

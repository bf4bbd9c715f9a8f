/*
 * Holds the width, height and bit rate used for encoding as plain mutable values behind
 * IEncodingParameters. Each property reads and writes its backing field with no checks, so any int
 * is kept as given, including zero or a negative value.
 */
using Torverex.Contracts.Content;

namespace Torverex.Sympholight.Scripting
{
    internal sealed class EncodingParameters : IEncodingParameters
    {
        private int width;
        private int height;
        private int bitRate;

        /// <summary>
        /// The parameterless form gives 1280 by 720 at a bit rate of 8000. Callers who need other
        /// values use the three-argument constructor or set the properties afterwards.
        /// </summary>
        public EncodingParameters()
        {
            Width = 1280;
            Height = 720;
            BitRate = 8000;
        }

        public EncodingParameters(int width, int height, int bitRate)
        {
            Width = width;
            Height = height;
            BitRate = bitRate;
        }

        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public int BitRate
        {
            get
            {
                return bitRate;
            }
            set
            {
                bitRate = value;
            }
        }
    }
}

/*
 * Turns planar or semi-planar 4:2:0 frame buffers into a tightly packed array of 0x00RRGGBB ints.
 * ConvertToRgb finds each pixel's luma sample and its shared chroma samples from per-plane offsets
 * and strides. YuvToRgb then does the fixed-point conversion for each sample, and ClampToByte
 * saturates each channel.
 */
namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Converts YUV 4:2:0 frames into 32-bit RGB pixels.
    /// </summary>
    internal static class YuvConverter
    {
        /// <summary>
        /// Converts a frame, either with interleaved chroma (one plane holding U and V pairs) or with separate U and V planes.
        /// </summary>
        public static unsafe void ConvertToRgb(byte* source, byte* destination, int width, int height, int[] planeOffsets, int[] planeStrides, bool interleavedChroma)
        {
            // Output is written in sequence with no row stride, so destination must hold width *
            // height * 4 bytes; neither buffer is bounds-checked.
            int* pixel = (int*)destination;

            if (interleavedChroma)
            {
                for (int row = 0; row < height; row++)
                {
                    for (int column = 0; column < width; column++)
                    {
                        byte luma = source[row * planeStrides[0] + column + planeOffsets[0]];
                        // Each 2x2 block shares one U,V pair, so row and column are halved, and
                        // the column is rounded down to an even byte offset because each pair is
                        // two bytes wide. Example: row 3, column 5 gives 1 * planeStrides[1] + 4 +
                        // planeOffsets[1], with V at the next byte.
                        int chromaIndex = row / 2 * planeStrides[1] + column / 2 * 2 + planeOffsets[1];
                        byte chromaU = source[chromaIndex];
                        byte chromaV = source[chromaIndex + 1];
                        *pixel = YuvToRgb(luma, chromaU, chromaV);
                        pixel++;
                    }
                }
                return;
            }

            for (int row = 0; row < height; row++)
            {
                for (int column = 0; column < width; column++)
                {
                    byte luma = source[row * planeStrides[0] + column + planeOffsets[0]];
                    // Separate planes need a third offset and stride, so both arrays must have at
                    // least three entries on this path, while the interleaved path reads only two.
                    byte chromaU = source[row / 2 * planeStrides[1] + column / 2 + planeOffsets[1]];
                    byte chromaV = source[row / 2 * planeStrides[2] + column / 2 + planeOffsets[2]];
                    *pixel = YuvToRgb(luma, chromaU, chromaV);
                    pixel++;
                }
            }
        }

        /// <summary>
        /// Converts one YUV sample to a pixel laid out as 0x00RRGGBB.
        /// </summary>
        public static int YuvToRgb(byte y, byte u, byte v)
        {
            // Int plus uint promotes to long, so negative sums survive until the cast to int and
            // the arithmetic shift. Example: y=255 and u=v=128 give scaledLuma 18996 and a sum of
            // 17836 for every channel, which shifts to 278 and clamps to 255, giving white. y=0
            // with the same chroma gives -1160, which shifts to -19 and clamps to 0.
            uint scaledLuma = y * 4882229u >> 16;
            int red = (int)(v * 102 + scaledLuma - 14216L) >> 6;
            int green = (int)(-(v * 52 + u * 25) + scaledLuma + 8696L) >> 6;
            int blue = (int)(u * 128 + scaledLuma - 17544L) >> 6;

            return ClampToByte(blue) | ClampToByte(green) << 8 | ClampToByte(red) << 16;
        }

        private static byte ClampToByte(int value)
        {
            if (value < 0)
                return 0;
            if (value > 255)
                return 255;
            return (byte)value;
        }
    }
}

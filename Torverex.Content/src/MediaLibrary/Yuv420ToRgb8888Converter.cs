namespace Torverex.Content.MediaLibrary
{
  /// <summary>
  /// Provides pixel to pixel conversion functions from YUV420 to RGB888 (unsigned integer). 
  /// </summary>
  internal static class Yuv420ToRgb8888Converter
  {
    /// <summary>
    /// Writes width*height 32-bit pixels with no padding. Chroma rows are shared by two luma rows,
    /// and targetBuffer must hold width*height*4 bytes.
    /// </summary>
    public static unsafe void ConvertFrame(byte* sourceImage, byte* targetBuffer, int width, int height, int[] planeOffsets, int[] planeStrides, bool interleaved)
    {
      if (interleaved)
      {
        int* pTargetBuffer = (int*)targetBuffer;
        for (int row = 0; row < height; row++)
        {
          for (int col = 0; col < width; col++)
          {
            byte yComp = sourceImage[row * planeStrides[0] + col + planeOffsets[0]];
            // In interleaved mode U and V sit side by side in plane 1, and the index uses col
            // rounded down to even rather than col/2.
            byte uComp = sourceImage[row / 2 * planeStrides[1] + col / 2 * 2 + planeOffsets[1]];
            byte vComp = sourceImage[row / 2 * planeStrides[1] + col / 2 * 2 + planeOffsets[1] + 1];

            *pTargetBuffer = ConvertPixel(yComp, uComp, vComp);
            pTargetBuffer++;
          }
        }
      }
      else
      {
        int* pTargetBuffer = (int*)targetBuffer;
        for (int row = 0; row < height; row++)
        {
          for (int col = 0; col < width; col++)
          {
            byte yComp = sourceImage[row * planeStrides[0] + col + planeOffsets[0]];
            // In planar mode each chroma sample covers a 2x2 block; for example, pixel (5,3) reads
            // chroma (2,1).
            byte uComp = sourceImage[row / 2 * planeStrides[1] + col / 2 + planeOffsets[1]];
            byte vComp = sourceImage[row / 2 * planeStrides[2] + col / 2 + planeOffsets[2]];

            *pTargetBuffer = ConvertPixel(yComp, uComp, vComp);
            pTargetBuffer++;
          }
        }
      }
    }

    /// <summary>
    /// This converts YUV to RGB (8-bit) using non-floating point.
    /// </summary>
    /// <remarks>
    /// It is based on information from the following web-site:
    /// http://www.fourcc.org/fccyvrgb.php 
    /// 
    /// All coefficients are scaled by 64 (6 bits of fixed point) and the result is shifted back,
    /// then each channel is clamped to the range 0..255.
    /// </remarks>
    /// <param name="y"></param>
    /// <param name="u"></param>
    /// <param name="v"></param>
    public static int ConvertPixel(byte y, byte u, byte v)
    {
      // 4882229/65536 is about 74.5, which is y scaled by 64 times about 1.164. Y=255 gives 18998.
      uint yE = y * 4882229U >> 16;
      int r = (v * 102 + (int)yE - 14216) >> 6;
      int g = (-(v * 52 + u * 25) + (int)yE + 8696) >> 6;
      int b = (u * 128 + (int)yE - 17544) >> 6;

      // Clamping is needed because the fixed-point sums go below 0 or above 255 near the edges of
      // the colour range.
      byte r2 = (byte)(r < 0 ? 0 : r > 255 ? 255 : r);
      byte g2 = (byte)(g < 0 ? 0 : g > 255 ? 255 : g);
      byte b2 = (byte)(b < 0 ? 0 : b > 255 ? 255 : b);

      // The output is 0x00RRGGBB with the top byte zero, so alpha is 0 and not opaque.
      return b2 | (g2 << 8) | (r2 << 16);
    }
  }
}

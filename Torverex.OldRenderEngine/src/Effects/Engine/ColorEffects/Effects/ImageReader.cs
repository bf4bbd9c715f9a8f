/*
 * Loads an image file into a managed byte array indexed [row, column, channel], with channels in
 * red, green, blue order and an alpha channel only for 32-bit ARGB sources. Load first brings the
 * bitmap into one of three pixel formats, copies the locked pixel memory into a flat array, and
 * then repacks it row by row while skipping each row's padding. Width, Height and Data are set
 * together only on success. Any failure, including an exception from GDI+, ends in Unload, so
 * callers see either a full result or zero sizes and null Data.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    class ImageReader
    {
        public ImageReader(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Dimensions are [Height, Width, channels], where channels is 4 only for a 32bppArgb
        /// source and 3 otherwise, so consumers must check GetLength(2) rather than assume a fixed
        /// count.
        /// </summary>
        public byte[, ,] Data { get; private set; }

        /// <summary>
        /// Returns false for a blank Url, a file that cannot be read as an image, or a format the
        /// switch does not handle. Exceptions are swallowed inside and never reach the caller.
        /// </summary>
        public bool Load()
        {
            var imagePath = Url;
            if (!string.IsNullOrWhiteSpace(imagePath))
            {
                try
                {
                    var img = new Bitmap(imagePath);
                    var width = img.Width;
                    var height = img.Height;

                    // Any other format, such as an indexed or 16-bit one, is cloned into 32bpp
                    // ARGB so the switch below can read it. The source bitmap is disposed only
                    // after the copy exists.
                    if (img.PixelFormat != PixelFormat.Format24bppRgb
                        && img.PixelFormat != PixelFormat.Format32bppRgb
                        && img.PixelFormat != PixelFormat.Format32bppArgb)
                    {
                        var tmpImg = img;
                        img = tmpImg.Clone(new Rectangle(0, 0, width, height), PixelFormat.Format32bppArgb);
                        tmpImg.Dispose();
                    }

                    // Fallback for when the clone still isn't one of the three readable formats:
                    // the image is redrawn onto a new 32bpp RGB bitmap, which drops any alpha.
                    if (img.PixelFormat != PixelFormat.Format24bppRgb
                        && img.PixelFormat != PixelFormat.Format32bppRgb
                        && img.PixelFormat != PixelFormat.Format32bppArgb)
                    {
                        var tmpImg = img;
                        img = new Bitmap(width, height, PixelFormat.Format32bppRgb);
                        using (var graphics = Graphics.FromImage(img))
                        {
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graphics.DrawImage(tmpImg, 0, 0, width, height);
                        }
                        tmpImg.Dispose();
                    }

                    var rect = new Rectangle(0, 0, width, height);
                    var bmpData = img.LockBits(rect, ImageLockMode.ReadOnly, img.PixelFormat);

                    var ptr = bmpData.Scan0;
                    // Rows in locked memory are padded to Stride bytes, so the copy takes stride
                    // times height bytes rather than width times bytes per pixel.
                    var stride = Math.Abs(bmpData.Stride);
                    var bytes = stride * img.Height;
                    var values = new byte[bytes];

                    Marshal.Copy(ptr, values, 0, bytes);

                    img.UnlockBits(bmpData);

                    switch (img.PixelFormat)
                    {
                        case PixelFormat.Format24bppRgb:
                        {
                            var data = new byte[height, width, 3];
                            var valuesOffset = 0;
                            var targetOffset = 0;

                            for (var y = 0; y < height; y++)
                            {
                                for (var x = 0; x < width; x++)
                                {
                                    // GDI+ keeps 24- and 32-bit pixels in memory as blue, green,
                                    // red (then alpha), so bytes +2, +1 and +0 give red, green and
                                    // blue.
                                    data[y, x, 0] = values[valuesOffset + 2];
                                    data[y, x, 1] = values[valuesOffset + 1];
                                    data[y, x, 2] = values[valuesOffset + 0];

                                    valuesOffset += 3;
                                }
                                // After each row, the read offset jumps to the next stride
                                // boundary to skip padding. For example, width 5 at 3 bytes uses
                                // 15 bytes; with a stride of 16 the next row starts at 16, not 15.
                                targetOffset += stride;
                                valuesOffset = targetOffset;
                            }
                            Width = width;
                            Height = height;
                            Data = data;

                            img.Dispose();
                            return true;
                        }
                        case PixelFormat.Format32bppRgb:
                        {
                            var data = new byte[height, width, 3];
                            var valuesOffset = 0;
                            var targetOffset = 0;

                            for (var y = 0; y < height; y++)
                            {
                                for (var x = 0; x < width; x++)
                                {
                                    // The fourth byte of 32bppRgb carries no alpha and is skipped,
                                    // so the result has three channels, as in the 24-bit case.
                                    data[y, x, 0] = values[valuesOffset + 2];
                                    data[y, x, 1] = values[valuesOffset + 1];
                                    data[y, x, 2] = values[valuesOffset + 0];

                                    valuesOffset += 4;
                                }
                                targetOffset += stride;
                                valuesOffset = targetOffset;
                            }
                            Width = width;
                            Height = height;
                            Data = data;

                            img.Dispose();
                            return true;
                        }
                        case PixelFormat.Format32bppArgb:
                        {
                            var data = new byte[height, width, 4];
                            var valuesOffset = 0;
                            var targetOffset = 0;

                            for (var y = 0; y < height; y++)
                            {
                                for (var x = 0; x < width; x++)
                                {
                                    data[y, x, 0] = values[valuesOffset + 2];
                                    data[y, x, 1] = values[valuesOffset + 1];
                                    data[y, x, 2] = values[valuesOffset + 0];
                                    // The fourth byte in memory is alpha and becomes channel 3.
                                    data[y, x, 3] = values[valuesOffset + 3];

                                    valuesOffset += 4;
                                }
                                targetOffset += stride;
                                valuesOffset = targetOffset;
                            }
                            Width = width;
                            Height = height;
                            Data = data;

                            img.Dispose();
                            return true;
                        }
                        default:
                            img.Dispose();
                            break;
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            // Reached for a blank path, an unhandled format or any exception. Clearing here drops
            // data left from an earlier successful Load.
            Unload();
            return false;
        }

        public void Unload()
        {
            Data = null;
            Width = 0;
            Height = 0;
        }
    }
}

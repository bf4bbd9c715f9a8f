/*
 * Loads an image file into a managed byte array indexed [row, column, channel], with red, green
 * and blue first and alpha fourth when the source has alpha. Load first converts any unsupported
 * pixel format. It then copies the locked pixel memory and unpacks it row by row, skipping stride
 * padding. Only on success does it set Width, Height and Data together. An empty path, an
 * exception or an unhandled format clears everything through UnLoad. Data stays null until a Load
 * succeeds.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal sealed class ImageCachingMapper
    {

        /// <summary>
        /// Only stores the path; the file is not opened until Load is called.
        /// </summary>
        public ImageCachingMapper(String url)
        {
            this.url = url;
        }

        public String Url
        {
            get { return url; }
        }

        public int Width
        {
            get { return width; }
            private set { width = value; }
        }

        public int Height
        {
            get { return height; }
            private set { height = value; }
        }

        /// <summary>
        /// The third dimension has length 3 for 24-bit and 32-bit RGB sources and 4 for ARGB
        /// sources, so readers should check GetLength(2) before touching alpha.
        /// </summary>
        public byte[, ,] Data
        {
            get { return imageData; }
            private set { imageData = value; }
        }

        /// <summary>
        /// Returns true only when the file decodes into one of the three handled formats. Every
        /// exception is swallowed, and any failure also discards a previously loaded image.
        /// </summary>
        public bool Load()
        {
            String path = Url;
            if (!String.IsNullOrWhiteSpace(path))
            {
                try
                {
                    Bitmap image = new Bitmap(path);
                    int w = image.Width;
                    int h = image.Height;
                    // Formats outside the three handled below, such as indexed palettes, are first
                    // cloned into 32-bit ARGB.
                    if (image.PixelFormat != PixelFormat.Format24bppRgb && image.PixelFormat != PixelFormat.Format32bppRgb && image.PixelFormat != PixelFormat.Format32bppArgb)
                    {
                        Bitmap oldImage = image;
                        image = oldImage.Clone(new Rectangle(0, 0, w, h), PixelFormat.Format32bppArgb);
                        oldImage.Dispose();                   
                    }
                    // If the clone still did not produce a handled format, the image is redrawn
                    // onto a new 32-bit RGB bitmap, which drops any alpha.
                    if (image.PixelFormat != PixelFormat.Format24bppRgb && image.PixelFormat != PixelFormat.Format32bppRgb && image.PixelFormat != PixelFormat.Format32bppArgb)
                    {
                        Bitmap oldImage = image;                    
                        image = new Bitmap(w, h, PixelFormat.Format32bppRgb);
                        using (var g = Graphics.FromImage(image))
                        {
                           g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                           g.DrawImage(oldImage, 0, 0, w, h);
                        }
                        oldImage.Dispose();
                    }


                    Rectangle rect = new Rectangle(0, 0, w, h);
                    BitmapData bitmapData = image.LockBits(rect, ImageLockMode.ReadOnly, image.PixelFormat);
                    IntPtr ptrFirstPixel = bitmapData.Scan0;
                    // The absolute stride is the padded row length in bytes. GDI+ rounds rows up
                    // to a multiple of 4, so a width of 5 at 3 bytes per pixel gives 15 bytes
                    // padded to 16.
                    int paddedWidth = Math.Abs(bitmapData.Stride);

                    int size = paddedWidth * image.Height;
                    byte[] data = new byte[size];
                    // The whole padded buffer is copied into managed memory, so the bitmap can be
                    // unlocked before the bytes are unpacked.
                    Marshal.Copy(ptrFirstPixel, data, 0, size);
                    image.UnlockBits(bitmapData);

                    switch (image.PixelFormat)
                    {
                        case PixelFormat.Format24bppRgb:
                            {
                                byte[, ,] picture = new byte[h,w,3];
                                var des = 0;
                                var pos = 0;
                                while (des < h)
                                {
                                    for (var i = 0; i < w; i++)
                                    {

                                        // GDI+ stores pixels in blue, green, red order in memory,
                                        // so the bytes are reversed here to get red, green, blue.
                                        picture[des, i, 0] = data[pos + 2];
                                        picture[des, i, 1] = data[pos + 1];
                                        picture[des, i, 2] = data[pos];

                                        pos += 3;
                                    }
                                    // Each row restarts at a multiple of the padded width, which
                                    // skips the padding bytes at the end of the previous row.
                                    pos = ++des * paddedWidth;
                                }
                                this.Width = w;
                                this.Height = h;
                                this.Data = picture;
                                image.Dispose();
                                return true;
                            }
                        case PixelFormat.Format32bppRgb:
                            {
                                byte[,,] picture = new byte[h,w,3];
                                var des = 0;
                                var pos = 0;
                                while (des < h)
                                {
                                    for (var i = 0; i < w; i++)
                                    {

                                        picture[des, i, 0] = data[pos + 2];
                                        picture[des, i, 1] = data[pos + 1];
                                        picture[des, i, 2] = data[pos];

                                        // Each pixel still takes 4 bytes, and the fourth byte of a
                                        // 32-bit RGB pixel is not copied.
                                        pos += 4;
                                    }
                                    pos = ++des * paddedWidth;
                                }
                                this.Width = w;
                                this.Height = h;
                                this.Data = picture;
                                image.Dispose();
                                return true;
                            }
                        case PixelFormat.Format32bppArgb:
                            {
                                byte[, ,] picture = new byte[h,w,4];
                                var des = 0;
                                var pos = 0;
                                while (des < h)
                                {
                                    for (var i = 0; i < w; i++)
                                    {
                                        picture[des, i, 0] = data[pos + 2];
                                        picture[des, i, 1] = data[pos + 1];
                                        picture[des, i, 2] = data[pos];
                                        // Alpha is the fourth byte in memory and is kept as
                                        // channel 3.
                                        picture[des, i, 3] = data[pos+3];

                                        pos += 4;
                                    }
                                    pos = ++des * paddedWidth;
                                }
                                this.Width = w;
                                this.Height = h;
                                this.Data = picture;
                                image.Dispose();
                                return true;
                            }              
                    }
                    // Reached only when the format matched no case above; control then falls
                    // through to UnLoad and false.
                    image.Dispose();
                }
                catch(Exception) {}

            }
            // Reached on an empty or whitespace path, after a caught exception, or for an
            // unhandled format, so no earlier image stays visible after a failed load.
            UnLoad();
            return false;
        }

        /// <summary>
        /// Drops the pixel array and zeroes the size but keeps Url, so Load can be called again on
        /// the same path.
        /// </summary>
        public void UnLoad()
        {
            this.Data = null;
            this.Width = 0;
            this.Height = 0;
        }

        private int width;
        private int height;
        private readonly String url;

        private byte[, ,] imageData;


    }
}

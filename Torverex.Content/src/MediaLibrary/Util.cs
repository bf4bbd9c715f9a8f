/*
 * Static media-library helpers that format a tick count as a date-time string, read image sizes,
 * copy or convert images into the library, scale still images and decoded video frames into PNG
 * thumbnails, and hash file contents with MD5. The methods share no state except the logger, and
 * each one can be called on its own. For video, one frame is decoded through a decoder wrapper and
 * copied into a 32-bit bitmap, either directly or through a YUV conversion. That bitmap is then
 * scaled and saved. Most failures are logged and reported as an empty or false result, but
 * CreateImageInMediaLibrary lets exceptions through.
 */
using System;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.IO;
using System.Drawing;

using log4net;
using Torverex.Contracts;
using Torverex.Scripting.Compatibility;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.MediaLibrary
{
	public static class Util
	{
		private static readonly ILog Log = LogManager.GetLogger("TORVEREX.MediaLibrary.Util", "MediaLibrary");

		/// <summary>
		/// The value is read as ticks of 100 ns counted from DateTime.MinValue, so a duration shows
		/// as a time on the first day. For example, 15,000,000,000 ticks is 25 minutes and formats
		/// as "00:25:00" with "HH:mm:ss". A null format uses the invariant culture's general form,
		/// while a given format uses the current culture. Negative values make the DateTime
		/// constructor throw.
		/// </summary>
		public static string GetTimeStampString(Int64 durationIn100Nanosecond, string format)
		{
			DateTime durationTime = new DateTime(durationIn100Nanosecond);

			if (format == null)
			{
				return durationTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				return durationTime.ToString(format);
			}
		}

		/// <summary>
		/// Returns Size2D.Empty for a missing file. GDI+ signals an unreadable or unknown format
		/// through OutOfMemoryException or ArgumentException, and those also give Empty. Other
		/// exceptions propagate.
		/// </summary>
		public static Size2D GetImageDimension(string imageFilePath)
		{
			try
			{
				if (File.Exists(imageFilePath) == false)
				{
					Log.Warn(string.Format("Could not find image! ({0})", imageFilePath));
					return Size2D.Empty;
				}

				using (Image image = Image.FromFile(imageFilePath))
				{
					return new Size2D(image.Width, image.Height);
				}
			}
			catch (ArgumentException ex)
			{
				Log.Warn("Invalid image format", ex);
				return Size2D.Empty;
			}
			catch (OutOfMemoryException ex)
			{
				Log.Warn("Invalid image format", ex);
				return Size2D.Empty;
			}
		}

        /// <summary>
        /// Files already in 24bpp RGB, 32bpp RGB or 32bpp ARGB are copied byte for byte under the
        /// given extension. Any other pixel format is redrawn as 32-bit and saved as PNG, and
        /// targetExtension is overwritten with ".png" so the caller learns the real file name.
        /// Exceptions propagate, and File.Copy fails if the target already exists.
        /// </summary>
        public static void CreateImageInMediaLibrary(string sourceFileName, string targetFileNameWithoutExtension, ref string targetExtension)
        {
            bool pngConversionNeeded = false;
            Bitmap source = new Bitmap(sourceFileName);
            int width = source.Width;
            int height = source.Height;

            if (source.PixelFormat != PixelFormat.Format24bppRgb &&
                source.PixelFormat != PixelFormat.Format32bppRgb &&
                source.PixelFormat != PixelFormat.Format32bppArgb)
            {
                // First try is a Clone into 32bpp ARGB. The old bitmap is disposed straight away,
                // so only one copy stays alive.
                Bitmap temp = source;
                source = temp.Clone(new Rectangle(0, 0, width, height), PixelFormat.Format32bppArgb);
                temp.Dispose();
                pngConversionNeeded = true;
            }

            // Fallback when the clone still isn't in an accepted format. The image is drawn at the
            // same size into a new 32bpp RGB bitmap, with nearest-neighbour interpolation so
            // pixels are not blended. This format carries no alpha.
            if (source.PixelFormat != PixelFormat.Format24bppRgb &&
                source.PixelFormat != PixelFormat.Format32bppRgb &&
                source.PixelFormat != PixelFormat.Format32bppArgb)
            {
                Bitmap temp = source;
                source = new Bitmap(width, height, PixelFormat.Format32bppRgb);

                using (Graphics graphics = Graphics.FromImage(source))
                {
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    graphics.DrawImage(temp, 0, 0, width, height);
                }
                temp.Dispose();

                pngConversionNeeded = true;
            }

            // Without a conversion, the bitmap was only opened to inspect its format, and the
            // untouched source file is copied instead of being re-encoded.
            if (pngConversionNeeded == true)
            {
                targetExtension = ".png";
                source.Save(targetFileNameWithoutExtension + targetExtension, ImageFormat.Png);
            }
            else
            {
                File.Copy(sourceFileName, targetFileNameWithoutExtension + targetExtension);
            }
            source.Dispose();
        }

		/// <summary>
		/// Returns true once the PNG is written. Any exception is logged and gives false. The
		/// output is PNG whatever extension dstImageFilePath has.
		/// </summary>
		public static bool CreateImageThumbnailFile(string srcImageFilePath, string dstImageFilePath, int dstImageWidth, int dstImageHeight, bool preservedAspectRatio)
		{
			try
			{
				using (FileStream stream = File.OpenRead(srcImageFilePath))
				using (Image image = new Bitmap(stream))
				{
					int thumbnailWidth;
					int thumbnailHeight;
					if (preservedAspectRatio == true)
					{
						Int32 originWidth = image.Width;
						Int32 originHeight = image.Height;
						Double widthRatio = dstImageWidth / (Double)originWidth;
						Double heightRratio = dstImageHeight / (Double)originHeight;
						// Using the smaller ratio makes both sides fit inside the box. For
						// example, 1920x1080 into 320x240 gives ratios 0.1667 and 0.2222, so the
						// thumbnail is 320x180 after truncation. Without preserved aspect ratio,
						// the image is stretched to the exact size.
						Double ratio = heightRratio < widthRatio ? heightRratio : widthRatio;	// choose smaller ratio
						thumbnailWidth = (int)(originWidth * ratio);
						thumbnailHeight = (int)(originHeight * ratio);
					}
					else
					{
						thumbnailWidth = dstImageWidth;
						thumbnailHeight = dstImageHeight;
					}
					using (Image thumbnail = new Bitmap(thumbnailWidth, thumbnailHeight))
					{
						using (Graphics graphics = Graphics.FromImage(thumbnail))
						{
							graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
							graphics.DrawImage(image, 0, 0, thumbnailWidth, thumbnailHeight);
						}

						thumbnail.Save(dstImageFilePath, ImageFormat.Png);
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Log.Warn("Couldn't create image thumbnail!", e);
			}
			return false;
		}


		/// <summary>
		/// Builds a VideoInfo from the item and discards the success result of the overload.
		/// </summary>
		public static void CreateVideoThumbnailFile(IMediaLibraryVideoItemInternal mediaLibraryVideoItem, String destinationPath, int width, int height)
		{
            CreateVideoThumbnailFile(new VideoInfo(mediaLibraryVideoItem), destinationPath, width, height);
		}

        /// <summary>
        /// Returns false for an empty source path, when no decoder can be created, when frame 20
        /// can't be fetched, or on any logged exception. The decoded frame has size Width x Height,
        /// while the thumbnail is sized from OriginalWidth and OriginalHeight.
        /// </summary>
        public static bool CreateVideoThumbnailFile(VideoInfo videoInfo, String destinationPath, int width, int height)
        {
            try
            {
                if (string.IsNullOrEmpty(videoInfo.SourceFilePath) == true)
                {
                    return false;
                }

                VideoLibraryDecoderWrapper videoLibraryDecoderWrapper =
                    VideoLibraryDecoderWrapper.Create(videoInfo, true);

                if (videoLibraryDecoderWrapper == null)
                {
                    return false;
                }

                // Always try to get the frame at 20th frame order to avoid empty frame

                if (videoLibraryDecoderWrapper.GetFrame(20) == false)
                {
                    videoLibraryDecoderWrapper.Dispose();
                    return false;
                }

                // The bitmap is allocated at the decoded frame size, which can differ from the
                // original video size.
                Bitmap bitmap = new Bitmap(videoInfo.Width, videoInfo.Height, PixelFormat.Format32bppRgb);

                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(
                    new Rectangle(0, 0, videoInfo.Width, videoInfo.Height),
                    System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);

                IntPtr bitmapScan0 = bitmapData.Scan0;

                // Copies one Int32 per pixel straight across. This relies on the frame buffer
                // holding Width*Height packed 32-bit pixels with no row padding, matching a
                // Format32bppRgb stride of Width*4.
                if (videoLibraryDecoderWrapper.ProducesRgbFrames)
                {
                    unsafe
                    {
                        Int32* bitmapScan0Ptr = (Int32*)bitmapScan0.ToPointer();
                        Int32* frameBufferPtr = (Int32*)videoLibraryDecoderWrapper.FrameBuffer;

                        for (int offset = 0, count = videoInfo.Width * videoInfo.Height; offset < count; offset++)
                        {
                            // Assuming the PixelFormat is Format32bppRgb

                            bitmapScan0Ptr[offset] = frameBufferPtr[offset];
                        }
                    }
                }
                else
                {
                    // The decoder may report up to three planes. Conversion runs only for packed
                    // layouts with two planes or planar layouts with three. Otherwise no pixels
                    // are written and the thumbnail is drawn from the unfilled bitmap.
                    int imagePlaneCount = 3;

                    int[] imageScanlines = new int[imagePlaneCount];
                    int[] imageStrides = new int[imagePlaneCount];
                    bool imageIsPacked;
                    VideoLibraryImageFormat imageFormat;

                    if (videoLibraryDecoderWrapper.GetImageLayout(out imageFormat, ref imagePlaneCount,
                        imageScanlines, imageStrides, out imageIsPacked))
                    {
                        // && binds tighter than ||, so this reads as (packed and 2 planes) or
                        // (planar and 3 planes).
                        if (imageIsPacked && imagePlaneCount == 2 || !imageIsPacked && imagePlaneCount == 3)
                        {
                            unsafe
                            {
                                Yuv420ToRgb8888Converter.ConvertFrame(videoLibraryDecoderWrapper.FrameBuffer, (byte*)bitmapScan0.ToPointer(),
                                    videoInfo.Width, videoInfo.Height, imageScanlines, imageStrides, imageIsPacked);
                            }
                        }
                    }
                }

                // The bits must be unlocked before a Graphics object draws from this bitmap.
                bitmap.UnlockBits(bitmapData);

                // The thumbnail width and height calculations are done in a peculiar way to
                // match the thumbnail size of the existing content in the db. Which is why we have
                // both versions of withWidth and then this height calculation.

                double withWidth = width / (double)videoInfo.OriginalWidth;
                // Thumbnail size follows the same smaller-ratio rule as still images, applied to
                // the original dimensions. For example, a 1920x1080 original with a 160x120
                // request gives min(0.0833, 0.1111), so the thumbnail is 160x90.
                double withHeight = height / (double)videoInfo.OriginalHeight;
                double withMinLen = withHeight < withWidth ? withHeight : withWidth;
                int thumbWidth = (int)(videoInfo.OriginalWidth * withMinLen);
                int thumbHeight = (int)(videoInfo.OriginalHeight * withMinLen);
                
                // The width and height parameters are reused as the source rectangle taken from
                // the decoded bitmap. If the decoded frame is smaller, the original shape is
                // shrunk to fit it: 1920x1080 against a 960x540 frame gives a factor of 2 and a
                // 960x540 rectangle.
                if ((videoInfo.OriginalWidth > videoInfo.Width) || (videoInfo.OriginalHeight > videoInfo.Height))
                {
                    double withHorizontal = videoInfo.OriginalWidth / (double)videoInfo.Width;
                    double withVertical = videoInfo.OriginalHeight / (double)videoInfo.Height;
                    double withMaxLen = withVertical > withHorizontal ? withVertical : withHorizontal;
                    
                    width = (int)(videoInfo.OriginalWidth / withMaxLen);
                    height = (int)(videoInfo.OriginalHeight / withMaxLen);
                }
                else
                {
                    // When the decoded frame is at least as large as the original, only the
                    // top-left OriginalWidth x OriginalHeight area is drawn, so any extra decoded
                    // rows or columns are left out.
                    width = videoInfo.OriginalWidth;
                    height = videoInfo.OriginalHeight;
                }

                Image thumbnail = new Bitmap(thumbWidth, thumbHeight);

                using (Graphics g = Graphics.FromImage(thumbnail))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(bitmap, new Rectangle(0, 0, thumbWidth, thumbHeight),
                        new Rectangle(0, 0, width, height), GraphicsUnit.Pixel);
                }

                // The output is PNG regardless of the destination extension. The bitmap and the
                // decoder are released only after the save.
                thumbnail.Save(destinationPath, System.Drawing.Imaging.ImageFormat.Png);
                thumbnail.Dispose();

                bitmap.Dispose();
                videoLibraryDecoderWrapper.Dispose();
            }
            catch (Exception e)
            {
                Log.Error("Couldn't create video thumbnail", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the lowercase hex MD5 of the file contents. An IOException, such as a file still
        /// held open elsewhere, triggers up to five attempts with 100 ms pauses between them. Other
        /// exceptions propagate. After five failures the result is an empty string, which callers
        /// must treat as failure.
        /// </summary>
        public static string CreateMediaFileHash(String filePath)
        {
            String hash = string.Empty;

            for (int retryCount = 5, n = 0; n < retryCount && string.IsNullOrEmpty(hash) == true; n++)
            {
                try
                {
                    using (MD5 md5 = MD5.Create())
                    {
                        using (FileStream stream = File.OpenRead(filePath))
                        {
                            // BitConverter produces dash-separated uppercase byte pairs. Removing
                            // the dashes and lowercasing leaves 32 hex characters.
                            hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                        }
                    }
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }

            return hash;
        }


    }
}

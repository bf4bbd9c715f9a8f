/*
 * Helpers for picking capture formats. Find looks up an exactly equal entry in a supported-format
 * list. GetBestMatchedFormat ranks candidates against a requested width, height and frame rate by
 * narrowing the list in stages: closest height, then closest width, then closest frame rate, and
 * finally the lowest pixel format in sort order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Torverex.VideoInput.LibraryWrapper;
using Torverex.VideoInput.Contracts;

namespace Torverex.VideoInput.Extensions
{
    internal static class VideoInputExtensions
    {
        public static VideoCaptureFormat Find(this IReadOnlyCollection<VideoCaptureFormat> collection, IVideoCaptureFormat search)
        {
            foreach (VideoCaptureFormat item in collection)
            {
                if (item.Equals(search))
                {
                    return item;
                }
            }

            // No match yields the default struct value, which callers tell apart from a found
            // format through IsValid.
            return default(VideoCaptureFormat);
        }

        public static IVideoCaptureFormat GetBestMatchedFormat(this ICollection<IVideoCaptureFormat> captureFormats, uint requestedWidth, uint requestedHeight, float requestedFrameRate)
        {
            if (captureFormats == null)
            {
                throw new ArgumentNullException(nameof(captureFormats));
            }

            if (captureFormats.Count == 0)
            {
                // An empty list yields null rather than throwing, so callers must handle a null
                // result.
                return null;
            }

            List<Tuple<ResolutionDiff, IVideoCaptureFormat>> orderedCaptureFormats = new List<Tuple<ResolutionDiff, IVideoCaptureFormat>>(captureFormats.Count);

            foreach (IVideoCaptureFormat item in captureFormats)
            {
                ResolutionDiff resDiff;

                resDiff.WidthDiff = (long)item.FrameSize.Width - requestedWidth;
                resDiff.HeightDiff = (long)item.FrameSize.Height - requestedHeight;
                // Differences are signed, so a format larger than requested gives a positive
                // value. Sizes are widened to long before subtracting, so a uint below the request
                // gives a negative number instead of wrapping; the requested frame rate is taken
                // as absolute.
                resDiff.FrameRateDiff = item.FrameRate - Math.Abs(requestedFrameRate);

                orderedCaptureFormats.Add(new Tuple<ResolutionDiff, IVideoCaptureFormat>(resDiff, item));
            }

            orderedCaptureFormats.Sort((Tuple<ResolutionDiff, IVideoCaptureFormat> a, Tuple<ResolutionDiff, IVideoCaptureFormat> b) => Math.Abs(a.Item1.HeightDiff).CompareTo(Math.Abs(b.Item1.HeightDiff)));

            // Each stage keeps only the leading run whose signed difference equals the first
            // entry's, so among equal magnitudes such as +8 and -8 the entry that sorted first
            // decides which sign survives. Example: requesting 1280x720 at 30 against 1280x720@30,
            // 1280x720@25 and 1920x1080@30 gives height diffs 0, 0 and 360, and the 1080 format is
            // dropped.
            long bestHeightDiff = orderedCaptureFormats.First().Item1.HeightDiff;

            for (int i = 0; i < orderedCaptureFormats.Count; ++i)
            {
                if (orderedCaptureFormats[i].Item1.HeightDiff != bestHeightDiff)
                {
                    orderedCaptureFormats.RemoveRange(i, orderedCaptureFormats.Count - i);

                    break;
                }
            }

            orderedCaptureFormats.Sort((Tuple<ResolutionDiff, IVideoCaptureFormat> a, Tuple<ResolutionDiff, IVideoCaptureFormat> b) => Math.Abs(a.Item1.WidthDiff).CompareTo(Math.Abs(b.Item1.WidthDiff)));

            long bestWidthDiff = orderedCaptureFormats.First().Item1.WidthDiff;

            for (int i = 0; i < orderedCaptureFormats.Count; ++i)
            {
                if (orderedCaptureFormats[i].Item1.WidthDiff != bestWidthDiff)
                {
                    orderedCaptureFormats.RemoveRange(i, orderedCaptureFormats.Count - i);

                    break;
                }
            }

            orderedCaptureFormats.Sort((Tuple<ResolutionDiff, IVideoCaptureFormat> a, Tuple<ResolutionDiff, IVideoCaptureFormat> b) => Math.Abs(a.Item1.FrameRateDiff).CompareTo(Math.Abs(b.Item1.FrameRateDiff)));

            float bestFrameRateDiff = orderedCaptureFormats.First().Item1.FrameRateDiff;

            for (int i = 0; i < orderedCaptureFormats.Count; ++i)
            {
                // Frame rates count as equal within 0.001, so 29.97 and 29.9701 stay together; in
                // the example, diffs 0 and -5 leave only the 30 fps format.
                if (Math.Abs(orderedCaptureFormats[i].Item1.FrameRateDiff - bestFrameRateDiff) > 0.001f)
                {
                    orderedCaptureFormats.RemoveRange(i, orderedCaptureFormats.Count - i);

                    break;
                }
            }

            orderedCaptureFormats.Sort((Tuple<ResolutionDiff, IVideoCaptureFormat> a, Tuple<ResolutionDiff, IVideoCaptureFormat> b) => a.Item2.PixelFormat.CompareTo(b.Item2.PixelFormat));

            return orderedCaptureFormats.First().Item2;
        }


        public static IVideoCaptureFormat GetBestMatchedFormat(this ICollection<IVideoCaptureFormat> captureFormats, IVideoCaptureFormat requestedFormat)
        {
            // requestedFormat must not be null; its frame size and rate are forwarded, and its
            // pixel format plays no part in the choice.
            return GetBestMatchedFormat(captureFormats, requestedFormat.FrameSize.Width, requestedFormat.FrameSize.Height, requestedFormat.FrameRate);
        }

        private struct ResolutionDiff
        {
            public long HeightDiff;
            public long WidthDiff;
            public float FrameRateDiff;
        }
    }
}

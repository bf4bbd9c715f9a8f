using System;
using System.Runtime.InteropServices;
using Torverex.Contracts.Internal.Content;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Defines basic information about a video file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct VideoInfo : IEquatable<VideoInfo>
    {
        /// <summary>
        /// Gets the common name for this video.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
        public readonly string Name;

        /// <summary>
        /// Gets the file path for the original authored video.  This may or may not be the same as
        /// <see cref="TranscodedFilePath"/>, depending on the original video format.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
        public readonly string SourceFilePath;

        /// <summary>
        /// Gets the file path for the to-be-played video file.  This may or may not be the same as
        /// <see cref="SourceFilePath"/>, depending on the original video format.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
        public readonly string TranscodedFilePath;

        /// <summary>
        /// Gets the video width.  This may vary from <see cref="OriginalWidth"/> if transcoding (e.g.
        /// padding) is required.
        /// </summary>
        public readonly int Width;

        /// <summary>
        /// Gets the video height.  This may vary from <see cref="OriginalHeight"/> if transcoding (e.g.
        /// padding) is required.
        /// </summary>
        public readonly int Height;

        /// <summary>
        /// Gets the authored video width.
        /// </summary>
        public readonly int OriginalWidth;

        /// <summary>
        /// Gets the authored video height.
        /// </summary>
        public readonly int OriginalHeight;

        /// <summary>
        /// Gets the frame rate (in fps).  Note that it is not a guarantee that all video frames follow this
        /// rate - i.e. there may be time gaps between sequential frames.
        /// </summary>
        public readonly double FrameRate;

        /// <summary>
        /// Gets the duration (in seconds) of the video.
        /// </summary>
        public readonly double Duration;

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoInfo"/> struct.
        /// </summary>
        /// <param name="videoItem">The media library video item to take the information from.</param>
        public VideoInfo(IMediaLibraryVideoItemInternal videoItem)
        {
            // Crosses names on purpose: the item's encoded size becomes Width/Height and its
            // Width/Height becomes OriginalWidth/OriginalHeight. The decoder and its frame buffer
            // are sized from Width/Height, so swapping the pairs would mis-size every frame.
            this.Name = videoItem.DisplayName;
            this.SourceFilePath = videoItem.OriginalFilePath;
            this.TranscodedFilePath = videoItem.TranscodedFilePath;
            this.Width = videoItem.EncodedWidth;
            this.Height = videoItem.EncodedHeight;
            this.OriginalWidth = videoItem.Width;
            this.OriginalHeight = videoItem.Height;
            this.FrameRate = videoItem.Framerate;
            this.Duration = videoItem.Duration;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoInfo"/> struct.
        /// </summary>
        /// <param name="name">The common name for this video.</param>
        /// <param name="sourceFilePath">The file path for the original authored video.
        /// This may or may not be the same as <paramref name="transcodedFilePath"/>,
        /// depending on the original video format.</param>
        /// <param name="transcodedFilePath">The file path for the to-be-played video file.
        /// This may or may not be the same as <paramref name="sourceFilePath"/>,
        /// depending on the original video format.</param>
        /// <param name="width">The video width.  This may vary from <paramref name="originalWidth"/>
        /// if transcoding (e.g. padding) is required.</param>
        /// <param name="height">The video height.  This may vary from <paramref name="originalHeight"/>
        /// if transcoding (e.g. padding) is required.</param>
        /// <param name="originalWidth">The authored video width.</param>
        /// <param name="originalHeight">The authored video height.</param>
        /// <param name="frameRate">The frame rate (in fps).  Note that it is not a guarantee that all
        /// video frames follow this rate - i.e. there may be time gaps between sequential frames.</param>
        /// <param name="duration">The duration (in seconds) of the video.</param>
        public VideoInfo(string name, string sourceFilePath, string transcodedFilePath,
            int width, int height, int originalWidth, int originalHeight, double frameRate, double duration)
        {
            // Nothing is checked or trimmed here. When the struct is marshalled, each string sits
            // in a fixed 261-character Unicode slot, so a string longer than 260 characters is
            // cut. With Pack = 1 the native size is 3 * 522 + 4 * 4 + 2 * 8 = 1598 bytes.
            this.Name = name;
            this.SourceFilePath = sourceFilePath;
            this.TranscodedFilePath = transcodedFilePath;
            this.Width = width;
            this.Height = height;
            this.OriginalWidth = originalWidth;
            this.OriginalHeight = originalHeight;
            this.FrameRate = frameRate;
            this.Duration = duration;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            // Any other runtime type is never equal, so comparing with a wrapper or a library item
            // returns false.
            return obj is VideoInfo && this.Equals((VideoInfo)obj);
        }

        /// <inheritdoc />
        public bool Equals(VideoInfo other)
        {
            // Strings compare ordinally and case-sensitively, so two paths differing only in
            // letter case are different videos, and null equals null. The doubles use Equals
            // rather than ==, so NaN equals NaN and the result stays consistent with GetHashCode.
            // A field added to the struct must be added both here and in GetHashCode.
            return
                string.Equals(this.Name, other.Name) &&
                string.Equals(this.SourceFilePath, other.SourceFilePath) &&
                string.Equals(this.TranscodedFilePath, other.TranscodedFilePath) &&
                this.Width == other.Width &&
                this.Height == other.Height &&
                this.OriginalWidth == other.OriginalWidth &&
                this.OriginalHeight == other.OriginalHeight &&
                this.FrameRate.Equals(other.FrameRate) &&
                this.Duration.Equals(other.Duration);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // unchecked lets the multiplication wrap instead of throwing when overflow checking is
            // enabled. The odd prime 397 spreads each field across the bits before the next XOR.
            // Null strings hash as 0, which matches Equals treating two nulls as equal.
            unchecked
            {
                int hashCode = (this.Name != null ? this.Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.SourceFilePath != null ? this.SourceFilePath.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.TranscodedFilePath != null ? this.TranscodedFilePath.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.Width;
                hashCode = (hashCode * 397) ^ this.Height;
                hashCode = (hashCode * 397) ^ this.OriginalWidth;
                hashCode = (hashCode * 397) ^ this.OriginalHeight;
                hashCode = (hashCode * 397) ^ this.FrameRate.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Duration.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Returns a bool value indicating whether <paramref name="left"/> and <paramref name="right"/>
        /// represent the same video file.
        /// </summary>
        /// <param name="left">The first instance to be compared.</param>
        /// <param name="right">The second instance to be compared.</param>
        /// <returns>True if the two instances represent the same video, otherwise false.</returns>
        public static bool operator ==(VideoInfo left, VideoInfo right)
        {
            // Compares the values of all nine fields, not identity, so two default instances with
            // null strings and zero sizes are equal.
            return left.Equals(right);
        }

        /// <summary>
        /// Returns a bool value indicating whether <paramref name="left"/> and <paramref name="right"/>
        /// represent two different videos.
        /// </summary>
        /// <param name="left">The first instance to be compared.</param>
        /// <param name="right">The second instance to be compared.</param>
        /// <returns>True if the two instances are not the same, false otherwise.</returns>
        public static bool operator !=(VideoInfo left, VideoInfo right)
        {
            return !left.Equals(right);
        }
    }
}

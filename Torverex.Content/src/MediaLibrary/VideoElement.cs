namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Texts of the content model (VideoElement); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class VideoElement
    {
        public static readonly string DurationPath = "Duration Path";

        public static readonly string FilePathPath = "File Path Path";

        public static readonly string FrameRatePath = "Frame Rate Path";

        public static readonly string HeightPath = "Height Path";

        public static readonly string IdPath = "Id Path";

        public static readonly string NamePath = "Name Path";

        public static readonly string OriginalHeightPath = "Original Height Path";

        public static readonly string OriginalWidthPath = "Original Width Path";

        public static readonly string SourceFilePathPath = "Source File Path Path";

        public static readonly string ThumbnailPathPath = "Thumbnail Path Path";

        public static readonly string Transcoded = "Transcoded";

        public static readonly string WidthPath = "Width Path";
    }
}

namespace Torverex.Content.MediaLibrary.Importer
{
    /// <summary>
    /// Texts of the content model (Constant); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class Constant
    {
        public static readonly string ThumbnailExtension = "Thumbnail Extension";

        public static readonly string ThumbnailFileNameFormat = "Thumbnail File Name Format";

        public static readonly string TranscodedImageExtension = "Transcoded Image Extension";

        public static readonly string TranscodedTransratedVideoExtension = "Transcoded Transrated Video Extension";

        public static readonly string TranscodedVideoExtension = "Transcoded Video Extension";

        public static readonly string TranscodedVideoFileNameFormat = "Transcoded Video File Name Format";
    }
}

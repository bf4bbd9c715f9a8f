namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Texts of the content model (Lang); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class Lang
    {
        public static readonly string MediaEncodeErrorCancelled = "Media Encode Error Cancelled";

        public static readonly string MediaEncodeErrorEmptyVideo = "Media Encode Error Empty Video";

        public static readonly string MediaEncodeErrorInvalidInputFile = "Media Encode Error Invalid Input File";

        public static readonly string MediaEncodeErrorInvalidThumbnail = "Media Encode Error Invalid Thumbnail";

        public static readonly string MediaEncoderError = "Media Encoder Error";
    }
}

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Names used in media packages.
    /// </summary>
    internal static class Constants
    {
        /// <summary>Entry of a media package that holds the package's library tree.</summary>
        public const string MetaFile = "MediaLibrary.xml";

        /// <summary>Extension of the metadata file that goes with a transcoded video.</summary>
        public const string VideoMetadataFileExtension = ".meta";
    }
}

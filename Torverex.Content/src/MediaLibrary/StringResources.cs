namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Texts of the media library; each value is worded plainly from its key.
    /// </summary>
    internal static class StringResources
    {
        public static string MediaLibraryItem_OnlyMediaLibraryItemCanBeAdded => "Only a MediaLibraryItem can be added";

        public static string MediaLibraryItem_NoName => "(no name)";
    }
}

/*
 * Declares two enums that classify media library entries by kind and category.
 */
namespace Torverex.Content.MediaLibrary
{
    public enum MediaSpecType
    {
        Root,
        Folder,
        File
    }

    public enum MediaCategoryType
    {
        Image,
        Video,
        /// <summary>
        /// Unset equals 2, so a default-initialized value is Image, not Unset.
        /// </summary>
        Unset
    }
}

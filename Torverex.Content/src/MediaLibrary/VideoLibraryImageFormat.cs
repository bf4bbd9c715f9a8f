/*
 * Two video library image formats, fixed at values 0 and 1.
 */
namespace Torverex.Content.MediaLibrary
{
    public enum VideoLibraryImageFormat
    {
        Rgb = 0,
        Yuv = 1
    }
}

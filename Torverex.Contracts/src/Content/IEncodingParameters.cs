/*
 * Mutable width, height and bit rate for a video import; IMediaLibrary creates these.
 */
namespace Torverex.Contracts.Content
{
    public interface IEncodingParameters
    {
        int Width { get; set; }
        int Height { get; set; }
        int BitRate { get; set; }
    }
}

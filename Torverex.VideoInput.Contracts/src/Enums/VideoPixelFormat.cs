namespace Torverex.VideoInput.Contracts.Enums
{
    /// <summary>
    /// Pixel formats of captured video frames.
    /// </summary>
    public enum VideoPixelFormat
    {
        /// <summary>
        /// 24 bit RGB, 8 bits per channel.
        /// </summary>
        RGB24 = 0,
    }
}

namespace Torverex.VideoInput.Contracts.Providers
{
    /// <summary>
    /// Creates <see cref="IVideoFrameSize"/> instances.
    /// </summary>
    public interface IVideoFrameSizeProvider
    {
        /// <summary>
        /// Creates a frame size.
        /// </summary>
        /// <param name="width">The width in pixels.</param>
        /// <param name="height">The height in pixels.</param>
        IVideoFrameSize Create(uint width, uint height);

        /// <summary>
        /// Creates an empty (0 by 0) frame size.
        /// </summary>
        IVideoFrameSize Create();
    }
}

namespace Torverex.VideoInput.Contracts
{
    /// <summary>
    /// A device that generates video frames itself (e.g. a test card) instead of capturing them.
    /// </summary>
    public interface IVideoFrameGenerator
    {
    }
}

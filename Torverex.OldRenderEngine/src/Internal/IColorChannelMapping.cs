/*
 * A mapping that exposes its DMX channels as a byte array.
 */
namespace Torverex.OldRenderEngine.Internal
{
    internal interface IColorChannelMapping : BID
    {
        byte[] DmxChannels { get; }
    }
}

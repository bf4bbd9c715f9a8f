/*
 * A mapping that exposes its DMX channels as mergeable channel objects.
 */
namespace Torverex.OldRenderEngine.Internal
{
    internal interface IAttributeChannelMapping : BID
    {
        Torverex.Contracts.Dmx.DmxMergeableChannel[] DmxChannels { get; }
    }
}

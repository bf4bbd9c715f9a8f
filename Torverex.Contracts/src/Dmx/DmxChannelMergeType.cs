/*
 * Merge rule for one channel byte: ignore, copy or highest takes precedence.
 */
namespace Torverex.Contracts.Dmx
{
    public enum DmxChannelMergeType
    {
        Ignore,
        Copy,
        Htp,
    }
}

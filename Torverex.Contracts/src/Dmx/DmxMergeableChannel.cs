/*
 * One DMX channel byte paired with its merge rule.
 */
namespace Torverex.Contracts.Dmx
{
    public struct DmxMergeableChannel
    {
        public byte Data;
        public DmxChannelMergeType MergeType;

        /// <summary>
        /// The struct is a value type, so call this on an array element in place; calling it on a
        /// copy leaves the array unchanged.
        /// </summary>
        public void SetChannel(byte data, DmxChannelMergeType mergeType)
        {
            Data = data;
            MergeType = mergeType;
        }
    }
}

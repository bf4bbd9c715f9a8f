using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Builds the output configuration messages of a dimmer whose curve is given by rise and fall
    /// values with constant multipliers. Keeps no state.
    /// </summary>
    internal sealed class DimConnectionConfiguration
    {
        internal ENetMessageDimConfigData CreateOutputCmdSetConstantMultSignedNumber(MessageLayer1ENet messageLayer1, MessageLayer2Dim messageLayer2, byte[] rise, byte[] fall, uint target, uint tolerance, DimmerRampRate rate, DimmerDurationType rateHighRes, DimmerDurationType durationType, byte level, byte id, ushort firstMultDuration, ushort firstMultFreq, ushort secondMultDuration, ushort secondMultFreq, ushort overlap, ushort overlapHighRes, byte overlapStart, byte overlapEnd, uint syncReference)
        {
            return new ENetMessageDimConfigData
            {
                MessageLayer1 = messageLayer1,
                MessageLayer2 = messageLayer2,
                Rise = rise,
                Fall = fall,
                Target = target,
                Tolerance = tolerance,
                Rate = rate,
                RateHighRes = rateHighRes,
                DurationType = durationType,
                Level = level,
                Id = id,
                FirstMultDuration = firstMultDuration,
                FirstMultFreq = firstMultFreq,
                SecondMultDuration = secondMultDuration,
                SecondMultFreq = secondMultFreq,
                Overlap = overlap,
                OverlapHighRes = overlapHighRes,
                OverlapStart = overlapStart,
                OverlapEnd = overlapEnd,
                SyncReference = syncReference
            };
        }
    }
}

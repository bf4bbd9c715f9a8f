using Torverex.Devices.ENet.Protocol;

namespace Torverex.Devices.ENet.Management
{
    /// <summary>
    /// Builds the output configuration messages of an analog (edge) dimmer output whose curve is
    /// given by levels with a variable multiplier. Keeps no state.
    /// </summary>
    internal sealed class AnaloggedgeConnectionConfiguration
    {
        internal ENetMessageDimConfigData CreateOutputCmdSetVarMultSignedInteger(MessageLayer1ENet messageLayer1, MessageLayer2Dim messageLayer2, byte[] levels, ushort target, ushort tolerance, ushort firstMultDuration, uint duration, DimmerRampRate rate, ushort firstMultFreq, byte level, byte id, DimmerDurationType durationType, uint syncReference)
        {
            return new ENetMessageDimConfigData
            {
                MessageLayer1 = messageLayer1,
                MessageLayer2 = messageLayer2,
                Levels = levels,
                Target = target,
                Tolerance = tolerance,
                FirstMultDuration = firstMultDuration,
                Duration = duration,
                Rate = rate,
                FirstMultFreq = firstMultFreq,
                Level = level,
                Id = id,
                DurationType = durationType,
                SyncReference = syncReference
            };
        }
    }
}

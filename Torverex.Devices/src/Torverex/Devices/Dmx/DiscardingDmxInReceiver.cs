/*
 * Implements IDmxInReceiver as a no-op, so any received DMX input frame is ignored and dropped.
 */
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.Devices.Dmx;

[SingletonService(true, typeof(IDmxInReceiver))]
internal sealed class DiscardingDmxInReceiver : IDmxInReceiver
{
    public unsafe void HandleReceivedFrame(int universe, long? timestamp, byte startByte, int receivedLength, byte* buffer)
    {
    }
}

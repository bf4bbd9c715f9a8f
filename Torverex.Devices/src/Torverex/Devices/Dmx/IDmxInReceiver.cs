/*
 * Receives raw DMX input frames for a universe, as a start byte plus a buffer of receivedLength
 * bytes.
 */
namespace Torverex.Devices.Dmx;

public interface IDmxInReceiver
{
    unsafe void HandleReceivedFrame(int universe, long? timestamp, byte startByte, int receivedLength, byte* buffer);
}

/*
 * One outgoing datagram: the destination address and a 2048-byte inline payload, of which
 * UsedLength bytes are valid.
 */
namespace Torverex.Devices.Net;

public unsafe struct SendBuffer
{
    public const int BufferSize = 2048;

    public SockAddrIn Receiver;
    public int UsedLength;
    public fixed byte Buffer[BufferSize];
}

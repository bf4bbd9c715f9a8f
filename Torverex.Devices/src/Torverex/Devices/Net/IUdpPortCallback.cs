/*
 * Receives events from a native UDP port: a discovery request, datagrams from other hosts or from
 * the local address, and a disconnect-all request.
 */
namespace Torverex.Devices.Net;

public interface IUdpPortCallback
{
    void SendDiscoveryMessage();
    unsafe void HandleReceivedLocalMessage(byte* buffer, int receivedLength);
    unsafe void HandleReceivedMessage(SockAddrIn* senderIp, byte* buffer, int receivedLength);
    void SendDisconnectAll();
}

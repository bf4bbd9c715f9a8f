/*
 * Declares a callback receiving a UDP datagram's bytes and sender endpoint.
 */
using System.Net;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    interface IUdpListenerCallback
    {
        void NotifyUdpPacketReceived(byte[] data, IPEndPoint srcAddress);
    }
}

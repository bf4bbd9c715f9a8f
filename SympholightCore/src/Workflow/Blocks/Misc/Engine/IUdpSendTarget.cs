/*
 * Declares a UDP send target with the same signature as UdpClient.Send.
 */
using System.Net;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    interface IUdpSendTarget
    {
        int SendTo(byte[] datagram, int bytes, IPEndPoint endPoint);
    }
}

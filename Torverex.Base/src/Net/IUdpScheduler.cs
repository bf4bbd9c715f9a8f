/*
 * Queues a byte buffer for a UDP endpoint within an earliest-to-latest window, can be switched on
 * or off, and reports a late-datagram count.
 */
using Torverex.Contracts.Internal.Utils;
using System.Net;

namespace Torverex.Base.Net
{
    public interface IUdpScheduler
    {
        bool Active { get; set; }
        bool Add(IPEndPoint destination, IValueBuffer<byte> data, long earliest, long latest, bool sendDirect);
        int LateDatagrams { get; }
    }
}

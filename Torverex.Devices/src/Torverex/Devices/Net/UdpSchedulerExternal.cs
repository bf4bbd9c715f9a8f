using System.Net;
using Torverex.Base.Net;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.Devices.Net;

/// <summary>
/// Stand-in for the external native library for high-speed UDP communication, which is not part
/// of the repository. <see cref="IsAvailable"/> is false, so the ENet ports use the managed
/// <see cref="UdpSchedulerInternal"/>; every other member reports that the library is absent.
/// </summary>
public sealed class UdpSchedulerExternal : IUdpScheduler
{
    public UdpSchedulerExternal(int maxUdpBlockSize)
    {
        throw new PlatformNotSupportedException("The external native UDP library is not available.");
    }

    /// <summary>
    /// Whether the native library can be loaded; it is absent.
    /// </summary>
    public static bool IsAvailable => false;

    public bool Active { get; set; }

    public int LateDatagrams => 0;

    public bool Add(IPEndPoint destination, IValueBuffer<byte> data, long earliest, long latest, bool sendDirect) => false;

    /// <summary>
    /// Binds the library's socket to the local end point; false when it failed.
    /// </summary>
    public bool Bind(IPEndPoint localEndPoint) => false;

    /// <summary>
    /// Receives the next datagram with its sender's address (network byte order) and port.
    /// </summary>
    public int Receive(byte[] buffer, out uint remoteIpAddress, out ushort remotePort)
    {
        remoteIpAddress = 0;
        remotePort = 0;
        return -1;
    }
}

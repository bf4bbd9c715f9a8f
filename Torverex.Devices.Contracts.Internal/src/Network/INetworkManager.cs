/*
 * Declares a startable manager that lists available interfaces read-only and compares addresses by
 * subnet.
 */
using System.Collections.Generic;
using System.Net;

namespace Torverex.Devices.Contracts.Internal.Network
{
    public interface INetworkManager
    {
        void Start();
        IReadOnlyList<INetworkInterfaceInfo> AvailableNetworkInterfaces { get; }

        /// <summary>
        /// The mask is passed in, so callers can supply an interface's SubnetMask.
        /// </summary>
        bool SubnetEquals(IPAddress ipAddress1, IPAddress ipAddress2,
            IPAddress mask);
    }
}

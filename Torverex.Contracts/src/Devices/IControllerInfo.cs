/*
 * Snapshot of one controller. It covers online, availability and project flags, update state, IP,
 * connection and MAC addresses, names, type, manufacturer and firmware, plus its id and sensor
 * readings.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Torverex.Contracts.Devices
{
    public interface IControllerInfo
    {
        bool IsOnline { get; }
        bool IsAvailable { get; }
        bool IsInProject { get; }

        /// <summary>
        /// This is nullable, unlike the flags above, so callers must handle null as well as true
        /// and false.
        /// </summary>
        bool? IsInBootLoader { get; }

        bool IsUpdateAvailable { get; }
        bool IsCriticalUpdateAvailable { get; }

        IPAddress IpAddress { get; }
        IPAddress ConnectedTo { get; }
        PhysicalAddress MacAddress { get; }

        string LiveName { get; }
        string DisplayName { get; }
        string Type { get; }
        string Manufacturer { get; }
        string FirmwareVersion { get; }

        Guid Id { get; }
        ISensorInfo[] Sensors { get; }
    }
}

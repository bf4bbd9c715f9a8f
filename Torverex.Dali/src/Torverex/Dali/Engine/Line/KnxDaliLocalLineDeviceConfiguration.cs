using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Configuration of a single-channel input device (OSM protocol) of the line.
    /// </summary>
    internal sealed class KnxDaliLocalLineDeviceConfiguration : LocalLineDeviceConfiguration
    {
        public KnxDaliLocalLineDeviceConfiguration(byte shortAddress, Guid deviceId, DaliDeviceType deviceType)
            : base(DaliProtocolType.SyrovioInput, shortAddress, 0xFF, deviceId, deviceType)
        {
        }
    }
}

using System.Net;

namespace Torverex.Modbus.Devices
{
    /// <summary>
    /// A device reached over Modbus TCP.
    /// </summary>
    public interface ITcpModbusDevice : IModbusDevice
    {
        IPAddress IpAddress { get; }

        uint PortNo { get; }
    }
}

/*
 * Pairs a read-only system device type with a serial interface that can be swapped through its
 * setter.
 */
namespace Torverex.Devices.Interfaces.Serial
{
    using Torverex.Devices.Contracts.Internal.Configuration.Types;
    using Torverex.Devices.Contracts.Internal.Interfaces.Serial;

    public interface ILiveSerialRs485BusEndpoint
    {
        ISystemDeviceType SystemDeviceType { get; }
        ISerialInterface SerialInterface { get; set; }
    }
}

using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using System.Net.NetworkInformation;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;

/// <summary>
/// Represents an interface that can interact with a device using ENet2 protocol.
/// </summary>
public interface ILiveENet2InterfaceLegacy : ILiveENetInterface<PhysicalAddress>
{
    /// <summary>
    /// Occurs when the interface receives data of the device.
    /// </summary>
    event EventHandler<ENet2MessageReceivedEventArgs> ENet2MessageReceived;

    /// <summary>
    /// Sets the device to be responsible for this interface.
    /// </summary>
    /// <param name="device">
    /// The device the interface is associated with.
    /// </param>
    void SetDevice(IRemoteENet2DeviceLegacy device);
}

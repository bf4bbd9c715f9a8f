using System.Net;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;

/// <summary>
/// Represents an interface that can interact with a device using ENet2 protocol.
/// </summary>
public interface ILiveENet2InterfaceSympholight : ILiveENetInterface<Guid>
{
    /// <summary>
    /// Gets value that defines if the device represented by this interface is the local device.
    /// </summary>
    bool IsSelf { get; }

    /// <summary>
    /// Gets the performance index if available.
    /// </summary>
    uint PerformanceIndex { get; }

    /// <summary>
    /// Gets the alternative ip addresses.
    /// </summary>
    IEnumerable<IPAddress> AlternativeIpAddresses { get; }

    /// <summary>
    /// Gets the number controllers in show if it is available, otherwhise -1.
    /// </summary>
    int ControllersInShow { get; }

    /// <summary>
    /// Gets the number connected controllers if it is available, otherwhise -1.
    /// </summary>
    int ConnectedControllers { get; }

    /// <summary>
    /// Occurs when an <see cref="IRemoteENet2DeviceSympholight"/> received a device status event message from Harbor.
    /// </summary>
    event EventHandler<ValueChangedEventArgs<Tuple<int, int, bool>>> DeviceStatusChanged;

    /// <summary>
    /// Occurs when an <see cref="ILiveENet2InterfaceSympholight"/> changed the electronic performance index.
    /// </summary>
    event EventHandler<ValueChangedEventArgs<uint>> PerformanceIndexChanged;

    /// <summary>
    /// Disconnects interfaces by clearing all saved data on local devices.
    /// </summary>
    void DisconnectInterfaces();

    /// <summary>
    /// Sets the device to be responsible for this interface.
    /// </summary>
    /// <param name="device">
    /// The device ENet2 interface the interface is associated with.
    /// </param>
    void SetDevice(IRemoteENet2Device device);

    /// <summary>
    /// Notifies secondary route by dumping all buffers to the remote device and resend the last message for activation.
    /// </summary>
    /// <param name="remoteDevice">The remote device that this interface causes go online.</param>
    void NotifySecondaryRoute(IRemoteENet2DeviceSympholight remoteDevice);
}

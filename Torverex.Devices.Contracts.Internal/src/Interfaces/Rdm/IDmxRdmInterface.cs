using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

/// <summary>
/// Describes the legacy interface directly the the driver API.
/// </summary>
public interface IDmxRdmInterface : IDmxInterface
{
    /// <summary>
    /// Occurs when the information about connected rdm devices changed.
    /// </summary>
    event EventHandler<ConnectedRdmDevicesChangedEventArgs> ConnectedRdmDevicesChanged;

    /// <summary>
    /// Gets the connected devices. Make sure to use <see cref="ConnectedRdmDevicesChanged"/> in order to
    /// get informed about when new data has arrived.
    /// </summary>
    /// <param name="portId">The interface port identifier.</param>
    /// <returns>A readonly collection of <see cref="RdmDeviceInfo"/>.</returns>
    ReadOnlyCollection<RdmDeviceInfo> GetConnectedDevices(int portId);
}

using System.Collections.ObjectModel;

namespace Torverex.Devices.Contracts.Internal.Interfaces.EBus;

/// <summary>
/// Defines how an <see cref="IFunctionalInterface"/> presents an EBUS.
/// </summary>
public interface IEBusInterface : IFunctionalInterface
{
    #region [====== Methods ======]

    /// <summary>
    /// Requests to update the internal bus status.
    /// </summary>
    void UpdateBusStatus();

    /// <summary>
    /// Queries all Torverex eBus devices on the bus.
    /// </summary>
    ReadOnlyCollection<IEBusDeviceInfo> GetConnectedDevices();

    /// <summary>
    /// Queues pnv data for transmition to an external system or device.
    /// </summary>
    void WriteEBusData(bool ignoreProtection, params IEBusPnvData[] variables);

    #endregion

    #region [====== Events ======]

    /// <summary>
    /// Occurs if new eBus data was detected on the bus.
    /// </summary>
    event EventHandler<EBusDataReceivedEventArgs> EBusDataReceived;

    /// <summary>
    /// Occurs if a chagned request was detected.
    /// </summary>
    event EventHandler BusChanged;

    #endregion
}

using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Protocols.TiUsb.Management;
/// <summary>
/// Represents the root interface for all drivers.
/// Provides items and references that are necessary for the operation of the driver.
/// </summary>
/// <typeparam name="TIdentifierType">
/// Defines the type of the identifier that identifies the device.
/// </typeparam>
public interface ILiveLceInterface<TIdentifierType> : ILiveInterface, ILiveDevice<TIdentifierType>
{
    /// <summary>
    /// Gets the <see cref="Device"/>.
    /// </summary>
    ISystemDevice Device { get; }

    /// <summary>
    /// Gets or sets the <see cref="ITiUsbDigitalInputInterface"/>.
    /// </summary>
    ITiUsbDigitalInputInterface CurrentDigitalInputInterface { get; }

    /// <summary>
    /// Sets the online status of the device.
    /// </summary>
    /// <param name="isOnline">Value that defines if the device is onlince.</param>
    /// <param name="handle">The handle.</param>
    void SetOnline(bool isOnline, ulong handle);

    /// <summary>
    /// Overlays the device face ui with a ui alert message.
    /// </summary>
    /// <param name="message">The text to display on the alert.</param>
    /// <param name="timeout">The time in seconds the message is shown on the device.</param>
    void DisplayAlert(string message, int timeout);

    /// <summary>
    /// Adds a new <see cref="ILiveBusInterface"/> for a <see cref="ITiUsbDigitalInputInterface"/>
    /// the the given <see cref="ILiveBusInterface"/>.
    /// </summary>
    /// <param name="busInterface">The <see cref="ILiveBusInterface"/> to add.</param>
    /// <param name="functionalInterface">The <see cref="ITiUsbDigitalInputInterface"/> to add.</param>
    void AddBusInterface(ILiveBusInterface busInterface, ITiUsbDigitalInputInterface functionalInterface);
}

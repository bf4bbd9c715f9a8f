namespace Torverex.Devices.Contracts.Internal.Interfaces.EBus;

/// <summary>
/// Summarizes API for every eBus endpoint that are controllable by their respective drivers.
/// </summary>
public interface IEBusEndpoint
{
    /// <summary>
    /// Gets static informations about the related endpoint's device.
    /// </summary>
    IEBusDeviceInfo DeviceInfo { get; }

    /// <summary>
    /// A key was pressed.
    /// </summary>
    event EventHandler<EBusEndpointEventArgs> KeyPressed;
    /// <summary>
    /// A key was released.
    /// </summary>
    event EventHandler<EBusEndpointEventArgs> KeyReleased;
    /// <summary>
    /// A jog wheel was moved.
    /// </summary>
    event EventHandler<EBusEndpointEventArgs> JogModified;
    /// <summary>
    /// An infrared signal was received.
    /// </summary>
    event EventHandler<EBusEndpointEventArgs> InfraredReceived;

    /// <summary>
    /// Sets state of all available LEDs.
    /// </summary>
    /// <param name="states">New LED states. Has to match number of LEDs exactly.</param>
    void SetLedState(EBusLedState[] states);
}

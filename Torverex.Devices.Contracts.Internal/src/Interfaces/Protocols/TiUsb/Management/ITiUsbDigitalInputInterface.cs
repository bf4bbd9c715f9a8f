using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Protocols.TiUsb.Management;

/// <summary>
/// Defines api for a <see cref="IFunctionalInterface"/> that
/// can read values from the digital input module of the device.
/// </summary>
public interface ITiUsbDigitalInputInterface : IDigitalInputInterface, IFunctionalInterface
{
    /// <summary>
    /// Sets the values for digital input state of the device corresponding to the given <see cref="IFunctionalInterface.ModelKey"/>.
    /// </summary>
    /// <param name="key">The model key.</param>
    /// <param name="bitfield">Values of the digital inputs.</param>
    void SetDigitalInputValues(int key, int bitfield);
}

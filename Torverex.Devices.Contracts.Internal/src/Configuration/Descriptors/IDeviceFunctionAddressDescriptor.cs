namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// Describes how a device function is addressed on its bus interface; the bus-specific
    /// descriptors (DMX, DALI, ...) carry the data.
    /// </summary>
    public interface IDeviceFunctionAddressDescriptor
    {
    }
}

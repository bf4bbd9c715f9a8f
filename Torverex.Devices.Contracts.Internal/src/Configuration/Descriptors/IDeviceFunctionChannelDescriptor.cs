namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// Describes the channel a device function drives; the derived descriptors carry the data.
    /// </summary>
    public interface IDeviceFunctionChannelDescriptor
    {
    }
}

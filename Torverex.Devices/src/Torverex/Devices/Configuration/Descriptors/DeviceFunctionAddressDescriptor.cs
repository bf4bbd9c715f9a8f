using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Descriptors
{
    /// <summary>
    /// Serves as a base class for device function IDs.
    /// </summary>
    public abstract class DeviceFunctionAddressDescriptor : IDeviceFunctionAddressDescriptor
    {
        protected DeviceFunctionAddressDescriptor()
        {
        }
    }
}

/*
 * Abstract base for channel descriptors. It declares no members, only a protected constructor.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Descriptors
{
    public abstract class DeviceFunctionChannelDescriptor : IDeviceFunctionChannelDescriptor
    {
        protected DeviceFunctionChannelDescriptor()
        {
        }
    }
}

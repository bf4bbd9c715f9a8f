/*
 * Concrete address descriptor with no members, usable as a plain instance.
 */
namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class DefaultDeviceFunctionAddressDescriptor : DeviceFunctionAddressDescriptor
    {
        public DefaultDeviceFunctionAddressDescriptor()
        {
        }
    }
}

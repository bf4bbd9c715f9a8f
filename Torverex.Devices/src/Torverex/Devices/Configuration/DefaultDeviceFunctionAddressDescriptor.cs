namespace Torverex.Devices.Configuration
{
    /// <summary>
    /// Provides metadata about an attribute associated with a device function address.
    /// Mainly used to denote an attribute for the default address.
    /// </summary>
    public sealed class DefaultDeviceFunctionAddressDescriptor : DeviceFunctionAddressDescriptor
    {
        /// <summary>
        /// Adds nothing to its base class; the distinct type alone marks the default address
        /// attribute.
        /// </summary>
        public DefaultDeviceFunctionAddressDescriptor() :
            base()
        {
        }
    }
}

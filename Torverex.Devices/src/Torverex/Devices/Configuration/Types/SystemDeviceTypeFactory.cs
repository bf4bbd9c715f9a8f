using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Configuration.Types
{
    /// <summary>
    /// Creates system device types through the interface.
    /// </summary>
    public class SystemDeviceTypeFactory : ISystemDeviceTypeFactory
    {
        public ISystemDeviceType Create(string manufacturer, string manufacturerDisplayName, string name, string displayName, string iconIdentifier, bool isLegacy, IEnumerable<IAttributeDescriptorBase> attributes, IStringAttributeDescriptor nameAttributeDescriptor = null)
        {
            // The nameAttributeDescriptor argument is forwarded, so types made here get the
            // constructor's default for it only when none is passed.
            return new SystemDeviceType(manufacturer, manufacturerDisplayName, name, displayName, iconIdentifier, isLegacy, attributes, nameAttributeDescriptor);
        }
    }
}

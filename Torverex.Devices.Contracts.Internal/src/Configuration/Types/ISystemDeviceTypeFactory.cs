/*
 * Creates a system device type from manufacturer, name and display strings, an icon identifier, a
 * legacy flag and attribute descriptors. The name attribute descriptor is optional.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Contracts.Internal.Configuration.Types
{
    public interface ISystemDeviceTypeFactory
    {
        ISystemDeviceType Create(string manufacturer, string manufacturerDisplayName, string name, string displayName, string iconIdentifier, bool isLegacy, IEnumerable<IAttributeDescriptorBase> attributes, IStringAttributeDescriptor nameAttributeDescriptor = null);
    }
}

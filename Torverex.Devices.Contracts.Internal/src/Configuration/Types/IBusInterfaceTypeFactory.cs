/*
 * Builds a bus interface type from a name and attribute descriptors. The name attribute descriptor
 * is optional and defaults to null.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Contracts.Internal.Configuration.Types
{
    public interface IBusInterfaceTypeFactory
    {
        IBusInterfaceType Create(string name, IEnumerable<IAttributeDescriptorBase> attributes, IStringAttributeDescriptor nameAttributeDescriptor = null);
    }
}

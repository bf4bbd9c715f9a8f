/*
 * Factory behind IBusInterfaceTypeFactory. Each Create call returns a new BusInterfaceType,
 * forwarding every argument unchanged, so callers depend only on the interface.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Configuration.Types
{
    internal sealed class BusInterfaceTypeFactory : IBusInterfaceTypeFactory
    {
        public IBusInterfaceType Create(string name, IEnumerable<IAttributeDescriptorBase> attributes, IStringAttributeDescriptor nameAttributeDescriptor = null)
        {
            return new BusInterfaceType(name, attributes, nameAttributeDescriptor);
        }
    }
}

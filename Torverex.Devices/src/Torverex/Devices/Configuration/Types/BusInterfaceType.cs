/*
 * Internal bus interface type. It is an attributed element type made from a name, attribute
 * descriptors and an optional name attribute descriptor, and it passes false as the base class's
 * last argument, as DeviceFunctionType does.
 */
using System.Collections.Generic;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Configuration.Types
{
    internal sealed class BusInterfaceType : AttributedElementType, IBusInterfaceType
    {
        public BusInterfaceType(string name, IEnumerable<IAttributeDescriptorBase> attributes, IStringAttributeDescriptor nameAttributeDescriptor = null)
            : base(name, attributes, nameAttributeDescriptor, false)
        {
        }
    }
}

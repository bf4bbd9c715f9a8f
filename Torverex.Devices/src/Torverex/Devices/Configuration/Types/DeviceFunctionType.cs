/*
 * Type of a device function. It is an attributed element type that also records the function class
 * it belongs to and the bus interface type it is reached through. Both are fixed at construction.
 */
using System.Collections.Generic;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Configuration.Types
{
    public sealed class DeviceFunctionType : AttributedElementType, IDeviceFunctionType
    {
        private readonly IBusInterfaceType _busType;
        private readonly IDeviceFunctionClass _deviceFunctionClass;

        /// <summary>
        /// The parameter order differs from the other types here: the name attribute descriptor
        /// comes before attributes, and attributes is optional, so it reaches the base as null when
        /// omitted.
        /// </summary>
        public DeviceFunctionType(string name, IDeviceFunctionClass functionClass, IBusInterfaceType busType, IStringAttributeDescriptor nameAttributeDescriptor = null, IEnumerable<IAttributeDescriptorBase> attributes = null)
            : base(name, attributes, nameAttributeDescriptor, false)
        {
            _deviceFunctionClass = functionClass;
            _busType = busType;

        }

        public IDeviceFunctionClass FunctionClass
        {
            get
            {
                return _deviceFunctionClass;
            }
        }

        public IBusInterfaceType BusInterfaceType
        {
            get
            {
                return _busType;
            }
        }
    }
}

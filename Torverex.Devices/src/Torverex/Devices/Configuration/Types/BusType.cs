/*
 * Bus type: an attributed element type that also lists the roles a bus offers. It passes true as
 * the base class's last argument, as SystemDeviceType does.
 */
using System.Collections.Generic;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Configuration.Types
{
    public sealed class BusType : AttributedElementType, IBusType
    {
        private readonly IBusRoleDescriptor[] _roles;

        public BusType(string name, IBusRoleDescriptor[] roles, IEnumerable<IAttributeDescriptorBase> attributes, IStringAttributeDescriptor nameAttributeDescriptor = null)
            : base(name, attributes, nameAttributeDescriptor, true)
        {
            // The array is kept as passed, not copied, so Roles enumerates whatever it holds when
            // read, and a null array makes Roles return null.
            _roles = roles;
        }

        public IEnumerable<IBusRoleDescriptor> Roles
        {
            get
            {
                return _roles;
            }
        }
    }
}

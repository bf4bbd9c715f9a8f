/*
 * Binds an RdmIdentifier-typed attribute to its owning attributed element through the generic
 * AttributeAccessor base, passing the owner and the fixture identifier descriptor straight through
 * and adding nothing else.
 */
#region

using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

#endregion

namespace Torverex.Devices.Rdm.Model
{
    internal sealed class RdmFixtureIdentifierAttribute : AttributeAccessor<RdmIdentifier>
    {
        public RdmFixtureIdentifierAttribute(IAttributedElement owner, RdmFixtureIdentifierAttributeDescriptor descriptor) : base(owner, descriptor)
        { }
    }
}

/*
 * Stores a Guid configuration value; equality checks, change events and text conversion through
 * the descriptor's serializer all come from AttributeAccessor.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Accessors
{
    internal sealed class GuidAttributeAccessor : AttributeAccessor<Guid>
    {
        public GuidAttributeAccessor(IAttributedElement owner, IGuidAttributeDescriptor descriptor)
            : base(owner, descriptor)
        {
        }
    }
}

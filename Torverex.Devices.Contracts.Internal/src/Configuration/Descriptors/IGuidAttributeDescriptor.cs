using System;

namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    /// <summary>
    /// The descriptor of an attribute that holds a GUID.
    /// </summary>
    public interface IGuidAttributeDescriptor : IAttributeDescriptor<Guid>
    {
    }
}

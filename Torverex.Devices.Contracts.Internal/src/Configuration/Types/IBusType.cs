using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Contracts.Internal.Configuration.Types
{
    /// <summary>
    /// Describes a type of bus to which devices may connect.
    /// </summary>
    public interface IBusType : IAttributedElementType
    {
        /// <summary>
        /// The roles an interface on this bus can take.
        /// </summary>
        IEnumerable<IBusRoleDescriptor> Roles { get; }
    }
}

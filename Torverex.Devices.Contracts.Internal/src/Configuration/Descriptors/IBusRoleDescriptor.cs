/*
 * Describes a named role on a bus that accepts one interface type, with an integer Cardinality.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Contracts.Internal.Configuration.Descriptors
{
    public interface IBusRoleDescriptor
    {
        string Name { get; }

        IBusInterfaceType InterfaceType { get; }

        int Cardinality { get; }
    }
}

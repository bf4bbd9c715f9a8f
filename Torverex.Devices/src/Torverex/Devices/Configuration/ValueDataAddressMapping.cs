/*
 * Abstract base for value data address mappings. It declares no members, only a protected
 * constructor.
 */
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.Devices.Configuration
{
    public abstract class ValueDataAddressMapping : IValueDataAddressMapping
    {
        protected ValueDataAddressMapping()
        {
        }
    }
}

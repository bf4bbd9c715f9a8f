using Torverex.Devices.Contracts.Internal.Configuration.Attributes;

namespace Torverex.Devices.Contracts.Internal.Configuration.Types
{
    /// <summary>
    /// Represents a kind of bus interface (DMX, DALI, serial, ...) that devices offer and bus
    /// roles accept; identified by its name and carrying its attribute descriptors.
    /// </summary>
    public interface IBusInterfaceType : IAttributedElementType
    {
    }
}

using Torverex.Devices.Contracts.Internal.Configuration.Attributes;

namespace Torverex.Devices.Contracts.Internal.Configuration.Types
{
    /// <summary>
    /// Represents a type of function that a system device type may contain.
    /// </summary>
    public interface IDeviceFunctionType : IAttributedElementType
    {
        /// <summary>
        /// Ties the function type to a function class and to the bus interface type it is reached
        /// through.
        /// </summary>
        IDeviceFunctionClass FunctionClass { get; }

        IBusInterfaceType BusInterfaceType { get; }
    }
}

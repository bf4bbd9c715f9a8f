using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Base;

namespace Torverex.Devices.Interfaces.DigitalInput.Topology
{
    /// <summary>
    /// Bus interface for digital input ports.
    /// </summary>
    public static class DigitalInputBusInterface
    {
        /// <summary>
        /// Descriptor of the bus interface for digital input ports.
        /// </summary>
        public static readonly IBusInterfaceType Type = IoC.Get<IBusInterfaceTypeFactory>().Create("fader", null);
    }
}

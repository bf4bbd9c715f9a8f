using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Ioc = Torverex.Devices.Contracts.Internal.Ioc;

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
        public static readonly IBusInterfaceType Type = Ioc.IocContainer.Resolve<IBusInterfaceTypeFactory>().Create("fader", null);
    }
}

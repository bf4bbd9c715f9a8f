using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Contracts.Internal.DeviceManagement
{
    /// <summary>
    /// Represents a single instance of device dedicated to connect to a single bus.
    /// </summary>
    public interface ILiveBusInterface
    {
        ILiveDevice Device { get; }

        IBusInterfaceType Type { get; }

        /// <summary>
        /// Settable, so an interface can be moved between bus roles.
        /// </summary>
        ILiveBusRole BusConnection { get; set; }
    }
}

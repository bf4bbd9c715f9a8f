using System.Collections.ObjectModel;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Contracts.Internal.DeviceManagement
{
    /// <summary>
    /// Represents an actually existing instance of a single bus type, e.g. a one concrete DMX universe.
    /// </summary>
    public interface ILiveBus
    {
        /// <summary>
        /// Roles can be fetched by descriptor or by name.
        /// </summary>
        ReadOnlyCollection<ILiveBusRole> Roles { get; }

        IBusType Type { get; }

        IDevicesManager Owner { get; }

        ILiveBusRole GetRole(IBusRoleDescriptor descriptor);

        ILiveBusRole FindRole(string name);
    }
}

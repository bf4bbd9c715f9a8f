using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Contracts.Internal.DeviceManagement
{
    /// <summary>
    /// Represents a role to receive a live bus interface.
    /// </summary>
    public interface ILiveBusRole
    {
        ILiveBus Bus { get; }

        IBusRoleDescriptor Descriptor { get; }

        IEnumerable<ILiveBusInterface> Devices { get; }

        /// <summary>
        /// A method rather than a property, so the state is evaluated on each call.
        /// </summary>
        bool IsConnected();

        /// <summary>
        /// Connect and Disconnect take the interface to attach or detach from this role.
        /// </summary>
        void Connect(ILiveBusInterface busInterface);

        void Disconnect(ILiveBusInterface busInterface);
    }
}

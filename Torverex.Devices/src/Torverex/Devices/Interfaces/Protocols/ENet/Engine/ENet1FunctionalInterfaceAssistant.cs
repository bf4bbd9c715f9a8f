using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine
{
    /// <summary>
    ///     Provides access to internally managed <see cref="RemoteENet1Device" />instances.
    /// </summary>
    internal sealed class ENet1FunctionalInterfaceAssistant : ENetFunctionalInterfaceAssistant
    {
        /// <summary>
        ///     Constructs a new <see cref="ENet1FunctionalInterfaceAssistant" />.
        /// </summary>
        /// <param name="driver">The parent remote device driver.</param>
        public ENet1FunctionalInterfaceAssistant(IManagedENetInterfaceInternal driver) : base(driver)
        {
        }

        /// <summary>
        ///     Request for a <see cref="RemoteENet1Device" /> from the supported <see cref="RemoteENet1Device" /> queue.
        /// </summary>
        /// <returns>A new or recycled <see cref="RemoteENet1Device" /> configured for a ENet1 interface.</returns>
        public RemoteENet1Device RequestRemoteDevice()
        {
            // Takes a new or recycled instance from the base class pool of remote devices.
            return RequestRemoteDevice<RemoteENet1Device>();
        }

        /// <summary>
        /// Ends a send by handing the remote device back through GiveBackRemoteDevice, so a later
        /// RequestRemoteDevice can recycle it.
        /// </summary>
        internal void FinalizeSendMessage()
        {
            GiveBackRemoteDevice();
        }
    }
}

using System;
using System.Net.NetworkInformation;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;


namespace Torverex.Devices.Repository
{
    /// <summary>
    /// Writes the addresses of a system device into its stored controller.
    /// </summary>
    public partial class ControllerRepositorySystemModelObserver
    {
        /// <summary>
        /// Stores the unique id of the device's Sympl interface as the controller's address.
        /// A controller keeps one address property (<see cref="Controller.MacProperty"/>); a device
        /// with an Ethernet interface overwrites it with its MAC afterwards (see <c>Setup</c>).
        /// </summary>
        /// <param name="controller">The stored controller.</param>
        /// <param name="accessor">The unique id attribute of the Sympl interface.</param>
        private static void UpdateProtocolIdentifier (Controller controller, IAttributeAccessor<Guid> accessor)
        {
            if (accessor is null || accessor.Value == Guid.Empty)
            {
                return;
            }

            SetAddress (controller, accessor.Value.ToString ("N").ToUpperInvariant());
        }

        /// <summary>
        /// Stores the MAC of the device's Ethernet interface as the controller's address,
        /// in the form <see cref="PhysicalAddress.ToString"/> gives (bare uppercase hex digits).
        /// </summary>
        /// <param name="controller">The stored controller.</param>
        /// <param name="accessor">The MAC attribute of the Ethernet interface.</param>
        private static void UpdateMac (Controller controller, IAttributeAccessor<PhysicalAddress> accessor)
        {
            PhysicalAddress mac = accessor?.Value;
            if (mac is null || mac.Equals (PhysicalAddress.None))
            {
                return;
            }

            SetAddress (controller, mac.ToString());
        }

        private static void SetAddress (Controller controller, string address)
        {
            if (controller.TryGetNamespace (Controller.DefaultNamespace, out IStoredPropertyNamespace ns)
                && ns.TryGetProperty (Controller.MacProperty, out IStoredProperty<string> macProp))
            {
                macProp.SetStageValue (address);
            }
        }
    }
}

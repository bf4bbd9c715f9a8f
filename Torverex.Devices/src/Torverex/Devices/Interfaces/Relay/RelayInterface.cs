/*
 * Base for relay hardware that counts its relays and drives them from bus attributes. At
 * construction it counts relays as Bool attributes whose identifier starts with "RelayValue" on
 * the system device's relay bus interface. UpdateRelaysFromBusInterface maps those same
 * attributes, in order, to bits of a mask and a state word. Subclasses read and write the hardware
 * through GetHardwareRelayState and SetHardwareRelays.
 */
using System;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
using Torverex.Devices.Interfaces.Relay.Topology;

namespace Torverex.Devices.Interfaces.Relay
{
    internal abstract class RelayInterface : IRelayInterface
    {
        /// <inheritdoc />
        public abstract uint GetHardwareRelayState();

        /// <inheritdoc />
        protected RelayInterface(ISystemDevice systemDevice, ILiveDevice liveInterface)
        {
            Device = systemDevice;
            LiveInterface = liveInterface;
            var relayCount = 0;
            // Without a relay bus interface the count stays 0.
            var interfaceInstance = systemDevice.FindSoleInterface(RelayBusInterface.Type);
            // count the BoolAttributes whose descriptor Identifier starts with "RelayValue" in order to know how many relays this device has
            if (interfaceInstance != null)
            {
                // The prefix match is ordinal and case-sensitive; Bool attributes with other
                // identifiers and non-Bool attributes are not counted.
                for (var i = 0; i < interfaceInstance.Attributes.Count; i++)
                {
                    if (interfaceInstance.Attributes[i] is Torverex.Devices.Configuration.Accessors.BoolAttributeAccessor attr && attr.Descriptor.Identifier.StartsWith("RelayValue", StringComparison.Ordinal))
                        relayCount++;
                }
            }
            RelayCount = relayCount;
        }

        /// <inheritdoc />
        public ISystemDevice Device { get; }

        /// <inheritdoc />
        public ILiveDevice LiveInterface { get; }

        /// <inheritdoc />
        public int RelayCount { get; }

        internal void UpdateRelaysFromBusInterface(IBusInterface relayInterface)
        {
            // A null interface or one of another type is ignored, and the hardware is not touched.
            if (relayInterface == null || relayInterface.Type != RelayBusInterface.Type)
                return;

            uint bitmask = 0;
            uint state = 0;
            int relayIndex = 0;
            for (var i = 0; i < relayInterface.Attributes.Count; i++)
            {
                if (relayInterface.Attributes[i] is Torverex.Devices.Configuration.Accessors.BoolAttributeAccessor attr && attr.Descriptor.Identifier.StartsWith("RelayValue", StringComparison.Ordinal))
                {
                    // Each matching attribute gets the next bit in attribute order; values true,
                    // false, true give bitmask 7 and state 5, and since C# masks shift counts to
                    // five bits a 33rd relay would map onto bit 0.
                    bitmask |= 1u << relayIndex;
                    state |= (attr.Value ? 1u : 0u) << relayIndex;
                    relayIndex++;
                }
            }
            // Every matching relay is in the mask, so all of them are written, including unchanged
            // ones.
            SetHardwareRelays(bitmask, state);
        }

        /// <inheritdoc />
        public abstract void SetHardwareRelays(uint bitmask, uint state);
    }
}

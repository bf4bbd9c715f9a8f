/*
 * Base for relay interfaces that maps the boolean relay attributes of a system device's relay bus
 * interface onto a hardware bitmask. Relays are the bool attributes whose identifier starts with a
 * fixed prefix; the constructor counts them once, and ApplyRelayStates gives each one a bit by its
 * order among those attributes. Subclasses supply the hardware read and write through
 * GetHardwareRelayState and SetHardwareRelays.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
namespace A {
    using Torverex.Devices.Configuration;
    using Torverex.Devices.DeviceManagement;
    using Torverex.Devices.Interfaces;
    using Torverex.Devices.Interfaces.Relay;
    using Torverex.Devices.Interfaces.Relay.Topology;
    using System;

    internal abstract class RelayInterfaceBase : IRelayInterface
    {
        private readonly ISystemDevice _device;
        private readonly LiveDevice _liveInterface;
        private readonly int _relayCount;

        public abstract uint GetHardwareRelayState();

        /// <summary>
        /// bitmask selects which relays to change and state gives their new values bit for bit, as
        /// built by ApplyRelayStates.
        /// </summary>
        public abstract void SetHardwareRelays(uint bitmask, uint state);

        protected RelayInterfaceBase(ISystemDevice device, LiveDevice liveInterface)
        {
            _device = device;
            _liveInterface = liveInterface;
            int relayCount = 0;
            BusInterface busInterface = device.FindSoleInterface(RelayBusInterface.Type);
            if (busInterface != null)
            {
                // With no relay bus interface the count stays zero; the count is fixed here and is
                // not updated afterwards.
                for (int i = 0; i < busInterface.Attributes.Count; i++)
                {
                    if (busInterface.Attributes[i] is Torverex.Devices.Configuration.Accessors.BoolAttributeAccessor boolAttribute && boolAttribute.Descriptor.Identifier.StartsWith(KAE.H(37420), StringComparison.Ordinal))
                    {
                        relayCount++;
                    }
                }
            }

            _relayCount = relayCount;
        }

        public ISystemDevice Device
        {
            get
            {
                return _device;
            }
        }

        Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice Torverex.Devices.Contracts.Internal.Interfaces.IFunctionalInterface.LiveInterface => LiveInterface;
        public LiveDevice LiveInterface
        {
            get
            {
                return _liveInterface;
            }
        }

        public int RelayCount
        {
            get
            {
                return _relayCount;
            }
        }

        internal void ApplyRelayStates(BusInterface busInterface)
        {
            // The type is compared by reference; null or any other bus interface type does
            // nothing.
            if (busInterface != null && (object)busInterface.Type == (object)RelayBusInterface.Type)
            {
                uint mask = 0u;
                uint state = 0u;
                int index = 0;
                // Bit positions follow the order of matching attributes and skip the others:
                // matching attributes at list positions 1, 3 and 4 with values true, false and
                // true get bits 0, 1 and 2, giving mask 0b111 and state 0b101.
                for (int i = 0; i < busInterface.Attributes.Count; i++)
                {
                    if (busInterface.Attributes[i] is Torverex.Devices.Configuration.Accessors.BoolAttributeAccessor boolAttribute && boolAttribute.Descriptor.Identifier.StartsWith(KAE.H(37420), StringComparison.Ordinal))
                    {
                        mask |= (uint)(1 << index);
                        state |= (uint)((boolAttribute.Value ? 1 : 0) << index);
                        index++;
                    }
                }

                SetHardwareRelays(mask, state);
            }
        }
    }
}

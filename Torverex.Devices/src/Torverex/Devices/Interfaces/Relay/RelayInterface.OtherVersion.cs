/*
 * Counts the relays a device's relay bus declares and writes their configured on/off values to the
 * hardware as one bitmask. A relay is a boolean attribute of the relay bus whose identifier starts
 * with the relay prefix. The constructor counts these once, and InitializeRelaysOnLoad numbers
 * them in attribute order, giving the nth one bit n. It then hands the mask and state to the
 * subclass's SetHardwareRelays, and subclasses supply the hardware read and write.
 */
using System;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Base;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
using Torverex.Devices.Interfaces.Relay.Topology;

namespace Torverex.Devices.Interfaces.Relay
{
    abstract class RelayInterface : 
        IRelayInterface
    {
        private readonly ISystemDevice _device;

        private readonly ILiveDevice _relayController;
        private readonly int _relayCount;

        protected RelayInterface(ISystemDevice device, ILiveDevice relayController)
        {
            _device = device;
            _relayController = relayController;

            int relayCount = 0;
            // When no relay bus is found the relay count stays zero.
            var relayBus = device.FindSoleInterface(RelayBusInterface.Type);
            if (relayBus != null)
            {
                for (int index = 0; index < relayBus.Attributes.Count; ++index)
                {
                    // The prefix test is ordinal, so it is case-sensitive and ignores culture.
                    if (!(relayBus.Attributes[index] is Torverex.Devices.Configuration.Accessors.BoolAttributeAccessor relay) ||
                        !relay.Descriptor.Identifier.StartsWith(RelayBusInterface.RelayAttributePrefix, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    relayCount++;
                }
            }

            _relayCount = relayCount;
        }

        #region IRelayInterface Members

        public ISystemDevice Device
        {
            get { return _device; }
        }

        public ILiveDevice LiveInterface
        {
            get { return _relayController; }
        }

        public int RelayCount
        {
            get
            {
                return _relayCount;
            }
        }

        #endregion

        #region Relay hardware

        public abstract uint GetHardwareRelayState();
        /// <summary>
        /// InitializeRelaysOnLoad passes a mask with one bit set per relay and a state holding each
        /// relay's configured value in that same bit.
        /// </summary>
        public abstract void SetHardwareRelays(uint bitmask, uint state);

        #endregion

        internal void InitializeRelaysOnLoad(IBusInterface configuration)
        {
            // Null or non-relay bus configurations are ignored and the hardware is not touched.
            if (configuration == null || configuration.Type != RelayBusInterface.Type)
            {
                return;
            }

            uint bitmask = 0u;
            uint state = 0u;
            int mask = 0;
            for (int index = 0; index < configuration.Attributes.Count; ++index)
            {
                if (!(configuration.Attributes[index] is Torverex.Devices.Configuration.Accessors.BoolAttributeAccessor relay) || 
                    !relay.Descriptor.Identifier.StartsWith(RelayBusInterface.RelayAttributePrefix, StringComparison.Ordinal))
                {
                    continue;
                }

                // The counter advances only on relays, so other attributes leave no gaps: relays
                // configured true, false, true give bitmask 7 and state 5.
                bitmask |= 1u << (int) mask;
                state |= (uint) ((relay.Value ? 1 : 0) << (int) mask);

                ++mask;
            }

            SetHardwareRelays(bitmask, state);
        }
    }
}

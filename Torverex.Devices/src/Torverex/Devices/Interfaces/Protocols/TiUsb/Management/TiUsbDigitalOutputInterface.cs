using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
using Torverex.Devices.Interfaces.Relay.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Log4Net = log4net.ILog;
using Torverex.Devices.Contracts.Internal.Interfaces;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// A class for a digital output interface for a TiUsb device.
    /// </summary>
    public class TiUsbDigitalOutputInterface : IRelayInterface
    {
        /// <summary>
        /// The manager used to send commands to the hardware.
        /// </summary>
        private readonly TiUsbManager _tiUsbManager;

        /// <summary>
        /// The current output state bit field
        /// </summary>
        private uint _currentRelayOutputState;

        /// <summary>
        /// The system device this interface represents
        /// </summary>
        private readonly ISystemDevice _systemDevice;

        /// <summary>
        /// The live device which this interface represents
        /// </summary>
        private readonly ILiveDevice _liveDevice;

        /// <summary>
        /// The actual value of the relay output fields
        /// </summary>
        private int _relayBitfield;

        /// <summary>
        /// Fired when a slot value changes
        /// </summary>
        public event EventHandler<DigitalSlotValueChangedEventArgs> DigitalSlotValueChanged;

        /// <summary>
        /// Constructs a <see cref="TiUsbDigitalOutputInterface"/> and sets up the relay output states.
        /// </summary>
        public TiUsbDigitalOutputInterface(ISystemDevice systemDevice, ILiveLceInterface<string> liveDevice, TiUsbManager tiUsbManager)
        {
            _tiUsbManager = tiUsbManager;
            _systemDevice = systemDevice;
            _liveDevice = liveDevice;
            // The relays are preset from configuration here, so an initial relay command may be
            // queued during construction.
            SetupRelayOutputStates();
        }

        /// <summary>
        /// The <see cref="ISystemDevice"/> that contains the <see cref="IFunctionalInterface"/>.
        /// </summary>
        public ISystemDevice Device => _systemDevice;

        /// <summary>
        /// The <see cref="ILiveDevice"/> to which the <see cref="IFunctionalInterface"/> corresponds.
        /// </summary>
        public ILiveDevice LiveInterface => _liveDevice;

        /// <summary>
        /// The number of relays
        /// </summary>
        public int RelayCount => 2;

        /// <summary>
        /// The bitfield state of the relays
        /// </summary>
        internal int RelayBitfield
        {
            get => _relayBitfield;
            private set => _relayBitfield = value;
        }

        /// <summary>
        /// Gets this Hardware Relay device's current relay state for all relays.
        /// </summary>
        /// <returns>A bitmask of the current relay states.</returns>
        public uint GetHardwareRelayState()
        {
            return (uint)RelayBitfield;
        }

        /// <summary>
        /// This gets called when one or more relay outputs for this device have changed.
        /// </summary>
        /// <param name="bitmask">A bitmask of which relays changed</param>
        /// <param name="state">The state for all relays</param>
        public void SetHardwareRelays(uint bitmask, uint state)
        {

            // Go through the bits
            for (int i = 0; i < 32; i++)
            {
                // See if the specified relay changed
                if ((bitmask & ((uint)1 << i)) != 0)
                {
                    // Only bits set in the mask are updated; the other bits keep their earlier
                    // state. Example: state 0b01, mask 0b10, new state 0b10 gives 0b11.
                    if ((state & ((uint)1 << i)) != 0)
                    {
                        _currentRelayOutputState |= (uint)(1 << i);
                    }
                    else
                    {
                        _currentRelayOutputState &= ~(uint)(1 << i);
                    }
                }
            }

            // The whole merged bitfield is applied, not only the changed bits.
            SetHardwareRelays((int)_currentRelayOutputState);
        }

        /// <summary>
        /// the actual api calls to perform the hardware relay settings
        /// </summary>
        internal void SetHardwareRelays(int relays)
        {
            // The stored value and the change event are updated even when the device is offline or
            // no command is sent, so GetHardwareRelayState reflects the last requested state.
            RelayBitfield = relays;
            DigitalSlotValueChanged?.Invoke(this, new DigitalSlotValueChangedEventArgs(0, relays));
            if (LiveInterface.IsOnline)
            {
                try
                {
                    if (_tiUsbManager.ComInterface != null)
                    {
                        // No relay command is sent while the programmer is running; the requested
                        // state is kept but not sent.
                        if (!_tiUsbManager.ComInterface.IsProgrammerRunning)
                        {
                            var liveDevice = (LceDevice)LiveInterface;
                            if (liveDevice != null)
                            {
                                _tiUsbManager.EnqueueComCommand(new DevSetDryContactIoComCommand(liveDevice.Handle, 0, 0x01, 0, (uint)relays));
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    // Failures are logged and swallowed, so a caller setting relays never sees an
                    // exception from the hardware path.
                    _tiUsbManager.Log.Error("Error while setting physical relay status", x);
                }
            }
        }

        /// <summary>
        /// Sets up hardware relays based on settings in the config file
        /// </summary>
        internal void SetupRelayOutputStates()
        {
            // Figure out how many outputs there are and what the bit fields are supposed to be
            IBusInterface busInterface = null;
            if (Device != null)
            {
                busInterface = Device.FindSoleInterface(RelayBusInterface.Type);
            }

            // Relays are preset only when the relay bus interface is marked to initialize on load.
            if (busInterface != null && busInterface.GetAttributeValueOrDefault(RelayBusInterface.AttributeInitializeOnLoad))
            {
                uint relayMask = 0;
                uint relayState = 0;

                int index = 0;

                for (int i = 0; i < busInterface.Attributes.Count; i++)
                {
                    // Each matching relay-slot attribute takes the next bit in attribute order, so
                    // the order of the attributes decides which relay each one sets.
                    if (busInterface.Attributes[i] is Torverex.Devices.Configuration.Accessors.BoolAttributeAccessor systemDeviceAttribute && systemDeviceAttribute.Descriptor.Identifier.StartsWith("RelayValue", StringComparison.Ordinal))
                    {
                        relayMask |= (uint)(1 << index);
                        relayState |= (uint)((systemDeviceAttribute.Value ? 1 : 0) << index);
                        index++;
                    }
                }

                // set the relay state
                SetHardwareRelays(relayMask, relayState);
            }
        }
    }
}

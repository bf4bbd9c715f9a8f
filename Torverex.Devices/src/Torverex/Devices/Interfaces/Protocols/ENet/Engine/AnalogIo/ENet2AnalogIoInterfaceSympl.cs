/*
 * Keeps a cached copy of an ENet2 device's analog input values and derives a virtual digital slot
 * from them. A 500 ms timer polls the device with read requests while polling is switched on. Read
 * responses and pushed analog events overwrite the cache and raise analog change events. Per-input
 * threshold hysteresis turns the cache into a bit field that is reported as digital slot 1, and
 * digital events arriving for slot 1 are passed on only when they differ from that bit field. The
 * connection, runlevel and license handlers all go through one handler that switches polling on or
 * off.
 */
using System;
using System.Timers;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Configuration;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.AnalogIo;
using Torverex.Devices.Interfaces.AnalogIo.Topology;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Timer = System.Timers.Timer;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Engine.AnalogIo
{
    internal sealed class ENet2AnalogIoInterfaceSympl : ENetAnalogIoInterface
    {
        #region Fields

        private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();

        /// <summary>
        /// Gates outbound requests: PrepareSendMessage must return NoError before anything is sent,
        /// and FinalizeSendMessage is called only after such a successful prepare.
        /// </summary>
        private readonly ENet2FunctionalInterfaceAssistantSympl _assistant;
        /// <summary>
        /// Drives RefreshInputs every 500 ms while enabled; it is enabled and disabled only through
        /// HandleManagedENetDeviceIsConnectedChanged.
        /// </summary>
        private readonly Timer _updateTimer;

        // current input values
        private readonly int[] _currentValues;
        /// <summary>
        /// Runs parallel to _currentValues and flags which ports changed in the message being
        /// handled. Each response or analog event clears it before use, and it is passed along with
        /// the values in AnalogValuesChangedEventArgs.
        /// </summary>
        private readonly bool[] _isValueChanged;

        // virtual digital slot state
        private readonly Tuple<int, int>[] _digitalThresholds;
        /// <summary>
        /// Hysteresis state per input; entry i decides whether bit i is set in the virtual slot
        /// value.
        /// </summary>
        private readonly bool[] _isDigitalBitSet;
        /// <summary>
        /// The last bit field reported for slot 1, whether computed locally or taken from a device
        /// event; it is used to suppress repeated reports of the same value.
        /// </summary>
        private int _currentBitfield;

        #endregion

        #region Constructor

        public ENet2AnalogIoInterfaceSympl(ISystemDevice device, LiveENet2InterfaceSympl driver)
            : base(device, driver)
        {
            if (driver == null)
            {
                throw new ArgumentNullException("driver");
            }

            _assistant = new ENet2FunctionalInterfaceAssistantSympl(driver);

            // initialize input cache
            _currentValues = new int[InputCount];
            _isValueChanged = new bool[InputCount];

            // setup threshold states
            _digitalThresholds = new Tuple<int, int>[InputCount];
            _isDigitalBitSet = new bool[InputCount];

            var inputDescriptors = device.GetInterfaces(AnalogInputBusInterface.Type);
            // Thresholds are read by position, so the descriptor list must match the input count
            // one to one; on a mismatch the constructor throws.
            if (inputDescriptors.Count != InputCount)
            {
                throw new InvalidOperationException("Wrong number of input ports.");
            }

            for (var i = 0; i < InputCount; i++)
            {
                // Item1 holds the low (clear) threshold and Item2 holds the high (set) threshold
                // for input i.
                _digitalThresholds[i] = new Tuple<int, int>(inputDescriptors[i].GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeThresholdLow),
                                                            inputDescriptors[i].GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeThresholdHigh));
            }

            // register ENet2 messages
            driver.MessageReceived += HandleManagedENetDeviceMessageReceived;
            driver.IsConnectedChanged += HandleManagedENetDeviceIsConnectedChanged;

            _assistant.RunlevelChanged += HandleDeviceRunlevelChanged;

            // create analog value update timer
            _updateTimer = new Timer(500);
            // A System.Timers.Timer created this way starts disabled, so no polling happens until
            // the connection handler enables it.
            _updateTimer.Elapsed += HandleUpdateTimerElapsed;

            _protectionService.CurrentLicenseLevelChanged += HandleProtectionServiceCurrentLicenseLevelChanged;
        }

        #endregion

        #region Public methods

        public override void Dispose()
        {
            // Disposing the timer first ends the periodic RefreshInputs calls before the event
            // subscriptions are removed.
            _updateTimer.Dispose();

            _assistant.RunlevelChanged -= HandleDeviceRunlevelChanged;
            _protectionService.CurrentLicenseLevelChanged -= HandleProtectionServiceCurrentLicenseLevelChanged;

            var driver = LiveInterface as LiveENet2InterfaceSympl;
            if (driver != null)
            {
                driver.MessageReceived -= HandleManagedENetDeviceMessageReceived;
                driver.IsConnectedChanged -= HandleManagedENetDeviceIsConnectedChanged;
            }

            _assistant.Dispose();
        }

        #endregion

        #region AnalogIoInterface members

        public override void RefreshInputs()
        {
            // Nothing is sent when preparation returns anything other than NoError.
            if (_assistant.PrepareSendMessage(out var remoteDevice, false) == FunctionalInterfacePrepareSendMessageResult.NoError)
            {
                // just return all results, don't subscribe!
                var requestMessage = ENet2MessageCreator.CreateENetECubeAnalogIoRead(0);
                remoteDevice.SendIfConnected(requestMessage);

                _assistant.FinalizeSendMessage();
            }
        }


        public override int[] GetCurrentAnalogValues()
        {
            // Returns the cache array itself rather than a copy, so callers see later updates, and
            // any write they make changes the cache.
            return _currentValues;
        }

        public override void UpdateFromBusInterface(int index, BusInterface busInterface)
        {
            base.UpdateFromBusInterface(index, busInterface);

            // if we modify level thresholds, update in our state table
            if (index < InputCount)
            {
                _digitalThresholds[index] = new Tuple<int, int>(busInterface.GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeThresholdLow),
                                                                busInterface.GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeThresholdHigh));
            }

            // update the virtual digital bit field state
            UpdateDigitalSlot();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Applies hysteresis per input. A set bit clears only when the value is at or below the
        /// low threshold, and a clear bit sets only when the value is at or above the high
        /// threshold. Between the two thresholds the bit keeps its state. For example, with low 100
        /// and high 200, a value rising to 250 sets the bit, falling to 150 keeps it set, and
        /// falling to 90 clears it. Bit i of the result corresponds to input i.
        /// </summary>
        private void UpdateDigitalSlot()
        {
            var hasChanges = false;
            var bitField = 0;

            // update each bit in the bit field
            for (var i = 0; i < InputCount; i++)
            {
                // bit is set; must be cleared?
                if (_currentValues[i] <= _digitalThresholds[i].Item1 && _isDigitalBitSet[i])
                {
                    _isDigitalBitSet[i] = false;
                    hasChanges = true;
                }
                // bit is clear; must be set?
                else if (_currentValues[i] >= _digitalThresholds[i].Item2 && !_isDigitalBitSet[i])
                {
                    _isDigitalBitSet[i] = true;
                    hasChanges = true;
                }

                // update bitfield
                if (_isDigitalBitSet[i])
                {
                    bitField |= 1 << i;
                }
            }

            // Reports only when at least one bit flipped and the resulting field also differs from
            // the last reported one, for example when a device event already carried that value.
            if (hasChanges && _currentBitfield != bitField)
            {
                // fire new digital slot value event
                // slot 1 is the virtual slot
                OnDigitalSlotValueChanged(new DigitalSlotValueChangedEventArgs(1, bitField));
                _currentBitfield = bitField;
            }
        }

        #region Event handlers

        /// <summary>
        /// Shared entry point for connection, license and runlevel changes. A true value enables
        /// polling and requests values at once; false only stops the timer.
        /// </summary>
        private void HandleManagedENetDeviceIsConnectedChanged(object sender, ValueChangedEventArgs<bool> e)
        {
            // enable or disable the update timer
            _updateTimer.Enabled = e.NewValue;

            if (e.NewValue)
            {
                // get current values
                RefreshInputs();
            }
        }

        private void HandleProtectionServiceCurrentLicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> e)
        {
            // Maps the license change onto the on/off handler by comparing both levels with
            // Standard_L25. Dropping below that level stops polling, and any change ending at or
            // above it enables polling and triggers an immediate refresh.
            HandleManagedENetDeviceIsConnectedChanged(sender, new ValueChangedEventArgs<bool>(e.OldValue >= LicenseLevel.Standard_L25, e.NewValue >= LicenseLevel.Standard_L25));
        }

        private void HandleDeviceRunlevelChanged(object sender, ValueChangedEventArgs<ECubeRunlevel> e)
        {
            // Maps the runlevel change onto the on/off handler: entering or staying in Application
            // enables polling and refreshes, and any other new runlevel stops it.
            HandleManagedENetDeviceIsConnectedChanged(sender, new ValueChangedEventArgs<bool>(e.OldValue == ECubeRunlevel.Application, e.NewValue == ECubeRunlevel.Application));
        }

        private void HandleUpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            RefreshInputs();
        }

        private void HandleManagedENetDeviceMessageReceived(object sender, ENet2MessageReceivedEventArgs e)
        {
            switch (e.Message)
            {
                case ENetECubeAnalogIoResponse readResponse:
                {
                    var isChanged = false;
                    for (var i = 0; i < _isValueChanged.Length; i++)
                    {
                        _isValueChanged[i] = false;
                    }

                    for (var i = 0; i < readResponse.ValueCount; i++)
                    {
                        var item = readResponse.Values[i];
                        // Entries whose port number lies outside the cache are ignored. Unchanged
                        // values set no flag, so a response identical to the cache raises no
                        // event.
                        if (item.PortNumber < _currentValues.Length && _currentValues[(int) item.PortNumber] != (int) item.Value)
                        {
                            _currentValues[(int) item.PortNumber] = (int) item.Value;
                            _isValueChanged[(int) item.PortNumber] = true;
                            isChanged = true;
                        }
                    }

                    // fire the new data event
                    if (isChanged)
                    {
                        // Raised once per response, and the digital slot is re-evaluated only when
                        // a value actually changed.
                        OnAnalogValuesChanged(new AnalogValuesChangedEventArgs(_currentValues, _isValueChanged));

                        // update the virtual digital bit field state
                        UpdateDigitalSlot();
                    }

                    break;
                }

                case ENetECubeAnalogIoEvent analogIoEvent:
                {
                    uint lastTimestamp = 0;

                    for (var i = 0; i < _isValueChanged.Length; i++)
                    {
                        _isValueChanged[i] = false;
                    }

                    for (var i = 0; i < analogIoEvent.EventCount; i++)
                    {
                        var @event = analogIoEvent.Events[i];
                        if (lastTimestamp < @event.TimeStamp)
                        {
                            lastTimestamp = @event.TimeStamp;
                        }

                        // Every in-range entry marks its port changed, even when the value is
                        // equal. Flags are not reset between entries, so each event raised in this
                        // loop reports all ports touched so far in this message.
                        if (@event.Value.PortNumber < _currentValues.Length)
                        {
                            _currentValues[(int) @event.Value.PortNumber] = (int) @event.Value.Value;
                            _isValueChanged[(int) @event.Value.PortNumber] = true;
                        }

                        // fire the new data event
                        OnAnalogValuesChanged(new AnalogValuesChangedEventArgs(_currentValues, _isValueChanged));
                    }

                    break;
                }

                case ENetECubeDigitalIoEvent digitalIoEvent:
                {
                    uint lastTimestamp = 0;

                    for (var i = 0; i < digitalIoEvent.EventCount; i++)
                    {
                        var @event = digitalIoEvent.Events[i];
                        if (lastTimestamp < @event.TimeStamp)
                        {
                            lastTimestamp = @event.TimeStamp;
                        }

                        // detect changes from the loopback digital slot
                        if (@event.SlotNumber != 1 || _currentBitfield != @event.SlotData)
                        {
                            // Events for other slots always pass through. Slot 1 events pass only
                            // when their data differs from the last bit field, and that data then
                            // becomes the new reference, so a device echo of the virtual slot is
                            // not reported twice.
                            OnDigitalSlotValueChanged(new DigitalSlotValueChangedEventArgs((int) @event.SlotNumber, (int) @event.SlotData));
                            if (@event.SlotNumber == 1)
                            {
                                _currentBitfield = (int) @event.SlotData;
                            }
                        }
                    }

                    break;
                }
            }
        }

        #endregion

        #endregion
    }
}

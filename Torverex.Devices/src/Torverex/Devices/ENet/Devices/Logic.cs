/*
 * Adapts an ENet2 live interface into three functional interfaces of a logic device: digital
 * inputs, a DALI line and analog inputs. Each concrete class subscribes to live-interface events
 * in its constructor and removes those subscriptions in Dispose. The DALI and analog classes also
 * subscribe to a HardwareUpdateController and to the environment service's license level. Incoming
 * messages are filtered by their runtime type and turned into base-class events. Outgoing traffic
 * first claims the remote device with TryGetUpdateRemoteDevice; after a Successful result,
 * FinishTryGetUpdateRemoteDevice is called once the message has been sent. DALI traffic needs
 * runlevel Application and license DALI_17, while analog polling runs on a timer switched by
 * connection, license and runlevel events.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.AnalogIo.Topology;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Rdm;
using log4net;

namespace Torverex.Devices.ENet.Devices
{
    /// <summary>
    /// Joins RdmInterface to the ENet functional-interface contracts, passing all three constructor
    /// arguments to the base unchanged and adding no members.
    /// </summary>
    internal abstract class ENetRdmInterfaceBase : RdmInterface, IENetFunctionalInterface, IFunctionalInterface, IDisposable
    {
        protected ENetRdmInterfaceBase(ISystemDevice systemDevice, ILiveDevice liveInterface,
            SympholightRdmManager rdmManager) : base(systemDevice, liveInterface, rdmManager)
        {
        }
    }

    /// <summary>
    /// Base for ENet digital inputs; construction goes to DigitalInputsBase and Dispose is left to
    /// subclasses, which remove their live-interface subscriptions there.
    /// </summary>
    internal abstract class ENetDigitalInputsBase : DigitalInputsBase, IENetFunctionalInterface, IFunctionalInterface, IDisposable
    {
        protected ENetDigitalInputsBase(ISystemDevice systemDevice, ILiveDevice liveInterface) : base(systemDevice,
            liveInterface)
        {
        }

        public abstract void Dispose();
    }

    /// <summary>
    /// Base for ENet DALI lines; construction goes to DaliInterface and each subclass supplies
    /// Dispose.
    /// </summary>
    internal abstract class ENetDaliInterfaceBase : DaliInterface, IENetFunctionalInterface, IFunctionalInterface, IDisposable
    {
        protected ENetDaliInterfaceBase(ISystemDevice systemDevice, ILiveDevice liveInterface) : base(systemDevice,
            liveInterface)
        {
        }

        public abstract void Dispose();
    }

    /// <summary>
    /// Base for ENet analog inputs; construction goes to AnalogInputsBase and each subclass
    /// supplies Dispose.
    /// </summary>
    internal abstract class ENetAnalogInputsBase : AnalogInputsBase, IENetFunctionalInterface, IFunctionalInterface, IDisposable
    {
        protected ENetAnalogInputsBase(ISystemDevice systemDevice, ILiveDevice liveInterface) : base(systemDevice,
            liveInterface)
        {
        }

        public abstract void Dispose();
    }

    /// <summary>
    /// Turns ENet2 messages whose DdrID is 0x81 into digital-input change events, using DdrNo as
    /// the input number and BlockDataValue as the value.
    /// </summary>
    internal sealed class LogicDigitalInputs : ENetDigitalInputsBase
    {
        /// <summary>
        /// Created from the live interface and disposed with this instance; no other member of this
        /// class uses it.
        /// </summary>
        private readonly UpdateController _hardwareUpdateController;

        /// <summary>Initializes a new instance of the <see cref="LogicDigitalInputs" /> class.</summary>
        /// <param name="systemDevice">system device.</param>
        /// <param name="liveInterface">The live interface.</param>
        /// <exception cref="System.ArgumentNullException">liveInterface is null</exception>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1635:FileHeaderMustHaveSpecialComments",
            Justification = "Reviewed. Suppression is OK here.")]
        public LogicDigitalInputs(ISystemDevice systemDevice, ENet2LiveInterfaceBase liveInterface) : base(systemDevice,
            liveInterface)
        {
            // The base constructor has already received this argument, so this check guards only
            // the setup below.
            if (liveInterface == null)
            {
                throw new ArgumentNullException(nameof(liveInterface));
            }

            _hardwareUpdateController = new UpdateController(liveInterface);

            // Must be matched by the removal in Dispose, or the live interface keeps this instance
            // reachable and keeps calling the handler.
            liveInterface.ENet2MessageReceived += Li_ENet2MessageReceived;
        }

        /// <summary>Disposes this instance of the  <see cref="LogicDigitalInputs" /> class.</summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1635:FileHeaderMustHaveSpecialComments",
            Justification = "Reviewed. Suppression is OK here.")]
        public override void Dispose()
        {
            // The pattern fails when LiveInterface is null or of another type; in that case only
            // the controller is disposed.
            if (LiveInterface is ENet2LiveInterfaceBase liveInterfaceBase)
            {
                liveInterfaceBase.ENet2MessageReceived -= Li_ENet2MessageReceived;
            }

            ((IUpdateController)_hardwareUpdateController).Dispose();
        }

        private void Li_ENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs eventArgs)
        {
            // Any message that is not an INdpdbENet2Message, or has a DdrID other than 0x81, is
            // ignored.
            if (!(eventArgs.Message is INdpdbENet2Message message) || message.DdrID != 0x81)
            {
                return;
            }

            // For example, DdrNo 3 with BlockDataValue 5 raises a change for input 3 with value 5;
            // both values are cast to narrower types first.
            OnInputValuesChanged(new DigitalInputChangedEventArgs((ushort)message.DdrNo, (int)message.BlockDataValue));
        }
    }

    /// <summary>
    /// Bridges a DALI line: outgoing command frames become SetDaliPort ENet2 messages, and incoming
    /// IDaliEventMessage payloads become engine frames raised through OnFrameReceived. Both
    /// directions use the runlevel cached from the update controller.
    /// </summary>
    internal sealed class LogicDali : ENetDaliInterfaceBase
    {
        /// <summary>
        /// Receives send timeouts, sequence gaps and bus error reports.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(Constants.LogRepository.Default, Constants.LogNamespace.Dali);

        private static readonly ILog LogVerbose =
            LogManager.GetLogger(Constants.LogNamespace.Verbose, Constants.LogNamespace.Dali);

        /// <summary>
        /// Supplies runlevel events and the remote device used for sending, claimed with
        /// TryGetUpdateRemoteDevice and released with FinishTryGetUpdateRemoteDevice.
        /// </summary>
        private readonly HardwareUpdateController _hardwareUpdateController;

        private readonly IEnvironmentService _environmentService;

        /// <summary>
        /// 0 means there is no reference yet, so the next message is not checked for a gap; it is
        /// reset to 0 whenever a message arrives outside runlevel Application.
        /// </summary>
        private uint              _lastSequenceNo;
        /// <summary>
        /// Running count of detected sequence gaps, shown in the log and reset together with the
        /// sequence number.
        /// </summary>
        private long              _lastMessageError;
        /// <summary>
        /// Microsecond timestamp before which further gaps are only counted, not logged, so gap
        /// errors are logged at most once per minute.
        /// </summary>
        private long              _nextMessageError;
        private LicenseLevel      _licenseLevel;
        private ECubeRunlevel     _currentRunlevel;
        /// <summary>
        /// volatile so the value written by Li_IsConnectedChanged is seen by reads from other
        /// threads.
        /// </summary>
        private volatile bool     _isConnected;
        /// <summary>
        /// Result of the previous send attempt; a TimeOut is logged only when the previous result
        /// was something else.
        /// </summary>
        private TryGetUpdateRemoteDeviceResult _lastResult;

        /// <summary>Initializes a new instance of the <see cref="LogicDali" /> class.</summary>
        /// <param name="systemDevice">device.</param>
        /// <param name="liveInterface">The live interface.</param>
        /// <exception cref="System.ArgumentNullException">liveInterface is null</exception>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1635:FileHeaderMustHaveSpecialComments",
            Justification = "Reviewed. Suppression is OK here.")]
        public LogicDali(ISystemDevice systemDevice, ENet2LiveInterface liveInterface) : base(systemDevice, liveInterface)
        {
            _environmentService = IoC.Get<IEnvironmentService>();
            _lastResult = TryGetUpdateRemoteDeviceResult.Unknown;

            if (liveInterface == null)
            {
                throw new ArgumentNullException(nameof(liveInterface));
            }

            // Starts in Application, so frames can be sent before the controller reports any
            // runlevel.
            _currentRunlevel = ECubeRunlevel.Application;
            _lastSequenceNo = 0;

            _hardwareUpdateController = new HardwareUpdateController(liveInterface);
            liveInterface.MessageReceived += Li_MessageReceived;
            liveInterface.IsConnectedChanged += Li_IsConnectedChanged;
            _hardwareUpdateController.RunlevelChanged += Li_RunlevelChanged;
            // The connection state and license level are read once here; later changes arrive only
            // through the handlers.
            _isConnected = liveInterface.IsConnected;
            _licenseLevel = _environmentService.LicenseLevel;
            _environmentService.LicenseLevelChanged += _environmentService_LicenseLevelChanged;
        }

        /// <summary>Disposes this instance of the  <see cref="LogicDali" /> class.</summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1635:FileHeaderMustHaveSpecialComments",
            Justification = "Reviewed. Suppression is OK here.")]
        public override void Dispose()
        {
            // Every subscription made in the constructor is removed here.
            _hardwareUpdateController.RunlevelChanged -= Li_RunlevelChanged;
            _environmentService.LicenseLevelChanged -= _environmentService_LicenseLevelChanged;
            ((IUpdateController)_hardwareUpdateController).Dispose();
            if (LiveInterface is ENet2LiveInterface liveInterface)
            {
                liveInterface.MessageReceived -= Li_MessageReceived;
                liveInterface.IsConnectedChanged -= Li_IsConnectedChanged;
            }
        }

        /// <summary>Sends a dali command frame to the hardware.</summary>
        /// <param name="commandFrame">The command frame.</param>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1635:FileHeaderMustHaveSpecialComments",
            Justification = "Reviewed. Suppression is OK here.")]
        public override void SendDaliCommandFrame(IDaliCommandFrame commandFrame)
        {
            // Outside runlevel Application, frames are dropped silently and _lastResult is left
            // unchanged.
            if (_currentRunlevel != ECubeRunlevel.Application)
            {
                return;
            }

            var result = _hardwareUpdateController.TryGetUpdateRemoteDevice(out var remoteDevice, false);
            switch (result)
            {
                case TryGetUpdateRemoteDeviceResult.Successful:
                {
                    // Rounds bits up to whole bytes: 16 bits give 2, 17 bits give 3, 25 bits give
                    // 4.
                    var dataByteCount = (commandFrame.BitCount + 7) / 8;
                    if (dataByteCount > 0)
                    {
                        // Clamps to the bytes actually present so the copy below stays within the
                        // array.
                        if (commandFrame.Data.Length < dataByteCount)
                        {
                            dataByteCount = commandFrame.Data.Length;
                        }

                        // acquire the last 3 bytes of the frame
                        var data = new byte[3];
                        // Copies backward from the last data byte, so data[0] holds the last byte.
                        // A 2-byte frame {0xA1, 0xB2} gives {0xB2, 0xA1, 0x00}; for longer frames,
                        // only the last 3 bytes are taken.
                        var offset = dataByteCount - 1;
                        for (var ii = 0; ii < 3 && offset >= 0; ii++, offset--)
                        {
                            data[ii] = commandFrame.Data[offset];
                        }

                        // Builds the port frame from the line number, priority, bit count and
                        // send-twice flag, plus the three reversed bytes.
                        var message = ENet2MessageCreator.CreateSetDaliPortFrame(
                            commandFrame.LineNo,
                            commandFrame.CommandPriority,
                            100u,
                            commandFrame.BitCount,
                            commandFrame.SendTwice,
                            new[] {data[0], data[1], data[2]});

                        remoteDevice.SendMessage(message, null);
                    }

                    // Released even when BitCount is 0 and nothing was sent.
                    _hardwareUpdateController.FinishTryGetUpdateRemoteDevice();
                    break;
                }
                // Logs only at the start of a streak of timeouts; results other than Successful
                // and TimeOut take no action.
                case TryGetUpdateRemoteDeviceResult.TimeOut:
                {
                    if (result != _lastResult)
                    {
                        var deviceName = Device != null ? Device.Name : "<unknown>";
                        Log.Warn($"timeout waiting for unlocking device \"{deviceName}\"");
                    }

                    break;
                }
            }

            // Recorded for every result, including those without a case above.
            _lastResult = result;
        }

        private void Li_MessageReceived(object sender, ENet2MessageReceivedEventArgs eventArgs)
        {
            // Discarding messages here also clears gap tracking, so the first message after
            // returning to Application is not compared with a stale number.
            if (_currentRunlevel != ECubeRunlevel.Application)
            {
                _lastMessageError = 0;
                _lastSequenceNo = 0;
                return;
            }

            // Below DALI_17, messages are dropped but the sequence state is kept.
            if (_licenseLevel < LicenseLevel.DALI_17)
            {
                return;
            }

            if (!(eventArgs.Message is IDaliEventMessage evMessage))
            {
                return;
            }

            var data = new byte[3];
            var dataByteCount = (evMessage.FrameBitCount + 7) / 8;

            if (dataByteCount > 0)
            {
                // Frame bytes sit at payload indices 15 to 14 + byteCount. For a 2-byte frame,
                // offset is 17, so Payload[16] goes to data[0] and Payload[15] to data[1].
                var offset = 15 + dataByteCount;
                // For a short payload, the end is clamped. For example, 3 bytes with a payload
                // length of 16 give offset 16, which reads indices 15, 14 and 13.
                if (offset > evMessage.Payload.Length)
                {
                    offset = evMessage.Payload.Length;
                }

                // If the payload is shorter than the byte count, only as many bytes as exist are
                // read, stopping at index 0.
                if (offset < dataByteCount)
                {
                    dataByteCount = offset;
                }

                // ii < 3 limits the copy to three bytes, taking the highest-indexed ones.
                for (int ii = 0, jj = offset - 1; jj >= offset - dataByteCount && ii < 3; ii++, jj--)
                {
                    data[ii] = evMessage.Payload[jj];
                }
            }

            // Skipped when there is no reference (0), and at uint.MaxValue, where adding 1 would
            // wrap to 0. Previous 41 and current 43 count one error; previous 41 and current 42
            // count none.
            if (_lastSequenceNo != 0 && _lastSequenceNo != uint.MaxValue && _lastSequenceNo + 1 != evMessage.SequenceNumber)
            {
                _lastMessageError += 1;
                // Suppressed gaps still increase _lastMessageError, so the next logged line shows
                // the total.
                if (_nextMessageError < HighResolutionCounter.Microseconds)
                {
                    _nextMessageError = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 1); // wait one minute;
                    var deviceName = Device != null ? Device.Name : "<unknown>";

                    Log.Error(
                        $"Sequence number error in DALI event message from device \"{deviceName}\"! " +
                        $"Previous #{_lastSequenceNo} current #{evMessage.SequenceNumber }; error count: {_lastMessageError}");
                }
            }

            // Stored even after a gap, so the next message is compared with this one.
            _lastSequenceNo = evMessage.SequenceNumber;

            // Bus power and framing errors are logged for every such message without rate
            // limiting, and the frame is still forwarded below.
            if (evMessage.DaliError == DaliError.Stuck)
            {
                var deviceName = Device != null ? Device.Name : "<unknown>";
                Log.Error($"DALI message for channel {deviceName} indicates a bus power error!");
            }

            if (evMessage.DaliError == DaliError.Framing)
            {
                var deviceName = Device != null ? Device.Name : "<unknown>";
                Log.Error($"DALI message for channel {deviceName} indicates a framing error (connect with runlevel 4)!");
            }

            // The timestamp is the local receive time in microseconds, and the DaliError value
            // travels as its byte value.
            OnFrameReceived(new ValueEventArgs<IDaliCommandFrame>(DaliInterfaceCommandFrame.CreateToEngineFrame(
                evMessage.FrameData,
                data[0],
                data[1],
                data[2],
                evMessage.FrameBitCount,
                HighResolutionCounter.Microseconds,
                evMessage.DeviceNo,
                (byte)evMessage.DaliError)));
        }

        /// <summary>
        /// The level is re-read from the service rather than taken from e.
        /// </summary>
        private void _environmentService_LicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> e)
        {
            _licenseLevel = _environmentService.LicenseLevel;

            // Availability is announced only when license, connection and runlevel all allow it; a
            // drop to a lower level announces nothing.
            if (_licenseLevel >= LicenseLevel.DALI_17 && _isConnected && _currentRunlevel == ECubeRunlevel.Application)
            {
                OnInterfaceAvailable(this);
            }
        }

        /// <summary>
        /// Like the other two handlers, this updates its own cached value and then checks the same
        /// three conditions, so OnInterfaceAvailable fires on whichever change completes them. It
        /// fires again if a change is reported while the conditions are already met.
        /// </summary>
        private void Li_IsConnectedChanged(object sender, ValueChangedEventArgs<bool> eventArgs)
        {
            _isConnected = eventArgs.NewValue;
            if (_licenseLevel >= LicenseLevel.DALI_17 && _isConnected && _currentRunlevel == ECubeRunlevel.Application)
            {
                OnInterfaceAvailable(this);
            }
        }

        private void Li_RunlevelChanged(object sender, ValueChangedEventArgs<ECubeRunlevel> eventArgs)
        {
            _currentRunlevel = eventArgs.NewValue;
            if (_licenseLevel >= LicenseLevel.DALI_17 && _isConnected && _currentRunlevel == ECubeRunlevel.Application)
            {
                OnInterfaceAvailable(this);
            }
        }
    }

    /// <summary>
    /// Keeps the latest ADC value per input and polls the device every 500 ms while enabled. From
    /// those values it derives a bitmask of digital states using per-input low and high thresholds
    /// with hysteresis.
    /// </summary>
    internal sealed class LogicAnalogInputs : ENetAnalogInputsBase
    {
        private readonly HardwareUpdateController _hardwareUpdateController;

        private readonly System.Timers.Timer _timer;

        /// <summary>
        /// Indexed by AdcNo. GetCurrentAnalogValues returns this array itself, so callers see later
        /// updates.
        /// </summary>
        private readonly int[] _currentAnalogValues;

        /// <summary>
        /// Per-input change flags, cleared at the start of each measurement-result message.
        /// </summary>
        private readonly bool[] _changedInputs;

        /// <summary>
        /// Item1 is the low threshold and Item2 the high threshold, read from the
        /// AnalogInputBusInterface attributes.
        /// </summary>
        private readonly Tuple<int, int>[] _inputThresholds;

        /// <summary>
        /// Current hysteresis state of each input.
        /// </summary>
        private readonly bool[] _lastStates;

        /// <summary>
        /// Last bitmask reported for slot 1; both CalculateDigitalValue and event blocks for AdcNo
        /// 1 read and write it.
        /// </summary>
        private int _lastState;

        /// <summary>
        /// Field initializers run before the constructor body, so the service is resolved even if
        /// the constructor then throws.
        /// </summary>
        private readonly IEnvironmentService _environmentService = IoC.Get<IEnvironmentService>();

        /// <summary>Initializes a new instance of the <see cref="LogicAnalogInputs" /> class.</summary>
        /// <param name="systemDevice">device.</param>
        /// <param name="liveInterface">The live interface.</param>
        /// <exception cref="System.ArgumentNullException">liveInterface is null</exception>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1635:FileHeaderMustHaveSpecialComments",
            Justification = "Reviewed. Suppression is OK here.")]
        public LogicAnalogInputs(ISystemDevice systemDevice, ENet2LiveInterface liveInterface) : base(systemDevice,
            liveInterface)
        {
            if (liveInterface == null)
            {
                throw new ArgumentNullException(nameof(liveInterface));
            }

            _hardwareUpdateController = new HardwareUpdateController(liveInterface);

            // InputCount sizes all four per-input arrays, so every index below InputCount is valid
            // in each of them.
            _currentAnalogValues = new int[InputCount];
            _changedInputs = new bool[InputCount];
            _inputThresholds = new Tuple<int, int>[InputCount];
            _lastStates = new bool[InputCount];

            // Requires exactly one AnalogInputBusInterface per input; entry i of the list supplies
            // the thresholds of input i.
            var inputInterfaces = systemDevice.GetInterfaces(AnalogInputBusInterface.Type);
            if (inputInterfaces.Count != InputCount)
            {
                throw new InvalidOperationException("Number of modbus interfaces does not match number of logic inputs");
            }

            for (var i = 0; i < InputCount; i++)
            {
                _inputThresholds[i] = new Tuple<int, int>(
                    inputInterfaces[i].GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeThresholdLow),
                    inputInterfaces[i].GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeThresholdHigh));
            }

            liveInterface.MessageReceived += Li_ENet2MessageReceived;
            // The connection event feeds the bool overload directly; the runlevel and license
            // events arrive through overloads that first convert their values to a bool.
            liveInterface.IsConnectedChanged += Li_RunlevelChanged;
            _hardwareUpdateController.RunlevelChanged += Li_RunlevelChanged;
            // A new System.Timers.Timer is disabled, so polling starts only when one of these
            // events reports true.
            _timer = new System.Timers.Timer(500);
            _timer.Elapsed += Timer_Elapsed;
            _environmentService.LicenseLevelChanged += Li_RunlevelChanged;
        }

        /// <summary>Disposes this instance of the  <see cref="LogicAnalogInputs" /> class.</summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1635:FileHeaderMustHaveSpecialComments",
            Justification = "Reviewed. Suppression is OK here.")]
        public override void Dispose()
        {
            // Disposing the timer stops further Elapsed polling before the subscriptions are
            // removed.
            _timer.Dispose();
            _hardwareUpdateController.RunlevelChanged -= Li_RunlevelChanged;
            _environmentService.LicenseLevelChanged -= Li_RunlevelChanged;

            if (LiveInterface is ENet2LiveInterface liveInterface)
            {
                liveInterface.MessageReceived -= Li_ENet2MessageReceived;
                liveInterface.IsConnectedChanged -= Li_RunlevelChanged;
            }

            ((IUpdateController)_hardwareUpdateController).Dispose();
        }

        /// <summary>Triggers an update of the analog and digital inputs.</summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1635:FileHeaderMustHaveSpecialComments",
            Justification = "Reviewed. Suppression is OK here.")]
        public override void RefreshInputs()
        {
            // The read request is sent only on Successful; any other result skips this poll until
            // the next tick.
            var result =
                _hardwareUpdateController.TryGetUpdateRemoteDevice(out var remoteDevice, false);
            if (result == TryGetUpdateRemoteDeviceResult.Successful)
            {
                remoteDevice.SendMessage(ENet2MessageCreator.CreateReadAnalogIos(0), null);

                _hardwareUpdateController.FinishTryGetUpdateRemoteDevice();
            }
        }

        /// <summary>Gets the passed values of all channels.</summary>
        /// <returns>all analog channel values</returns>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1635:FileHeaderMustHaveSpecialComments",
            Justification = "Reviewed. Suppression is OK here.")]
        public override int[] GetCurrentAnalogValues()
        {
            // Returns the stored array, not a copy.
            return _currentAnalogValues;
        }

        /// <summary>Called, when a value has to be changed at runtime.</summary>
        /// <param name="inputNumber">The input number.</param>
        /// <param name="busInterface">The bus interface to use for this input.</param>
        [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1635:FileHeaderMustHaveSpecialComments",
            Justification = "Reviewed. Suppression is OK here.")]
        public override void SetInputInterface(int inputNumber, IBusInterface busInterface)
        {
            base.SetInputInterface(inputNumber, busInterface);

            // Input numbers at or above InputCount store no thresholds but still trigger a
            // recalculation.
            if (inputNumber < InputCount)
            {
                _inputThresholds[inputNumber] = new Tuple<int, int>(
                    busInterface.GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeThresholdLow),
                    busInterface.GetAttributeValueOrDefault(AnalogInputBusInterface.AttributeThresholdHigh));
            }

            CalculateDigitalValue();
        }

        /// <summary>
        /// An input turns off at or below its low threshold and on at or above its high threshold,
        /// keeping its state in between. With low 100 and high 200, a value of 210 sets the input,
        /// and 120 leaves it set until the value falls to 100 or below. Bit i of the mask is input
        /// i.
        /// </summary>
        private void CalculateDigitalValue()
        {
            var isChanged = false;
            var state = 0;
            for (var i = 0; i < InputCount; i++)
            {
                if (_currentAnalogValues[i] <= _inputThresholds[i].Item1 && _lastStates[i])
                {
                    _lastStates[i] = false;
                    isChanged = true;
                }
                else if (_currentAnalogValues[i] >= _inputThresholds[i].Item2 && !_lastStates[i])
                {
                    _lastStates[i] = true;
                    isChanged = true;
                }

                if (_lastStates[i])
                {
                    state |= 1 << i;
                }
            }

            // Raised for slot 1 only when a threshold was crossed and the mask differs from the
            // last reported one, including masks stored from event blocks.
            if (isChanged && _lastState != state)
            {
                OnDigitalDataChanged(new DigitalSlotValueChangedEventArgs(1, state));
                _lastState = state;
            }
        }

        private void Li_RunlevelChanged(object sender, ValueChangedEventArgs<bool> eventArgs)
        {
            // True starts the 500 ms timer and polls once immediately; false stops polling. The
            // most recent event from any of the three sources decides, so a license drop stops
            // polling even while connected.
            _timer.Enabled = eventArgs.NewValue;
            if (eventArgs.NewValue)
            {
                RefreshInputs();
            }
        }

        /// <summary>
        /// True when the new level is DALI_17 or higher.
        /// </summary>
        private void Li_RunlevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> eventArgs)
        {
            Li_RunlevelChanged(sender,
                new ValueChangedEventArgs<bool>(eventArgs.OldValue >= LicenseLevel.DALI_17,
                    eventArgs.NewValue >= LicenseLevel.DALI_17));
        }

        /// <summary>
        /// True only when the new runlevel is Application.
        /// </summary>
        private void Li_RunlevelChanged(object sender, ValueChangedEventArgs<ECubeRunlevel> eventArgs)
        {
            Li_RunlevelChanged(sender,
                new ValueChangedEventArgs<bool>(eventArgs.OldValue == ECubeRunlevel.Application,
                    eventArgs.NewValue == ECubeRunlevel.Application));
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so polls can run alongside
        /// message handling.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            RefreshInputs();
        }

        private void Li_ENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs eventArgs)
        {
            // For plain result blocks, only values that differ from the stored one are marked
            // changed. One event and a digital recalculation follow if any value changed.
            if (eventArgs.Message is IMeasurmentResultBlockEnet2Message message)
            {
                var changed = false;

                for (var i = 0; i < _changedInputs.Length; i++)
                {
                    _changedInputs[i] = false;
                }

                for (var i = 0; i < message.BlockCount; i++)
                {
                    var block = message.MeasurmentResultBlock[i];

                    // An AdcNo outside the array is skipped.
                    if (block.AdcNo < _currentAnalogValues.Length &&
                        _currentAnalogValues[(int)block.AdcNo] != (int)block.ResultValue)
                    {
                        _currentAnalogValues[(int)block.AdcNo] = (int)block.ResultValue;
                        _changedInputs[(int)block.AdcNo] = true;
                        changed = true;
                    }
                }

                if (changed)
                {
                    OnAnalogValuesChanged(new AnalogValuesChangedEventArgs(_currentAnalogValues, _changedInputs));
                    CalculateDigitalValue();
                }
            }
            else if (eventArgs.Message is IMeasurmentResultBlockExtendedEnet2Message messageExtended)
            {
                // For extended blocks, every in-range entry is stored and marked changed even when
                // equal, and no digital recalculation follows.
                for (var i = 0; i < _changedInputs.Length; i++)
                {
                    _changedInputs[i] = false;
                }

                for (var ii = 0; ii < messageExtended.BlockCount; ii++)
                {
                    var value = messageExtended.MeasurmentResultBlockExtended[ii];

                    if (value.ResultEntry.AdcNo < _currentAnalogValues.Length)
                    {
                        _currentAnalogValues[(int)value.ResultEntry.AdcNo] = (int)value.ResultEntry.ResultValue;
                        _changedInputs[(int)value.ResultEntry.AdcNo] = true;
                    }

                    // Raised once per block, even for out-of-range entries; flags are not cleared
                    // between blocks, so 3 blocks raise 3 events with growing flag sets.
                    OnAnalogValuesChanged(new AnalogValuesChangedEventArgs(_currentAnalogValues, _changedInputs));
                }
            }
            else if (eventArgs.Message is IMeasurmentEventBlockEnet2Message messageEvent)
            {
                // Event blocks already carry digital values per slot, so they bypass the
                // thresholds.
                for (var ii = 0; ii < messageEvent.BlockCount; ii++)
                {
                    var value = messageEvent.MeasurmentEventBlock[ii];

                    // For slot 1, repeats of the last known state are dropped; other slots always
                    // pass and leave the stored state unchanged.
                    if (value.AdcNo != 1 || _lastState != value.BlockDataValue)
                    {
                        OnDigitalDataChanged(new DigitalSlotValueChangedEventArgs((int) value.AdcNo,
                            (int) value.BlockDataValue));
                        if (value.AdcNo == 1)
                        {
                            // Storing the slot 1 value keeps CalculateDigitalValue from reporting
                            // the same mask again.
                            _lastState = (int) value.BlockDataValue;
                        }
                    }
                }
            }
        }
    }
}

/*
 * Scans a DALI line one short address at a time and keeps the line engine's device list in step
 * with what answers on the bus. Start reads the scan options and moves the finite state machine
 * out of Idle; the transition table from BuildTransitionsTable decides every later step. Each
 * transition action queues a command sequence and stores it on the target state's condition. The
 * matching state handler then reads that sequence's errors, collisions or result and returns the
 * next event. The private fields hold the scan cursor (protocol, short address, random address,
 * raw device type) that these handlers pass to one another. A full pass runs: signaling off, a
 * presence check and an unaddressed check per protocol, addresses 0 to 63, then signaling on and
 * back to Idle.
 */
namespace Torverex.Dali.Engine
{
    using System;
    using System.Linq;

    using log4net;

    using Torverex.Devices.Contracts.Internal.Dali.Engine;
    using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
    using Torverex.Dali.Engine.Commands.Osm;
    using Torverex.Dali.Engine.Commands.Std1;
    using Torverex.Dali.Engine.Commands.Std2;
    using Torverex.Dali.Engine.Commands.StdInput;
    using Torverex.Dali.Engine.Commands.OsmInput;
    using Torverex.Dali.FiniteStateMachine;

    /// <summary>
    /// The fields below carry the scan position and options from one state handler to the next, and
    /// Start resets them at the beginning of each scan.
    /// </summary>
    internal class DaliDeviceScanProcessor : DaliBaseProcessor
    {
        /// <summary>
        /// Events that the state handlers return, or that Start passes to ChangeState.
        /// BuildTransitionsTable casts each one to int and pairs it with a source state, so an
        /// event only has an effect where the table lists it for the active state.
        /// </summary>
        internal enum TransitionEvents
        {
            OnIdle,
            OnInitializingTimer,
            OnInitScanDevices,
            OnScanCurrentDevice,
            OnReadRandomAddress,
            OnReadDeviceType,
            OnSingleDeviceFound,
            OnNoDeviceFound,
            /// <summary>
            /// Returned when reading the random address shows a collision and deleting multiple
            /// used short addresses is switched on.
            /// </summary>
            OnDeleteCurrentShortAddress,
            /// <summary>
            /// Returned by WaitForDeleteShortAddress after the delete command's wait, to drop the
            /// device entry and move on to the next address.
            /// </summary>
            OnMultipleDevicesDeleted,
            OnDisableSignaling,
            OnEnableSignaling,
            OnIncShortAddress,
            OnResetDevice,
            OnCheckCurrentScanProtocol,
            /// <summary>
            /// Leads to the broadcast query for devices without a short address, which runs after
            /// the presence check of each protocol pass.
            /// </summary>
            OnCheckUnaddressedDevices,
            /// <summary>
            /// Used only for the two input protocols, after the unaddressed check, to look for
            /// inputs that still answer a broadcast query.
            /// </summary>
            OnCheckInvalidInputDevices,
            /// <summary>
            /// Takes the check states back to ReadyForScanDevice without queuing any command.
            /// </summary>
            OnDoNothing,
            /// <summary>
            /// Returned when the random address read collides and deletes are off, so a device
            /// flagged as a collision is added at the current short address.
            /// </summary>
            OnCollisionDeviceFound,
        }

        /// <summary>
        /// A single logger shared by all instances, named "DALI" in the repository returned by
        /// DaliLogRepositories.Ensure("Log"). Start and end of each pass are logged at Info level,
        /// and short-address collisions at Error level.
        /// </summary>
        private static readonly ILog _logbook = LogManager.GetLogger(DaliLogRepositories.Ensure("Log"), "DALI");

        /// <summary>
        /// Option key for the initializing time. Start reads it with Convert.ToInt64, so boxed int,
        /// long or numeric strings all work, and a missing key gives 10000.
        /// </summary>
        public static string ParamIdInitializingTimeInMs = "InitializingTimeInMs";

        /// <summary>
        /// Option key for a boxed bool. When it is true, a collision while reading the random
        /// address removes the device and re-sends the short address instead of adding a collision
        /// device.
        /// </summary>
        public static string ParamIdDoDeleteMultipleUsedShortAddresses = "DoDeleteMultipleUsedShortAddresses";

        /// <summary>
        /// Option key for a boxed bool. When it is true, each device whose add result is
        /// AddNewDevice gets a reset command followed by the 300 wait of WaitForResetDevice.
        /// </summary>
        public static string ParamIdResetAddedDevices = "ResetAddedDevices";

        /// <summary>
        /// Option key for a boxed bool. When it is true, only the addresses queued in
        /// LineEngine.Devices.FastScanDevicesDictionary are scanned, and the presence, unaddressed
        /// and invalid-input checks are skipped.
        /// </summary>
        public static string ParamIdDoFastScan = "DoFastScan";

        /// <summary>
        /// Option key for a string that picks the protocols to scan. A missing key counts as All,
        /// and so does any value that matches none of the four names below.
        /// </summary>
        public static string ParamIdProtocolType = "ProtocolType";
        /// <summary>
        /// "All" scans ballasts first and then the input protocol that fits
        /// LineEngine.LineInputType; this value sets _scanAll.
        /// </summary>
        public static string ParamValueProtocolTypeAll = "All";
        public static string ParamValueProtocolTypeStandard = "Standard";
        public static string ParamValueProtocolTypeSyrovioInput = "SyrovioInput";
        public static string ParamValueProtocolTypeDaliInput = "DaliInput";
        /// <summary>
        /// "CurrentInput" scans only the input protocol that fits the line's input type at the
        /// moment Start runs.
        /// </summary>
        public static string ParamValueProtocolTypeCurrentInput = "CurrentInput";

        /// <summary>
        /// Chooses the command family each transition sends and the device class AddRealDevice
        /// creates. It can change during a scan: the switch from ballasts to inputs when _scanAll
        /// is set, and each entry taken in fast scan.
        /// </summary>
        private DaliProtocolType _currentProtocolType;

        /// <summary>
        /// True only for "All" or an unrecognized protocol string. It lets ReadyForScanDevice go on
        /// to the input protocol after ballast address 63.
        /// </summary>
        private bool _scanAll;

        /// <summary>
        /// The scan cursor. Addresses 0 to 63 are queried one by one, and a value of 64 or more
        /// means the current protocol's pass is done. OnStateWaitForCheckCurrentScanProtocol jumps
        /// straight to 64 when nothing of that protocol answers.
        /// </summary>
        private byte _currentShortAddress;

        /// <summary>
        /// Random address read from the device at the cursor. It is stored together with the short
        /// address when a device is added; for a collision device it still holds the last value
        /// read.
        /// </summary>
        private uint _currentRandomAddress;

        private long _initializingTimeInMs;

        /// <summary>
        /// Raw device type byte. It is -1 after Start or
        /// SetAddressesAndPrepreDeviceScanConfirmedState, and only a clean Syrovio plug-and-play
        /// query overwrites it.
        /// </summary>
        private int _currentDeviceType;

        private bool _doResetAddedDevices;

        private bool _doFastScan;

        /// <summary>
        /// Set at the start of each protocol pass and cleared by
        /// OnTransitionCheckCurrentScanProtocol, so the presence and unaddressed checks run once
        /// per protocol before address 0.
        /// </summary>
        private bool _doCheckProtocolType;

        private bool _doDeleteMultipleUsedShortAddresses;

        /// <summary>
        /// Result of the last LineEngine.Devices.Add call. OnStateDeviceAdded reads it to decide
        /// whether the device just added gets a reset.
        /// </summary>
        private DaliRealDevices.AddResult _lastAddResult;

        /// <summary>
        /// Collects the result of the unaddressed check across all protocol passes; it is only set
        /// to true during a scan. OnStateWaitForEnableSignaling copies it to the line engine at the
        /// end.
        /// </summary>
        private bool _unaddressedDevicesPresent;

        /// <summary>
        /// Internal flag other engine code can read. It becomes true once any short address is
        /// deleted after a collision, and the DisableSignaling transition clears it at the start of
        /// each scan.
        /// </summary>
        internal bool ShortAddressesDeleted;

        /// <summary>
        /// Gives the fields the same defaults that Start applies, so a processor that has never
        /// been started reports standard protocol and no deletes.
        /// </summary>
        public DaliDeviceScanProcessor(DaliLineEngine lineEngine)
            : base("DeviceScanProcessor", lineEngine)
        {
            _currentProtocolType = DaliProtocolType.DaliStandard;
            _scanAll = false;
            _currentRandomAddress = 0;
            _currentShortAddress = 0;
            _currentDeviceType = -1;

            _doResetAddedDevices = false;
            _doFastScan = false;
            _doDeleteMultipleUsedShortAddresses = false;
            _doCheckProtocolType = false;
            _unaddressedDevicesPresent = false;

            _lastAddResult = DaliRealDevices.AddResult.InvalidDevice;

            ShortAddressesDeleted = false;
        }

        /// <summary>
        /// Starts a scan. Resetting every field first means nothing from an earlier scan carries
        /// over: cursor, flags and the last add result. Options are read next, the input-device
        /// flags are cleared, and the machine is sent from Idle into the initializing step and run.
        /// </summary>
        public override void Start(ProcessorStartParams startParams)
        {
            _currentProtocolType = DaliProtocolType.DaliStandard;
            _scanAll = false;
            _currentRandomAddress = 0;
            _currentShortAddress = 0;
            _currentDeviceType = -1;

            _doResetAddedDevices = false;
            _doFastScan = false;
            _doDeleteMultipleUsedShortAddresses = false;
            _doCheckProtocolType = false;
            _unaddressedDevicesPresent = false;

            _lastAddResult = DaliRealDevices.AddResult.InvalidDevice;

            ShortAddressesDeleted = false;

            // With null startParams, the defaults set above stay in place: standard ballasts only,
            // no fast scan, no deletes and no resets.
            if (startParams != null)
            {
                // Each value must be a boxed bool, or the unboxing cast throws
                // InvalidCastException; a missing key gives false.
                _doDeleteMultipleUsedShortAddresses = (bool)(startParams.ContainsKey(ParamIdDoDeleteMultipleUsedShortAddresses) ? startParams[ParamIdDoDeleteMultipleUsedShortAddresses] : false);
                _doResetAddedDevices = (bool)(startParams.ContainsKey(ParamIdResetAddedDevices) ? startParams[ParamIdResetAddedDevices] : false);
                _doFastScan = (bool)(startParams.ContainsKey(ParamIdDoFastScan) ? startParams[ParamIdDoFastScan] : false);
                _initializingTimeInMs = System.Convert.ToInt64(startParams.ContainsKey(ParamIdInitializingTimeInMs) ? startParams[ParamIdInitializingTimeInMs] : 10000);

                // Example: "SyrovioInput" sets _scanAll to false and the protocol to SyrovioInput.
                // The scan then covers only Syrovio inputs 0 to 63 and ends at 64 without moving
                // on to another protocol.
                string protocolTypeString = (string)(startParams.ContainsKey(ParamIdProtocolType) ? startParams[ParamIdProtocolType] : ParamValueProtocolTypeAll);
                if (protocolTypeString == ParamValueProtocolTypeStandard)
                {
                    _scanAll = false;
                    _currentProtocolType = DaliProtocolType.DaliStandard;
                }
                else if (protocolTypeString == ParamValueProtocolTypeSyrovioInput)
                {
                    _scanAll = false;
                    _currentProtocolType = DaliProtocolType.SyrovioInput;
                }
                else if (protocolTypeString == ParamValueProtocolTypeDaliInput)
                {
                    _scanAll = false;
                    _currentProtocolType = DaliProtocolType.DaliInput;
                }
                else if (protocolTypeString == ParamValueProtocolTypeCurrentInput)
                {
                    _scanAll = false;
                    // The protocol follows the line's input type. Any line input type other than
                    // Syrovio or Dali falls back to the enum's default value.
                    switch (LineEngine.LineInputType)
                    {
                        case DaliLineInputType.Syrovio:
                            _currentProtocolType = DaliProtocolType.SyrovioInput;
                            break;
                        case DaliLineInputType.Dali:
                            _currentProtocolType = DaliProtocolType.DaliInput;
                            break;
                        default:
                            _currentProtocolType = default(DaliProtocolType);
                            break;
                    }
                }
                else
                {
                    // Reached for "All" and for any string that matches none of the names above.
                    // Ballasts are scanned first, and ReadyForScanDevice later moves on to the
                    // input protocol.
                    _scanAll = true;
                    _currentProtocolType = DaliProtocolType.DaliStandard;
                }
            }

            // Both results start as false, so only this scan's checks can set them;
            // OnStateWaitForCheckInvalidInputDevices sets the input flag and
            // OnStateWaitForEnableSignaling publishes the unaddressed one.
            LineEngine.HasInvalidInputDevices = false;
            _unaddressedDevicesPresent = false;

            // OnInitializingTimer is the only event the table accepts from Idle, so this is how
            // every scan begins.
            ChangeState(this, new TransitionEventArgs((int)TransitionEvents.OnInitializingTimer));

            ExecuteStates();
        }

        /// <summary>
        /// Builds 14 states and their wait conditions, then fills Transitions with source, event,
        /// action and target rows, and returns Idle as the start state. A transition action runs
        /// before the machine enters the target state. This is why actions store their command
        /// sequence on the target state's condition: the target's handler reads it back through
        /// ActiveState or eventargs.State.
        /// </summary>
        protected override State BuildTransitionsTable()
        {
            State idleState = new State("Idle", OnStateIdle);
            State initializingTimerState = new State("InitializingTimer", OnStateInitializingTimer);
            State readyForScanDeviceState = new State("ReadyForScanDevice", OnStateReadyForScanDevice);
            State waitForScannedDeviceState = new State("WaitForScannedDevice", OnStateWaitForScannedDevice);
            State readRandomAddressState = new State("WaitForReadRandomAddress", OnStateWaitForReadRandomAddress);
            State waitForDeleteShortAddressState = new State("WaitForDeleteShortAddress", OnStateWaitForDeleteShortAddress);
            State waitForReadDeviceTypeState = new State("WaitForReadDeviceType", OnStateWaitForReadDeviceType);
            State waitForDisableSignalingState = new State("WaitForDisableSignaling", OnStateWaitForDisableSignaling);
            State waitForEnableSignalingState = new State("WaitForEnableSignaling", OnStateWaitForEnableSignaling);
            State deviceAddedState = new State("DeviceAdded", OnStateDeviceAdded);
            State waitForResetDeviceState = new State("WaitForResetDevice", OnStateWaitForResetDevice);
            State waitForCheckCurrentScanProtocolState = new State("WaitForCheckCurrentScanProtocol", OnStateWaitForCheckCurrentScanProtocol);
            State waitForCheckUnaddressedDevicesState = new State("WaitForCheckUnaddressedDevices", OnStateWaitForCheckUnaddressedDevices);
            State waitForCheckInvalidInputDevicesState = new State("WaitForCheckInvalidInputDevices", OnStateWaitForCheckInvalidInputDevices);


            // Init Sub-States

            // OnStateInitializingTimer
            _initializingTimeInMs = 10000;
            // Every wait state except WaitForResetDevice gets a
            // WaitForSequenceEvaluatedStateCondition bound to this processor. The condition's
            // Sequence is filled in by the entering transition, and the third argument differs per
            // state (10000 here, then 50, 150, 200 or 100). WaitForResetDevice uses a plain
            // StateCondition of 300 and never carries a sequence.
            initializingTimerState.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(initializingTimerState, this, _initializingTimeInMs);

            // OnStateWaitForScannedDevice
            waitForScannedDeviceState.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(waitForScannedDeviceState, this, 50);

            // OnStateWaitForReadRandomAddress
            readRandomAddressState.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(readRandomAddressState, this, 150);

            // OnStateWaitForDeleteShortAddress
            waitForDeleteShortAddressState.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(waitForDeleteShortAddressState, this, 50);

            // OnStateWaitForReadDeviceType
            waitForReadDeviceTypeState.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(waitForReadDeviceTypeState, this, 50);

            // OnStateWaitForDisableSignaling
            waitForDisableSignalingState.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(waitForDisableSignalingState, this, 200);

            // OnStateWaitForEnableSignaling
            waitForEnableSignalingState.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(waitForEnableSignalingState, this, 50);

            // OnStateWaitForCheckCurrentScanProtocol
            waitForCheckCurrentScanProtocolState.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(waitForCheckCurrentScanProtocolState, this, 50);

            // OnStateWaitForCheckUnaddressedDevices
            waitForCheckUnaddressedDevicesState.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(waitForCheckUnaddressedDevicesState, this, 200);

            // OnStateWaitForResetDevice
            waitForResetDeviceState.ActionStateCondition = new StateCondition(waitForResetDeviceState, 300);

            // OnStateWaitForCheckInvalidInputDevices
            waitForCheckInvalidInputDevicesState.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(waitForCheckInvalidInputDevicesState, this, 100);


            // Idle is both the start state and the state the machine returns to after signaling is
            // enabled again.
            IdleState = idleState;

            TransitionAction transIdle = new TransitionAction(OnTransitionIdle);
            TransitionAction transInitializingTimer = new TransitionAction(OnTransitionInitializingTimer);
            TransitionAction transInitScanDevices = new TransitionAction(OnTransitionInitScanDevices);
            TransitionAction transScanCurrentDevice = new TransitionAction(OnTransitionScanCurrentDevice);
            TransitionAction transSingleDeviceFound = new TransitionAction(OnTransitionSingleDeviceFound);
            TransitionAction transReadRandomAddress = new TransitionAction(OnTransitionReadRandomAddress);
            TransitionAction transNoDeviceFound = new TransitionAction(OnTransitionNoDeviceFound);
            TransitionAction transDeleteCurrentShortAddress = new TransitionAction(OnTransitionDeleteCurrentShortAddress);
            TransitionAction transMultipleDevicesDeleted = new TransitionAction(OnTransitionMultipleDevicesDeleted);
            TransitionAction transReadDeviceType = new TransitionAction(OnTransitionReadDeviceType);
            TransitionAction transDisableSignaling = new TransitionAction(OnTransitionDisableSignaling);
            TransitionAction transEnableSignaling = new TransitionAction(OnTransitionEnableSignaling);
            TransitionAction transIncShortAddress = new TransitionAction(OnTransitionIncShortAddress);
            TransitionAction transResetDevice = new TransitionAction(OnTransitionResetDevice);
            TransitionAction transCheckCurrentScanProtocol = new TransitionAction(OnTransitionCheckCurrentScanProtocol);
            TransitionAction transCheckUnaddressedDevices = new TransitionAction(OnTransitionCheckUnaddressedDevices);
            TransitionAction transCheckInvalidInputDevices = new TransitionAction(OnTransitionCheckInvalidInputDevices);
            TransitionAction transDoNothing = new TransitionAction(OnTransitionDoNothing);
            TransitionAction transCollisionDeviceFound = new TransitionAction(OnTransitionCollisionDeviceFound);
            
            // Fill tanlation table
            // |Initial State           | Event                          | Action                    | Finale State                 |
            // --------------------------------------------------------------------------------------------------------------------------
            Transitions.Clear();

            // Start path: Idle to InitializingTimer, then DisableSignaling, then
            // ReadyForScanDevice through OnInitScanDevices.
            Transitions.Add(new Transition(idleState, new TransitionEventArgs((int)TransitionEvents.OnInitializingTimer), transInitializingTimer, initializingTimerState));
            
            Transitions.Add(new Transition(initializingTimerState, new TransitionEventArgs((int)TransitionEvents.OnDisableSignaling), transDisableSignaling, waitForDisableSignalingState)); 
            
            // ReadyForScanDevice is the hub. It either queries the address at the cursor, starts
            // the per-protocol checks, or ends the scan by enabling signaling.
            Transitions.Add(new Transition(readyForScanDeviceState, new TransitionEventArgs((int)TransitionEvents.OnScanCurrentDevice), transScanCurrentDevice, waitForScannedDeviceState));
            Transitions.Add(new Transition(readyForScanDeviceState, new TransitionEventArgs((int)TransitionEvents.OnEnableSignaling), transEnableSignaling, waitForEnableSignalingState));     
            Transitions.Add(new Transition(readyForScanDeviceState, new TransitionEventArgs((int)TransitionEvents.OnCheckCurrentScanProtocol), transCheckCurrentScanProtocol, waitForCheckCurrentScanProtocolState));
            Transitions.Add(new Transition(readyForScanDeviceState, new TransitionEventArgs((int)TransitionEvents.OnDisableSignaling), transDisableSignaling, waitForCheckCurrentScanProtocolState));

            // Check chain for each protocol pass: presence, then unaddressed devices, then (inputs
            // only) invalid inputs, then back to ReadyForScanDevice.
            Transitions.Add(new Transition(waitForCheckCurrentScanProtocolState, new TransitionEventArgs((int)TransitionEvents.OnCheckUnaddressedDevices), transCheckUnaddressedDevices, waitForCheckUnaddressedDevicesState));
            
            Transitions.Add(new Transition(waitForCheckUnaddressedDevicesState, new TransitionEventArgs((int)TransitionEvents.OnDoNothing), transDoNothing, readyForScanDeviceState));   
            Transitions.Add(new Transition(waitForCheckUnaddressedDevicesState, new TransitionEventArgs((int)TransitionEvents.OnCheckInvalidInputDevices), transCheckInvalidInputDevices, waitForCheckInvalidInputDevicesState));
            
            Transitions.Add(new Transition(waitForCheckInvalidInputDevicesState, new TransitionEventArgs((int)TransitionEvents.OnDoNothing), transDoNothing, readyForScanDeviceState));   
            
            // A presence answer leads to reading the random address; no answer removes the device
            // entry and moves the cursor on.
            Transitions.Add(new Transition(waitForScannedDeviceState, new TransitionEventArgs((int)TransitionEvents.OnReadRandomAddress), transReadRandomAddress, readRandomAddressState));  
            Transitions.Add(new Transition(waitForScannedDeviceState, new TransitionEventArgs((int)TransitionEvents.OnNoDeviceFound), transNoDeviceFound, readyForScanDeviceState));  
            
            Transitions.Add(new Transition(waitForDeleteShortAddressState, new TransitionEventArgs((int)TransitionEvents.OnMultipleDevicesDeleted), transMultipleDevicesDeleted, readyForScanDeviceState)); 
            
            // The random address read has four outcomes: go on to the device type, add a collision
            // device, treat the address as empty, or delete the short address after a collision.
            Transitions.Add(new Transition(readRandomAddressState, new TransitionEventArgs((int)TransitionEvents.OnReadDeviceType), transReadDeviceType, waitForReadDeviceTypeState));
            Transitions.Add(new Transition(readRandomAddressState, new TransitionEventArgs((int)TransitionEvents.OnCollisionDeviceFound), transCollisionDeviceFound, deviceAddedState)); 
            Transitions.Add(new Transition(readRandomAddressState, new TransitionEventArgs((int)TransitionEvents.OnNoDeviceFound), transNoDeviceFound, readyForScanDeviceState));
            Transitions.Add(new Transition(readRandomAddressState, new TransitionEventArgs((int)TransitionEvents.OnDeleteCurrentShortAddress), transDeleteCurrentShortAddress, waitForDeleteShortAddressState));  
            
            // A device type that is accepted adds the device; a failed Syrovio type query counts
            // as no device at this address.
            Transitions.Add(new Transition(waitForReadDeviceTypeState, new TransitionEventArgs((int)TransitionEvents.OnSingleDeviceFound), transSingleDeviceFound, deviceAddedState));
            Transitions.Add(new Transition(waitForReadDeviceTypeState, new TransitionEventArgs((int)TransitionEvents.OnNoDeviceFound), transNoDeviceFound, readyForScanDeviceState));
            
            Transitions.Add(new Transition(waitForDisableSignalingState, new TransitionEventArgs((int)TransitionEvents.OnInitScanDevices), transInitScanDevices, readyForScanDeviceState));
            
            Transitions.Add(new Transition(waitForEnableSignalingState, new TransitionEventArgs((int)TransitionEvents.OnIdle), transIdle, idleState)); 
            
            // After an add, the device is either reset first or the cursor moves straight on; both
            // paths increment the short address.
            Transitions.Add(new Transition(deviceAddedState, new TransitionEventArgs((int)TransitionEvents.OnResetDevice), transResetDevice, waitForResetDeviceState)); 
            Transitions.Add(new Transition(deviceAddedState, new TransitionEventArgs((int)TransitionEvents.OnIncShortAddress), transIncShortAddress, readyForScanDeviceState)); 
            
            Transitions.Add(new Transition(waitForResetDeviceState, new TransitionEventArgs((int)TransitionEvents.OnIncShortAddress), transIncShortAddress, readyForScanDeviceState));  
            
            // The table is built with Idle as the start state, and Start moves the machine out of
            // it.
            return idleState;
        }

        /// <summary>
        /// No command is queued on the way into InitializingTimer.
        /// </summary>
        private void OnTransitionInitializingTimer(object sender, Transition transition, TransitionEventArgs eventargs)
        {
        }

        /// <summary>
        /// Queues a broadcast query for the current input protocol, but only when it matches the
        /// line's input type. In any other case, no new sequence is queued and the condition's
        /// Sequence is left as it was. Like every transition here that queues a sequence, it throws
        /// if the target state's condition is not a WaitForSequenceEvaluatedStateCondition.
        /// </summary>
        private void OnTransitionCheckInvalidInputDevices(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = transition.FinalState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition == null)
            {
                throw new System.NullReferenceException("stateCondition");
            }

            switch (_currentProtocolType)
            {
                case DaliProtocolType.SyrovioInput:
                    if (LineEngine.LineInputType == DaliLineInputType.Syrovio)
                    {
                        // Check 'Invalid' Inputs
                        stateCondition.Sequence = new DaliCommandSequence(null, LineEngine.NextSequenceTransactionId, null);
                        // A broadcast read of the random address; any answer or collision shows
                        // that at least one Syrovio input still responds.
                        stateCondition.Sequence.Add(new InpQueryRandomAddressL(DaliAddressType.Broadcast));
                        AddCommandSequence(stateCondition.Sequence);
                    }
                    break;
                case DaliProtocolType.DaliInput:
                    if (LineEngine.LineInputType == DaliLineInputType.Dali)
                    {
                        // Check 'Invalid' Inputs
                        stateCondition.Sequence = new DaliCommandSequence(null, LineEngine.NextSequenceTransactionId, null);
						// The DTR0 query for DALI inputs is queued with its resend countdown set
						// to 0 before it is added to the sequence.
						var queryStatusSeq = new OsmQueryContentDtr0(DaliAddressType.Broadcast);
						queryStatusSeq.ResendCommandCountDown = 0;
						stateCondition.Sequence.Add(queryStatusSeq);
                        AddCommandSequence(stateCondition.Sequence);
                    }
                    break;
            }
        }

        /// <summary>
        /// Any clean answer to the broadcast, or a collision, sets
        /// LineEngine.HasInvalidInputDevices; an error without a collision leaves it unchanged.
        /// Whatever happens, the machine returns to ReadyForScanDevice.
        /// </summary>
        private TransitionEventArgs OnStateWaitForCheckInvalidInputDevices(object sender, StateEventArgs eventargs)
        {
            DaliCommandSequence queryRunningSeq = null;

            WaitForSequenceEvaluatedStateCondition stateCondition = ActiveState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition != null)
            {
                queryRunningSeq = stateCondition.Sequence;
            }

            if (queryRunningSeq != null)
            {
                if (!queryRunningSeq.HasErrors || queryRunningSeq.HasCollisions)
                {
                    // Invalid Inputs need to be updated
                    LineEngine.HasInvalidInputDevices = true;
                }
            }

            return new TransitionEventArgs((int)TransitionEvents.OnDoNothing);
        }

        /// <summary>
        /// Queues the protocol's broadcast query for devices that have no short address. The
        /// waiting state reads its result byte and collision flag.
        /// </summary>
        private void OnTransitionCheckUnaddressedDevices(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = transition.FinalState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition == null)
            {
                throw new System.NullReferenceException("stateCondition");
            }

            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    // Check Unaddressed Ballasts
                    stateCondition.Sequence = new DaliStd1QueryMissingShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliProtocolType.SyrovioInput:
                    // Check Unaddressed Inputs
                    stateCondition.Sequence = new DaliOsmQueryMissingShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliProtocolType.DaliInput:
                    // Check Unaddressed Inputs
                    stateCondition.Sequence = new DaliInpQueryMissingShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Marks unaddressed devices present when the query gave a nonzero result with no errors,
        /// or when it collided. Example: a clean result of 3 sets the flag, while an error with no
        /// collision leaves it as it was. Input protocols then go on to the invalid-input check.
        /// </summary>
        private TransitionEventArgs OnStateWaitForCheckUnaddressedDevices(object sender, StateEventArgs eventargs)
        {
            DaliCommandSequence queryRunningSeq = null;

            WaitForSequenceEvaluatedStateCondition stateCondition = ActiveState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition != null)
            {
                queryRunningSeq = stateCondition.Sequence;
            }

            if (queryRunningSeq != null)
            {
                if (((queryRunningSeq.HasErrors == false) && (queryRunningSeq.QueryResultByte > 0)) || queryRunningSeq.HasCollisions)
                {
                    _unaddressedDevicesPresent = true;
                }
            }

            if ((_currentProtocolType == DaliProtocolType.SyrovioInput) || (_currentProtocolType == DaliProtocolType.DaliInput))
            {
                return new TransitionEventArgs((int)TransitionEvents.OnCheckInvalidInputDevices);
            }
            else
            {
                return new TransitionEventArgs((int)TransitionEvents.OnDoNothing);
            }
        }

        /// <summary>
        /// Maps the protocol to a device type and adds a device at the cursor with the collision
        /// flag set. Any other protocol leaves the type as Unknown.
        /// </summary>
        private void OnTransitionCollisionDeviceFound(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            DaliDeviceType deviceType = DaliDeviceType.Unknown;

            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    deviceType = DaliDeviceType.DaliBallast;
                    break;
                case DaliProtocolType.SyrovioInput:
                    deviceType = DaliDeviceType.SyrovioInput;
                    break;
                case DaliProtocolType.DaliInput:
                    deviceType = DaliDeviceType.DaliInput;
                    break;
            }

            // Add the Collition Device !
            AddRealDevice(DaliDeviceState.Online, deviceType, true);
        }

        /// <summary>
        /// Builds the device class for the current protocol from the cursor's short and random
        /// addresses and the line id, adds it, and keeps the add result for OnStateDeviceAdded. For
        /// any other protocol nothing is added and _lastAddResult keeps its earlier value.
        /// </summary>
        private void AddRealDevice(DaliDeviceState daliDeviceState, DaliDeviceType deviceType, bool isCollisionDetected)
        {
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    _lastAddResult = LineEngine.Devices.Add(new DaliRealBallast(_currentShortAddress, _currentRandomAddress, LineEngine.Id, daliDeviceState, isCollisionDetected, false, deviceType));
                    break;
                case DaliProtocolType.SyrovioInput:
                    _lastAddResult = LineEngine.Devices.Add(new DaliRealOsmInput(_currentShortAddress, _currentRandomAddress, LineEngine.Id, daliDeviceState, isCollisionDetected, false, deviceType));
                    break;
                case DaliProtocolType.DaliInput:
                    // DALI inputs are created with an empty byte array as their last constructor
                    // argument.
                    _lastAddResult = LineEngine.Devices.Add(new DaliRealStdInput(_currentShortAddress, _currentRandomAddress, LineEngine.Id, daliDeviceState, isCollisionDetected, false, deviceType, new byte[0]));
                    break;
            }
        }
        /// <summary>
        /// Shared by the rows that return from the check states, where nothing needs to be sent.
        /// </summary>
        private static void OnTransitionDoNothing(object sender, Transition transition, TransitionEventArgs eventargs)
        {
        }

        /// <summary>
        /// Clears _doCheckProtocolType first, so the next ReadyForScanDevice goes on to per-address
        /// scanning. It then queues a broadcast presence query in the current protocol's command
        /// set.
        /// </summary>
        private void OnTransitionCheckCurrentScanProtocol(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            _doCheckProtocolType = false;

            WaitForSequenceEvaluatedStateCondition stateCondition = transition.FinalState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition == null)
            {
                throw new System.NullReferenceException("stateCondition");
            }

            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    // Check Ballasts On Bus
                    stateCondition.Sequence = new DaliStd1QueryControlGearPresentCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliProtocolType.SyrovioInput:
                    // Check Syrovio Inputs on Bus
                    stateCondition.Sequence = new DaliOsmQueryControlGearPresentCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliProtocolType.DaliInput:
                    // Check DALI Inputs on Bus
                    stateCondition.Sequence = new DaliCommandSequence(null, LineEngine.NextSequenceTransactionId, null);
                    stateCondition.Sequence.Add(new InpQueryRandomAddressL(DaliAddressType.Broadcast));
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Handles the presence check. An error from the broadcast query means no device of this
        /// protocol answered, so every stored entry of that protocol at addresses 0 to 63 is
        /// removed. The cursor is then set to 64, so the next ReadyForScanDevice finishes the pass
        /// without querying single addresses. The unaddressed check runs next in either case.
        /// </summary>
        private TransitionEventArgs OnStateWaitForCheckCurrentScanProtocol(object sender, StateEventArgs eventargs)
        {
            DaliCommandSequence queryContentDtr0Seq = null;

            WaitForSequenceEvaluatedStateCondition stateCondition = ActiveState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition != null)
            {
                queryContentDtr0Seq = stateCondition.Sequence;
            }

            if (queryContentDtr0Seq != null)
            {
                if (queryContentDtr0Seq.HasErrors)
                {
                    // Remove all Devices of that Type !
                    for (byte i = 0; i < 64; i++)
                    {
                        // The loop covers the whole DALI short address range; the byte counter
                        // stops at 64 before it could wrap.
                        LineEngine.Devices.RemoveByShortAddress(_currentProtocolType, i, true);
                    }

                    _currentShortAddress = 64;
                }
            }

            return new TransitionEventArgs((int)TransitionEvents.OnCheckUnaddressedDevices);
        }

        /// <summary>
        /// Puts the cursor back to address 0 with no random address or device type. It also marks
        /// the protocol's stored devices as not scan-confirmed and flags their device-type settings
        /// for reload; EvaluateIsScanConfirmed is called for the protocol once its pass reaches
        /// address 64.
        /// </summary>
        private void SetAddressesAndPrepreDeviceScanConfirmedState()
        {
            _currentShortAddress = 0;
            _currentRandomAddress = 0;
            _currentDeviceType = -1;

            // Unconfirme the actual protocol type !
            LineEngine.Devices.SetIsScanConfirmedByProtocolType(_currentProtocolType, false);
            LineEngine.Devices.SetDevicesReloadDeviceTypeSettings(_currentProtocolType, true);
        }

        /// <summary>
        /// Moves to the next short address. In a normal scan, ReadyForScanDevice stops the pass at
        /// 64, long before the byte could overflow.
        /// </summary>
        private void IncCurrentShortAddress()
        {
            _currentShortAddress++;
        }

        /// <summary>
        /// Returns no event, so the machine stays in Idle until Start calls ChangeState again.
        /// </summary>
        private static TransitionEventArgs OnStateIdle(object sender, StateEventArgs eventargs)
        {
            return null;
        }

        /// <summary>
        /// Sets the initial blocking time of this state's condition to 0 so the wait does not hold
        /// up the next step, then goes on to disable signaling.
        /// </summary>
        private TransitionEventArgs OnStateInitializingTimer(object sender, StateEventArgs eventargs)
        {
            if (ActiveState.ActionStateCondition != null)
            {
                // Sometimes it is necessary to start immediately with the next step otherwise it will take to long!!
                ActiveState.ActionStateCondition.InitialBlockingTimeInMs = 0;
            }

            return new TransitionEventArgs((int)TransitionEvents.OnDisableSignaling);
        }

        /// <summary>
        /// Publishes the unaddressed-device result, collected over every protocol checked in this
        /// scan, before returning to Idle.
        /// </summary>
        private TransitionEventArgs OnStateWaitForEnableSignaling(object sender, StateEventArgs eventargs)
        {
            LineEngine.UnaddressedDevicesPresent = _unaddressedDevicesPresent;

            return new TransitionEventArgs((int)TransitionEvents.OnIdle);
        }

        /// <summary>
        /// Signaling is now off, or nothing was sent on non-Syrovio lines, so scanning is
        /// initialized next.
        /// </summary>
        private static TransitionEventArgs OnStateWaitForDisableSignaling(object sender, StateEventArgs eventargs)
        {
            return new TransitionEventArgs((int)TransitionEvents.OnInitScanDevices); 
        }

        /// <summary>
        /// Reads its condition through eventargs.State rather than ActiveState. Ballasts and DALI
        /// inputs are accepted without a type query, while Syrovio inputs need the plug-and-play
        /// answer. Example: a clean Syrovio answer of 5 stores 5 in _currentDeviceType for
        /// OnTransitionSingleDeviceFound to map.
        /// </summary>
        private TransitionEventArgs OnStateWaitForReadDeviceType(object sender, StateEventArgs eventargs)
        {
            // Get Query Command
            WaitForSequenceEvaluatedStateCondition stateCondition = eventargs.State.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition == null)
            {
                throw new System.NullReferenceException("stateCondition");
            }

            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    return new TransitionEventArgs((int)TransitionEvents.OnSingleDeviceFound);

                case DaliProtocolType.SyrovioInput:
                    // Only a clean answer with no collision gives the Syrovio plug and play type;
                    // otherwise the address counts as having no device.
                    if ((stateCondition.Sequence != null) &&
                        (stateCondition.Sequence.HasErrors == false) &&
                        (stateCondition.Sequence.HasCollisions == false))
                    {
                        // Read QueryPlugAndPlayType Result from Command
                        _currentDeviceType = stateCondition.Sequence.QueryResultByte;

                        // Device Scanned !
                        return new TransitionEventArgs((int)TransitionEvents.OnSingleDeviceFound);
                    }
                    // A Syrovio query that failed or collided falls through to the no-device
                    // result below.
                    break;

                case DaliProtocolType.DaliInput:
                    return new TransitionEventArgs((int)TransitionEvents.OnSingleDeviceFound);
            }

            // Error occured !
            return new TransitionEventArgs((int)TransitionEvents.OnNoDeviceFound);
        }

        /// <summary>
        /// A presence query without errors means something answered at the cursor, so its random
        /// address is read next. A missing sequence or an error means the address is treated as
        /// empty.
        /// </summary>
        private TransitionEventArgs OnStateWaitForScannedDevice(object sender, StateEventArgs eventargs)
        {
            DaliCommandSequence queryRunningSeq = null;

            WaitForSequenceEvaluatedStateCondition stateCondition = ActiveState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition != null)
            {
                queryRunningSeq = stateCondition.Sequence;
            }

            if ((queryRunningSeq != null) &&
                (queryRunningSeq.HasErrors == false))
            {
                return new TransitionEventArgs((int)TransitionEvents.OnReadRandomAddress);
            }

            // Not that this could happen
            return new TransitionEventArgs((int)TransitionEvents.OnNoDeviceFound);
        }

        /// <summary>
        /// Chooses the next step. An exit request enables signaling. In fast scan, the next queued
        /// address is taken, and the scan ends when the queue is empty. Otherwise the pending
        /// protocol checks run first, then the address at the cursor is scanned, and at 64 the pass
        /// ends, either switching to the input protocol or finishing the scan.
        /// </summary>
        private TransitionEventArgs OnStateReadyForScanDevice(object sender, StateEventArgs eventargs)
        {
            // The exit path goes through EnableSignaling, so Syrovio lines get signaling back and
            // the unaddressed flag is published even when a scan is stopped early.
            if (DoExitStateMachine)
            {
                // Exit(Stop) State Machine Here !
                return new TransitionEventArgs((int)TransitionEvents.OnEnableSignaling);
            }

            bool nextDeviceFound = false;

            if (_doFastScan)
            {
                if(LineEngine.Devices.FastScanDevicesDictionary.Any())
                {
                    // Takes the first key in the dictionary's enumeration order and removes the
                    // entry after use, so each queued address is scanned once. The protocol
                    // changes to that entry's protocol as well.
                    int key = LineEngine.Devices.FastScanDevicesDictionary.Keys.First();

                    DaliDeviceAddress deviceAddresses;
                    if(LineEngine.Devices.FastScanDevicesDictionary.TryGetValue(key, out deviceAddresses))
                    {
                        _currentProtocolType = deviceAddresses.ProtocolType;
                        _currentShortAddress = deviceAddresses.ShortAddress;

                        LineEngine.Devices.FastScanDevicesDictionary.Remove(key);

                        nextDeviceFound = true;
                    }
                }
            }
            else
            {
                // A normal scan clears any leftover fast-scan queue, so a later fast scan only
                // sees addresses queued after this one.
                LineEngine.Devices.FastScanDevicesDictionary.Clear();

                // This check comes before the address test, so each protocol pass starts with the
                // broadcast checks instead of address 0.
                if (_doCheckProtocolType)
                {
                    // Ok first we have to check on Bus if there are ballasts at all ?
                    return new TransitionEventArgs((int)TransitionEvents.OnCheckCurrentScanProtocol);
                }

                // Both log lines only fire at the edges of the ballast pass: cursor 0 after the
                // checks, and cursor 64 or more when the pass ends.
                if (_currentProtocolType == DaliProtocolType.DaliStandard)
                {
                    // Info for Level 1
                    if (_currentShortAddress == 0)
                    {
                        _logbook.Info("Start Scanning for Ballast Devices on Line '" + LineEngine.DisplayName + "'");
                    }
                    else if (_currentShortAddress >= 64)
                    {
                        _logbook.Info("End Scanning for Ballast Devices on Line '" + LineEngine.DisplayName + "'");
                    }
                }

                // Example: with the cursor at 12 the address is queried; at 64 the pass ends
                // below.
                if (_currentShortAddress < 64)
                {
                    return new TransitionEventArgs((int)TransitionEvents.OnScanCurrentDevice);
                }

                // Settles the scan-confirmed state of the protocol whose pass just finished,
                // before any switch to another protocol.
                LineEngine.Devices.EvaluateIsScanConfirmed(_currentProtocolType);

                // With _scanAll, once ballasts are finished the scan switches to the line's input
                // protocol and starts again at address 0; if the line input type is neither Syrovio
                // nor Dali, there is no input protocol to scan and the scan ends.
                if (_scanAll && (_currentProtocolType == DaliProtocolType.DaliStandard))
                {
                    switch (LineEngine.LineInputType)
                    {
                        case DaliLineInputType.Syrovio:
                            _currentProtocolType = DaliProtocolType.SyrovioInput;
                            break;
                        case DaliLineInputType.Dali:
                            _currentProtocolType = DaliProtocolType.DaliInput;
                            break;
                        default:
                            return new TransitionEventArgs((int)TransitionEvents.OnEnableSignaling);
                    }

                    // Example on a Syrovio line: after ballast address 63 the cursor is 64, the
                    // protocol becomes SyrovioInput, the cursor goes back to 0 and inputs are
                    // marked unconfirmed. The check flag then sends the machine to the input
                    // presence check below.
                    SetAddressesAndPrepreDeviceScanConfirmedState();
                    _doCheckProtocolType = true;
                    nextDeviceFound = true;
                }

                // Input Info for Level 1
                if ((_currentProtocolType == DaliProtocolType.SyrovioInput) || (_currentProtocolType == DaliProtocolType.DaliInput))
                {
                    // Logged both at the start of the input pass (cursor 0) and at its end (cursor
                    // 64 or more).
                    if (_currentShortAddress == 0)
                    {
                        _logbook.Info("Start Scanning for Input Devices on Line '" + LineEngine.DisplayName + "' " + LineEngine.LineInputType.ToString());
                    }
                    else if (_currentShortAddress >= 64)
                    {
                        _logbook.Info("End Scanning for Input Devices on Line '" + LineEngine.DisplayName + "' " + LineEngine.LineInputType.ToString());
                    }
                }

                // Reached right after the switch to an input protocol, so that protocol's
                // broadcast checks run before its address 0 is scanned.
                if (_doCheckProtocolType)
                {
                    // Ok first we have to check on Bus if there are ballasts at all ?
                    return new TransitionEventArgs((int)TransitionEvents.OnCheckCurrentScanProtocol);
                }
            }

            // Reached when the fast-scan queue is empty, or when a pass ends with no further
            // protocol to scan; the scan then ends by enabling signaling.
            if (nextDeviceFound == false)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnEnableSignaling);
            }

            // Only fast scan arrives here, with the cursor and protocol taken from the queued
            // entry.
            return new TransitionEventArgs((int)TransitionEvents.OnScanCurrentDevice);
        }

        /// <summary>
        /// After the delete command's wait, the machine moves on; the device entry is dropped and
        /// the cursor advanced in OnTransitionMultipleDevicesDeleted.
        /// </summary>
        private static TransitionEventArgs OnStateWaitForDeleteShortAddress(object sender, StateEventArgs eventargs)
        {
            return new TransitionEventArgs((int)TransitionEvents.OnMultipleDevicesDeleted);       
        }

        /// <summary>
        /// A collision means more than one device answered at this short address. It is logged, and
        /// then the address is either deleted or a collision device is added, depending on the
        /// delete option. A clean answer stores the random address and goes on to the device type.
        /// </summary>
        private TransitionEventArgs OnStateWaitForReadRandomAddress(object sender, StateEventArgs eventargs)
        {
            DaliCommandSequence readRandomAddressSeq = null;

            WaitForSequenceEvaluatedStateCondition stateCondition = ActiveState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition != null)
            {
                readRandomAddressSeq = stateCondition.Sequence;
            }

            if (readRandomAddressSeq != null)
            {
                if (readRandomAddressSeq.HasCollisions)
                {
                    string typeString = string.Empty;
                    switch (_currentProtocolType)
                    {
                        case DaliProtocolType.DaliStandard:
                            typeString = "Ballast";
                            break;
                        case DaliProtocolType.SyrovioInput:
                            typeString = "SYROVIO Input";
                            break;
                        case DaliProtocolType.DaliInput:
                            typeString = "DALI Input";
                            break;
                    }

                    _logbook.Error("Collision on scanning device " + typeString + " Short Address #" + _currentShortAddress + " on Line '" + LineEngine.DisplayName + "' perhaps more than one devices uses the same short address!");

                    if (_doDeleteMultipleUsedShortAddresses)
                    {
                        // Rescan Device with same Short Address !
                        return new TransitionEventArgs((int)TransitionEvents.OnDeleteCurrentShortAddress);
                    }
                    else
                    {
                        // Add Collision Device !
                        return new TransitionEventArgs((int)TransitionEvents.OnCollisionDeviceFound);
                    }
                }
                else if (readRandomAddressSeq.HasErrors == false)
                {
                    // Read Random Address Result from Command
                    _currentRandomAddress = readRandomAddressSeq.QueryResultUint;
                    // QueryResultUint holds the random address the device returned; it is stored
                    // now and used when the device is added.
                    return new TransitionEventArgs((int)TransitionEvents.OnReadDeviceType);
                }
            }

            // Not that this could happen
            return new TransitionEventArgs((int)TransitionEvents.OnNoDeviceFound);
        }


        /// <summary>
        /// Only a device that was newly added is reset, and only when the reset option is set.
        /// Updates, collision adds and rejected devices go straight to the next address.
        /// </summary>
        private TransitionEventArgs OnStateDeviceAdded(object sender, StateEventArgs eventargs)
        {
            if ((_lastAddResult == DaliRealDevices.AddResult.AddNewDevice) && _doResetAddedDevices)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnResetDevice);
            }

            return new TransitionEventArgs((int)TransitionEvents.OnIncShortAddress);
        }
       
        /// <summary>
        /// No command is checked here; the state's plain 300 condition only adds a delay after the
        /// reset before the cursor moves on.
        /// </summary>
        private static TransitionEventArgs OnStateWaitForResetDevice(object sender, StateEventArgs eventargs)
        {
            // Timeout State 300ms for hardrware delay !!
            return new TransitionEventArgs((int)TransitionEvents.OnIncShortAddress);
        }

        /// <summary>
        /// Marks that short addresses were deleted, removes the stored device at the cursor, and
        /// queues the protocol's set-short-address sequence. That sequence is built with single
        /// addressing, the current short address and broadcast addressing. The cursor advances
        /// afterwards in OnTransitionMultipleDevicesDeleted.
        /// </summary>
        private void OnTransitionDeleteCurrentShortAddress(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = transition.FinalState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition == null)
            {
                throw new System.NullReferenceException("stateCondition");
            }

            // Mark ShortAddresses are deleted
            ShortAddressesDeleted = true;

            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    // Remove Ballast !
                    LineEngine.Devices.RemoveByShortAddress(DaliProtocolType.DaliStandard, _currentShortAddress, true);

                    // RE-SCAN with same ShortAddress !
                    stateCondition.Sequence = new DaliStd1SetShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentShortAddress, DaliAddressType.Broadcast);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliProtocolType.SyrovioInput:
                    // Remove Input !
                    LineEngine.Devices.RemoveByShortAddress(DaliProtocolType.SyrovioInput, _currentShortAddress, true);

                    // RE-SCAN with same ShortAddress !
                    stateCondition.Sequence = new DaliOsmSetShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentShortAddress, DaliAddressType.Broadcast);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                case DaliProtocolType.DaliInput:
                    // Remove Input !
                    LineEngine.Devices.RemoveByShortAddress(DaliProtocolType.DaliInput, _currentShortAddress, true);

                    // RE-SCAN with same ShortAddress !
                    stateCondition.Sequence = new DaliInpSetShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentShortAddress, DaliAddressType.Broadcast);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Shared by the no-answer, failed random-address and failed device-type paths. It removes
        /// any stored device of the current protocol at the cursor, passing true, and advances to
        /// the next address.
        /// </summary>
        private void OnTransitionNoDeviceFound(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            LineEngine.Devices.RemoveByShortAddress(_currentProtocolType, _currentShortAddress, true);
            IncCurrentShortAddress();
        }

        /// <summary>
        /// Removes the entry at the cursor again, this time passing false, then advances the
        /// cursor.
        /// </summary>
        private void OnTransitionMultipleDevicesDeleted(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            LineEngine.Devices.RemoveByShortAddress(_currentProtocolType, _currentShortAddress, false);
            IncCurrentShortAddress();
        }

        /// <summary>
        /// Maps the raw type for the protocol and adds the device only when the mapping is not
        /// Unknown. For ballasts and DALI inputs the raw value is whatever _currentDeviceType
        /// holds, since only Syrovio reads it. A rejected device leaves _lastAddResult at its
        /// earlier value.
        /// </summary>
        private void OnTransitionSingleDeviceFound(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            DaliDeviceType deviceType = DaliDeviceAddressProcessor.GetDeviceTypeFromRawDeviceTypeByte(_currentProtocolType, _currentDeviceType);
            if (deviceType != DaliDeviceType.Unknown)
            {
                AddRealDevice(DaliDeviceState.Online, deviceType, false);
            }
        }

        /// <summary>
        /// Queues a random-address query sent to the single short address at the cursor, using the
        /// current protocol's command set.
        /// </summary>
        private void OnTransitionReadRandomAddress(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            // Set Command of Final State (This is necessary because the Count of Ballasts depend on the actual sequence progress)
            WaitForSequenceEvaluatedStateCondition stateCondition = transition.FinalState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition == null)
            {
                throw new System.NullReferenceException("stateCondition");
            }

            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    // Read Random Address of Device (most Types are not able to use broadcast Adress here StdCommandProcessingSettings!!)
                    stateCondition.Sequence = new DaliStd1QueryRandomAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, _currentShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                case DaliProtocolType.SyrovioInput:
                    stateCondition.Sequence = new DaliOsmQueryRandomAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, _currentShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                case DaliProtocolType.DaliInput:
                    stateCondition.Sequence = new DaliInpQueryRandomAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, _currentShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Reports progress as cursor out of 0 to 64 and queues a presence query addressed to the
        /// cursor alone. For DALI inputs, a single-address random-address read serves as the
        /// presence query.
        /// </summary>
        private void OnTransitionScanCurrentDevice(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            // Set Command of Final State (This is necessary because the Count of Ballasts depend on the actual sequence progress)
            WaitForSequenceEvaluatedStateCondition stateCondition = transition.FinalState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition == null)
            {
                throw new System.NullReferenceException("stateCondition");
            }

            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    // Fire Event
                    LineEngine.FireLineEngineChangedEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.DeviceScanStdDeviceProgress, new DaliLineEngineEventArgs.DaliLineProgress(_currentShortAddress, 0, 64));

                    // Query Ballast Device with digital select short address!
                    stateCondition.Sequence = new DaliStd1QueryControlGearPresentCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                case DaliProtocolType.SyrovioInput:
                    // Fire Event
                    LineEngine.FireLineEngineChangedEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.DeviceScanOsmDeviceProgress, new DaliLineEngineEventArgs.DaliLineProgress(_currentShortAddress, 0, 64));

                    // Query Input Device !
                    stateCondition.Sequence = new DaliOsmQueryControlGearPresentCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                case DaliProtocolType.DaliInput:
                    // DALI inputs report progress with the Syrovio progress event type.
                    LineEngine.FireLineEngineChangedEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.DeviceScanOsmDeviceProgress, new DaliLineEngineEventArgs.DaliLineProgress(_currentShortAddress, 0, 64));

                    stateCondition.Sequence = new DaliCommandSequence(null, LineEngine.NextSequenceTransactionId, null);
                    stateCondition.Sequence.Add(new InpQueryRandomAddressL(DaliAddressType.Single, _currentShortAddress));
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }

        }

        /// <summary>
        /// Begins the first protocol pass: the cursor returns to 0, devices of the current protocol
        /// are marked unconfirmed, and the broadcast checks run before any address is scanned.
        /// </summary>
        private void OnTransitionInitScanDevices(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            SetAddressesAndPrepreDeviceScanConfirmedState();
            _doCheckProtocolType = true;
        }

        /// <summary>
        /// Entering Idle needs no command.
        /// </summary>
        private static void OnTransitionIdle(object sender, Transition transition, TransitionEventArgs eventargs)
        {
        }


        /// <summary>
        /// Undoes the disable sent at the start of the scan. Only Syrovio lines get a command, and
        /// other input types leave the state's Sequence as it was.
        /// </summary>
        private void OnTransitionEnableSignaling(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = transition.FinalState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition == null)
            {
                throw new System.NullReferenceException("stateCondition");
            }

            // Only Syrovio input lines need signaling turned back on; Dali and Unknown lines send
            // nothing.
            switch (LineEngine.LineInputType)
            {
                case DaliLineInputType.Syrovio:
                    stateCondition.Sequence = new DaliOsmEnableAllSignalingCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                case DaliLineInputType.Unknown:
                case DaliLineInputType.Dali:
                    // Nothing todo at this point !
                    break;
            }
        }

        /// <summary>
        /// Clears ShortAddressesDeleted, since this runs once at the start of every scan. Only
        /// Syrovio lines queue the disable-all-signaling sequence.
        /// </summary>
        private void OnTransitionDisableSignaling(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            ShortAddressesDeleted = false;

            WaitForSequenceEvaluatedStateCondition stateCondition = transition.FinalState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition == null)
            {
                throw new System.NullReferenceException("stateCondition");
            }

            // Signaling is disabled only on Syrovio input lines, before any scanning begins.
            switch (LineEngine.LineInputType)
            {
                case DaliLineInputType.Syrovio:
                    stateCondition.Sequence = new DaliOsmDisableAllSignalingCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                case DaliLineInputType.Unknown:
                case DaliLineInputType.Dali:
                    // Nothing todo at this point !
                    break;
            }
        }

        /// <summary>
        /// Only Syrovio inputs need a type query. For ballasts and DALI inputs,
        /// OnStateWaitForReadDeviceType returns SingleDeviceFound without reading the condition's
        /// Sequence.
        /// </summary>
        private void OnTransitionReadDeviceType(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            // Set Command of Final State (This is necessary because the Count of Ballasts depend on the actual sequence progress)
            WaitForSequenceEvaluatedStateCondition stateCondition = transition.FinalState.ActionStateCondition as WaitForSequenceEvaluatedStateCondition;
            if (stateCondition == null)
            {
                throw new System.NullReferenceException("stateCondition");
            }

            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                case DaliProtocolType.DaliInput:
                    // Nothing todo at this point !
                    break;
                case DaliProtocolType.SyrovioInput:
                    // Read Plug and Play Type of Device
                    stateCondition.Sequence = new DaliOsmQueryPlugAndPlayTypeCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }

        }

        /// <summary>
        /// Used after an add or a reset; the next ReadyForScanDevice then scans the following
        /// address.
        /// </summary>
        private void OnTransitionIncShortAddress(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            IncCurrentShortAddress();
        }

        /// <summary>
        /// Queues a reset addressed to the cursor in the current protocol's command set. The
        /// sequence is not stored on the target condition, because WaitForResetDevice only waits
        /// and does not check a reply.
        /// </summary>
        private void OnTransitionResetDevice(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            // Reset to Get the RandomAddress checked again after reset and to see if there are other devices under these Short ADR 
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    AddCommandSequence(new DaliStd1ResetCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentShortAddress));
                    break;
                case DaliProtocolType.SyrovioInput:
                    AddCommandSequence(new DaliOsmResetCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentShortAddress));
                    break;
                case DaliProtocolType.DaliInput:
                    AddCommandSequence(new DaliInpResetCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentShortAddress));
                    break;
            }
        }
    }
}

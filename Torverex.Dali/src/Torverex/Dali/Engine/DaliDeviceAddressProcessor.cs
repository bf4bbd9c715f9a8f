/*
 * Assigns short addresses to DALI devices on one line by running a table-driven state machine
 * built in BuildTransitionsTable. Start reads the run's options and fires the first event. The
 * machine then counts free short addresses, sends the line's disable-signaling or
 * start-quiescent-mode command, and initialises and randomises the targeted devices. A binary
 * search over the 24-bit random address space, made of search-address and compare commands,
 * isolates the lowest answering device. That device gets a free short address, is checked by a
 * query, is registered in LineEngine.Devices with its type, and is withdrawn before the search
 * restarts. Each transition action queues a command sequence, and for states that wait on a reply
 * it stores that sequence in the state's condition so the state method can read the result; the
 * search bounds, candidate address, retry flags and failure counters are fields shared by all of
 * them.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Dali.Engine.Commands;
using Torverex.Dali.Engine.Commands.StdBallast;
using Torverex.Dali.Engine.Commands.StdInput;
using Torverex.Dali.Engine.Commands.OsmInput;
using Torverex.Dali.FiniteStateMachine;
using log4net;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Supplies states and transitions to the DaliBaseProcessor machinery. The transition actions
    /// below queue bus traffic through AddCommandSequence, and the state methods return the next
    /// event from the replies they read.
    /// </summary>
    internal class DaliDeviceAddressProcessor : DaliBaseProcessor
    {
        /// <summary>
        /// Event IDs that state methods return and that the table in BuildTransitionsTable matches
        /// together with the current state. A state should only return events that have a row for
        /// it. OnDisableSignaling, for instance, leads from Idle into CheckFreeShortAddresses and
        /// from CheckFreeShortAddresses into WaitForDisableSignaling.
        /// </summary>
        internal enum TransitionEvents
        {
            OnIdle,
            OnCheckFreeShortAddresses,
            OnDisableSignaling,
            OnEnableSignaling,
            OnDoNothing,
            OnInitialise,
            OnSetSearchAddress,
            OnCompare,
            OnValidCompareAnswer,
            OnNoCompareAnswer,
            OnQueryShortAddress,
            OnProgramShortAddress,
            OnShortAddressIsUsed,
            OnReInitialise,
            OnWithdrawDevice,
            OnReadDeviceType,
            OnCheckNextShortAddressIsFree,
            OnCheckCurrentShortAddressIsFree,
            OnTerminate
        }

        private static readonly ILog _logbook = LogManager.GetLogger(DaliLogRepositories.Ensure("Log"), "DALI");

        /// <summary>
        /// Keys that Start reads from its parameter dictionary, and every key is optional.
        /// ProtocolType takes a string, CompareTwice and CheckShortAddressIsFreeForProgramming take
        /// a bool, InitialiseDevice takes a DaliAddressType and InitialiseDeviceAddress takes a
        /// byte. Start unboxes each value with exactly that type, so a value boxed as another type,
        /// such as an int for the address, throws InvalidCastException.
        /// </summary>
        public static string ParamIdProtocolType = "ProtocolType";
        public static string ParamIdCompareTwice = "CompareTwice";
        public static string ParamIdInitialiseDevice = "InitialiseDevice";
        public static string ParamIdInitialiseDeviceAddress = "InitialiseDeviceAddress";
        public static string ParamIdCheckShortAddressIsFreeForProgramming = "CheckShortAddressIsFreeForProgramming";

        /// <summary>
        /// Random address most recently sent as search address. OnTransitionSetSearchAddress copies
        /// _nextSearchAddress into it, and the compare transitions move the bounds relative to it.
        /// </summary>
        private uint _currentSearchAddress;
        /// <summary>
        /// Search address to send on the next SetSearchAddress. It is recomputed as the midpoint of
        /// the bounds after each compare answer, except when a reply already isolates a device.
        /// </summary>
        private uint _nextSearchAddress;
        /// <summary>
        /// Bounds of the binary search over 0..0xFFFFFF. A reply lowers the upper bound to the
        /// probed address, and silence raises the lower bound to one above it. A reply while the
        /// probe equals the lower bound means that exact random address has been found.
        /// </summary>
        private uint _upperSearchAddress;
        private uint _lowerSearchAddress;
        /// <summary>
        /// Deadline on the high-resolution microsecond counter after which SetSearchAddress
        /// re-sends Initialise before the next compare. Each Initialise and each ReInitialise set
        /// it 13 minutes after the current time.
        /// </summary>
        private long _nextInitialiseMicros = 0;
        /// <summary>
        /// Short address being assigned to the isolated device. The same value is used to probe,
        /// program, verify, read the type and build the device record. SearchDevicesPresent treats
        /// 255 from GetNextAdressableShortAddress as no address left.
        /// </summary>
        private byte _currentNewShortAddress = 0;
        /// <summary>
        /// Start point passed to GetNextAdressableShortAddress. It is zeroed at each Initialise and
        /// only raised, one step at a time, by the free-address probe when a candidate is already
        /// answering.
        /// </summary>
        private byte _lowestUnconflictedShortAddress = 0;
        /// <summary>
        /// Zeroed before the first program of each isolated device and increased by every program
        /// transition. Once it reaches 2, a failed check in WaitForQueryShortAddress stops
        /// reprogramming and escalates.
        /// </summary>
        private uint _programShortAddressCounter = 0;//Counter while programming a shortaddress of the same random address
        /// <summary>
        /// Allows one more full search pass when the range runs out without a reply. It is cleared
        /// on use and refilled from the initial value at each Initialise and each time a reply
        /// comes, so each exhausted range gets at most one extra pass after the last answer.
        /// </summary>
        private bool _retryCompareBeforeTerminate;
        /// <summary>
        /// Taken from CompareTwice (true if absent) and copied into _retryCompareBeforeTerminate.
        /// </summary>
        private bool _retryCompareBeforeTerminateInitial;
        /// <summary>
        /// Search address of the last device given up after repeated failures. A second give-up at
        /// that same address aborts the pass. Only the constructor sets this back to its sentinel,
        /// so the value carries over from one addressing run to the next.
        /// </summary>
        private uint _lastMultipleFailedSearchAddress;
        /// <summary>
        /// Counts search restarts after a device failed its check twice. One restart is allowed,
        /// and the next double failure sets it back to 0 and withdraws the device or aborts the
        /// pass.
        /// </summary>
        private int _faildAddressingCounter;
        /// <summary>
        /// What the Initialise sequence targets. _initialiseShortAddress is its address: 255 for
        /// Random, the given address (or 255) for Single, and 0 for Broadcast.
        /// </summary>
        private DaliAddressType _initialiseAddressType;
        private byte _initialiseShortAddress;
        /// <summary>
        /// True when the next search-address sequence is the first since a reset and is built
        /// without the previous search address.
        /// </summary>
        private bool _initialiseSearchAddress;
        /// <summary>
        /// Protocol being addressed now. In address-all mode it starts as DaliStandard and can move
        /// on to one input protocol.
        /// </summary>
        private DaliProtocolType _currentProtocolType;
        /// <summary>
        /// Set when ProtocolType is "All", missing or unrecognised. It lets CheckFreeShortAddresses
        /// and Terminate go on from ballasts to the input protocol that matches
        /// LineEngine.LineInputType.
        /// </summary>
        private bool _addressAll;

        /// <summary>
        /// Free short-address counts per protocol, filled from LineEngine.Devices when the machine
        /// leaves Idle. Terminate reads the input counts again to decide whether to go on to
        /// inputs.
        /// </summary>
        private int _freeBallastShortAddresses;
        private int _freeSyrovioInputShortAddresses;
        private int _freeDaliInputShortAddresses;

        /// <summary>
        /// Taken from CheckShortAddressIsFreeForProgramming (false if absent). When set, each
        /// candidate short address is probed on the bus before it is programmed.
        /// </summary>
        private bool _doCheckShortAddressIsFreeForProgramming;

        /// <summary>
        /// Sets the options used until a Start call with parameters changes them: ballasts only, a
        /// random initialise with address 255, and one retry pass.
        /// </summary>
        internal DaliDeviceAddressProcessor(DaliLineEngine lineEngine
            ) : base("DaliDeviceAddressProcessor", lineEngine)
        {
            // UInt32.MaxValue marks that nothing has been given up yet. Search addresses stay
            // within 0xFFFFFF, so the marker cannot match a real one.
            _lastMultipleFailedSearchAddress = UInt32.MaxValue;

            _currentProtocolType = DaliProtocolType.DaliStandard;
            _addressAll = false;

            _initialiseAddressType = DaliAddressType.DaliAddressTypeRandom;
            _initialiseShortAddress = 255;
            _initialiseSearchAddress = true;

            _retryCompareBeforeTerminateInitial = true;
            _retryCompareBeforeTerminate = _retryCompareBeforeTerminateInitial;
        }

        #region Public Methods

        /// <summary>
        /// Reads the run's options and then starts the machine. With null parameters, the options
        /// from the constructor or from the previous call stay in force. The initialise address is
        /// derived from the initialise type, and a DaliAddressType other than the three handled
        /// leaves it 0.
        /// </summary>
        public override void Start(ProcessorStartParams startParams)
        {
            if (startParams != null)
            {
                // A missing key counts as "All". Example: "SyrovioInput" addresses only SYROVIO
                // inputs, while an unknown string such as "Foo" behaves like "All" and begins with
                // ballasts.
                string protocolType = (string)(startParams.ContainsKey(ParamIdProtocolType) ? startParams[ParamIdProtocolType] : "All");
                switch (protocolType)
                {
                    case "Standard":
                        _addressAll = false;
                        _currentProtocolType = DaliProtocolType.DaliStandard;
                        break;

                    case "SyrovioInput":
                        _addressAll = false;
                        _currentProtocolType = DaliProtocolType.SyrovioInput;
                        break;

                    case "DaliInput":
                        _addressAll = false;
                        _currentProtocolType = DaliProtocolType.DaliInput;
                        break;

                    case "All":
                    default:
                        _addressAll = true;
                        _currentProtocolType = DaliProtocolType.DaliStandard;
                        break;
                }
                // Only the initial value is set here. OnTransitionInitialise copies it into the
                // working flag at the start of each pass.
                _retryCompareBeforeTerminateInitial = (bool)(startParams.ContainsKey(ParamIdCompareTwice) ? startParams[ParamIdCompareTwice] : true);
                _doCheckShortAddressIsFreeForProgramming = (bool)(startParams.ContainsKey(ParamIdCheckShortAddressIsFreeForProgramming) ? startParams[ParamIdCheckShortAddressIsFreeForProgramming] : false);
                // Single and Broadcast targets also clear existing short addresses and update the
                // device list in OnTransitionInitialise, while Random leaves both alone.
                _initialiseAddressType = (DaliAddressType)(startParams.ContainsKey(ParamIdInitialiseDevice) ? startParams[ParamIdInitialiseDevice] : DaliAddressType.DaliAddressTypeRandom);
                _initialiseShortAddress = 0;
                switch (_initialiseAddressType)
                {
                    case DaliAddressType.DaliAddressTypeRandom:
                        _initialiseShortAddress = 255;
                        break;

                    case DaliAddressType.Single:
                        // For Single the address falls back to 255 when the key is missing. A
                        // supplied value must be boxed as a byte.
                        _initialiseShortAddress = (byte)(startParams.ContainsKey(ParamIdInitialiseDeviceAddress) ? startParams[ParamIdInitialiseDeviceAddress] : (byte)255);
                        break;

                    case DaliAddressType.Broadcast:
                        _initialiseShortAddress = 0;
                        break;
                }
            }
            //Start toplevel statemachine
            ChangeState(this, new TransitionEventArgs((int)TransitionEvents.OnDisableSignaling));
            // The ChangeState call above passes OnDisableSignaling, which the table maps from Idle
            // to the CheckFreeShortAddresses action and state. ExecuteStates then drives the
            // machine from there.
            ExecuteStates();
        }

        /// <summary>
        /// Maps a raw device-type reply to a device type. Standard always gives Ballast and
        /// DaliInput always gives StdInput, whatever the byte. SyrovioInput maps 1, 2 and 3 and
        /// returns Undefined for anything else, including for an unknown protocol.
        /// </summary>
        public static DaliDeviceType GetDeviceTypeFromRawDeviceTypeByte(DaliProtocolType protocolType, int rawDeviceType)
        {
            DaliDeviceType deviceType = DaliDeviceType.Undefined;
            switch (protocolType)
            {
                case DaliProtocolType.DaliStandard:
                    deviceType = DaliDeviceType.Ballast;
                    break;

                case DaliProtocolType.SyrovioInput:
                    // Raw values other than 1, 2 and 3 keep Undefined. WaitForReadDeviceType then
                    // registers no device and simply withdraws it.
                    switch (rawDeviceType)
                    {
                        case 1:
                            deviceType = DaliDeviceType.SyrovioDetector;
                            break;

                        case 2:
                            deviceType = DaliDeviceType.SyrovioSwitch;
                            break;

                        case 3:
                            deviceType = DaliDeviceType.SyrovioSeptima;
                            break;
                    }
                    break;

                case DaliProtocolType.DaliInput:
                    deviceType = DaliDeviceType.StdInput;
                    break;
            }
            return deviceType;
        }

        #endregion

        /// <summary>
        /// Builds up every state and, because this will not change while runtime, fills the static transitions table
        /// </summary>
        protected override State BuildTransitionsTable()
        {
            //States
            State idle = new State("Idle", OnStateIdle);
            // Each State pairs a name with the method that chooses the next event while the
            // machine is in that state.
            State checkFreeShortAddresses = new State("CheckFreeShortAddresses", OnStateCheckFreeShortAddresses);
            State waitForDisableSignaling = new State("WaitForDisableSignaling", OnStateWaitForDisableSignaling);
            State waitForEnableSignaling = new State("WaitForEnableSignaling", OnStateWaitForEnableSignaling);
            State waitForInitialiseDelay = new State("WaitForInitialiseDelay", OnStateWaitForInitialiseDelay);
            State setSearchAddress = new State("SetSearchAddress", OnStateSetSearchAddress);
            State waitForReInitialiseDelay = new State("WaitForReInitialiseDelay", OnStateWaitForReInitialiseDelay);
            State waitForCompareAnswer = new State("WaitForCompareAnswer", OnStateWaitForCompareAnswer);
            State searchDevicesPresent = new State("SearchDevicesPresent", OnStateSearchDevicesPresent);
            State noSearchDevicesPresent = new State("NoSearchDevicesPresent", OnStateNoSearchDevicesPresent);
            State programmShortAddress = new State("ProgrammShortAddress", OnStateProgrammShortAddress);
            State waitForWaitForQueryShortAddress = new State("WaitForWaitForQueryShortAddress", OnStateWaitForQueryShortAddress);
            State withdrawDevice = new State("WithdrawDevice", OnStateWithdrawDevice);
            State waitForReadDeviceType = new State("WaitForReadDeviceType", OnStateWaitForReadDeviceType);
            State waitForCheckShortAddressIsFree = new State("WaitForCheckShortAddressIsFree", OnStateWaitForCheckShortAddressIsFree);
            State terminate = new State("Terminate", OnStateTerminate);

            /* StateCondition erstellen für die entsprechenden States,
             * die auf eine Sequenzevaluierung warten oder ein Delay brauchen
             */
            waitForReInitialiseDelay.ActionStateCondition = new StateCondition(waitForReInitialiseDelay, 100);
            // The two delay states use a plain StateCondition with 100 and read no reply.
            waitForInitialiseDelay.ActionStateCondition = new StateCondition(waitForInitialiseDelay, 100);
            // States that read a reply use a WaitForSequenceEvaluatedStateCondition. The
            // transition into such a state stores its queued sequence there, and the state method
            // reads the reply byte and the error and collision flags from it. The compare wait
            // gets a longer soft timeout than the one-byte queries.
            waitForCompareAnswer.ActionStateCondition = new DaliBaseProcessor.WaitForSequenceEvaluatedStateCondition(waitForCompareAnswer, this, 60); /* softtimout DALI for more than 70 bits (minimum 7 bits)  */
            waitForWaitForQueryShortAddress.ActionStateCondition = new DaliBaseProcessor.WaitForSequenceEvaluatedStateCondition(waitForWaitForQueryShortAddress, this, 50); /* softtimeout DALI for one bytes + end (max 44 bits)  plus little buffer  */
            waitForDisableSignaling.ActionStateCondition = new DaliBaseProcessor.WaitForSequenceEvaluatedStateCondition(waitForDisableSignaling, this, 50); /* softtimeout DALI for one bytes + end (max 44 bits)  plus little buffer  */
            waitForEnableSignaling.ActionStateCondition = new DaliBaseProcessor.WaitForSequenceEvaluatedStateCondition(waitForEnableSignaling, this, 50); /* softtimeout DALI for one bytes + end (max 44 bits)  plus little buffer  */
            waitForReadDeviceType.ActionStateCondition = new DaliBaseProcessor.WaitForSequenceEvaluatedStateCondition(waitForReadDeviceType, this, 50); /* softtimeout DALI for one bytes + end (max 44 bits)  plus little buffer  */
            waitForCheckShortAddressIsFree.ActionStateCondition = new DaliBaseProcessor.WaitForSequenceEvaluatedStateCondition(waitForCheckShortAddressIsFree, this, 50); /* softtimeout DALI for one bytes + end (max 44 bits)  plus little buffer  */

            // Idle is the resting state. Start's event leaves it, and CheckFreeShortAddresses and
            // WaitForEnableSignaling lead back to it.
            IdleState = idle;

            //Transition actions
            TransitionAction onTransitionIdle = OnTransitionIdle;
            TransitionAction onTransitionCheckFreeShortAddresses = OnTransitionCheckFreeShortAddresses;
            TransitionAction onTransitionDisableSignaling = OnTransitionDisableSignaling;
            TransitionAction onTransitionEnableSignaling = OnTransitionEnableSignaling;
            TransitionAction onTransitionInitialise = OnTransitionInitialise;
            TransitionAction onTransitionSetSearchAddress = OnTransitionSetSearchAddress;
            TransitionAction onTransitionCompare = OnTransitionCompare;
            TransitionAction onTransitionValidCompareAnswer = OnTransitionValidCompareAnswer;
            TransitionAction onTransitionNoCompareAnswer = OnTransitionNoCompareAnswer;
            TransitionAction onTransitionProgrammShortAddress = OnTransitionProgrammShortAddress;
            TransitionAction onTransitionQueryShortAddress = OnTransitionQueryShortAddress;
            TransitionAction onTransitionReInitialise = OnTransitionReInitialise;
            TransitionAction onTransitionWithdrawDevice = OnTransitionWithdrawDevice;
            TransitionAction onTransitionReadDeviceType = OnTransitionReadDeviceType;
            TransitionAction onTransitionTerminate = OnTransitionTerminate;
            TransitionAction onTransitionDoNothing = OnTransitionDoNothing;
            TransitionAction onTransitionCheckCurrentShortAddressIsFree = OnTransitionCheckCurrentShortAddressIsFree;
            TransitionAction onTransitionCheckNextShortAddressIsFree = OnTransitionCheckNextShortAddressIsFree;

            /* Filling the static table, introducting the minimal static state machine */
            Transitions.Clear();
            // Leaving Idle runs the free-address count, not the disable step. The same event,
            // returned from CheckFreeShortAddresses, then really disables signaling.
            Transitions.Add(new Transition(idle, new TransitionEventArgs((int)TransitionEvents.OnDisableSignaling, null), onTransitionCheckFreeShortAddresses, checkFreeShortAddresses));

            Transitions.Add(new Transition(checkFreeShortAddresses, new TransitionEventArgs((int)TransitionEvents.OnDisableSignaling), onTransitionDisableSignaling, waitForDisableSignaling));
            Transitions.Add(new Transition(checkFreeShortAddresses, new TransitionEventArgs((int)TransitionEvents.OnIdle), onTransitionIdle, idle));

            // Main path: disable signaling, initialise and randomise, then send the first search
            // address once the delay state releases.
            Transitions.Add(new Transition(waitForDisableSignaling, new TransitionEventArgs((int)TransitionEvents.OnInitialise), onTransitionInitialise, waitForInitialiseDelay));

            Transitions.Add(new Transition(waitForEnableSignaling, new TransitionEventArgs((int)TransitionEvents.OnIdle), onTransitionIdle, idle));

            Transitions.Add(new Transition(waitForInitialiseDelay, new TransitionEventArgs((int)TransitionEvents.OnSetSearchAddress), onTransitionSetSearchAddress, setSearchAddress));

            // An expired initialise deadline detours through ReInitialise and returns via
            // OnDoNothing without re-sending the search address. Otherwise a compare is sent.
            Transitions.Add(new Transition(setSearchAddress, new TransitionEventArgs((int)TransitionEvents.OnReInitialise), onTransitionReInitialise, waitForReInitialiseDelay));
            Transitions.Add(new Transition(setSearchAddress, new TransitionEventArgs((int)TransitionEvents.OnCompare), onTransitionCompare, waitForCompareAnswer));

            Transitions.Add(new Transition(waitForReInitialiseDelay, new TransitionEventArgs((int)TransitionEvents.OnDoNothing), onTransitionDoNothing, setSearchAddress));

            // The compare outcome steers the binary search: a reply narrows the range from above,
            // silence narrows it from below.
            Transitions.Add(new Transition(waitForCompareAnswer, new TransitionEventArgs((int)TransitionEvents.OnValidCompareAnswer), onTransitionValidCompareAnswer, searchDevicesPresent));
            Transitions.Add(new Transition(waitForCompareAnswer, new TransitionEventArgs((int)TransitionEvents.OnNoCompareAnswer), onTransitionNoCompareAnswer, noSearchDevicesPresent));

            // With a device present, the search either continues, programs the isolated device,
            // first probes a candidate short address, or terminates when no short address is left
            // or an exit is requested.
            Transitions.Add(new Transition(searchDevicesPresent, new TransitionEventArgs((int)TransitionEvents.OnSetSearchAddress), onTransitionSetSearchAddress, setSearchAddress));
            Transitions.Add(new Transition(searchDevicesPresent, new TransitionEventArgs((int)TransitionEvents.OnTerminate), onTransitionTerminate, terminate));
            Transitions.Add(new Transition(searchDevicesPresent, new TransitionEventArgs((int)TransitionEvents.OnProgramShortAddress), onTransitionProgrammShortAddress, programmShortAddress));
            Transitions.Add(new Transition(searchDevicesPresent, new TransitionEventArgs((int)TransitionEvents.OnCheckCurrentShortAddressIsFree), onTransitionCheckCurrentShortAddressIsFree, waitForCheckShortAddressIsFree));

            Transitions.Add(new Transition(noSearchDevicesPresent, new TransitionEventArgs((int)TransitionEvents.OnSetSearchAddress), onTransitionSetSearchAddress, setSearchAddress));
            Transitions.Add(new Transition(noSearchDevicesPresent, new TransitionEventArgs((int)TransitionEvents.OnTerminate), onTransitionTerminate, terminate));

            // Programming is always followed by a short-address query. Its outcome leads to
            // reading the type, reprogramming, withdrawing, restarting the search or terminating.
            Transitions.Add(new Transition(programmShortAddress, new TransitionEventArgs((int)TransitionEvents.OnQueryShortAddress), onTransitionQueryShortAddress, waitForWaitForQueryShortAddress));

            Transitions.Add(new Transition(waitForWaitForQueryShortAddress, new TransitionEventArgs((int)TransitionEvents.OnReadDeviceType), onTransitionReadDeviceType, waitForReadDeviceType));
            Transitions.Add(new Transition(waitForWaitForQueryShortAddress, new TransitionEventArgs((int)TransitionEvents.OnSetSearchAddress), onTransitionSetSearchAddress, setSearchAddress));
            Transitions.Add(new Transition(waitForWaitForQueryShortAddress, new TransitionEventArgs((int)TransitionEvents.OnProgramShortAddress), onTransitionProgrammShortAddress, programmShortAddress));
            Transitions.Add(new Transition(waitForWaitForQueryShortAddress, new TransitionEventArgs((int)TransitionEvents.OnWithdrawDevice), onTransitionWithdrawDevice, withdrawDevice));
            Transitions.Add(new Transition(waitForWaitForQueryShortAddress, new TransitionEventArgs((int)TransitionEvents.OnTerminate), onTransitionTerminate, terminate));

            // After a withdraw the search restarts from the full range.
            Transitions.Add(new Transition(withdrawDevice, new TransitionEventArgs((int)TransitionEvents.OnSetSearchAddress), onTransitionSetSearchAddress, setSearchAddress));

            Transitions.Add(new Transition(waitForReadDeviceType, new TransitionEventArgs((int)TransitionEvents.OnWithdrawDevice), onTransitionWithdrawDevice, withdrawDevice));

            // Self-loop that moves the candidate to the next addressable short address until a
            // free or colliding one is found, or until the candidate reaches 64.
            Transitions.Add(new Transition(waitForCheckShortAddressIsFree, new TransitionEventArgs((int)TransitionEvents.OnCheckNextShortAddressIsFree), onTransitionCheckNextShortAddressIsFree, waitForCheckShortAddressIsFree));
            Transitions.Add(new Transition(waitForCheckShortAddressIsFree, new TransitionEventArgs((int)TransitionEvents.OnProgramShortAddress), onTransitionProgrammShortAddress, programmShortAddress));
            Transitions.Add(new Transition(waitForCheckShortAddressIsFree, new TransitionEventArgs((int)TransitionEvents.OnTerminate), onTransitionTerminate, terminate));

            // Terminate either ends the run by re-enabling signaling or, in address-all mode,
            // starts a new Initialise for inputs without another disable step.
            Transitions.Add(new Transition(terminate, new TransitionEventArgs((int)TransitionEvents.OnEnableSignaling), onTransitionEnableSignaling, waitForEnableSignaling));
            Transitions.Add(new Transition(terminate, new TransitionEventArgs((int)TransitionEvents.OnInitialise), onTransitionInitialise, waitForInitialiseDelay));

            return idle;
        }

        /// <summary>
        /// Probes the candidate picked in SearchDevicesPresent by queuing a presence query
        /// addressed to it. The sequence is stored in WaitForCheckShortAddressIsFree's condition.
        /// </summary>
        private void OnTransitionCheckCurrentShortAddressIsFree(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            // The final state is built with a WaitForSequenceEvaluatedStateCondition, so the cast
            // holds. A null condition throws before any command is queued.
            WaitForSequenceEvaluatedStateCondition stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException("stateCondition");

            ScanCurrentDevice(stateCondition);
        }

        /// <summary>
        /// Handles a candidate that already answered. It raises the start point by one, asks
        /// LineEngine.Devices for the next addressable short address from there, and probes that
        /// address.
        /// </summary>
        private void OnTransitionCheckNextShortAddressIsFree(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException("stateCondition");

            _lowestUnconflictedShortAddress++;
            _currentNewShortAddress = LineEngine.Devices.GetNextAdressableShortAddress(_currentProtocolType, _lowestUnconflictedShortAddress);

            ScanCurrentDevice(stateCondition);
        }

        /// <summary>
        /// Decides on the probe of the candidate short address. A candidate of 64 or more ends the
        /// pass. An errored probe counts as free, so the address is programmed. Collisions mean
        /// several devices answer at that address, so a set-short-address sequence aimed at it is
        /// queued and then the address is programmed. A clean answer, or no stored sequence, moves
        /// on to the next candidate.
        /// </summary>
        private TransitionEventArgs OnStateWaitForCheckShortAddressIsFree(object sender, StateEventArgs eventargs)
        {
            if (DoExitStateMachine)
                return new TransitionEventArgs((int)TransitionEvents.OnTerminate);

            // Example: when no addressable address is left, GetNextAdressableShortAddress yields
            // 255, the value SearchDevicesPresent also treats as none left. It fails this check,
            // and the pass terminates.
            if (_currentNewShortAddress >= 64)
                return new TransitionEventArgs((int)TransitionEvents.OnTerminate);

            WaitForSequenceEvaluatedStateCondition stateCondition = (WaitForSequenceEvaluatedStateCondition)eventargs.State.ActionStateCondition ?? throw new NullReferenceException("stateCondition");
            if (stateCondition.Sequence != null)
            {
                // An errored probe is taken as nobody answering at this address.
                if (stateCondition.Sequence.HasErrors)
                {
                    return new TransitionEventArgs((int)TransitionEvents.OnProgramShortAddress);
                }
                else if (stateCondition.Sequence.HasCollisions)
                {
                    // This sequence is not stored in the state condition, so its reply is never
                    // read. Programming follows whatever it returns.
                    switch (_currentProtocolType)
                    {
                        case DaliProtocolType.DaliStandard:
                            AddCommandSequence(new DaliStd1SetShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentNewShortAddress, DaliAddressType.Broadcast, 255));
                            break;
                        case DaliProtocolType.SyrovioInput:
                            AddCommandSequence(new DaliOsmSetShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentNewShortAddress, DaliAddressType.Broadcast, 255));
                            break;
                        case DaliProtocolType.DaliInput:
                            AddCommandSequence(new DaliInpSetShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentNewShortAddress, DaliAddressType.Broadcast, 255));
                            break;
                    }

                    return new TransitionEventArgs((int)TransitionEvents.OnProgramShortAddress);
                }
            }

            // One clean answer means the address is in use, so the next candidate is probed.
            return new TransitionEventArgs((int)TransitionEvents.OnCheckNextShortAddressIsFree);
        }

        /// <summary>
        /// Zeroes and then refills the three free counts from the device list, once per Start and
        /// before any bus traffic.
        /// </summary>
        private void OnTransitionCheckFreeShortAddresses(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            _freeBallastShortAddresses = 0;
            _freeSyrovioInputShortAddresses = 0;
            _freeDaliInputShortAddresses = 0;

            LineEngine.Devices.CountFreeShortAddresses(out _freeBallastShortAddresses, out _freeSyrovioInputShortAddresses, out _freeDaliInputShortAddresses);
        }

        /// <summary>
        /// Decides whether there is anything to address. Ballasts go ahead when a ballast short
        /// address is free. With none free in address-all mode, the protocol switches to SYROVIO or
        /// DALI inputs, whichever LineEngine.LineInputType names, if that kind has free addresses.
        /// Input-only runs need a free address of their own kind. Otherwise the machine returns to
        /// Idle without any bus traffic.
        /// </summary>
        private TransitionEventArgs OnStateCheckFreeShortAddresses(object sender, StateEventArgs eventargs)
        {
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    if (_freeBallastShortAddresses <= 0)
                    {
                        if (_addressAll)
                        {
                            switch (LineEngine.LineInputType)
                            {
                                case DaliLineInputType.Syrovio:
                                    if (_freeSyrovioInputShortAddresses > 0)
                                    {
                                        _currentProtocolType = DaliProtocolType.SyrovioInput;

                                        return new TransitionEventArgs((int)TransitionEvents.OnDisableSignaling);
                                    }
                                    break;

                                case DaliLineInputType.DALI:
                                    if (_freeDaliInputShortAddresses > 0)
                                    {
                                        _currentProtocolType = DaliProtocolType.DaliInput;

                                        return new TransitionEventArgs((int)TransitionEvents.OnDisableSignaling);
                                    }
                                    break;
                            }
                        }
                    }
                    else
                        return new TransitionEventArgs((int)TransitionEvents.OnDisableSignaling);
                    break;

                case DaliProtocolType.SyrovioInput:
                    if (_freeSyrovioInputShortAddresses > 0)
                        return new TransitionEventArgs((int)TransitionEvents.OnDisableSignaling);
                    break;

                case DaliProtocolType.DaliInput:
                    if (_freeDaliInputShortAddresses > 0)
                        return new TransitionEventArgs((int)TransitionEvents.OnDisableSignaling);
                    break;
            }

            return new TransitionEventArgs((int)TransitionEvents.OnIdle);
        }

        /// <summary>
        /// Queues a presence probe addressed to _currentNewShortAddress and stores it in the given
        /// condition. DALI inputs are probed with a number-of-instances query. A protocol value
        /// outside the three cases queues nothing and leaves the stored sequence unchanged.
        /// </summary>
        private void ScanCurrentDevice(WaitForSequenceEvaluatedStateCondition stateCondition)
        {
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    stateCondition.Sequence = new DaliStd1QueryControlGearPresentCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentNewShortAddress);
                    AddCommandSequence(stateCondition.Sequence);

                    break;

                case DaliProtocolType.SyrovioInput:
                    stateCondition.Sequence = new DaliOsmQueryControlGearPresentCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentNewShortAddress);
                    AddCommandSequence(stateCondition.Sequence);

                    break;

                case DaliProtocolType.DaliInput:
                    stateCondition.Sequence = new DaliInpQueryNumberOfInstancesCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentNewShortAddress);
                    AddCommandSequence(stateCondition.Sequence);

                    break;
            }
        }


        /// <summary>
        /// Restores the full range 0..0xFFFFFF and sets both search addresses to the top, so the
        /// next compare asks whether any device is still searchable at all. It also clears the
        /// candidate short address and marks the next search-address sequence as a fresh one.
        /// </summary>
        private void ResetSearchAndShortAddresses()
        {
            _lowerSearchAddress = 0;
            _upperSearchAddress = 0xFFFFFF;
            _currentSearchAddress = 0xFFFFFF;
            _nextSearchAddress = 0xFFFFFF;
            _currentNewShortAddress = 0;
            _initialiseSearchAddress = true;
        }

        /// <summary>
        /// Midpoint for the binary search. Example: lower 0x800000 and upper 0xFFFFFF give 0x800000
        /// + 0x7FFFFF / 2 = 0xBFFFFF. Lower can pass upper by one, and then the unsigned difference
        /// wraps to 0xFFFFFFFF. Example: lower 0x1000000 and upper 0xFFFFFF give 0x1000000 +
        /// 0x7FFFFFFF = 0x80FFFFFF, which NoSearchDevicesPresent reads as an exhausted range.
        /// </summary>
        private uint CalcSearchAddress()
        {
            return _lowerSearchAddress + ((_upperSearchAddress - _lowerSearchAddress) / 2); // calculates the middle between the high and the low address
        }

        private static void OnTransitionIdle(object sender, Transition transition, TransitionEventArgs eventargs)
        {
        }

        /// <summary>
        /// Queues the type query to the newly programmed short address, and WaitForReadDeviceType
        /// decodes the reply. DALI inputs get a number-of-instances query instead, and any reply to
        /// it maps to StdInput.
        /// </summary>
        private void OnTransitionReadDeviceType(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException("stateCondition");
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    stateCondition.Sequence = new DaliStd1QueryDeviceTypeCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentNewShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliProtocolType.SyrovioInput:
                    stateCondition.Sequence = new DaliOsmQueryPlugAndPlayTypeCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentNewShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliProtocolType.DaliInput:
                    stateCondition.Sequence = new DaliInpQueryNumberOfInstancesCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, _currentNewShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Queues a short-address query without an address argument. WaitForQueryShortAddress
        /// compares the decoded reply with _currentNewShortAddress to confirm that programming took
        /// effect.
        /// </summary>
        private void OnTransitionQueryShortAddress(object sender, Transition transition, TransitionEventArgs eventArgs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException("stateCondition");
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    stateCondition.Sequence = new DaliStd1QueryShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliProtocolType.SyrovioInput:
                    stateCondition.Sequence = new DaliOsmQueryShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliProtocolType.DaliInput:
                    stateCondition.Sequence = new DaliInpQueryShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }
        }

        private static void OnTransitionDoNothing(object sender, Transition transition, TransitionEventArgs eventargs)
        {
        }

        /* Transition method without the argument of the protocol type, because these type is defined as dali engine property in the sequence */
        private void OnTransitionEnableSignaling(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            // The command follows the line's input type, not _currentProtocolType. SYROVIO lines
            // get enable-all-signaling and DALI lines stop quiescent mode, while other input types
            // queue nothing. WaitForEnableSignaling never inspects the reply.
            WaitForSequenceEvaluatedStateCondition stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException("stateCondition");
            switch (LineEngine.LineInputType)
            {
                case DaliLineInputType.Syrovio:
                    stateCondition.Sequence = new DaliOsmEnableAllSignalingCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliLineInputType.DALI:
                    stateCondition.Sequence = new DaliInpStopQuiescentModeCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Sent once per Start, before the first Initialise, even for ballast-only runs. SYROVIO
        /// lines disable all signaling and DALI lines start quiescent mode.
        /// </summary>
        private void OnTransitionDisableSignaling(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException("stateCondition");
            switch (LineEngine.LineInputType)
            {
                case DaliLineInputType.Syrovio:
                    stateCondition.Sequence = new DaliOsmDisableAllSignalingCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliLineInputType.DALI:
                    stateCondition.Sequence = new DaliInpStartQuiescentModeCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Ends the session for the current protocol and logs it. It runs on every path into
        /// Terminate, before OnStateTerminate may switch protocol and initialise again.
        /// </summary>
        private void OnTransitionTerminate(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    AddCommandSequence(new DaliStd1TerminateCmdSeq(null, LineEngine.NextSequenceTransactionId));
                    _logbook.Info("Finish ballast addressing");
                    break;

                case DaliProtocolType.SyrovioInput:
                    AddCommandSequence(new DaliOsmTerminateCmdSeq(null, LineEngine.NextSequenceTransactionId));
                    _logbook.Info("Finish SYROVIO input addressing");
                    break;

                case DaliProtocolType.DaliInput:
                    AddCommandSequence(new DaliInpTerminateCmdSeq(null, LineEngine.NextSequenceTransactionId));
                    _logbook.Info("Finish DALI input addressing");
                    break;
            }
        }

        /// <summary>
        /// Reports progress as the number of known devices of this protocol out of 64, then
        /// withdraws the selected device so it stops answering later compares. It runs both after a
        /// device was registered and after one was given up.
        /// </summary>
        private void OnTransitionWithdrawDevice(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    LineEngine.FireLineEngineChangedEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.AddressingBallasts, new DaliLineEngineEventArgs.DaliLineProgress(LineEngine.Devices.CountDevicesByProtocolType(_currentProtocolType), 0, 64));
                    AddCommandSequence(new DaliStd1WithdrawCmdSeq(null, LineEngine.NextSequenceTransactionId));
                    break;

                case DaliProtocolType.SyrovioInput:
                    LineEngine.FireLineEngineChangedEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.AddressingSyrovioInputs, new DaliLineEngineEventArgs.DaliLineProgress(LineEngine.Devices.CountDevicesByProtocolType(_currentProtocolType), 0, 64));
                    AddCommandSequence(new DaliOsmWithdrawCmdSeq(null, LineEngine.NextSequenceTransactionId));
                    break;

                case DaliProtocolType.DaliInput:
                    LineEngine.FireLineEngineChangedEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.AddressingSyrovioInputs, new DaliLineEngineEventArgs.DaliLineProgress(LineEngine.Devices.CountDevicesByProtocolType(_currentProtocolType), 0, 64));
                    AddCommandSequence(new DaliInpWithdrawCmdSeq(null, LineEngine.NextSequenceTransactionId));
                    break;
            }
        }

        /// <summary>
        /// Re-sends Initialise with the run's target when the deadline expired mid-search, followed
        /// for inputs by the disable-signaling or quiescent command again. No Randomise is sent,
        /// and the search bounds are not touched, so the search carries on where it was.
        /// </summary>
        private void OnTransitionReInitialise(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    AddCommandSequence(new DaliStd1InitialiseCmdSeq(null, LineEngine.NextSequenceTransactionId, _initialiseAddressType, _initialiseShortAddress));
                    break;

                case DaliProtocolType.SyrovioInput:
                    AddCommandSequence(new DaliOsmInitialiseCmdSeq(null, LineEngine.NextSequenceTransactionId, _initialiseAddressType, _initialiseShortAddress));
                    AddCommandSequence(new DaliOsmDisableAllSignalingCmdSeq(null, LineEngine.NextSequenceTransactionId));
                    break;

                case DaliProtocolType.DaliInput:
                    AddCommandSequence(new DaliInpInitialiseCmdSeq(null, LineEngine.NextSequenceTransactionId, _initialiseAddressType, _initialiseShortAddress));
                    AddCommandSequence(new DaliInpStartQuiescentModeCmdSeq(null, LineEngine.NextSequenceTransactionId));
                    break;
            }
            // Moves the deadline 13 minutes past the current time.
            _nextInitialiseMicros = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 13);
        }

        /// <summary>
        /// Queues the program command with the candidate short address and counts the attempt.
        /// WaitForQueryShortAddress uses that count to choose between reprogramming and escalating.
        /// </summary>
        private void OnTransitionProgrammShortAddress(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    AddCommandSequence(new DaliStd1ProgramShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, _currentNewShortAddress));
                    break;

                case DaliProtocolType.SyrovioInput:
                    AddCommandSequence(new DaliOsmProgramShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, _currentNewShortAddress));
                    break;

                case DaliProtocolType.DaliInput:
                    AddCommandSequence(new DaliInpProgramShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, _currentNewShortAddress));
                    break;
            }
            _programShortAddressCounter++;
        }

        /// <summary>
        /// No device lies at or below the probed address, so the range now starts just above it.
        /// Example: with upper 0xFFFFFF, an unanswered probe at 0x7FFFFF gives lower 0x800000 and
        /// next 0xBFFFFF.
        /// </summary>
        private void OnTransitionNoCompareAnswer(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            _lowerSearchAddress = _currentSearchAddress + 1;
            _nextSearchAddress = CalcSearchAddress();
        }

        /// <summary>
        /// At least one device lies at or below the probed address, so the probe becomes the upper
        /// bound. When the probe already equals the lower bound, that random address is isolated
        /// and next is left as it is. Example: lower 5 and upper 6 give next 5, and a reply at 5
        /// isolates it.
        /// </summary>
        private void OnTransitionValidCompareAnswer(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            _upperSearchAddress = _currentSearchAddress;
            if (_currentSearchAddress == _lowerSearchAddress)/* only the last 2 addresses for the last ballast */
                return;
            _nextSearchAddress = CalcSearchAddress();
        }

        /// <summary>
        /// Queues a compare and stores it so WaitForCompareAnswer can read the reply byte and the
        /// collision flag.
        /// </summary>
        private void OnTransitionCompare(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException("stateCondition");
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    stateCondition.Sequence = new DaliStd1CompareCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliProtocolType.SyrovioInput:
                    stateCondition.Sequence = new DaliOsmCompareCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;

                case DaliProtocolType.DaliInput:
                    stateCondition.Sequence = new DaliInpCompareCmdSeq(null, LineEngine.NextSequenceTransactionId);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Queues the search address for the current protocol. Right after a reset the sequence
        /// gets only the new address, and later ones also get the previously sent address. The new
        /// address then becomes _currentSearchAddress, which the compare transitions work from.
        /// </summary>
        private void OnTransitionSetSearchAddress(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    if (_initialiseSearchAddress)
                    {
                        _initialiseSearchAddress = false;
                        AddCommandSequence(new DaliStd1SearchAddressCmdSeq((DaliBaseProperty)null, LineEngine.NextSequenceTransactionId, _nextSearchAddress));
                    }
                    else
                    {
                        AddCommandSequence(new DaliStd1SearchAddressCmdSeq((DaliBaseProperty)null, LineEngine.NextSequenceTransactionId, _nextSearchAddress, _currentSearchAddress));
                    }
                    break;

                case DaliProtocolType.SyrovioInput:
                    if (_initialiseSearchAddress)
                    {
                        _initialiseSearchAddress = false;
                        AddCommandSequence(new DaliOsmSearchAddressCmdSeq((DaliBaseProperty)null, LineEngine.NextSequenceTransactionId, _nextSearchAddress));
                    }
                    else
                    {
                        AddCommandSequence(new DaliOsmSearchAddressCmdSeq((DaliBaseProperty)null, LineEngine.NextSequenceTransactionId, _nextSearchAddress, _currentSearchAddress));
                    }
                    break;

                case DaliProtocolType.DaliInput:
                    if (_initialiseSearchAddress)
                    {
                        _initialiseSearchAddress = false;
                        AddCommandSequence(new DaliInpSearchAddressCmdSeq((DaliBaseProperty)null, LineEngine.NextSequenceTransactionId, _nextSearchAddress));
                    }
                    else
                    {
                        AddCommandSequence(new DaliInpSearchAddressCmdSeq((DaliBaseProperty)null, LineEngine.NextSequenceTransactionId, _nextSearchAddress, _currentSearchAddress));
                    }
                    break;
            }
            _currentSearchAddress = _nextSearchAddress;
        }

        /// <summary>
        /// Starts an addressing pass for _currentProtocolType. It refills the retry flag, zeroes
        /// the failure counter and the short-address start point, resets the search, updates the
        /// device list for the target, and queues a single sequence.
        /// </summary>
        private void OnTransitionInitialise(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            _retryCompareBeforeTerminate = _retryCompareBeforeTerminateInitial;
            _faildAddressingCounter = 0;
            _lowestUnconflictedShortAddress = 0;
            ResetSearchAndShortAddresses();

            // A Single target drops that short address from the device list. Broadcast marks every
            // device of this protocol unconfirmed and then re-evaluates them.
            switch (_initialiseAddressType)
            {
                case DaliAddressType.Single:
                    /* Remove the current short address */
                    LineEngine.Devices.RemoveByShortAddress(_currentProtocolType, _initialiseShortAddress, true);
                    break;

                case DaliAddressType.Broadcast:
                    LineEngine.Devices.SetIsScanConfirmedByProtocolType(_currentProtocolType, false);
                    LineEngine.Devices.EvaluateIsScanConfirmed(_currentProtocolType);
                    break;
            }

            // One combined sequence. For Broadcast or Single, DTR0 is first loaded with 255 and
            // stored as the short address of every device or of the one target. Terminate,
            // Initialise with the run's target, and Randomise follow in every case.
            DaliCommandSequence seq = new DaliCommandSequence(null, LineEngine.NextSequenceTransactionId, null);

            switch (_currentProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    {
                        switch (_initialiseAddressType)
                        {
                            case DaliAddressType.Broadcast:
                                _logbook.Info("Start addressing all Ballast Devices on Line '" + LineEngine.DisplayName + "'");
                                seq.Add(new Std1Dtr0(255));
                                seq.Add(new Std1SetShortAddressFromDtr0(DaliAddressType.Broadcast, 255));
                                break;

                            case DaliAddressType.Single:
                                _logbook.Info("Start addressing single Ballast Device #" + _initialiseShortAddress.ToString() + " on Line '" + LineEngine.DisplayName + "'");
                                seq.Add(new Std1Dtr0(255));
                                seq.Add(new Std1SetShortAddressFromDtr0(DaliAddressType.Single, _initialiseShortAddress));
                                break;

                            case DaliAddressType.DaliAddressTypeRandom:
                                _logbook.Info("Start addressing unaddressed Ballast Devices on Line '" + LineEngine.DisplayName + "'");
                                break;
                        }
                        // Terminate first ends any earlier session. Randomise then gives the
                        // initialised devices the random addresses that the search probes.
                        seq.Add(new Std1Terminate());
                        seq.Add(new Std1Initialise(_initialiseAddressType, _initialiseShortAddress));
                        seq.Add(new Std1Randomise());
                        AddCommandSequence(seq);
                        break;
                    }
                case DaliProtocolType.SyrovioInput:
                    {
                        switch (_initialiseAddressType)
                        {
                            case DaliAddressType.Broadcast:
                                _logbook.Info("Start Addressing all SYROVIO Input Devices on Line '" + LineEngine.DisplayName + "'");
                                seq.Add(new OsmDtr0(255));
                                seq.Add(new OsmStoreDtr0AsShortAddress(DaliAddressType.Broadcast, 255));
                                break;

                            case DaliAddressType.Single:
                                _logbook.Info("Start Addressing single SYROVIO Input Device #" + _initialiseShortAddress.ToString() + " on Line '" + LineEngine.DisplayName + "'");
                                seq.Add(new OsmDtr0(255));
                                seq.Add(new OsmStoreDtr0AsShortAddress(DaliAddressType.Single, _initialiseShortAddress));
                                break;

                            case DaliAddressType.DaliAddressTypeRandom:
                                _logbook.Info("Start Addressing unaddressed SYROVIO Input Devices on Line '" + LineEngine.DisplayName + "'");
                                break;
                        }
                        // Same order as for ballasts, using the SYROVIO commands.
                        seq.Add(new OsmTerminate());
                        seq.Add(new OsmInitialise(_initialiseAddressType, _initialiseShortAddress));
                        seq.Add(new OsmRandomise());
                        AddCommandSequence(seq);
                        break;
                    }
                case DaliProtocolType.DaliInput:
                    {
                        switch (_initialiseAddressType)
                        {
                            case DaliAddressType.Broadcast:
                                _logbook.Info("Start Addressing all DALI Input Devices on Line '" + LineEngine.DisplayName + "'");
                                seq.Add(new InpDtr0(255));
                                seq.Add(new InpSetShortAddressByDtr0(DaliAddressType.Broadcast, 255));
                                break;

                            case DaliAddressType.Single:
                                _logbook.Info("Start Addressing single DALI Input Device #" + _initialiseShortAddress.ToString() + " on Line '" + LineEngine.DisplayName + "'");
                                seq.Add(new InpDtr0(255));
                                seq.Add(new InpSetShortAddressByDtr0(DaliAddressType.Single, _initialiseShortAddress));
                                break;

                            case DaliAddressType.DaliAddressTypeRandom:
                                _logbook.Info("Start Addressing unaddressed DALI Input Devices on Line '" + LineEngine.DisplayName + "'");
                                break;
                        }
                        // Same order again, using the DALI input commands.
                        seq.Add(new InpTerminate());
                        seq.Add(new InpInitialise(_initialiseAddressType, _initialiseShortAddress));
                        seq.Add(new InpRandomise());
                        AddCommandSequence(seq);
                        break;
                    }
            }

            // Starts the deadline that OnStateSetSearchAddress checks.
            _nextInitialiseMicros = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 13);
        }

        /* *************************
         * State methods and Action *
         * ************************ */


        private static TransitionEventArgs OnStateIdle(object sender, StateEventArgs eventargs)
        {
            //wait for an end event ...
            return null; /* Do nothing */
        }

        /// <summary>
        /// Returns to Idle without inspecting the enable reply.
        /// </summary>
        private static TransitionEventArgs OnStateWaitForEnableSignaling(object sender, StateEventArgs eventargs)
        {
            return new TransitionEventArgs((int)TransitionEvents.OnIdle);
        }

        /// <summary>
        /// Moves on to Initialise once the condition releases, without inspecting the disable
        /// reply.
        /// </summary>
        private static TransitionEventArgs OnStateWaitForDisableSignaling(object sender, StateEventArgs eventargs) /* initialise state */
        {
            return new TransitionEventArgs((int)TransitionEvents.OnInitialise);
        }

        /// <summary>
        /// A non-zero reply byte or a collision counts as an answer, unless the sequence reports
        /// errors. A missing sequence, errors, or a zero byte without a collision all count as no
        /// answer. A collision still shows that at least one device is at or below the probe.
        /// </summary>
        private static TransitionEventArgs OnStateWaitForCompareAnswer(object sender, StateEventArgs eventargs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = (WaitForSequenceEvaluatedStateCondition)eventargs.State.ActionStateCondition ?? throw new NullReferenceException("stateCondition");
            if (stateCondition.Sequence != null)
            {
                if (stateCondition.Sequence.QueryResultByte != 0 || stateCondition.Sequence.HasCollisions)
                {
                    if (stateCondition.Sequence.HasErrors == false)
                    {
                        return new TransitionEventArgs((int)TransitionEvents.OnValidCompareAnswer);
                    }
                }
            }
            return new TransitionEventArgs((int)TransitionEvents.OnNoCompareAnswer);
        }

        /// <summary>
        /// Sends the first search address once the delay condition releases.
        /// </summary>
        private static TransitionEventArgs OnStateWaitForInitialiseDelay(object sender, StateEventArgs eventargs) /* initialise state */
        {
            return new TransitionEventArgs((int)TransitionEvents.OnSetSearchAddress);
        }

        /// <summary>
        /// Ends a protocol's pass. An exit request goes straight to enabling signaling. In
        /// address-all mode after ballasts, the protocol switches to the line's input kind if that
        /// kind had free addresses, and Initialise starts a new pass. Because only DaliStandard is
        /// checked, inputs follow ballasts at most once. Otherwise signaling is re-enabled and the
        /// machine goes back to Idle.
        /// </summary>
        private TransitionEventArgs OnStateTerminate(object sender, StateEventArgs eventargs)
        {
            if (DoExitStateMachine)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnEnableSignaling);
            }

            if (_addressAll && _currentProtocolType == DaliProtocolType.DaliStandard)
            {
                switch (LineEngine.LineInputType)
                {
                    case DaliLineInputType.Syrovio:
                        if (_freeSyrovioInputShortAddresses > 0)
                        {
                            _currentProtocolType = DaliProtocolType.SyrovioInput;

                            return new TransitionEventArgs((int)TransitionEvents.OnInitialise);
                        }
                        break;

                    case DaliLineInputType.DALI:
                        if (_freeDaliInputShortAddresses > 0)
                        {
                            _currentProtocolType = DaliProtocolType.DaliInput;

                            return new TransitionEventArgs((int)TransitionEvents.OnInitialise);
                        }
                        break;
                }
            }

            return new TransitionEventArgs((int)TransitionEvents.OnEnableSignaling);
        }

        /// <summary>
        /// Restarts the search from the full range. The withdrawn device no longer answers
        /// compares, so the next pass finds the next lowest random address.
        /// </summary>
        private TransitionEventArgs OnStateWithdrawDevice(object sender, StateEventArgs eventargs)
        {
            ResetSearchAndShortAddresses();
            return new TransitionEventArgs((int)TransitionEvents.OnSetSearchAddress);
        }

        /// <summary>
        /// Checks that programming worked. A decoded address that matches moves on to reading the
        /// type. Otherwise programming is repeated until two attempts have been counted, and after
        /// that failures escalate. A stored sequence that is missing or errored counts as a failed
        /// check, because the null-conditional comparison is then not true.
        /// </summary>
        private TransitionEventArgs OnStateWaitForQueryShortAddress(object sender, StateEventArgs eventargs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = (WaitForSequenceEvaluatedStateCondition)eventargs.State.ActionStateCondition ?? throw new NullReferenceException("stateCondition");

            if (stateCondition.Sequence?.HasErrors == false)
            {
                byte shortAddress = 0;

                switch (_currentProtocolType)
                {
                    case DaliProtocolType.DaliStandard:
                    case DaliProtocolType.SyrovioInput:
                        // For ballasts and SYROVIO inputs, a zero reply byte is rejected before
                        // decoding. The decoded address must also equal the one just programmed.
                        if (stateCondition.Sequence.QueryResultByte > 0 && DaliCommand.ExtractBallastShortAddressFromQueryResult(stateCondition.Sequence.QueryResultByte, ref shortAddress) && shortAddress == _currentNewShortAddress)
                        {
                            return new TransitionEventArgs((int)TransitionEvents.OnReadDeviceType);
                        }
                        break;

                    case DaliProtocolType.DaliInput:
                        // For DALI inputs no zero-byte pre-check is applied; only the decoder's
                        // result and the address match decide.
                        if (DaliCommand.ExtractStdInputShortAddressFromQueryResult(stateCondition.Sequence.QueryResultByte, ref shortAddress) && shortAddress == _currentNewShortAddress)
                        {
                            return new TransitionEventArgs((int)TransitionEvents.OnReadDeviceType);
                        }
                        break;
                }
            }

            // Example: program (count 1), mismatch, program again (count 2), mismatch.
            // _faildAddressingCounter goes from 0 to 1 and the search restarts. If the device
            // fails twice again, the counter goes back to 0 and the device is withdrawn with its
            // search address recorded.
            if (_programShortAddressCounter >= 2)
            {
                if (_faildAddressingCounter < 1)
                {
                    _faildAddressingCounter++;
                    ResetSearchAndShortAddresses();
                    return new TransitionEventArgs((int)TransitionEvents.OnSetSearchAddress);
                }
                _faildAddressingCounter = 0;
                // A second give-up at the same random address aborts the whole pass instead of
                // withdrawing again.
                if (_lastMultipleFailedSearchAddress != UInt32.MaxValue && _lastMultipleFailedSearchAddress == _currentSearchAddress)
                {
                    switch (_currentProtocolType)
                    {
                        case DaliProtocolType.DaliStandard:
                            // The random address prints as at least three hex digits, padded to
                            // six. Example: 0x1A2 gives "0001A2".
                            _logbook.Error("Abort Ballast addressing because there are massive problems on addressing the ballast with random address #0x" + _currentSearchAddress.ToString("X3").PadLeft(6, '0') + " to  short address #" + _currentNewShortAddress.ToString());
                            break;

                        case DaliProtocolType.SyrovioInput:
                            _logbook.Error("Abort SYROVIO input addressing because there are massive problems on addressing the input with random address #0x" + _currentSearchAddress.ToString("X3").PadLeft(6, '0') + " to  short address #" + _currentNewShortAddress.ToString());
                            break;

                        case DaliProtocolType.DaliInput:
                            _logbook.Error("Abort DALI input addressing because there are massive problems on addressing the input with random address #0x" + _currentSearchAddress.ToString("X3").PadLeft(6, '0') + " to  short address #" + _currentNewShortAddress.ToString());
                            break;
                    }
                    return new TransitionEventArgs((int)TransitionEvents.OnTerminate);
                }
                else
                {
                    // Remembered so that a repeated failure at this random address aborts the
                    // pass.
                    _lastMultipleFailedSearchAddress = _currentSearchAddress;
                    switch (_currentProtocolType)
                    {
                        case DaliProtocolType.DaliStandard:
                            _logbook.Error("Problems on addressing the ballast with random address #0x" + _currentSearchAddress.ToString("X3").PadLeft(6, '0') + " to  short address #" + _currentNewShortAddress.ToString());
                            break;

                        case DaliProtocolType.SyrovioInput:
                            _logbook.Error("Problems on addressing the SYROVIO input with random address #0x" + _currentSearchAddress.ToString("X3").PadLeft(6, '0') + " to  short address #" + _currentNewShortAddress.ToString());
                            break;

                        case DaliProtocolType.DaliInput:
                            _logbook.Error("Problems on addressing the DALI input with random address #0x" + _currentSearchAddress.ToString("X3").PadLeft(6, '0') + " to  short address #" + _currentNewShortAddress.ToString());
                            break;
                    }
                    return new TransitionEventArgs((int)TransitionEvents.OnWithdrawDevice);
                }
            }

            return new TransitionEventArgs((int)TransitionEvents.OnProgramShortAddress);
        }

        /// <summary>
        /// Always moves on to querying the short address just sent.
        /// </summary>
        private static TransitionEventArgs OnStateProgrammShortAddress(object sender, StateEventArgs eventargs)
        {
            return new TransitionEventArgs((int)TransitionEvents.OnQueryShortAddress);
        }

        /// <summary>
        /// Continues the search while next is still a 24-bit address. Once the range is exhausted,
        /// one extra full pass may run if the retry flag is still set, and after that the pass
        /// terminates. An exit request terminates at once.
        /// </summary>
        private TransitionEventArgs OnStateNoSearchDevicesPresent(object sender, StateEventArgs eventargs)
        {
            if (DoExitStateMachine)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnTerminate);
            }

            // While lower does not exceed upper, next stays within the range. Once lower passes
            // upper, CalcSearchAddress wraps above 0xFFFFFF and this test fails.
            if (_nextSearchAddress >= _lowerSearchAddress && _nextSearchAddress <= 0xFFFFFF)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnSetSearchAddress);
            }
            else if (_retryCompareBeforeTerminate == true) /* only go here once to ensure that a just withdrawn ballast did not response on slow query shortaddress */
            {
                _retryCompareBeforeTerminate = false;
                ResetSearchAndShortAddresses();
                return new TransitionEventArgs((int)TransitionEvents.OnSetSearchAddress);
            }
            /* default terminate */
            return new TransitionEventArgs((int)TransitionEvents.OnTerminate);
        }

        /// <summary>
        /// A reply came, so the retry flag is refilled. If the probe equals the lower bound, the
        /// device is isolated: a candidate short address is taken from the device list, 255 ends
        /// the pass, and otherwise the candidate is probed first or programmed directly. If the
        /// device is not yet isolated, the search continues with the new midpoint.
        /// </summary>
        private TransitionEventArgs OnStateSearchDevicesPresent(object sender, StateEventArgs eventargs)
        {
            if (DoExitStateMachine)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnTerminate);
            }

            _retryCompareBeforeTerminate = _retryCompareBeforeTerminateInitial;
            /* programm the current ballast ? */
            if (_currentSearchAddress == _lowerSearchAddress)
            {
                _currentNewShortAddress = LineEngine.Devices.GetNextAdressableShortAddress(_currentProtocolType, _lowestUnconflictedShortAddress);
                if (_currentNewShortAddress == 255)
                    return new TransitionEventArgs((int)TransitionEvents.OnTerminate);

                // Each isolated device starts with a program count of zero.
                _programShortAddressCounter = 0;
                if (_doCheckShortAddressIsFreeForProgramming)
                {
                    return new TransitionEventArgs((int)TransitionEvents.OnCheckCurrentShortAddressIsFree);
                }
                else
                {
                    return new TransitionEventArgs((int)TransitionEvents.OnProgramShortAddress);
                }
            }
            return new TransitionEventArgs((int)TransitionEvents.OnSetSearchAddress);
        }

        private static TransitionEventArgs OnStateWaitForReInitialiseDelay(object sender, StateEventArgs eventargs) /* initialise state */
        {
            return new TransitionEventArgs((int)TransitionEvents.OnDoNothing);
        }

        /// <summary>
        /// Every search address is followed by a compare. If the initialise deadline has passed,
        /// ReInitialise runs first and this state is entered again with a fresh deadline.
        /// </summary>
        private TransitionEventArgs OnStateSetSearchAddress(object sender, StateEventArgs eventargs)
        {
            if (_nextInitialiseMicros < HighResolutionCounter.Microseconds)
            {
                return new TransitionEventArgs((int)TransitionEvents.OnReInitialise);
            }
            else
            {
                return new TransitionEventArgs((int)TransitionEvents.OnCompare);
            }
        }

        /// <summary>
        /// Registers the device if the reply had no collisions and maps to a defined type. The
        /// record uses the new short address, the random address it was found at, this line's Id
        /// and Online. A missing sequence registers nothing. Every path then withdraws the device.
        /// </summary>
        private TransitionEventArgs OnStateWaitForReadDeviceType(object sender, StateEventArgs eventargs)
        {
            WaitForSequenceEvaluatedStateCondition stateCondition = (WaitForSequenceEvaluatedStateCondition)eventargs.State.ActionStateCondition ?? throw new NullReferenceException("stateCondition");

            if (stateCondition.Sequence?.HasCollisions == false)
            {
                switch (_currentProtocolType)
                {
                    case DaliProtocolType.DaliStandard:
                        // For ballasts only the collision flag is checked, and every byte maps to
                        // Ballast, so any collision-free reply adds a device.
                        byte rawStdBallastDeviceType = (byte)stateCondition.Sequence.QueryResultByte;
                        DaliDeviceType stdBallastDeviceType = DaliDeviceAddressProcessor.GetDeviceTypeFromRawDeviceTypeByte(_currentProtocolType, rawStdBallastDeviceType);
                        if (stdBallastDeviceType != DaliDeviceType.Undefined)
                        {
                            LineEngine.Devices.Add(new DaliRealBallast(_currentNewShortAddress, _currentSearchAddress, LineEngine.Id, DaliDeviceState.Online,
                                false, false, stdBallastDeviceType));
                        }
                        break;

                    case DaliProtocolType.SyrovioInput:
                        if (!stateCondition.Sequence.HasErrors)
                        {
                            // For SYROVIO inputs only raw types 1, 2 and 3 map to a device type. Any
                            // other value yields Undefined and nothing is added.
                            byte rawOsmInputDeviceType = (byte)stateCondition.Sequence.QueryResultByte;
                            DaliDeviceType SyrovioInputDeviceType = DaliDeviceAddressProcessor.GetDeviceTypeFromRawDeviceTypeByte(_currentProtocolType, rawOsmInputDeviceType);
                            if (SyrovioInputDeviceType != DaliDeviceType.Undefined)
                            {
                                LineEngine.Devices.Add(new DaliRealOsmInput(_currentNewShortAddress, _currentSearchAddress, LineEngine.Id, DaliDeviceState.Online,
                                    false, false, SyrovioInputDeviceType));
                            }
                        }
                        break;

                    case DaliProtocolType.DaliInput:
                        if (!stateCondition.Sequence.HasErrors)
                        {
                            // DaliInput maps every byte to StdInput, so any error-free,
                            // collision-free reply adds a device.
                            byte rawInputDeviceType = (byte)stateCondition.Sequence.QueryResultByte;
                            DaliDeviceType inputDeviceType = DaliDeviceAddressProcessor.GetDeviceTypeFromRawDeviceTypeByte(_currentProtocolType, rawInputDeviceType);
                            if (inputDeviceType != DaliDeviceType.Undefined)
                            {
                                LineEngine.Devices.Add(new DaliRealStdInput(_currentNewShortAddress, _currentSearchAddress, LineEngine.Id, DaliDeviceState.Online,
                                    false, false, inputDeviceType, new byte[0]));
                            }
                        }
                        break;
                }
            }

            return new TransitionEventArgs((int)TransitionEvents.OnWithdrawDevice);
        }
    }
}

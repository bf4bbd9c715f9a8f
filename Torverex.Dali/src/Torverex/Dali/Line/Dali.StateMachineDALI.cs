/*
 * Runs DALI addressing as an event-driven state machine: after checking for devices and entering
 * quiescent mode, it resets and randomizes the devices, then binary-searches the 24-bit random
 * address space with compare queries to isolate one device at a time. Each isolated device gets a
 * free short address that is programmed, read back, typed and, when its type maps, registered,
 * then withdrawn before the search restarts. Enter_* actions send the DALI1 or DALI2 commands and
 * set the shared fields; On* predicates read those fields and sequence results to return the next
 * event. A DALI1 pass can be followed by a DALI2 pass.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using log4net;

namespace Torverex.Dali.Line
{
    /// <summary>
    /// Built on a DaliLineEngine, whose Socket carries every command sequence and whose Devices
    /// list counts devices, supplies free short addresses and receives the devices found.
    /// </summary>
    internal sealed class StateMachineDALI : StateMachine
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ILog));
        #region Static Members
        /// <summary>
        /// Key name value that contains the protocol mode for DALI line. 
        /// </summary>
        /// <remarks>If this is not included, the DALI line with use the expected protocol.</remarks>
        public static string PROTOCOL = "PROTOCOL";
        /// <summary>
        /// Key name value that enables one more search pass when the search ends without a device.
        /// </summary>
        public static string USE_RANDOM = "USE_RANDOM";
        /// <summary>
        /// Key name value for the addressing type. Values are: None, Short, Broadcast
        /// </summary>
        public static string ADDRESS_TYPE = "ADDRESS_TYPE";
        /// <summary>
        /// Key name value for the address.
        /// </summary>
        public static string ADDRESS = "ADDRESS";
        /// <summary>
        /// Key name value that enables querying a short address before it is programmed.
        /// </summary>
        public static string DEVICE_SEARCH = "DEVICE_SEARCH";

        /// <summary>
        /// Values of the PROTOCOL key that Start compares against.
        /// </summary>
        private const string DALI1 = "DALI1";
        private const string DALI2 = "DALI2";
        #endregion

        /// <summary>
        /// Sets the values Start keeps when given null properties: DALI1 without double query, no
        /// address type with address 255, and one extra empty-search retry allowed.
        /// _lastFailedRandomAddress starts at UInt32.MaxValue, which OnVerify treats as no earlier
        /// failed device.
        /// </summary>
        internal StateMachineDALI(DaliLineEngine lineEngine)
            : base("DALI", lineEngine)
        {
            _timeOut = 0;
            _shortAddress = 0;
            _shortAddressOffset = 0;
            _numRandomFailures = 0;
            _lastFailedRandomAddress = UInt32.MaxValue;
            _protocol = DaliProtocolType.DaliStandard;
            _usingDoubleQuery = false;
            _addressType = DaliAddressType.None;
            _address = 255;
            _initRandom = true;
            _broadCast = true;
            _useRandom = _broadCast;
        }
        #region Overrides of StateMachine
        /// <summary>
        /// Copies the options into fields, then sends START_MACHINE and runs the machine; with null
        /// properties the current field values are used unchanged.
        /// </summary>
        public override void Start(MachineDescriptorDictionary properties)
        {
            if (properties != null)
            {
                // A missing key gives null, which matches neither constant and falls to the
                // double-query branch.
                var protocol = (string)(properties.ContainsKey(StateMachineDALI.PROTOCOL) ? properties[StateMachineDALI.PROTOCOL] : null);
                if (protocol == StateMachineDALI.DALI1)
                {
                    _usingDoubleQuery = false;
                    _protocol = DaliProtocolType.DaliStandard;
                }
                else if (protocol == StateMachineDALI.DALI2)
                {
                    _usingDoubleQuery = false;
                    _protocol = DaliProtocolType.Dali2;
                }
                else
                {
                    // Double query: start with DALI1 and let OnCheckLine or OnTerminate move to
                    // DALI2 when the device list holds DALI2 devices.
                    _usingDoubleQuery = true;
                    _protocol = DaliProtocolType.DaliStandard;
                }

                if (properties.ContainsKey(StateMachineDALI.USE_RANDOM))
                {
                    // The USE_RANDOM value lands in _broadCast, which Initialize and OnCompareYes
                    // copy into _useRandom to allow one extra full search after a search that
                    // finds nothing.
                    _broadCast = (bool)properties[StateMachineDALI.USE_RANDOM];
                }
                else
                {
                    _broadCast = true;
                }

                _startQuery = (bool)(properties.ContainsKey(StateMachineDALI.DEVICE_SEARCH) ? properties[StateMachineDALI.DEVICE_SEARCH] : false);

                _addressType = (DaliAddressType)(properties.ContainsKey(StateMachineDALI.ADDRESS_TYPE) ? properties[StateMachineDALI.ADDRESS_TYPE] : DaliAddressType.None);

                // Set to 0 first, so an address type outside the three cases leaves 0.
                _address = 0;
                // None, and Single without an ADDRESS key, both end with 255; Broadcast uses 0.
                switch (_addressType)
                {
                    case DaliAddressType.None:
                        _address = byte.MaxValue;
                        break;
                    case DaliAddressType.Single:
                        _address = (byte)(properties.ContainsKey(StateMachineDALI.ADDRESS) ? properties[StateMachineDALI.ADDRESS] : byte.MaxValue);
                        break;
                    case DaliAddressType.Broadcast:
                        _address = 0;
                        break;
                    default:
                        break;
                }

            }
            // From Idle this event leads to CheckLine, whose entry action counts the devices on
            // the line.
            SendEvent(this, new MachineEvent((int)DaliEvents.START_MACHINE, null));
            Run();
        }

        /// <summary>
        /// Builds the states and transitions and returns Idle as the start state. Initialize and
        /// Reinitialize get a timed condition; Compare and the query states get a sequence
        /// condition that their entry action fills with the running sequence, which the state's
        /// predicate then reads. Compare uses 60 ms and the other sequence conditions 50 ms.
        /// </summary>
        protected override State CreateTransitionTable()
        {
            var idleST = new State("Idle", new StatePredicate(OnIdle));
            var checkLineST = new State("CheckLine", new StatePredicate(OnCheckLine));
            var quiescentST = new State("Quiescent", new StatePredicate(OnQuiescent));
            var finishST = new State("Finish", new StatePredicate(OnFinish));
            var initializeST = new State("Initialize", new StatePredicate(OnInitialize));
            var searchST = new State("Search", new StatePredicate(OnSearch));
            var reinitializeST = new State("Reinitialize", new StatePredicate(OnReinitialize));
            var compareST = new State("Compare", new StatePredicate(OnCompare));
            var compareYesST = new State("CompareYes", new StatePredicate(OnCompareYes));
            var compareNoST = new State("CompareNo", new StatePredicate(OnCompareNo));
            var programST = new State("ProgramShortAddress", new StatePredicate(OnProgram));
            var verifyST = new State("VerifyShortAddress", new StatePredicate(OnVerify));
            var withdrawST = new State("Withdraw", new StatePredicate(OnWithdraw));
            var deviceTypeST = new State("QueryDeviceType", new StatePredicate(OnDeviceType));
            var checkAddressST = new State("CheckShortAddress", new StatePredicate(OnCheckAddress));
            var terminateST = new State("Terminate", new StatePredicate(OnTerminate));

            initializeST.ActionStateCondition = new TimedStateCondition("Initialize", initializeST, 100L); //100 ms minimum
            reinitializeST.ActionStateCondition = new TimedStateCondition("ReinitializeWait", reinitializeST, 100L);
            compareST.ActionStateCondition = new SequenceCondition("Compare", compareST, this, 60L);
            verifyST.ActionStateCondition = new SequenceCondition("QueryShortAddress", verifyST, this, 50L);
            quiescentST.ActionStateCondition = new SequenceCondition("Quiescent", quiescentST, this, 50L);
            finishST.ActionStateCondition = new SequenceCondition("Finish", finishST, this, 50L);
            deviceTypeST.ActionStateCondition = new SequenceCondition("QueryDeviceType", deviceTypeST, this, 50L);
            checkAddressST.ActionStateCondition = new SequenceCondition("CheckShortAddress", checkAddressST, this, 50L);

            // Idle is also the machine's idle state, which Finish and a line without devices
            // return to.
            base.IdleState = idleST;

            var forIdleSTAction = new TransitionAction(Enter_Idle);
            var forCheckLineSTAction = new TransitionAction(this.Enter_CheckLine);
            var forQuiescentSTAction = new TransitionAction(this.Enter_Quiescent);
            var forFinishSTAction = new TransitionAction(this.Enter_Finish);
            var forInitializeSTAction = new TransitionAction(this.Enter_Initialize);
            var forSearchSTAction = new TransitionAction(this.Enter_Search);
            var forCompareSTAction = new TransitionAction(this.Enter_Compare);
            var forCompareYesSTAction = new TransitionAction(this.Enter_CompareYes);
            var forCompareNoSTAction = new TransitionAction(this.Enter_CompareNo);
            var forProgramSTAction = new TransitionAction(this.Enter_Program);
            var forVerifySTAction = new TransitionAction(this.Enter_Verify);
            var forReinitializeSTAction = new TransitionAction(this.Enter_Reinitialize);
            var forWithdrawSTAction = new TransitionAction(this.Enter_Withdraw);
            var forDeviceTypeSTAction = new TransitionAction(this.Enter_DeviceType);
            var forTerminateSTAction = new TransitionAction(this.Enter_Terminate);
            var forResumeSearchSTAction = new TransitionAction(Enter_ResumeSearch);
            var forCheckAddressSTAction = new TransitionAction(this.Enter_CheckAddress);
            var forNextAddressSTAction = new TransitionAction(this.Enter_NextAddress);

            // Cleared before adding, so calling this again does not duplicate transitions.
            Transitions.Clear();
            // Line check: START_MACHINE from Idle counts devices, then CheckLine proceeds to
            // Quiescent or drops back to Idle.
            Transitions.Add(new Transition(idleST, new MachineEvent((int)DaliEvents.START_MACHINE, null), forCheckLineSTAction, checkLineST));
            Transitions.Add(new Transition(checkLineST, new MachineEvent((int)DaliEvents.START_MACHINE, null), forQuiescentSTAction, quiescentST));
            Transitions.Add(new Transition(checkLineST, new MachineEvent((int)DaliEvents.IDLE, null), forIdleSTAction, idleST));
            // Quiescent always leads to Initialize, which resets, initializes and randomizes the
            // devices before the first search.
            Transitions.Add(new Transition(quiescentST, new MachineEvent((int)DaliEvents.INITIALIZE, null), forInitializeSTAction, initializeST));
            Transitions.Add(new Transition(finishST, new MachineEvent((int)DaliEvents.IDLE, null), forIdleSTAction, idleST));
            Transitions.Add(new Transition(initializeST, new MachineEvent((int)DaliEvents.SEARCH, null), forSearchSTAction, searchST));
            // Search loop: Search sends a search address and Compare asks whether any device's
            // random address lies at or below it. A passed 13-minute deadline sends Search through
            // Reinitialize and back without touching the search bounds.
            Transitions.Add(new Transition(searchST, new MachineEvent((int)DaliEvents.TIME_OUT, null), forReinitializeSTAction, reinitializeST));
            Transitions.Add(new Transition(searchST, new MachineEvent((int)DaliEvents.COMPARE, null), forCompareSTAction, compareST));
            Transitions.Add(new Transition(reinitializeST, new MachineEvent((int)DaliEvents.REINITIALIZED, null), forResumeSearchSTAction, searchST));
            // CompareYes and CompareNo narrow the bounds and then search again or terminate; once
            // one address remains, CompareYes programs or checks a short address.
            Transitions.Add(new Transition(compareST, new MachineEvent((int)DaliEvents.COMPARE_YES, null), forCompareYesSTAction, compareYesST));
            Transitions.Add(new Transition(compareST, new MachineEvent((int)DaliEvents.COMPARE_NO, null), forCompareNoSTAction, compareNoST));
            Transitions.Add(new Transition(compareYesST, new MachineEvent((int)DaliEvents.SEARCH, null), forSearchSTAction, searchST));
            Transitions.Add(new Transition(compareYesST, new MachineEvent((int)DaliEvents.TERMINATE, null), forTerminateSTAction, terminateST));
            Transitions.Add(new Transition(compareYesST, new MachineEvent((int)DaliEvents.PROGRAM_SHORT_ADDRESS, null), forProgramSTAction, programST));
            Transitions.Add(new Transition(compareYesST, new MachineEvent((int)DaliEvents.CHECK_SHORT_ADDRESS, null), forCheckAddressSTAction, checkAddressST));
            Transitions.Add(new Transition(compareNoST, new MachineEvent((int)DaliEvents.SEARCH, null), forSearchSTAction, searchST));
            Transitions.Add(new Transition(compareNoST, new MachineEvent((int)DaliEvents.TERMINATE, null), forTerminateSTAction, terminateST));
            // Programming loop: program, read back in Verify, then type the device, program again,
            // restart the search, withdraw or terminate, depending on the read-back and the retry
            // counters.
            Transitions.Add(new Transition(programST, new MachineEvent((int)DaliEvents.QUERY_SHORT_ADDRESS, null), forVerifySTAction, verifyST));
            Transitions.Add(new Transition(verifyST, new MachineEvent((int)DaliEvents.QUERY_DEVICE_TYPE, null), forDeviceTypeSTAction, deviceTypeST));
            Transitions.Add(new Transition(verifyST, new MachineEvent((int)DaliEvents.SEARCH, null), forSearchSTAction, searchST));
            Transitions.Add(new Transition(verifyST, new MachineEvent((int)DaliEvents.PROGRAM_SHORT_ADDRESS, null), forProgramSTAction, programST));
            Transitions.Add(new Transition(verifyST, new MachineEvent((int)DaliEvents.WITHDRAW, null), forWithdrawSTAction, withdrawST));
            Transitions.Add(new Transition(verifyST, new MachineEvent((int)DaliEvents.TERMINATE, null), forTerminateSTAction, terminateST));
            Transitions.Add(new Transition(withdrawST, new MachineEvent((int)DaliEvents.SEARCH, null), forSearchSTAction, searchST));
            Transitions.Add(new Transition(deviceTypeST, new MachineEvent((int)DaliEvents.WITHDRAW, null), forWithdrawSTAction, withdrawST));
            // CheckShortAddress loops on itself through NEXT_SHORT_ADDRESS, querying the next free
            // candidate each time until it programs one or terminates.
            Transitions.Add(new Transition(checkAddressST, new MachineEvent((int)DaliEvents.NEXT_SHORT_ADDRESS, null), forNextAddressSTAction, checkAddressST));
            Transitions.Add(new Transition(checkAddressST, new MachineEvent((int)DaliEvents.PROGRAM_SHORT_ADDRESS, null), forProgramSTAction, programST));
            Transitions.Add(new Transition(checkAddressST, new MachineEvent((int)DaliEvents.TERMINATE, null), forTerminateSTAction, terminateST));
            // Terminate either finishes, where Finish stops quiescent mode and returns to Idle, or
            // re-enters Initialize for the DALI2 pass.
            Transitions.Add(new Transition(terminateST, new MachineEvent((int)DaliEvents.FINISHED, null), forFinishSTAction, finishST));
            Transitions.Add(new Transition(terminateST, new MachineEvent((int)DaliEvents.INITIALIZE, null), forInitializeSTAction, initializeST));
            return idleST;
        }
        #endregion

        /// <summary>
        /// Maps a device type reply to DaliDeviceType. Every DALI1 reply maps to ControlGear
        /// whatever its value; for DALI2, 1, 2 and 3 map to PushButton, AbsoluteInput and
        /// OccupancySensor, and anything else maps to None, which OnDeviceType does not register.
        /// </summary>
        public static DaliDeviceType ToDeviceType(DaliProtocolType protocol, int deviceType)
        {
            DaliDeviceType result = DaliDeviceType.None;
            switch (protocol)
            {
                case DaliProtocolType.DaliStandard:
                    result = DaliDeviceType.ControlGear;
                    break;
                case DaliProtocolType.Dali2:
                    switch (deviceType)
                    {
                        case 1:
                            result = DaliDeviceType.PushButton;
                            break;
                        case 2:
                            result = DaliDeviceType.AbsoluteInput;
                            break;
                        case 3:
                            result = DaliDeviceType.OccupancySensor;
                            break;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Starts a query of _shortAddress and stores the sequence on the given condition so
        /// OnCheckAddress can read its errors and collisions; for any other protocol value the
        /// condition's sequence is left as it was.
        /// </summary>
        private void RunAddressQuery(SequenceCondition state)
        {
            switch (_protocol)
            {
                case DaliProtocolType.DaliStandard:
                    state.Sequence = new QueryAddressSequenceDali1(null, LineEngine.Socket, DaliAddressType.Single, _shortAddress);
                    RunSink(state.Sequence);
                    break;
                case DaliProtocolType.Dali2:
                    state.Sequence = new QueryAddressSequenceDali2(null, LineEngine.Socket, DaliAddressType.Single, _shortAddress);
                    RunSink(state.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Restores the full search range and the first-search form, so the next Search starts
        /// again from 0xFFFFFF. The short address goes back to 0; _numRandomFailures and
        /// _numReQueryAttempts are not changed here.
        /// </summary>
        private void ResetRandomFailures()
        {
            _addressSearchMaxLow = 0;
            _addressSearchMaxHigh = 0xFFFFFF;
            _highestAddress = 0xFFFFFF;
            _midSearchAddr = 0xFFFFFF;
            _shortAddress = 0;
            _initRandom = true;
        }

        /// <summary>
        /// Midpoint of the current bounds, rounded down: low 0x800000 and high 0xFFFFFF give
        /// 0x800000 + 0x3FFFFF = 0xBFFFFF. When low is above high, the unsigned subtraction wraps
        /// and the result lands far above 0xFFFFFF, which OnCompareNo uses to end the search.
        /// </summary>
        private uint GetMidSearchAddr()
        {
            return _addressSearchMaxLow + (_addressSearchMaxHigh - _addressSearchMaxLow) / 2;
        }

        #region StateActions
        private static void Enter_Idle(object sender, Transition transition, MachineEvent e)
        {
        }

        /// <summary>
        /// Reads how many DALI1 and DALI2 devices the line's device list holds; OnCheckLine uses
        /// the counts to decide whether a pass runs, and OnTerminate uses them to decide whether a
        /// DALI2 pass follows.
        /// </summary>
        private void Enter_CheckLine(object sender, Transition transition, MachineEvent e)
        {
            _numDali1Devices = 0;
            _numDali2Devices = 0;
            LineEngine.Devices.GetDeviceCounts(out _numDali1Devices, out _numDali2Devices);
        }

        /// <summary>
        /// Starts DALI2 quiescent mode whichever protocol is active and stores the sequence on the
        /// Quiescent condition; a state without a condition throws here.
        /// </summary>
        private void Enter_Quiescent(object sender, Transition transition, MachineEvent e)
        {
            var state = (SequenceCondition)transition.FinalState.ActionStateCondition;
            if (state == null)
                throw new NullReferenceException("state must be defined.");
            state.Sequence = new StartQuiescentModeDali2(null, LineEngine.Socket);
            RunSink(state.Sequence);
        }

        /// <summary>
        /// Ends DALI2 quiescent mode before Finish returns to Idle.
        /// </summary>
        private void Enter_Finish(object sender, Transition transition, MachineEvent e)
        {
            var state = (SequenceCondition)transition.FinalState.ActionStateCondition;
            if (state == null)
                throw new NullReferenceException("state must be defined.");
            state.Sequence = new StopQuiescentModeDali2(null, LineEngine.Socket);
            RunSink(state.Sequence);
        }

        /// <summary>
        /// Prepares a full pass. It resets the counters and search bounds, frees the registry
        /// entries of the devices about to lose their short address, then sends one batch that
        /// clears short addresses (Single or Broadcast only), terminates, initializes the targeted
        /// devices and makes them pick new random addresses.
        /// </summary>
        private void Enter_Initialize(object sender, Transition transition, MachineEvent e)
        {
            // Restores the one extra full search that OnCompareNo allows when a search ends empty.
            _useRandom = _broadCast;
            _numReQueryAttempts = 0;
            _shortAddressOffset = 0;

            ResetRandomFailures();

            if (_addressType == DaliAddressType.Single)
            {
                // Only the single device's entry is released; Broadcast releases all entries and
                // clears this protocol's device list, because every short address is wiped below.
                LineEngine.Devices.ReleaseAddress(_protocol, _address, true);
            }
            else if (_addressType == DaliAddressType.Broadcast)
            {
                LineEngine.Devices.ReleaseAddresses(_protocol, false);
                LineEngine.Devices.ClearDevices(_protocol);
            }
            switch (_protocol)
            {
                case DaliProtocolType.DaliStandard:
                    MultiMessageSequenceSink sink = new MultiMessageSequenceSink(null, LineEngine.Socket, null);
                    if (_addressType == DaliAddressType.Broadcast)
                    {
                        Log.InfoFormat("DALI Line: {0} DALI1 Resetting ALL Devices on Specific Memory Bank", LineEngine.DisplayName);
                        // In DALI, storing DTR 255 as the short address removes the short address,
                        // so the targeted devices are addressed afresh.
                        sink.Add(new SetDtrDali1(255));
                        sink.Add(new StoreDtrAsShortAddressDali1(DaliAddressType.Broadcast, 255));
                    }
                    else if (_addressType == DaliAddressType.Single)
                    {
                        Log.InfoFormat("DALI Line: {0} DALI1 Resetting on Memory Bank with address[{1}]", _address, LineEngine.DisplayName);
                        sink.Add(new SetDtrDali1(255));
                        sink.Add(new StoreDtrAsShortAddressDali1(DaliAddressType.Single, _address));
                    }
                    else if (_addressType == DaliAddressType.None)
                    {
                        Log.InfoFormat("DALI Line: {0} DALI1 Resetting on Memory Bank", LineEngine.DisplayName);
                    }
                    // Sent for every address type: TERMINATE ends any earlier initialisation,
                    // INITIALISE enables the chosen devices for addressing, and RANDOMISE gives
                    // each of them a new random address for the search.
                    sink.Add(new TerminateCommandDali1());
                    sink.Add(new InitializeCommandDali1(_addressType, _address));
                    sink.Add(new RandomizeCommandDali1());
                    RunSink(sink);
                    break;
                case DaliProtocolType.Dali2:
                    MultiMessageSequenceSink sink2 = new MultiMessageSequenceSink(null, LineEngine.Socket, null);
                    if (_addressType == DaliAddressType.Broadcast)
                    {
                        Log.InfoFormat("DALI Line: {0} DALI2 Resetting ALL Devices on Specific Memory Bank", LineEngine.DisplayName);
                        sink2.Add(new SetDtrDali2(255));
                        sink2.Add(new StoreDtrAsShortAddressDali2(DaliAddressType.Broadcast, 255));
                    }
                    else if (_addressType == DaliAddressType.Single)
                    {
                        Log.InfoFormat("DALI Line: {0} DALI2 Resetting on Memory Bank with address[{1}]", _address, LineEngine.DisplayName);
                        sink2.Add(new SetDtrDali2(255));
                        sink2.Add(new StoreDtrAsShortAddressDali2(DaliAddressType.Single, _address));
                    }
                    else if (_addressType == DaliAddressType.None)
                    {
                        Log.InfoFormat("DALI Line: {0} DALI2 Resetting on Memory Bank", LineEngine.DisplayName);
                    }
                    sink2.Add(new TerminateCommandDali2());
                    sink2.Add(new InitializeCommandDali2(_addressType, _address));
                    sink2.Add(new RandomizeCommandDali2());
                    RunSink(sink2);
                    break;
            }
            // Sets a deadline 13 minutes ahead in microseconds; OnSearch reinitializes once it has
            // passed, so addressing renews within the 15 minutes that DALI INITIALISE stays in
            // effect.
            _timeOut = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 13L);
        }

        /// <summary>
        /// Sends _midSearchAddr as the search address and records it in _highestAddress, so
        /// CompareYes and CompareNo know which address was tested. The first search after a reset
        /// sends the single value; later searches also pass the previous search address. Example:
        /// first search sends 0xFFFFFF, which becomes _highestAddress.
        /// </summary>
        private void Enter_Search(object sender, Transition transition, MachineEvent e)
        {
            switch (_protocol)
            {
                case DaliProtocolType.DaliStandard:
                    if (_initRandom)
                    {
                        _initRandom = false;
                        RunSink(new SetSearchAddressDali1((SequenceSink)null, LineEngine.Socket, _midSearchAddr));
                    }
                    else
                    {
                        RunSink(new SetSearchAddressDali1((SequenceSink)null, LineEngine.Socket, _midSearchAddr, _highestAddress));
                    }
                    break;
                case DaliProtocolType.Dali2:
                    if (_initRandom)
                    {
                        _initRandom = false;
                        RunSink(new SetSearchAddressDali2((SequenceSink)null, LineEngine.Socket, _midSearchAddr));
                    }
                    else
                    {
                        RunSink(new SetSearchAddressDali2((SequenceSink)null, LineEngine.Socket, _midSearchAddr, _highestAddress));
                    }
                    break;
            }
            _highestAddress = _midSearchAddr;
        }

        /// <summary>
        /// Runs a COMPARE and keeps the sequence on the Compare condition, where OnCompare reads
        /// its response, errors and collisions.
        /// </summary>
        private void Enter_Compare(object sender, Transition transition, MachineEvent e)
        {
            var state = (SequenceCondition)transition.FinalState.ActionStateCondition;
            if (state == null)
                throw new NullReferenceException("state must be defined.");
            switch (_protocol)
            {
                case DaliProtocolType.DaliStandard:
                    state.Sequence = new CompareSequenceDali1(null, LineEngine.Socket);
                    RunSink(state.Sequence);
                    break;
                case DaliProtocolType.Dali2:
                    state.Sequence = new CompareSequenceDali2(null, LineEngine.Socket);
                    RunSink(state.Sequence);
                    break;
            }
        }

        /// <summary>
        /// At least one device lies at or below the tested address, so the tested address becomes
        /// the upper bound. When it equals the lower bound only one address remains, and mid is
        /// left as it is. Example: low 0 and tested 0xFFFFFF give high 0xFFFFFF and next mid
        /// 0x7FFFFF.
        /// </summary>
        private void Enter_CompareYes(object sender, Transition transition, MachineEvent e)
        {
            _addressSearchMaxHigh = _highestAddress;
            if (_highestAddress == _addressSearchMaxLow)
                return;//binary search complete

            _midSearchAddr = GetMidSearchAddr();//calculate a new checkpoint address
        }

        /// <summary>
        /// No device lies at or below the tested address, so the lower bound moves just above it.
        /// Example: tested 0x7FFFFF with high 0xFFFFFF gives low 0x800000 and mid 0xBFFFFF; tested
        /// 0xFFFFFF gives low 0x1000000, past the 24-bit range.
        /// </summary>
        private void Enter_CompareNo(object sender, Transition transition, MachineEvent e)
        {
            _addressSearchMaxLow = (_highestAddress+1);
            _midSearchAddr = GetMidSearchAddr();//calculate a new checkpoint address
        }

        /// <summary>
        /// Programs _shortAddress into the isolated device and counts the attempt; OnCompareYes
        /// resets the count to 0 when a device is found, so the second failed read-back in OnVerify
        /// reaches the limit of 2.
        /// </summary>
        private void Enter_Program(object sender, Transition transition, MachineEvent e)
        {
            switch (_protocol)
            {
                case DaliProtocolType.DaliStandard:
                    RunSink(new ProgramShortAddressDali1(null, LineEngine.Socket, _shortAddress));
                    break;
                case DaliProtocolType.Dali2:
                    RunSink(new ProgramShortAddressDali2(null, LineEngine.Socket, _shortAddress));
                    break;
                default:
                    break;
            }
            _numRandomFailures++;
        }

        /// <summary>
        /// Reads back the short address of the isolated device; OnVerify compares the reply with
        /// _shortAddress.
        /// </summary>
        private void Enter_Verify(object sender, Transition transition, MachineEvent e)
        {
            var state = (SequenceCondition)transition.FinalState.ActionStateCondition;
            if (state == null)
                throw new NullReferenceException("state must be defined.");
            switch (_protocol)
            {
                case DaliProtocolType.DaliStandard:
                    state.Sequence = new QueryShortAddressSequenceDali1(null, LineEngine.Socket);
                    RunSink(state.Sequence);
                    break;
                case DaliProtocolType.Dali2:
                    state.Sequence = new QueryShortAddressSequenceDali2(null, LineEngine.Socket);
                    RunSink(state.Sequence);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Renews initialisation after the search deadline and pushes the deadline another 13
        /// minutes ahead; the search bounds are kept, so the search resumes where it stopped. DALI2
        /// also restarts quiescent mode.
        /// </summary>
        private void Enter_Reinitialize(object sender, Transition transition, MachineEvent e)
        {
            switch (_protocol)
            {
                case DaliProtocolType.DaliStandard:
                    RunSink(new InitializeDali1(null, LineEngine.Socket, _addressType, _address));
                    break;
                case DaliProtocolType.Dali2:
                    RunSink(new InitializeDali2(null, LineEngine.Socket, _addressType, _address));
                    RunSink(new StartQuiescentModeDali2(null, LineEngine.Socket));
                    break;
            }

            _timeOut = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 13L);
        }

        /// <summary>
        /// Reports progress as the number of devices registered for this protocol on a 0 to 64
        /// scale, 64 being the count of DALI short addresses, then withdraws the isolated device so
        /// it stops answering compares in this initialisation.
        /// </summary>
        private void Enter_Withdraw(object sender, Transition transition, MachineEvent e)
        {
            switch (_protocol)
            {
                case DaliProtocolType.DaliStandard:
                    LineEngine.SendLineEngineStatus(DaliLineEngineEventArgs.DaliLineEngineEventType.Dali1AddressingProgress, new DaliLineEngineEventArgs.DaliLineProgress((double)LineEngine.Devices.CountDevices(_protocol), 0.0, 64.0));
                    RunSink(new WithdrawDali1(null, LineEngine.Socket));
                    break;

                case DaliProtocolType.Dali2:
                    LineEngine.SendLineEngineStatus(DaliLineEngineEventArgs.DaliLineEngineEventType.Dali2AddressingProgress, new DaliLineEngineEventArgs.DaliLineProgress((double)LineEngine.Devices.CountDevices(_protocol), 0.0, 64.0));
                    RunSink(new WithdrawDali2(null, LineEngine.Socket));
                    break;
            }
        }

        /// <summary>
        /// Queries the type of the device now at _shortAddress; OnDeviceType reads the reply.
        /// </summary>
        private void Enter_DeviceType(object sender, Transition transition, MachineEvent e)
        {
            var state = (SequenceCondition)transition.FinalState.ActionStateCondition;
            if (state == null)
                throw new NullReferenceException("state must be defined.");
            switch (_protocol)
            {
                case DaliProtocolType.DaliStandard:
                    state.Sequence = new QueryDeviceTypeSequenceDali1(null, LineEngine.Socket, DaliAddressType.Single, _shortAddress);
                    RunSink(state.Sequence);
                    break;
                case DaliProtocolType.Dali2:
                    state.Sequence = new QueryDeviceTypeSequenceDali2(null, LineEngine.Socket, DaliAddressType.Single, _shortAddress);
                    RunSink(state.Sequence);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ends initialisation on the line; OnTerminate then finishes or starts the DALI2 pass.
        /// </summary>
        private void Enter_Terminate(object sender, Transition transition, MachineEvent e)
        {
            switch (_protocol)
            {
                case DaliProtocolType.DaliStandard:
                    RunSink(new TerminateDali1(null, LineEngine.Socket));
                    Log.Info("DALI1 addressing terminated.");
                    break;
                case DaliProtocolType.Dali2:
                    RunSink(new TerminateDali2(null, LineEngine.Socket));
                    Log.Info("DALI2 addressing terminated.");
                    break;
            }
        }

        /// <summary>
        /// Does nothing, so Search runs again with the bounds it had before the deadline passed.
        /// </summary>
        private static void Enter_ResumeSearch(object sender, Transition transition, MachineEvent e)
        {
        }

        /// <summary>
        /// Queries the first candidate short address, chosen in OnCompareYes.
        /// </summary>
        private void Enter_CheckAddress(object sender, Transition transition, MachineEvent e)
        {
            var state = (SequenceCondition)transition.FinalState.ActionStateCondition;
            if (state == null)
                throw new NullReferenceException("state must be defined.");
            RunAddressQuery(state);
        }

        /// <summary>
        /// Advances the offset, asks the registry for the free short address at it, and queries
        /// that address. The offset is reset to 0 only in Initialize, so later devices in the same
        /// pass start from the last offset reached.
        /// </summary>
        private void Enter_NextAddress(object sender, Transition transition, MachineEvent e)
        {
            var state = (SequenceCondition)transition.FinalState.ActionStateCondition;
            if (state == null)
                throw new NullReferenceException("state must be defined.");
            _shortAddressOffset++;
            _shortAddress = LineEngine.Devices.GetFreeShortAddress(_protocol, _shortAddressOffset);
            RunAddressQuery(state);
        }
        #endregion

        #region Transition Predicates
        /// <summary>
        /// Returns no event, so Idle stays put until Start sends START_MACHINE.
        /// </summary>
        private static MachineEvent OnIdle(object sender, WaitResult waitResult)
        {
            return null;
        }

        /// <summary>
        /// Chooses whether a pass runs. DALI1 runs when DALI1 devices exist; with double query and
        /// only DALI2 devices it switches to DALI2 at once. Example: counts 0 and 3 with double
        /// query give a DALI2 pass; without double query they give IDLE.
        /// </summary>
        private MachineEvent OnCheckLine(object sender, WaitResult waitResult)
        {
            switch (_protocol)
            {
                case DaliProtocolType.DaliStandard:
                    if (_numDali1Devices > 0)
                        return new MachineEvent((int)DaliEvents.START_MACHINE, null);
                    if (_usingDoubleQuery && _numDali2Devices > 0)
                    {
                        _protocol = DaliProtocolType.Dali2;
                        return new MachineEvent((int)DaliEvents.START_MACHINE, null);
                    }
                    break;
                case DaliProtocolType.Dali2:
                    if (_numDali2Devices > 0)
                        return new MachineEvent((int)DaliEvents.START_MACHINE, null);
                    break;
            }
            return new MachineEvent((int)DaliEvents.IDLE, null);
        }

        private static MachineEvent OnQuiescent(object sender, WaitResult waitResult)
        {
            return new MachineEvent((int)DaliEvents.INITIALIZE, null);
        }

        private static MachineEvent OnFinish(object sender, WaitResult waitResult)
        {
            return new MachineEvent((int)DaliEvents.IDLE, null);
        }

        private static MachineEvent OnInitialize(object sender, WaitResult waitResult)
        {
            return new MachineEvent((int)DaliEvents.SEARCH, null);
        }

        /// <summary>
        /// Checks the deadline before each compare; once it has passed, the search goes through
        /// Reinitialize and comes back here.
        /// </summary>
        private MachineEvent OnSearch(object sender, WaitResult waitResult)
        {
            if (_timeOut < HighResolutionCounter.Microseconds)
                return new MachineEvent((int)DaliEvents.TIME_OUT, null);
            return new MachineEvent((int)DaliEvents.COMPARE, null);
        }

        private static MachineEvent OnReinitialize(object sender, WaitResult waitResult)
        {
            return new MachineEvent((int)DaliEvents.REINITIALIZED, null);
        }

        /// <summary>
        /// A nonzero reply and a collision both mean at least one device answered, because several
        /// devices answering at once collide; a reply with errors counts as no.
        /// </summary>
        private static MachineEvent OnCompare(object sender, WaitResult waitResult)
        {
            var state = (SequenceCondition)waitResult.State.ActionStateCondition;
            if (state == null)
                throw new NullReferenceException("state must be defined."); 
            if (state.Sequence.Response != 0 || state.Sequence.HasCollisions)
                if (!state.Sequence.HasErrors)
                    return new MachineEvent((int)DaliEvents.COMPARE_YES, null);
            return new MachineEvent((int)DaliEvents.COMPARE_NO, null); 
        }

        /// <summary>
        /// When IsStop is set, addressing ends through Terminate. Once the bounds meet at one
        /// address, it takes a free short address from _shortAddressOffset on, and 255 means none
        /// is left, which ends the pass; otherwise another Search narrows further.
        /// </summary>
        private MachineEvent OnCompareYes(object sender, WaitResult waitResult)
        {
            if (IsStop)
                return new MachineEvent((int)DaliEvents.TERMINATE, null);

            // A device was found, so one extra empty search is allowed again later.
            _useRandom = _broadCast;
            if (_highestAddress == _addressSearchMaxLow)
            {
                _shortAddress = LineEngine.Devices.GetFreeShortAddress(_protocol, _shortAddressOffset);
                if (_shortAddress == 255)
                    return new MachineEvent((int)DaliEvents.TERMINATE, null);

                _numRandomFailures = 0;
                // With DEVICE_SEARCH set, candidate addresses are queried on the line before
                // programming.
                if (_startQuery)
                    return new MachineEvent((int)DaliEvents.CHECK_SHORT_ADDRESS, null);
                return new MachineEvent((int)DaliEvents.PROGRAM_SHORT_ADDRESS, null);
            }
            return new MachineEvent((int)DaliEvents.SEARCH, null);
        }

        /// <summary>
        /// Searches again while mid is still within the range. Once low passes 0xFFFFFF, mid wraps
        /// far above it: the first time with _useRandom set, the full search restarts once;
        /// otherwise the pass terminates.
        /// </summary>
        private MachineEvent OnCompareNo(object sender, WaitResult waitResult)
        {
            if (IsStop)
                return new MachineEvent((int)DaliEvents.TERMINATE, null);

            if (_midSearchAddr >= _addressSearchMaxLow && _midSearchAddr <= 0xFFFFFF)
                return new MachineEvent((int)DaliEvents.SEARCH, null);

            if (_useRandom)
            {
                _useRandom = false;
                ResetRandomFailures();
                return new MachineEvent((int)DaliEvents.SEARCH, null);
            }
            return new MachineEvent((int)DaliEvents.TERMINATE, null);
        }

        private static MachineEvent OnProgram(object sender, WaitResult waitResult)
        {
            return new MachineEvent((int)DaliEvents.QUERY_SHORT_ADDRESS, null);
        }

        /// <summary>
        /// Accepts the programming when the read-back decodes to _shortAddress; otherwise it
        /// programs again. After two failed programs it restarts the search once. When the device,
        /// found again with its counter at 0, fails twice more, it is withdrawn, or the pass
        /// terminates if that random address had already failed before.
        /// </summary>
        private MachineEvent OnVerify(object sender, WaitResult waitResult)
        {
            var state = (SequenceCondition)waitResult.State.ActionStateCondition;
            if (state == null)
                throw new NullReferenceException("state must be defined.");

            if (!state.Sequence.HasErrors && state.Sequence.Response > 0)
            {
                byte address = 0;
                // A reply that does not decode, or decodes to another address, counts as a
                // failure.
                if (DaliMessage.TryGetShortAddress(state.Sequence.Response, ref address, false) && address == _shortAddress)
                    return new MachineEvent((int)DaliEvents.QUERY_DEVICE_TYPE, null);
            }

            if (_numRandomFailures >= 2)
            {
                if (_numReQueryAttempts < 1)
                {
                    _numReQueryAttempts++;
                    ResetRandomFailures();
                    return new MachineEvent((int)DaliEvents.SEARCH, null);
                }

                _numReQueryAttempts = 0;

                // A random address that fails a second full cycle is logged as a collision and
                // stops addressing; a first failure is logged as a communications error and only
                // that device is withdrawn.
                if (_lastFailedRandomAddress != UInt32.MaxValue && _lastFailedRandomAddress == _highestAddress)
                {
                    switch (_protocol)
                    {
                        case DaliProtocolType.DaliStandard:
                            Log.Error(String.Format("Collision At Address {0} Occurred", _highestAddress.ToString(PaddingUtils.P(2276)).PadLeft(6, '0') + PaddingUtils.P(2281) + _shortAddress.ToString()));
                            break;
                        case DaliProtocolType.Dali2:
                            Log.Error(String.Format("DALI2 Collision At Address {0} Occurred", _highestAddress.ToString(PaddingUtils.P(2276)).PadLeft(6, '0') + PaddingUtils.P(2281) + _shortAddress.ToString()));
                            break;
                    }
                    return new MachineEvent((int)DaliEvents.TERMINATE, null);
                }

                switch (_protocol)
                {
                    case DaliProtocolType.DaliStandard:
                        Log.Error(String.Format("Communications Error While Attempting to Assign Address {0} Occurred", _highestAddress.ToString(PaddingUtils.P(2276)).PadLeft(6, '0') + PaddingUtils.P(2281) + _shortAddress.ToString()));
                        break;
                    case DaliProtocolType.Dali2:
                        Log.Error(String.Format("DALI2 Communications Error While Attempting to Assign Address {0} Occurred", _highestAddress.ToString(PaddingUtils.P(2276)).PadLeft(6, '0') + PaddingUtils.P(2281) + _shortAddress.ToString()));
                        break;
                }
                // Remembered so that a repeat failure at this address terminates.
                _lastFailedRandomAddress = _highestAddress;
                return new MachineEvent((int)DaliEvents.WITHDRAW, null);
            }

            return new MachineEvent((int)DaliEvents.PROGRAM_SHORT_ADDRESS, null);
        }

        /// <summary>
        /// Resets the search to the full range for the next device; the device just withdrawn no
        /// longer answers compares.
        /// </summary>
        private MachineEvent OnWithdraw(object sender, WaitResult waitResult)
        {
            ResetRandomFailures();
            return new MachineEvent((int)DaliEvents.SEARCH, null);
        }

        /// <summary>
        /// Registers the device at _shortAddress with its random address unless the reply had
        /// collisions. The DALI1 branch checks collisions only and always registers ControlGear;
        /// DALI2 also needs an error-free reply whose type maps. The device is withdrawn next in
        /// every case.
        /// </summary>
        private MachineEvent OnDeviceType(object sender, WaitResult waitResult)
        {
            var state = (SequenceCondition)waitResult.State.ActionStateCondition;
            if (state == null)
                throw new NullReferenceException("state must be defined.");

            if (!state.Sequence.HasCollisions)
            {
                switch (_protocol)
                {
                    case DaliProtocolType.DaliStandard:
                        byte dali1Type = state.Sequence.Response;
                        DaliDeviceType deviceType1 = ToDeviceType(_protocol, dali1Type);
                        if (deviceType1 != DaliDeviceType.None)
                        {
                            LineEngine.Devices.AddDevice(new Dali1Device(_shortAddress, _highestAddress, LineEngine.Id, Torverex.Dali.Engine.DaliDeviceState.Online, false, false, deviceType1));
                        }
                        break;
                    case DaliProtocolType.Dali2:
                        if (!state.Sequence.HasErrors)
                        {
                            byte dali2Type = state.Sequence.Response;
                            DaliDeviceType deviceType2 = ToDeviceType(_protocol, dali2Type);
                            if (deviceType2 != DaliDeviceType.None)
                            {
                                LineEngine.Devices.AddDevice(new Dali2Device(_shortAddress, _highestAddress, LineEngine.Id, Torverex.Dali.Engine.DaliDeviceState.Online, false, false, deviceType2));
                            }
                        }
                        break;
                }
            }
            return new MachineEvent((int)DaliEvents.WITHDRAW, null);
        }

        /// <summary>
        /// Decides on the queried candidate. A stop or a candidate of 64 or more terminates; a
        /// query with errors lets the candidate be programmed; collisions mean several devices
        /// answer at that address, so that short address is reset and then programmed; any other
        /// reply moves to the next free candidate.
        /// </summary>
        private MachineEvent OnCheckAddress(object sender, WaitResult waitResult)
        {
            if (IsStop)
                return new MachineEvent((int)DaliEvents.TERMINATE, null);

            // 64 is one past the highest DALI short address, 63; this check also catches 255.
            if (_shortAddress >= 64)
                return new MachineEvent((int)DaliEvents.TERMINATE, null);

            var state = (SequenceCondition)waitResult.State.ActionStateCondition;
            if (state == null)
                throw new NullReferenceException("state must be defined.");

            if (state.Sequence.HasErrors)
                return new MachineEvent((int)DaliEvents.PROGRAM_SHORT_ADDRESS, null);

            if (state.Sequence.HasCollisions)
            {
                switch (_protocol)
                {
                    case DaliProtocolType.DaliStandard:
                        RunSink(new ResetShortAddressDali1(null, LineEngine.Socket, DaliAddressType.Single, _shortAddress, DaliAddressType.Broadcast, 255));
                        break;
                    case DaliProtocolType.Dali2:
                        RunSink(new ResetShortAddressDali2(null, LineEngine.Socket, DaliAddressType.Single, _shortAddress, DaliAddressType.Broadcast, 255));
                        break;
                }
                return new MachineEvent((int)DaliEvents.PROGRAM_SHORT_ADDRESS, null);
            }
            return new MachineEvent((int)DaliEvents.NEXT_SHORT_ADDRESS, null);
        }

        /// <summary>
        /// Without a stop and with double query, a finished DALI1 pass is followed by a DALI2 pass
        /// when DALI2 devices were counted: _protocol steps to the next enum value and Initialize
        /// runs again. Otherwise the machine finishes.
        /// </summary>
        private MachineEvent OnTerminate(object sender, WaitResult waitResult)
        {
            if (IsStop)
                return new MachineEvent((int)DaliEvents.FINISHED, null);

            if (_usingDoubleQuery && _protocol < DaliProtocolType.Dali2 && _numDali2Devices > 0)
            {
                _protocol++;
                return new MachineEvent((int)DaliEvents.INITIALIZE, null);
            }
            return new MachineEvent((int)DaliEvents.FINISHED, null);
        }
        #endregion

        /// <summary>
        /// Event codes carried as ints in MachineEvent; the transitions match on them.
        /// </summary>
        internal enum DaliEvents
        {
            IDLE = 0,
            STOP_MACHINE = 1,
            START_MACHINE = 2,
            FINISHED = 3,
            REINITIALIZED = 4,
            INITIALIZE = 5,
            SEARCH = 6,
            COMPARE = 7,
            COMPARE_YES = 8,
            COMPARE_NO = 9,
            QUERY_SHORT_ADDRESS = 10,
            PROGRAM_SHORT_ADDRESS = 11,
            VERIFY = 12,
            TIME_OUT = 13,
            WITHDRAW = 14,
            QUERY_DEVICE_TYPE = 15,
            NEXT_SHORT_ADDRESS = 16,
            CHECK_SHORT_ADDRESS = 17,
            TERMINATE = 18,
        }

        #region Members
        /// <summary>
        /// Last search address sent; when the search ends it is the isolated device's random
        /// address, stored with the device and used in the error logs.
        /// </summary>
        private uint _highestAddress;
        /// <summary>
        /// Next search address to send.
        /// </summary>
        private uint _midSearchAddr;
        /// <summary>
        /// Upper search bound; a compare yes lowers it to the tested address.
        /// </summary>
        private uint _addressSearchMaxHigh;
        /// <summary>
        /// Lower search bound; a compare no raises it past the tested address.
        /// </summary>
        private uint _addressSearchMaxLow;
        /// <summary>
        /// Deadline in HighResolutionCounter microseconds.
        /// </summary>
        private long _timeOut;
        private byte _shortAddress;
        /// <summary>
        /// Offset handed to GetFreeShortAddress; NextAddress advances it.
        /// </summary>
        private byte _shortAddressOffset;
        /// <summary>
        /// Program attempts for the current device; OnVerify stops retrying at 2.
        /// </summary>
        private uint _numRandomFailures;
        /// <summary>
        /// Allows one more full search when a search ends without a device.
        /// </summary>
        private bool _useRandom;
        private bool _broadCast;
        /// <summary>
        /// Random address of the last device withdrawn after failures; UInt32.MaxValue means none.
        /// </summary>
        private uint _lastFailedRandomAddress;
        /// <summary>
        /// Search restarts already used for the current verify failure; the limit is 1.
        /// </summary>
        private int _numReQueryAttempts;

        private DaliAddressType _addressType;
        private byte _address;
        /// <summary>
        /// True until the first Search after a reset.
        /// </summary>
        private bool _initRandom;
        private DaliProtocolType _protocol;
        private bool _usingDoubleQuery;
        /// <summary>
        /// Device counts read in CheckLine.
        /// </summary>
        private int _numDali1Devices;
        private int _numDali2Devices;
        private bool _startQuery;
        #endregion
    }
}

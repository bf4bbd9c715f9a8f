/*
 * Runs the DALI update cycle for one line as a state machine. Each round selects the most
 * important device. It may broadcast a check for devices without a short address, or re-read a
 * device's random address and its device-type or input-instance data. It then runs a queued job,
 * writes or reads memory banks, or reads or writes one property. Transition actions queue a
 * command sequence and park it on the destination state's WaitForSequenceEvaluatedStateCondition,
 * where that state's handler later reads the result and returns the next event. Cursors over
 * devices, memory cells, ballast types and input instances live in fields shared across states.
 */
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Dali.FiniteStateMachine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using log4net;
using System;
using System.Collections.Generic;
using static Torverex.Dali.Engine.DaliGeneric;
using static Torverex.Dali.Engine.DaliRealDevices;
using static Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs;
using static Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs.DaliLineEngineEventType;
using static Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineInputType;
using static Torverex.Devices.Contracts.Internal.Dali.Engine.IDaliLineEngineEventPublisher;
using static Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Uses inherited state-machine members (Transitions, IdleState, ActiveState, ChangeState,
    /// ExecuteStates, AddCommandSequence, LineEngine); this class supplies the transition table,
    /// the handlers and the cursor fields they share.
    /// </summary>
    internal class DaliDeviceUpdateProcessor : DaliBaseProcessor
    {
        /// <summary>
        /// Shared DALI logger; in this class it is written only when the number of input instance
        /// types read does not match the reported instance count, or that count is 0.
        /// </summary>
        private static readonly ILog _logbook = LogManager.GetLogger(DaliLogRepositories.Ensure("Log"), "DALI");

        /// <summary>
        /// Each value is cast to int and paired with a state in BuildTransitionsTable; an event
        /// returned by a state handler leads somewhere only if the table lists it for the state
        /// that returned it, so a new value needs its own transition rows.
        /// </summary>
        internal enum TransitionEvents
        {
            OnIdle,
            OnSelectDevice,
            OnSelectUpdateData,
            OnReadMemoryBanks,
            OnInitialReadMemoryCell,
            OnReadMemoryCell,
            OnFinishReadMemoryCells,
            OnWriteMemoryBanks,
            OnInitialWriteMemoryCell,
            OnWriteMemoryCell,
            OnFinishWriteMemoryCells,
            OnUpdateMemoryBanksInfo,
            OnSelectProperty,
            OnWriteProperty,
            OnReadProperty,
            OnCheckUnaddressedDevices,
            OnReadRandomAddress,
            OnReadBallastDeviceType,
            OnReadNextBallastDeviceTypeVersion,
            OnSetBallastDeviceType,
            OnReadInputChannelCount,
            OnReadInputChannelType,
            OnSetInputChannelTypes
        }

        public enum CheckType
        {
            None,
            CheckCurrentProtocol,
            CheckCurrentDevice,
        }

        /// <summary>
        /// Device-type extensions whose version check passed during the current Std1 ballast scan;
        /// cleared in Trans_ReadBallastDeviceType and handed to UpdateDeviceTypeExtensions in
        /// Trans_SetBallastDeviceType.
        /// </summary>
        private readonly HashSet<DaliRealBallastDeviceType> _ballastDeviceTypes = new HashSet<DaliRealBallastDeviceType>();
        /// <summary>
        /// Candidate types with their minimum version, walked by
        /// _currentRealBallastDeviceTypeIndex; holds at most one entry when the device reports a
        /// single type below 9, and every supported type when it reports byte.MaxValue.
        /// </summary>
        private readonly List<DaliSupportedDeviceTypeVersion> _checkBallastDeviceTypeList = new List<DaliSupportedDeviceTypeVersion>();

        /// <summary>
        /// Input instance types read from the current Input device, keyed by instance index; its
        /// Count also serves as the next instance number to query and caps the loop at 32 entries.
        /// </summary>
        private readonly Dictionary<byte, byte> _daliInputChannelTypes = new Dictionary<byte, byte>();

        /// <summary>
        /// Index under which the next instance type result is stored; starts at 0 and is
        /// incremented only after a successful read that still leaves instances to query.
        /// </summary>
        private int _currentDaliInputChannelIndex;
        /// <summary>
        /// Instance count reported by the device; stays 0 when the count query fails, which stops
        /// the type loop before any type query is sent.
        /// </summary>
        private int _currentDaliInputChannelCount;
        /// <summary>
        /// Keys looked up in the ProcessorStartParams given to Start: the first must map to a boxed
        /// UpdatePriority, the second to a boxed bool.
        /// </summary>
        public static string ParamIdPropertyUpdatePriority = "PropertyUpdatePriority";
        public static string ParamIdIsUnitTestMode = "IsUnitTestMode";
        /// <summary>
        /// Search cursor passed by ref to GetNextUpdatePropertyByPriority so successive selections
        /// continue where the previous one stopped; reset to empty whenever a new device is
        /// selected.
        /// </summary>
        private string _nextSearchPropertyId;
        /// <summary>
        /// Position in LineEngine.Devices.DeviceList, passed by ref to
        /// GetNextMostImportantUpdateDevice; -1 starts before the first device, and Trans_Idle sets
        /// it back to -1 once it has run past the end.
        /// </summary>
        private int _currentDeviceIndex;
        /// <summary>
        /// Update mode returned together with the selected device; it decides whether
        /// State_UpdateDataSelected runs queued jobs or goes to memory writes and property
        /// selection, and which properties Trans_SelectProperty may pick.
        /// </summary>
        private PreferredUpdateMode _currentUpdateMode;
        /// <summary>
        /// Protocol targeted by the next unaddressed-device query; a check starts with Std1 and
        /// moves on to at most one other protocol.
        /// </summary>
        private DaliProtocolType _currentCheckUnaddressedDevicesProtocolType;
        /// <summary>
        /// Schedule of the unaddressed-device check: -1 disables it, 0 runs it at the next device
        /// selection, and a positive value runs it once HighResolutionCounter.Microseconds has
        /// passed it.
        /// </summary>
        private long _nextCheckUnaddressedDevicesTimeInMicros;
        /// <summary>
        /// Set only from the start parameters. When true, State_DeviceSelected skips the
        /// random-address and device-type re-read. State_PropertySelected with nothing to do then
        /// selects the next device instead of going idle.
        /// </summary>
        private bool _isUnitTestMode;
        /// <summary>
        /// Device type byte from the last type query, or -1 when the query failed or the type maps
        /// to no checked type.
        /// </summary>
        private int _currentDeviceType;
        /// <summary>
        /// Position in _checkBallastDeviceTypeList of the candidate whose version is being queried.
        /// </summary>
        private int _currentRealBallastDeviceTypeIndex;
        private DaliRealDevice _currentDevice;
        /// <summary>
        /// When true, the next memory cell access sends the full bank and cell address; when false,
        /// the FromDtr0Dtr1 command sequence is used instead.
        /// </summary>
        private bool _doInitMemoryBankCellAddress;
        /// <summary>
        /// Bank and cell cursors filled by the MemoryBanks Get*Index methods; a cell index of
        /// byte.MaxValue is treated as end of bank, and both at byte.MaxValue as no write work
        /// left.
        /// </summary>
        private byte _currentMemoryBankIndex;
        private byte _currentMemoryCellIndex;
        /// <summary>
        /// Counts consecutive cell accesses sent without a full address; once it reaches 5, the
        /// next access is forced to send the full address again and the count restarts at 0.
        /// </summary>
        private uint _currentMemoryCellCommandCounter;

        /// <summary>
        /// Defaults: Normal priority, AllUpdateable mode and no device selected. The
        /// unaddressed-device check stays disabled until InitCheckUnaddressedDevicesTimeInMicros or
        /// DoCheckForUnaddressedDevices arms it.
        /// </summary>
        public DaliDeviceUpdateProcessor(DaliLineEngine lineEngine)
            : base("DaliDeviceUpdateProcessor", lineEngine)
        {
            PropertyUpdatePriority = DaliBaseProperty.UpdatePriority.Normal;
            _nextSearchPropertyId = string.Empty;
            _currentUpdateMode = PreferredUpdateMode.AllUpdateable;
            _currentDeviceIndex = -1;
            _isUnitTestMode = false;
            _currentCheckUnaddressedDevicesProtocolType = Std1;
            _nextCheckUnaddressedDevicesTimeInMicros = -1;
            _doInitMemoryBankCellAddress = true;
        }

        public string NextSearchPropertyId
        {
            get => _nextSearchPropertyId;
            protected set => _nextSearchPropertyId = value;
        }

        public DaliBaseProperty.UpdatePriority PropertyUpdatePriority { get; protected set; }

        /// <summary>
        /// Setting a different device first calls UpdateDeviceValuesAreInitialized on the outgoing
        /// one, so clearing or replacing the selection in Start, State_Idle or Trans_SelectDevice
        /// finalizes the previous device; assigning the same instance does nothing.
        /// </summary>
        public DaliRealDevice CurrentDevice
        {
            get => _currentDevice;
            protected set
            {
                if (_currentDevice == value)
                    return;

                _currentDevice?.UpdateDeviceValuesAreInitialized();

                _currentDevice = value;
            }
        }

        public DaliBaseProperty CurrentProperty{ get; protected set; }

        /// <summary>
        /// Begins an update round: reads the optional parameters, drops any selected device and
        /// property, rewinds the device cursor, and fires OnSelectDevice before ExecuteStates
        /// drives the table.
        /// </summary>
        public override void Start(ProcessorStartParams startParams)
        {
            // With null parameters, the previous priority and unit-test flag stay as they were;
            // with parameters, a missing priority key resets it to Normal and a missing test key
            // resets the flag to false.
            if (startParams != null)
            {
                // The stored object is unboxed straight to the enum, so a value boxed as an
                // unrelated type throws InvalidCastException.
                PropertyUpdatePriority = startParams.ContainsKey(ParamIdPropertyUpdatePriority) ? (DaliBaseProperty.UpdatePriority)startParams[ParamIdPropertyUpdatePriority] : DaliBaseProperty.UpdatePriority.Normal;
                _isUnitTestMode = startParams.ContainsKey(ParamIdIsUnitTestMode) && (bool)startParams[ParamIdIsUnitTestMode];
            }

            CurrentDevice = null;
            CurrentProperty = null;
            _currentDeviceIndex = -1;
            ChangeState(this, new TransitionEventArgs((int)TransitionEvents.OnSelectDevice, null));
            ExecuteStates();
        }

        /// <summary>
        /// Rebuilds the whole table (Transitions is cleared first) and returns Idle as the starting
        /// state; each row reads: in this state, on this event, run this action and move to that
        /// state.
        /// </summary>
        protected override State BuildTransitionsTable()
        {
            var stateIdle = new State("Idle", State_Idle);
            var stateDeviceSelected = new State("DeviceSelected", State_DeviceSelected);
            var stateUpdateDataSelected = new State("UpdateDataSelected", State_UpdateDataSelected);
            var stateReadMemoryBanks = new State("ReadMemoryBanks", State_ReadMemoryBanks);
            var stateWaitForReadMemoryCell = new State("WaitForReadMemoryCell", State_WaitForReadMemoryCell);
            var stateWaitForWriteMemoryBanks = new State("WaitForWriteMemoryBanks", State_WaitForWriteMemoryBanks);
            var stateWaitForWriteMemoryCell = new State("WaitForWriteMemoryCell", State_WaitForWriteMemoryCell);
            var statePropertySelected = new State("PropertySelected", State_PropertySelected);
            var statePropertyWritten = new State("PropertyWritten", State_PropertyWritten);
            var stateWaitForReadProperty = new State("WaitForReadProperty", State_WaitForReadProperty);
            var stateWaitForCheckUnaddressedDevices = new State("WaitForCheckUnaddressedDevices", State_WaitForCheckUnaddressedDevices);
            var stateWaitForReadRandomAddress = new State("WaitForReadRandomAddress", State_WaitForReadRandomAddress);
            var stateWaitForReadBallastDeviceType = new State("WaitForReadBallastDeviceType", State_WaitForReadBallastDeviceType);
            var stateWaitForReadNextBallastDeviceTypeVersion = new State("WaitForReadNextBallastDeviceTypeVersion", State_WaitForReadNextBallastDeviceTypeVersion);
            var stateWaitForReadInputChannelCount = new State("WaitForReadInputChannelCount", State_WaitForWaitForReadInputChannelCount);
            var stateWaitForReadInputChannelType = new State("WaitForReadInputChannelType", State_WaitForWaitForReadInputChannelType);

            // Each state that waits for a bus answer gets its own condition object; transition
            // actions store their sequence on the target state's condition, and the handlers read
            // the answer back from it. Idle, DeviceSelected, UpdateDataSelected, ReadMemoryBanks,
            // PropertySelected and PropertyWritten get none here.
            stateWaitForReadMemoryCell.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(stateWaitForReadMemoryCell, this, 40);
            stateWaitForWriteMemoryBanks.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(stateWaitForWriteMemoryBanks, this, 40);
            stateWaitForWriteMemoryCell.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(stateWaitForWriteMemoryCell, this, 40);
            stateWaitForReadProperty.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(stateWaitForReadProperty, this, 40);
            stateWaitForCheckUnaddressedDevices.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(stateWaitForCheckUnaddressedDevices, this, 40);
            stateWaitForReadRandomAddress.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(stateWaitForReadRandomAddress, this, 40);
            stateWaitForReadBallastDeviceType.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(stateWaitForReadBallastDeviceType, this, 40);
            stateWaitForReadNextBallastDeviceTypeVersion.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(stateWaitForReadNextBallastDeviceTypeVersion, this, 40);
            stateWaitForReadInputChannelCount.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(stateWaitForReadInputChannelCount, this, 40);
            stateWaitForReadInputChannelType.ActionStateCondition = new WaitForSequenceEvaluatedStateCondition(stateWaitForReadInputChannelType, this, 40);

            IdleState = stateIdle;

            var transitionActionIdle = new TransitionAction(Trans_Idle);
            var transitionActionSelectDevice = new TransitionAction(Trans_SelectDevice);
            var transitionActionSelectUpdateData = new TransitionAction(Trans_SelectUpdateData);
            var transitionActionReadMemoryBanks = new TransitionAction(Trans_ReadMemoryBanks);
            var transitionActionInitialReadMemoryCell = new TransitionAction(Trans_InitialReadMemoryCell);
            var transitionActionReadMemoryCell = new TransitionAction(Trans_ReadMemoryCell);
            var transitionActionFinishReadMemoryCells = new TransitionAction(Trans_FinishReadMemoryCells);
            var transitionActionWriteMemoryBanks = new TransitionAction(Trans_WriteMemoryBanks);
            var transitionActionInitialWriteMemoryCell = new TransitionAction(Trans_InitialWriteMemoryCell);
            var transitionActionWriteMemoryCell = new TransitionAction(Trans_WriteMemoryCell);
            var transitionActionFinishWriteMemoryCells = new TransitionAction(Trans_FinishWriteMemoryCells);
            var transitionActionUpdateMemoryBanksInfo = new TransitionAction(Trans_UpdateMemoryBanksInfo);
            var transitionActionSelectProperty = new TransitionAction(Trans_SelectProperty);
            var transitionActionWriteProperty = new TransitionAction(Trans_WriteProperty);
            var transitionActionReadProperty = new TransitionAction(Trans_ReadProperty);
            var transitionActionCheckUnaddressedDevices = new TransitionAction(Trans_CheckUnaddressedDevices);
            var transitionActionSetBallastDeviceType = new TransitionAction(Trans_SetBallastDeviceType);
            var transitionActionReadRandomAddress = new TransitionAction(Trans_ReadRandomAddress);
            var transitionActionReadBallastDeviceType = new TransitionAction(Trans_ReadBallastDeviceType);
            var transitionActionReadNextBallastDeviceTypeVersion = new TransitionAction(Trans_ReadNextBallastDeviceTypeVersion);
            var transitionActionReadInputChannelCount = new TransitionAction(Trans_ReadInputChannelCount);
            var transitionActionReadInputChannelType = new TransitionAction(Trans_ReadInputChannelType);
            var transitionActionSetInputChannelTypes = new TransitionAction(Trans_SetInputChannelTypes);

            Transitions.Clear();
            // Main cycle: Idle leads to DeviceSelected, which branches to the unaddressed check,
            // the random-address re-read, update data or back to Idle.
            Transitions.Add(new Transition(stateIdle, new TransitionEventArgs((int)TransitionEvents.OnSelectDevice, null), transitionActionSelectDevice, stateDeviceSelected));
            Transitions.Add(new Transition(stateDeviceSelected, new TransitionEventArgs((int)TransitionEvents.OnSelectUpdateData, null), transitionActionSelectUpdateData, stateUpdateDataSelected));
            Transitions.Add(new Transition(stateDeviceSelected, new TransitionEventArgs((int)TransitionEvents.OnCheckUnaddressedDevices, null), transitionActionCheckUnaddressedDevices, stateWaitForCheckUnaddressedDevices));
            Transitions.Add(new Transition(stateDeviceSelected, new TransitionEventArgs((int)TransitionEvents.OnReadRandomAddress, null), transitionActionReadRandomAddress, stateWaitForReadRandomAddress));
            Transitions.Add(new Transition(stateDeviceSelected, new TransitionEventArgs((int)TransitionEvents.OnIdle, null), transitionActionIdle, stateIdle));
            // From UpdateDataSelected the cycle can write or read memory banks, pick a property,
            // run a queued property read or write, or move on to the next device.
            Transitions.Add(new Transition(stateUpdateDataSelected, new TransitionEventArgs((int)TransitionEvents.OnWriteMemoryBanks, null), transitionActionWriteMemoryBanks, stateWaitForWriteMemoryBanks));
            Transitions.Add(new Transition(stateUpdateDataSelected, new TransitionEventArgs((int)TransitionEvents.OnReadMemoryBanks, null), transitionActionReadMemoryBanks, stateReadMemoryBanks));
            Transitions.Add(new Transition(stateUpdateDataSelected, new TransitionEventArgs((int)TransitionEvents.OnSelectProperty, null), transitionActionSelectProperty, statePropertySelected));
            Transitions.Add(new Transition(stateUpdateDataSelected, new TransitionEventArgs((int)TransitionEvents.OnSelectDevice, null), transitionActionSelectDevice, stateDeviceSelected));
            Transitions.Add(new Transition(stateUpdateDataSelected, new TransitionEventArgs((int)TransitionEvents.OnWriteProperty, null), transitionActionWriteProperty, statePropertyWritten));
            Transitions.Add(new Transition(stateUpdateDataSelected, new TransitionEventArgs((int)TransitionEvents.OnReadProperty, null), transitionActionReadProperty, stateWaitForReadProperty));
            // Memory read loop: each bank starts with an addressed read, WaitForReadMemoryCell
            // loops on itself per cell, and finishing a bank returns to ReadMemoryBanks for the
            // next one.
            Transitions.Add(new Transition(stateReadMemoryBanks, new TransitionEventArgs((int)TransitionEvents.OnInitialReadMemoryCell, null), transitionActionInitialReadMemoryCell, stateWaitForReadMemoryCell));
            Transitions.Add(new Transition(stateReadMemoryBanks, new TransitionEventArgs((int)TransitionEvents.OnUpdateMemoryBanksInfo, null), transitionActionUpdateMemoryBanksInfo, stateUpdateDataSelected));
            Transitions.Add(new Transition(stateWaitForReadMemoryCell, new TransitionEventArgs((int)TransitionEvents.OnReadMemoryCell, null), transitionActionReadMemoryCell, stateWaitForReadMemoryCell));
            Transitions.Add(new Transition(stateWaitForReadMemoryCell, new TransitionEventArgs((int)TransitionEvents.OnFinishReadMemoryCells, null), transitionActionFinishReadMemoryCells, stateReadMemoryBanks));
            // Memory write loop mirroring the read loop: WaitForWriteMemoryBanks starts a bank,
            // WaitForWriteMemoryCell loops per cell, and finishing a bank returns to
            // WaitForWriteMemoryBanks.
            Transitions.Add(new Transition(stateWaitForWriteMemoryBanks, new TransitionEventArgs((int)TransitionEvents.OnInitialWriteMemoryCell, null), transitionActionInitialWriteMemoryCell, stateWaitForWriteMemoryCell));
            Transitions.Add(new Transition(stateWaitForWriteMemoryBanks, new TransitionEventArgs((int)TransitionEvents.OnUpdateMemoryBanksInfo, null), transitionActionUpdateMemoryBanksInfo, stateUpdateDataSelected));
            Transitions.Add(new Transition(stateWaitForWriteMemoryCell, new TransitionEventArgs((int)TransitionEvents.OnWriteMemoryCell, null), transitionActionWriteMemoryCell, stateWaitForWriteMemoryCell));
            Transitions.Add(new Transition(stateWaitForWriteMemoryCell, new TransitionEventArgs((int)TransitionEvents.OnFinishWriteMemoryCells, null), transitionActionFinishWriteMemoryCells, stateWaitForWriteMemoryBanks));
            // Property loop: a selected property is read or written, and both outcomes return to
            // PropertySelected through OnSelectProperty.
            Transitions.Add(new Transition(statePropertySelected, new TransitionEventArgs((int)TransitionEvents.OnWriteProperty, null), transitionActionWriteProperty, statePropertyWritten));
            Transitions.Add(new Transition(statePropertySelected, new TransitionEventArgs((int)TransitionEvents.OnReadProperty, null), transitionActionReadProperty, stateWaitForReadProperty));
            Transitions.Add(new Transition(statePropertySelected, new TransitionEventArgs((int)TransitionEvents.OnSelectUpdateData, null), transitionActionSelectUpdateData, stateUpdateDataSelected));
            Transitions.Add(new Transition(statePropertySelected, new TransitionEventArgs((int)TransitionEvents.OnIdle, null), transitionActionIdle, stateIdle));
            Transitions.Add(new Transition(statePropertySelected, new TransitionEventArgs((int)TransitionEvents.OnSelectDevice, null), transitionActionSelectDevice, stateDeviceSelected));
            Transitions.Add(new Transition(statePropertyWritten, new TransitionEventArgs((int)TransitionEvents.OnReadProperty, null), transitionActionReadProperty, stateWaitForReadProperty));
            Transitions.Add(new Transition(statePropertyWritten, new TransitionEventArgs((int)TransitionEvents.OnSelectProperty, null), transitionActionSelectProperty, statePropertySelected));
            Transitions.Add(new Transition(stateWaitForReadProperty, new TransitionEventArgs((int)TransitionEvents.OnSelectProperty, null), transitionActionSelectProperty, statePropertySelected));

            // The check loops on itself once to query a second protocol, then goes idle.
            Transitions.Add(new Transition(stateWaitForCheckUnaddressedDevices, new TransitionEventArgs((int)TransitionEvents.OnCheckUnaddressedDevices, null), transitionActionCheckUnaddressedDevices, stateWaitForCheckUnaddressedDevices));
            Transitions.Add(new Transition(stateWaitForCheckUnaddressedDevices, new TransitionEventArgs((int)TransitionEvents.OnIdle, null), transitionActionIdle, stateIdle));

            // After the random address, Std1 devices walk the device-type and version states and
            // Input devices the instance count and type states; both paths end in Idle after
            // storing what was read.
            Transitions.Add(new Transition(stateWaitForReadRandomAddress, new TransitionEventArgs((int)TransitionEvents.OnIdle, null), transitionActionIdle, stateIdle));
            Transitions.Add(new Transition(stateWaitForReadRandomAddress, new TransitionEventArgs((int)TransitionEvents.OnReadBallastDeviceType, null), transitionActionReadBallastDeviceType, stateWaitForReadBallastDeviceType));
            Transitions.Add(new Transition(stateWaitForReadRandomAddress, new TransitionEventArgs((int)TransitionEvents.OnReadInputChannelCount, null), transitionActionReadInputChannelCount, stateWaitForReadInputChannelCount));
            Transitions.Add(new Transition(stateWaitForReadBallastDeviceType, new TransitionEventArgs((int)TransitionEvents.OnSetBallastDeviceType, null), transitionActionSetBallastDeviceType, stateIdle));
            Transitions.Add(new Transition(stateWaitForReadBallastDeviceType, new TransitionEventArgs((int)TransitionEvents.OnReadNextBallastDeviceTypeVersion, null), transitionActionReadNextBallastDeviceTypeVersion, stateWaitForReadNextBallastDeviceTypeVersion));
            Transitions.Add(new Transition(stateWaitForReadNextBallastDeviceTypeVersion, new TransitionEventArgs((int)TransitionEvents.OnReadNextBallastDeviceTypeVersion, null), transitionActionReadNextBallastDeviceTypeVersion, stateWaitForReadNextBallastDeviceTypeVersion));
            Transitions.Add(new Transition(stateWaitForReadNextBallastDeviceTypeVersion, new TransitionEventArgs((int)TransitionEvents.OnSetBallastDeviceType, null), transitionActionSetBallastDeviceType, stateIdle));

            Transitions.Add(new Transition(stateWaitForReadInputChannelCount, new TransitionEventArgs((int)TransitionEvents.OnReadInputChannelType, null), transitionActionReadInputChannelType, stateWaitForReadInputChannelType));
            Transitions.Add(new Transition(stateWaitForReadInputChannelType, new TransitionEventArgs((int)TransitionEvents.OnReadInputChannelType, null), transitionActionReadInputChannelType, stateWaitForReadInputChannelType));
            Transitions.Add(new Transition(stateWaitForReadInputChannelType, new TransitionEventArgs((int)TransitionEvents.OnSetInputChannelTypes, null), transitionActionSetInputChannelTypes, stateIdle));

            return stateIdle;
        }

        /// <summary>
        /// Arms the unaddressed-device check for the next device selection and restarts it with the
        /// Std1 query.
        /// </summary>
        internal void InitCheckUnaddressedDevicesTimeInMicros()
        {
            _nextCheckUnaddressedDevicesTimeInMicros = 0;
            _currentCheckUnaddressedDevicesProtocolType = Std1;
        }

        /// <summary>
        /// Arms the check for the next device selection without touching the protocol;
        /// State_DeviceSelected resets the protocol to Std1 when the check starts.
        /// </summary>
        internal void DoCheckForUnaddressedDevices()
        {
            _nextCheckUnaddressedDevicesTimeInMicros = 0;
        }

        #region Transition Actions

        /// <summary>
        /// Closes a bank after its cells were written. For Input devices it queues a
        /// write-protection sequence for that bank. The cursor then moves on for
        /// WaitForWriteMemoryBanks to test.
        /// </summary>
        private void Trans_FinishWriteMemoryCells(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));
            switch (CurrentDevice.ProtocolType)
            {
                case Std1:
                case Osm:
                    //MasterSpecificationManual_DaliStandardEdition2020_v1.1_English_20200821 ch. 11.5 Memory Bank X
                    //If the data transfer register (DTR0) is written, the value of bit 0 of memory bank 0x00 is automatically reseted.
                    //Not any more true, we disable now the automatic reset of bit0 of the memory bank 0!
                    break;
                case Input:
                {
                    stateCondition.Sequence = new DaliInpSetMemoryBankWriteProtectionCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value, _currentMemoryBankIndex, true);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
            }

            // Advances past the finished bank; when no writes remain, both indices end at
            // byte.MaxValue, which State_WaitForWriteMemoryBanks takes as done.
            CurrentDevice.MemoryBanks.GetNextWriteIndex(ref _currentMemoryBankIndex, ref _currentMemoryCellIndex);
        }

        /// <summary>
        /// Refreshes the device's memory bank summary after a read or write pass; does nothing when
        /// no device is selected.
        /// </summary>
        private void Trans_UpdateMemoryBanksInfo(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            CurrentDevice?.UpdateMemoryBanksInfo();
        }

        /// <summary>
        /// For Input devices, writes the cell at the cursor with either an addressed write or a
        /// write through the DTR registers. Cells that do not exist or have no ModifyValue are
        /// skipped without queuing anything. Std1 and Osm queue nothing.
        /// </summary>
        private void Trans_WriteMemoryCell(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            var memoryBankCell = CurrentDevice?.MemoryBanks.GetMemoryCell(_currentMemoryBankIndex, _currentMemoryCellIndex);
            if (memoryBankCell == null)
                return;

            if (!memoryBankCell.ModifyValue.HasValue)
                return;

            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));

            // Example: with the counter at 0 and six contiguous cells (flag false each time), the
            // first five writes raise the counter from 1 to 5; the sixth finds it at 5, resets it
            // and forces an addressed write. A non-contiguous cell, whose flag is already true,
            // also resets it.
            if (!_doInitMemoryBankCellAddress && _currentMemoryCellCommandCounter < 5)
                _currentMemoryCellCommandCounter++;
            else
            {
                _currentMemoryCellCommandCounter = 0;
                _doInitMemoryBankCellAddress = true;
            }

            switch (CurrentDevice.ProtocolType)
            {
                case Std1:
                {
                    break;
                }
                case Osm:
                {
                    break;
                }
                case Input:
                {
                    if (_doInitMemoryBankCellAddress)
                        stateCondition.Sequence = new DaliInpWriteInitialMemoryBankCellCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value, _currentMemoryBankIndex, _currentMemoryCellIndex, memoryBankCell.ModifyValue.Value, false);
                    else
                        stateCondition.Sequence = new DaliInpWriteMemoryLocationFromDtr0Dtr1CmdSeq(null, LineEngine.NextSequenceTransactionId, memoryBankCell.ModifyValue.Value);
                    // The cell's Value takes the new value as soon as the sequence is queued,
                    // before any answer from the bus.
                    memoryBankCell.Value = memoryBankCell.ModifyValue.Value;
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
            }
        }

        /// <summary>
        /// First write of a bank: for Input devices it sends the full bank and cell address with
        /// the value and copies ModifyValue into Value. Absent cells, cells with nothing to write,
        /// and Std1 or Osm devices queue nothing.
        /// </summary>
        private void Trans_InitialWriteMemoryCell(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));
            var memoryBankCell = CurrentDevice.MemoryBanks.GetMemoryCell(_currentMemoryBankIndex, _currentMemoryCellIndex);
            if (memoryBankCell == null)
                return;

            if (!memoryBankCell.ModifyValue.HasValue)
                return;

            switch (CurrentDevice.ProtocolType)
            {
                case Std1:
                {
                    break;
                }
                case Osm:
                {
                    break;
                }
                case Input:
                {
                    stateCondition.Sequence = new DaliInpWriteInitialMemoryBankCellCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value, _currentMemoryBankIndex, _currentMemoryCellIndex, memoryBankCell.ModifyValue.Value, true);
                    memoryBankCell.Value = memoryBankCell.ModifyValue.Value;
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
            }
        }

        /// <summary>
        /// Enters the write pass by placing the bank and cell cursors on the first pending write.
        /// </summary>
        private void Trans_WriteMemoryBanks(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            CurrentDevice.MemoryBanks.GetFirstWriteIndex(out _currentMemoryBankIndex, out _currentMemoryCellIndex);
        }

        /// <summary>
        /// Moves to the next pending cell and records whether it directly follows the previous one.
        /// After cell 4, cell 5 sets the flag false and allows the DTR-based write, while cell 7
        /// needs a full address. A cell index of byte.MaxValue ends the bank.
        /// </summary>
        private TransitionEventArgs State_WaitForWriteMemoryCell(object sender, StateEventArgs eventargs)
        {
            var tempCellIndex = _currentMemoryCellIndex;
            CurrentDevice.MemoryBanks.GetNextWriteIndex(ref _currentMemoryBankIndex, ref _currentMemoryCellIndex);
            _doInitMemoryBankCellAddress = tempCellIndex + 1 != _currentMemoryCellIndex;

            if (_currentMemoryCellIndex < byte.MaxValue)
                return new TransitionEventArgs((int)TransitionEvents.OnWriteMemoryCell, null);
            return new TransitionEventArgs((int)TransitionEvents.OnFinishWriteMemoryCells, null);
        }

        /// <summary>
        /// Decides whether another bank has pending writes. Both cursors at byte.MaxValue means the
        /// pass is complete, so the write-task flag is cleared and the bank info refreshed.
        /// Otherwise the next bank starts with an addressed write.
        /// </summary>
        private TransitionEventArgs State_WaitForWriteMemoryBanks(object sender, StateEventArgs eventargs)
        {
            if (_currentMemoryBankIndex >= byte.MaxValue &&
                _currentMemoryCellIndex >= byte.MaxValue)
            {
                CurrentDevice.MemoryBanks.AreThereMemoryBanksWriteTasks = false;
                return new TransitionEventArgs((int)TransitionEvents.OnUpdateMemoryBanksInfo, null);
            }

            _doInitMemoryBankCellAddress = true;
            return new TransitionEventArgs((int)TransitionEvents.OnInitialWriteMemoryCell, null);
        }

        /// <summary>
        /// Stores the instance type just read and decides whether to query the next one; devices
        /// that are not Input go straight to storing, and a failed or colliding read ends the loop
        /// with the types collected so far.
        /// </summary>
        private TransitionEventArgs State_WaitForWaitForReadInputChannelType(object sender, StateEventArgs eventArgs)
        {
            if (CurrentDevice.ProtocolType != Input)
                // no needed for Std1 and DeviceType independed devices, go to next transition!
                return new TransitionEventArgs((int)TransitionEvents.OnSetInputChannelTypes);

            var stateCondition = (WaitForSequenceEvaluatedStateCondition)eventArgs?.State.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));
            if (stateCondition.Sequence is { HasCollisions: false, HasErrors: false })
            {
                // Example: with a count of 3, reads fill indexes 0, 1 and 2, and the loop stops
                // once the map holds 3 entries, or 32 if the count is larger.
                _daliInputChannelTypes[(byte)_currentDaliInputChannelIndex] = stateCondition.Sequence.QueryResultByte;

                // max number of ballast is only 8 current, but we wish to support 32 future!
                if (_daliInputChannelTypes.Count < 32 && _daliInputChannelTypes.Count < _currentDaliInputChannelCount)
                {
                    _currentDaliInputChannelIndex++;
                    return new TransitionEventArgs((int)TransitionEvents.OnReadInputChannelType);
                }
            }

            return new TransitionEventArgs((int)TransitionEvents.OnSetInputChannelTypes);
        }

        /// <summary>
        /// Takes the instance count from the count query only when it succeeded; on failure the
        /// count stays 0 and the following Trans_ReadInputChannelType queues nothing, because the
        /// map already holds as many entries as the count.
        /// </summary>
        private TransitionEventArgs State_WaitForWaitForReadInputChannelCount(object sender, StateEventArgs eventArgs)
        {
            if (CurrentDevice.ProtocolType != Input)
                // no needed for Std1 and DeviceType independed devices, go to next transition!
                return new TransitionEventArgs((int)TransitionEvents.OnSetInputChannelTypes);

            var stateCondition = (WaitForSequenceEvaluatedStateCondition)eventArgs.State.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));
            if (stateCondition.Sequence != null && !stateCondition.Sequence.HasCollisions && !stateCondition.Sequence.HasErrors)
                _currentDaliInputChannelCount = stateCondition.Sequence.QueryResultByte;

            return new TransitionEventArgs((int)TransitionEvents.OnReadInputChannelType);
        }

        /// <summary>
        /// Hands the collected instance types to the Input device. Its stored configuration for its
        /// short address is then applied if one exists, otherwise its properties are marked for
        /// reload. Non-Input protocols and devices that are not DaliRealStdInput are left
        /// untouched.
        /// </summary>
        private void Trans_SetInputChannelTypes(object sender, Transition transition, TransitionEventArgs eventArgs)
        {
            if (CurrentDevice.ProtocolType != Input)
                // no needed for Std1 and DeviceType independed devices, no other actions!
                return;

            if (!(CurrentDevice is DaliRealStdInput stdInput))
                return;

            // Mismatches are only logged; the partial map is still applied below.
            if (_currentDaliInputChannelCount == 0)
                _logbook.Warn($"Input: #{stdInput.ShortAddress} Input Instances count is 0, something goes wrong on read the Instances on scan!");
            else if (_daliInputChannelTypes.Count != _currentDaliInputChannelCount)
                _logbook.Warn($"Input: #{stdInput.ShortAddress} Input Instances count is {_currentDaliInputChannelCount}, " +
                              $"but the number of read Instance types are different to {_daliInputChannelTypes.Count}!");

            stdInput.UpdateDeviceInstancesList(_daliInputChannelTypes);

            var deviceConfig = LineEngine.Configs.GetByShortAddress(CurrentDevice.ProtocolType, stdInput.ShortAddress);
            if (deviceConfig != null)
                stdInput.InitializeDevicePropertiesFromDeviceConfig(deviceConfig);
            else
                stdInput.MarkPropertiesForReload();
        }

        /// <summary>
        /// Queries the type of the next instance, using the map's Count as the instance number, so
        /// the query number and the stored index advance together while each read adds one entry;
        /// nothing is queued once the count or the 32-entry limit is reached.
        /// </summary>
        private void Trans_ReadInputChannelType(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));

            if (CurrentDevice.ProtocolType != Input)
                // no needed for Std1 and DeviceType independed devices, go to next state!
                return;
 
            // max number of ballast is only 8 current, but we wish to support 32 future!
            if (_daliInputChannelTypes.Count >= 32 || _daliInputChannelTypes.Count >= _currentDaliInputChannelCount)
                return;

            stateCondition.Sequence = new DaliInpQueryInstanceTypeCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, CurrentDevice.ShortAddress, (byte)_daliInputChannelTypes.Count);
            AddCommandSequence(stateCondition.Sequence);
        }

        /// <summary>
        /// Starts the instance scan for an Input device. The map, count and index are reset first,
        /// even for other protocols, so data from a previous device never carries over.
        /// </summary>
        private void Trans_ReadInputChannelCount(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            _daliInputChannelTypes.Clear();
            _currentDaliInputChannelCount = 0;
            _currentDaliInputChannelIndex = 0;

            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));

            if (CurrentDevice.ProtocolType != Input)
                // no needed for Std1 and DeviceType independed devices, go to next state!
                return;

            stateCondition.Sequence = new DaliInpQueryNumberOfInstancesCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, CurrentDevice.ShortAddress);
            AddCommandSequence(stateCondition.Sequence);
        }

        /// <summary>
        /// Broadcasts the query for devices without a short address in the protocol held by
        /// _currentCheckUnaddressedDevicesProtocolType; any other protocol value queues nothing.
        /// </summary>
        private void Trans_CheckUnaddressedDevices(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));
            
            switch (_currentCheckUnaddressedDevicesProtocolType)
            {
                case Std1:
                    stateCondition.Sequence = new DaliStd1QueryMissingShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast, byte.MaxValue);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                case Osm:
                    stateCondition.Sequence = new DaliOsmQueryMissingShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast, byte.MaxValue);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                case Input:
                    stateCondition.Sequence = new DaliInpQueryMissingShortAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Broadcast, byte.MaxValue);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Evaluates one unaddressed-device query. When the Std1 query finds nothing, the check
        /// re-arms itself and queries Input on a line of type Lineinput, or Osm otherwise. A
        /// finding, or the end of the second query, publishes the result to
        /// LineEngine.UnaddressedDevicesPresent, disables further checks and goes idle.
        /// </summary>
        private TransitionEventArgs State_WaitForCheckUnaddressedDevices(object sender, StateEventArgs eventargs)
        {
            DaliCommandSequence seq = null;
            if (ActiveState.ActionStateCondition is WaitForSequenceEvaluatedStateCondition stateCondition)
                seq = stateCondition.Sequence;

            var unaddressedPresent = false;
            // Reads as (no errors and a count above 0) or collisions, so a colliding answer counts
            // as devices present, while a clean 0 or an error without collisions counts as none.
            if (seq != null)
                if (!seq.HasErrors && seq.QueryResultByte > 0 || seq.HasCollisions)
                    unaddressedPresent = true;

            // Example: Std1 answers 0, so the code below switches to Osm; the Osm answer then
            // reaches this branch whatever its value, because the protocol is no longer Std1.
            if (unaddressedPresent || _currentCheckUnaddressedDevicesProtocolType != Std1)
            {
                LineEngine.UnaddressedDevicesPresent = unaddressedPresent;
                _currentCheckUnaddressedDevicesProtocolType = Std1;
                _nextCheckUnaddressedDevicesTimeInMicros = -1;
                return new TransitionEventArgs((int)TransitionEvents.OnIdle, null);
            }

            _nextCheckUnaddressedDevicesTimeInMicros = 0;
            _currentCheckUnaddressedDevicesProtocolType = LineEngine.LineInputType == Lineinput ? Input : Osm;
            return new TransitionEventArgs((int)TransitionEvents.OnCheckUnaddressedDevices, null);
        }

        /// <summary>
        /// Queries the random address of the selected device in its own protocol, so that
        /// State_WaitForReadRandomAddress can compare it with the stored one.
        /// </summary>
        private void Trans_ReadRandomAddress(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));

            switch (CurrentDevice.ProtocolType)
            {
                case Std1:
                {
                    stateCondition.Sequence = new DaliStd1QueryRandomAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.ShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
                case Osm:
                {
                    stateCondition.Sequence = new DaliOsmQueryRandomAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.ShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
                case Input:
                {
                    stateCondition.Sequence = new DaliInpQueryRandomAddressCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.ShortAddress);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
            }
        }

        /// <summary>
        /// Compares the answer with the stored random address. A changed address, or values not yet
        /// initialized, clears the collision flag, stores any new address as confirmed, and
        /// continues into the Std1 device-type scan or the Input instance scan. Osm devices,
        /// unchanged addresses and failed reads go idle.
        /// </summary>
        private TransitionEventArgs State_WaitForReadRandomAddress(object sender, StateEventArgs eventargs)
        {
            var stateCondition = (WaitForSequenceEvaluatedStateCondition)eventargs.State.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));
            if (stateCondition.Sequence != null)
            {
                if (!stateCondition.Sequence.HasErrors && !stateCondition.Sequence.HasCollisions)
                {
                    var randomAddress = stateCondition.Sequence.QueryResultUint;
                    var raIsDifferent = CurrentDevice.PropObjRandomAddress.Value != randomAddress;
                    // A PropObjValuesInitialized value of 0 forces the scan even when the address
                    // is unchanged.
                    if (raIsDifferent || CurrentDevice.PropObjValuesInitialized.Value == 0)
                    {
                        CurrentDevice.IsCollisionDetected = false;

                        if (raIsDifferent)
                            CurrentDevice.PropObjRandomAddress.SetValue(randomAddress, DaliBaseProperty.ValueState.Confirmed);

                        switch (CurrentDevice.ProtocolType)
                        {
                            // read only the Device Type Extension on each STD1 DALI ballast!
                            case Std1:
                                return new TransitionEventArgs((int)TransitionEvents.OnReadBallastDeviceType);
                            case Input:
                                return new TransitionEventArgs((int)TransitionEvents.OnReadInputChannelCount);
                        }
                    }
                }

                // Reached whenever no scan is started; the collision flag then mirrors whether
                // this answer collided.
                CurrentDevice.IsCollisionDetected = stateCondition.Sequence.HasCollisions;
            }

            return new TransitionEventArgs((int)TransitionEvents.OnIdle);
        }

        /// <summary>
        /// Ends the Std1 device-type scan by passing the confirmed extension types to the ballast.
        /// It then initializes the ballast's properties from the stored configuration for its short
        /// address, or marks them for reload when there is none. Other protocols and non-ballast
        /// devices are left alone.
        /// </summary>
        private void Trans_SetBallastDeviceType(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            // we are now force the transitions via the separated state by the WaitForSequenceEvaluatedStateCondition,
            // because of we need here the Devices config structure, with is by default get onOnDeviceScanningCompleted!

            if (CurrentDevice.ProtocolType != Std1)
                return;

            if (!(CurrentDevice is DaliRealBallast ballast))
                return;

            ballast.UpdateDeviceTypeExtensions(_ballastDeviceTypes);

            var deviceConfig = LineEngine.Configs.GetByShortAddress(CurrentDevice.ProtocolType, ballast.ShortAddress);
            if (deviceConfig != null)
                ballast.InitializeDevicePropertiesFromDeviceConfig(deviceConfig);
            else
                ballast.MarkPropertiesForReload();
        }

        /// <summary>
        /// Queries the version of the candidate at _currentRealBallastDeviceTypeIndex; an
        /// out-of-range index, including any index into an empty candidate list, queues nothing.
        /// </summary>
        private void Trans_ReadNextBallastDeviceTypeVersion(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            if (CurrentDevice.ProtocolType != Std1)
                return;

            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));
            if (_currentRealBallastDeviceTypeIndex < 0 || _currentRealBallastDeviceTypeIndex >= _checkBallastDeviceTypeList.Count)
                return;

            var deviceType = _checkBallastDeviceTypeList[_currentRealBallastDeviceTypeIndex].DeviceType;
            stateCondition.Sequence = new DaliStd1QueryDeviceTypeVersionCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, CurrentDevice.ShortAddress, deviceType);
            AddCommandSequence(stateCondition.Sequence);
        }

        /// <summary>
        /// Starts the Std1 device-type scan: resets the type, the candidate cursor and the
        /// confirmed set, then queries the device type.
        /// </summary>
        private void Trans_ReadBallastDeviceType(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            if (CurrentDevice.ProtocolType != Std1)
                return;

            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));

            _currentDeviceType = -1;
            _currentRealBallastDeviceTypeIndex = 0;
            _ballastDeviceTypes.Clear();

            stateCondition.Sequence = new DaliStd1QueryDeviceTypeCmdSeq(null, LineEngine.NextSequenceTransactionId, DaliAddressType.Single, CurrentDevice.ShortAddress);
            AddCommandSequence(stateCondition.Sequence);
        }

        /// <summary>
        /// Accepts the current candidate when the device reports a version at least as high as the
        /// required one, then steps to the next candidate. A candidate requiring version 2 is added
        /// for an answer of 2 or 3 but not 1. With an empty candidate list the index goes from 0 to
        /// 1, ending the scan at once.
        /// </summary>
        private TransitionEventArgs State_WaitForReadNextBallastDeviceTypeVersion(object sender, StateEventArgs eventargs)
        {
            if (CurrentDevice.ProtocolType != Std1)
                return new TransitionEventArgs((int)TransitionEvents.OnSetBallastDeviceType);

            DaliCommandSequence seq = null;
            if (ActiveState.ActionStateCondition is WaitForSequenceEvaluatedStateCondition stateCondition)
                seq = stateCondition.Sequence;

            if (seq != null)
                if (!seq.HasErrors &&
                    !seq.HasCollisions &&
                    _currentRealBallastDeviceTypeIndex < _checkBallastDeviceTypeList.Count &&
                    seq.QueryResultByte >= _checkBallastDeviceTypeList[_currentRealBallastDeviceTypeIndex].Version)
                    _ballastDeviceTypes.Add(_checkBallastDeviceTypeList[_currentRealBallastDeviceTypeIndex].DeviceType);

            _currentRealBallastDeviceTypeIndex++;
            if (_currentRealBallastDeviceTypeIndex >= _checkBallastDeviceTypeList.Count)
                return new TransitionEventArgs((int)TransitionEvents.OnSetBallastDeviceType);

            return new TransitionEventArgs((int)TransitionEvents.OnReadNextBallastDeviceTypeVersion);
        }

        /// <summary>
        /// Turns the device-type answer into a candidate list. An answer below 9 maps to one
        /// standard type, which is version-checked only if supported, and byte.MaxValue adds every
        /// supported type. Collisions, errors, unmapped types and any other value end the scan with
        /// no candidates.
        /// </summary>
        private TransitionEventArgs State_WaitForReadBallastDeviceType(object sender, StateEventArgs eventargs)
        {
            if (CurrentDevice.ProtocolType != Std1)
                return new TransitionEventArgs((int)TransitionEvents.OnSetBallastDeviceType);

            var stateCondition = (WaitForSequenceEvaluatedStateCondition)eventargs.State.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));
            
            if (stateCondition.Sequence != null && !stateCondition.Sequence.HasCollisions)
            {
                _checkBallastDeviceTypeList.Clear();
                // An error maps to -1, so the next test ends the scan.
                _currentDeviceType = stateCondition.Sequence.HasErrors ? -1 : stateCondition.Sequence.QueryResultByte;

                if (_currentDeviceType < 0)
                    return new TransitionEventArgs((int)TransitionEvents.OnSetBallastDeviceType);

                if (_currentDeviceType < 9)
                {
                    var checkBallastDeviceType = IntToDaliStdBallastDeviceType(_currentDeviceType);
                    if (checkBallastDeviceType != DaliRealBallastDeviceType.None)
                    {
                        if (GetSupportedDeviceTypeVersion(checkBallastDeviceType, out var deviceTypeVersion))
                            _checkBallastDeviceTypeList.Add(deviceTypeVersion);

                        return new TransitionEventArgs((int)TransitionEvents.OnReadNextBallastDeviceTypeVersion);
                    }

                    _currentDeviceType = -1;
                    return new TransitionEventArgs((int)TransitionEvents.OnSetBallastDeviceType);
                }

                // For this answer every supported type is added, and each is version-checked in
                // turn.
                if (_currentDeviceType == byte.MaxValue)
                {
                    _checkBallastDeviceTypeList.AddRange(SupportedBallastDeviceTypes);
                    return new TransitionEventArgs((int)TransitionEvents.OnReadNextBallastDeviceTypeVersion);
                }
            }

            return new TransitionEventArgs((int)TransitionEvents.OnSetBallastDeviceType);
        }

        /// <summary>
        /// No action; the transition only moves to UpdateDataSelected.
        /// </summary>
        private static void Trans_SelectUpdateData(object sender, Transition transition, TransitionEventArgs eventargs)
        {
        }

        /// <summary>
        /// Wraps the device cursor back to -1 once it has passed the end of the device list, so the
        /// next selection restarts from the first device.
        /// </summary>
        private void Trans_Idle(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            if (_currentDeviceIndex >= LineEngine.Devices.DeviceList.Count)
                _currentDeviceIndex = -1;
        }

        /// <summary>
        /// Picks the next device to service and its update mode, advancing _currentDeviceIndex by
        /// ref. A found device is flagged as waiting for update and its property search starts
        /// over. When none is found, an idle progress event fires and State_DeviceSelected later
        /// goes to Idle.
        /// </summary>
        private void Trans_SelectDevice(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            CurrentDevice = LineEngine.Devices.GetNextMostImportantUpdateDevice(ref _currentDeviceIndex, DaliProtocolType.None, PropertyUpdatePriority, out _currentUpdateMode);
            if (CurrentDevice != null)
            {
                CurrentDevice.IsWaitForUpdate = true;
                NextSearchPropertyId = string.Empty;
            }
            else
                LineEngine.FireLineEngineChangedEvent(DaliEngineIdleProgress, new DaliLineProgress(0, 0, 64));
        }

        /// <summary>
        /// Places the cursors on the first cell to read.
        /// </summary>
        private void Trans_ReadMemoryBanks(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            CurrentDevice.MemoryBanks.GetFirstReadIndex(out _currentMemoryBankIndex, out _currentMemoryCellIndex);
        }

        /// <summary>
        /// Sends the first read of a bank with the full bank and cell address, in the device's own
        /// protocol.
        /// </summary>
        private void Trans_InitialReadMemoryCell(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));

            switch (CurrentDevice.ProtocolType)
            {
                case Std1:
                {
                    stateCondition.Sequence = new DaliStd1ReadInitialMemoryBankCellCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value, _currentMemoryBankIndex, _currentMemoryCellIndex);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
                case Osm:
                {
                    stateCondition.Sequence = new DaliOsmReadInitialMemoryBankCellCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value, _currentMemoryBankIndex, _currentMemoryCellIndex);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
                case Input:
                {
                    stateCondition.Sequence = new DaliInpReadInitialMemoryBankCellCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value, _currentMemoryBankIndex, _currentMemoryCellIndex);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the next cell, with a full address or through the DTR-based read, per protocol.
        /// The counter rule of Trans_WriteMemoryCell applies: while the flag is false, up to five
        /// reads in a row skip the address before one is forced.
        /// </summary>
        private void Trans_ReadMemoryCell(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));

            if (!_doInitMemoryBankCellAddress && _currentMemoryCellCommandCounter < 5)
                _currentMemoryCellCommandCounter++;
            else
            {
                _currentMemoryCellCommandCounter = 0;
                _doInitMemoryBankCellAddress = true;
            }

            switch (CurrentDevice.ProtocolType)
            {
                case Std1:
                {
                    if (_doInitMemoryBankCellAddress)
                        stateCondition.Sequence = new DaliStd1ReadInitialMemoryBankCellCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value, _currentMemoryBankIndex, _currentMemoryCellIndex);
                    else
                        stateCondition.Sequence = new DaliStd1ReadMemoryLocationFromDtr0Dtr1CmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
                case Osm:
                {
                    if (_doInitMemoryBankCellAddress)
                        stateCondition.Sequence = new DaliOsmReadInitialMemoryBankCellCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value, _currentMemoryBankIndex, _currentMemoryCellIndex);
                    else
                        stateCondition.Sequence = new DaliOsmReadMemoryLocationFromDtr0Dtr1CmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
                case Input:
                {
                    if (_doInitMemoryBankCellAddress)
                        stateCondition.Sequence = new DaliInpReadInitialMemoryBankCellCmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value, _currentMemoryBankIndex, _currentMemoryCellIndex);
                    else
                        stateCondition.Sequence = new DaliInpReadMemoryLocationFromDtr0Dtr1CmdSeq(null, LineEngine.NextSequenceTransactionId, CurrentDevice.PropObjShortAddress.Value);
                    AddCommandSequence(stateCondition.Sequence);
                    break;
                }
            }
        }

        /// <summary>
        /// Moves the cursor to the next bank for State_ReadMemoryBanks to test against the bank
        /// count.
        /// </summary>
        private void Trans_FinishReadMemoryCells(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            CurrentDevice.MemoryBanks.GetNextReadIndex(ref _currentMemoryBankIndex, ref _currentMemoryCellIndex);
        }

        /// <summary>
        /// Chooses the property to service according to the update mode. OnlyJobQueue never picks
        /// one, and JobQueueAndInstantUpdate picks an instant-update property only while the job
        /// queue is empty. AllUpdateable does the same but falls back to the next property by
        /// priority. OnlyOfflineProperties ignores the queue and passes true to the extra
        /// parameters of both searches.
        /// </summary>
        private void Trans_SelectProperty(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            switch (_currentUpdateMode)
            {
                case PreferredUpdateMode.OnlyJobQueue:
                    // A null property makes State_PropertySelected end the round.
                    CurrentProperty = null;
                    break;

                case PreferredUpdateMode.JobQueueAndInstantUpdate:
                    CurrentProperty = CurrentDevice.UpdateJobQueue.Count == 0
                        ? CurrentDevice.Properties.GetNextInstantUpdateProperty(false)
                        : null;
                    break;

                case PreferredUpdateMode.AllUpdateable:
                    if (CurrentDevice.UpdateJobQueue.Count == 0)
                        CurrentProperty = CurrentDevice.Properties.GetNextInstantUpdateProperty(false) ??
                                          CurrentDevice.Properties.GetNextUpdatePropertyByPriority(ref _nextSearchPropertyId, PropertyUpdatePriority, true);
                    else
                        CurrentProperty = null;
                    break;

                case PreferredUpdateMode.OnlyOfflineProperties:
                    CurrentProperty = CurrentDevice.Properties.GetNextInstantUpdateProperty(true) ??
                                      CurrentDevice.Properties.GetNextUpdatePropertyByPriority(ref _nextSearchPropertyId, PropertyUpdatePriority, true, true);
                    break;
            }
        }

        /// <summary>
        /// Copies the pending instant value into place, marks the property as awaiting confirmation
        /// and queues a setter sequence. The sequence is stored on no state condition and
        /// PropertyWritten has none, so its answer is not inspected in this class.
        /// </summary>
        private void Trans_WriteProperty(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            CurrentProperty.TransferInstantWriteValue();
            CurrentProperty.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            AddCommandSequence(DaliCommandSequenceFactory.CreateDaliCommandSequence(CurrentProperty, LineEngine.NextSequenceTransactionId, DaliCommandSequenceFactory.OperationType.Setter));
        }

        /// <summary>
        /// Marks the property as awaiting confirmation and queues a getter sequence on the
        /// WaitForReadProperty condition, where State_WaitForReadProperty reads the outcome.
        /// </summary>
        private void Trans_ReadProperty(object sender, Transition transition, TransitionEventArgs eventargs)
        {
            var stateCondition = (WaitForSequenceEvaluatedStateCondition)transition.FinalState.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));
            CurrentProperty.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            stateCondition.Sequence = DaliCommandSequenceFactory.CreateDaliCommandSequence(CurrentProperty, LineEngine.NextSequenceTransactionId, DaliCommandSequenceFactory.OperationType.Getter);
            AddCommandSequence(stateCondition.Sequence);
        }

        /// <summary>
        /// Entering Idle drops the device selection, which finalizes the previous device through
        /// the property setter; returning null raises no further event.
        /// </summary>
        private TransitionEventArgs State_Idle(object sender, StateEventArgs eventargs)
        {
            CurrentDevice = null;
            return null;
        }

        /// <summary>
        /// A due unaddressed-device check runs first and always restarts with Std1. Otherwise,
        /// outside unit-test mode, an online device with ReloadDeviceTypeSettings set is re-scanned
        /// once, because the flag is cleared before the scan. Any other selected device goes on to
        /// update data; no device means Idle.
        /// </summary>
        private TransitionEventArgs State_DeviceSelected(object sender, StateEventArgs eventargs)
        {
            // Due when the schedule is 0, or positive and already passed; -1 never triggers.
            if (_nextCheckUnaddressedDevicesTimeInMicros == 0 || (_nextCheckUnaddressedDevicesTimeInMicros > 0 && _nextCheckUnaddressedDevicesTimeInMicros < HighResolutionCounter.Microseconds))
            {
                _currentCheckUnaddressedDevicesProtocolType = Std1;
                return new TransitionEventArgs((int)TransitionEvents.OnCheckUnaddressedDevices, null);
            }

            if (CurrentDevice != null)
            {
                if (!_isUnitTestMode && CurrentDevice.IsOnline && CurrentDevice.ReloadDeviceTypeSettings)
                {
                    CurrentDevice.ReloadDeviceTypeSettings = false;
                    return new TransitionEventArgs((int)TransitionEvents.OnReadRandomAddress);
                }

                return new TransitionEventArgs((int)TransitionEvents.OnSelectUpdateData, null);
            }
            return new TransitionEventArgs((int)TransitionEvents.OnIdle, null);
        }

        /// <summary>
        /// Chooses the work for the selected device. In OnlyJobQueue mode one job is taken from the
        /// device's queue per visit; the other modes run pending memory-bank writes first and
        /// otherwise go to property selection.
        /// </summary>
        private TransitionEventArgs State_UpdateDataSelected(object sender, StateEventArgs eventargs)
        {
            if (CurrentDevice == null)
                return new TransitionEventArgs((int)TransitionEvents.OnSelectDevice);

            switch (_currentUpdateMode)
            {
                case PreferredUpdateMode.OnlyJobQueue:
                    if (CurrentDevice.UpdateJobQueue.Count > 0 && CurrentDevice.IsOnline)
                    {
                        // The job is dequeued before it runs, so a job whose property is missing
                        // or has no Value is dropped, not retried; ChangePriority jobs and dropped
                        // jobs fall through to selecting the next device.
                        var job = CurrentDevice.UpdateJobQueue.Dequeue();
                        if (job != null)
                        {
                            if (job.IsFireInitialize)
                                LineEngine.FireLineEngineChangedEvent(DaliEngineInitializeProgress, new DaliLineProgress(0, 0, 64));

                            switch (job.Job)
                            {
                                case DaliDeviceUpdateJob.JobType.WriteProperty:
                                    CurrentProperty = CurrentDevice.Properties.GetPropById(job.PropertyId);
                                    if (CurrentProperty?.Value != null)
                                    {
                                        // The job's value is applied before the write transition,
                                        // and any priority other than Default takes effect at
                                        // once.
                                        CurrentProperty.SetCastedValue(job.Value);
                                        if (job.ChangePriorityAfterExecJob != DaliBaseProperty.UpdatePriority.Default)
                                            CurrentProperty.Priority = job.ChangePriorityAfterExecJob;
                                        return new TransitionEventArgs((int)TransitionEvents.OnWriteProperty, null);
                                    }
                                    break;
                                case DaliDeviceUpdateJob.JobType.ReadProperty:
                                    CurrentProperty = CurrentDevice.Properties.GetPropById(job.PropertyId);
                                    if (CurrentProperty?.Value != null)
                                    {
                                        if (job.ChangePriorityAfterExecJob != DaliBaseProperty.UpdatePriority.Default)
                                            CurrentProperty.Priority = job.ChangePriorityAfterExecJob;
                                        return new TransitionEventArgs((int)TransitionEvents.OnReadProperty, null);
                                    }
                                    break;
                                case DaliDeviceUpdateJob.JobType.ChangePriority:
                                    // CurrentProperty here is the job's property, looked up
                                    // by its id.
                                    CurrentProperty = CurrentDevice.Properties.GetPropById(job.PropertyId);
                                    if (CurrentProperty != null)
                                        CurrentProperty.Priority = job.ChangePriorityAfterExecJob;
                                    break;
                                // Memory-bank reads are started only from a queued job.
                                case DaliDeviceUpdateJob.JobType.ReadMemoryBanks:
                                    return new TransitionEventArgs((int)TransitionEvents.OnReadMemoryBanks, null);
                            }
                        }
                    }
                    break;

                case PreferredUpdateMode.JobQueueAndInstantUpdate:
                case PreferredUpdateMode.AllUpdateable:
                case PreferredUpdateMode.OnlyOfflineProperties:
                    if (CurrentDevice.AreThereMemoryBanksWriteTasks)
                        return new TransitionEventArgs((int)TransitionEvents.OnWriteMemoryBanks, null);
                    return new TransitionEventArgs((int)TransitionEvents.OnSelectProperty, null);
            }
            // Reached for an empty queue, an offline device, a null job, a finished ChangePriority
            // job or a dropped job.
            return new TransitionEventArgs((int)TransitionEvents.OnSelectDevice, null);
        }

        /// <summary>
        /// Runs between banks. Once the bank cursor has passed the last bank, the bank-backed
        /// properties are updated. On a read that finds the banks in state Waiting, the banks
        /// become Initialized and get their configs assigned. Otherwise the next bank starts with
        /// an addressed read.
        /// </summary>
        private TransitionEventArgs State_ReadMemoryBanks(object sender, StateEventArgs eventargs)
        {
            if (_currentMemoryBankIndex >= CurrentDevice.MemoryBanks.Count)
            {
                CurrentDevice.UpdateMemoryBankProperties();

                if (CurrentDevice.MemoryBanks.State == MemoryBankOperateState.Waiting)
                {
                    CurrentDevice.MemoryBanks.State = MemoryBankOperateState.Initialized;
                    CurrentDevice.AssignMemoryBankConfigs();
                }

                return new TransitionEventArgs((int)TransitionEvents.OnUpdateMemoryBanksInfo, null);
            }

            _doInitMemoryBankCellAddress = true;

            return new TransitionEventArgs((int)TransitionEvents.OnInitialReadMemoryCell, null);
        }

        /// <summary>
        /// Stores the answer for the cell just read and steps to the next one.
        /// </summary>
        private TransitionEventArgs State_WaitForReadMemoryCell(object sender, StateEventArgs eventargs)
        {
            var stateCondition = (WaitForSequenceEvaluatedStateCondition)eventargs.State.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));
            if (stateCondition.Sequence != null)
            {
                // An error on the very first cell, bank 0 cell 0, marks the device as having no
                // memory banks and ends the bank.
                if (_currentMemoryBankIndex == 0 && _currentMemoryCellIndex == 0 && stateCondition.Sequence.HasErrors)
                {
                    CurrentDevice.MemoryBanks.State = MemoryBankOperateState.NoMemoryBanks;
                    return new TransitionEventArgs((int)TransitionEvents.OnFinishReadMemoryCells, null);
                }

                // Results outside the known banks or beyond a bank's MaxCellCount are discarded;
                // an error in range is stored as null.
                if (_currentMemoryBankIndex < CurrentDevice.MemoryBanks.Count && _currentMemoryCellIndex <= CurrentDevice.MemoryBanks[_currentMemoryBankIndex].MaxCellCount)
                {
                    byte? result = stateCondition.Sequence.HasErrors ? null : (byte?)stateCondition.Sequence.QueryResultByte;
                    CurrentDevice.MemoryBanks.UpdateByInitializeCell(_currentMemoryBankIndex, _currentMemoryCellIndex, result);
                }
            }

            // A cell index below byte.MaxValue keeps the per-cell loop going; byte.MaxValue ends
            // the bank.
            CurrentDevice.MemoryBanks.GetNextReadIndex(ref _currentMemoryBankIndex, ref _currentMemoryCellIndex);
            if (_currentMemoryCellIndex < byte.MaxValue)
            {
                var tempCellIndex = _currentMemoryCellIndex;
                _doInitMemoryBankCellAddress = tempCellIndex + 1 != _currentMemoryCellIndex;
                return new TransitionEventArgs((int)TransitionEvents.OnReadMemoryCell, null);
            }
            return new TransitionEventArgs((int)TransitionEvents.OnFinishReadMemoryCells, null);
        }

        /// <summary>
        /// Decides how to service the selected property. Instant updates fire an initialize
        /// progress event and are read, read then written, or written by type, if the needed getter
        /// or setter sequence type is defined. Other properties are written when a setter is ready,
        /// else read when a getter is ready. Otherwise the round ends.
        /// </summary>
        private TransitionEventArgs State_PropertySelected(object sender, StateEventArgs eventargs)
        {
            if (CurrentProperty != null)
            {
                if (CurrentProperty.InstantUpdate != DaliBaseProperty.InstantUpdateType.None)
                    LineEngine.FireLineEngineChangedEvent(DaliEngineInitializeProgress, new DaliLineProgress(0, 0, 64));

                switch (CurrentProperty.InstantUpdate)
                {
                    case DaliBaseProperty.InstantUpdateType.UpdateByReading:
                        if (CurrentProperty.GetterDaliCommandSequenceType != DaliCommandSequenceType.Undefined)
                            return new TransitionEventArgs((int)TransitionEvents.OnReadProperty, null);
                        break;

                    case DaliBaseProperty.InstantUpdateType.UpdateByReadingThenWriting:
                        // UpdateByReadingThenWriting starts with a read even when only the setter
                        // is defined; the switch to writing happens in State_WaitForReadProperty.
                        if (CurrentProperty.GetterDaliCommandSequenceType != DaliCommandSequenceType.Undefined
                            || CurrentProperty.SetterDaliCommandSequenceType != DaliCommandSequenceType.Undefined)
                            return new TransitionEventArgs((int)TransitionEvents.OnReadProperty, null);
                        break;

                    case DaliBaseProperty.InstantUpdateType.UpdateByWriting:
                        if (CurrentProperty.SetterDaliCommandSequenceType != DaliCommandSequenceType.Undefined)
                            return new TransitionEventArgs((int)TransitionEvents.OnWriteProperty, null);
                        break;

                    default:
                        if (CurrentProperty.IsReadyForSendSetterCmdSeq())
                            return new TransitionEventArgs((int)TransitionEvents.OnWriteProperty, null);
                        if (CurrentProperty.IsReadyForSendGetterCmdSeq())
                            return new TransitionEventArgs((int)TransitionEvents.OnReadProperty, null);
                        break;
                }
            }

            // No work is left for this device: unit-test mode moves straight to the next device,
            // normal mode returns to Idle.
            return new TransitionEventArgs(_isUnitTestMode ? (int)TransitionEvents.OnSelectDevice : (int)TransitionEvents.OnIdle, null);
        }

        /// <summary>
        /// Instant-update writes are completed and confirmed here; other written properties keep
        /// the WaitForConfirmation state set by Trans_WriteProperty. The property is cleared in
        /// both cases and selection starts again.
        /// </summary>
        private TransitionEventArgs State_PropertyWritten(object sender, StateEventArgs eventargs)
        {
            if (CurrentProperty.InstantUpdate != DaliBaseProperty.InstantUpdateType.None)
            {
                CurrentProperty.FinishInstantUpdateJob();
                CurrentProperty.State = DaliBaseProperty.ValueState.Confirmed;
            }

            CurrentProperty = null;
            return new TransitionEventArgs((int)TransitionEvents.OnSelectProperty, null);
        }

        /// <summary>
        /// Records the read outcome: a missing sequence, errors or collisions give Error, anything
        /// else Confirmed. Instant reads are then closed or turned into a pending write. Reads of
        /// the status or random-address property update the device's online state.
        /// </summary>
        private TransitionEventArgs State_WaitForReadProperty(object sender, StateEventArgs eventargs)
        {
            var stateCondition = (WaitForSequenceEvaluatedStateCondition)eventargs.State.ActionStateCondition ?? throw new NullReferenceException(nameof(stateCondition));
            if (stateCondition.Sequence != null)
                CurrentProperty.State = stateCondition.Sequence.HasErrors || stateCondition.Sequence.HasCollisions
                    ? DaliBaseProperty.ValueState.Error
                    : DaliBaseProperty.ValueState.Confirmed;
            else
                CurrentProperty.State = DaliBaseProperty.ValueState.Error;

            // flag for job handling, if we are started only one time, we need to remove the job form the device-queue, if we can start this again and again cyclic, we will not remove the job after execute!
            switch (CurrentProperty.InstantUpdate)
            {
                case DaliBaseProperty.InstantUpdateType.UpdateByReading:
                    CurrentProperty.FinishInstantUpdateJob();
                    break;
                case DaliBaseProperty.InstantUpdateType.UpdateByReadingThenWriting:
                    CurrentProperty.ChangeInstantUpdateJobToUpdateByWriting();
                    break;
            }

            // All three protocols apply the same rule: only the status and random-address
            // properties decide whether the device is online.
            if (CurrentDevice != null)
            {
                switch (CurrentDevice.ProtocolType)
                {
                    case Std1:
                        if (CurrentProperty.Id == DaliDevicePropertyIds.PropIdStatus || CurrentProperty.Id == DaliDevicePropertyIds.PropIdRandomAddress)
                            SetCurrentDeviceStateByCurrentPropertyState();
                        break;
                    case Osm:
                        if (CurrentProperty.Id == DaliDevicePropertyIds.PropIdStatus || CurrentProperty.Id == DaliDevicePropertyIds.PropIdRandomAddress)
                            SetCurrentDeviceStateByCurrentPropertyState();
                        break;
                    case Input:
                        if (CurrentProperty.Id == DaliDevicePropertyIds.PropIdStatus || CurrentProperty.Id == DaliDevicePropertyIds.PropIdRandomAddress)
                            SetCurrentDeviceStateByCurrentPropertyState();
                        break;
                }
            }

            if (CurrentProperty.InstantUpdate == DaliBaseProperty.InstantUpdateType.None)
                CurrentProperty = null;

            // Clearing the sequence keeps a later visit to this state from evaluating the same
            // answer again.
            if (stateCondition.Sequence != null)
                stateCondition.Sequence = null;

            return new TransitionEventArgs((int)TransitionEvents.OnSelectProperty, null);
        }

        /// <summary>
        /// Maps a status or random-address read to the device state. Confirmed sets the device
        /// online, refills its offline countdown and clears the collision flag. An error with a
        /// collision only flags the collision; otherwise each error uses one countdown step and
        /// resets the property to WaitForConfirmation. The next error after the countdown reaches 0
        /// sets the device offline, so a countdown of 2 goes 1, 0, Offline.
        /// </summary>
        private void SetCurrentDeviceStateByCurrentPropertyState()
        {
            if (CurrentDevice == null)
                return;
            switch (CurrentProperty.State)
            {
                case DaliBaseProperty.ValueState.Confirmed:
                {
                    CurrentDevice.State = DaliDeviceState.Online;
                    CurrentDevice.GoOfflineCountDown = DaliRealDevice.GoOfflineCountDownInitial;
                    CurrentDevice.IsCollisionDetected = false;
                    break;
                }
                case DaliBaseProperty.ValueState.Error:
                {
                    if (CurrentProperty.CollisionOccurred)
                    {
                        if (!CurrentDevice.IsCollisionDetected)
                            CurrentDevice.IsCollisionDetected = true;
                    }
                    else if (CurrentDevice.GoOfflineCountDown > 0)
                    {
                        CurrentDevice.GoOfflineCountDown--;
                        CurrentProperty.State = DaliBaseProperty.ValueState.WaitForConfirmation;
                    }
                    else
                        CurrentDevice.State = DaliDeviceState.Offline;

                    if (CurrentProperty.CollisionOccurred)
                        CurrentDevice.IsCollisionDetected = true;
                    break;
                }
            }
        }

        #endregion Transition Actions
    }
}

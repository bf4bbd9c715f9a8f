/*
 * Drives all actions on the devices of one DALI line with a state machine that F builds from
 * states and WA-keyed transitions. V starts a run by resetting the device iteration and feeding
 * SelectNextDevice. From there each state's Evaluate function reads the reply of the last sequence
 * and returns the next WA input, and the matching transition's handler builds the next sequence
 * and hands it to L. Most handlers store that sequence in the target state's BH condition, where
 * the next Evaluate reads it back. Memory cursors, query lists, the selected device and the
 * current property are fields shared across these steps.
 */
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System;
using System.Collections.Generic;

namespace A
{
    // Manager to execute all actions on the devices of a DALI line
    internal sealed class GA : UH
    {
        public enum IA
        {
            K = 0,
            D = 1,
            M = 2,
        }

        /// <summary>
        /// Inputs fed to the state machine. Each Evaluate function returns one of these wrapped in
        /// a JH, and the transition table built by F picks the transition whose source state and
        /// input match. Values are cast to int for JH, so the table matches on numbers, not names.
        /// </summary>
        internal enum WA
        {
            Idle = 0,
            SelectNextDevice = 1,
            DeviceSelected = 2,
            ReadMemoryBanks = 3,
            ReadMemoryBank = 4,
            ReadNextMemoryByte = 5,
            MemoryBankRead = 6,
            WriteMemoryBanks = 7,
            WriteMemoryBank = 8,
            WriteNextMemoryByte = 9,
            MemoryBankWritten = 10,
            MemoryBanksDone = 11,
            SelectProperty = 12,
            SetProperty = 13,
            GetProperty = 14,
            Discover = 15,
            QueryRandomAddress = 16,
            QueryDeviceTypes = 17,
            QueryNextDeviceType = 18,
            DeviceTypesDone = 19,
            QueryInstances = 20,
            QueryNextInstance = 21,
            InstancesDone = 22,
        }

        /// <summary>
        /// Key into the VH options read by V. Its value is cast to LH.XH and becomes
        /// PropertyUpdatePriority; LH.XH.O is used when the key is absent.
        /// </summary>
        public static string K = QBY.K(13833);

        /// <summary>
        /// Key into the VH options read by V. Its bool value becomes continueLoop; false is used
        /// when the key is absent.
        /// </summary>
        public static string D = QBY.K(13878);

        /// <summary>
        /// Number of instances the device reported in EvaluateInstanceCount. Together with the cap
        /// of 32 it bounds the instance query loop, and QueryInstanceCount resets it to 0 before
        /// each query.
        /// </summary>
        private int instanceCount;

        /// <summary>
        /// Device types confirmed by EvaluateNextDeviceType during one device type query.
        /// QueryDeviceTypes clears the set, and CompleteDeviceTypeQuery hands it to the device.
        /// </summary>
        private readonly HashSet<DaliRealBallastDeviceType> supportedDeviceTypes = new HashSet<DaliRealBallastDeviceType>();
        /// <summary>
        /// Candidate entries probed one by one through deviceTypeIndex. EvaluateDeviceTypeQuery
        /// builds this list from the queried device type.
        /// </summary>
        private readonly List<DaliGeneric.PU> deviceTypesToQuery = new List<DaliGeneric.PU>();
        /// <summary>
        /// Instance types collected in instance index order. Its Count is also the index of the
        /// next instance queried.
        /// </summary>
        private readonly List<byte> instanceTypes = new List<byte>();

        /// <summary>
        /// Position in the line's device list, passed by reference to the device list on each
        /// selection. The constructor, V and ResetDeviceIndex set it to -1, the start value.
        /// </summary>
        private int deviceIndex;

        /// <summary>
        /// Update mode returned together with the selected device. DispatchDeviceJob and
        /// SelectProperty both branch on it.
        /// </summary>
        private AI.PI updateMode;

        /// <summary>
        /// Search position for cursor-based property selection within one device. It is emptied
        /// whenever a new device is selected, so the search starts over for each device.
        /// </summary>
        private string propertyCursor;

        /// <summary>
        /// Device type value from the last device type query. It is -1 when the query failed or the
        /// value could not be used.
        /// </summary>
        private int queriedDeviceType;

        /// <summary>
        /// Index into deviceTypesToQuery of the entry being probed. QueryDeviceTypes starts it at 0
        /// and EvaluateNextDeviceType advances it once per reply.
        /// </summary>
        private int deviceTypeIndex;

        /// <summary>
        /// Backing field for SelectedDevice. It is only replaced through the property setter, so H
        /// runs on the device being released.
        /// </summary>
        private QI selectedDevice;

        /// <summary>
        /// Protocol used by the discovery sequence that StartDiscovery sends. It is reset to
        /// DaliStandard when a discovery starts or finishes.
        /// </summary>
        private DaliProtocolType discoveryProtocol;

        /// <summary>
        /// Discovery schedule. -1 means nothing is pending and 0 means discovery is due now. A
        /// positive value is a HighResolutionCounter.Microseconds time after which
        /// EvaluateLineState starts discovery.
        /// </summary>
        private long discoveryDueTime;

        /// <summary>
        /// When true, EvaluateProperty moves on to the next device after the last property instead
        /// of returning to idle.
        /// </summary>
        private bool continueLoop;

        /// <summary>
        /// True when the next memory byte must use an addressed command that carries bank and
        /// offset. False allows the shorter sequential next-byte command.
        /// </summary>
        private bool addressMemoryByte;

        /// <summary>
        /// Memory cursor bank. The device's memory object advances bank and offset together by
        /// reference, and 0xFF in both marks the end of a write.
        /// </summary>
        private byte memoryBank;

        /// <summary>
        /// Memory cursor offset within the bank. An offset of 0xFF after an advance means the
        /// current bank is finished.
        /// </summary>
        private byte memoryOffset;

        /// <summary>
        /// Sequential accesses since the last addressed one. It is capped at 5; the next access
        /// after that is addressed again.
        /// </summary>
        private uint sequentialAccessCount;

        private LH.XH propertyUpdatePriority;

        private LH currentProperty;

        /// <summary>
        /// The constructor starts with no discovery pending (-1), the iteration before the first
        /// device (-1), update mode AI.PI.S and addressed memory access.
        /// </summary>
        public GA(MI e) : base(QBY.K(13782), e)
        {
            PropertyUpdatePriority = LH.XH.O;
            propertyCursor = string.Empty;
            updateMode = AI.PI.S;
            deviceIndex = -1;
            continueLoop = false;
            discoveryProtocol = DaliProtocolType.DaliStandard;
            discoveryDueTime = -1;
            addressMemoryByte = true;
        }

        public string PropertyCursor
        {
            get => propertyCursor;
            protected set => propertyCursor = value;
        }

        public LH.XH PropertyUpdatePriority
        {
            get => propertyUpdatePriority;
            protected set => propertyUpdatePriority = value;
        }

        public QI SelectedDevice
        {
            get => selectedDevice;
            protected set
            {
                // Assigning the same device again does nothing, so H is not called on a device
                // that stays selected. Otherwise H runs on the previous device before it is
                // replaced, including when null is assigned.
                if (selectedDevice == value)
                {
                    return;
                }

                selectedDevice?.H();
                selectedDevice = value;
            }
        }

        public LH CurrentProperty
        {
            get => currentProperty;
            protected set => currentProperty = value;
        }

        public override void V(VH e)
        {
            // A null options object keeps the previous priority and loop setting.
            if (e != null)
            {
                PropertyUpdatePriority = (LH.XH)(e.ContainsKey(K) ? e[K] : LH.XH.O);
                continueLoop = (bool)(e.ContainsKey(D) ? e[D] : false);
            }

            // Selection and index are cleared before SelectNextDevice is fed, so every run starts
            // at the beginning of the device list.
            SelectedDevice = null;
            CurrentProperty = null;

            deviceIndex = -1;

            // Transitions out of the idle, dispatch and property selection states accept this
            // input.
            S(this, new JH((int)WA.SelectNextDevice, null));

            J();
        }

        // Creates the states and transitions of the state machine of this manager.
        protected override YH F()
        {
            // Each state pairs a name with the function run when the state is evaluated. That
            // function returns the next WA input, or null, as OnIdle does.
            var idleState = new YH(QBY.K(8167), OnIdle);
            var selectDeviceState = new YH(QBY.K(13199), EvaluateLineState);
            var dispatchState = new YH(QBY.K(13228), DispatchDeviceJob);
            var memoryBankReadState = new YH(QBY.K(13265), EvaluateMemoryBankRead);
            var memoryByteReadState = new YH(QBY.K(13296), EvaluateMemoryByteRead);
            var memoryBankWriteState = new YH(QBY.K(13339), EvaluateMemoryBankWrite);
            var memoryByteWriteState = new YH(QBY.K(13386), EvaluateMemoryByteWrite);
            var selectPropertyState = new YH(QBY.K(13431), EvaluateProperty);
            var setPropertyState = new YH(QBY.K(13464), EvaluateSetProperty);
            var getPropertyState = new YH(QBY.K(13495), EvaluateGetProperty);
            var discoveryState = new YH(QBY.K(12269), EvaluateDiscovery);
            var randomAddressState = new YH(QBY.K(12046), EvaluateRandomAddress);
            var deviceTypesState = new YH(QBY.K(13534), EvaluateDeviceTypeQuery);
            var nextDeviceTypeState = new YH(QBY.K(13591), EvaluateNextDeviceType);
            var instanceCountState = new YH(QBY.K(13670), EvaluateInstanceCount);
            var nextInstanceState = new YH(QBY.K(13727), EvaluateInstance);

            // Only states whose sequence reply is read later get a BH condition. Transition
            // handlers store their sequence in it and the Evaluate functions read it back. States
            // without one only decide, or send without keeping the sequence.
            memoryByteReadState.ActionStateCondition = new UH.BH(memoryByteReadState, this, 80);
            memoryBankWriteState.ActionStateCondition = new UH.BH(memoryBankWriteState, this, 80);
            memoryByteWriteState.ActionStateCondition = new UH.BH(memoryByteWriteState, this, 80);
            getPropertyState.ActionStateCondition = new UH.BH(getPropertyState, this, 80);
            discoveryState.ActionStateCondition = new UH.BH(discoveryState, this, 80);
            randomAddressState.ActionStateCondition = new UH.BH(randomAddressState, this, 80);
            deviceTypesState.ActionStateCondition = new UH.BH(deviceTypesState, this, 80);
            nextDeviceTypeState.ActionStateCondition = new UH.BH(nextDeviceTypeState, this, 80);
            instanceCountState.ActionStateCondition = new UH.BH(instanceCountState, this, 80);
            nextInstanceState.ActionStateCondition = new UH.BH(nextInstanceState, this, 80);

            // The idle state is where the machine rests between runs. V restarts it from here with
            // SelectNextDevice.
            IdleState = idleState;

            // Transitions
            // ===========
            var resetDeviceIndex = new TransitionHandler(ResetDeviceIndex);
            // Handlers run while a transition is taken; they prepare cursors or send sequences.
            // The state functions decide the next input.
            var selectNextDevice = new TransitionHandler(SelectNextDevice);
            var noAction = new TransitionHandler(NoAction);
            var initMemoryBankRead = new TransitionHandler(InitMemoryBankRead);
            var readFirstMemoryByte = new TransitionHandler(ReadFirstMemoryByte);
            var readNextMemoryByte = new TransitionHandler(ReadNextMemoryByte);
            var advanceMemoryRead = new TransitionHandler(AdvanceMemoryReadCursor);
            var initMemoryBankWrite = new TransitionHandler(InitMemoryBankWrite);
            var writeFirstMemoryByte = new TransitionHandler(WriteFirstMemoryByte);
            var writeNextMemoryByte = new TransitionHandler(WriteNextMemoryByte);
            var finishMemoryBankWrite = new TransitionHandler(FinishMemoryBankWrite);
            var completeMemoryAccess = new TransitionHandler(CompleteMemoryAccess);
            var selectProperty = new TransitionHandler(SelectProperty);
            var setProperty = new TransitionHandler(SetProperty);
            var getProperty = new TransitionHandler(GetProperty);
            var startDiscovery = new TransitionHandler(StartDiscovery);
            var completeDeviceTypeQuery = new TransitionHandler(CompleteDeviceTypeQuery);
            var queryRandomAddress = new TransitionHandler(QueryRandomAddress);
            var queryDeviceTypes = new TransitionHandler(QueryDeviceTypes);
            var queryNextDeviceType = new TransitionHandler(QueryNextDeviceType);
            var queryInstanceCount = new TransitionHandler(QueryInstanceCount);
            var queryNextInstance = new TransitionHandler(QueryNextInstance);
            var completeInstanceQuery = new TransitionHandler(CompleteInstanceQuery);

            // Earlier transitions are cleared so that calling F again does not add a second copy
            // of each entry.
            Transitions.Clear();

            // device selection
            Transitions.K(new FH(idleState, new JH((int)WA.SelectNextDevice, null), selectNextDevice, selectDeviceState));
            // From device selection: a selected device goes to job dispatch. A pending discovery
            // or random address request takes precedence, and no device leads back to idle.
            Transitions.K(new FH(selectDeviceState, new JH((int)WA.DeviceSelected, null), noAction, dispatchState));
            Transitions.K(new FH(selectDeviceState, new JH((int)WA.Discover, null), startDiscovery, discoveryState));
            Transitions.K(new FH(selectDeviceState, new JH((int)WA.QueryRandomAddress, null), queryRandomAddress, randomAddressState));
            Transitions.K(new FH(selectDeviceState, new JH((int)WA.Idle, null), resetDeviceIndex, idleState));

            // job dispatching
            Transitions.K(new FH(dispatchState, new JH((int)WA.WriteMemoryBanks, null), initMemoryBankWrite, memoryBankWriteState));
            // Dispatch can also return to device selection, which runs SelectNextDevice again and
            // moves to the next device.
            Transitions.K(new FH(dispatchState, new JH((int)WA.ReadMemoryBanks, null), initMemoryBankRead, memoryBankReadState));
            Transitions.K(new FH(dispatchState, new JH((int)WA.SelectProperty, null), selectProperty, selectPropertyState));
            Transitions.K(new FH(dispatchState, new JH((int)WA.SelectNextDevice, null), selectNextDevice, selectDeviceState));
            Transitions.K(new FH(dispatchState, new JH((int)WA.SetProperty, null), setProperty, setPropertyState));
            Transitions.K(new FH(dispatchState, new JH((int)WA.GetProperty, null), getProperty, getPropertyState));

            // memory bank read loop
            Transitions.K(new FH(memoryBankReadState, new JH((int)WA.ReadMemoryBank, null), readFirstMemoryByte, memoryByteReadState));
            // When all banks are read, CompleteMemoryAccess runs and control returns to dispatch.
            // Dispatch then takes the next queued job of the same device.
            Transitions.K(new FH(memoryBankReadState, new JH((int)WA.MemoryBanksDone, null), completeMemoryAccess, dispatchState));
            // This self-transition makes each byte one pass through the byte read state, with the
            // handler sending the next read.
            Transitions.K(new FH(memoryByteReadState, new JH((int)WA.ReadNextMemoryByte, null), readNextMemoryByte, memoryByteReadState));
            Transitions.K(new FH(memoryByteReadState, new JH((int)WA.MemoryBankRead, null), advanceMemoryRead, memoryBankReadState));

            // memory bank write loop
            Transitions.K(new FH(memoryBankWriteState, new JH((int)WA.WriteMemoryBank, null), writeFirstMemoryByte, memoryByteWriteState));
            Transitions.K(new FH(memoryBankWriteState, new JH((int)WA.MemoryBanksDone, null), completeMemoryAccess, dispatchState));
            // This self-transition makes each modified byte one pass through the byte write state.
            // FinishMemoryBankWrite closes the bank and moves the cursor.
            Transitions.K(new FH(memoryByteWriteState, new JH((int)WA.WriteNextMemoryByte, null), writeNextMemoryByte, memoryByteWriteState));
            Transitions.K(new FH(memoryByteWriteState, new JH((int)WA.MemoryBankWritten, null), finishMemoryBankWrite, memoryBankWriteState));

            // property loop
            Transitions.K(new FH(selectPropertyState, new JH((int)WA.SetProperty, null), setProperty, setPropertyState));
            Transitions.K(new FH(selectPropertyState, new JH((int)WA.GetProperty, null), getProperty, getPropertyState));
            // DeviceSelected from property selection returns to dispatch for the same device.
            Transitions.K(new FH(selectPropertyState, new JH((int)WA.DeviceSelected, null), noAction, dispatchState));
            Transitions.K(new FH(selectPropertyState, new JH((int)WA.Idle, null), resetDeviceIndex, idleState));
            Transitions.K(new FH(selectPropertyState, new JH((int)WA.SelectNextDevice, null), selectNextDevice, selectDeviceState));
            // After a write the property can be read back; after a read, selection continues with
            // the next property.
            Transitions.K(new FH(setPropertyState, new JH((int)WA.GetProperty, null), getProperty, getPropertyState));
            Transitions.K(new FH(setPropertyState, new JH((int)WA.SelectProperty, null), selectProperty, selectPropertyState));
            Transitions.K(new FH(getPropertyState, new JH((int)WA.SelectProperty, null), selectProperty, selectPropertyState));

            // discovery
            Transitions.K(new FH(discoveryState, new JH((int)WA.Discover, null), startDiscovery, discoveryState));
            // Discover loops on the discovery state so that a second protocol can be tried; Idle
            // ends discovery.
            Transitions.K(new FH(discoveryState, new JH((int)WA.Idle, null), resetDeviceIndex, idleState));

            // random address, device types and instances
            Transitions.K(new FH(randomAddressState, new JH((int)WA.Idle, null), resetDeviceIndex, idleState));
            Transitions.K(new FH(randomAddressState, new JH((int)WA.QueryDeviceTypes, null), queryDeviceTypes, deviceTypesState));
            Transitions.K(new FH(randomAddressState, new JH((int)WA.QueryInstances, null), queryInstanceCount, instanceCountState));
            // Both query chains end in idle after their completion handler, so the next run starts
            // again with device selection.
            Transitions.K(new FH(deviceTypesState, new JH((int)WA.DeviceTypesDone, null), completeDeviceTypeQuery, idleState));
            Transitions.K(new FH(deviceTypesState, new JH((int)WA.QueryNextDeviceType, null), queryNextDeviceType, nextDeviceTypeState));
            Transitions.K(new FH(nextDeviceTypeState, new JH((int)WA.QueryNextDeviceType, null), queryNextDeviceType, nextDeviceTypeState));
            Transitions.K(new FH(nextDeviceTypeState, new JH((int)WA.DeviceTypesDone, null), completeDeviceTypeQuery, idleState));
            Transitions.K(new FH(instanceCountState, new JH((int)WA.QueryNextInstance, null), queryNextInstance, nextInstanceState));
            Transitions.K(new FH(nextInstanceState, new JH((int)WA.QueryNextInstance, null), queryNextInstance, nextInstanceState));
            Transitions.K(new FH(nextInstanceState, new JH((int)WA.InstancesDone, null), completeInstanceQuery, idleState));

            return idleState;
        }

        // Requests a discovery of unaddressed devices, starting with the IEC protocol.
        internal void L()
        {
            // A due time of 0 makes EvaluateLineState start discovery on its next pass.
            discoveryDueTime = 0;
            discoveryProtocol = DaliProtocolType.DaliStandard;
        }

        // Requests a discovery of unaddressed devices.
        internal void P()
        {
            // Unlike L, this keeps discoveryProtocol, although EvaluateLineState sets it to
            // DaliStandard when discovery starts.
            discoveryDueTime = 0L;
        }

        #region Memory Bank Write

        /// <summary>
        /// Ends the write of a memory bank and moves the write cursor to the next bank.
        /// </summary>
        private void FinishMemoryBankWrite(object state, FH transition, JH input)
        {
            // The sequence goes into the condition of the bank write state, the target of this
            // transition.
            var stateCondition = (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            DaliProtocolType protocolType = SelectedDevice.ProtocolType;
            // Only DaliInput devices get the closing YA sequence for the bank; for other protocols
            // only the cursor moves.
            if (protocolType == DaliProtocolType.DaliInput)
            {
                stateCondition.Sequence = new YA(null,
                    LineEngine.NextSequenceTransactionId,
                    SelectedDevice.PropObjShortAddress.get_L(),
                    memoryBank, true);
                L(stateCondition.Sequence);
            }
            // Moves the cursor past the written bank. EvaluateMemoryBankWrite then sees either a
            // new bank or both values at 0xFF.
            SelectedDevice.get_DY().J(ref memoryBank, ref memoryOffset);
        }

        /// <summary>
        /// Completes a memory bank read or write of the selected device.
        /// </summary>
        private void CompleteMemoryAccess(object state, FH transition, JH input)
        {
            // Runs on both the read and the write MemoryBanksDone transitions; a null device is
            // skipped.
            SelectedDevice?.DY();
        }

        /// <summary>
        /// Writes the next modified memory bank byte, addressed or sequential.
        /// </summary>
        private void WriteNextMemoryByte(object state, FH transition, JH input)
        {
            // A byte without a pending ModifyValue sends nothing, and the sequential counters stay
            // untouched in that case.
            var property = SelectedDevice?.get_DY().D(memoryBank, memoryOffset);
            if (property == null || !property.ModifyValue.HasValue)
            {
                return;
            }

            var stateCondition = (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            // Up to five sequential writes follow an addressed one. Trace with contiguous offsets:
            // successive calls raise the count from 1 to 5. The next call finds 5, resets it to 0
            // and forces an addressed write.
            if (!addressMemoryByte && sequentialAccessCount < 5)
            {
                sequentialAccessCount++;
            }
            else
            {
                sequentialAccessCount = 0;
                addressMemoryByte = true;
            }

            switch (SelectedDevice.ProtocolType)
            {
                // Only DaliInput devices have write sequences here. KA carries bank and offset,
                // while DA carries only the value.
                case DaliProtocolType.DaliInput:
                    if (addressMemoryByte)
                    {
                        stateCondition.Sequence = new KA(null,
                            LineEngine.NextSequenceTransactionId,
                            SelectedDevice.PropObjShortAddress.get_L(),
                            memoryBank,
                            memoryOffset,
                            property.ModifyValue.Value,
                            false);
                    }
                    else
                    {
                        stateCondition.Sequence = new DA(null,
                            LineEngine.NextSequenceTransactionId,
                            property.ModifyValue.Value);
                    }
                    // Value takes ModifyValue as soon as the sequence is handed to L, before any
                    // reply arrives.
                    property.Value = property.ModifyValue.Value;
                    L(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Writes the first modified byte of a memory bank.
        /// </summary>
        private void WriteFirstMemoryByte(object state, FH transition, JH input)
        {
            // The cursor lookup matches WriteNextMemoryByte, but the first byte of a bank always
            // uses the addressed KA with its last argument true. The sequential counter is not
            // touched.
            var stateCondition = (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            var property = SelectedDevice.get_DY().D(memoryBank, memoryOffset);
            if (property != null && property.ModifyValue.HasValue)
            {
                switch (SelectedDevice.ProtocolType)
                {
                    case DaliProtocolType.DaliInput:
                        stateCondition.Sequence = new KA(null,
                            LineEngine.NextSequenceTransactionId,
                            SelectedDevice.PropObjShortAddress.get_L(),
                            memoryBank, memoryOffset,
                            property.ModifyValue.Value,
                            true);
                        property.Value = property.ModifyValue.Value;
                        L(stateCondition.Sequence);
                        break;
                }
            }
        }

        /// <summary>
        /// Initialises the memory bank write cursor.
        /// </summary>
        private void InitMemoryBankWrite(object state, FH transition, JH input)
        {
            // Sets the write cursor through out parameters. EvaluateMemoryBankWrite then checks it
            // against 0xFF.
            SelectedDevice.get_DY().O(out memoryBank, out memoryOffset);
        }

        /// <summary>
        /// Moves to the next modified memory bank byte and decides whether the bank is written.
        /// </summary>
        private JH EvaluateMemoryByteWrite(object state, KH leaveEdge)
        {
            // The offset before the move is needed to tell contiguous bytes apart. Offset 3 moving
            // to 4 gives 3+1 == 4, so addressMemoryByte becomes false and a sequential write may
            // follow. Offset 3 moving to 7 forces an addressed write.
            byte prev = memoryOffset;
            SelectedDevice.get_DY().J(ref memoryBank, ref memoryOffset);

            addressMemoryByte = (prev + 1) != memoryOffset;

            // Offset 0xFF marks the end of the current bank; any lower offset is another byte to
            // write.
            if (memoryOffset < 0xFF)
            {
                return new JH(
                    (int)WA.WriteNextMemoryByte, null);
            }

            return new JH(
                (int)WA.MemoryBankWritten, null);
        }

        /// <summary>
        /// Decides whether all modified memory banks have been written.
        /// </summary>
        private JH EvaluateMemoryBankWrite(object state, KH leaveEdge)
        {
            // Bank and offset both at 0xFF mean that no modified byte remains. set_D(false) is
            // called on the memory object before the write loop is left.
            if (memoryBank >= 0xFF && memoryOffset >= 0xFF)
            {
                SelectedDevice.get_DY().set_D(false);
                return new JH(
                    (int)WA.MemoryBanksDone, null);
            }

            // The first byte of every bank is addressed.
            addressMemoryByte = true;
            return new JH(
                (int)WA.WriteMemoryBank, null);
        }

        #endregion

        #region Instances

        /// <summary>
        /// Stores the queried instance type and decides whether more instances are to be queried.
        /// </summary>
        private JH EvaluateInstance(object state, KH leaveEdge)
        {
            // Devices that are not DaliInput end the chain at once.
            if (SelectedDevice.ProtocolType != DaliProtocolType.DaliInput)
            {
                return new JH(
                    (int)WA.InstancesDone, null);
            }
            var stateCondition = (UH.BH)leaveEdge?.State.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));

            // A valid reply adds one instance type, so Count doubles as the next index. With
            // instanceCount 3, instances 0, 1 and 2 are queried; after the third add Count is 3
            // and the loop ends. A device reporting more than 32 instances still stops at 32.
            if (stateCondition.Sequence != null && !stateCondition.Sequence.HasCollisions &&
                !stateCondition.Sequence.HasErrors)
            {
                instanceTypes.Add(stateCondition.Sequence.get_M());
                if (instanceTypes.Count < 32 && instanceTypes.Count < instanceCount)
                {
                    return new JH(
                        (int)WA.QueryNextInstance, null);
                }
            }

            // Errors, collisions or a missing reply end the chain with the types collected so far.
            return new JH(
                (int)WA.InstancesDone, null);
        }

        /// <summary>
        /// Stores the queried number of instances.
        /// </summary>
        private JH EvaluateInstanceCount(object state, KH leaveEdge)
        {
            if (SelectedDevice.ProtocolType != DaliProtocolType.DaliInput)
            {
                return new JH(
                    (int)WA.InstancesDone, null);
            }
            // The reported count is stored only from a clean reply. Otherwise it stays 0 from
            // QueryInstanceCount.
            var stateCondition = (UH.BH)leaveEdge.State.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));

            if (stateCondition.Sequence != null && !stateCondition.Sequence.HasCollisions &&
                !stateCondition.Sequence.HasErrors)
            {
                instanceCount = stateCondition.Sequence.get_M();
            }

            // The chain always continues to QueryNextInstance; when the count is 0, that handler
            // sends nothing.
            return new JH(
                (int)WA.QueryNextInstance, null);
        }

        /// <summary>
        /// Hands the queried instance types to the device and applies its configuration.
        /// </summary>
        private void CompleteInstanceQuery(object state, FH transition, JH input)
        {
            if (SelectedDevice.ProtocolType != DaliProtocolType.DaliInput)
            {
                return;
            }
            // Instance types are handed over first. Then the stored configuration for this
            // protocol and short address is applied, or L is called when none exists.
            var device = (WI)SelectedDevice;
            if (device == null) return;

            device.DY(instanceTypes);

            NA cfg = LineEngine.Configs.acc(SelectedDevice.ProtocolType, device.get_ShortAddress());
            if (cfg != null)
            {
                device.DY(cfg);
            }
            else
            {
                device.L();
            }
        }

        /// <summary>
        /// Sends RP for the instance whose index equals instanceTypes.Count. It uses the same 32
        /// and instanceCount limits as EvaluateInstance.
        /// </summary>
        private void QueryNextInstance(object state, FH transition, JH input)
        {
            var stateCondition = (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));

            if (SelectedDevice.ProtocolType == DaliProtocolType.DaliInput
                && instanceTypes.Count < 32 && instanceTypes.Count < instanceCount)
            {
                stateCondition.Sequence = new RP(null,
                    LineEngine.NextSequenceTransactionId,
                    DaliAddressType.Single,
                    SelectedDevice.get_ShortAddress(),
                    (byte)instanceTypes.Count);
                L(stateCondition.Sequence);
            }
        }

        /// <summary>
        /// Starts the instance chain: earlier results are cleared and a DaliInput device is asked
        /// for its instance count with JP.
        /// </summary>
        private void QueryInstanceCount(object state, FH transition, JH input)
        {
            instanceTypes.Clear();
            instanceCount = 0;

            var stateCondition = (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            if (SelectedDevice.ProtocolType == DaliProtocolType.DaliInput)
            {
                stateCondition.Sequence = new JP(null,
                    LineEngine.NextSequenceTransactionId,
                    DaliAddressType.Single,
                    SelectedDevice.get_ShortAddress());
                L(stateCondition.Sequence);
            }
        }

        #endregion

        #region Discovery

        /// <summary>
        /// Sends the discovery sequence of the protocol currently being discovered.
        /// </summary>
        private void StartDiscovery(object state, FH transition, JH input)
        {
            var stateCondition =
                (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            // Each protocol has its own broadcast sequence with byte.MaxValue as its last
            // argument. The sequence lands in the discovery state's condition for
            // EvaluateDiscovery.
            switch (discoveryProtocol)
            {
                case DaliProtocolType.DaliStandard:
                    stateCondition.Sequence = new JQ(null,
                        LineEngine.NextSequenceTransactionId,
                        DaliAddressType.Broadcast,
                        byte.MaxValue);
                    L(stateCondition.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    stateCondition.Sequence = new VL(null,
                        LineEngine.NextSequenceTransactionId,
                        DaliAddressType.Broadcast,
                        byte.MaxValue);
                    L(stateCondition.Sequence);
                    break;
                case DaliProtocolType.DaliInput:
                    stateCondition.Sequence = new FP(null,
                        LineEngine.NextSequenceTransactionId,
                        DaliAddressType.Broadcast,
                        byte.MaxValue);
                    L(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Evaluates the discovery result and either finishes the discovery or
        /// continues it with the protocol matching the line input type.
        /// </summary>
        private JH EvaluateDiscovery(object state, KH leaveEdge)
        {
            BX sequence = null;

            // The sequence is read from ActiveState's condition rather than from leaveEdge.
            var stateCondition = (UH.BH)ActiveState.ActionStateCondition;
            if (stateCondition != null)
            {
                sequence = stateCondition.Sequence;
            }

            // Discovery counts as successful when a sequence exists and has no errors.
            bool result = false;
            if ((sequence != null) && (!sequence.HasErrors))
                result = true;
            // Discovery finishes on success, or once a protocol other than DaliStandard was tried.
            // Trace on a High input line: the DaliStandard pass fails, the protocol becomes
            // DaliInput and Discover repeats. The DaliInput pass then ends here whatever its
            // result.
            if (result || discoveryProtocol != DaliProtocolType.DaliStandard)
            {
                LineEngine.UnaddressedDevicesPresent = result;
                discoveryProtocol = DaliProtocolType.DaliStandard;
                discoveryDueTime = -1;
                return new JH(
                    (int)WA.Idle, null);
            }
            // Keeps discovery due for the repeat pass.
            discoveryDueTime = 0L;

            if (LineEngine.LineInputType == DaliLineInputType.High)
            {
                discoveryProtocol = DaliProtocolType.DaliInput;
            }
            else
            {
                discoveryProtocol = DaliProtocolType.DaliStandard;
            }

            return new JH(
                (int)WA.Discover, null);
        }

        #endregion

        #region Random Address and Device Types

        /// <summary>
        /// Queries the random address of the selected device.
        /// </summary>
        private void QueryRandomAddress(object state, FH transition, JH input)
        {
            // The random address query class is picked by protocol; EvaluateRandomAddress reads
            // the reply.
            var stateCondition =
                (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            switch (SelectedDevice.ProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    stateCondition.Sequence = new XQ(null,
                        LineEngine.NextSequenceTransactionId,
                        SelectedDevice.get_ShortAddress());
                    L(stateCondition.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    stateCondition.Sequence = new EL(null,
                        LineEngine.NextSequenceTransactionId,
                        SelectedDevice.get_ShortAddress());
                    L(stateCondition.Sequence);
                    break;
                case DaliProtocolType.DaliInput:
                    stateCondition.Sequence = new VP(null,
                        LineEngine.NextSequenceTransactionId,
                        SelectedDevice.get_ShortAddress());
                    L(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Stores a changed random address and decides whether the device types or
        /// instances of the device are to be queried.
        /// </summary>
        private JH EvaluateRandomAddress(object state, KH leaveEdge)
        {
            // The reply is read from the condition of the random address state being left.
            var stateCondition = (UH.BH)leaveEdge.State.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            if (stateCondition.Sequence != null)
            {
                // A follow-up query runs when a clean reply differs from the stored address or the
                // device's values are not yet initialized. An unchanged address on an initialized
                // device ends in idle.
                if (!stateCondition.Sequence.HasErrors && !stateCondition.Sequence.HasCollisions)
                {
                    uint randomAddress = stateCondition.Sequence.get_M();
                    bool randomAddressChanged = (SelectedDevice.PropObjRandomAddress.get_L() != randomAddress);
                    if (randomAddressChanged || SelectedDevice.PropObjValuesInitialized.get_L() == 0)
                    {
                        // JY is cleared first, and the address is stored only when it changed.
                        SelectedDevice.set_JY(false);
                        if (randomAddressChanged)
                            SelectedDevice.PropObjRandomAddress.L(randomAddress, LH.QH.S, false, Guid.Empty);
                        // DaliStandard goes on to device types and DaliInput to instances; any
                        // other protocol falls through to idle.
                        switch (SelectedDevice.ProtocolType)
                        {
                            case DaliProtocolType.DaliStandard:
                                return new JH((int)WA.QueryDeviceTypes, null);
                            case DaliProtocolType.DaliInput:
                                return new JH((int)WA.QueryInstances, null);
                        }
                    }
                }
                // Reached after errors, collisions or an unchanged address; JY mirrors whether the
                // reply had collisions.
                SelectedDevice.set_JY(stateCondition.Sequence.HasCollisions);
            }

            return new JH(
                (int)WA.Idle, null);
        }

        /// <summary>
        /// Hands the supported device types to the device and applies its configuration.
        /// </summary>
        private void CompleteDeviceTypeQuery(object state, FH transition, JH input)
        {
            // Only DaliStandard devices, cast to EI, receive the device type set. The
            // configuration follows as in CompleteInstanceQuery.
            if (SelectedDevice.ProtocolType != DaliProtocolType.DaliStandard)
            {
                return;
            }
            var device = (EI)SelectedDevice;
            if (device == null) return;

            device.DY(supportedDeviceTypes);

            NA cfg = LineEngine.Configs.acc(SelectedDevice.ProtocolType, device.get_ShortAddress());
            if (cfg != null)
            {
                device.DY(cfg);
            }
            else
            {
                device.L();
            }
        }

        /// <summary>
        /// Queries whether the selected device supports the next device type.
        /// </summary>
        private void QueryNextDeviceType(object state, FH transition, JH input)
        {
            if (SelectedDevice.ProtocolType != DaliProtocolType.DaliStandard)
            {
                return;
            }
            var stateCondition =
                (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            // Returns without sending when the index is outside the list, for instance when
            // EvaluateDeviceTypeQuery left the list empty.
            if (deviceTypeIndex < 0 || deviceTypeIndex >= deviceTypesToQuery.Count)
            {
                return;
            }
            // Probes the entry's K type with FQ on the device's short address.
            DaliRealBallastDeviceType ballastType = deviceTypesToQuery[deviceTypeIndex].K;
            stateCondition.Sequence = new FQ(null,
                LineEngine.NextSequenceTransactionId,
                DaliAddressType.Single,
                SelectedDevice.get_ShortAddress(),
                ballastType);
            L(stateCondition.Sequence);
        }

        /// <summary>
        /// Queries the device type of the selected device.
        /// </summary>
        private void QueryDeviceTypes(object state, FH transition, JH input)
        {
            if (SelectedDevice.ProtocolType != DaliProtocolType.DaliStandard)
            {
                return;
            }
            var stateCondition =
                (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            // Resets the query state: -1 until a reply is evaluated, index 0, and no supported
            // types.
            queriedDeviceType = -1;
            deviceTypeIndex = 0;
            supportedDeviceTypes.Clear();
            stateCondition.Sequence = new RQ(null,
                LineEngine.NextSequenceTransactionId,
                DaliAddressType.Single,
                SelectedDevice.get_ShortAddress());
            L(stateCondition.Sequence);
        }

        /// <summary>
        /// Stores a supported device type and decides whether more device types are to be queried.
        /// </summary>
        private JH EvaluateNextDeviceType(object state, KH leaveEdge)
        {
            if (SelectedDevice.ProtocolType != DaliProtocolType.DaliStandard)
            {
                return new JH(
                    (int)WA.DeviceTypesDone, null);
            }
            BX sequence = null;
            // The sequence is read from ActiveState's condition, as in EvaluateDiscovery.
            var stateCondition = (UH.BH)ActiveState.ActionStateCondition;
            if (stateCondition != null)
            {
                sequence = stateCondition.Sequence;
            }

            if ((sequence != null) && (!sequence.HasErrors) && (!sequence.HasCollisions))
            {
                // A type counts as supported when the reply is at least the entry's yz value. A
                // failed reply skips the type but still advances the index.
                if (deviceTypeIndex < deviceTypesToQuery.Count && sequence.get_M() >= deviceTypesToQuery[deviceTypeIndex].yz)
                {
                    supportedDeviceTypes.Add(deviceTypesToQuery[deviceTypeIndex].K);
                }
            }
            // With three entries, indexes 0, 1 and 2 are probed; after the third reply the index
            // is 3 and the chain ends.
            deviceTypeIndex++;
            if (deviceTypeIndex >= deviceTypesToQuery.Count)
            {
                return new JH(
                    (int)WA.DeviceTypesDone, null);
            }

            return new JH(
                (int)WA.QueryNextDeviceType, null);
        }

        /// <summary>
        /// Evaluates the queried device type and builds the list of device types to query.
        /// </summary>
        private JH EvaluateDeviceTypeQuery(object state, KH leaveEdge)
        {
            if (SelectedDevice.ProtocolType != DaliProtocolType.DaliStandard)
            {
                return new JH(
                    (int)WA.DeviceTypesDone, null);
            }

            var stateCondition =
                (UH.BH)leaveEdge.State.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            // A reply with collisions, or no reply, ends the chain and leaves the previous list
            // untouched.
            if (stateCondition.Sequence != null && !stateCondition.Sequence.HasCollisions)
            {
                deviceTypesToQuery.Clear();
                // Error replies map to -1, which ends the chain just below.
                queriedDeviceType = !stateCondition.Sequence.HasErrors ? stateCondition.Sequence.get_M() : -1;
                if (queriedDeviceType < 0)
                {
                    return new JH(
                        (int)WA.DeviceTypesDone, null);
                }
                // Values 0 to 8 name a single type, mapped through DaliGeneric.K; its entry is
                // added when found. A mapping to None ends the chain and resets queriedDeviceType
                // to -1.
                if (queriedDeviceType < 9)
                {
                    DaliRealBallastDeviceType ballastType = DaliGeneric.K(queriedDeviceType);
                    if (ballastType != DaliRealBallastDeviceType.None)
                    {
                        if (DaliGeneric.K(ballastType, out var entry))
                        {
                            deviceTypesToQuery.Add(entry);
                        }
                        // The chain continues even without an entry; QueryNextDeviceType then
                        // sends nothing and EvaluateNextDeviceType ends it.
                        return new JH(
                            (int)WA.QueryNextDeviceType, null);
                    }
                    queriedDeviceType = -1;
                    return new JH(
                        (int)WA.DeviceTypesDone, null);
                }

                // byte.MaxValue takes every entry of DaliGeneric.c; any other value ends the
                // chain.
                if (queriedDeviceType == byte.MaxValue)
                {
                    deviceTypesToQuery.AddRange(DaliGeneric.c);
                    return new JH(
                        (int)WA.QueryNextDeviceType, null);
                }
            }

            return new JH(
                (int)WA.DeviceTypesDone, null);
        }

        #endregion

        #region Device Selection

        /// <summary>
        /// Handler for transitions that only change state.
        /// </summary>
        private static void NoAction(object state, FH transition, JH input)
        {
        }

        /// <summary>
        /// Restarts the device iteration when the end of the device list has been reached.
        /// </summary>
        private void ResetDeviceIndex(object state, FH transition, JH input)
        {
            // Only an index at or past the end of the list is reset. An index still inside the
            // list lets the next run continue from there.
            if (deviceIndex >= LineEngine.Devices.DeviceList.Count)
            {
                deviceIndex = -1;
            }
        }

        /// <summary>
        /// Selects the next device of the line together with its update mode.
        /// </summary>
        private void SelectNextDevice(object state, FH transition, JH input)
        {
            // deviceIndex is passed by reference so the device list advances it.
            // DaliProtocolType.None is passed as the protocol argument, and updateMode comes back
            // alongside the device.
            SelectedDevice = LineEngine.Devices.S(ref deviceIndex, DaliProtocolType.None, PropertyUpdatePriority,
                out updateMode);
            if (SelectedDevice != null)
            {
                // set_SY(true) is called on the chosen device, and the property cursor restarts
                // for it.
                SelectedDevice.set_SY(true);
                PropertyCursor = string.Empty;
            }
            else
            {
                // With no device, the engine's Idle event is raised. EvaluateLineState then
                // returns Idle unless discovery is due.
                LineEngine.M(DaliLineEngineEventArgs.DaliLineEngineEventType.Idle,
                    new DaliLineEngineEventArgs.DaliLineProgress(0.0, 0.0, 64.0));
            }
        }
        #endregion

        #region Memory Bank Read

        /// <summary>
        /// Initialises the memory bank read cursor.
        /// </summary>
        private void InitMemoryBankRead(object state, FH transition, JH input)
        {
            // Sets the read cursor through out parameters. EvaluateMemoryBankRead compares the
            // bank with the memory object's Count.
            SelectedDevice.get_DY().M(out memoryBank, out memoryOffset);
        }

        /// <summary>
        /// Reads the first byte of a memory bank.
        /// </summary>
        private void ReadFirstMemoryByte(object state, FH transition, JH input)
        {
            var stateCondition =
                (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            // The first byte of a bank is always read with the addressed sequence for the device's
            // protocol.
            switch (SelectedDevice.ProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    stateCondition.Sequence = new GQ(null,
                        LineEngine.NextSequenceTransactionId,
                        SelectedDevice.PropObjShortAddress.get_L(),
                        memoryBank, memoryOffset);
                    L(stateCondition.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    stateCondition.Sequence = new GL(null,
                        LineEngine.NextSequenceTransactionId,
                        SelectedDevice.PropObjShortAddress.get_L(),
                        memoryBank, memoryOffset);
                    L(stateCondition.Sequence);
                    break;
                case DaliProtocolType.DaliInput:
                    stateCondition.Sequence = new IP(null,
                        LineEngine.NextSequenceTransactionId,
                        SelectedDevice.PropObjShortAddress.get_L(),
                        memoryBank, memoryOffset);
                    L(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Reads the next memory bank byte, addressed or sequential.
        /// </summary>
        private void ReadNextMemoryByte(object state, FH transition, JH input)
        {
            var stateCondition =
                (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            // Reads follow the same five-step limit as writes: at most five sequential reads
            // follow an addressed one.
            if (!addressMemoryByte && sequentialAccessCount < 5)
            {
                sequentialAccessCount++;
            }
            else
            {
                sequentialAccessCount = 0;
                addressMemoryByte = true;
            }
            // Each protocol has an addressed read with bank and offset, and a sequential read with
            // only the short address.
            switch (SelectedDevice.ProtocolType)
            {
                case DaliProtocolType.DaliStandard:
                    if (addressMemoryByte)
                    {
                        stateCondition.Sequence = new GQ(null,
                            LineEngine.NextSequenceTransactionId,
                            SelectedDevice.PropObjShortAddress.get_L(),
                            memoryBank, memoryOffset);
                    }
                    else
                    {
                        stateCondition.Sequence = new KL(null,
                            LineEngine.NextSequenceTransactionId,
                            SelectedDevice.PropObjShortAddress.get_L());
                    }
                    L(stateCondition.Sequence);
                    break;
                case DaliProtocolType.DaliStandard:
                    if (addressMemoryByte)
                    {
                        stateCondition.Sequence = new GL(null,
                            LineEngine.NextSequenceTransactionId,
                            SelectedDevice.PropObjShortAddress.get_L(),
                            memoryBank, memoryOffset);
                    }
                    else
                    {
                        stateCondition.Sequence = new KP(null,
                            LineEngine.NextSequenceTransactionId,
                            SelectedDevice.PropObjShortAddress.get_L());
                    }
                    L(stateCondition.Sequence);
                    break;
                case DaliProtocolType.DaliInput:
                    if (addressMemoryByte)
                    {
                        stateCondition.Sequence = new IP(null,
                            LineEngine.NextSequenceTransactionId,
                            SelectedDevice.PropObjShortAddress.get_L(),
                            memoryBank, memoryOffset);
                    }
                    else
                    {
                        stateCondition.Sequence = new WP(null,
                            LineEngine.NextSequenceTransactionId,
                            SelectedDevice.PropObjShortAddress.get_L());
                    }
                    L(stateCondition.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Moves the memory bank read cursor to the next bank.
        /// </summary>
        private void AdvanceMemoryReadCursor(object state, FH transition, JH input)
        {
            // Moves the cursor on after a finished bank, before EvaluateMemoryBankRead checks the
            // bank against Count.
            SelectedDevice.get_DY().S(ref memoryBank, ref memoryOffset);
        }

        /// <summary>
        /// Decides whether all memory banks of the selected device have been read.
        /// </summary>
        private JH EvaluateMemoryBankRead(object state, KH leaveEdge)
        {
            // A bank at or beyond Count means every bank was read. OY runs, and a memory object in
            // state UW.K is moved to UW.M with SY called.
            if (memoryBank >= SelectedDevice.get_DY().Count)
            {
                SelectedDevice.OY();
                if (SelectedDevice.get_DY().State == UW.K)
                {
                    SelectedDevice.get_DY().State = UW.M;
                    SelectedDevice.SY();
                }

                return new JH(
                    (int)WA.MemoryBanksDone, null);
            }

            // Each new bank starts with an addressed read.
            addressMemoryByte = true;

            return new JH(
                (int)WA.ReadMemoryBank, null);
        }

        /// <summary>
        /// Stores the read memory bank byte and decides whether the bank is read completely.
        /// </summary>
        private JH EvaluateMemoryByteRead(object state, KH leaveEdge)
        {
            var stateCondition = (UH.BH)leaveEdge.State.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            if (stateCondition.Sequence != null)
            {
                // An error on bank 0, offset 0 sets the memory object's state to UW.D. The bank is
                // then left without storing or reading further bytes.
                if ((memoryBank == 0) && (memoryOffset == 0) && stateCondition.Sequence.HasErrors)
                {
                    SelectedDevice.get_DY().State = UW.D;
                    return new JH(
                        (int)WA.MemoryBankRead, null);
                }

                // Only offsets up to the bank's get_M() value are stored; an error reply stores
                // null for that byte.
                if (memoryBank < SelectedDevice.get_DY().Count && memoryOffset <= SelectedDevice.get_DY()[memoryBank].get_M())
                {
                    byte? newValue =
                        !stateCondition.Sequence.HasErrors ? stateCondition.Sequence.get_M() : (byte?)null;
                    SelectedDevice.get_DY().D(memoryBank, memoryOffset, newValue);
                }
            }

            // Advances the cursor; an offset of byte.MaxValue afterwards means the bank is done.
            SelectedDevice.get_DY().S(ref memoryBank, ref memoryOffset);

            if (memoryOffset < byte.MaxValue)
            {
                byte prevOffset = memoryOffset;

                addressMemoryByte = prevOffset + 1 != memoryOffset;

                return new JH(
                    (int)WA.ReadNextMemoryByte, null);
            }
            return new JH(
                (int)WA.MemoryBankRead, null);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Selects the next property to update according to the update mode of the selected device.
        /// </summary>
        private void SelectProperty(object state, FH transition, JH input)
        {
            // The next property is picked by update mode. K only clears it; M and S look only when
            // no update job is queued; D looks regardless of the queue. S and D fall back to a
            // cursor-based search over PropertyUpdatePriority when Properties.D(bool) returns
            // null.
            switch (updateMode)
            {
                case AI.PI.K:
                    // Do nothing more than cleanup
                    //
                    CurrentProperty = null;
                    break;

                case AI.PI.M:
                    CurrentProperty = SelectedDevice.UpdateJobQueue.Count == 0
                        ? SelectedDevice.Properties.D(false)
                        : null;
                    break;

                case AI.PI.S:
                    if (SelectedDevice.UpdateJobQueue.Count == 0)
                    {
                        CurrentProperty = SelectedDevice.Properties.D(false) ??
                            SelectedDevice.Properties.D(ref propertyCursor, PropertyUpdatePriority, true, false);
                    }
                    else
                    {
                        CurrentProperty = null;
                    }
                    break;

                case AI.PI.D:
                    CurrentProperty = SelectedDevice.Properties.D(true) ??
                        SelectedDevice.Properties.D(ref propertyCursor, PropertyUpdatePriority, true, true);
                    break;
            }
        }

        /// <summary>
        /// Sends the sequence that writes the current property.
        /// </summary>
        private void SetProperty(object state, FH transition, JH input)
        {
            // abm() runs and the property state becomes QH.M before the write sequence is handed
            // to L. The sequence is not kept in a condition, so EvaluateSetProperty reads no
            // reply.
            CurrentProperty.abm();
            CurrentProperty.set_L(LH.QH.M);
            L(UX.K(CurrentProperty, LineEngine.NextSequenceTransactionId,
                UX.CX.K));
        }

        /// <summary>
        /// Sends the sequence that reads the current property.
        /// </summary>
        private void GetProperty(object state, FH transition, JH input)
        {
            var stateCondition =
                (UH.BH)transition.FinalState.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            // The read sequence is kept in the get-property state's condition so that
            // EvaluateGetProperty can check its errors and collisions.
            CurrentProperty.set_L(LH.QH.M);
            stateCondition.Sequence = UX.K(CurrentProperty, LineEngine.NextSequenceTransactionId,
                    UX.CX.D);
            L(stateCondition.Sequence);
        }

        /// <summary>
        /// Releases the selected device when the idle state is reached.
        /// </summary>
        private JH OnIdle(object state, KH leaveEdge)
        {
            // Releasing goes through the setter, so H is called on the previous device. Returning
            // null feeds no input.
            SelectedDevice = null;
            return null;
        }

        /// <summary>
        /// Starts a pending discovery, queries the random address of a device that
        /// requests it or continues with the selected device.
        /// </summary>
        private JH EvaluateLineState(object state, KH leaveEdge)
        {
            // Discovery wins over device work when it is due now (0) or its positive due time has
            // passed. A due time of 5,000,000 with a counter at 5,000,001 microseconds starts
            // discovery; -1 never does.
            if (discoveryDueTime == 0L || (discoveryDueTime > 0L && discoveryDueTime < HighResolutionCounter.Microseconds))
            {
                discoveryProtocol = DaliProtocolType.DaliStandard;
                return new JH(
                    (int)WA.Discover, null);
            }
            if (SelectedDevice != null)
            {
                // A pending RY request is cleared before the query, so the query runs once.
                if (SelectedDevice.get_RY())
                {
                    SelectedDevice.set_RY(false);
                    return new JH(
                        (int)WA.QueryRandomAddress, null);
                }

                return new JH(
                    (int)WA.DeviceSelected, null);
            }

            // With no device selected and no discovery due, the machine goes back to idle.
            return new JH(
                (int)WA.Idle, null);
        }

        /// <summary>
        /// Executes the next queued update job of the selected device or, depending on
        /// the update mode, continues with memory bank writes or property updates.
        /// </summary>
        private JH DispatchDeviceJob(object state, KH leaveEdge)
        {
            // A device released in the meantime sends the machine back to device selection.
            if (SelectedDevice == null)
            {
                return new JH(
                    (int)WA.SelectNextDevice, null);
            }

            switch (updateMode)
            {
                case AI.PI.K:
                    // Mode K takes at most one job per pass, and only when get_MY() is true. Each
                    // handled job returns here through the property or memory loops.
                    if (SelectedDevice.UpdateJobQueue.Count > 0 && SelectedDevice.get_MY())
                    {
                        AA job = SelectedDevice.UpdateJobQueue.Dequeue();
                        if (job != null)
                        {
                            // When job.K is set, a LineProgress event is raised before the job
                            // runs.
                            if (job.K)
                            {
                                LineEngine.M(DaliLineEngineEventArgs.DaliLineEngineEventType.LineProgress,
                                    new DaliLineEngineEventArgs.DaliLineProgress(0.0, 0.0, 64.0));
                            }

                            switch (job.Job)
                            {
                                case AA.PA.K:
                                    CurrentProperty = SelectedDevice.Properties.D(job.PropertyId);
                                    // A property that is missing, or whose get_P() is null, skips
                                    // the job and moves on to the next device.
                                    if (CurrentProperty?.get_P() != null)
                                    {
                                        CurrentProperty.I(job.Value);
                                        // A ChangePriorityAfterExecJob of 0 keeps the current
                                        // priority.
                                        if (job.ChangePriorityAfterExecJob != 0)
                                        {
                                            CurrentProperty.Priority =
                                                job.ChangePriorityAfterExecJob;
                                        }
                                        return new JH(
                                            (int)WA.SetProperty, null);
                                    }
                                    break;
                                case AA.PA.D:
                                    CurrentProperty = SelectedDevice.Properties.D(job.PropertyId);
                                    if (CurrentProperty?.get_P() != null)
                                    {
                                        if (job.ChangePriorityAfterExecJob != 0)
                                        {
                                            CurrentProperty.Priority =
                                                job.ChangePriorityAfterExecJob;
                                        }
                                        return new JH(
                                            (int)WA.GetProperty, null);
                                    }
                                    break;
                                case AA.PA.M:
                                    // The job's property is looked up first, and its priority is
                                    // changed only when the property exists.
                                    CurrentProperty = SelectedDevice.Properties.D(job.PropertyId);
                                    if (CurrentProperty != null)
                                    {
                                        CurrentProperty.Priority = job.ChangePriorityAfterExecJob;
                                    }
                                    break;
                                // PA.S jobs start the memory bank read loop for the selected
                                // device.
                                case AA.PA.S:
                                    return new JH(
                                        (int)WA.ReadMemoryBanks, null);
                            }
                        }
                    }

                    break;

                case AI.PI.D:
                case AI.PI.M:
                case AI.PI.S:
                    // Modes D, M and S go to property selection unless get_FY() is true, in which
                    // case memory bank writes come first.
                    if (!SelectedDevice.get_FY())
                    {
                        return new JH(
                            (int)WA.SelectProperty, null);
                    }

                    return new JH(
                        (int)WA.WriteMemoryBanks, null);
            }

            // Reached when mode K has no usable job, or the job ends without a transition, such as
            // PA.M.
            return new JH(
                (int)WA.SelectNextDevice, null);
        }

        /// <summary>
        /// Evaluates the state of CurrentProperty to decide whether it is written,
        /// read or whether the next device is selected.
        /// </summary>
        private JH EvaluateProperty(object state, KH leaveEdge)
        {
            if (CurrentProperty != null)
            {
                // Every property state other than HH.K raises a LineProgress event.
                if (CurrentProperty.get_L() != LH.HH.K)
                {
                    LineEngine.M(DaliLineEngineEventArgs.DaliLineEngineEventType.LineProgress,
                        new DaliLineEngineEventArgs.DaliLineProgress(0.0, 0.0, 64.0));
                }
                switch (CurrentProperty.get_L())
                {
                    // HH.D reads when the getter type differs from YX.K.K. HH.M reads when either
                    // the getter or the setter type differs from its K value. HH.S writes when the
                    // setter type differs from WX.K.K.
                    case LH.HH.D:
                        if (CurrentProperty.GetterDaliCommandSequenceType != YX.K.K)
                        {
                            return new JH(
                                (int)WA.GetProperty, null);
                        }

                        break;

                    case LH.HH.M:
                        if (CurrentProperty.GetterDaliCommandSequenceType != YX.K.K ||
                            CurrentProperty.SetterDaliCommandSequenceType != WX.K.K)
                        {
                            return new JH(
                                (int)WA.GetProperty, null);
                        }

                        break;

                    case LH.HH.S:
                        if (CurrentProperty.SetterDaliCommandSequenceType != WX.K.K)
                        {
                            return new JH(
                                (int)WA.SetProperty, null);
                        }

                        break;

                    default:
                        // Other states ask the property itself: abs() requests a write and is
                        // checked before DY(), which requests a read.
                        if (CurrentProperty.abs())
                        {
                            return new JH(
                                (int)WA.SetProperty, null);
                        }

                        if (CurrentProperty.DY())
                        {
                            return new JH(
                                (int)WA.GetProperty, null);
                        }

                        break;
                }
            }
            // With no property, or no action for it, continueLoop decides between the next device
            // and idle.
            return new JH(continueLoop
                ? (int)WA.SelectNextDevice
                : (int)WA.Idle, null);
        }

        /// <summary>
        /// Completes the write of CurrentProperty.
        /// </summary>
        private JH EvaluateSetProperty(object state, KH leaveEdge)
        {
            // Unless the property is in state HH.K, abr() runs and the state becomes QH.S.
            // CurrentProperty is then cleared for the next selection.
            if (CurrentProperty.get_L() != LH.HH.K)
            {
                CurrentProperty.abr();
                CurrentProperty.set_L(LH.QH.S);
            }
            CurrentProperty = null;

            return new JH(
                (int)WA.SelectProperty, null);
        }

        /// <summary>
        /// Stores the result of the read of CurrentProperty and updates the online
        /// state of the device on status and random address reads.
        /// </summary>
        private JH EvaluateGetProperty(object state, KH leaveEdge)
        {
            var stateCondition = (UH.BH)leaveEdge.State.ActionStateCondition ??
                throw new NullReferenceException(QBY.K(9525));
            if (stateCondition.Sequence != null)
            {
                // A missing sequence counts as a failure, like errors or collisions, and gives
                // QH.O; otherwise the state becomes QH.S.
                CurrentProperty.set_L(
                    stateCondition.Sequence.HasErrors || stateCondition.Sequence.HasCollisions
                        ? LH.QH.O
                        : LH.QH.S);
            }
            else
            {
                CurrentProperty.set_L(LH.QH.O);
            }

            // The follow-up depends on the new state: abr() for HH.D and YY() for HH.M.
            switch (CurrentProperty.get_L())
            {
                case LH.HH.D:
                    CurrentProperty.abr();
                    break;

                case LH.HH.M:
                    CurrentProperty.YY();
                    break;
            }

            // For each protocol handled, only status and random address reads update the device's
            // online state.
            if (SelectedDevice != null)
            {
                switch (SelectedDevice.ProtocolType)
                {
                    case DaliProtocolType.DaliStandard:
                        if (CurrentProperty.Id ==
                            DaliDevicePropertyIds.PropIdStatus ||
                            CurrentProperty.Id ==
                            DaliDevicePropertyIds.PropIdRandomAddress)
                        {
                            UpdateDeviceState();
                        }
                        break;

                    case DaliProtocolType.DaliStandard:
                        if (CurrentProperty.Id ==
                            DaliDevicePropertyIds.PropIdStatus ||
                            CurrentProperty.Id ==
                            DaliDevicePropertyIds.PropIdRandomAddress)
                        {
                            UpdateDeviceState();
                        }
                        break;

                    case DaliProtocolType.DaliInput:
                        if (CurrentProperty.Id ==
                            DaliDevicePropertyIds.PropIdStatus ||
                            CurrentProperty.Id ==
                            DaliDevicePropertyIds.PropIdRandomAddress)
                        {
                            UpdateDeviceState();
                        }
                        break;
                }
            }

            // A property that ended in HH.K is dropped; otherwise it stays current.
            if (CurrentProperty.get_L() == LH.HH.K)
            {
                CurrentProperty = null;
            }

            // Clearing the sequence keeps a later pass of this state from reading an old reply.
            if (stateCondition.Sequence != null)
            {
                stateCondition.Sequence = null;
            }

            return new JH(
                (int)WA.SelectProperty, null);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Maps the result of a status or random address read onto the selected device. Success
        /// sets Online, reloads the counter D from QI.sk and clears JY; failure counts D down
        /// before the device goes Offline.
        /// </summary>
        private void UpdateDeviceState()
        {
            if (SelectedDevice == null) { return; }
            switch (CurrentProperty.get_L())
            {
                case LH.QH.S:
                    SelectedDevice.set_DY(DaliDeviceState.Online);
                    SelectedDevice.D = QI.sk;
                    SelectedDevice.set_JY(false);
                    break;

                case LH.QH.O:
                    // On failure with a false get_L(), each failure decrements D and sets QH.M on
                    // the property; only when D is 0 does the device go Offline. With D at 2,
                    // failures take it to 1, then 0, and the third sets Offline. With a true
                    // get_L(), JY is set instead.
                    if (!CurrentProperty.get_L())
                    {
                        if (SelectedDevice.D > 0)
                        {
                            SelectedDevice.D--;
                            CurrentProperty.set_L(LH.QH.M);
                        }
                        else
                        {
                            SelectedDevice.set_DY(DaliDeviceState.Offline);
                        }
                    }
                    else if (!SelectedDevice.get_JY())
                    {
                        SelectedDevice.set_JY(true);
                    }

                    if (CurrentProperty.get_L())
                    {
                        SelectedDevice.set_JY(true);
                    }
                    break;
            }
        }
        #endregion
    }
}

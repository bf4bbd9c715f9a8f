/*
 * Drives one DALI line through a cyclic state machine. From idle it picks the next device in the
 * line's device list. It then does one of three things: verifies the line power supply, re-checks
 * the device's random address and device types, or works through the device's update job queue,
 * memory banks and properties. A transition action builds a protocol sequence, stores it in the
 * target state's DaliStateCondition and sends it. The target state's evaluate method then reads
 * that sequence's result and returns the next event. The current device, property, memory indices
 * and verification deadline are fields shared across these callbacks, so each handler relies on
 * values set by the ones that ran before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Base.Utils;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Implement LineEngineSmartStateMachineFactory abstract method.
    /// </summary>
    internal sealed class DaliLineEngineSmartStateMachineFactory : SmartStateMachineFactory
    {
        #region local vars
        /// <summary>
        /// Backing field so that SelectCurrentProperty can pass it by ref to PropertyToWorkOn,
        /// which a property cannot be passed as. SelectNextDevice empties it each time a new device
        /// is taken.
        /// </summary>
        private string propertyName;
        /// <summary>
        /// Cursor into the line's device list, passed by ref to NextDevice. The value -1 is the
        /// starting position, restored by SetStartupContext and by ResetDeviceIndex once the cursor
        /// has passed the end of the list.
        /// </summary>
        private int _currentDeviceIndex;
        /// <summary>
        /// Filled by NextDevice for the selected device. EvaluateUpdateJobQueueState uses it to
        /// decide whether the job queue is dequeued, and SelectCurrentProperty uses it to decide
        /// how the next property is picked.
        /// </summary>
        private DaliDeviceList.DaliPropertyUpdateStrategy propertyUpdateStrategy;
        /// <summary>
        /// Protocol for the next power-supply verification broadcast. EvaluateVerification tries
        /// DCP104 first and switches to DCP204 only after a DCP104 query got no clean reply.
        /// </summary>
        private DaliProtocolType currentProtocolCommandToSend;
        /// <summary>
        /// Verification schedule in HighResolutionCounter microseconds. The value -1 means nothing
        /// is pending, 0 makes the next EvaluateUpdateDeviceState verify at once, and a positive
        /// value is a deadline after which verification runs again.
        /// </summary>
        private long stopExchangeIntervalMicros;
        /// <summary>
        /// When set through SetStartupContext, a device with nothing left to work on moves the
        /// machine to the next device instead of back to idle.
        /// </summary>
        private bool forceRefreshPbc;
        /// <summary>
        /// Device type value read from the search reply, or -1 when no usable value was read.
        /// </summary>
        private int deviceTypeToSearch;
        /// <summary>
        /// Position in _devTypList of the type currently being queried. SetReadDeviceTypeContext
        /// resets it to 0 and GetFromBallastsDeviceTypeHandler advances it once per reply.
        /// </summary>
        private int _nextDeviceTypeIndex;
        private DaliDevice currentDevice;
        /// <summary>
        /// Types the current device answered for during a search. SetIdentifiedDevicesContext hands
        /// them to the device when the search ends.
        /// </summary>
        private readonly HashSet<DaliRealBallastDeviceType> _foundDeviceTypes = new HashSet<DaliRealBallastDeviceType>();
        /// <summary>
        /// Types to query one at a time for the current device, filled by
        /// EvaluateReadDeviceTypeContext from the search reply.
        /// </summary>
        private readonly List<DaliGeneric.DaliConfigIndex> _devTypList = new List<DaliGeneric.DaliConfigIndex>();
        #endregion

        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lineEngine"></param>
        public DaliLineEngineSmartStateMachineFactory(DaliLineEngine lineEngine) : base(DaliLineEngineSmartStateNames.DaliLineEngineStateMachine, lineEngine)
        {
            this.PropertyUpdatePriority = Property.DaliPropertyUpdateFrequency.Normal;
            this.PropertyName = string.Empty;
            this.propertyUpdateStrategy = DaliDeviceList.DaliPropertyUpdateStrategy.NextOne;
            // -1 means no device has been taken from the list yet.
            this._currentDeviceIndex = -1;
            this.forceRefreshPbc = false;
            this.currentProtocolCommandToSend = DaliProtocolType.DCP104;
            // -1 keeps verification off until VerificationFinished or ExchangedFinished sets the
            // field to 0.
            this.stopExchangeIntervalMicros = -1;
        }
        #endregion

        #region public vars
        /// <summary>
        /// Key to specify the type of update to the dali drivers.
        /// </summary>
        public static string KeyPropertyUpdatePriority = "$Key_PropertyUpdatePriority";

        /// <summary>
        /// Key to perform a forced refresh.
        /// </summary>
        public static string KeyForceRefreshPbc = "$$Key_ForceRefreshPbc";
        #endregion

        #region public properties
        /// <summary>
        /// The current property being managed
        /// </summary>
        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }

            protected set
            {
                this.propertyName = value;
            }
        }

        /// <summary>
        /// Priority that defines demand update.
        /// </summary>
        public Property.DaliPropertyUpdateFrequency PropertyUpdatePriority { get; protected set; }

        /// <summary>
        /// Index of memory bank
        /// </summary>
        public byte CurrentMemoryBankIndex { get; protected set; }

        /// <summary>
        /// Index of memory cell
        /// </summary>
        public byte CurrentMemoryCellIndex { get; protected set; }

        /// <summary>
        /// Current device.
        /// </summary>
        public DaliDevice CurrentDevice
        {
            get
            {
                return this.currentDevice;
            }

            // The device stays owned by the line's device list; replacing it here does not
            // dispose it.
            protected set
            {
                this.currentDevice = value;
            }
        }

        /// <summary>
        /// Current property.
        /// </summary>
        public Property CurrentProperty { get; protected set; }
        #endregion

        #region public methods
        /// <summary>
        /// Set context before start machine.
        /// </summary>
        /// <param name="preOperationArgs">Optional parameters given when the machine is started: "KeyPropertyUpdatePriority" defines the update priority
        /// and "KeyForceRefreshPbc" forces a refresh.</param>
        public override void SetStartupContext(PreOperationArgs preOperationArgs)
        {
            // With null arguments, the priority and force-refresh flag keep whatever the previous
            // run set.
            if (preOperationArgs != null)
            {
                // Missing keys fall back to defaults. A present value is unboxed with a direct
                // cast, so a stored object of an unrelated type throws InvalidCastException.
                this.PropertyUpdatePriority = (Property.DaliPropertyUpdateFrequency)(preOperationArgs.ContainsKey(DaliLineEngineSmartStateMachineFactory.KeyPropertyUpdatePriority) ? preOperationArgs[DaliLineEngineSmartStateMachineFactory.KeyPropertyUpdatePriority] : Property.DaliPropertyUpdateFrequency.Normal);
                this.forceRefreshPbc = (bool)(preOperationArgs.ContainsKey(DaliLineEngineSmartStateMachineFactory.KeyForceRefreshPbc) ? preOperationArgs[DaliLineEngineSmartStateMachineFactory.KeyForceRefreshPbc] : false);
            }

            // Drops any device and property left over from the previous run.
            this.CurrentDevice = null;
            this.CurrentProperty = null;
            // Device iteration restarts from the beginning of the list on every start.
            this._currentDeviceIndex = -1;

            // Update is the only event idle has a transition for, so the first step goes through
            // SelectNextDevice into the update-device state.
            this.InitialTransition(this, new TransitionEvent((int)OperationEvent.Update, null));
            this.RunFirstTransitionWithDefaultNotRelevantEvent();
        }

        protected override State Build()
        {
            // Each state's action judges what the incoming transition sent and returns the event
            // that selects the next transition.
            State idleState = new State(DaliLineEngineSmartStateNames.DaliLineEngineIdleState, new StateAction(this.EvaluateIdleState));
            State updateDeviceState = new State(DaliLineEngineSmartStateNames.UpdateDeviceState, new StateAction(this.EvaluateUpdateDeviceState));
            State updateJobQueueState = new State(DaliLineEngineSmartStateNames.UpdateJobQueueState, new StateAction(this.EvaluateUpdateJobQueueState));
            State readMemoryBanksState = new State(DaliLineEngineSmartStateNames.ReadMemoryBanksState, new StateAction(this.EvaluateMemoryBanksState));
            State readMemoryCellsState = new State(DaliLineEngineSmartStateNames.ReadMemoryCellsState, new StateAction(this.EvaluateMemoryCellsState));
            State selectPropertyState = new State(DaliLineEngineSmartStateNames.SelectPropertyState, new StateAction(this.EvaluateCreateSequenceForPropertyWithResult));
            State writePropertyState = new State(DaliLineEngineSmartStateNames.WritePropertyState, new StateAction(this.EvaluateUpdatePropertyResultHandlerWithoutSending));
            State readPropertyState = new State(DaliLineEngineSmartStateNames.ReadPropertyState, new StateAction(this.EvaluateUpdatePropertyResultHandler));
            State verifyDaliNodesState = new State(DaliLineEngineSmartStateNames.VerifyDaliNodesState, new StateAction(this.EvaluateVerification));
            State verifyDaliNodesByAddressingState = new State(DaliLineEngineSmartStateNames.VerifyDaliNodesByAddressingState, new StateAction(this.EvaluateRandomAddress));
            State searchDeviceTypeState = new State(DaliLineEngineSmartStateNames.SearchDeviceTypeState, new StateAction(this.EvaluateReadDeviceTypeContext));
            State readDeviceTypeState = new State(DaliLineEngineSmartStateNames.ReadDeviceTypeState, new StateAction(this.GetFromBallastsDeviceTypeHandler));

            // Only states that wait for a bus reply get a DaliStateCondition, which carries the
            // sequence sent for them. Every action that reads
            // transition.FinalState.ActionStateCondition throws if its target state has none.
            readMemoryCellsState.ActionStateCondition = new DaliStateCondition(DaliLineEngineSmartStateNames.ReadMemoryCellsCondition, readMemoryCellsState, this, 80L);
            readPropertyState.ActionStateCondition = new DaliStateCondition(DaliLineEngineSmartStateNames.ReadPropertyCondition, readPropertyState, this, 80L);
            verifyDaliNodesState.ActionStateCondition = new DaliStateCondition(DaliLineEngineSmartStateNames.VerifyDaliNodesState, verifyDaliNodesState, this, 80L);
            searchDeviceTypeState.ActionStateCondition = new DaliStateCondition(DaliLineEngineSmartStateNames.SearchDeviceTypeState, searchDeviceTypeState, this, 80L);
            readDeviceTypeState.ActionStateCondition = new DaliStateCondition(DaliLineEngineSmartStateNames.ReadDeviceTypeState, readDeviceTypeState, this, 80L);
            verifyDaliNodesByAddressingState.ActionStateCondition = new DaliStateCondition(DaliLineEngineSmartStateNames.VerifyDaliNodesByAddressingState, verifyDaliNodesByAddressingState, this, 80L);

            // The machine comes back to this state whenever a None or DeviceTypesDone event ends a
            // pass.
            this.IdleState = idleState;

            TransitionAction resetDeviceIndex = new TransitionAction(this.ResetDeviceIndex);
            TransitionAction selectNextDevice = new TransitionAction(this.SelectNextDevice);
            TransitionAction noAction = new TransitionAction(DaliLineEngineSmartStateMachineFactory.NoAction);
            TransitionAction startReadMemoryBanks = new TransitionAction(this.StartReadMemoryBanks);
            TransitionAction readMemoryCells = new TransitionAction(this.ReadMemoryCellsState);
            TransitionAction readNextMemoryCell = new TransitionAction(this.SetPropertyReadMemoryCellCommandState);
            TransitionAction readNextMemoryBank = new TransitionAction(this.SetPropertyResultSetNextMemoryCellCommandState);
            TransitionAction selectCurrentProperty = new TransitionAction(this.SelectCurrentProperty);
            TransitionAction createSequenceForWriteProperty = new TransitionAction(this.CreateSequenceForWriteProperty);
            TransitionAction createSequenceForReadProperty = new TransitionAction(this.CreateSequenceForReadProperty);
            TransitionAction createSequenceForVerify = new TransitionAction(this.CreateSequenceForVerify);
            TransitionAction setIdentifiedDevicesContext = new TransitionAction(this.SetIdentifiedDevicesContext);
            TransitionAction createSequenceForRandomAddress = new TransitionAction(this.CreateSequenceForRandomAddress);
            TransitionAction setReadDeviceTypeContext = new TransitionAction(this.SetReadDeviceTypeContext);
            TransitionAction createSequenceForDeviceType = new TransitionAction(this.CreateSequenceForDeviceType);

            // Cleared first so that calling Build again does not register every transition twice.
            this.Transitions.Clear();
            this.Transitions.Add(new Transition(idleState, new TransitionEvent((int)OperationEvent.Update, null), selectNextDevice, updateDeviceState));

            // From the device state the machine goes to normal processing, power-supply
            // verification or a random-address check, or back to idle when no device was selected.
            this.Transitions.Add(new Transition(updateDeviceState, new TransitionEvent((int)OperationEvent.ProcessDevice, null), noAction, updateJobQueueState));
            this.Transitions.Add(new Transition(updateDeviceState, new TransitionEvent((int)OperationEvent.Verify, null), createSequenceForVerify, verifyDaliNodesState));
            this.Transitions.Add(new Transition(updateDeviceState, new TransitionEvent((int)OperationEvent.VerifyRandomAddress, null), createSequenceForRandomAddress, verifyDaliNodesByAddressingState));
            // ResetDeviceIndex runs on each return to idle, so the next pass either resumes after
            // the last device or restarts the list.
            this.Transitions.Add(new Transition(updateDeviceState, new TransitionEvent((int)OperationEvent.None, null), resetDeviceIndex, idleState));

            // The job-queue state leads to a memory read, property selection, a direct write or
            // read of a job's property, or the next device.
            this.Transitions.Add(new Transition(updateJobQueueState, new TransitionEvent((int)OperationEvent.ReadMemoryBanks, null), startReadMemoryBanks, readMemoryBanksState));
            this.Transitions.Add(new Transition(updateJobQueueState, new TransitionEvent((int)OperationEvent.SelectProperty, null), selectCurrentProperty, selectPropertyState));
            this.Transitions.Add(new Transition(updateJobQueueState, new TransitionEvent((int)OperationEvent.Update, null), selectNextDevice, updateDeviceState));
            this.Transitions.Add(new Transition(updateJobQueueState, new TransitionEvent((int)OperationEvent.WriteProperty, null), createSequenceForWriteProperty, writePropertyState));
            this.Transitions.Add(new Transition(updateJobQueueState, new TransitionEvent((int)OperationEvent.ReadProperty, null), createSequenceForReadProperty, readPropertyState));

            // Memory read loop: the bank state chooses between reading a bank and finishing, and
            // the cell state repeats NextMemoryCell on itself until the bank ends.
            this.Transitions.Add(new Transition(readMemoryBanksState, new TransitionEvent((int)OperationEvent.ReadMemoryBank, null), readMemoryCells, readMemoryCellsState));
            this.Transitions.Add(new Transition(readMemoryBanksState, new TransitionEvent((int)OperationEvent.ProcessDevice, null), noAction, updateJobQueueState));
            this.Transitions.Add(new Transition(readMemoryCellsState, new TransitionEvent((int)OperationEvent.NextMemoryCell, null), readNextMemoryCell, readMemoryCellsState));
            this.Transitions.Add(new Transition(readMemoryCellsState, new TransitionEvent((int)OperationEvent.NextMemoryBank, null), readNextMemoryBank, readMemoryBanksState));

            // Property selection either writes or reads the chosen property. It ends the pass with
            // None, or moves to the next device with Update.
            this.Transitions.Add(new Transition(selectPropertyState, new TransitionEvent((int)OperationEvent.WriteProperty, null), createSequenceForWriteProperty, writePropertyState));
            this.Transitions.Add(new Transition(selectPropertyState, new TransitionEvent((int)OperationEvent.ReadProperty, null), createSequenceForReadProperty, readPropertyState));
            this.Transitions.Add(new Transition(selectPropertyState, new TransitionEvent((int)OperationEvent.ProcessDevice, null), noAction, updateJobQueueState));
            this.Transitions.Add(new Transition(selectPropertyState, new TransitionEvent((int)OperationEvent.None, null), resetDeviceIndex, idleState));
            this.Transitions.Add(new Transition(selectPropertyState, new TransitionEvent((int)OperationEvent.Update, null), selectNextDevice, updateDeviceState));

            // After a write or a read, the machine always returns to property selection for the
            // next property.
            this.Transitions.Add(new Transition(writePropertyState, new TransitionEvent((int)OperationEvent.ReadProperty, null), createSequenceForReadProperty, readPropertyState));
            this.Transitions.Add(new Transition(writePropertyState, new TransitionEvent((int)OperationEvent.SelectProperty, null), selectCurrentProperty, selectPropertyState));
            this.Transitions.Add(new Transition(readPropertyState, new TransitionEvent((int)OperationEvent.SelectProperty, null), selectCurrentProperty, selectPropertyState));

            // Verify loops on itself so that a DCP204 retry can follow an unanswered DCP104 query.
            this.Transitions.Add(new Transition(verifyDaliNodesState, new TransitionEvent((int)OperationEvent.Verify, null), createSequenceForVerify, verifyDaliNodesState));
            this.Transitions.Add(new Transition(verifyDaliNodesState, new TransitionEvent((int)OperationEvent.None, null), resetDeviceIndex, idleState));

            this.Transitions.Add(new Transition(verifyDaliNodesByAddressingState, new TransitionEvent((int)OperationEvent.None, null), resetDeviceIndex, idleState));
            // A changed or uninitialised random address leads into the device type search; every
            // other outcome returns to idle.
            this.Transitions.Add(new Transition(verifyDaliNodesByAddressingState, new TransitionEvent((int)OperationEvent.SearchDeviceType, null), setReadDeviceTypeContext, searchDeviceTypeState));

            // Both the search state and the per-type query state end through
            // SetIdentifiedDevicesContext on their way to idle.
            this.Transitions.Add(new Transition(searchDeviceTypeState, new TransitionEvent((int)OperationEvent.DeviceTypesDone, null), setIdentifiedDevicesContext, idleState));
            this.Transitions.Add(new Transition(searchDeviceTypeState, new TransitionEvent((int)OperationEvent.NextDeviceType, null), createSequenceForDeviceType, readDeviceTypeState));
            this.Transitions.Add(new Transition(readDeviceTypeState, new TransitionEvent((int)OperationEvent.NextDeviceType, null), createSequenceForDeviceType, readDeviceTypeState));
            this.Transitions.Add(new Transition(readDeviceTypeState, new TransitionEvent((int)OperationEvent.DeviceTypesDone, null), setIdentifiedDevicesContext, idleState));

            // Idle is the starting state of the machine.
            return idleState;
        }

        /// <summary>
        /// Setting 0 makes the next EvaluateUpdateDeviceState start a verification at once,
        /// beginning again with DCP104.
        /// </summary>
        internal void VerificationFinished()
        {
            this.stopExchangeIntervalMicros = 0;
            this.currentProtocolCommandToSend = DaliProtocolType.DCP104;
        }

        /// <summary>
        /// Also forces a verification on the next device-state evaluation, but leaves the protocol
        /// choice as the last verification step set it.
        /// </summary>
        internal void ExchangedFinished()
        {
            this.stopExchangeIntervalMicros = 0;
        }
        #endregion

        #region private aux
        /// <summary>
        /// Sends the broadcast query for whichever protocol the verification has reached. The
        /// target is the verify state itself, so EvaluateVerification reads the result from the
        /// same condition.
        /// </summary>
        private void CreateSequenceForVerify(object args, Transition transition, TransitionEvent transitionEvent)
        {
            DaliStateCondition state = (DaliStateCondition)transition.FinalState.ActionStateCondition;

            if (state == null)
            {
                throw new NullReferenceException(DaliObjectFactoryErrorResources.MsgFinalStateIsNull);
            }

            switch (this.currentProtocolCommandToSend)
            {
                case DaliProtocolType.DCP104:
                    state.Sequence = new VD1Seq(null, this.LineEngine.Fake, DaliAddressType.Broadcast, (byte)255);
                    this.SendCommand(state.Sequence);
                    break;
                case DaliProtocolType.DCP204:
                    state.Sequence = new VD2Seq(null, this.LineEngine.Fake, DaliAddressType.Broadcast, (byte)255);
                    this.SendCommand(state.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Judges one verification round. Example: an unanswered DCP104 query switches to DCP204
        /// and returns Verify. If DCP204 also fails, the power supply is marked inactive, the
        /// protocol goes back to DCP104, the next check is set five minutes ahead and None returns
        /// to idle. A clean reply at either step marks the supply active and takes the same path.
        /// </summary>
        private TransitionEvent EvaluateVerification(object args, StateActivation activation)
        {
            CompositeFrameProtocol sequence = null;
            DaliStateCondition state = (DaliStateCondition)this.ActiveState.ActionStateCondition;

            if (state != null)
            {
                sequence = state.Sequence;
            }

            // A round counts as answered only when a sequence exists and reports no errors.
            bool answered = sequence != null && !sequence.HasErrors;

            if (answered || this.currentProtocolCommandToSend == DaliProtocolType.DCP204)
            {
                this.LineEngine.IsDaliPowerSupplyActive = answered;
                this.currentProtocolCommandToSend = DaliProtocolType.DCP104;
                this.stopExchangeIntervalMicros = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 5L);

                return new TransitionEvent((int)OperationEvent.None, null);
            }

            // The value 0 keeps verification due while the DCP204 retry runs.
            this.stopExchangeIntervalMicros = 0;
            this.currentProtocolCommandToSend = DaliProtocolType.DCP204;

            return new TransitionEvent((int)OperationEvent.Verify, null);
        }

        /// <summary>
        /// Queries the current device's random address with the sequence type for its protocol. For
        /// any other protocol type nothing is sent.
        /// </summary>
        private void CreateSequenceForRandomAddress(object args, Transition transition, TransitionEvent transitionEvent)
        {
            DaliStateCondition state = (DaliStateCondition)transition.FinalState.ActionStateCondition;

            if (state == null)
            {
                throw new NullReferenceException(DaliObjectFactoryErrorResources.MsgFinalStateIsNull);
            }

            switch (this.CurrentDevice.ProtocolType)
            {
                case DaliProtocolType.DCP104:
                    state.Sequence = new QueryRandomAddress104Seq(null, this.LineEngine.Fake, this.CurrentDevice.ShortAddress);
                    this.SendCommand(state.Sequence);
                    break;
                case DaliProtocolType.DCP204:
                    state.Sequence = new QueryRandomAddress204Seq(null, this.LineEngine.Fake, this.CurrentDevice.ShortAddress);
                    this.SendCommand(state.Sequence);
                    break;
            }
        }

        private TransitionEvent EvaluateRandomAddress(object args, StateActivation activation)
        {
            DaliStateCondition state = (DaliStateCondition)activation.State.ActionStateCondition;

            if (state == null)
            {
                throw new NullReferenceException(DaliObjectFactoryErrorResources.MsgFinalStateIsNull);
            }

            // Only a reply with neither errors nor collisions is compared with the stored random
            // address.
            if (!state.Sequence.HasErrors && !state.Sequence.HasCollisions)
            {
                uint randomAddress = state.Sequence.ResultFrame;
                bool changed = this.CurrentDevice.PropObjRandomAddress.Value != randomAddress;

                // A new address, or a device whose values are not initialised yet, clears the
                // collision flag and starts a device type search. An unchanged address on an
                // initialised device ends the check in idle.
                if (changed || this.CurrentDevice.PropObjValuesInitialized.Value == 0)
                {
                    this.CurrentDevice.HasAddressCollision = false;

                    if (changed)
                    {
                        this.CurrentDevice.PropObjRandomAddress.ForceValue(randomAddress, Property.Quality.Correct, false);
                    }

                    return new TransitionEvent((int)OperationEvent.SearchDeviceType, null);
                }
            }

            // After errors, collisions or an unchanged clean reply, the collision flag mirrors the
            // sequence, so a clean unchanged reply clears it.
            this.CurrentDevice.HasAddressCollision = state.Sequence.HasCollisions;
            return new TransitionEvent((int)OperationEvent.None, null);
        }
        #endregion

        #region private auxiliar method
        /// <summary>
        /// Final step of the type search, run on the transition to idle.
        /// </summary>
        private void SetIdentifiedDevicesContext(object args, Transition transition, TransitionEvent transitionEvent)
        {
            // Only DCP104 devices take part; devices on other protocols keep their identification
            // untouched.
            if (this.CurrentDevice.ProtocolType != DaliProtocolType.DCP104)
            {
                return;
            }

            DaliRx104Device d104 = (DaliRx104Device)this.CurrentDevice;

            if (d104 == null)
            {
                return;
            }

            // The found types are always passed first. A line config for the device's short
            // address is then passed as well; without one, the device is marked as having an
            // unknown type.
            d104.IdentifiedDevices(this._foundDeviceTypes);
            var devType = this.LineEngine.Configs.GetConfigByDeviceAddress(this.CurrentDevice.ProtocolType, d104.ShortAddress);

            if (devType != null)
            {
                d104.IdentifiedDevices(devType);
                return;
            }

            d104.DeviceTypeUnknown();
        }

        /// <summary>
        /// Sends one DeviceTypeSeq for the type at _nextDeviceTypeIndex to the current device's
        /// short address.
        /// </summary>
        private void CreateSequenceForDeviceType(object args, Transition transition, TransitionEvent transitionEvent)
        {
            if (this.CurrentDevice.ProtocolType != DaliProtocolType.DCP104)
            {
                return;
            }

            DaliStateCondition state = (DaliStateCondition)transition.FinalState.ActionStateCondition;

            if (state == null)
            {
                throw new NullReferenceException(DaliObjectFactoryErrorResources.MsgFinalStateIsNull);
            }

            // Ask for device type.
            if (this._nextDeviceTypeIndex < 0 || this._nextDeviceTypeIndex >= this._devTypList.Count)
            {
                return;
            }

            DaliRealBallastDeviceType physicalType = this._devTypList[this._nextDeviceTypeIndex].NumType;
            state.Sequence = new DeviceTypeSeq(null, this.LineEngine.Fake, DaliAddressType.Single, this.CurrentDevice.ShortAddress, physicalType);
            this.SendCommand(state.Sequence);
        }

        /// <summary>
        /// Starts a type search for the current DCP104 device by clearing the search state and
        /// sending SearchByDevTypeSeq. EvaluateReadDeviceTypeContext reads the reply.
        /// </summary>
        private void SetReadDeviceTypeContext(object args, Transition transition, TransitionEvent transitionEvent)
        {
            if (this.CurrentDevice.ProtocolType != DaliProtocolType.DCP104)
            {
                return;
            }

            DaliStateCondition state = (DaliStateCondition)transition.FinalState.ActionStateCondition;

            if (state == null)
            {
                throw new NullReferenceException(DaliObjectFactoryErrorResources.MsgFinalStateIsNull);
            }

            this.deviceTypeToSearch = -1;
            this._nextDeviceTypeIndex = 0;
            this._foundDeviceTypes.Clear();

            state.Sequence = new SearchByDevTypeSeq(null, this.LineEngine.Fake, DaliAddressType.Single, this.CurrentDevice.ShortAddress);
            this.SendCommand(state.Sequence);
        }

        /// <summary>
        /// Handles the reply to one type query and decides whether another type remains to be
        /// asked.
        /// </summary>
        private TransitionEvent GetFromBallastsDeviceTypeHandler(object args, StateActivation activation)
        {
            if (this.CurrentDevice.ProtocolType != DaliProtocolType.DCP104)
            {
                return new TransitionEvent((int)OperationEvent.DeviceTypesDone, null);
            }

            CompositeFrameProtocol sequence = null;
            DaliStateCondition state = (DaliStateCondition)this.ActiveState.ActionStateCondition;

            if (state != null)
            {
                sequence = state.Sequence;
            }

            // A clean reply whose ResultFrame is at least the entry's Command value marks that
            // entry's type as found. The index check covers a query that was never sent because
            // the list was empty.
            if (sequence != null && !sequence.HasErrors && !sequence.HasCollisions && this._nextDeviceTypeIndex < this._devTypList.Count && sequence.ResultFrame >= this._devTypList[this._nextDeviceTypeIndex].Command)
            {
                this._foundDeviceTypes.Add(this._devTypList[this._nextDeviceTypeIndex].NumType);
            }

            // The index advances whatever the outcome, so a failed query skips that type. Example:
            // with three entries, three queries run and the third reply returns DeviceTypesDone.
            this._nextDeviceTypeIndex++;

            if (this._nextDeviceTypeIndex >= this._devTypList.Count)
            {
                return new TransitionEvent((int)OperationEvent.DeviceTypesDone, null);
            }

            return new TransitionEvent((int)OperationEvent.NextDeviceType, null);
        }

        /// <summary>
        /// Reads the search reply and fills _devTypList with the types that are to be queried one
        /// by one.
        /// </summary>
        private TransitionEvent EvaluateReadDeviceTypeContext(object args, StateActivation activation)
        {
            if (this.CurrentDevice.ProtocolType != DaliProtocolType.DCP104)
            {
                return new TransitionEvent((int)OperationEvent.DeviceTypesDone, null);
            }

            DaliStateCondition state = (DaliStateCondition)activation.State.ActionStateCondition;

            if (state == null)
            {
                throw new NullReferenceException(DaliObjectFactoryErrorResources.MsgFinalStateIsNull);
            }

            // A collision ends the search without touching the list.
            if (!state.Sequence.HasCollisions)
            {
                this._devTypList.Clear();

                // An erroneous reply gives -1, which ends the search.
                this.deviceTypeToSearch = state.Sequence.HasErrors ? -1 : (int)state.Sequence.ResultFrame;

                if (this.deviceTypeToSearch < 0)
                {
                    return new TransitionEvent((int)OperationEvent.DeviceTypesDone, null);
                }

                // Values below 9 are converted to a single physical type. If that type has no
                // default config index, the list stays empty and the following query step sends
                // nothing and ends the search.
                if (this.deviceTypeToSearch < 9)
                {
                    DaliRealBallastDeviceType physType = DaliGeneric.ConvertIntToType(this.deviceTypeToSearch);

                    // Evaluate physical device type.
                    if (physType != DaliRealBallastDeviceType.None)
                    {
                        DaliGeneric.DaliConfigIndex configIndex;
                        if (DaliGeneric.TryGetDefaultDaliConfigIndex(physType, out configIndex))
                        {
                            this._devTypList.Add(configIndex);
                        }

                        return new TransitionEvent((int)OperationEvent.NextDeviceType, null);
                    }

                    this.deviceTypeToSearch = -1;
                    return new TransitionEvent((int)OperationEvent.DeviceTypesDone, null);
                }

                // The value 255 queues every entry of AllTypes for querying.
                if (this.deviceTypeToSearch == 255)
                {
                    this._devTypList.AddRange(DaliGeneric.AllTypes);
                    return new TransitionEvent((int)OperationEvent.NextDeviceType, null);
                }
            }

            // Any other value, or a collision, ends the search.
            return new TransitionEvent((int)OperationEvent.DeviceTypesDone, null);
        }

        /// <summary>
        /// Used by transitions that only change state and need no sequence.
        /// </summary>
        private static void NoAction(object args, Transition transition, TransitionEvent transitionEvent)
        {
        }

        /// <summary>
        /// While devices remain, the cursor is kept so the next pass resumes after the last device.
        /// Once the cursor is past the list end, it restarts at -1.
        /// </summary>
        private void ResetDeviceIndex(object args, Transition transition, TransitionEvent transitionEvent)
        {
            if (this._currentDeviceIndex >= this.LineEngine.Devices.DeviceList.Count)
            {
                this._currentDeviceIndex = -1;
            }
        }

        /// <summary>
        /// NextDevice moves the cursor and reports the update strategy for the device it returns.
        /// </summary>
        private void SelectNextDevice(object args, Transition transition, TransitionEvent transitionEvent)
        {
            this.CurrentDevice = this.LineEngine.Devices.NextDevice(ref this._currentDeviceIndex, DaliProtocolType.None, this.PropertyUpdatePriority, out this.propertyUpdateStrategy);

            if (this.CurrentDevice != null)
            {
                this.PropertyName = string.Empty;
                return;
            }

            // With no device left, the line update is reported finished. EvaluateUpdateDeviceState
            // then sees a null device and returns None to idle, unless a verification is due.
            this.LineEngine.RaiseEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.LineUpdateFinished, new DaliLineEngineEventArgs.DaliLineProgress(0d, 0d, 64d));
        }

        private void StartReadMemoryBanks(object args, Transition transition, TransitionEvent transitionEvent)
        {
            // Bank 0 is read first; SetPropertyResultSetNextMemoryCellCommandState later sets 255
            // to mark the end for EvaluateMemoryBanksState.
            this.CurrentMemoryBankIndex = 0;
        }

        /// <summary>
        /// Starts reading a bank with a sequence that carries the bank index and cell 0.
        /// </summary>
        private void ReadMemoryCellsState(object args, Transition transition, TransitionEvent transitionEvent)
        {
            DaliStateCondition state = (DaliStateCondition)transition.FinalState.ActionStateCondition;

            if (state == null)
            {
                throw new NullReferenceException(DaliObjectFactoryErrorResources.MsgFinalStateIsNull);
            }

            // Cell numbering restarts for each bank.
            this.CurrentMemoryCellIndex = 0;

            switch (this.CurrentDevice.ProtocolType)
            {
                case DaliProtocolType.DCP104:
                    state.Sequence = new RQDMBCSeq(null, this.LineEngine.Fake, this.CurrentDevice.PropObjShortAddress.Value, this.CurrentMemoryBankIndex, 0);
                    this.SendCommand(state.Sequence);
                    break;
                case DaliProtocolType.DCP204:
                    state.Sequence = new RQDMIBCSeq(null, this.LineEngine.Fake, this.CurrentDevice.PropObjShortAddress.Value, this.CurrentMemoryBankIndex, 0);
                    this.SendCommand(state.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Follow-up reads carry only the short address, so the cell position is tracked locally in
        /// CurrentMemoryCellIndex.
        /// </summary>
        private void SetPropertyReadMemoryCellCommandState(object args, Transition transition, TransitionEvent transitionEvent)
        {
            DaliStateCondition state = (DaliStateCondition)transition.FinalState.ActionStateCondition;

            if (state == null)
            {
                throw new NullReferenceException(DaliObjectFactoryErrorResources.MsgFinalStateIsNull);
            }

            switch (this.CurrentDevice.ProtocolType)
            {
                case DaliProtocolType.DCP104:
                    state.Sequence = new SRQMSeq(null, this.LineEngine.Fake, this.CurrentDevice.PropObjShortAddress.Value);
                    this.SendCommand(state.Sequence);
                    break;
                case DaliProtocolType.DCP204:
                    state.Sequence = new SRQMISeq(null, this.LineEngine.Fake, this.CurrentDevice.PropObjShortAddress.Value);
                    this.SendCommand(state.Sequence);
                    break;
            }
        }

        /// <summary>
        /// Runs when the reading of a bank stops.
        /// </summary>
        private void SetPropertyResultSetNextMemoryCellCommandState(object args, Transition transition, TransitionEvent transitionEvent)
        {
            // A cell index of 0 means the first cell of this bank failed, so 0xFF ends the whole
            // memory read; otherwise the next bank is tried. Example: bank 0 stores cells 0 to 9
            // and then fails at index 10, so bank 1 is next. If bank 1 fails at cell 0, the bank
            // becomes 255 and the read ends.
            if (this.CurrentMemoryCellIndex == 0)
            {
                this.CurrentMemoryCellIndex = 0xFF;
                this.CurrentMemoryBankIndex = 0xFF;
            }
            else
            {
                this.CurrentMemoryBankIndex++;
            }
        }

        /// <summary>
        /// Picks CurrentProperty by strategy. A null property makes the selection state end the
        /// device's turn.
        /// </summary>
        private void SelectCurrentProperty(object args, Transition transition, TransitionEvent transitionEvent)
        {
            switch (this.propertyUpdateStrategy)
            {
                case DaliDeviceList.DaliPropertyUpdateStrategy.AllSyncProperties:
                    this.CurrentProperty = null;
                    break;

                // A property is picked only while no update job is waiting.
                case DaliDeviceList.DaliPropertyUpdateStrategy.SyncToUpdateProperties:
                    this.CurrentProperty = this.CurrentDevice.UpdateJobQueue.Count == 0 ? this.CurrentDevice.Properties.PropertyToWorkOn(false) : null;
                    break;

                case DaliDeviceList.DaliPropertyUpdateStrategy.NextOne:
                    if (this.CurrentDevice.UpdateJobQueue.Count == 0)
                    {
                        // The pick with argument false comes first. If it finds nothing, the
                        // by-name pick at the current priority runs, with propertyName passed by
                        // ref.
                        this.CurrentProperty = this.CurrentDevice.Properties.PropertyToWorkOn(false) ?? this.CurrentDevice.Properties.PropertyToWorkOn(ref this.propertyName, this.PropertyUpdatePriority, true, false);
                    }
                    else
                    {
                        this.CurrentProperty = null;
                    }

                    break;

                case DaliDeviceList.DaliPropertyUpdateStrategy.OnlyReadingProperties:
                    // Picks regardless of the job queue.
                    this.CurrentProperty = this.CurrentDevice.Properties.PropertyToWorkOn(true) ?? this.CurrentDevice.Properties.PropertyToWorkOn(ref this.propertyName, this.PropertyUpdatePriority, true, true);
                    break;
            }
        }

        /// <summary>
        /// The setter sequence is sent without being stored, because the write state has no
        /// condition and its handler does not read a result.
        /// </summary>
        private void CreateSequenceForWriteProperty(object args, Transition transition, TransitionEvent transitionEvent)
        {
            this.CurrentProperty.EvaluateSameValues();
            // Updating lasts until the write state's handler sets Correct.
            this.CurrentProperty.QualityEvaluation = Property.Quality.Updating;

            this.SendCommand(PropertyTableSequence.Get(this.CurrentProperty, this.LineEngine.Fake, PropertyTableSequence.CommandType.Setter));
        }

        /// <summary>
        /// The getter sequence is stored in the read state's condition so that
        /// EvaluateUpdatePropertyResultHandler can rate the reply.
        /// </summary>
        private void CreateSequenceForReadProperty(object args, Transition transition, TransitionEvent transitionEvent)
        {
            DaliStateCondition state = (DaliStateCondition)transition.FinalState.ActionStateCondition;

            if (state == null)
            {
                throw new NullReferenceException(DaliObjectFactoryErrorResources.MsgFinalStateIsNull);
            }

            this.CurrentProperty.QualityEvaluation = Property.Quality.Updating;

            state.Sequence = PropertyTableSequence.Get(this.CurrentProperty, this.LineEngine.Fake, PropertyTableSequence.CommandType.Getter);
            this.SendCommand(state.Sequence);
        }

        /// <summary>
        /// Going idle releases the current device.
        /// </summary>
        private TransitionEvent EvaluateIdleState(object args, StateActivation activation)
        {
            this.CurrentDevice = null;
            return null;
        }

        private TransitionEvent EvaluateUpdateDeviceState(object args, StateActivation activation)
        {
            // Verification comes before any device work. It is due when the field is 0 or a
            // positive deadline has passed; -1 never triggers it.
            if (this.stopExchangeIntervalMicros == 0 || (this.stopExchangeIntervalMicros > 0 && this.stopExchangeIntervalMicros < HighResolutionCounter.Microseconds))
            {
                this.currentProtocolCommandToSend = DaliProtocolType.DCP104;
                return new TransitionEvent((int)OperationEvent.Verify, null);
            }

            if (this.CurrentDevice != null)
            {
                // One-shot request, cleared before the check so that it runs once per request.
                if (this.CurrentDevice.VerifyRandomAddress)
                {
                    this.CurrentDevice.VerifyRandomAddress = false;
                    return new TransitionEvent((int)OperationEvent.VerifyRandomAddress, null);
                }

                return new TransitionEvent((int)OperationEvent.ProcessDevice, null);
            }

            return new TransitionEvent((int)OperationEvent.None, null);
        }

        private TransitionEvent EvaluateUpdateJobQueueState(object args, StateActivation activation)
        {
            // Without a device, Update selects the next one.
            if (this.CurrentDevice == null)
            {
                return new TransitionEvent((int)OperationEvent.Update, null);
            }

            // Only AllSyncProperties falls through to the job queue. The per-property strategies
            // go straight to property selection, and any other strategy moves on to the next
            // device.
            switch (this.propertyUpdateStrategy)
            {
                case DaliDeviceList.DaliPropertyUpdateStrategy.AllSyncProperties:
                    break;

                case DaliDeviceList.DaliPropertyUpdateStrategy.OnlyReadingProperties:
                case DaliDeviceList.DaliPropertyUpdateStrategy.SyncToUpdateProperties:
                case DaliDeviceList.DaliPropertyUpdateStrategy.NextOne:
                    return new TransitionEvent((int)OperationEvent.SelectProperty, null);

                default:
                    return new TransitionEvent((int)OperationEvent.Update, null);
            }

            // A device with no jobs, or one that cannot process jobs now, gives way to the next
            // device.
            if (this.CurrentDevice.UpdateJobQueue.Count <= 0 || !this.CurrentDevice.CanProcessJobs)
            {
                return new TransitionEvent((int)OperationEvent.Update, null);
            }

            // One job is taken per visit. After a write or read job, the pass ends in property
            // selection, which picks nothing under this strategy. After a memory read, the machine
            // comes back here for the next job.
            DaliDeviceJob queueElement = this.CurrentDevice.UpdateJobQueue.Dequeue();

            if (queueElement == null)
            {
                return new TransitionEvent((int)OperationEvent.Update, null);
            }

            if (queueElement.NotifyProgress)
            {
                this.LineEngine.RaiseEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.LineProgressUpdated, new DaliLineEngineEventArgs.DaliLineProgress(0d, 0d, 64d));
            }

            switch (queueElement.Job)
            {
                case DaliDeviceJob.JobType.WriteValue:
                    this.CurrentProperty = this.CurrentDevice.Properties.Get(queueElement.PropertyId);

                    // A missing property, or one with a null value, skips the job, which has
                    // already been dequeued, and moves on to the next device.
                    if (this.CurrentProperty?.Value == null)
                    {
                        return new TransitionEvent((int)OperationEvent.Update, null);
                    }

                    this.CurrentProperty.SetNewValue(queueElement.Value);

                    // None means the property keeps its current priority.
                    if (queueElement.ChangePriorityAfterExecJob != Property.DaliPropertyUpdateFrequency.None)
                    {
                        this.CurrentProperty.Priority = queueElement.ChangePriorityAfterExecJob;
                    }

                    return new TransitionEvent((int)OperationEvent.WriteProperty, null);

                case DaliDeviceJob.JobType.ReadValue:
                    this.CurrentProperty = this.CurrentDevice.Properties.Get(queueElement.PropertyId);

                    if (this.CurrentProperty?.Value == null)
                    {
                        return new TransitionEvent((int)OperationEvent.Update, null);
                    }

                    if (queueElement.ChangePriorityAfterExecJob != Property.DaliPropertyUpdateFrequency.None)
                    {
                        this.CurrentProperty.Priority = queueElement.ChangePriorityAfterExecJob;
                    }

                    return new TransitionEvent((int)OperationEvent.ReadProperty, null);

                case DaliDeviceJob.JobType.ChangePriority:
                    // The job's property is looked up by its id, as for the other jobs.
                    this.CurrentProperty = this.CurrentDevice.Properties.Get(queueElement.PropertyId);
                    if (this.CurrentProperty != null)
                    {
                        this.CurrentProperty.Priority = queueElement.ChangePriorityAfterExecJob;
                    }

                    return new TransitionEvent((int)OperationEvent.Update, null);

                case DaliDeviceJob.JobType.ReadMemoryBanks:
                    return new TransitionEvent((int)OperationEvent.ReadMemoryBanks, null);

                default:
                    return new TransitionEvent((int)OperationEvent.Update, null);
            }
        }

        private TransitionEvent EvaluateMemoryBanksState(object args, StateActivation activation)
        {
            // When the read has ended, the collected cells are applied, the banks are marked as
            // read, and control returns to the job-queue state.
            if (this.CurrentMemoryBankIndex == 255)
            {
                this.CurrentDevice.UpdateMemoryBankValues();
                this.CurrentDevice.Values.AreMemoryBanksInitializedRead = true;
                return new TransitionEvent((int)OperationEvent.ProcessDevice, null);
            }

            return new TransitionEvent((int)OperationEvent.ReadMemoryBank, null);
        }

        private TransitionEvent EvaluateMemoryCellsState(object args, StateActivation activation)
        {
            DaliStateCondition state = (DaliStateCondition)activation.State.ActionStateCondition;

            if (state == null)
            {
                throw new NullReferenceException(DaliObjectFactoryErrorResources.MsgFinalStateIsNull);
            }

            // A failed read stores nothing and ends the current bank.
            if (!state.Sequence.HasErrors)
            {
                // Save Memory Cell Value.
                this.CurrentDevice.Values.SetMemoryCell(this.CurrentMemoryBankIndex, this.CurrentMemoryCellIndex, state.Sequence.ResultFrame);

                this.CurrentMemoryCellIndex++;

                // Cell 255 is never read: incrementing from 254 reaches 255 and ends the bank.
                if (this.CurrentMemoryCellIndex < 255)
                {
                    return new TransitionEvent((int)OperationEvent.NextMemoryCell, null);
                }
            }

            return new TransitionEvent((int)OperationEvent.NextMemoryBank, null);
        }

        /// <summary>
        /// Chooses the next step for CurrentProperty from its LastAction and the command sequence
        /// types it defines.
        /// </summary>
        private TransitionEvent EvaluateCreateSequenceForPropertyWithResult(object args, StateActivation activation)
        {
            if (this.CurrentProperty != null)
            {
                // Progress is reported for each property with a pending action.
                if (this.CurrentProperty.LastAction != Property.LastActions.None)
                {
                    this.LineEngine.RaiseEvent(DaliLineEngineEventArgs.DaliLineEngineEventType.LineProgressUpdated, new DaliLineEngineEventArgs.DaliLineProgress(0d, 0d, 64d));
                }

                switch (this.CurrentProperty.LastAction)
                {
                    case Property.LastActions.GetAndSetValue:
                        if (this.CurrentProperty.GetterDaliCommandSequenceType != DaliProprietaryCommand.CommandSequenceType.None)
                        {
                            return new TransitionEvent((int)OperationEvent.ReadProperty, null);
                        }

                        break;

                    // After SetValue, a read follows when either a getter or a setter sequence
                    // type is defined.
                    case Property.LastActions.SetValue:
                        if (this.CurrentProperty.GetterDaliCommandSequenceType != DaliProprietaryCommand.CommandSequenceType.None
                            || this.CurrentProperty.SetterDaliCommandSequenceType != DaliProprietaryCommand.CommandSequenceType.None)
                        {
                            return new TransitionEvent((int)OperationEvent.ReadProperty, null);
                        }

                        break;

                    case Property.LastActions.FormatToWrite:
                        if (this.CurrentProperty.SetterDaliCommandSequenceType != DaliProprietaryCommand.CommandSequenceType.None)
                        {
                            return new TransitionEvent((int)OperationEvent.WriteProperty, null);
                        }

                        break;

                    // For other actions, including None, the property's smart-command checks
                    // decide, and a write takes precedence over a read.
                    default:
                        if (this.CurrentProperty.IsGetAndSetSmartCommandSetForSetting())
                        {
                            return new TransitionEvent((int)OperationEvent.WriteProperty, null);
                        }

                        if (this.CurrentProperty.IsSetToGetSetSmartCommand())
                        {
                            return new TransitionEvent((int)OperationEvent.ReadProperty, null);
                        }

                        break;
                }
            }


            // With nothing to do for this property, ForceRefreshPbc moves on to the next device;
            // otherwise the pass ends in idle.
            return new TransitionEvent(this.forceRefreshPbc ? (int)OperationEvent.Update : (int)OperationEvent.None, null);
        }

        private TransitionEvent EvaluateUpdatePropertyResultHandlerWithoutSending(object args, StateActivation activation)
        {
            // A write is treated as settled right away, with quality Correct, because no reply is
            // read.
            if (this.CurrentProperty.LastAction != Property.LastActions.None)
            {
                this.CurrentProperty.FromSetToNoneValueChange();
                this.CurrentProperty.QualityEvaluation = Property.Quality.Correct;
            }

            this.CurrentProperty = null;
            return new TransitionEvent((int)OperationEvent.SelectProperty, null);
        }

        private TransitionEvent EvaluateUpdatePropertyResultHandler(object args, StateActivation activation)
        {
            DaliStateCondition state = (DaliStateCondition)activation.State.ActionStateCondition;

            if (state == null)
            {
                throw new NullReferenceException(DaliObjectFactoryErrorResources.MsgFinalStateIsNull);
            }

            // A missing sequence, an error or a collision all rate the property Communication.
            if (state.Sequence != null)
            {
                this.CurrentProperty.QualityEvaluation = state.Sequence.HasErrors || state.Sequence.HasCollisions ? Property.Quality.Communication : Property.Quality.Correct;
            }
            else
            {
                this.CurrentProperty.QualityEvaluation = Property.Quality.Communication;
            }

            // Each action's own follow-up runs only after the quality is known.
            switch (this.CurrentProperty.LastAction)
            {
                case Property.LastActions.GetAndSetValue:
                    this.CurrentProperty.FromSetToNoneValueChange();
                    break;
                case Property.LastActions.SetValue:
                    this.CurrentProperty.CounterToDisconnectDevice();
                    break;
            }

            if (this.CurrentDevice != null)
            {
                switch (this.CurrentDevice.ProtocolType)
                {
                    case DaliProtocolType.DCP104:
                        // Only status and random-address results feed the online/offline decision,
                        // and the rule is the same for both protocols.
                        if (this.CurrentProperty.Id == DaliDevicePropertyIds.PropIdStatus || this.CurrentProperty.Id == DaliDevicePropertyIds.PropIdRandomAddress)
                        {
                            this.CheckIfDevicesAreConnected();
                        }

                        break;

                    case DaliProtocolType.DCP204:
                        if (this.CurrentProperty.Id == DaliDevicePropertyIds.PropIdStatus || this.CurrentProperty.Id == DaliDevicePropertyIds.PropIdRandomAddress)
                        {
                            this.CheckIfDevicesAreConnected();
                        }

                        break;
                }
            }

            if (this.CurrentProperty.LastAction == Property.LastActions.None)
            {
                this.CurrentProperty = null;
            }

            if (state.Sequence != null)
            {
                // The handled reply is dropped from the condition so it is not kept past this
                // evaluation.
                state.Sequence = null;
            }

            return new TransitionEvent((int)OperationEvent.SelectProperty, null);
        }

        /// <summary>
        /// Turns the current property's quality into the device's online, offline or collision
        /// state.
        /// </summary>
        private void CheckIfDevicesAreConnected()
        {
            if (this.CurrentDevice == null)
            {
                return;
            }

            switch (this.CurrentProperty.QualityEvaluation)
            {
                // A correct reply marks the device Online and refills the miss counter.
                case Property.Quality.Correct:
                    this.CurrentDevice.State = DaliDeviceState.Online;
                    this.CurrentDevice._checkWhenMissing = DaliDevice.CheckWhenMissingCounter;
                    break;
                case Property.Quality.Communication:
                    // For a property that detects collisions, a failed reply flags an address
                    // collision instead of counting a miss.
                    if (this.CurrentProperty.DetectsCollision)
                    {
                        if (!this.CurrentDevice.HasAddressCollision)
                        {
                            this.CurrentDevice.HasAddressCollision = true;
                        }
                    }
                    else if (this.CurrentDevice._checkWhenMissing > 0)
                    {
                        this.CurrentDevice._checkWhenMissing--;
                        this.CurrentProperty.QualityEvaluation = Property.Quality.Updating;
                    }
                    else
                    {
                        this.CurrentDevice.State = DaliDeviceState.Offline;
                    }

                    if (this.CurrentProperty.DetectsCollision)
                    {
                        this.CurrentDevice.HasAddressCollision = true;
                    }

                    break;
            }
        }
        #endregion

        #region enums
        public enum UpdateMode : int
        {
            Stopped = 0,
            Running = 1,
            Paused = 2,
        }

        /// <summary>
        /// Event ids carried as int in TransitionEvent. Build matches transitions on these values,
        /// so each must stay distinct.
        /// </summary>
        internal enum OperationEvent : int
        {
            None = 0,
            Update = 1,
            ProcessDevice = 2,
            ReadMemoryBanks = 3,
            ReadMemoryBank = 4,
            NextMemoryCell = 5,
            NextMemoryBank = 6,
            SelectProperty = 7,
            WriteProperty = 8,
            ReadProperty = 9,
            Verify = 10,
            VerifyRandomAddress = 11,
            SearchDeviceType = 12,
            NextDeviceType = 13,
            DeviceTypesDone = 14,
        }
        #endregion
    }
}

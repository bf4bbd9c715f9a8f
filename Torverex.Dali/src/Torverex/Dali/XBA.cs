/*
 * Runs a message-driven scan of the devices on a line engine, built on the JW state machine. T
 * defines the states and the transitions, which are keyed by integer message codes. Each state's
 * action returns the next code, and the action attached to each transition prepares the work for
 * the state it leads to. For each device picked from the engine's list, the machine can re-read
 * the random address and the device type, work off queued update jobs, read the memory banks cell
 * by cell, or choose properties to send or transfer. A broadcast protocol probe is inserted
 * whenever it falls due. CurrentDevice, CurrentProperty, the memory cursors and the device-type
 * lists are shared between the actions, so each action relies on the one before it having set
 * them.
 */
namespace Torverex.Dali
{
    internal sealed class XBA : JW
    {
        /// <summary>
        /// Passed by ref to Properties.E when a property is chosen by priority; cleared whenever a
        /// new device is selected.
        /// </summary>
        private string lastPropertyName;
        /// <summary>
        /// Cursor into LineEngine.Devices.DeviceList; -1 means before the first device. It is
        /// advanced by ref through Devices.K and wrapped back to -1 by the reset action.
        /// </summary>
        private int deviceIndex;
        /// <summary>
        /// Filled by Devices.K for the selected device. It decides whether the job state works off
        /// queued jobs (H) or goes straight to property selection (E, I, K).
        /// </summary>
        private ECA.ACA updateMode;
        /// <summary>
        /// Protocol used by the next broadcast probe. It starts as DaliStandard and is switched to
        /// SyrovioInput only after a standard probe fails.
        /// </summary>
        private Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType probeProtocolType;
        /// <summary>
        /// Value 0 means a probe is due now, and -1 means none is scheduled. A positive value is a
        /// HighResolutionCounter time in microseconds after which do___root_state_start starts a
        /// probe.
        /// </summary>
        private long protocolProbeDueTime;
        /// <summary>
        /// Chooses where the property state goes when nothing is left to do: message 1 selects the
        /// next device and message 0 returns to idle.
        /// </summary>
        private bool keepScanning;
        /// <summary>
        /// Raw device-type answer, or -1 when there was no usable answer.
        /// </summary>
        private int deviceTypeValue;
        /// <summary>
        /// Position in candidateDeviceTypes while each candidate is probed in turn.
        /// </summary>
        private int deviceTypeIndex;
        private NBA currentDevice;
        private HZ.SW propertyUpdatePriority;
        /// <summary>
        /// Bank being read; 255 marks the bank read as finished.
        /// </summary>
        private byte currentMemoryBankIndex;
        /// <summary>
        /// Cell offset within the current bank; it also tells the advance step whether the bank
        /// produced any cell.
        /// </summary>
        private byte currentMemoryCellIndex;
        private HZ currentProperty;
        /// <summary>
        /// Types confirmed by the probe answers; handed to the RBA device once probing ends.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<Torverex.Dali.Engine.DaliRealBallastDeviceType> detectedDeviceTypes = new System.Collections.Generic.HashSet<Torverex.Dali.Engine.DaliRealBallastDeviceType>();
        /// <summary>
        /// Types still to probe for the current device: one entry for a single-type answer, or the
        /// whole DaliGeneric.k list for the answer 255.
        /// </summary>
        private readonly System.Collections.Generic.List<Torverex.Dali.DaliGeneric.HD> candidateDeviceTypes = new System.Collections.Generic.List<Torverex.Dali.DaliGeneric.HD>();

        /// <summary>
        /// The device cursor starts before the first device, and updateMode starts at K.
        /// protocolProbeDueTime is -1, so no probe runs until O() or V() schedules one.
        /// </summary>
        public XBA(YBA owner) : base(XIA.H(11317), owner)
        {
            PropertyUpdatePriority = HZ.SW.F;
            lastPropertyName = string.Empty;
            updateMode = ECA.ACA.K;
            deviceIndex = -1;
            keepScanning = false;
            probeProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard;
            protocolProbeDueTime = -1L;
        }
        /// <summary>
        /// Keys looked up in the parameters passed to M: H holds the update priority and E holds
        /// the keep-scanning flag.
        /// </summary>
        public static string H = XIA.H(11368);
        public static string E = XIA.H(11413);

        public string LastPropertyName
        {
            get
            {
                return lastPropertyName;
            }
            protected set
            {
                lastPropertyName = value;
            }
        }
        public HZ.SW PropertyUpdatePriority
        {
            get
            {
                return propertyUpdatePriority;
            }
            protected set
            {
                propertyUpdatePriority = value;
            }
        }
        public byte CurrentMemoryBankIndex
        {
            get
            {
                return currentMemoryBankIndex;
            }
            protected set
            {
                currentMemoryBankIndex = value;
            }
        }
        public byte CurrentMemoryCellIndex
        {
            get
            {
                return currentMemoryCellIndex;
            }
            protected set
            {
                currentMemoryCellIndex = value;
            }
        }
        public NBA CurrentDevice
        {
            get
            {
                return currentDevice;
            }
            protected set
            {
                // Assigning the same device again returns early, so P() is not called twice on a
                // device that is still current.
                if (ReferenceEquals(currentDevice, value))
                {
                    return;
                }
                // The outgoing device gets P() before it is replaced, including when it is
                // replaced with null.
                if (currentDevice != null)
                {
                    currentDevice.P();
                }
                currentDevice = value;
            }
        }
        public HZ CurrentProperty
        {
            get
            {
                return currentProperty;
            }
            protected set
            {
                currentProperty = value;
            }
        }
        /// <summary>
        /// With a non-null parameter set, a missing key falls back to priority F or keepScanning
        /// false. Only a null set keeps the earlier values.
        /// </summary>
        public override void M(JW.ZW parameters)
        {
            if (parameters != null)
            {
                PropertyUpdatePriority = (HZ.SW)(parameters.ContainsKey(H) ? parameters[H] : HZ.SW.F);
                keepScanning = (bool)(parameters.ContainsKey(E) ? parameters[E] : false);
            }
            // Clearing the device and the cursor makes the scan start again from the first device.
            CurrentDevice = null;
            CurrentProperty = null;
            deviceIndex = -1;
            // Message 1 is the only code the idle state handles, and it leads to selecting the
            // next device.
            K(this, new QW(1, null));
            U();
        }
        /// <summary>
        /// Builds the graph and returns the idle state as the starting point. The action given to
        /// each KW runs while that state is active, and the code it returns picks the outgoing
        /// transition.
        /// </summary>
        protected override KW T()
        {
            KW idleState = new KW(XIA.H(6766), new IW(do___root_state_restart));
            KW selectState = new KW(XIA.H(10909), new IW(do___root_state_start));
            KW jobState = new KW(XIA.H(10938), new IW(do___action_state_move_transition_050_clear_topRow_f_fan_other_row));
            KW bankState = new KW(XIA.H(10975), new IW(do___faba_bank0));
            KW cellState = new KW(XIA.H(11004), new IW(do___aiter_bank0_step_5));
            KW propertyState = new KW(XIA.H(11047), new IW(do___root_state_idle_scan_line_engine_reigt_memory_bank_0_step_10));
            KW sentState = new KW(XIA.H(11080), new IW(do___roo_state_idle_scan_line_engine_reigt_memory_bank_0_typeX_Input_OnEntry));
            KW transferState = new KW(XIA.H(11111), new IW(do___roo_state_idle_scan_line_engine_reigt_memory_bank_0_widget_With_o));
            KW protocolState = new KW(XIA.H(10105), new IW(do___root_state_rt_ExpectedDaliProtocolAddressX_idle_scan_line_engine_OnExit_ReenableInit));
            KW addressState = new KW(XIA.H(9882), new IW(do___root_state_idle_scan_line_engine_step_1));
            KW typeReadState = new KW(XIA.H(7915), new IW(do___roo_state_idle_scan_line_engine_reigt_memory_bank_0_step_1_output_OnExit));
            KW typeProbeState = new KW(XIA.H(11150), new IW(do___device_operation____append_ballast_operation));

            // Only the states that wait on a command sequence get a condition object. Entry
            // actions store their sequence in it, and the state's action reads the result back
            // from it.
            cellState.ActionStateCondition = new JW.LW(XIA.H(11215), cellState, this, 80);
            transferState.ActionStateCondition = new JW.LW(XIA.H(11268), transferState, this, 80);
            protocolState.ActionStateCondition = new JW.LW(XIA.H(10105), protocolState, this, 80);
            typeReadState.ActionStateCondition = new JW.LW(XIA.H(7915), typeReadState, this, 80);
            typeProbeState.ActionStateCondition = new JW.LW(XIA.H(11150), typeProbeState, this, 80);
            addressState.ActionStateCondition = new JW.LW(XIA.H(9882), addressState, this, 80);

            IdleState = idleState;

            // Transition actions run on the way into the target state. Entry actions that send
            // commands fetch the condition from transition.FinalState for that reason.
            JW.MW resetDeviceCursor = do___root_state_reset_device_cursor;
            JW.MW selectNextDevice = do___root_state_select_next_device;
            JW.MW noAction = do___no_action;
            JW.MW startMemoryBanks = do___memory_bank_start;
            JW.MW readMemoryBank = do___memory_bank_read;
            JW.MW readNextMemoryCell = do___memory_bank_read_next_cell;
            JW.MW advanceMemoryBank = do___memory_bank_advance;
            JW.MW selectProperty = do___action_state_move_transition_052;
            JW.MW sendProperty = do___action_state_move_transition_054;
            JW.MW transferProperty = do___action_state_move_transition_055;
            JW.MW detectProtocol = do___root_state_rt_ExpectedDaliProtocolAddressX_idle_scan_line_engine_OnExit;
            JW.MW applyDeviceTypes = do___root_state_apply_device_types;
            JW.MW queryRandomAddress = do___roo_state_idle_scan_line_engine_OnEntry_Addressing;
            JW.MW queryDeviceType = do___roo_state_idle_scan_line_engine_reigt_memory_bank_0_step_1_output_OnEntry;
            JW.MW probeDeviceType = do___root_state_idle_scan_OnEntry_UpdateDevicesProperties_OnEntry_DetectProtocolType;

            // Clearing first means a second call to T does not leave duplicate transitions.
            Transitions.Clear();

            // Message codes in use: 0 idle, 1 next device, 2 job state, 3 to 6 memory banks, 7 to
            // 9 properties, 10 protocol probe, 11 to 14 address and device-type reading.
            Transitions.H(new DW(idleState, new QW(1, null), selectNextDevice, selectState));

            Transitions.H(new DW(selectState, new QW(2, null), noAction, jobState));
            Transitions.H(new DW(selectState, new QW(10, null), detectProtocol, protocolState));
            Transitions.H(new DW(selectState, new QW(11, null), queryRandomAddress, addressState));
            // When the selected device is null, message 0 lets the reset action wrap the cursor
            // before the machine rests in idle.
            Transitions.H(new DW(selectState, new QW(0, null), resetDeviceCursor, idleState));

            Transitions.H(new DW(jobState, new QW(3, null), startMemoryBanks, bankState));
            Transitions.H(new DW(jobState, new QW(7, null), selectProperty, propertyState));
            Transitions.H(new DW(jobState, new QW(1, null), selectNextDevice, selectState));
            Transitions.H(new DW(jobState, new QW(8, null), sendProperty, sentState));
            Transitions.H(new DW(jobState, new QW(9, null), transferProperty, transferState));

            // Bank and cell states form an inner loop: code 5 repeats a cell read, code 6 moves to
            // the next bank, and code 2 goes back to the job state once the bank index reaches
            // 255.
            Transitions.H(new DW(bankState, new QW(4, null), readMemoryBank, cellState));
            Transitions.H(new DW(bankState, new QW(2, null), noAction, jobState));

            Transitions.H(new DW(cellState, new QW(5, null), readNextMemoryCell, cellState));
            Transitions.H(new DW(cellState, new QW(6, null), advanceMemoryBank, bankState));

            Transitions.H(new DW(propertyState, new QW(8, null), sendProperty, sentState));
            Transitions.H(new DW(propertyState, new QW(9, null), transferProperty, transferState));
            Transitions.H(new DW(propertyState, new QW(2, null), noAction, jobState));
            Transitions.H(new DW(propertyState, new QW(0, null), resetDeviceCursor, idleState));
            Transitions.H(new DW(propertyState, new QW(1, null), selectNextDevice, selectState));

            Transitions.H(new DW(sentState, new QW(9, null), transferProperty, transferState));
            Transitions.H(new DW(sentState, new QW(7, null), selectProperty, propertyState));

            Transitions.H(new DW(transferState, new QW(7, null), selectProperty, propertyState));

            // Code 10 loops on the probe state, so a failed standard probe can be repeated at once
            // with SyrovioInput.
            Transitions.H(new DW(protocolState, new QW(10, null), detectProtocol, protocolState));
            Transitions.H(new DW(protocolState, new QW(0, null), resetDeviceCursor, idleState));

            Transitions.H(new DW(addressState, new QW(0, null), resetDeviceCursor, idleState));
            Transitions.H(new DW(addressState, new QW(12, null), queryDeviceType, typeReadState));

            // Both device-type states end with code 14, which applies the collected types and
            // returns to idle.
            Transitions.H(new DW(typeReadState, new QW(14, null), applyDeviceTypes, idleState));
            Transitions.H(new DW(typeReadState, new QW(13, null), probeDeviceType, typeProbeState));

            Transitions.H(new DW(typeProbeState, new QW(13, null), probeDeviceType, typeProbeState));
            Transitions.H(new DW(typeProbeState, new QW(14, null), applyDeviceTypes, idleState));

            return idleState;
        }

        /// <summary>
        /// Makes a probe due immediately and starts it with the standard protocol.
        /// </summary>
        internal void O()
        {
            protocolProbeDueTime = 0L;
            probeProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard;
        }
        /// <summary>
        /// Makes a probe due immediately without changing which protocol it starts with.
        /// </summary>
        internal void V()
        {
            protocolProbeDueTime = 0L;
        }
        /// <summary>
        /// Sends a broadcast query to address 255 in the currently selected protocol. The sequence
        /// is stored on the probe state's condition so the state action can judge the answer. Any
        /// other protocol value leaves the condition's sequence untouched.
        /// </summary>
        private void do___root_state_rt_ExpectedDaliProtocolAddressX_idle_scan_line_engine_OnExit(object sender, DW transition, QW message)
        {
            JW.LW condition = (JW.LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new System.NullReferenceException(XIA.H(8136));
            }
            switch (probeProtocolType)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    {
                        condition.Sequence = new DHA(null, LineEngine.get_M(), Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, 255);
                        O(condition.Sequence);
                        break;
                    }
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    {
                        condition.Sequence = new RAA(null, LineEngine.get_M(), Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Broadcast, 255);
                        O(condition.Sequence);
                        break;
                    }
            }
        }
        /// <summary>
        /// Evaluates the broadcast probe. A clean answer, or the end of the second (SyrovioInput)
        /// try, records the result on the line engine, resets to the standard protocol and
        /// schedules the next probe 5 minutes ahead. A failed standard probe switches to SyrovioInput
        /// and probes again at once through message 10.
        /// </summary>
        private QW do___root_state_rt_ExpectedDaliProtocolAddressX_idle_scan_line_engine_OnExit_ReenableInit(object sender, XW context)
        {
            PN sequence = null;
            JW.LW condition = (JW.LW)ActiveState.ActionStateCondition;
            if (condition != null)
            {
                sequence = condition.Sequence;
            }
            bool answered = false;
            // A missing sequence counts as no answer. Collisions are not examined here, only
            // errors.
            if (sequence != null && !sequence.HasErrors)
            {
                answered = true;
            }
            // After SyrovioInput has also been tried, the result is stored even when it is false.
            // This keeps the probe from alternating between the two protocols forever.
            if (answered || probeProtocolType == Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput)
            {
                LineEngine.set_D(answered);
                probeProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard;
                protocolProbeDueTime = Torverex.Base.Utils.HighResolutionCounter.AddMinutesToMicros(Torverex.Base.Utils.HighResolutionCounter.MicrosValue, 5L);
                return new QW(0, null);
            }
            // Zero keeps the probe marked as due while the SyrovioInput attempt runs.
            protocolProbeDueTime = 0L;
            probeProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput;
            return new QW(10, null);
        }
        /// <summary>
        /// Asks the current device, at its short address, for its random address, using the command
        /// set that matches its protocol.
        /// </summary>
        private void do___roo_state_idle_scan_line_engine_OnEntry_Addressing(object sender, DW transition, QW message)
        {
            JW.LW condition = (JW.LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new System.NullReferenceException(XIA.H(8136));
            }
            switch (CurrentDevice.ProtocolType)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    {
                        condition.Sequence = new HAA(null, LineEngine.get_M(), CurrentDevice.get_ShortAddress());
                        O(condition.Sequence);
                        break;
                    }
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    {
                        condition.Sequence = new JAA(null, LineEngine.get_M(), CurrentDevice.get_ShortAddress());
                        O(condition.Sequence);
                        break;
                    }
            }
        }
        private QW do___root_state_idle_scan_line_engine_step_1(object sender, XW context)
        {
            JW.LW condition = (JW.LW)context.State.ActionStateCondition;
            if (condition == null)
            {
                throw new System.NullReferenceException(XIA.H(8136));
            }
            // Example: the stored address is 5 and 7 is read. The new value is stored with state K
            // and message 12 starts the device-type read. A device whose values are not yet
            // initialized (get_O() == 0) is re-read even when the address is unchanged.
            if (!condition.Sequence.HasErrors && !condition.Sequence.HasCollisions)
            {
                uint randomAddress = condition.Sequence.get_I();
                bool addressChanged = !(CurrentDevice.PropObjRandomAddress.get_O() == randomAddress);
                if (addressChanged || CurrentDevice.PropObjValuesInitialized.get_O() == 0)
                {
                    CurrentDevice.set_BA(false);
                    if (addressChanged)
                    {
                        CurrentDevice.PropObjRandomAddress.O(randomAddress, HZ.NW.K, false);
                    }
                    return new QW(12, null);
                }
            }
            // Reached on errors, on collisions, or when nothing changed. The flag records whether
            // this read collided, and message 0 returns to idle.
            CurrentDevice.set_BA(condition.Sequence.HasCollisions);
            return new QW(0, null);
        }

        /// <summary>
        /// Applies only to DaliStandard devices. The detected types are handed over first, and then
        /// either the engine's stored configuration for this protocol and short address is applied,
        /// or device.O() is called when none exists.
        /// </summary>
        private void do___root_state_apply_device_types(object sender, DW transition, QW message)
        {
            if (CurrentDevice.ProtocolType != Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard)
            {
                return;
            }
            RBA device = (RBA)CurrentDevice;
            if (device == null)
            {
                return;
            }
            device.N(detectedDeviceTypes);
            LEA config = LineEngine.Configs.zi(CurrentDevice.ProtocolType, device.get_ShortAddress());
            if (config != null)
            {
                device.N(config);
                return;
            }
            device.O();
        }

        /// <summary>
        /// Sends one query for the candidate at deviceTypeIndex to the device's single address. If
        /// the index is out of range no command is sent, and the probe state's action then ends the
        /// loop.
        /// </summary>
        private void do___root_state_idle_scan_OnEntry_UpdateDevicesProperties_OnEntry_DetectProtocolType(object sender, DW transition, QW message)
        {
            if (CurrentDevice.ProtocolType != Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard)
            {
                return;
            }
            JW.LW condition = (JW.LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new System.NullReferenceException(XIA.H(8136));
            }
            if (deviceTypeIndex < 0 || deviceTypeIndex >= candidateDeviceTypes.Count)
            {
                return;
            }
            Torverex.Dali.Engine.DaliRealBallastDeviceType id = candidateDeviceTypes[deviceTypeIndex].H;
            condition.Sequence = new ZHA(null, LineEngine.get_M(), Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, CurrentDevice.get_ShortAddress(), id);
            O(condition.Sequence);
        }

        /// <summary>
        /// Resets the per-device type state before asking the device for its type, so that results
        /// from an earlier device cannot carry over.
        /// </summary>
        private void do___roo_state_idle_scan_line_engine_reigt_memory_bank_0_step_1_output_OnEntry(object sender, DW transition, QW message)
        {
            if (CurrentDevice.ProtocolType != Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard)
            {
                return;
            }
            JW.LW condition = (JW.LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new System.NullReferenceException(XIA.H(8136));
            }
            deviceTypeValue = -1;
            deviceTypeIndex = 0;
            detectedDeviceTypes.Clear();
            condition.Sequence = new WHA(null, LineEngine.get_M(), Torverex.Devices.Contracts.Internal.Dali.Engine.DaliAddressType.Single, CurrentDevice.get_ShortAddress());
            O(condition.Sequence);
        }

        /// <summary>
        /// Records the candidate when the answer is clean and is at least the candidate's wd value,
        /// then moves on. Example with two candidates: index 0 becomes 1 and returns 13 to probe
        /// again; index 1 becomes 2 and returns 14 to apply the results.
        /// </summary>
        private QW do___device_operation____append_ballast_operation(object sender, XW context)
        {
            if (CurrentDevice.ProtocolType != Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard)
            {
                return new QW(14, null);
            }
            PN sequence = null;
            JW.LW condition = (JW.LW)ActiveState.ActionStateCondition;
            if (condition != null)
            {
                sequence = condition.Sequence;
            }
            // The index check also covers an empty candidate list: nothing is added, the index
            // rises to 1, and code 14 ends probing.
            if (sequence != null && !sequence.HasErrors && !sequence.HasCollisions && deviceTypeIndex < candidateDeviceTypes.Count && sequence.get_I() >= candidateDeviceTypes[deviceTypeIndex].wd)
            {
                detectedDeviceTypes.Add(candidateDeviceTypes[deviceTypeIndex].H);
            }
            deviceTypeIndex++;
            if (deviceTypeIndex >= candidateDeviceTypes.Count)
            {
                return new QW(14, null);
            }
            return new QW(13, null);
        }

        /// <summary>
        /// Turns the device-type answer into candidates. Code 13 starts probing them, and code 14
        /// skips straight to applying the results.
        /// </summary>
        private QW do___roo_state_idle_scan_line_engine_reigt_memory_bank_0_step_1_output_OnExit(object sender, XW context)
        {
            if (CurrentDevice.ProtocolType != Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard)
            {
                return new QW(14, null);
            }
            JW.LW condition = (JW.LW)context.State.ActionStateCondition;
            if (condition == null)
            {
                throw new System.NullReferenceException(XIA.H(8136));
            }
            // When the answer collided, the earlier candidate list is kept but not used, because
            // code 14 goes directly to applying the types.
            if (!condition.Sequence.HasCollisions)
            {
                candidateDeviceTypes.Clear();
                this.deviceTypeValue = !condition.Sequence.HasErrors ? condition.Sequence.get_I() : -1;
                if (this.deviceTypeValue < 0)
                {
                    return new QW(14, null);
                }
                // Answers 0 to 8 name a single type through DaliGeneric.H. Example: an answer of 6
                // maps to one type, which is probed alone. A None mapping gives up with code 14.
                if (this.deviceTypeValue < 9)
                {
                    Torverex.Dali.Engine.DaliRealBallastDeviceType deviceType = Torverex.Dali.DaliGeneric.H(this.deviceTypeValue);
                    if (deviceType != Torverex.Dali.Engine.DaliRealBallastDeviceType.None)
                    {
                        Torverex.Dali.DaliGeneric.HD deviceTypeDesc;
                        if (Torverex.Dali.DaliGeneric.H(deviceType, out deviceTypeDesc))
                        {
                            this.candidateDeviceTypes.Add(deviceTypeDesc);
                        }
                        // Code 13 is returned even if no descriptor was found; the empty list then
                        // ends probing after one step.
                        return new QW(13, null);
                    }
                    this.deviceTypeValue = -1;
                    return new QW(14, null);
                }
                // 255 makes every known type a candidate. Answers from 9 to 254 produce no
                // candidates and end with code 14.
                if (this.deviceTypeValue == 255)
                {
                    this.candidateDeviceTypes.AddRange(Torverex.Dali.DaliGeneric.k);
                    return new QW(13, null);
                }
            }
            return new QW(14, null);
        }

        private static void do___no_action(object sender, DW transition, QW message)
        {
        }

        /// <summary>
        /// Wraps the cursor only after it has run past the end of the list. Otherwise the next scan
        /// continues from the current position.
        /// </summary>
        private void do___root_state_reset_device_cursor(object sender, DW transition, QW message)
        {
            if (deviceIndex >= LineEngine.Devices.DeviceList.Count)
            {
                deviceIndex = -1;
            }
        }

        private void do___root_state_select_next_device(object sender, DW transition, QW message)
        {
            // Devices.K moves deviceIndex forward and also reports the update mode for the device
            // it returns. When the list is exhausted it returns null, which goes through the
            // setter so the previous device still gets P().
            CurrentDevice = LineEngine.Devices.K(ref deviceIndex, Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.None, PropertyUpdatePriority, out updateMode);
            if (CurrentDevice != null)
            {
                LastPropertyName = string.Empty;
                return;
            }
            // When there is no next device, a Ready event is raised. The select state then finds
            // CurrentDevice null and returns 0.
            LineEngine.K(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs.DaliLineEngineEventType.Ready, new Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs.DaliLineProgress(0d, 0d, 64d));
        }

        private void do___memory_bank_start(object sender, DW transition, QW message)
        {
            CurrentMemoryBankIndex = 0;
        }

        /// <summary>
        /// Starts a bank at cell 0 by reading from offset 0 of CurrentMemoryBankIndex, using the
        /// command set that matches the device's protocol.
        /// </summary>
        private void do___memory_bank_read(object sender, DW transition, QW message)
        {
            JW.LW condition = (JW.LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new System.NullReferenceException(XIA.H(8136));
            }
            CurrentMemoryCellIndex = 0;
            switch (CurrentDevice.ProtocolType)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    {
                        condition.Sequence = new KAA(null, LineEngine.get_M(), CurrentDevice.PropObjShortAddress.get_O(), CurrentMemoryBankIndex, 0);
                        O(condition.Sequence);
                        break;
                    }
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    {
                        condition.Sequence = new KEA(null, LineEngine.get_M(), CurrentDevice.PropObjShortAddress.get_O(), CurrentMemoryBankIndex, 0);
                        O(condition.Sequence);
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads the next cell of the bank already opened by the bank read; the cell index itself
        /// is advanced by the cell state's action.
        /// </summary>
        private void do___memory_bank_read_next_cell(object sender, DW transition, QW message)
        {
            JW.LW condition = (JW.LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new System.NullReferenceException(XIA.H(8136));
            }
            switch (CurrentDevice.ProtocolType)
            {
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    {
                        condition.Sequence = new FAA(null, LineEngine.get_M(), CurrentDevice.PropObjShortAddress.get_O());
                        O(condition.Sequence);
                        break;
                    }
                case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                    {
                        condition.Sequence = new FEA(null, LineEngine.get_M(), CurrentDevice.PropObjShortAddress.get_O());
                        O(condition.Sequence);
                        break;
                    }
            }
        }

        private void do___memory_bank_advance(object sender, DW transition, QW message)
        {
            // If not even cell 0 was read, the bank counts as absent and both indices are set to
            // 255 to end the walk. Example: bank 0 yields 3 cells and bank 1 fails at once, so
            // bank 1 ends reading.
            if (CurrentMemoryCellIndex == 0)
            {
                CurrentMemoryCellIndex = 255;
                CurrentMemoryBankIndex = 255;
                return;
            }
            // Moving from bank 254 gives 255, which also ends the walk.
            CurrentMemoryBankIndex++;
        }

        private void do___action_state_move_transition_052(object sender, DW transition, QW message)
        {
            switch (updateMode)
            {
                case ECA.ACA.H:
                    CurrentProperty = null;
                    break;
                case ECA.ACA.I:
                    CurrentProperty = CurrentDevice.UpdateJobQueue.Count == 0 ? CurrentDevice.Properties.E(false) : null;
                    break;
                case ECA.ACA.K:
                    if (CurrentDevice.UpdateJobQueue.Count == 0)
                    {
                        // Tries Properties.E(false) first and falls back to the priority-based
                        // lookup, which can update lastPropertyName.
                        CurrentProperty = CurrentDevice.Properties.E(false) ?? CurrentDevice.Properties.E(ref lastPropertyName, PropertyUpdatePriority, true, false);
                        break;
                    }
                    CurrentProperty = null;
                    break;
                case ECA.ACA.E:
                    // Mode E looks for a property even while jobs are queued, and passes true to
                    // both lookups.
                    CurrentProperty = CurrentDevice.Properties.E(true) ?? CurrentDevice.Properties.E(ref lastPropertyName, PropertyUpdatePriority, true, true);
                    break;
            }
        }

        private void do___action_state_move_transition_054(object sender, DW transition, QW message)
        {
            CurrentProperty.yq();
            CurrentProperty.set_O(HZ.NW.I);
            O(VN.H(CurrentProperty, LineEngine.get_M(), VN.ON.H));
        }

        /// <summary>
        /// Unlike the send path, this stores the sequence on the transfer state's condition so the
        /// result can be checked for errors and collisions.
        /// </summary>
        private void do___action_state_move_transition_055(object sender, DW transition, QW message)
        {
            JW.LW condition = (JW.LW)transition.FinalState.ActionStateCondition;
            if (condition == null)
            {
                throw new System.NullReferenceException(XIA.H(8136));
            }
            CurrentProperty.set_O(HZ.NW.I);
            condition.Sequence = VN.H(CurrentProperty, LineEngine.get_M(), VN.ON.E);
            O(condition.Sequence);
        }

        /// <summary>
        /// Action of the idle state: releases the device through the CurrentDevice setter. A null
        /// result means no message follows.
        /// </summary>
        private QW do___root_state_restart(object sender, XW context)
        {
            CurrentDevice = null;
            return null;
        }

        /// <summary>
        /// A due probe comes before anything else. Example: with a due time of 1,000,000 µs and a
        /// counter at 1,200,000, code 10 is returned. A due time of -1 never triggers a probe.
        /// </summary>
        private QW do___root_state_start(object sender, XW context)
        {
            if (protocolProbeDueTime == 0L || protocolProbeDueTime > 0L && protocolProbeDueTime < Torverex.Base.Utils.HighResolutionCounter.MicrosValue)
            {
                probeProtocolType = Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard;
                return new QW(10, null);
            }
            if (CurrentDevice != null)
            {
                // A set CA flag asks for an address re-read. The flag is cleared here, so the
                // re-read happens only once per request.
                if (CurrentDevice.get_CA())
                {
                    CurrentDevice.set_CA(false);
                    return new QW(11, null);
                }
                return new QW(2, null);
            }
            return new QW(0, null);
        }

        private QW do___action_state_move_transition_050_clear_topRow_f_fan_other_row(object sender, XW context)
        {
            if (CurrentDevice == null)
            {
                return new QW(1, null);
            }
            switch (updateMode)
            {
                case ECA.ACA.H:
                    break;
                case ECA.ACA.E:
                case ECA.ACA.I:
                case ECA.ACA.K:
                    return new QW(7, null);
                default:
                    return new QW(1, null);
            }
            if (CurrentDevice.UpdateJobQueue.Count > 0 && CurrentDevice.get_HA())
            {
                BBA job = CurrentDevice.UpdateJobQueue.Dequeue();
                if (job != null)
                {
                    // Jobs with the H flag announce an Initializing phase to the engine before
                    // they run.
                    if (job.H)
                    {
                        LineEngine.K(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs.DaliLineEngineEventType.Initializing, new Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs.DaliLineProgress(0d, 0d, 64d));
                    }
                    switch (job.Job)
                    {
                        // Job kind H writes job.Value into the property and sends it. A property
                        // that is missing or has no value ends the job without sending.
                        case BBA.EBA.H:
                            {
                                CurrentProperty = CurrentDevice.Properties.E(job.PropertyId);
                                if (CurrentProperty != null && CurrentProperty.get_V() != null)
                                {
                                    CurrentProperty.S(job.Value);
                                    if (job.ChangePriorityAfterExecJob != 0)
                                    {
                                        CurrentProperty.Priority = job.ChangePriorityAfterExecJob;
                                    }
                                    return new QW(8, null);
                                }
                                break;
                            }
                        // Job kind E transfers the property without writing a value first. The
                        // priority changes only when ChangePriorityAfterExecJob is non-zero.
                        case BBA.EBA.E:
                            {
                                CurrentProperty = CurrentDevice.Properties.E(job.PropertyId);
                                if (CurrentProperty != null && CurrentProperty.get_V() != null)
                                {
                                    if (job.ChangePriorityAfterExecJob != 0)
                                    {
                                        CurrentProperty.Priority = job.ChangePriorityAfterExecJob;
                                    }
                                    return new QW(9, null);
                                }
                                break;
                            }
                        case BBA.EBA.I:
                            {
                                CurrentProperty = CurrentDevice.Properties.E(job.PropertyId);
                                if (CurrentProperty != null)
                                {
                                    CurrentProperty.Priority = job.ChangePriorityAfterExecJob;
                                }
                                break;
                            }
                        // Job kind K starts the memory bank read at bank 0.
                        case BBA.EBA.K:
                            {
                                return new QW(3, null);
                            }
                    }
                }
            }
            return new QW(1, null);
        }

        /// <summary>
        /// A bank index of 255 means every bank has been read, so the device is marked as having
        /// its memory banks read and control returns to the job state.
        /// </summary>
        private QW do___faba_bank0(object sender, XW context)
        {
            if (this.CurrentMemoryBankIndex == 255)
            {
                CurrentDevice.HA();
                CurrentDevice.get_N().AreMemoryBanksInitializedRead = true;
                return new QW(2, null);
            }
            return new QW(4, null);
        }

        /// <summary>
        /// Stores each read cell and continues while the cell index stays below 255. An error, or
        /// reaching cell 255, moves on to the next bank. Example: after cell 254 is stored the
        /// index becomes 255 and code 6 is returned.
        /// </summary>
        private QW do___aiter_bank0_step_5(object sender, XW context)
        {
            JW.LW condition = (JW.LW)context.State.ActionStateCondition;
            if (condition == null)
            {
                throw new System.NullReferenceException(XIA.H(8136));
            }
            if (!condition.Sequence.HasErrors)
            {
                CurrentDevice.get_N().E(CurrentMemoryBankIndex, CurrentMemoryCellIndex, condition.Sequence.get_I());
                CurrentMemoryCellIndex++;
                if (CurrentMemoryCellIndex < 255)
                {
                    return new QW(5, null);
                }
            }
            return new QW(6, null);
        }

        private QW do___root_state_idle_scan_line_engine_reigt_memory_bank_0_step_10(object sender, XW context)
        {
            if (CurrentProperty != null)
            {
                // Any state other than H announces an Initializing phase before the property is
                // handled.
                if (CurrentProperty.get_O() != HZ.VW.H)
                {
                    LineEngine.K(Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs.DaliLineEngineEventType.Initializing, new Torverex.Devices.Contracts.Internal.Dali.Engine.DaliLineEngineEventArgs.DaliLineProgress(0d, 0d, 64d));
                }
                switch (CurrentProperty.get_O())
                {
                    case HZ.VW.E:
                        if (CurrentProperty.GetterDaliCommandSequenceType != 0)
                        {
                            return new QW(9, null);
                        }
                        break;
                    case HZ.VW.I:
                        if (CurrentProperty.GetterDaliCommandSequenceType != 0 ||
                            CurrentProperty.SetterDaliCommandSequenceType != 0)
                        {
                            return new QW(9, null);
                        }
                        break;
                    case HZ.VW.K:
                        if (CurrentProperty.SetterDaliCommandSequenceType != 0)
                        {
                            return new QW(8, null);
                        }
                        break;
                    default:
                        if (CurrentProperty.yw())
                        {
                            return new QW(8, null);
                        }
                        if (CurrentProperty.EA())
                        {
                            return new QW(9, null);
                        }
                        break;
                }
            }
            // Also the result when no property was chosen.
            return new QW(keepScanning ? 1 : 0, null);
        }

        /// <summary>
        /// Runs after a send: a property not in state H gets yv() and state K. It is then released,
        /// and code 7 picks the next property.
        /// </summary>
        private QW do___roo_state_idle_scan_line_engine_reigt_memory_bank_0_typeX_Input_OnEntry(object sender, XW context)
        {
            if (CurrentProperty.get_O() != HZ.VW.H)
            {
                CurrentProperty.yv();
                CurrentProperty.set_O(HZ.NW.K);
            }
            CurrentProperty = null;
            return new QW(7, null);
        }

        /// <summary>
        /// Judges the transfer: a clean reply sets state K, while errors, collisions or a missing
        /// sequence set F. Status and random-address results then update the device's online state.
        /// </summary>
        private QW do___roo_state_idle_scan_line_engine_reigt_memory_bank_0_widget_With_o(object sender, XW context)
        {
            JW.LW condition = (JW.LW)context.State.ActionStateCondition;
            if (condition == null)
            {
                throw new System.NullReferenceException(XIA.H(8136));
            }
            if (condition.Sequence != null)
            {
                CurrentProperty.set_O(condition.Sequence.HasErrors || condition.Sequence.HasCollisions ? HZ.NW.F : HZ.NW.K);
            }
            else
            {
                CurrentProperty.set_O(HZ.NW.F);
            }

            // The follow-up call depends on the property's state after the result has been stored.
            switch (CurrentProperty.get_O())
            {
                case HZ.VW.E:
                    CurrentProperty.yv();
                    break;
                case HZ.VW.I:
                    CurrentProperty.AA();
                    break;
            }
            if (CurrentDevice != null)
            {
                switch (CurrentDevice.ProtocolType)
                {
                    case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.DaliStandard:
                    case Torverex.Devices.Contracts.Internal.Interfaces.Dali.DaliProtocolType.SyrovioInput:
                        if (CurrentProperty.Id == Torverex.Dali.DaliDevicePropertyIds.PropIdStatus || CurrentProperty.Id == Torverex.Dali.DaliDevicePropertyIds.PropIdRandomAddress)
                        {
                            this.do___root_state_rt_ExpectedDaliProtocolAddressX___value_update_2();
                        }
                        break;
                }
            }
            // Only a property that has reached state H is released. Otherwise the property
            // selection that follows decides what becomes current.
            if (CurrentProperty.get_O() == HZ.VW.H)
            {
                CurrentProperty = null;
            }
            // Clearing the sequence keeps a stale result from being read on the next transfer.
            if (condition.Sequence != null)
            {
                condition.Sequence = null;
            }
            return new QW(7, null);
        }

        /// <summary>
        /// A good result sets the device Online and refills its counter E from NBA.sn. On a
        /// failure, when get_O() is true the device's BA flag is set. Otherwise E is used up one
        /// failure at a time, and each of those failures returns the property to state I. Example:
        /// with E at 2, two failures leave E at 0 and the third sets the device Offline.
        /// </summary>
        private void do___root_state_rt_ExpectedDaliProtocolAddressX___value_update_2()
        {
            if (CurrentDevice == null)
            {
                return;
            }
            switch (CurrentProperty.get_O())
            {
                case HZ.NW.K:
                    {
                        CurrentDevice.set_N(Torverex.Dali.Engine.DaliDeviceState.Online);
                        CurrentDevice.E = NBA.sn;
                        return;
                    }
                case HZ.NW.F:
                    {
                        if (CurrentProperty.get_O())
                        {
                            if (!CurrentDevice.get_BA())
                            {
                                CurrentDevice.set_BA(true);
                            }
                        }
                        else if (CurrentDevice.E > 0)
                        {
                            CurrentDevice.E--;
                            CurrentProperty.set_O(HZ.NW.I);
                        }
                        else
                        {
                            CurrentDevice.set_N(Torverex.Dali.Engine.DaliDeviceState.Offline);
                        }
                        if (CurrentProperty.get_O())
                        {
                            CurrentDevice.set_BA(true);
                        }
                        return;
                    }
            }
        }

        public enum CBA
        {
            H = 0,
            E = 1,
            I = 2,
        }
        /// <summary>
        /// Fifteen members valued 0 to 14, the same range as the message codes used in T.
        /// </summary>
        internal enum IBA
        {
            H = 0,
            E = 1,
            I = 2,
            K = 3,
            F = 4,
            U = 5,
            T = 6,
            Q = 7,
            M = 8,
            D = 9,
            W = 10,
            L = 11,
            P = 12,
            J = 13,
            O = 14,
        }
    }
}

/*
 * Emulates an input device on a DALI line by answering bus commands from its own state.
 * ExecuteInterpretation routes each decoded command by command set to a handler. Each handler
 * either updates the device's mode flags, DTR registers or search-address bytes, or places a
 * one-byte reply in devices.SendResponseFrame once a collision check on any earlier reply has
 * passed. Commands and events addressed to an instance go to the Instances collection, which also
 * receives the property-change, read-from-device, wait-for-update and parent-change notifications
 * passed on here. PeriodicUpdate drives the timed behaviour: it ends quiescent mode after a
 * deadline and repeats identify traffic while identifying.
 */
using Torverex.Base.ExtensionMethods;
using Torverex.Base.Utils;
using Torverex.Dali.Engine.Commands;
using Torverex.Dali.Engine.Commands.StdInput;
using Torverex.Dali.Engine.Instances;
using Torverex.Devices.Contracts.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.Dali.Engine
{
    /// <summary>
    /// Adds input-device state to the inherited device model: application-controller flags, event
    /// priority, operating mode, quiescent mode, power-cycle notification and a write-enable latch.
    /// The DTR registers, search-address bytes, memory banks and property objects it uses are
    /// declared outside this class and are reached through the base type.
    /// </summary>
    internal class DaliRealStdInput : DaliRealDevice, IDaliRealStdInput
    {
        #region Private Fields

        /// <summary>
        /// Built once in the constructor and never replaced. Commands whose sub-address targets an
        /// instance are forwarded here, and so are event evaluation, visualization updates and
        /// property notifications.
        /// </summary>
        public readonly InpRealInstances Instances;
        /// <summary>
        /// Starts true, and the only assignment in this class also sets it to true. While it is
        /// true, DisableApplicationController returns without changing _applicationActive. It also
        /// sets bit 2 of the device-capabilities reply.
        /// </summary>
        private bool _applicationControllerAlwaysActive;
        /// <summary>
        /// Readonly and fixed to false in the constructor, so QueryApplicationControllerError
        /// always answers 0.
        /// </summary>
        private readonly bool _applicationControllerError;
        /// <summary>
        /// Readonly and set to true in the constructor. It gates DisableApplicationController and
        /// sets bit 0 of the device-capabilities reply.
        /// </summary>
        private readonly bool _applicationControllerPresent;
        /// <summary>
        /// A microsecond timestamp where 0 means no deadline is set. BusCmdReset sets it back to 0.
        /// </summary>
        private long _disableSignalingUntilInMicros;
        /// <summary>
        /// Starts at 4. BusCmdSetEventPriorityByDtr0 caps it at 5, so it stays in the range 0 to 5.
        /// </summary>
        private byte _eventPriority;
        /// <summary>
        /// Readonly and false from construction, so QueryInputDeviceError always answers 0.
        /// </summary>
        private readonly bool _inputDeviceError;
        /// <summary>
        /// Readonly and true from construction, so QueryResetState always answers 1.
        /// </summary>
        private readonly bool _resetState;
        /// <summary>
        /// Holds the raw byte written from DTR0. Any value of 0x80 or above makes
        /// QueryManufacturerSpecificMode answer 1.
        /// </summary>
        private byte _operatingMode;
        /// <summary>
        /// A microsecond timestamp for the next identify send. Because 0 is already in the past, a
        /// device that starts identifying sends on the very next PeriodicUpdate.
        /// </summary>
        private long _nextSendIdentifyDevice;
        /// <summary>
        /// Deadline for ending quiescent mode automatically. The value 0 means no deadline, so
        /// quiescent mode stays on until StopQuiescentMode.
        /// </summary>
        private long _quiescentModeOffAfterInMicros;
        private bool _quiescentMode;
        private bool _powerCycleNotification;
        /// <summary>
        /// Latch set by EnableWriteMemory. The DisableWriteEnableState overloads clear it on almost
        /// any later command, so it only survives the few command types they exempt.
        /// </summary>
        private bool _writeEnableState;
        private bool _applicationActive;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// instanceTypes lists one type byte per instance, and its position in the list becomes the
        /// instance number. The base class receives the DaliInput protocol type together with the
        /// addressing and state values.
        /// </summary>
        public DaliRealStdInput(byte shortAddress, uint randomAddress, Guid lineId, DaliDeviceState state, bool isCollisionDetected, bool isSimulatorDevice, DaliDeviceType deviceType, byte[] instanceTypes) :
            base(DaliProtocolType.DaliInput, shortAddress, randomAddress, lineId, state, isCollisionDetected, isSimulatorDevice, deviceType)
        {
            _nextSendIdentifyDevice = 0;
            _writeEnableState = false;
            // Application controller starts present, enabled and always active. With these values
            // the device-capabilities reply starts with bits 0 and 2 set.
            _applicationControllerAlwaysActive = true;
            _applicationControllerPresent = true;
            _applicationActive = true;
            // Default event priority for the device as a whole. The Instances collection keeps any
            // priorities that are set per instance.
            _eventPriority = 4;
            _operatingMode = 0;
            _powerCycleNotification = false;
            _applicationControllerError = false;
            _inputDeviceError = false;
            _resetState = true;
            _disableSignalingUntilInMicros = 0;

            // Device-type settings are reloaded when the device is online or has no random address
            // yet. For example, an offline device with random address 0x123456 keeps its settings,
            // while the same device with random address 0 reloads them.
            ReloadDeviceTypeSettings = state == DaliDeviceState.Online || randomAddress == 0;

            // Switches the inherited random-address and version-number properties to the
            // input-device read sequences. The random address is also given the lowest update
            // priority.
            PropObjRandomAddress.GetterDaliCommandSequenceType = DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetRandomAddress;
            PropObjRandomAddress.Priority = DaliBaseProperty.UpdatePriority.Lowest;
            PropObjVersionNo.GetterDaliCommandSequenceType = DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetVersionNo;

            // Status is read with the input-specific device-status sequence, has no write sequence
            // and accepts 0 to 255. It starts waiting for confirmation. DoReadInOfflineMode lets
            // the status be fetched even while the device is offline.
            PropObjStatus = new DaliByteProperty(Properties, DaliDevicePropertyIds.PropIdStatus, DaliBaseProperty.ValueState.WaitForConfirmation, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.InpGetDeviceStatus, 0, 0, byte.MaxValue, DaliBaseProperty.UpdatePriority.Lowest)
            {
                DoReadInOfflineMode = true
            };

            // Maps the identity properties onto consecutive memory-bank cells. GTIN uses cells 3
            // to 8, firmware major uses cell 9, firmware minor uses cell 10 and the ID uses cells
            // 11 to 18.
            PropObjGtin.CellIndex = 3;
            PropObjGtin.CellCount = 6;
            PropObjFirmwareMajor.CellIndex = 9;
            PropObjFirmwareMajor.CellCount = 1;
            PropObjFirmwareMinor.CellIndex = 10;
            PropObjFirmwareMinor.CellCount = 1;
            PropObjId.CellIndex = 11;
            PropObjId.CellCount = 8;
            // Holds a uint between 0 and uint.MaxValue. It has no bus command sequence in either
            // direction.
            PropObjClearInstanceId =
                new DaliUIntProperty(Properties, DaliDevicePropertyIds.PropIdInpClearInstanceIds, DaliBaseProperty.ValueState.Initial, DaliCommandSequenceFactory.DaliCommandSequenceType.None, DaliCommandSequenceFactory.DaliCommandSequenceType.None, 0, 0, uint.MaxValue);

            // Must be created before UpdateDeviceInstancesList runs on the next line, because that
            // method calls Instances.CreateAndAdd.
            Instances = new InpRealInstances(this);

            // For example, instance types {3, 1} create instance 0 of type 3 and instance 1 of
            // type 1.
            UpdateDeviceInstancesList(new List<byte>(instanceTypes));

            // Don't initialize the instances at Construction time, because the Memory in the Database of the Device is wrong.
            UpdateJobQueue.Enqueue(new DaliDeviceUpdateJob(DaliDeviceUpdateJob.JobType.ReadMemoryBanks, "", null, DaliBaseProperty.UpdatePriority.None));
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Protected setter, so only this class and derived types can replace the property object;
        /// the constructor assigns it once.
        /// </summary>
        public DaliUIntProperty PropObjClearInstanceId { get; protected set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Picks a handler from the interpretation's command set and returns that handler's result.
        /// A command set that is not listed leaves the result at true. The resetDeviceType argument
        /// is not touched here.
        /// </summary>
        public override bool ExecuteInterpretation(DaliCommandInterpretation interpretation, DaliRealDevices devices, ref bool resetDeviceType)
        {
            var executeToMemory = true;
            switch (interpretation.CommandSetType)
            {
                case DaliCommandInterpretation.DaliCommandSetType.InpGenericCommand:
                    executeToMemory = ExecuteInterpretationGenericCommand(interpretation, devices);

                    break;

                case DaliCommandInterpretation.DaliCommandSetType.InpSpecialCommand:
                    executeToMemory = ExecuteInterpretationSpecialCommand(interpretation, devices);

                    break;

                case DaliCommandInterpretation.DaliCommandSetType.InpGenericEvent:
                    executeToMemory = ExecuteInterpretationGenericEvent(interpretation, devices);

                    break;

                case DaliCommandInterpretation.DaliCommandSetType.InpPowerCycleEvent:
                    executeToMemory = ExecuteInterpretationPowerCycleEvent(interpretation, devices);

                    break;
            }
            return executeToMemory;
        }

        /// <summary>
        /// Called repeatedly by the device collection. Each call first handles the quiescent-mode
        /// deadline, then refreshes instance visualization, then handles identify timing.
        /// </summary>
        public override void PeriodicUpdate(DaliRealDevices devices)
        {
            // Quiescent mode ends only when a nonzero deadline has passed. StartQuiescentMode
            // stores 0, so a deadline of 0 keeps the mode on.
            if (_quiescentMode && _quiescentModeOffAfterInMicros != 0 && _quiescentModeOffAfterInMicros < HighResolutionCounter.Microseconds)
            {
                _quiescentMode = false;
            }

            // Visualization is refreshed before identify, so the instances show their current
            // state even on a tick that also sends identify traffic.
            UpdateVisualization();
            UpdateIdentify(devices);
        }

        /// <summary>
        /// Only the change to not identifying is handled here; while identifying is on,
        /// UpdateIdentify sends the repeats. The stop command goes only to a real line. On a
        /// simulator line, or when no parent or line engine is present, nothing is sent.
        /// </summary>
        public override void OnIsIdentifyChange(bool isIdentify)
        {
            if (!isIdentify)
            {
                // Stop the identify traffic.
                if (Parent?.LineEngine != null && !Parent.LineEngine.IsSimulator)
                {
                    // Builds a one-command sequence with a fresh transaction id and queues it as a
                    // direct command, outside the normal update job queue.
                    var cmd = new DaliCommandSequence(null, Parent.LineEngine.NextSequenceTransactionId);
                    cmd.Add(new InpTerminate());
                    Parent.LineEngine.CommandProcessor.AddDirectCommandSequence(cmd);
                }
            }
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// The DTR readers return the register bytes unchanged. Query handlers use them for
        /// QueryContentDtr0, QueryContentDtr1 and QueryContentDtr2.
        /// </summary>
        protected byte BusCmdQueryContentDtr0()
        {
            return VarDtr0;
        }

        protected byte BusCmdQueryContentDtr1()
        {
            return VarDtr1;
        }

        protected byte BusCmdQueryContentDtr2()
        {
            return VarDtr2;
        }

        /// <summary>
        /// The status property's value is cast to a single reply byte.
        /// </summary>
        protected byte BusCmdQueryStatus()
        {
            return (byte)PropObjStatus.Value;
        }

        /// <summary>
        /// The H, M and L readers each supply one byte of the 24-bit random address for the
        /// matching query command.
        /// </summary>
        protected byte BusCmdQueryRandomAddressH()
        {
            return VarRandomAddressH;
        }

        protected byte BusCmdQueryRandomAddressM()
        {
            return VarRandomAddressM;
        }

        protected byte BusCmdQueryRandomAddressL()
        {
            return VarRandomAddressL;
        }

        /// <summary>
        /// A new address is accepted from a simulator device only for values up to 0x40, while 255
        /// is accepted from any device. For example, DTR0 = 5 changes a simulator device but leaves
        /// a real one unchanged, and DTR0 = 255 changes both.
        /// </summary>
        protected void BusCmdSetShortAddress(byte shortAddress)
        {
            if ((IsSimulatorDevice && shortAddress <= 0x40) || shortAddress == 255)
            {
                PropObjShortAddress.Value = shortAddress;
            }
        }

        /// <summary>
        /// Runs the base reset first, then clears the write-enable latch, then resets every
        /// instance. Both the Reset bus command (through BusCmdReset) and any caller of OnReset end
        /// up here.
        /// </summary>
        protected override void OnReset()
        {
            base.OnReset();

            _writeEnableState = false;
            Instances.Reset();
        }

        /// <summary>
        /// Answers only while initialisation is not disabled and the stored random address equals
        /// the search address. On every failing path the out value is 0xff, and the caller sends no
        /// reply.
        /// </summary>
        protected override bool BusCmdQueryShortAddress(uint searchAddress, out byte shortAddress)
        {
            shortAddress = 0xff;

            if (VarVarInitialiseState == InitialisationState.Disabled)
                return false;

            if (PropObjRandomAddress.Value != searchAddress)
                return false;

            shortAddress = PropObjShortAddress.Value;

            if (shortAddress != 0xff && (shortAddress & 0x3f) > 0x3f)
                return false;

            return true;
        }

        /// <summary>
        /// The list position becomes the instance number. Entries are added in order through
        /// Instances.CreateAndAdd, and a null list adds nothing.
        /// </summary>
        internal void UpdateDeviceInstancesList(List<byte> instanceTypes)
        {
            if (instanceTypes != null)
            {
                for (byte i = 0; i < instanceTypes.Count; i++)
                {
                    byte instanceType = instanceTypes[i];

                    Instances.CreateAndAdd(i, instanceType);
                }
            }
        }

        /// <summary>
        /// The dictionary key is the instance number and the value is the instance type, so
        /// instance numbers can have gaps. For example, {0: 3, 4: 1} creates instances 0 and 4
        /// only. A null dictionary adds nothing.
        /// </summary>
        internal void UpdateDeviceInstancesList(Dictionary<byte, byte> instanceTypes)
        {
            if (instanceTypes != null)
            {
                foreach (KeyValuePair<byte, byte> instanceItem in instanceTypes)
                {
                    Instances.CreateAndAdd(instanceItem.Key, instanceItem.Value);
                }
            }
        }

        internal override void ResetEnabledDeviceType()
        {
            return;
        }

        internal override void UpdateDeviceValuesAreInitialized()
        {
            switch ((ValuesInitializationState)PropObjValuesInitialized.Value)
            {
                case ValuesInitializationState.Pending:

                case ValuesInitializationState.Initializing:

                case ValuesInitializationState.InitializationFailed:
                    break;

                case ValuesInitializationState.BasicInitializationIsDone:
                    break;

                case ValuesInitializationState.CompleteInitializationIsDone:

                    break;
            }
        }

        internal override void MarkPropertiesForReload()
        {
            base.MarkPropertiesForReload();
        }

        /// <summary>
        /// Marks the status property for a fresh read and schedules the next status check from the
        /// given interval. The random address is marked too only while auto-addressing, because
        /// that is when it can change.
        /// </summary>
        internal override void PrepareReadStateProperty(long refreshIntervalInSeconds, bool isAutoAddressing)
        {
            PropObjStatus.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            if (isAutoAddressing)
            {
                PropObjRandomAddress.State = DaliBaseProperty.ValueState.WaitForConfirmation;
            }
            RefreshNextStatusCheckTime(refreshIntervalInSeconds);
        }

        #endregion Protected Methods

        #region Private Methods

        private bool BusCmdQueryNextFeatureType(out byte response)
        {
            response = 0x00;
            return false;
        }

        /// <summary>
        /// Fixed reply byte for QueryFeatureType when it is addressed to the device rather than to
        /// an instance.
        /// </summary>
        private byte BusCmdQueryFeatureType()
        {
            return 0xfe;
        }

        private byte BusCmdQueryEventPriority()
        {
            return (byte)_eventPriority;
        }

        /// <summary>
        /// Values above 5 are capped. For example, DTR0 = 9 stores 5, DTR0 = 3 stores 3 and DTR0 =
        /// 0 stores 0.
        /// </summary>
        private void BusCmdSetEventPriorityByDtr0(byte value)
        {
            _eventPriority = value > 5 ? (byte)5 : value;
        }

        private byte BusCmdQueryApplicationControllerAlwaysActive()
        {
            return _applicationControllerAlwaysActive ? (byte)1 : (byte)0;
        }

        private byte BusCmdQueryResetState()
        {
            return _resetState ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// DTR0 names an instance type, and the extended version comes from the first instance of
        /// that type. If no instance has that type, the reply is 0.
        /// </summary>
        private byte BusCmdQueryExtendedVersionNumberByDtr0(byte dtr0)
        {
            InpRealInstance instance = Instances.GetFirstInstanceByType(dtr0);
            if (instance != null)
            {
                return instance.ExtendedVersionNumber;
            }
            return 0;
        }

        /// <summary>
        /// Builds a bit mask: bit 0 for a present application controller, bit 1 when at least one
        /// instance exists, and bit 2 for always active. With the constructor defaults and two
        /// instances the reply is 0x07; with no instances it is 0x05.
        /// </summary>
        private byte BusCmdQueryDeviceCapabilities()
        {
            byte value = 0x00;

            if (_applicationControllerPresent)
            {
                value |= 0x01;
            }

            if (Instances.Count > 0)
                value |= 0x02; // instancePresent

            if (_applicationControllerAlwaysActive)
                value |= 0x04;

            return value;
        }

        private byte BusCmdQueryPowerCycleNotification()
        {
            return _powerCycleNotification ? (byte)1 : (byte)0;
        }

        private byte BusCmdQueryQuiescentMode()
        {
            return _quiescentMode ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// Only the top half of the byte range counts as manufacturer-specific. For example, 0x80
        /// gives 1 and 0x7F gives 0.
        /// </summary>
        private byte BusCmdQueryManufacturerSpecificMode()
        {
            return _operatingMode < 0x80 ? (byte)0 : (byte)1;
        }

        private byte BusCmdQueryOperatingMode()
        {
            return (byte)_operatingMode;
        }

        private byte BusCmdQueryApplicationControllerEnabled()
        {
            return _applicationActive ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// DTR1 selects the bank and DTR0 selects the cell. The method returns false, and the
        /// caller sends no reply, when the bank index is too large, the cell index is too large for
        /// that bank, or the cell has no stored value.
        /// </summary>
        private bool BusCmdQueryMemoryLocationByDtr1Dtr0(byte bankIndex, byte valueIndex, out byte value)
        {
            value = 0;

            if (bankIndex >= MemoryBanks.Count)
                return false;

            if (valueIndex >= MemoryBanks[bankIndex].Count)
                return false;

            byte? b = MemoryBanks.GetMemoryBankCellValue(bankIndex, valueIndex);
            if (!b.HasValue)
                return false;
            value = b.Value;
            return true;
        }

        /// <summary>
        /// The instance count is cast to a byte for the one-byte reply.
        /// </summary>
        private byte BusCmdQueryNumberOfInstances()
        {
            return (byte)Instances.Count;
        }

        private byte BusCmdQueryInputDeviceError()
        {
            return _inputDeviceError ? (byte)1 : (byte)0;
        }

        private byte BusCmdQueryApplicationControllerError()
        {
            return _applicationControllerError ? (byte)1 : (byte)0;
        }

        private void BusCmdDisablePowerCycleNotification()
        {
            _powerCycleNotification = false;
        }

        private void BusCmdEnablePowerCycleNotification()
        {
            _powerCycleNotification = true;
        }

        /// <summary>
        /// Clears quiescent mode at once and stores the current time as the deadline. Because the
        /// flag is already false, PeriodicUpdate has nothing left to end.
        /// </summary>
        private void BusCmdStopQuiescentMode()
        {
            _quiescentMode = false;
            _quiescentModeOffAfterInMicros = HighResolutionCounter.Microseconds;
        }

        /// <summary>
        /// A deadline of 0 tells PeriodicUpdate not to end the mode automatically.
        /// </summary>
        private void BusCmdStartQuiescentMode()
        {
            _quiescentMode = true;
            _quiescentModeOffAfterInMicros = 0;
        }

        private void BusCmdSetOperatingModeByDtr0(byte value)
        {
            _operatingMode = value;
        }

        /// <summary>
        /// Does nothing while the controller is always active. Otherwise it disables the controller
        /// only if one is present.
        /// </summary>
        private void BusCmdDisableApplicationController()
        {
            if (_applicationControllerAlwaysActive)
                return;

            if (_applicationControllerPresent)
            {
                _applicationActive = false;
            }
        }

        /// <summary>
        /// Enabling also sets the always-active flag. After that, later
        /// DisableApplicationController commands return early.
        /// </summary>
        private void BusCmdEnableApplicationController()
        {
            _applicationControllerAlwaysActive = true;
            _applicationActive = true;
        }

        /// <summary>
        /// For special commands, the latch survives only the two write-memory-location commands.
        /// For example, EnableWriteMemory followed by a Dtr0 special command clears the latch
        /// before the Dtr0 case runs.
        /// </summary>
        private void DisableWriteEnableState(DaliCommand.DaliInpSpecialCommandType type)
        {
            if (_writeEnableState &&
                type != DaliCommand.DaliInpSpecialCommandType.WriteMemoryLocationByDtr1Dtr0 &&
                type != DaliCommand.DaliInpSpecialCommandType.WriteMemoryLocationNoReplyByDtr1Dtr0)
            {
                _writeEnableState = false;
            }
        }

        /// <summary>
        /// For generic commands, the latch survives only EnableWriteMemory itself and
        /// QueryContentDtr0. For example, EnableWriteMemory followed by QueryContentDtr1 clears it.
        /// </summary>
        private void DisableWriteEnableState(DaliCommand.DaliInpGenericCommandType type)
        {
            if (_writeEnableState &&
                type != DaliCommand.DaliInpGenericCommandType.EnableWriteMemory &&
                type != DaliCommand.DaliInpGenericCommandType.QueryContentDtr0)
            {
                _writeEnableState = false;
            }
        }

        private void BusCmdEnableWriteMemory()
        {
            _writeEnableState = true;
        }

        private void BusCmdResetMemoryBankByDtr0()
        {
            if (PropObjDtr0.Value >= MemoryBanks.Count)
                return;

            MemoryBanks[PropObjDtr0.Value].Reset();
        }

        // Dali Std Input Commands------------------------------------------------------------------
        private bool ExecuteInterpretationGenericCommand(DaliCommandInterpretation interpretation, DaliRealDevices devices)
        {
            // Stays true unless a collision check or an instance handler changes it through the
            // ref argument. The caller receives it as the result of ExecuteInterpretation.
            var executeToMemory = true;
            // The command is narrowed to its low byte before the enum conversion, so any higher
            // bits of interpretation.Command are dropped for generic commands.
            var command = (DaliCommand.DaliInpGenericCommandType)(byte)interpretation.Command;
            // Runs before the switch, so the latch reflects the command now being executed. For
            // EnableWriteMemory the latch is kept and then set again.
            DisableWriteEnableState(command);

            switch (command)
            {
                //Mandatory
                case DaliCommand.DaliInpGenericCommandType.Reset:
                    // Clears the signalling and identify timestamps, then performs the full
                    // OnReset chain.
                    BusCmdReset();

                    break;
                //Mandatory
                case DaliCommand.DaliInpGenericCommandType.SetShortAddressByDtr0:
                    // The new short address is taken from DTR0, so DTR0 has to be loaded by an
                    // earlier special command.
                    BusCmdSetShortAddress(PropObjDtr0.Value);
                    break;
                //Mandatory
                case DaliCommand.DaliInpGenericCommandType.EnableWriteMemory:
                    BusCmdEnableWriteMemory();
                    break;

                //Application Controller
                case DaliCommand.DaliInpGenericCommandType.EnableApplicationController:
                    BusCmdEnableApplicationController();
                    break;

                case DaliCommand.DaliInpGenericCommandType.DisableApplicationController:
                    BusCmdDisableApplicationController();
                    break;

                case DaliCommand.DaliInpGenericCommandType.SetOperatingModeByDtr0:
                    BusCmdSetOperatingModeByDtr0(PropObjDtr0.Value);
                    break;

                //Quiescent Mode
                case DaliCommand.DaliInpGenericCommandType.StartQuiescentMode:
                    BusCmdStartQuiescentMode();
                    break;

                case DaliCommand.DaliInpGenericCommandType.StopQuiescentMode:
                    BusCmdStopQuiescentMode();
                    break;

                //Power Cycle Notif.
                case DaliCommand.DaliInpGenericCommandType.EnablePowerCycleNotification:
                    BusCmdEnablePowerCycleNotification();
                    break;

                case DaliCommand.DaliInpGenericCommandType.DisablePowerCycleNotification:
                    BusCmdDisablePowerCycleNotification();
                    break;

                // Each query case follows the same pattern: if CheckResponseFrameForCollision
                // reports an earlier reply, this device adds no frame; otherwise its one-byte
                // answer becomes devices.SendResponseFrame. The frame arguments after the value
                // are the same in every reply.
                case DaliCommand.DaliInpGenericCommandType.QueryDeviceStatus:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryStatus(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryApplicationControllerError:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryApplicationControllerError(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryInputDeviceError:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryInputDeviceError(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                // Replies 255 while the device has a short address of 0x40 or above, and 0
                // otherwise.
                case DaliCommand.DaliInpGenericCommandType.QueryMissingShortAddress:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryMissingShortAddress(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                // The reply comes from the version-number property, which is read with the
                // input-specific sequence set up in the constructor.
                case DaliCommand.DaliInpGenericCommandType.QueryVersionNumber:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryVersionNo(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryNumberOfInstances:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryNumberOfInstances(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                // Together with the DisableWriteEnableState exemption, this lets DTR0 be read back
                // without losing an enabled write state.
                case DaliCommand.DaliInpGenericCommandType.QueryContentDtr0:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryContentDtr0(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryContentDtr1:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryContentDtr1(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryContentDtr2:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryContentDtr2(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryRandomAddressH:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryRandomAddressH(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryRandomAddressM:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryRandomAddressM(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryRandomAddressL:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryRandomAddressL(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                // Either condition ends the case with no reply: a collision with an earlier reply,
                // or an unreadable bank or cell. The collision check runs first, so a collision
                // skips the memory read.
                case DaliCommand.DaliInpGenericCommandType.ReadMemoryLocationByDtr1Dtr0:
                    byte queryResult;

                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory) ||
                        !BusCmdQueryMemoryLocationByDtr1Dtr0(PropObjDtr1.Value, PropObjDtr0.Value, out queryResult))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        queryResult,
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryApplicationControllerEnabled:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryApplicationControllerEnabled(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryOperatingMode:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryOperatingMode(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryManufacturerSpecificMode:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryManufacturerSpecificMode(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryQuiescentMode:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryQuiescentMode(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryPowerCycleNotification:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryPowerCycleNotification(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryDeviceCapabilities:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryDeviceCapabilities(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                // DTR0 holds an instance type here, not an instance number. A type with no
                // instance replies 0.
                case DaliCommand.DaliInpGenericCommandType.QueryExtendedVersionNumberByDtr0:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryExtendedVersionNumberByDtr0(PropObjDtr0.Value),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryResetState:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryResetState(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryApplicationControllerAlwaysActive:
                    if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                        break;

                    devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                        BusCmdQueryApplicationControllerAlwaysActive(),
                        0,
                        0,
                        8,
                        DaliCommandFrame.GetTickCount());

                    break;

                // The sub-address type decides the target. Instance addressing goes to the
                // instance collection, device addressing sets the device priority from DTR0, and
                // any other sub-address type does nothing.
                case DaliCommand.DaliInpGenericCommandType.SetEventPriorityByDtr0:
                    switch (interpretation.SubAddressType)
                    {
                        case DaliSubAddressType.InpInstance:
                            Instances.ExecuteInterpretationGenericCommand(interpretation, devices, ref executeToMemory);
                            break;

                        case DaliSubAddressType.InpDevice:
                            BusCmdSetEventPriorityByDtr0(PropObjDtr0.Value);
                            break;
                    }

                    break;

                // Instance addressing lets the instance collection answer. Device addressing
                // replies with the capped device priority, 0 to 5.
                case DaliCommand.DaliInpGenericCommandType.QueryEventPriority:
                    switch (interpretation.SubAddressType)
                    {
                        case DaliSubAddressType.InpInstance:
                            Instances.ExecuteInterpretationGenericCommand(interpretation, devices, ref executeToMemory);
                            break;

                        case DaliSubAddressType.InpDevice:
                            if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                                break;

                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                                BusCmdQueryEventPriority(),
                                0,
                                0,
                                8,
                                DaliCommandFrame.GetTickCount());

                            break;
                    }

                    break;

                // Only device addressing gets the fixed feature-type byte; instance addressing is
                // answered by the instance collection.
                case DaliCommand.DaliInpGenericCommandType.QueryFeatureType:
                    switch (interpretation.SubAddressType)
                    {
                        case DaliSubAddressType.InpInstance:
                            Instances.ExecuteInterpretationGenericCommand(interpretation, devices, ref executeToMemory);
                            break;

                        case DaliSubAddressType.InpDevice:
                            if (CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                                break;

                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                                BusCmdQueryFeatureType(),
                                0,
                                0,
                                8,
                                DaliCommandFrame.GetTickCount());

                            break;
                    }

                    break;

                case DaliCommand.DaliInpGenericCommandType.QueryNextFeatureType:
                    switch (interpretation.SubAddressType)
                    {
                        case DaliSubAddressType.InpInstance:
                            Instances.ExecuteInterpretationGenericCommand(interpretation, devices, ref executeToMemory);
                            break;

                        case DaliSubAddressType.InpDevice:
                            byte queryResult2;
                            if (!BusCmdQueryNextFeatureType(out queryResult2) ||
                                CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                                break;

                            devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                                queryResult2,
                                0,
                                0,
                                8,
                                DaliCommandFrame.GetTickCount());

                            break;
                    }

                    break;

                //Instances
                case DaliCommand.DaliInpGenericCommandType.EnableInstance:
                case DaliCommand.DaliInpGenericCommandType.DisableInstance:
                case DaliCommand.DaliInpGenericCommandType.SetPrimaryInstanceGroupByDtr0:
                case DaliCommand.DaliInpGenericCommandType.SetInstanceGroup1ByDtr0:
                case DaliCommand.DaliInpGenericCommandType.SetInstanceGroup2ByDtr0:
                case DaliCommand.DaliInpGenericCommandType.SetEventSchemeByDtr0:
                case DaliCommand.DaliInpGenericCommandType.SetEventFilterByDtr0Dtr1Dtr2:
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceType:
                case DaliCommand.DaliInpGenericCommandType.QueryResolution:
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceError:
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceStatus:
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceEnabled:
                case DaliCommand.DaliInpGenericCommandType.QueryPrimaryInstanceGroup:
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceGroup1:
                case DaliCommand.DaliInpGenericCommandType.QueryInstanceGroup2:
                case DaliCommand.DaliInpGenericCommandType.QueryEventScheme:
                case DaliCommand.DaliInpGenericCommandType.QueryInputValue:
                case DaliCommand.DaliInpGenericCommandType.QueryInputValueLatch:
                case DaliCommand.DaliInpGenericCommandType.QueryEventFilter0_7:
                case DaliCommand.DaliInpGenericCommandType.QueryEventFilter8_15:
                case DaliCommand.DaliInpGenericCommandType.QueryEventFilter16_23:
                    Instances.ExecuteInterpretationGenericCommand(interpretation, devices, ref executeToMemory);
                    break;

                case DaliCommand.DaliInpGenericCommandType.IdentifyDevice:
                    break;

                case DaliCommand.DaliInpGenericCommandType.ResetPowerCycleSeen:
                    break;

                case DaliCommand.DaliInpGenericCommandType.ResetMemoryBankByDtr0:
                    break;

                case DaliCommand.DaliInpGenericCommandType.AddToDeviceGroups0_15ByDtr2Dtr1:
                case DaliCommand.DaliInpGenericCommandType.AddToDeviceGroups16_31ByDtr2Dtr1:
                case DaliCommand.DaliInpGenericCommandType.RemoveFromDeviceGroups0_15ByDtr2Dtr1:
                case DaliCommand.DaliInpGenericCommandType.RemoveFromDeviceGroups16_31ByDtr2Dtr1:
                case DaliCommand.DaliInpGenericCommandType.SavePersistentVariables:
                case DaliCommand.DaliInpGenericCommandType.QueryDeviceGroups0_7:
                case DaliCommand.DaliInpGenericCommandType.QueryDeviceGroups8_15:
                case DaliCommand.DaliInpGenericCommandType.QueryDeviceGroups16_23:
                case DaliCommand.DaliInpGenericCommandType.QueryDeviceGroups24_31:
                    break;

                // Commands without their own case go to the instances, except when the sub-address
                // type is Reserved; those are dropped.
                default:
                    if (interpretation.SubAddressType != DaliSubAddressType.Reserved)
                    {
                        Instances.ExecuteInterpretationGenericCommand(interpretation, devices, ref executeToMemory);
                    }
                    break;
            }
            return executeToMemory;
        }

        // Dali Std Input Commands------------------------------------------------------------------
        private bool ExecuteInterpretationSpecialCommand(DaliCommandInterpretation interpretation, DaliRealDevices devices)
        {
            // Unlike the generic handler, the command value is converted to the enum without first
            // being narrowed to a byte.
            bool executeToMemory = true;

            var command = (DaliCommand.DaliInpSpecialCommandType)interpretation.Command;
            // Special commands also clear the write-enable latch, unless they are one of the two
            // write-memory-location commands.
            DisableWriteEnableState(command);

            switch (command)
            {
                // Ends initialisation, so QueryShortAddress stops answering until Initialise is
                // received twice again.
                case DaliCommand.DaliInpSpecialCommandType.Terminate:
                    BusCmdInitialise(InitialisationState.Disabled);
                    break;

                case DaliCommand.DaliInpSpecialCommandType.Initialise:
                    // Initialise takes effect only when the interpretation marks it as sent twice;
                    // a single Initialise is ignored.
                    if (interpretation.IsSentTwice)
                    {
                        BusCmdInitialise(InitialisationState.Enabled);
                    }
                    break;

                case DaliCommand.DaliInpSpecialCommandType.Randomise:
                    // Randomise needs the double send as well. It is also skipped when the device
                    // collection is set to ignore randomise commands.
                    if (interpretation.IsSentTwice && !devices.IgnoreRandomizeDeviceCommand)
                    {
                        BusCmdRandomise();
                    }
                    break;

                case DaliCommand.DaliInpSpecialCommandType.Compare:
                    // The three search bytes are combined into one 24-bit value. For example, H =
                    // 0x12, M = 0x34 and L = 0x56 give 0x123456.
                    var addr = ((uint)VarSearchAddressH << 16) | ((uint)VarSearchAddressM << 8) | VarSearchAddressL;

                    // A matching device replies with 0xFF, provided no earlier reply collides with
                    // it.
                    if (BusCmdCompare(addr) && !CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            byte.MaxValue,
                            0,
                            0,
                            8,
                            DaliCommandFrame.GetTickCount());
                    }
                    break;

                case DaliCommand.DaliInpSpecialCommandType.Withdraw:
                    // Withdraws using the combined search address from the base class, which is
                    // built from the three bytes written by the SearchAddress cases.
                    BusCmdWithdraw(VarSearchAddress);
                    break;

                case DaliCommand.DaliInpSpecialCommandType.SearchAddressH:
                    VarSearchAddressH = interpretation.Data[0];
                    break;

                case DaliCommand.DaliInpSpecialCommandType.SearchAddressM:
                    VarSearchAddressM = interpretation.Data[0];
                    break;

                case DaliCommand.DaliInpSpecialCommandType.SearchAddressL:
                    VarSearchAddressL = interpretation.Data[0];
                    break;

                case DaliCommand.DaliInpSpecialCommandType.ProgramShortAddress:
                    // The data byte is converted by ExtractStdInputShortAddressFromQueryResult.
                    // Only a successful conversion programs the device found at the current search
                    // address; otherwise nothing changes.
                    var shortAddress = interpretation.Data[0];

                    var newShortAddress = (byte)0xff;
                    if (DaliCommand.ExtractStdInputShortAddressFromQueryResult(shortAddress, ref newShortAddress))
                    {
                        BusCmdProgramShortAddress(VarSearchAddress, newShortAddress);
                    }
                    break;

                case DaliCommand.DaliInpSpecialCommandType.VerifyShortAddress:
                    // The device replies only when the verify result is nonzero; a result of 0
                    // means no frame is sent.
                    var resultValue = BusCmdVerifyShortAddress(interpretation.Address);

                    if (resultValue != 0 &&
                        !CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            resultValue,
                            0,
                            0,
                            8,
                            DaliCommandFrame.GetTickCount());
                    }
                    break;

                case DaliCommand.DaliInpSpecialCommandType.QueryShortAddress:
                    byte queryResult;

                    // Succeeds only while initialisation is enabled and the random address equals
                    // the search address, as checked in BusCmdQueryShortAddress.
                    if (BusCmdQueryShortAddress(VarSearchAddress, out queryResult)
                        && !CheckResponseFrameForCollision(devices.SendResponseFrame, ref executeToMemory))
                    {
                        devices.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
                            queryResult,
                            0,
                            0,
                            8,
                            DaliCommandFrame.GetTickCount());
                    }
                    break;

                // The single-DTR commands store the first data byte unchanged.
                case DaliCommand.DaliInpSpecialCommandType.Dtr0:
                    VarDtr0 = interpretation.Data[0];
                    break;

                case DaliCommand.DaliInpSpecialCommandType.Dtr1:
                    VarDtr1 = interpretation.Data[0];
                    break;

                case DaliCommand.DaliInpSpecialCommandType.Dtr2:
                    VarDtr2 = interpretation.Data[0];
                    break;

                // The combined commands take two data bytes. For example, data {0x10, 0x20} gives
                // DTR0 = 0x10 and DTR1 = 0x20.
                case DaliCommand.DaliInpSpecialCommandType.Dtr0Dtr1:
                    VarDtr0 = interpretation.Data[0];
                    VarDtr1 = interpretation.Data[1];
                    break;

                case DaliCommand.DaliInpSpecialCommandType.Dtr1Dtr2:
                    VarDtr1 = interpretation.Data[0];
                    VarDtr2 = interpretation.Data[1];
                    break;

                case DaliCommand.DaliInpSpecialCommandType.WriteMemoryLocationByDtr1Dtr0:
                    break;

                case DaliCommand.DaliInpSpecialCommandType.WriteMemoryLocationNoReplyByDtr1Dtr0:
                    break;

                case DaliCommand.DaliInpSpecialCommandType.SendTestFrame:
                    break;

                case DaliCommand.DaliInpSpecialCommandType.DirectWriteMemory:
                    break;
            }
            return executeToMemory;
        }

        /// <summary>
        /// Only instance events that carry a real instance sub-address are evaluated; sub-address
        /// 255 is excluded. Every other event address type leaves the result at true.
        /// </summary>
        private bool ExecuteInterpretationGenericEvent(DaliCommandInterpretation interpretation, DaliRealDevices devices)
        {
            var executeToMemory = true;

            switch (interpretation.AddressType)
            {
                case DaliAddressType.EventInstance:
                    // For the Execution in SendCommandAtFreeBusTime we need the PriorityLevel and the InstanceEventOccurred
                    if (interpretation.SubAddressType == DaliSubAddressType.InpInstance && interpretation.SubAddress != 255)
                    {
                        executeToMemory = EvaluateSingleInstanceEventValue(interpretation, devices);
                    }
                    break;

                case DaliAddressType.EventDevice:
                    break;

                case DaliAddressType.EventGroup0_14:
                    break;

                case DaliAddressType.EventGroup16_31:
                    break;

                case DaliAddressType.EventInstanceGroup0_14:
                    break;

                case DaliAddressType.EventInstanceGroup16_31:
                    break;

                case DaliAddressType.EventInstanceBroadcast:
                    break;
            }

            return executeToMemory;
        }

        private bool ExecuteInterpretationPowerCycleEvent(DaliCommandInterpretation interpretation, DaliRealDevices devices)
        {
            return true;
        }

        /// <summary>
        /// Events from another short address, or with an instance number of 32 or above, return
        /// true unevaluated. Events for one of this device's own instances go to
        /// Instances.EvaluateInstanceEventInfo, and the method returns false.
        /// </summary>
        private bool EvaluateSingleInstanceEventValue(DaliCommandInterpretation interpretation, DaliRealDevices devices)
        {
            // Only for the Execution in SendCommandAtFreeBusTime we need the PriorityLevel and the InstanceEventOccurred.
            if (interpretation.Address != ShortAddress || interpretation.SubAddress >= 32)
            {
                return true;
            }

            Instances.EvaluateInstanceEventInfo(interpretation, devices);

            return false;
        }

        /// <summary>
        /// Does nothing without a line engine on the device collection. The send itself goes
        /// through the parent's line engine and only on real lines, but the next send time is
        /// always moved forward. On a simulator the schedule therefore still advances while no
        /// traffic is sent.
        /// </summary>
        private void UpdateIdentify(DaliRealDevices devices)
        {
            if (devices?.LineEngine == null)
                return;

            if (IsIdentifying && _nextSendIdentifyDevice < HighResolutionCounter.Microseconds)
            {
                if (Parent?.LineEngine != null && !Parent.LineEngine.IsSimulator)
                {
                    Parent.LineEngine.SendSingleStdInputIdentify(ShortAddress);
                }

                // The next send time is set from the current time plus 5 * 1000 passed to
                // AddMilliSecondsToMicros, which gives one identify per interval while
                // IsIdentifying stays true.
                _nextSendIdentifyDevice = DaliCommand.AddMilliSecondsToMicros(HighResolutionCounter.Microseconds, 5 * 1000);
            }
        }

        private void UpdateVisualization()
        {
            Instances.UpdateVisualization();
        }

        // -----------------------------------------------
        // Mandatory Commands
        // -----------------------------------------------

        private byte BusCmdQueryMissingShortAddress()
        {
            return ShortAddress >= 0x40 ? (byte)255 : (byte)0;
        }

        /// <summary>
        /// The timestamps are cleared before OnReset, so identify traffic can resume immediately
        /// and no signalling deadline remains.
        /// </summary>
        private void BusCmdReset()
        {
            _disableSignalingUntilInMicros = 0;
            _nextSendIdentifyDevice = 0;
            OnReset();
        }

        private byte BusCmdQuerySignalGenerationEnabled()
        {
            if (_disableSignalingUntilInMicros != 0)
            {
                return _disableSignalingUntilInMicros < HighResolutionCounter.Microseconds ? (byte)0 : (byte)255;
            }
            return 255;
        }

        /// <summary>
        /// Returns the cached property value; nothing is read from the bus here.
        /// </summary>
        private byte BusCmdQueryVersionNo()
        {
            return PropObjVersionNo.Value;
        }

        public override void OnHasConfigChanged(bool newHasConfig)
        {
        }

        /// <summary>
        /// Notifications for other devices are ignored. The base handler runs first. Status changes
        /// then also trigger state evaluation, and finally the instances receive the event.
        /// </summary>
        public override void OnPropertyChanged(DaliDevicePropertyEventArgs e)
        {
            if (!DoAddressMatch(e.ProtocolType, e.ShortAddress))
            {
                return;
            }

            base.OnPropertyChanged(e);

            if (e.PropertyId == DaliDevicePropertyIds.PropIdStatus)
            {
                OnEvaluateStateChanging(e.EventType);
            }

            Instances.OnPropertyChanged(e);
        }

        /// <summary>
        /// The base class receives every call, including a null property, but the instances are
        /// only notified about non-null properties.
        /// </summary>
        public override void OnPropertyIsReadFromDevice(DaliBaseProperty property)
        {
            base.OnPropertyIsReadFromDevice(property);

            if (property == null)
            {
                return;
            }

            Instances.OnPropertyIsReadFromDevice(property);
        }

        /// <summary>
        /// The base class is updated before the instances, so both hold the same wait-for-update
        /// state afterwards.
        /// </summary>
        public override void OnIsWaitForUpdateChanged(bool isWaitForUpdate)
        {
            base.OnIsWaitForUpdateChanged(isWaitForUpdate);

            Instances.OnIsWaitForUpdateChanged(isWaitForUpdate);
        }

        #endregion Private Methods

        #region Public Classes

        /// <summary>
        /// Values above 255 are capped at 0xff. For example, 200 gives 200 and 300 gives 255.
        /// </summary>
        public static byte LimitBy0To255(uint value)
        {
            if (value <= 255)
            {
                return (byte)value;
            }

            return 0xff;
        }

        /// <summary>
        /// Negative input gives 0. For example, -5 gives 0 and 7 gives 7.
        /// </summary>
        public static uint IntToUint(int value)
        {
            if (value >= 0)
            {
                return Convert.ToUInt32(value);
            }
            return 0;
        }

        /// <summary>
        /// Values above int.MaxValue are capped. For example, 3,000,000,000 gives 2,147,483,647.
        /// </summary>
        public static int UintToInt(uint value)
        {
            if (value <= int.MaxValue)
            {
                return Convert.ToInt32(value);
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Reports success as true when the collection returns a non-null instance for the given
        /// number and type.
        /// </summary>
        public bool CreateAndAddInstance(byte instanceNo, byte instanceType)
        {
            return Instances.CreateAndAdd(instanceNo, instanceType) != null;
        }

        /// <summary>
        /// Returns whatever the collection returned, so callers can inspect the new instance or get
        /// null.
        /// </summary>
        public InpRealInstance CreateAndAddInstanceResult(byte instanceNo, byte instanceType)
        {
            return Instances.CreateAndAdd(instanceNo, instanceType);
        }

        /// <summary>
        /// When the device is attached to a parent, every instance is announced as added or
        /// changed, and online devices also send property-changed events. When the parent becomes
        /// null, no events are fired.
        /// </summary>
        protected override void OnParentChanged()
        {
            if (Parent != null)
            {
                Instances.FireInstancesChangeEvents(DaliDevicesEventArgs.DevicesEventType.DaliDeviceAddedOrChanged);

                if (IsOnline)
                {
                    Instances.FireInstancesChangeEvents(DaliDevicesEventArgs.DevicesEventType.PropertyChanged);
                }
            }
        }

        #endregion Public Classes
    }
}

/*
 * Turns input-device signals from one DALI line into workflow outputs, after checking each signal
 * against address, instance-number and instance-type filters. The constructor and
 * OnTargetIdChanged call SetLineEngineByTargetId, which attaches HandleDaliLineDeviceInputSignal
 * to the line engine's DeviceInputSignal event. OnDestroy detaches it by passing an empty id.
 * Filters are set from input ports in RunInternal or from properties in OnPropertyChanged. Each
 * event that passes the filters updates the shared last-value fields. The generic block type then
 * writes value, range and resolution ports through SetGenericValueOutPorts, while the occupancy
 * and push-button subclasses decode the last event value in their OnDaliStdInputSignal overrides.
 */
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using SympholightCore.DaliSL;
using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using static SympholightCore.Workflow.Blocks.Dali.Model.DaliLineInputGenericBlock;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
    /// <summary>
    /// Base runtime block for DALI line inputs. Its Type decides whether it writes the generic
    /// value ports itself or hands each filtered event to an OnDaliStdInputSignal override.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Reviewed. Suppression is OK here.")]
    internal class DaliLineInputGenericRuntimeBlock : RuntimeBlock
    {
        /// <summary>
        /// Looks up the DALI line for a target id, and is used again each time the target changes.
        /// </summary>
        private readonly ExternalDaliManager _externalDaliManager;
        /// <summary>
        /// Event port fired when a new value is reported. It is protected so subclasses can fire
        /// it, and it is null when the block has no such port, which is why every caller uses ?.
        /// </summary>
        protected readonly RuntimeEventOutPort _newValueEventPort;

        /// <summary>
        /// When true, ValueOut is scaled to 0..100 of _lastValueMax instead of carrying the raw
        /// value.
        /// </summary>
        private bool _isValueInPercent;
        /// <summary>
        /// When true, the generic block fires the new-value event only if the event value or the
        /// value differs from the one stored before.
        /// </summary>
        private bool _doEventingOnlyChanges;

        /// <summary>
        /// Instance type that events must match, or the All filter value to accept every type.
        /// </summary>
        private byte _instanceType;
        private ulong _lastValue;
        /// <summary>
        /// Last stored event value. It is protected because the subclasses decode this field rather
        /// than their event arguments.
        /// </summary>
        protected ushort _lastEventValue;
        private ulong _lastValueMin;
        private ulong _lastValueMax;
        private byte _lastResolution;
        /// <summary>
        /// Stays false until the first filtered event is stored, and SetGenericValueOutPorts writes
        /// nothing while it is false.
        /// </summary>
        private bool _isLastValueSet;

        private ExternalDaliLine _externalDaliLine;
        private IDaliLineEngine _daliLine;
        /// <summary>
        /// Bit n set means short address n passes, so ulong.MaxValue accepts every address from 0
        /// to 63.
        /// </summary>
        private ulong _addressesBitFilter;
        /// <summary>
        /// Bit n set means instance number n passes, so uint.MaxValue accepts every number from 0
        /// to 31.
        /// </summary>
        private uint _instanceNumbersBitFilter;

        public DaliLineInputGenericRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType type, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, Guid targetId, ExternalDaliManager externalDaliManager)
            :           base(owner, notifyInitialized, type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId.ToString())
        {
            _externalDaliManager = externalDaliManager;
            // Both filters start open, so every device passes until addresses or instance numbers
            // are configured.
            _addressesBitFilter = ulong.MaxValue;
            _instanceNumbersBitFilter = uint.MaxValue;
            _instanceType = (byte)(DaliInputInstanceTypeFilter.All);
            // Subclasses pass their own Type, which fixes the type filter here. The generic type
            // keeps All and may change it later through its InstanceTypeIn input.
            if (Type == DaliLineInputOccupancyBlock.Type)
            {
                _instanceType = (byte)(DaliInputInstanceTypeFilter.OccupancySensor);
            }
            else if (Type == DaliLineInputPushButtonBlock.Type)
            {
                _instanceType = (byte)(DaliInputInstanceTypeFilter.PushButton);
            }

            ResetLastValues();

            _daliLine = null;
            // The port is fetched before the subscription below, so the handler finds the field
            // already set when the first event arrives.
            _newValueEventPort = GetPort(DaliLineInputGenericBlock.NewValueEventOut) as RuntimeEventOutPort;
            SetLineEngineByTargetId(targetId.ToString());
        }

        /// <summary>
        /// Hook for subclasses. It is called for each filtered event when Type isn't the generic
        /// type, and doNewValueEvent is passed as true there.
        /// </summary>
        public virtual void OnDaliStdInputSignal(DaliStdInputSignalEventArgs eventArgs, bool doNewValueEvent)
        {
        }

        protected override void OnDestroy()
        {
            // An empty id maps to Guid.Empty, which detaches the handler from the current line
            // engine before the block goes away.
            SetLineEngineByTargetId(string.Empty);
            base.OnDestroy();
        }

        /// <summary>
        /// Handles a run triggered by one of three inputs, each fed either by a connected port or
        /// by a property. For a port, GetValue may list blocks that must run first in
        /// waitingForBlocks; the filter is then left unchanged and those blocks go back to the
        /// caller. The three checks are separate ifs, but a run has one initiator, so at most one
        /// branch applies. The result stays true unless a port read fails.
        /// </summary>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            bool result = true;
            waitingForBlocks = null;

            if (initiatorDescriptor == DaliLineInputGenericBlock.AddressIn.PortDescriptor)
            {
                RuntimeDataPort<string> addressInDataPort = (RuntimeDataPort<string>)GetPort(DaliLineInputGenericBlock.AddressIn.PortDescriptor);
                string daliAddress;
                result = addressInDataPort.GetValue(addressInDataPort, out daliAddress, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (result)
                    {
                        UpdateAddressFilter(daliAddress);
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineInputGenericBlock.AddressIn.PropertyDescriptor)
            {
                RuntimeBlockProperty<string> addressProperty = (RuntimeBlockProperty<string>)GetProperty(DaliLineInputGenericBlock.AddressIn.PropertyDescriptor);
                if (addressProperty != null)
                {
                    string daliAddress = addressProperty.Value;
                    UpdateAddressFilter(daliAddress);
                }
            }

            if (initiatorDescriptor == DaliLineInputGenericBlock.InstanceNoIn.PortDescriptor)
            {
                RuntimeDataPort<string> instanceNoInDataPort = (RuntimeDataPort<string>)GetPort(DaliLineInputGenericBlock.InstanceNoIn.PortDescriptor);
                string instanceNo;
                result = instanceNoInDataPort.GetValue(instanceNoInDataPort, out instanceNo, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (result)
                    {
                        UpdateInstanceNoFilter(instanceNo);
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineInputGenericBlock.InstanceNoIn.PropertyDescriptor)
            {
                RuntimeBlockProperty<string> instanceNoProperty = (RuntimeBlockProperty<string>)GetProperty(DaliLineInputGenericBlock.InstanceNoIn.PropertyDescriptor);
                if (instanceNoProperty != null)
                {
                    string instanceNo = instanceNoProperty.Value;
                    UpdateInstanceNoFilter(instanceNo);
                }
            }

            // The instance type can only be set on the generic block; subclasses keep the type
            // chosen in the constructor.
            if (initiatorDescriptor == DaliLineInputGenericBlock.InstanceTypeIn.PortDescriptor && Type == DaliLineInputGenericBlock.Type)
            {
                RuntimeDataPort<long> instanceTypeInDataPort = (RuntimeDataPort<long>)GetPort(DaliLineInputGenericBlock.InstanceTypeIn.PortDescriptor);
                long instanceType;
                result = instanceTypeInDataPort.GetValue(instanceTypeInDataPort, out instanceType, out waitingForBlocks);
                if (waitingForBlocks == null)
                {
                    if (result)
                    {
                        // Only the low six bits are kept, so for example 0x45 is stored as 0x05.
                        _instanceType = (byte)((byte)instanceType & 0x3F);
                    }
                }
            }
            else if (initiatorDescriptor == DaliLineInputGenericBlock.InstanceTypeIn.PropertyDescriptor && Type == DaliLineInputGenericBlock.Type)
            {
                RuntimeBlockProperty<long> instanceTypeProperty = (RuntimeBlockProperty<long>)GetProperty(DaliLineInputGenericBlock.InstanceTypeIn.PropertyDescriptor);
                if (instanceTypeProperty != null)
                {
                    long instanceType = instanceTypeProperty.Value;
                    _instanceType = (byte)((byte)instanceType & 0x3F);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies property edits at once, so the filters and the percent and eventing switches are
        /// current before the next event arrives.
        /// </summary>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            if (property.Descriptor.Identifier == DaliLineInputGenericBlock.InstanceNoIn.PropertyDescriptor.Identifier)
            {
                UpdateInstanceNoFilter(((RuntimeBlockProperty<string>)property).Value);
            }
            else if ((property.Descriptor.Identifier == DaliLineInputGenericBlock.InstanceTypeIn.PropertyDescriptor.Identifier) && (Type == DaliLineInputGenericBlock.Type))
            {
                // On this path the property is read as the DaliInputInstanceTypeFilter enum and
                // stored as its byte value.
                _instanceType = (byte)((RuntimeBlockProperty<DaliInputInstanceTypeFilter>)property).Value;
            }
            else if (property.Descriptor.Identifier == DaliLineInputGenericBlock.AddressIn.PropertyDescriptor.Identifier)
            {
                UpdateAddressFilter(((RuntimeBlockProperty<string>)property).Value);
            }
            else if (property.Descriptor.Identifier == DaliLineInputGenericBlock.IsValueOutInPercent.Identifier)
            {
                // The new scaling reaches ValueOut when the next event writes the value ports.
                _isValueInPercent = ((RuntimeBlockProperty<bool>)property).Value;
            }
            else if (property.Descriptor.Identifier == DaliLineInputGenericBlock.DoValueEventOnlyOnChanges.Identifier)
            {
                _doEventingOnlyChanges = ((RuntimeBlockProperty<bool>)property).Value;
            }
            else if (property.Descriptor.Identifier == DaliLineInputGenericBlock.IsValueOutInPercent.Identifier)
            {
                _isValueInPercent = ((RuntimeBlockProperty<bool>)property).Value;
                SetGenericValueOutPorts(true);
            }
        }

        protected override void OnTargetIdChanged(string newTargetId, string oldTargetId)
        {
            base.OnTargetIdChanged(newTargetId, oldTargetId);
            // Moves the event subscription to the line of the new target.
            SetLineEngineByTargetId(newTargetId);
        }

        protected virtual void HandleStdDeviceInputChanged(DaliStdInputSignalEventArgs e)
        {
        }

        /// <summary>
        /// Parses a comma-separated list such as "1, 2, 3" into a bit mask; int.Parse accepts the
        /// spaces around each number. For example, "0, 5" gives bits 0 and 5, which is 33. A null
        /// or empty string reopens the filter to all addresses. Numbers above 63 are left out of
        /// the mask. On a parse error the previous filter stays in place, and the error is logged
        /// and shown to the user.
        /// </summary>
        internal void UpdateAddressFilter(string addresses)
        {
            if (string.IsNullOrEmpty(addresses))
            {
                _addressesBitFilter = ulong.MaxValue;
                return;
            }

            try
            {
                List<int> filterAddresses = new List<int>(Array.ConvertAll(addresses.Split(new[] { ',' }), int.Parse));
                ulong addressFilter = 0;
                foreach (int filterAddress in filterAddresses)
                {
                    if (filterAddress <= 63)
                    {
                        addressFilter |= 1UL << filterAddress;
                    }
                }

                _addressesBitFilter = addressFilter;
            }
            catch (Exception ex)
            {
                _logbook.Error($"Failed to set address filter {DisplayName} ({Id}). Exception: {ex.Message}");
                _notifier.Error("Invalid format for addresses. Please insert the address numbers in the format \"1, 2, 3\" or empty \"\".");
            }
        }

        /// <summary>
        /// Uses the same scheme as UpdateAddressFilter for instance numbers, with a 32-bit mask
        /// that leaves out numbers above 31. For example, "1, 31" gives 0x80000002.
        /// </summary>
        internal void UpdateInstanceNoFilter(string instanceNumbers)
        {
            if (string.IsNullOrEmpty(instanceNumbers))
            {
                _instanceNumbersBitFilter = uint.MaxValue;
                return;
            }

            try
            {
                List<int> filterInstanceNumbers = new List<int>(Array.ConvertAll(instanceNumbers.Split(new[] { ',' }), int.Parse));
                uint instanceNumberFilter = 0;
                foreach (int filterInstanceNumber in filterInstanceNumbers)
                {
                    if (filterInstanceNumber <= 31)
                    {
                        instanceNumberFilter |= (uint)(1 << filterInstanceNumber);
                    }
                }

                _instanceNumbersBitFilter = instanceNumberFilter;
            }
            catch (Exception ex)
            {
                _logbook.Error($"Failed to set instance numbers filter {DisplayName} ({Id}). Exception: {ex.Message}");
                _notifier.Error("Invalid format for instance numbers. Please insert the instance numbers in the format \"1, 2, 3\" ort empty \"\".");
            }
        }

        /// <summary>
        /// Detaches from the current line engine first, so the handler is never attached twice,
        /// then looks up the line for the id. A non-empty id must be in Guid format, because new
        /// Guid throws otherwise.
        /// </summary>
        private void SetLineEngineByTargetId(string targetId)
        {
            if (_daliLine != null)
            {
                _daliLine.DeviceInputSignal -= HandleDaliLineDeviceInputSignal;
            }

            Guid id = string.IsNullOrEmpty(targetId) ? Guid.Empty : new Guid(targetId);
            _externalDaliLine = _externalDaliManager.GetDaliLine(id);

            // Check if the LineEngine is initialized already. If not, do not subscribe to any events.
            if (_externalDaliLine?.LineEngine != null)
            {
                _daliLine = _externalDaliLine.LineEngine;
                _daliLine.DeviceInputSignal += HandleDaliLineDeviceInputSignal;
            }
        }

        /// <summary>
        /// Runs for each device input signal on the subscribed line. Only standard input signals
        /// are handled, and only when the address, instance-number and instance-type filters all
        /// pass.
        /// </summary>
        private void HandleDaliLineDeviceInputSignal(object sender, DaliInputSignalEventArgs e)
        {
            if (e is DaliStdInputSignalEventArgs dosEvent)
            {
                bool continueExecution = CheckAddressFilter(dosEvent.ShortAddress) && CheckInstanceNoFilter(dosEvent.InstanceNo) && CheckInstanceTypeFilter(dosEvent.InstanceType);
                if (continueExecution)
                {
                    // A change means a new event value or a new value, or the first event ever; a
                    // change in min, max or resolution alone doesn't count. All five fields are
                    // stored together so the value ports stay consistent with each other.
                    bool isValueChanged = (_lastEventValue != e.EventValue || _lastValue != e.Value || !_isLastValueSet);
                    if (isValueChanged)
                    {
                        _lastValue = e.Value;
                        _lastValueMin = e.ValueMin;
                        _lastValueMax = e.ValueMax;
                        _lastEventValue = e.EventValue;
                        _lastResolution = e.Resolution;
                        _isLastValueSet = true;
                    }

                    // With only-changes off, every event fires. With it on, repeating the same
                    // event value and value fires nothing on the new-value port.
                    bool doValueEvent = (!_doEventingOnlyChanges | isValueChanged);

                    // The address, instance-number and event-value ports are written on every
                    // event that passes the filters, whether it changed or not.
                    SetOutPortValue<long, long>(DaliLineInputGenericBlock.AddressOut, dosEvent.ShortAddress);
                    SetOutPortValue<long, long>(DaliLineInputGenericBlock.InstanceNoOut, dosEvent.InstanceNo);
                    SetOutPortValue(DaliLineInputGenericBlock.EventValueOut, _lastEventValue);

                    // Subclasses always get doNewValueEvent as true, so the only-changes setting
                    // affects only the generic type.
                    if (Type == DaliLineInputGenericBlock.Type)
                    {
                        SetGenericValueOutPorts(doValueEvent);
                    }
                    else
                    {
                        OnDaliStdInputSignal(dosEvent, true);
                    }
                }
            }
        }

        /// <summary>
        /// Tests one bit of the mask; for address 5 it checks bit 0x20.
        /// </summary>
        private bool CheckAddressFilter(byte address)
        {
            ulong addressBit = 1UL << address;
            return (_addressesBitFilter & addressBit) != 0x0;
        }

        /// <summary>
        /// Applies the same bit test to the instance number against the 32-bit mask.
        /// </summary>
        private bool CheckInstanceNoFilter(byte instanceNo)
        {
            ulong addressBit = (uint)(1 << instanceNo);
            return (_instanceNumbersBitFilter & addressBit) != 0x0;
        }

        /// <summary>
        /// The All value accepts any type; otherwise the event's type must equal the filter
        /// exactly.
        /// </summary>
        private bool CheckInstanceTypeFilter(byte instanceType)
        {
            return (_instanceType == (byte)DaliInputInstanceTypeFilter.All || instanceType == _instanceType);
        }

        /// <summary>
        /// Clears the stored event, so nothing is reported until a new event arrives.
        /// </summary>
        private void ResetLastValues()
        {
            _isLastValueSet = false;
            _lastEventValue = 0;
            _lastValue = 0;
            _lastValueMin = 0;
            _lastValueMax = 0;
            _lastResolution = 0;
        }

        /// <summary>
        /// Writes the stored event to the generic output ports and optionally fires the new-value
        /// event. In percent mode, ValueOut is value/max*100; for example, a value of 128 with a
        /// max of 255 gives about 50.2. A max of 0 gives 0 so there is no division by zero, and in
        /// percent mode ValueMinOut and ValueMaxOut read 0 and 100. Otherwise the raw value, min
        /// and max are written.
        /// </summary>
        private void SetGenericValueOutPorts(bool doFireNewValuePortEvent)
        {
            if (!_isLastValueSet)
            {
                return;
            }

            SetOutPortValue(DaliLineInputGenericBlock.EventValueOut, _lastEventValue);
            SetOutPortValue(DaliLineInputGenericBlock.ResolutionOut, _lastResolution);

            if (_isValueInPercent)
            {
                if (_lastValueMax == 0)
                {
                    SetOutPortValue<double, double>(DaliLineInputGenericBlock.ValueOut, 0.0);
                }
                else
                {
                    SetOutPortValue<double, double>(DaliLineInputGenericBlock.ValueOut, _lastValue / (double)_lastValueMax * 100.0);
                }

                SetOutPortValue<double, double>(DaliLineInputGenericBlock.ValueMinOut, 0);
                SetOutPortValue<double, double>(DaliLineInputGenericBlock.ValueMaxOut, 100);
            }
            else
            {
                SetOutPortValue<double, double>(DaliLineInputGenericBlock.ValueOut, _lastValue);
                SetOutPortValue<double, double>(DaliLineInputGenericBlock.ValueMinOut, _lastValueMin);
                SetOutPortValue<double, double>(DaliLineInputGenericBlock.ValueMaxOut, _lastValueMax);
            }

            if (doFireNewValuePortEvent)
            {
                _newValueEventPort?.FireEvent();
            }
        }
    }
}

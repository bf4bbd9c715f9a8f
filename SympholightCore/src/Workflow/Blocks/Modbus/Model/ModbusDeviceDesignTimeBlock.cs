/*
 * Keeps a workflow block's data ports in step with a Modbus device, chosen by the block's target
 * id, and with a per-value setup list that says which values appear as inputs, outputs or both. On
 * first creation the setup list is built from the device's configuration, with its default value
 * group switched on, and stored as a block property; later constructions reuse the stored list.
 * UpdateModbusValuePorts compares the active identifiers with those from its previous run, removes
 * ports that vanished or changed data type, and creates ports for new ones. Each port is typed by
 * the value's Modbus type and by whether the scaled value is used. The block also listens to the
 * external device and warns when its configuration id moves away from the one the ports were built
 * from.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torverex.Modbus.Configs;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using SympholightCore.Modbus;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Modbus.Model
{
    /// <summary>
    /// Design-time side of the Modbus device block. The target id is parsed as the device Guid, and
    /// each port identifier is an input or output prefix followed by a value identifier.
    /// </summary>
    public sealed class ModbusDeviceDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        private readonly ExternalModbusManager _extModbusManager;

        /// <summary>
        /// False while the constructor runs, so any OnPropertyChanged call during construction
        /// returns early; it is set true as the constructor's last step.
        /// </summary>
        private readonly bool _isInitialized;
        private ExternalModbusDevice _extModbusDevice;
        /// <summary>
        /// Per value identifier: whether input and output are available and active, and whether the
        /// scaled value is used. Kept in step with the ModbusValueSetups property.
        /// </summary>
        private ModbusDeviceBlockValueSetupList _modbusDeviceBlockSetupList;

        /// <summary>
        /// Identifiers that had an active input at the last UpdateModbusValuePorts run. It is empty
        /// at construction, so the first run treats every active input as new; _allOutputs does the
        /// same for outputs.
        /// </summary>
        private HashSet<string> _allInputs = new HashSet<string>();
        private HashSet<string> _allOutputs = new HashSet<string>();

        /// <summary>
        /// Device configuration id the ports were last built from; the device property-change
        /// handler warns when the device's id differs from it.
        /// </summary>
        private Guid _lastModbusConfigId;
    
        public ModbusDeviceDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, double connectorNameMinWidth, ExternalModbusManager extModbusManager)
            : base(owner, ModbusDeviceBlock.Type, targetId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, connectorNameMinWidth)
        {
            _isInitialized = false;
            _extModbusManager = extModbusManager;
            _extModbusDevice = null;
            _lastModbusConfigId = Guid.Empty;
            
            Guid modbusDeviceId;
            // On a failed parse modbusDeviceId stays Guid.Empty, and that value is then passed to
            // UpdateExternalModbusDevice.
            Guid.TryParse(targetId, out modbusDeviceId);

            // HasDefinedPorts is false only before a setup list has been stored; once it is true,
            // the stored list is reused instead of being rebuilt from the device configuration.
            var hasDefinePorts = GetPropertyValue<bool, bool>(ModbusDeviceBlock.HasDefinedPorts);
            if (hasDefinePorts)
            {
                _modbusDeviceBlockSetupList = GetPropertyValue<ModbusDeviceBlockValueSetupList, ModbusDeviceBlockValueSetupList>(ModbusDeviceBlock.ModbusValueSetups);
            }
            else
            {
                // First-time path: derive the list from the device configuration, switch on the
                // default group, then persist the list so the next construction takes the branch
                // above.
                _modbusDeviceBlockSetupList = ModbusDeviceBlockValueSetupList.CreateInitialModbusValueSetupList(GetCurrentModbusDeviceConfig());
                SetDefaultVisiblePorts();
                SetPropertyValue<ModbusDeviceBlockValueSetupList, ModbusDeviceBlockValueSetupList>(ModbusDeviceBlock.ModbusValueSetups, _modbusDeviceBlockSetupList);
            }

            // Set in both branches, so the defaults are applied at most once per stored block.
            SetPropertyValue<bool, bool>(ModbusDeviceBlock.HasDefinedPorts, true);
            // Ports are built before the device subscription, and _isInitialized is set last so
            // only changes after this point trigger rebuilds.
            UpdateModbusValuePorts();
            UpdateExternalModbusDevice(modbusDeviceId);
            _isInitialized = true;
        }

        /// <summary>
        /// Looks up the device by TargetId, then its configuration by the device's DeviceConfigId.
        /// Returns null when the target id is not a Guid or no device has that id.
        /// </summary>
        public IDeviceConfig GetCurrentModbusDeviceConfig()
        {
            Guid modbusDeviceId;
            if (!Guid.TryParse(TargetId, out modbusDeviceId))
            {
                return null;
            }

            var modbusDevice = _extModbusManager.ModbusManager.ModbusDevices.GetDeviceById(modbusDeviceId);
            return modbusDevice == null ? null : _extModbusManager.ModbusManager.DeviceConfigs.GetDeviceConfigById(modbusDevice.DeviceConfigId);
        }

        public IModbusDevice GetCurrentModbusDevice()
        {
            Guid modbusDeviceId;
            if (!Guid.TryParse(TargetId, out modbusDeviceId))
            {
                return null;
            }

            return _extModbusManager.ModbusManager.ModbusDevices.GetDeviceById(modbusDeviceId);
        }

        /// <summary>
        /// Maps a Modbus value type to the .NET type of the matching port. Any scaled value becomes
        /// double, as does an unscaled type not listed below; for example, U32 unscaled gives long
        /// and U32 scaled gives double. UpdateModbusValuePorts compares each port's current type
        /// with this result to decide whether to recreate the port, so this must match
        /// CreateModbusValuePortDescriptor.
        /// </summary>
        public static Type GetValueTypeFromModbus(ModbusValueType valueType, bool useScaledFactor)
        {
            if (!useScaledFactor)
            {
                switch (valueType)
                {
                    case ModbusValueType.Bit:
                        return typeof(bool);
                    case ModbusValueType.U16:
                    case ModbusValueType.S16:
                    case ModbusValueType.U32:
                    case ModbusValueType.S32:
                        return typeof(long);
                    case ModbusValueType.DecFloat:
                        return typeof(double);
                }
            }

            return typeof(double);
        }

        protected override void OnDestroy()
        {
            // Detaches the PropertyChanged handler from the bound device before the base teardown;
            // Guid.Empty is passed as the new target.
            UpdateExternalModbusDevice(Guid.Empty);
            base.OnDestroy();
        }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            // Changes made from within the constructor are ignored here, because the constructor
            // builds the ports itself.
            if (!_isInitialized)
            {
                return;
            }

            // Edited setup list: reload the stored copy and adjust the ports to match it.
            if (property.Descriptor == ModbusDeviceBlock.ModbusValueSetups)
            {
                _modbusDeviceBlockSetupList = GetPropertyValue<ModbusDeviceBlockValueSetupList, ModbusDeviceBlockValueSetupList>(ModbusDeviceBlock.ModbusValueSetups);
                UpdateModbusValuePorts();
            }
            else if (property.Descriptor == TargetBasedBlock.TargetId)
            {
                Guid modbusDeviceId;
                // A target id that is not a Guid leaves the binding, the setup list and the ports
                // as they were.
                if (Guid.TryParse(TargetId, out modbusDeviceId))
                {
                    // Switching devices discards the previous setup list. The new list comes from
                    // the new device's configuration with its default group active, and the port
                    // rebuild diffs it against the previous run's identifier sets.
                    UpdateExternalModbusDevice(modbusDeviceId);
                    _modbusDeviceBlockSetupList = ModbusDeviceBlockValueSetupList.CreateInitialModbusValueSetupList(GetCurrentModbusDeviceConfig());
                    SetDefaultVisiblePorts();
                    SetPropertyValue<ModbusDeviceBlockValueSetupList, ModbusDeviceBlockValueSetupList>(ModbusDeviceBlock.ModbusValueSetups, _modbusDeviceBlockSetupList);
                    UpdateModbusValuePorts();
                }
            }
        }
        
        /// <summary>
        /// Sets each value's input and output active exactly when its identifier is in the
        /// configuration's default group, touching only the directions the value makes available.
        /// With no configuration or no default group, the flags are left as they are.
        /// </summary>
        private void SetDefaultVisiblePorts()
        {
            IDeviceConfig config = GetCurrentModbusDeviceConfig();
            if (config == null)
            {
                return;
            }

            IValueConfigGroup group = config.ValueConfigs.Groups.GetDefaultGroup();
            if (group == null)
            {
                return;
            }

            foreach (var modbusDeviceBlockValueSetup in _modbusDeviceBlockSetupList)
            {
                if (modbusDeviceBlockValueSetup != null)
                {
                    bool valueActive = group.IsValueIdentifierInGroup(modbusDeviceBlockValueSetup.Identifier);
                    if (modbusDeviceBlockValueSetup.IsInputAvailable)
                    {
                        modbusDeviceBlockValueSetup.IsInputActive = valueActive;
                    }
                    if (modbusDeviceBlockValueSetup.IsOutputAvailable)
                    {
                        modbusDeviceBlockValueSetup.IsOutputActive = valueActive;
                    }
                }
            }
        }

        /// <summary>
        /// Identifiers whose input is both available and active; a null list gives an empty set,
        /// and repeated identifiers collapse to one entry. GetModbusOutputValueSet below does the
        /// same for outputs.
        /// </summary>
        private static HashSet<string> GetModbusInputValueSet(ModbusDeviceBlockValueSetupList setupList)
        {
            HashSet<string> valueSet = new HashSet<string>();
            if (setupList == null)
            {
                return valueSet;
            }

            for (int index = 0; index < setupList.Count; index++)
            {
                var valueSetup = setupList[index];
                if (valueSetup != null && valueSetup.IsInputActive && valueSetup.IsInputAvailable)
                {
                    valueSet.Add(valueSetup.Identifier);
                }
            }

            return valueSet;
        }

        private static HashSet<string> GetModbusOutputValueSet(ModbusDeviceBlockValueSetupList setupList)
        {
            HashSet<string> valueSet = new HashSet<string>();
            if (setupList == null)
            {
                return valueSet;
            }

            for (int index = 0; index < setupList.Count; index++)
            {
                var valueSetup = setupList[index];
                if (valueSetup != null && valueSetup.IsOutputActive && valueSetup.IsOutputAvailable)
                {
                    valueSet.Add(valueSetup.Identifier);
                }
            }

            return valueSet;
        }

        /// <summary>
        /// Rebuilds ports for the current setup list in two phases. First, for each setup with an
        /// existing port, it refreshes the port's display name and removes the port if its data
        /// type no longer matches, remembering the identifier. Then it diffs the active input and
        /// output identifier sets against the previous run and lets CreateInputs and CreateOutputs
        /// remove and add ports. Nothing happens if the target id is not a Guid or the device is
        /// unknown.
        /// </summary>
        private void UpdateModbusValuePorts()
        {
            Guid modbusDeviceId;
            if (!Guid.TryParse(TargetId, out modbusDeviceId))
            {
                return;
            }

            IModbusDevice modbusDevice = _extModbusManager.ModbusManager.ModbusDevices.GetDeviceById(modbusDeviceId);
            if (modbusDevice == null)
            {
                return;
            }

            // Identifiers whose port is dropped for a type change, kept per direction (inputs
            // here, outputs in lastVars) so those ports are recreated below.
            HashSet<string> currentVars = new HashSet<string>();
            HashSet<string> lastVars = new HashSet<string>();

            IList<IDesignTimePort> portsWithWrongTypes = new List<IDesignTimePort>();

            foreach (ModbusDeviceBlockValueSetup modbusDeviceBlockSetup in _modbusDeviceBlockSetupList)
            {
                // Input wins when both directions are active, so only the input port is checked
                // here. The identifier is still recorded for the output side below, which removes
                // and recreates the output port through the obsolete set.
                string portIdentifier = modbusDeviceBlockSetup.IsInputActive ? ModbusDeviceBlock.InputPortIdentifierPrefix + modbusDeviceBlockSetup.Identifier : 
                    modbusDeviceBlockSetup.IsOutputActive ? ModbusDeviceBlock.OutputPortIdentifierPrefix + modbusDeviceBlockSetup.Identifier : null;
                if (!String.IsNullOrEmpty(portIdentifier))
                {
                    var port = (ISingleTypeDesignTimeDataPort) GetPort(portIdentifier);
                    if (port != null)
                    {
                        var modbusValue = modbusDevice.ModbusValues.GetValueByIdentifier(modbusDeviceBlockSetup.Identifier);
                        if (modbusValue != null)
                        {
                            // The display text uses the scaled unit when the scaled value is used,
                            // otherwise the raw unit; e.g. "Level" with unit "m" becomes "Level
                            // [m]".
                            port.DisplayName = CreatePortDisplayText(modbusDeviceBlockSetup.Identifier, modbusDeviceBlockSetup.UseScaledValue ? modbusValue.ValueConfig.ScaledUnit : modbusValue.ValueConfig.Unit);
                            var currentType = port.CurrentDataType.DesignTimeValueType;
                            var newType = GetValueTypeFromModbus(modbusValue.ValueConfig.ValueType, modbusDeviceBlockSetup.UseScaledValue);
                            // Type mismatch, e.g. UseScaledValue switched on for an S16 value: the
                            // port is long but double is expected, so the port is dropped and
                            // recreated.
                            if (newType != currentType)
                            {
                                portsWithWrongTypes.Add(port);

                                if (modbusDeviceBlockSetup.IsInputActive)
                                {
                                    currentVars.Add(modbusDeviceBlockSetup.Identifier);
                                }
                                if (modbusDeviceBlockSetup.IsOutputActive)
                                {
                                    lastVars.Add(modbusDeviceBlockSetup.Identifier);
                                }
                            }
                        }
                    }
                }
            }

            RemovePorts(portsWithWrongTypes);
            // The ports now reflect this configuration id, which the device property-change
            // handler compares against.
            _lastModbusConfigId = modbusDevice.DeviceConfigId;

            {
                // Seeding both sets with the retyped identifiers makes CreateInputs remove and
                // then recreate those ports, even when the identifier was also active last time.
                // Example: previous {A,B}, now {B,C}, B retyped: new is {B,C} and obsolete is
                // {B,A}, so A goes, B is rebuilt with its new type and C is added.
                HashSet<string> newVars = new HashSet<string>(currentVars);
                HashSet<string> obsoleteVars = new HashSet<string>(currentVars);
                HashSet<string> tempVars = GetModbusInputValueSet(_modbusDeviceBlockSetupList);
                CheckForChanges(tempVars, _allInputs, newVars, obsoleteVars);
                // Stored before the ports are created, so the next run diffs against this set.
                _allInputs = tempVars;
                CreateInputs(modbusDevice, obsoleteVars, newVars);
            }

            {
                HashSet<string> newVars = new HashSet<string>(lastVars);
                HashSet<string> obsoleteVars = new HashSet<string>(lastVars);
                HashSet<string> tempVars = GetModbusOutputValueSet(_modbusDeviceBlockSetupList);
                CheckForChanges(tempVars, _allOutputs, newVars, obsoleteVars);
                _allOutputs = tempVars;
                CreateOutputs(modbusDevice, obsoleteVars, newVars);
            }

            // Reorders the ports by identifier after the removals and additions above.
            SortPortsByIdentifier();
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the previous external device to the one for
        /// targetId, unsubscribing first so the old device stops calling this block. It also
        /// records the new device's configuration id; with no matching device the block stays
        /// unsubscribed.
        /// </summary>
        private void UpdateExternalModbusDevice(Guid targetId)
        {
            if (_extModbusDevice != null)
            {
                _extModbusDevice.PropertyChanged -= HandleExternalModbusDevicePropertyChanged;
                _extModbusDevice = null;
            }

            _extModbusDevice = _extModbusManager.GetModbusDevice(targetId);
            if (_extModbusDevice != null)
            {
                _lastModbusConfigId = _extModbusDevice.DeviceConfigId;
                _extModbusDevice.PropertyChanged += HandleExternalModbusDevicePropertyChanged;
            }
        }

        /// <summary>
        /// Only a DeviceConfigId change to an id other than the one the ports were built from
        /// produces a warning. Ports are not rebuilt here; the user is asked to update the block.
        /// </summary>
        private void HandleExternalModbusDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ExternalModbusDevice extModbusDevice = sender as ExternalModbusDevice;
            if (extModbusDevice != null)
            {
                if (e.PropertyName == "DeviceConfigId")
                {
                    if (extModbusDevice.DeviceConfigId != _lastModbusConfigId)
                    {
                        _notifier.Warn("The Modbus Device Configuration has changed! Please Update your Modbus Device Block [" + TargetDisplayName + "]!");
                    }
                }
            }
        }

        /// <summary>
        /// Adds to newVariables each identifier in currentVariables that is absent from
        /// lastVariables, and to obsoleteVariables each one in lastVariables that is absent from
        /// currentVariables. The output sets are only added to, never cleared, so entries seeded by
        /// the caller survive. E.g. current {B,C} and last {A,B} add C as new and A as obsolete.
        /// </summary>
        private static void CheckForChanges(HashSet<string> currentVariables, HashSet<string> lastVariables, HashSet<string> newVariables, HashSet<string> obsoleteVariables)
        {
            foreach (var currentVariable in currentVariables)
            {
                if (!lastVariables.Contains(currentVariable))
                {
                    newVariables.Add(currentVariable);
                }
            }
            foreach (var lastVariable in lastVariables)
            {
                if (!currentVariables.Contains(lastVariable))
                {
                    obsoleteVariables.Add(lastVariable);
                }
            }
        }

        /// <summary>
        /// First removes every input-direction port whose identifier is the input prefix plus an
        /// obsolete identifier. Then it creates passive input ports for new identifiers that exist
        /// both on the device and in the setup list, silently skipping the rest. Ports already
        /// removed for a type change are simply not found in the removal loop.
        /// </summary>
        private void CreateInputs(IModbusDevice modbusDevice, HashSet<string> obsoleteVariables, HashSet<string> newVariables)
        {
            var portsToRemove = new List<IDesignTimePort>();
            foreach (var obsoleteVariable in obsoleteVariables)
            {
                var portIdentifier = ModbusDeviceBlock.InputPortIdentifierPrefix + obsoleteVariable;
                for (int index = 0; index < Ports.Count; index++)
                {
                    var designPort = Ports[index];
                    if (designPort.Direction == PortDirection.In && designPort.Identifier == portIdentifier)
                    {
                        portsToRemove.Add(designPort);
                    }
                }
            }
            RemovePorts(portsToRemove);

            var createdDesigns = new List<IPortDescriptor>();
            foreach (var singleNewVar in newVariables)
            {
                var modbusValue = modbusDevice.ModbusValues.GetValueByIdentifier(singleNewVar);
                if (modbusValue != null)
                {
                    var blockSetup = _modbusDeviceBlockSetupList.GetByIdentifier(singleNewVar);
                    if (blockSetup != null)
                    {
                        var portDisplayText = CreatePortDisplayText(singleNewVar, blockSetup.UseScaledValue ? modbusValue.ValueConfig.ScaledUnit : modbusValue.ValueConfig.Unit);
                        var descriptor = CreateModbusValuePortDescriptor(ModbusDeviceBlock.InputPortIdentifierPrefix + singleNewVar, portDisplayText, ModbusDeviceBlock.InputPortDisplayNamePrefix + singleNewVar, modbusValue.ValueConfig.ValueType, blockSetup.UseScaledValue, PortDirection.In, AllowedPortModes.Passive);
                        if (descriptor != null)
                        {
                            // New input ports carry PortInputValuesUnqueuedAttribute; the output
                            // ports made in CreateOutputs do not.
                            descriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
                            createdDesigns.Add(descriptor);
                        }
                    }
                }
            }
            AddPorts(CreateDesignTimePorts(createdDesigns));
        }

        /// <summary>
        /// Appends the unit in square brackets when it is non-empty; a null or empty unit leaves
        /// the name unchanged.
        /// </summary>
        private static string CreatePortDisplayText(string displayName, string unit)
        {
            if (!String.IsNullOrEmpty(unit))
            {
                displayName += " [" + unit + "]";
            }
            return displayName;
        }

        /// <summary>
        /// Same removal and creation as CreateInputs, but for the output direction, with output
        /// prefixes and ports allowed in both port modes.
        /// </summary>
        private void CreateOutputs(IModbusDevice modbusDevice, HashSet<string> obsoleteVariables, HashSet<string> newVariables)
        {
            var portsToRemove = new List<IDesignTimePort>();
            foreach (var obsoleteVariable in obsoleteVariables)
            {
                var portIdentifier = ModbusDeviceBlock.OutputPortIdentifierPrefix + obsoleteVariable;
                for (int index = 0; index < Ports.Count; index++)
                {
                    var designPort = Ports[index];
                    if (designPort.Direction == PortDirection.Out && designPort.Identifier == portIdentifier)
                    {
                        portsToRemove.Add(designPort);
                    }
                }
            }
            RemovePorts(portsToRemove);

            var createdDesigns = new List<IPortDescriptor>();
            foreach (var singleNewVar in newVariables)
            {
                var modbusValue = modbusDevice.ModbusValues.GetValueByIdentifier(singleNewVar);
                if (modbusValue != null)
                {
                    var blockSetup = _modbusDeviceBlockSetupList.GetByIdentifier(singleNewVar);
                    if (blockSetup != null)
                    {
                        var portDisplayText = CreatePortDisplayText(singleNewVar, blockSetup.UseScaledValue ? modbusValue.ValueConfig.ScaledUnit : modbusValue.ValueConfig.Unit);
                        var descriptor = CreateModbusValuePortDescriptor(ModbusDeviceBlock.OutputPortIdentifierPrefix + singleNewVar, portDisplayText, ModbusDeviceBlock.OutputPortDisplayNamePrefix + singleNewVar, modbusValue.ValueConfig.ValueType, blockSetup.UseScaledValue, PortDirection.Out, AllowedPortModes.Both);
                        if (descriptor != null)
                        {
                            createdDesigns.Add(descriptor);
                        }
                    }
                }
            }
            AddPorts(CreateDesignTimePorts(createdDesigns));
        }

        /// <summary>
        /// Picks the property descriptor from the Modbus value type only when scaleFactor is
        /// exactly 1.0; any other factor gives a double property. An unlisted value type with a
        /// factor of 1.0 yields null. Bit properties take the category argument, while the integer
        /// and float ones use the input display-name prefix plus the display name instead.
        /// </summary>
        private static BlockPropertyDescriptor CreateModbusValuePropertyDescriptor(string identifier, string displayName, string category, ModbusValueType valueType, double scaleFactor)
        {
            if (scaleFactor == 1.0)
            {
                switch (valueType)
                {
                    case ModbusValueType.Bit:
                        return new BoolBlockPropertyDescriptor(identifier, displayName, false, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Input", category,
                            new IBlockDataType[] { BoolDataType.Instance });

                    case ModbusValueType.U16:
                    case ModbusValueType.S16:
                    case ModbusValueType.U32:
                    case ModbusValueType.S32:
                        return new Int64BlockPropertyDescriptor(identifier, displayName, 0L, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Input", ModbusDeviceBlock.InputPortDisplayNamePrefix + displayName,
                            new IBlockDataType[] { Int64DataType.Instance });

                    case ModbusValueType.DecFloat:
                        return new DoubleBlockPropertyDescriptor(identifier, displayName, 0.0, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Input", ModbusDeviceBlock.InputPortDisplayNamePrefix + displayName,
                            new IBlockDataType[] { DoubleDataType.Instance });
                }
            }
            else
            {
                return new DoubleBlockPropertyDescriptor(identifier, displayName, 0.0, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Input", ModbusDeviceBlock.InputPortDisplayNamePrefix + displayName,
                    new IBlockDataType[] { DoubleDataType.Instance });
            }

            return null;
        }

        /// <summary>
        /// Chooses the port descriptor by the same rules as GetValueTypeFromModbus: double when the
        /// scaled value is used, otherwise bool for Bit, Int64 for the 16- and 32-bit integer types
        /// and double for DecFloat. An unlisted value type returns null, and the Create methods
        /// then skip that identifier.
        /// </summary>
        private static DataPortDescriptor CreateModbusValuePortDescriptor(string identifier, string displayName, string category, ModbusValueType valueType, bool useScaledValue, PortDirection direction, AllowedPortModes allowedPortModes)
        {
            if (useScaledValue)
            {
                return new DoublePortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);
            }

            switch (valueType)
            {
                case ModbusValueType.Bit:
                    return new BoolPortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);

                case ModbusValueType.U16:
                case ModbusValueType.S16:
                case ModbusValueType.U32:
                case ModbusValueType.S32:
                    return new Int64PortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);

                case ModbusValueType.DecFloat:
                    return new DoublePortDescriptor(identifier, displayName, direction, allowedPortModes, category, 1, 1);
            }

            return null;
        }
    }
}

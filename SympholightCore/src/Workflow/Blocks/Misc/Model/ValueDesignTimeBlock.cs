/*
 * Design-time model of the Value block. It keeps one "Initial Value" property whose data type
 * always matches the block's in/out port pair. When that property's data type changes, the old
 * port pair is swapped for one of the new type. Switching persistence on or off adds or removes
 * four event inputs and the store-every-change property. During loading, the persisted constant
 * value is held back until the ports have loaded. EnsureMatchingValueProperty then builds a
 * property of the right type and converts the held value into it. The block's target display name
 * always shows the current initial value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using log4net;
using System.Globalization;
using SympholightCore.Workflow.Model.Blocks;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal sealed class ValueDesignTimeBlock : EventTriggeredDesignTimeBlock
    {
        /// <summary>
        /// The identifier used to find the constant-value property, because the property object
        /// itself is replaced whenever its type changes.
        /// </summary>
        private const string ConstValuePropertyIdentifier = "PropertyConstValue";

        /// <summary>
        /// User-facing warnings about failed value conversions go through this logger.
        /// </summary>
        private readonly ILog _notify = LogManager.GetLogger("Notify", "Workflow Designer");


        /// <summary>
        /// The string-typed template from which each typed constant-value descriptor is derived by
        /// CreateSuitableDescriptor.
        /// </summary>
        private readonly BlockPropertyDescriptor _baseValuePropertyDescriptor;

        /// <summary>
        /// The current in/out port pair. Both fields are repointed to the new ports whenever the
        /// constant value's data type changes.
        /// </summary>
        private IDesignTimeDataPort _inputPort;
        private IDesignTimeDataPort _outputPort;
        /// <summary>
        /// Non-null only between OnOverridePropertyLoading storing a persisted value and the next
        /// EnsureMatchingValueProperty consuming it.
        /// </summary>
        private IPersistentWorkflowProperty _loadedPendingConstValueProperty;

        public ValueDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, ValueBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, null)
        {
            // The block starts with the double port pair, so a newly created block gets a
            // double-typed constant property.
            _inputPort = (IDesignTimeDataPort)GetPort(ValueBlock.DoublePortIn);
            _outputPort = (IDesignTimeDataPort)GetPort(ValueBlock.DoublePortOut);

            // This must be built before EnsureMatchingValueProperty runs, because that method
            // derives the typed descriptor from it.
            _baseValuePropertyDescriptor = new StringBlockPropertyDescriptor(
                ConstValuePropertyIdentifier,
                "Initial Value",
                string.Empty,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The initial value for out port. If 'Store Value Changes' is enabled, the inital value is the last stored value on loading the show.",
                "Settings",
                ValueBlock.SupportedDataTypes.Except(new[] { StringBlockProperty.Type }).ToArray());

            //create the property for the constant value, that will be used
            //in output mode "Use Const Value"
            EnsureMatchingValueProperty();
        }

        protected override bool OnOverridePropertyLoading(IPersistentWorkflowProperty source, IDesignTimeBlockProperty target, out bool success)
        {
            //We have to postpone the assignment of the constant value here, because we
            //need to know first whether we should add a low/high value property
            if (target.Descriptor.Identifier == ConstValuePropertyIdentifier)
            {
                // Reporting success here stops the base class from loading the value into a
                // property that may still have the wrong type. The stored source is applied later,
                // once the ports are known.
                _loadedPendingConstValueProperty = source;
                success = true;
                return true;
            }

            return base.OnOverridePropertyLoading(source, target, out success);
        }

        protected override void OnPortsLoaded(IList<IPersistentWorkflowPort> persistentPorts)
        {
            // The loaded ports fix the output data type, so the constant property is rebuilt to
            // match it and the pending value is converted into it.
            EnsureMatchingValueProperty();
        }


        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            if (property.Descriptor == ValueBlock.ActivatePersistence)
            {
                var persistanceProp = (BoolDesignTimeBlockProperty)property;

                if (persistanceProp.Value)
                {
                    EnablePersistence();
                }
                else
                {
                    DisablePersistence();
                }
            }
            else if (property.Descriptor.Identifier == ConstValuePropertyIdentifier)
            {
                // Keeps the label in step with each edit of the initial value.
                TargetDisplayName = string.Format("Initial Value: {0}", property.Value);
            }

            // The base handler runs after the ports and properties have been adjusted.
            base.OnPropertyChanged(property);
        }

        private void EnablePersistence()
        {
            var properties = new List<IDesignTimeBlockProperty>();
            properties.AddRange(CreateDesignTimeProperties(
                ValueBlock.StoreEveryValueChange));
            AddProperties(properties);

            var inPorts = new List<IPortDescriptor>() {
                                ValueBlock.StoreCurrentValueEventIn,
                                ValueBlock.ResetValueEventIn,
                                ValueBlock.ResetValueToInitialEventIn,
                                ValueBlock.ClearCacheValueEventIn
                            };
            List<IDesignTimePort> created = CreateDesignTimePorts(inPorts);

            // The new ports go before the run-event port so the port order stays the same. If no
            // run port is found, they are appended at the end.
            var runPort = GetPort(EventTriggeredBlock.RunEvent);
            // put the created ports before the run-event-port to maintain the legacy order of ports
            int runPortIdx = -1;
            if (runPort != null)
            {
                runPortIdx = Ports.IndexOf(runPort);
            }
            if (runPortIdx > -1)
            {
                InsertPorts(runPortIdx, created);
            }
            else
            {
                AddPorts(created);
            }


        }

        /// <summary>
        /// Ports and the property are matched by identifier, so exactly those added by
        /// EnablePersistence are removed.
        /// </summary>
        private void DisablePersistence()
        {
            var portList = new List<IDesignTimePort>();
            foreach (IDesignTimePort port in Ports)
            {
                if (port.Identifier == ValueBlock.StoreCurrentValueEventIn.Identifier
                    || port.Identifier == ValueBlock.ResetValueEventIn.Identifier
                    || port.Identifier == ValueBlock.ResetValueToInitialEventIn.Identifier
                    || port.Identifier == ValueBlock.ClearCacheValueEventIn.Identifier)
                    portList.Add(port);
            }
            RemovePorts(portList);

            var propList = new List<IDesignTimeBlockProperty>();
            foreach (IDesignTimeBlockProperty prop in Properties)
            {
                if (prop.Identifier == ValueBlock.StoreEveryValueChange.Identifier)
                    propList.Add(prop);
            }
            RemoveProperties(propList);
        }


        protected override void OnPropertyDataTypeChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyDataTypeChanged(property);

            if (property.Descriptor.Identifier == ConstValuePropertyIdentifier)
            {
                // The old pair is removed before the new one is created. On an unsupported type,
                // the exception below leaves the block without in/out ports.
                RemovePorts(new List<IDesignTimePort>() { _inputPort, _outputPort });

                List<IDesignTimePort> createdPorts;
                if (property.CurrentDataType == DoubleDataType.Instance)
                {
                    createdPorts = CreateDesignTimePorts(new List<IPortDescriptor>() { ValueBlock.DoublePortIn, ValueBlock.DoublePortOut });
                }
                else if (property.CurrentDataType == Int64DataType.Instance)
                {
                    createdPorts = CreateDesignTimePorts(new List<IPortDescriptor>() { ValueBlock.Int64PortIn, ValueBlock.Int64PortOut });
                }
                else if (property.CurrentDataType == BoolDataType.Instance)
                {
                    createdPorts = CreateDesignTimePorts(new List<IPortDescriptor>() { ValueBlock.BoolPortIn, ValueBlock.BoolPortOut });
                }
                else if (property.CurrentDataType == StringDataType.Instance)
                {
                    createdPorts = CreateDesignTimePorts(new List<IPortDescriptor>() { ValueBlock.StringPortIn, ValueBlock.StringPortOut });
                }
                else if (property.CurrentDataType == DateTimeDataType.Instance)
                {
                    // DateTime values use the object port pair. EnsureMatchingValueProperty maps
                    // an object-typed output back to a DateTime descriptor.
                    createdPorts = CreateDesignTimePorts(new List<IPortDescriptor>() { ValueBlock.ObjectPortIn, ValueBlock.ObjectPortOut });
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Unsupported data type: {0}", property.CurrentDataType));
                }

                if (createdPorts != null)
                {
                    // The created list follows the descriptor order, so index 0 is the input and
                    // index 1 is the output.
                    _inputPort = (IDesignTimeDataPort)createdPorts[0];
                    _outputPort = (IDesignTimeDataPort)createdPorts[1];

                    AddPorts(createdPorts);
                }

                TargetDisplayName = string.Format("Initial Value: {0}", property.Value);
            }
        }


        private void EnsureMatchingValueProperty()
        {
            // An object-typed output port is treated as DateTime. Every other type builds the
            // descriptor through its own IBlockDataTypeInternal implementation.
            var suitableDescriptor = _outputPort.CurrentDataType == ObjectDataType.Instance
                ? DateTimeDataType.Instance.CreateSuitableDescriptor(_baseValuePropertyDescriptor)
                : ((IBlockDataTypeInternal)_outputPort.CurrentDataType).CreateSuitableDescriptor(_baseValuePropertyDescriptor);

            int index;
            int pendingModeIndex;
            var loadedConstProperty = FindPropertyByIdentifier(ConstValuePropertyIdentifier, out index, out pendingModeIndex);
            // An index of -1 means no constant property exists yet, which is the case when the
            // constructor calls this method.
            if (index == -1)
            {
                AddProperties(CreateDesignTimeProperties(suitableDescriptor));
            }
            else
            {
                // Otherwise a replacement of the matching type is built, and the old value or the
                // pending loaded value is carried over into it.
                IDesignTimeBlockProperty newValueProperty = CreateDesignTimeProperties(suitableDescriptor)[0];
                if (_loadedPendingConstValueProperty != null)
                {
                    // NumberFormatInfo.CurrentInfo = DE, NumberFormatInfo.InvariantInfo = EN
                    if (!string.IsNullOrEmpty(_loadedPendingConstValueProperty.Value) && newValueProperty.CurrentDataType == DoubleDataType.Instance)
                    {
                        // For example, when the current culture uses "," as decimal separator, a
                        // stored "3,5" becomes "3.5" before a double property loads it.
                        _loadedPendingConstValueProperty.Value =
                            NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator == NumberFormatInfo.InvariantInfo.CurrencyDecimalSeparator 
                            ? _loadedPendingConstValueProperty.Value
                            : _loadedPendingConstValueProperty.Value.Replace(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator, NumberFormatInfo.InvariantInfo.CurrencyDecimalSeparator);
                    }

                    if (!newValueProperty.LoadPersistentValue(_loadedPendingConstValueProperty))
                    {
                        // If loading fails, the property falls back to its initial value and a
                        // warning names the value, the target type and the block if it has a
                        // display name.
                        newValueProperty.ResetToInitialValue();

                        string blockName = DisplayName != null ? " Failed workflow block name: " + DisplayName + "." : string.Empty;

                        _notify.Warn(
                            "Unable to convert constant value " + _loadedPendingConstValueProperty.Value +
                            " to " + newValueProperty.CurrentDataType.Name + ". Using default value instead." + blockName);
                    }
                    // Cleared so later type changes convert from the live property instead of the
                    // loaded data.
                    _loadedPendingConstValueProperty = null;
                }
                else if (loadedConstProperty.Value != null)
                {
                    object valueToConvert = loadedConstProperty.Value;

                    // convert string values to the invariant decimal separator if the new property type is double and the current culture uses another separator
                    if (loadedConstProperty.CurrentDataType == StringDataType.Instance
                         && newValueProperty.CurrentDataType == DoubleDataType.Instance 
                         && (NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator != NumberFormatInfo.InvariantInfo.CurrencyDecimalSeparator)
                        )
                    {
                        // For example, a string "2,5" under a comma culture becomes "2.5", which
                        // then converts to 2.5 with invariant rules.
                        valueToConvert = valueToConvert.ToString().Replace(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator, NumberFormatInfo.InvariantInfo.CurrencyDecimalSeparator);
                    }

                    try
                    {
                        // A double turned into a string uses the current culture, so 2.5 becomes
                        // "2,5" under a comma culture. All other conversions use invariant rules.
                        if (newValueProperty.CurrentDataType == StringDataType.Instance && loadedConstProperty.CurrentDataType == DoubleDataType.Instance)
                        {
                            newValueProperty.Value = Convert.ChangeType(valueToConvert, newValueProperty.CurrentDataType.DesignTimeValueType, NumberFormatInfo.CurrentInfo);
                        }
                        else
                        {
                            newValueProperty.Value = Convert.ChangeType(valueToConvert, newValueProperty.CurrentDataType.DesignTimeValueType, NumberFormatInfo.InvariantInfo);
                        }
                    }
                    catch (Exception)
                    {
                        // If conversion fails, the new property keeps its default value, and the
                        // warning is suppressed while the block is loading.
                        if (!IsLoading)
                        {
                            string blockName = DisplayName != null ? string.Format(" Block: {0} ID:{1}", DisplayName, Id) : string.Empty;
                            _notify.Warn("Conversion from " + loadedConstProperty.CurrentDataType.Name + " into " +
                                newValueProperty.CurrentDataType.Name + " not possible. Using default value instead." + blockName);
                        }
                    }
                }



                var properties = new List<IDesignTimeBlockProperty>(Properties);
                // The new property replaces the old one at the same index, so the order of
                // properties is kept.
                properties[index] = newValueProperty;
                SetProperties(properties);
            }

            // The property is looked up again because it may just have been replaced.
            var initialValueProp = FindPropertyByIdentifier(ConstValuePropertyIdentifier, out index, out pendingModeIndex);
            TargetDisplayName = string.Format("Initial Value: {0}", initialValueProp != null ? initialValueProp.Value : null);
        }
    }
}

using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    //! @cond Doxygen_Suppress
    internal sealed class TemplateInputDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// This identifier marks the dynamically created initial value property. It is looked up by
        /// this string, never through a static descriptor.
        /// </summary>
        public static readonly string PropertyInitialValueId = "PropertyInitialValue";

        /// <summary>
        /// Holds a copy of the persisted initial value between OnPreBlockLoading and OnBlockLoaded.
        /// It stays null when the saved block had no such property.
        /// </summary>
        private IPersistentWorkflowProperty _initialValue;

        public TemplateInputDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY,
            Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, TemplateInputBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            // Keeps the hidden name property in step with the display name from the start.
            SetPropertyValue(TemplateInputBlock.InputNameProperty, DisplayName);

            DisplayNameChanged += new EventHandler<ValueChangedEventArgs<string>>(HandleDisplayNameChanged);
        }

        protected override void OnDestroy()
        {
            // Unsubscribing works with a new delegate instance because delegate equality compares
            // the target and the method.
            DisplayNameChanged -= new EventHandler<ValueChangedEventArgs<string>>(HandleDisplayNameChanged);

            base.OnDestroy();
        }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // This is a separate if, not else-if, so the name check never hides the port type and
            // input type checks below.
            if (property.Descriptor == TemplateInputBlock.InputNameProperty)
            {
                DisplayName = GetPropertyValue(TemplateInputBlock.InputNameProperty);
            }
            if (property.Descriptor == TemplateInputBlock.PortTypeProperty)
            {
                // switch between data and event port
                if ((PortType)property.Value == PortType.Data)
                    SwitchToDataPort();
                else
                    SwitchToEventPort();
            }
            else if (property.Descriptor == TemplateInputBlock.InputTypeProperty)
            {
                // remove property value if exists
                IDesignTimeBlockProperty interchangedProperty = FindPropertyByIdentifier(PropertyInitialValueId);
                // The old initial value is dropped first. Otherwise two properties with the same
                // identifier could exist after the re-add.
                if (interchangedProperty != null)
                    RemoveProperties(new List<IDesignTimeBlockProperty> { interchangedProperty });

                // create as datatype the input value port of the input TemplateBlock, since that is the input block specific datatype (if the input port exists...)
                if ((InputType)property.Value == InputType.Property || (InputType)property.Value == InputType.Input)
                {
                        // This cast assumes the data port is present. Property and Input types
                        // only apply while the block has its data port.
                        IDesignTimeDataPort interchangedPort = (IDesignTimeDataPort)GetPort(TemplateInputBlock.InputValuePort);
                        BlockPropertyDescriptor newPropertyDescriptor = CreateInitialPropertyValueDescriptor(interchangedPort.CurrentDataType);
                        // A null result means the port's data type is not bool, double, Int64 or
                        // string. In that case no initial value property is offered.
                        if (newPropertyDescriptor != null)
                        {
                            IList<IDesignTimeBlockProperty> added = CreateDesignTimeProperties(new BlockPropertyDescriptor[] { newPropertyDescriptor });
                            AddProperties(added);
                        }
                }
            }
        }

        /// <summary>
        /// When the port data type changes, the initial value property is rebuilt so that its type
        /// always matches the port.
        /// </summary>
        protected override void OnPortDataTypeChanged(IDesignTimeDataPort port)
        {
            base.OnPortDataTypeChanged(port);

            // The input type property is looked up each time, since switching the port type re-adds it.
            var inputType = GetProperty<InputType, InputType>(TemplateInputBlock.InputTypeProperty)?.Value;
            if (inputType == InputType.Property || inputType == InputType.Input)
            {
                // remove property value if exists
                IDesignTimeBlockProperty interchangedProperty = FindPropertyByIdentifier(PropertyInitialValueId);
                if (interchangedProperty != null)
                    RemoveProperties(new List<IDesignTimeBlockProperty> { interchangedProperty });

                BlockPropertyDescriptor newPropertyDescriptor = CreateInitialPropertyValueDescriptor(port.CurrentDataType);
                if (newPropertyDescriptor != null)
                {
                    IList<IDesignTimeBlockProperty> added = CreateDesignTimeProperties(new BlockPropertyDescriptor[] { newPropertyDescriptor });
                    AddProperties(added);
                }
            }
        }

        /// <summary>
        /// The persisted initial value is taken out before the generic loader runs. Its type
        /// depends on the input type and the port type, which may load later.
        /// </summary>
        protected override void OnPreBlockLoading(IPersistentWorkflowBlock source)
        {
            base.OnPreBlockLoading(source);

            // The Initial Property of this block is loaded manually since its data type depends on the input type property,  
            // and since we cannot be sure the input type property of this block is loaded correctly before the ProprtyInitialValue.

            // search for the initial value property of this block unit and remove it from the source unit as need to create it on demand (whenever the proeprty is decoded, not on loading the unit)
            for (int i = 0; i < source.Properties.Count; i++)
            {
                IPersistentWorkflowProperty prop = source.Properties[i];
                if (prop.Identifier == PropertyInitialValueId)
                {
                    // A copy is kept because the source entry is overwritten just below.
                    _initialValue = new PersistentWorkflowProperty((PersistentWorkflowProperty)prop);
                    // The stored entry is replaced by a harmless bool so the generic load cannot
                    // fail on a type mismatch. The real value is applied in OnBlockLoaded.
                    prop.Value = bool.FalseString;
                    prop.ValueType = BoolDataType.Instance.Name;
                    // Only the first matching entry is handled.
                    break;
                }
            }
        }

        protected override void OnBlockLoaded()
        {
            base.OnBlockLoaded();

            // after the connection has been fully loaded, create the property for the input port and decode the initial port value
            IDesignTimeBlockProperty interchangePropert = FindPropertyByIdentifier(PropertyInitialValueId);
            // Nothing is restored unless the property was re-created during load and a saved value
            // was captured.
            if ((null != interchangePropert) && (null != _initialValue))
            {
                // check if the stored initial value is of the same data type as the block port (since the serialization order is not defined,
                // it can be, that the data type is not the same as the port!)
                if (interchangePropert.CurrentDataType.Name != _initialValue.ValueType)
                {
                    RemoveProperties(new List<IDesignTimeBlockProperty> { interchangePropert });
                    BlockPropertyDescriptor newPropDescriptor = CreateInitialPropertyValueDescriptor(_initialValue.ValueType);
                    interchangePropert = CreateDesignTimeProperties(new BlockPropertyDescriptor[] { newPropDescriptor })[0];
                    AddProperties(new IDesignTimeBlockProperty[] { interchangePropert });
                }                

                // The full saved value is applied only now, after the property has the matching
                // type.
                interchangePropert.LoadPersistentValue(_initialValue);
            }

            // for backwards-compatibility: set the display name of the input value port if not set...
            IDesignTimePort tmpPort = GetPort(TemplateInputBlock.InputValuePort.Identifier);
            // Older saves may have ports whose names differ from the block name. An ordinal
            // comparison renames only when they actually differ.
            if ((tmpPort != null) && (string.Compare(tmpPort.DisplayName, DisplayName, StringComparison.Ordinal) != 0)){
                    tmpPort.DisplayName = DisplayName;
            }
            // The same is done for the event port, since either form of the port may have been
            // saved.
            tmpPort = GetPort(TemplateInputBlock.InputEventPort.Identifier);
            if ((tmpPort != null) && (string.Compare(tmpPort.DisplayName, DisplayName, StringComparison.Ordinal) != 0))
            {
                tmpPort.DisplayName = DisplayName;
            }
        }
        #region Event Handler

        /// <summary>
        /// Mirrors a display name set from the editor into the hidden name property.
        /// </summary>
        private void HandleDisplayNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            try
            {
                SetPropertyValue(TemplateInputBlock.InputNameProperty, DisplayName);
            }
            catch (Exception)
            {
                // If storing the name fails, the display name is rolled back and the exception is
                // rethrown to the caller.
                DisplayName = e.OldValue;
                throw;
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// This does nothing unless the event port is currently present, so repeated or redundant
        /// switches leave the block unchanged.
        /// </summary>
        private void SwitchToDataPort()
        {
            // Remove event port and add data port
            var existingPort = GetPort(TemplateInputBlock.InputEventPort);
            if (existingPort != null)
            {
                // The block always has exactly one port, so index 0 is the port being replaced.
                RemovePorts(0, 1);
                AddPorts(CreateDesignTimePorts(TemplateInputBlock.InputValuePort));

                IDesignTimeBlockProperty initialValueProp = FindPropertyByIdentifier(PropertyInitialValueId);
                if (initialValueProp != null)
                    RemoveProperties(new List<IDesignTimeBlockProperty> { initialValueProp});

                // re-add input type and allowed port modes properties which are only used by data ports
                List<IDesignTimeBlockProperty> designProps = new List<IDesignTimeBlockProperty>();
                // The properties are re-added at the end, in the same order that SwitchToEventPort
                // expects to remove them.
                designProps.AddRange(CreateDesignTimeProperties(TemplateInputBlock.InputTypeProperty, TemplateInputBlock.AllowedPortModesProperty));
                AddProperties(designProps);
            }
        }
        /// <summary>
        /// This does nothing unless the data port is currently present.
        /// </summary>
        private void SwitchToEventPort()
        {
            // Remove data port and add event port
            var existingPort = GetPort(TemplateInputBlock.InputValuePort);
            if (existingPort != null)
            {
                RemovePorts(0, 1);
                AddPorts(CreateDesignTimePorts(TemplateInputBlock.InputEventPort));

                // remove input type, port mode & initial port value properties since they are not used when the port is an event port

                IDesignTimeBlockProperty initialValueProp = FindPropertyByIdentifier(PropertyInitialValueId);
                // The initial value is removed before the indexed removal below, so that indices 2
                // and 3 point at InputType and AllowedPortModes.
                if (initialValueProp != null)
                    RemoveProperties(new List<IDesignTimeBlockProperty> { initialValueProp });

                List<IDesignTimeBlockProperty> props = new List<IDesignTimeBlockProperty>(Properties);
                // This assumes the property order is InputName, PortType, InputType,
                // AllowedPortModes.
                props.RemoveRange(2, 2);
                SetProperties(props);
            }
        }

        /// <summary>
        /// Maps a port data type to an initial value descriptor with a neutral default: false, 0.0,
        /// 0 or an empty string. Any other type gives null.
        /// </summary>
        private static BlockPropertyDescriptor CreateInitialPropertyValueDescriptor(IBlockDataType dataType)
        {
            BlockPropertyDescriptor blockPropertyDescriptor = null;

            if (dataType == BoolDataType.Instance)
            {
                blockPropertyDescriptor = new BoolBlockPropertyDescriptor(PropertyInitialValueId, "Initial value", false,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The initial value for the block property.", TemplateInputBlock.CategoryInputValue);
            }
            else if (dataType == DoubleDataType.Instance)
            {
                blockPropertyDescriptor = new DoubleBlockPropertyDescriptor(PropertyInitialValueId, "Initial value", 0.0,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The initial value for the block property.", TemplateInputBlock.CategoryInputValue);
            }
            else if (dataType == Int64DataType.Instance)
            {
                blockPropertyDescriptor = new Int64BlockPropertyDescriptor(PropertyInitialValueId, "Initial value", 0,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The initial value for the block property.", TemplateInputBlock.CategoryInputValue);
            }
            else if (dataType == StringDataType.Instance)
            {
                blockPropertyDescriptor = new StringBlockPropertyDescriptor(PropertyInitialValueId, "Initial value", string.Empty,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The initial value for the block property.", TemplateInputBlock.CategoryInputValue);
            }

            return blockPropertyDescriptor;
        }

        /// <summary>
        /// This is the same mapping keyed by the persisted type name. It is used while loading,
        /// before the port type is certain.
        /// </summary>
        private static BlockPropertyDescriptor CreateInitialPropertyValueDescriptor(string dataType)
        {
            BlockPropertyDescriptor blockPropertyDescriptor = null;

            if (dataType.Equals(BoolDataType.Instance.Name))
            {
                blockPropertyDescriptor = new BoolBlockPropertyDescriptor(PropertyInitialValueId, "Initial value", false,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The initial value for the block property.", TemplateInputBlock.CategoryInputValue);
            }
            else if (dataType.Equals(DoubleDataType.Instance.Name))
            {
                blockPropertyDescriptor = new DoubleBlockPropertyDescriptor(PropertyInitialValueId, "Initial value", 0.0,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The initial value for the block property.", TemplateInputBlock.CategoryInputValue);
            }
            else if (dataType.Equals(Int64DataType.Instance.Name))
            {
                blockPropertyDescriptor = new Int64BlockPropertyDescriptor(PropertyInitialValueId, "Initial value", 0,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The initial value for the block property.", TemplateInputBlock.CategoryInputValue);
            }
            else if (dataType.Equals(StringDataType.Instance.Name))
            {
                blockPropertyDescriptor = new StringBlockPropertyDescriptor(PropertyInitialValueId, "Initial value", string.Empty,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The initial value for the block property.", TemplateInputBlock.CategoryInputValue);
            }

            return blockPropertyDescriptor;
        }
        #endregion
    }
    //! @endcond
}

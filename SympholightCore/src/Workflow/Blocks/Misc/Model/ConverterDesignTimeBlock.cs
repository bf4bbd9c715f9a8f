/*
 * Keeps a converter block's ports and optional properties in step with its chosen input and output
 * data types at design time. The constructor starts from the ports found under the string
 * descriptors and fills each type property's choices from the conversion lists. OnPropertyChanged
 * swaps the affected port whenever a type property changes, narrows the other property's choices,
 * clears a selection that no longer fits and reconnects old links the new port accepts. Private
 * helpers add or remove the rounding, date order and date-time format properties for the current
 * type pair, and OnPreBlockLoading adds the rounding property ahead of stored values.
 */
using System;
using System.Collections.Generic;

using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Persistence;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    public sealed class ConverterDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// Current output port; replaced when the output type changes, and its data type name is
        /// the right side of the display name.
        /// </summary>
        private IDesignTimeDataPort _outputPort;
        /// <summary>
        /// Current input port; replaced when the input type changes, and its data type name is the
        /// left side of the display name.
        /// </summary>
        private IDesignTimeDataPort _inputPort;

        public ConverterDesignTimeBlock(IDesignTimeWorkflowModel owner, Double posX, Double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, ConverterBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
            // A new block starts with the ports registered under the string descriptors;
            // OnPropertyChanged replaces them later.
            this._inputPort = (IDesignTimeDataPort)this.GetPort(ConverterBlock.StringPortIn);
            this._outputPort = (IDesignTimeDataPort)this.GetPort(ConverterBlock.StringPortOut);

            // Display text is the input type name, " -> ", then the output type name; it is
            // rebuilt the same way at the end of OnPropertyChanged.
            this.TargetDisplayName = this._inputPort.CurrentDataType.Name + " -> " + this._outputPort.CurrentDataType.Name;

            StringDesignTimeBlockProperty inputPort = (StringDesignTimeBlockProperty)this.GetProperty(ConverterBlock.InputPortTypes);
            // Null stands for no chosen output type; the resulting backward list becomes the
            // choices offered for the input type.
            inputPort.SetAvailableValues(ConverterBlock.CreateBackwardConversionList(null));

            StringDesignTimeBlockProperty outputPort = (StringDesignTimeBlockProperty)this.GetProperty(ConverterBlock.OutputPortTypes);
            // Likewise null for no chosen input type; the forward list becomes the choices for the
            // output type.
            outputPort.SetAvailableValues(ConverterBlock.CreateForwardConversionList(null));

            this.IsValid = true;
        }

        /// <inheritdoc />
        protected override void OnPreBlockLoading(IPersistentWorkflowBlock source)
        {
            base.OnPreBlockLoading(source);

            // The rounding property is not created with the block, so when the stored block
            // carries a value for it, the property is created in this pre-loading hook to give
            // that value a target.
            for (Int32 i = 0; i < source.Properties.Count; i++)
            {
                if (source.Properties[i].Identifier == ConverterBlock.MathRoundingRules.Identifier)
                {
                    this.CreateRoundingRuleProperty();

                    // Stop at the first match so only one rounding property is added.
                    break;
                }
            }
        }

        /// <inheritdoc />
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // Input type changed: the input port is replaced by one matching the new type.
            if (property.Descriptor == ConverterBlock.InputPortTypes)
            {
                // The connections are copied into a new list before the port is removed, so the
                // reconnection loop below walks a snapshot and not the removed port's own
                // collection.
                List<IDesignTimeConnection> oldConnections = new List<IDesignTimeConnection>(this._inputPort.Connections);

                // Both date properties are dropped up front and recreated below only for a String
                // input with a DateTime output (date order) or a DateTime input with a String
                // output (date-time format).
                this.RemoveDateOrderProperty();
                this.RemoveDateTimeFormatProperty();
                this.RemovePorts(new List<IDesignTimePort> { this._inputPort });

                StringDesignTimeBlockProperty dataTypeProperty = (StringDesignTimeBlockProperty)property;
                StringDesignTimeBlockProperty outputTypeProperty = (StringDesignTimeBlockProperty)this.GetProperty(ConverterBlock.OutputPortTypes);

                List<IDesignTimePort> ports = null;
                // Null, HDR intensity and ProPhoto color all use the generic object port and need
                // no rounding rule.
                if (dataTypeProperty.Value == null || String.Equals(dataTypeProperty.Value, HdrIntensityDataType.Instance.Name, StringComparison.Ordinal) || String.Equals(dataTypeProperty.Value, ProPhotoColorDataType.Instance.Name, StringComparison.Ordinal))
                {
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.ObjectPortIn });
                    this.RemoveRoundingRuleProperty();
                }
                else if (String.Equals(dataTypeProperty.Value, Int64DataType.Instance.Name, StringComparison.Ordinal))
                {
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.Int64PortIn });
                    this.RemoveRoundingRuleProperty();
                }
                else if (String.Equals(dataTypeProperty.Value, DoubleDataType.Instance.Name, StringComparison.Ordinal))
                {
                    // Only a Double input gets the rounding rule property; every other matched
                    // branch removes it.
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.DoublePortIn });
                    this.CreateRoundingRuleProperty();
                }
                else if (String.Equals(dataTypeProperty.Value, StringDataType.Instance.Name, StringComparison.Ordinal))
                {
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.StringPortIn });
                    this.RemoveRoundingRuleProperty();

                    // The output value is read as it stands, before its choices are narrowed
                    // below.
                    if (String.Equals(outputTypeProperty.Value, DateTimeDataType.Instance.Name, StringComparison.Ordinal))
                    {
                        this.CreateDateOrderProperty();
                    }
                }
                else if (String.Equals(dataTypeProperty.Value, BoolDataType.Instance.Name, StringComparison.Ordinal))
                {
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.BoolPortIn });
                    this.RemoveRoundingRuleProperty();
                }
                else if (String.Equals(dataTypeProperty.Value, DateTimeDataType.Instance.Name, StringComparison.Ordinal))
                {
                    // A DateTime input also uses the object port and not a dedicated one.
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.ObjectPortIn });

                    if (String.Equals(outputTypeProperty.Value, StringDataType.Instance.Name, StringComparison.Ordinal))
                    {
                        this.CreateDateTimeFormatProperty();
                    }

                    this.RemoveRoundingRuleProperty();
                }

                // A type value not matched above leaves ports null, so no new input port is added
                // and the old connections are not restored.
                if (ports != null)
                {
                    // The new port is stored before the choices change and the ports are added, so
                    // the reconnection loop and the display name use it.
                    this._inputPort = (IDesignTimeDataPort)ports[0];
                    // The output choices are narrowed to what the new input type converts to.
                    outputTypeProperty.SetAvailableValues(ConverterBlock.CreateForwardConversionList(dataTypeProperty.Value));

                    this.AddPorts(ports);

                    // An output type the new input cannot convert to is cleared: if the forward
                    // list for the new input lacks the current output name, the output value
                    // becomes null.
                    if (!outputTypeProperty.AvailableValues.Contains(outputTypeProperty.Value))
                    {
                        outputTypeProperty.Value = null;
                    }

                    // Each old link is made again only if CheckConnect reports Connectable.Yes for
                    // the new port; links the new type rejects are dropped.
                    for (Int32 i = 0; i < oldConnections.Count; i++)
                    {
                        IDesignTimeConnection connection = oldConnections[i];

                        if (this._inputPort.CheckConnect(connection.OutPort) == Connectable.Yes)
                        {
                            this._inputPort.Connect(connection.OutPort);
                        }
                    }
                }
            }
            else if (property.Descriptor == ConverterBlock.OutputPortTypes)
            {
                // Output type changed: this mirrors the input branch and also handles signal
                // flags.
                List<IDesignTimeConnection> oldConnections = new List<IDesignTimeConnection>(this._outputPort.Connections);

                this.RemoveDateOrderProperty();
                this.RemoveDateTimeFormatProperty();

                // Each signal flag on the old output port is removed from the owning model before
                // the port itself is removed.
                for (Int32 i = 0; i < this._outputPort.SignalFlags.Count; i++)
                {
                    this.Owner.RemoveSignalFlag(this._outputPort.SignalFlags[i]);
                }
                this.RemovePorts(new List<IDesignTimePort> { this._outputPort });

                StringDesignTimeBlockProperty inputTypeProperty = (StringDesignTimeBlockProperty)this.GetProperty(ConverterBlock.InputPortTypes);
                StringDesignTimeBlockProperty outputTypeProperty = (StringDesignTimeBlockProperty)property;

                List<IDesignTimePort> ports = null;
                // Null, HDR intensity, ProPhoto color and, below, DateTime outputs use the object
                // port; this branch never touches the rounding rule property.
                if (outputTypeProperty.Value == null || String.Equals(outputTypeProperty.Value, HdrIntensityDataType.Instance.Name, StringComparison.Ordinal) || String.Equals(outputTypeProperty.Value, ProPhotoColorDataType.Instance.Name, StringComparison.Ordinal))
                {
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.ObjectPortOut });
                }
                else if (String.Equals(outputTypeProperty.Value, DateTimeDataType.Instance.Name, StringComparison.Ordinal))
                {
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.ObjectPortOut });

                    // Date order is added for a String input converted to DateTime.
                    if (String.Equals(inputTypeProperty.Value, StringDataType.Instance.Name, StringComparison.Ordinal))
                    {
                        this.CreateDateOrderProperty();
                    }
                }
                else if (String.Equals(outputTypeProperty.Value, Int64DataType.Instance.Name, StringComparison.Ordinal))
                {
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.Int64PortOut });
                }
                else if (String.Equals(outputTypeProperty.Value, DoubleDataType.Instance.Name, StringComparison.Ordinal))
                {
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.DoublePortOut });
                }
                else if (String.Equals(outputTypeProperty.Value, StringDataType.Instance.Name, StringComparison.Ordinal))
                {
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.StringPortOut });

                    // Date-time format is added for a DateTime input converted to String.
                    if (String.Equals(inputTypeProperty.Value, DateTimeDataType.Instance.Name, StringComparison.Ordinal))
                    {
                        this.CreateDateTimeFormatProperty();
                    }
                }
                else if (String.Equals(outputTypeProperty.Value, BoolDataType.Instance.Name, StringComparison.Ordinal))
                {
                    ports = this.CreateDesignTimePorts(new List<IPortDescriptor> { ConverterBlock.BoolPortOut });
                }

                if (ports != null)
                {
                    this._outputPort = (IDesignTimeDataPort)ports[0];
                    // The input choices are narrowed to the types that convert to the new output,
                    // and an input type no longer among them is cleared below.
                    inputTypeProperty.SetAvailableValues(ConverterBlock.CreateBackwardConversionList(outputTypeProperty.Value));

                    this.AddPorts(ports);

                    if (!inputTypeProperty.AvailableValues.Contains(inputTypeProperty.Value))
                    {
                        inputTypeProperty.Value = null;
                    }

                    for (Int32 i = 0; i < oldConnections.Count; i++)
                    {
                        IDesignTimeConnection connection = oldConnections[i];

                        if (this._outputPort.CheckConnect(connection.InPort) == Connectable.Yes)
                        {
                            // Remade links keep each old connection's signal flag id.
                            this._outputPort.Connect(connection.InPort, connection.SignalFlagId);
                        }
                    }
                }
            }

            // Runs after every property change, including ones neither branch handles; for
            // example, a Double input and a Bool output show their two type names joined by " ->
            // ".
            this.TargetDisplayName = this._inputPort.CurrentDataType.Name + " -> " + this._outputPort.CurrentDataType.Name;
        }

        /// <summary>
        /// Copies the current properties, appends a rounding rule property built from its
        /// descriptor and installs the copy with SetProperties; it does not check whether one is
        /// already present.
        /// </summary>
        private void CreateRoundingRuleProperty()
        {
            List<IDesignTimeBlockProperty> properties = new List<IDesignTimeBlockProperty>(this.Properties);
            properties.AddRange(this.CreateDesignTimeProperties(new List<BlockPropertyDescriptor> { ConverterBlock.MathRoundingRules }));

            this.SetProperties(properties);
        }

        private void RemoveRoundingRuleProperty()
        {
            // Removes the first rounding rule property found; SetProperties is called only when
            // one was removed, so a call with none present changes nothing.
            List<IDesignTimeBlockProperty> properties = new List<IDesignTimeBlockProperty>(this.Properties);
            Boolean changed = false;
            for (Int32 i = 0; i < properties.Count; i++)
            {
                if (properties[i].Descriptor == ConverterBlock.MathRoundingRules)
                {
                    properties.RemoveAt(i);
                    changed = true;
                    break;
                }
            }

            if (changed)
            {
                this.SetProperties(properties);
            }
        }

        /// <summary>
        /// Same copy, append and set pattern as CreateRoundingRuleProperty, for the input date
        /// order property.
        /// </summary>
        private void CreateDateOrderProperty()
        {
            List<IDesignTimeBlockProperty> properties = new List<IDesignTimeBlockProperty>(this.Properties);
            properties.AddRange(this.CreateDesignTimeProperties(new List<BlockPropertyDescriptor> { ConverterBlock.InputDateOrder }));

            this.SetProperties(properties);
        }

        private void RemoveDateOrderProperty()
        {
            // Same pattern as RemoveRoundingRuleProperty, for the date order property; nothing
            // changes when it is absent.
            List<IDesignTimeBlockProperty> properties = new List<IDesignTimeBlockProperty>(this.Properties);
            Boolean changed = false;
            for (Int32 i = 0; i < properties.Count; i++)
            {
                if (properties[i].Descriptor == ConverterBlock.InputDateOrder)
                {
                    properties.RemoveAt(i);
                    changed = true;
                    break;
                }
            }

            if (changed)
            {
                this.SetProperties(properties);
            }
        }

        /// <summary>
        /// Appends the date-time format property; its callers reach it only for a DateTime to
        /// String pairing.
        /// </summary>
        private void CreateDateTimeFormatProperty()
        {
            List<IDesignTimeBlockProperty> properties = new List<IDesignTimeBlockProperty>(this.Properties);
            properties.AddRange(this.CreateDesignTimeProperties(new List<BlockPropertyDescriptor> { ConverterBlock.DateTimeFormat }));

            this.SetProperties(properties);
        }

        private void RemoveDateTimeFormatProperty()
        {
            List<IDesignTimeBlockProperty> properties = new List<IDesignTimeBlockProperty>(this.Properties);
            Boolean changed = false;
            // Unlike the other remove helpers this scans from the end, so with several matches the
            // last one is removed; at most one is removed per call.
            for (Int32 i = properties.Count - 1; i >= 0; i--)
            {
                if (properties[i].Descriptor == ConverterBlock.DateTimeFormat)
                {
                    properties.RemoveAt(i);
                    changed = true;
                    break;
                }
            }

            if (changed)
            {
                this.SetProperties(properties);
            }
        }
    }
}

/*
 * Models an analog-input workflow block at design time whose ports and properties grow or shrink
 * with the number of analog input interfaces on its target device. The factory reports that count,
 * both in the constructor and after each target change. A persisted block can raise the count
 * while it loads. Each input adds three output ports and four properties after the base ones
 * captured in the constructor. Min/max properties are linked in pairs, so an edit that would cross
 * its partner moves the partner to the new value.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    internal sealed class AnalogInputDesignTimeBlock : TargetBasedDesignTimeBlock
    {
        /// <summary>
        /// Maps each per-input Min descriptor to its Max partner and each Max to its Min, so
        /// EnsurePropertyConsistency can find the opposite bound from either side. Entries are
        /// added only in UpdateInputPortsAndProperties.
        /// </summary>
        private readonly Dictionary<BlockPropertyDescriptor, BlockPropertyDescriptor> _minMaxPropertyPairs =
            new Dictionary<BlockPropertyDescriptor, BlockPropertyDescriptor>();
        private readonly DeviceBasedDesignTimeBlockFactory _factory;
        /// <summary>
        /// Holds the ports and properties that exist before any per-input ones are added. Per-input
        /// items are whatever follows these, in groups of three ports and four properties.
        /// </summary>
        private readonly ReadOnlyCollection<IDesignTimeBlockProperty> _baseProperties;
        private readonly ReadOnlyCollection<IDesignTimePort> _basePorts;
        private int _currentNumberOfInputs;

        public AnalogInputDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            string targetId,
            string hardwareId,
            DeviceBasedDesignTimeBlockFactory factory,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
            : base(owner, AnalogInputBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
            _factory = factory;
            // The snapshots must be taken before SetInputsCount runs, because it replaces Ports
            // and Properties with the base items plus the per-input items.
            _baseProperties = new List<IDesignTimeBlockProperty>(Properties).AsReadOnly();
            _basePorts = new List<IDesignTimePort>(Ports).AsReadOnly();
            SetInputsCount(targetId);
        }

        public int CurrentNumberOfInputs
        {
            get => this._currentNumberOfInputs;
            private set
            {
                // A new value rebuilds ports and properties, while assigning the same count does
                // nothing, so a refresh with an unchanged interface count leaves existing items
                // alone.
                if (this._currentNumberOfInputs != value)
                {
                    this._currentNumberOfInputs = value;
                    this.UpdateInputPortsAndProperties(value);
                }
            }
        }

        protected override void OnPreBlockLoading(IPersistentWorkflowBlock source)
        {
            base.OnPreBlockLoading(source);
            // Each input owns three ports, so the persisted per-input port count divided by three
            // gives its input count: base plus 9 ports gives 3. Math.Max keeps the larger of this
            // and the device-reported count, so a saved block gets ports for all of its saved
            // inputs even if the device now reports fewer.
            CurrentNumberOfInputs = Math.Max((source.Ports.Count - this._basePorts.Count) / 3, this.CurrentNumberOfInputs);
        }

        protected override bool OnPropertyIsChanging(IDesignTimeBlockProperty property, ref object newValue)
        {
            if(!base.OnPropertyIsChanging(property, ref newValue))
            {
                return false;
            }

            // Source bounds are Int64 descriptors whose boxed values unbox as long, and target
            // bounds are double descriptors. Both go through the same min/max check with their
            // matching type.
            if(property.Identifier.Contains("Source"))
            {
                var source = (long)newValue;
                this.EnsurePropertyConsistency(property, source);
            }
            else if (property.Descriptor is DoubleBlockPropertyDescriptor)
            {
                var target = (double)newValue;
                this.EnsurePropertyConsistency(property, target);
            }

            // The change is accepted here even when it crosses its partner, because the crossing
            // is resolved by moving the partner instead of rejecting the new value.
            return true;
        }

        protected override void OnTargetIdChanged(string oldTargetId, string newTargetId)
        {
            base.OnTargetIdChanged(oldTargetId, newTargetId);
            // The constructor counts inputs itself once _factory is assigned, and this check skips
            // the recount whenever no factory is set.
            if (this._factory != null)
            {
                SetInputsCount(newTargetId);
            }
        }

        private void SetInputsCount(string targetId)
        {
            var inputs = this._factory.GetInterfaces(targetId, Torverex.Devices.Interfaces.AnalogIo.Topology.AnalogInputBusInterface.Type);
            // A null result leaves the current count, and therefore the ports and properties,
            // unchanged.
            if(inputs != null)
            { 
                this.CurrentNumberOfInputs = inputs.Count;
            }
        }

        private void UpdateInputPortsAndProperties(int newInputCount)
        {
            // Gives the number of inputs that already have ports: base plus 6 ports gives 2.
            int currentPortCount = (Ports.Count - this._basePorts.Count) / 3;
            var newPorts = new List<IDesignTimePort>(this._basePorts);
            // Keeps per-input ports only for inputs that survive. Growing from 2 to 4 keeps all 6
            // ports, and shrinking from 4 to 2 keeps the first 6 and drops the rest.
            newPorts.AddRange(Ports.Skip(this._basePorts.Count).Take(3*Math.Min(currentPortCount, newInputCount)));

            // The property count is offset by the base property count, so the result matches the
            // input count.
            int currentPropertiesCount = (Properties.Count - this._baseProperties.Count) / 4;
            var newProperties = new List<IDesignTimeBlockProperty>(this._baseProperties);
            newProperties.AddRange(Properties.Skip(this._baseProperties.Count).Take(4*Math.Min(currentPropertiesCount, newInputCount)));

            var newOutputDescriptors = new List<IPortDescriptor>();
            var newPropertyDescriptors = new List<BlockPropertyDescriptor>();
            // Only inputs beyond the existing count get new descriptors, and input numbers are
            // 1-based, so i = 2 creates Input3, Input3Underflow and Input3Overflow. When
            // shrinking, the loop does not run.
            for (int i = currentPortCount; i < newInputCount; i++)
            {
                var outputPort = new DoublePortDescriptor(
                    "Input" + (i + 1),
                    "Input " + (i + 1),
                    PortDirection.Out,
                    AllowedPortModes.Active,
                    null,
                    1,
                    1);
                outputPort.AddAttributes(
                    new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.ScheduleBlock)
                );
                newOutputDescriptors.Add(outputPort);
                // Each input's ports come in the order value, underflow, overflow, and the
                // divide-by-three counts depend on this group of three.
                newOutputDescriptors.Add(new EventOutPortDescriptor(
                    "Input" + (i + 1) + "Underflow",
                    "Underflow Input " + (i + 1),
                    null));
                newOutputDescriptors.Add(new EventOutPortDescriptor(
                    "Input" + (i + 1) + "Overflow",
                    "Overflow Input " + (i + 1),
                    null));

                var minSourceProperty = new Int64BlockPropertyDescriptor("Input" + (i + 1) + "MinSourceValue", "Input " + (i + 1) + " Minimum Source Value", 0, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The minimum allowed source value. Any value below will fire an underflow event.", "Input " + (i +1));
                // Source bounds are limited to 0 through 10000, and their defaults span that whole
                // range.
                minSourceProperty.AddAttributes(new BlockPropertyValueRangeAttribute(0L, 10000L));
                newPropertyDescriptors.Add(minSourceProperty);

                var maxSourceProperty = new Int64BlockPropertyDescriptor("Input" + (i + 1) + "MaxSourceValue", "Input " + (i + 1) + " Maximum Source Value", 10000, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The maximum allowed source value. Any value above will fire an overerflow event.", "Input " + (i + 1));
                maxSourceProperty.AddAttributes(new BlockPropertyValueRangeAttribute(0L, 10000L));
                newPropertyDescriptors.Add(maxSourceProperty);

                // The pair is registered in both directions so either bound can find its partner.
                _minMaxPropertyPairs.Add(minSourceProperty, maxSourceProperty);
                _minMaxPropertyPairs.Add(maxSourceProperty, minSourceProperty);

                newPropertyDescriptors.Add(new DoubleBlockPropertyDescriptor("Input" + (i + 1) + "MinTargetValue", "Input " + (i + 1) + " Minimum Target Value", 0.0, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The minimum target value. The minimum source value will be mapped to this value.", "Input " + (i + 1)));
                var maxTargetPropertyDescriptor = new DoubleBlockPropertyDescriptor("Input" + (i + 1) + "MaxTargetValue", "Input " + (i + 1) + " Maximum Target Value", 10.0, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The maximum target value. The maximum source value will be mapped to this value.", "Input " + (i + 1));
                newPropertyDescriptors.Add(maxTargetPropertyDescriptor);
                // Count - 2 is the MinTargetValue descriptor, because maxTargetPropertyDescriptor
                // was appended after it as the last item.
                _minMaxPropertyPairs.Add(newPropertyDescriptors[newPropertyDescriptors.Count -2], maxTargetPropertyDescriptor);
                _minMaxPropertyPairs.Add(maxTargetPropertyDescriptor, newPropertyDescriptors[newPropertyDescriptors.Count - 2]);
            }
            // Ports and properties are created only from the new descriptors and appended after
            // the kept ones, so the order stays base items first, then inputs in ascending number.
            newPorts.AddRange(CreateDesignTimePorts(newOutputDescriptors));
            SetPorts(newPorts);

            newProperties.AddRange(CreateDesignTimeProperties(newPropertyDescriptors));
            SetProperties(newProperties);
        }
       
        /// <summary>
        /// Keeps a Min/Max pair ordered by moving the partner to the new value when the two would
        /// cross. An identifier containing Min counts as the lower bound, and any other as the
        /// upper bound. For example, setting Input1MinSourceValue to 8000 while Max is 5000 sets
        /// Max to 8000.
        /// </summary>
        private void EnsurePropertyConsistency<TValueType>(IDesignTimeBlockProperty property, TValueType newValue) where TValueType : IComparable
        {
            TValueType minValue, maxValue;
            if (property.Identifier.Contains("Min"))
            {
                minValue = newValue;
                var maxPropertyDescriptor = this._minMaxPropertyPairs[property.Descriptor];
                // The cast to the same value type holds because each pair links either two Int64
                // descriptors or two double descriptors.
                var maxProperty = (IDesignTimeBlockProperty<TValueType>)this.GetProperty(maxPropertyDescriptor);
                maxValue = maxProperty.Value;

                // A Min equal to its Max is allowed, and only a strict crossing moves the partner.
                if (minValue.CompareTo(maxValue) > 0)
                {
                    maxProperty.Value = minValue;
                }
            }
            else
            {
                maxValue = newValue;
                var minPropertyDescriptor = this._minMaxPropertyPairs[property.Descriptor];
                var minProperty = (IDesignTimeBlockProperty<TValueType>)this.GetProperty(minPropertyDescriptor);
                minValue = minProperty.Value;

                if (minValue.CompareTo(maxValue) > 0)
                {
                    // Setting Input1MaxTargetValue to -1 while Min is 0.0 lowers Min to -1.
                    minProperty.Value = maxValue;
                }
            }
        }
    }
}

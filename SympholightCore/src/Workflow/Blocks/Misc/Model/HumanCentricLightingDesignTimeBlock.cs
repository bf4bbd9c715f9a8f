/*
 * Design-time model of the human centric lighting block. The constructor seeds two 24-entry hourly
 * curves, color temperature and intensity, dated from midnight of the provider's current day.
 * Dynamic output ports are identified by the "DynamicOutPort_" prefix, and each one is paired with
 * four properties: min value, max value, line color and values. UpdateDynamicPortList brings those
 * ports in line with a list of indices. OnPreBlockLoading recreates them from the persisted block,
 * and OnPropertyChanged republishes three live-preview properties as events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Common;
using Torverex.Scripting.Compatibility;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Human centric lighting design time block for the <see cref="HumanCentricLightingBlock"/>.
    /// </summary>
    public sealed class HumanCentricLightingDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// Default color temperature for each hour of the day, where index 0 is 00:00. The curve
        /// holds 2700 from 00:00 to 06:00, rises through 3000, 3500, 4500 and 5500, holds 6500 from
        /// 11:00 to 14:00, falls back the same way, and returns to 2700 from 19:00. The table must
        /// keep exactly 24 entries, because the constructor reads indices 0 to 23.
        /// </summary>
        private static readonly int[] _colorTemperatureDefaultValues =
        {
            2700,
            2700,
            2700,
            2700,
            2700,
            2700,
            2700,
            3000,
            3500,
            4500,
            5500,
            6500,
            6500,
            6500,
            6500,
            5500,
            4500,
            3500,
            3000,
            2700,
            2700,
            2700,
            2700,
            2700
        };

        /// <summary>
        /// Default intensity for each hour, also 24 entries. It is 0 for hours 0 to 4, 100 for
        /// hours 5 to 20, and 0 again for hours 21 to 23.
        /// </summary>
        private static readonly double[] _intensityDefaultValues =
        {
            0,
            0,
            0,
            0,
            0,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            100,
            0,
            0,
            0
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="HumanCentricLightingDesignTimeBlock"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="DesignTimeBlock"/>'s owner.</param>
        /// <param name="posX">The block's X position.</param>
        /// <param name="posY">The block's Y position.</param>
        /// <param name="tabView">The ID of the tab the block belongs to.</param>
        /// <param name="blockId">The id of this block instance.</param>
        /// <param name="scheduleMode">A value indicating by what means the block was scheduled.</param>
        /// <param name="scheduleInstance">The schedule instance id.</param>
        /// <param name="dateTimeProvider">Source providing the current date time.</param>
        public HumanCentricLightingDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, IDateTimeProvider dateTimeProvider)
            : base(owner, HumanCentricLightingBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
        {
            // The array length drives the loop, so it must not exceed the length of the default
            // table.
            var values = new TimeValuePair[24];
            // Date drops the time of day, so the first entry falls at 00:00 of the current day.
            var date = dateTimeProvider.Now.Date;
            for (var i = 0; i < values.Length; i++)
            {
                // Each entry pairs the hour's default with its timestamp. For example, i = 7
                // yields 07:00 with value 3000.
                var timeValuePair = new TimeValuePair
                                    {
                                        Value = _colorTemperatureDefaultValues[i],
                                        Time = date
                                    };

                values[i] = timeValuePair;
                // Steps one hour per entry, so entry i sits at hour i and the last entry sits at
                // 23:00.
                date = date.AddHours(1);
            }

            SetPropertyValue(HumanCentricLightingBlock.PropertyColorTemperatureValues, values);

            // A new array is allocated rather than refilling the previous one, so the array
            // already passed for color temperature is not overwritten with intensity values.
            values = new TimeValuePair[24];
            // Resets the date to midnight. The first loop advanced it 24 hours, so without the
            // reset the intensity curve would start at 00:00 of the next day.
            date = dateTimeProvider.Now.Date;
            for (var i = 0; i < values.Length; i++)
            {
                var timeValuePair = new TimeValuePair
                {
                    Value = _intensityDefaultValues[i],
                    Time = date
                };

                values[i] = timeValuePair;
                date = date.AddHours(1);
            }

            // Both curves share the same hourly timestamps and differ only in their values.
            SetPropertyValue(HumanCentricLightingBlock.PropertyIntensityValues, values);
        }

        /// <summary>
        /// Occurs when value of live preview position has changed.
        /// </summary>
        public event EventHandler<ValueEventArgs<double>> PositionLivePreviewChanged;

        /// <summary>
        /// Occurs when live preview player has changed its state.
        /// </summary>
        public event EventHandler<bool> LivePreviewPlayerActiveChanged;

        /// <summary>
        /// Occurs when enabling/disabling live preview functionality.
        /// </summary>
        public event EventHandler<bool> LivePreviewEnabledChanged;

        /// <summary>
        /// Updates the dynamic port list.
        /// </summary>
        /// <param name="listOfDynamicPortIndices">List of the dynamic port indices.</param>
        public void UpdateDynamicPortList(IList<int> listOfDynamicPortIndices)
        {
            // create port definitions
            var portDescriptors = new List<IPortDescriptor>();
            // Collects the four properties of every port that will be added, so they can be
            // created in one batch together with the ports.
            var properties = new List<BlockPropertyDescriptor>();
            for (var i = 0; i < listOfDynamicPortIndices.Count; i++)
            {
                // Builds the descriptor first only to obtain the identifier that matches the
                // index, so the existence check below can run.
                var portDescriptor = HumanCentricLightingBlock.CreateDynamicOutputPortDescriptor(listOfDynamicPortIndices[i], "New Tab");

                // add port when not existing
                if (FindPortByIdentifier(portDescriptor.Identifier) == null)
                {
                    portDescriptors.Add(portDescriptor);
                    // The new port's properties get these defaults: min 0.0, max 100.0, a black
                    // line color and an empty value list.
                    properties.Add(HumanCentricLightingBlock.CreateDynamicPortMinValuePropertyDescriptor(listOfDynamicPortIndices[i], "Min Value", 0.0));
                    properties.Add(HumanCentricLightingBlock.CreateDynamicPortMaxValuePropertyDescriptor(listOfDynamicPortIndices[i], "Max Value", 100.0));
                    properties.Add(HumanCentricLightingBlock.CreateDynamicLineColorPropertyDescriptor(listOfDynamicPortIndices[i], "Line Color", new ProPhotoColor(0, 0, 0)));
                    properties.Add(HumanCentricLightingBlock.CreateDynamicValuesPropertyDescriptor(listOfDynamicPortIndices[i], "Values", new TimeValuePair[0]));
                }
            }

            // The add calls are skipped when every requested index already has a port.
            if (portDescriptors.Count > 0)
            {
                AddPorts(CreateDesignTimePorts(portDescriptors));
                AddProperties(CreateDesignTimeProperties(properties));
            }

            // remove ports and properties which are not referring any value on the listOfDynamicPortIndices
            var portsToRemove = new List<IDesignTimePort>();
            var propertiesToRemove = new List<IDesignTimeBlockProperty>();
            // This second pass runs after the additions, so ports added above are in Ports and
            // their indices are in the list, which means they are kept.
            for (var i = 0; i < Ports.Count; i++)
            {
                if (Ports[i].Identifier.StartsWith("DynamicOutPort_", StringComparison.Ordinal))
                {
                    // The index is parsed back out of the identifier so it can be compared with
                    // the requested indices and used to find the port's four properties.
                    var index = HumanCentricLightingBlock.ParseIndexFromDynamicIdentifier(Ports[i].Identifier);
                    if (!listOfDynamicPortIndices.Contains(index))
                    {
                        portsToRemove.Add(Ports[i]);
                        // The four properties are looked up through the same identifier builders
                        // used at creation, so they leave together with their port.
                        propertiesToRemove.Add(FindPropertyByIdentifier(HumanCentricLightingBlock.CreateDynamicMinValueIdentifier(index)));
                        propertiesToRemove.Add(FindPropertyByIdentifier(HumanCentricLightingBlock.CreateDynamicMaxValueIdentifier(index)));
                        propertiesToRemove.Add(FindPropertyByIdentifier(HumanCentricLightingBlock.CreateDynamicLineColorIdentifier(index)));
                        propertiesToRemove.Add(FindPropertyByIdentifier(HumanCentricLightingBlock.CreateDynamicValuesIdentifier(index)));
                    }
                }
            }

            // Removal happens after the scan so that Ports is not changed while it is being
            // indexed.
            RemovePorts(portsToRemove);
            RemoveProperties(propertiesToRemove);
        }

        /// <summary>
        /// Called before the specified workflow block is loaded.
        /// </summary>
        /// <param name="source">The <see cref="IPersistentWorkflowBlock" />.</param>
        protected override void OnPreBlockLoading(IPersistentWorkflowBlock source)
        {
            // The base handling runs first, and the dynamic ports are added afterwards.
            base.OnPreBlockLoading(source);
            var portDescriptors = new List<IPortDescriptor>();
            var properties = new List<BlockPropertyDescriptor>();
            // Only the persisted port identifiers are read here. Each matching port is recreated
            // with default properties, so the block owns every dynamic port named in the persisted
            // data before loading continues.
            for (var i = 0; i < source.Ports.Count; i++)
            {
                if (source.Ports[i].Identifier.StartsWith("DynamicOutPort_", StringComparison.Ordinal))
                {
                    var index = HumanCentricLightingBlock.ParseIndexFromDynamicIdentifier(source.Ports[i].Identifier);
                    // An index that already has a port on this block is skipped, so a port that is
                    // present is not added twice.
                    var portDescriptor = HumanCentricLightingBlock.CreateDynamicOutputPortDescriptor(index, "New Tab");

                    // add port when not existing
                    if (FindPortByIdentifier(portDescriptor.Identifier) == null)
                    {
                        portDescriptors.Add(portDescriptor);
                        properties.Add(HumanCentricLightingBlock.CreateDynamicPortMinValuePropertyDescriptor(index, "Min Value", 0.0));
                        properties.Add(HumanCentricLightingBlock.CreateDynamicPortMaxValuePropertyDescriptor(index, "Max Value", 100.0));
                        properties.Add(HumanCentricLightingBlock.CreateDynamicLineColorPropertyDescriptor(index, "Line Color", new ProPhotoColor(0, 0, 0)));
                        properties.Add(HumanCentricLightingBlock.CreateDynamicValuesPropertyDescriptor(index, "Values", new TimeValuePair[0]));
                    }
                }
            }

            // add ports
            if (portDescriptors.Count > 0)
            {
                AddPorts(CreateDesignTimePorts(portDescriptors));
                AddProperties(CreateDesignTimeProperties(properties));
            }
        }

        /// <summary>
        /// On property changed.
        /// </summary>
        /// <param name="property">The <see cref="IDesignTimeBlockProperty"/>.</param>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            // ReferenceEquals compares the descriptor against the static descriptor instances, not
            // by name. Any other property raises no event here.
            base.OnPropertyChanged(property);
            if (ReferenceEquals(property.Descriptor, HumanCentricLightingBlock.PropertyPositionLivePreview))
            {
                // Reads Value and casts it to double, so a value that is not a boxed double throws
                // InvalidCastException.
                PositionLivePreviewChanged?.Invoke(this, new ValueEventArgs<double>((double)property.Value));
            }
            else if (ReferenceEquals(property.Descriptor, HumanCentricLightingBlock.PropertyLivePreviewPlayerActive))
            {
                // The two boolean live-preview properties are read through GetValue and passed as
                // the event argument.
                LivePreviewPlayerActiveChanged?.Invoke(this, (bool)property.GetValue());
            }
            else if (ReferenceEquals(property.Descriptor, HumanCentricLightingBlock.PropertyEnableLivePreview))
            {
                LivePreviewEnabledChanged?.Invoke(this, (bool)property.GetValue());
            }
        }
    }
}

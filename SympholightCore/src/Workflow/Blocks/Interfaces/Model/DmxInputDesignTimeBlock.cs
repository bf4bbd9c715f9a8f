/*
 * Maintains a DMX receive block whose outputs grow and shrink with its number-of-outputs property.
 * Each output is one dynamic out port plus a pair of port-index and channel-index properties,
 * appended after the base ports and properties. The constructor records how many ports and
 * properties the base type created, so every dynamic item is addressed by its offset past those
 * counts. ChangeNumberOfOutputs trims or appends ports and property pairs together and gives each
 * new output the first unused DMX port and channel. OnPropertyChanged keeps each port's display
 * name in step with its two index values.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Interfaces.Dmx.Topology;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;
using SympholightCore.Workflow.Model.Blocks;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
	internal sealed class DmxInputDesignTimeBlock : TargetBasedDesignTimeBlock
	{
		/// <summary>
		/// Count of ports the base block type created; dynamic output ports start at this position
		/// in Ports.
		/// </summary>
		private readonly int _numberOfPorts;
        /// <summary>
        /// Count of base properties; output N's PortIndex/ChannelIndex pair sits at offsets 2(N-1)
        /// and 2(N-1)+1 past this position.
        /// </summary>
        private readonly int _numberOfProperties;

        private const string ChannelIndexPrefix = "ChannelIndex";
        private const string PortIndexPrefix = "PortIndex";

	    private readonly ISystemModel _systemModel;

	    /// <summary>
	    /// Starts at zero, so the constructor's first ChangeNumberOfOutputs call creates every
	    /// output.
	    /// </summary>
	    private int _numberOfOutputs;
		private const int PropertiesPerOutput = 2;

		public DmxInputDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, string hardwareId, double posX, double posY, Guid tabView, Guid blockId, ISystemModel systemModel, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
			: base(owner, DmxInputBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
            _systemModel = systemModel;
            _numberOfPorts = Ports.Count;
            _numberOfProperties = Properties.Count;

		    // Must run after both counts are taken, because it appends ports and properties that
		    // would otherwise be counted as base items.
		    ChangeNumberOfOutputs((int)GetPropertyValue<long, long>(DmxInputBlock.PropertyNumberOfOutputPorts));
        }

		#region TargetBasedDesignTimeBlock Overrides

		protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
		{
			base.OnPropertyChanged(property);

			if (property.Descriptor == DmxInputBlock.PropertyNumberOfOutputPorts)
            {  
				//A new number of outputs has been selected
				ChangeNumberOfOutputs((int)((IDesignTimeBlockProperty<long>)property).Value);
			}
			else if (property.Descriptor.Identifier.StartsWith(PortIndexPrefix, StringComparison.Ordinal))
            {
                var index = Properties.IndexOf(property);
                // Ensures the channel-index partner at index + 1 exists before it is read.
                if (Properties.Count >= index + 2) {
                    var portIndex = Properties[index] as IDesignTimeBlockProperty<long>;
                    var channelIndex = Properties[index + 1] as IDesignTimeBlockProperty<long>;
                    if (portIndex != null && channelIndex != null) {
                        // With 3 base properties and 2 base ports, PortIndex2 sits at index 5, so
                        // (5 - 3) / 2 = 1 and port 3 is renamed.
                        var portNumber = _numberOfPorts + (index - _numberOfProperties)/PropertiesPerOutput;
                        Ports[portNumber].DisplayName = $"Port {portIndex.Value} Channel {channelIndex.Value}";
                    }
                }
            }
            else if (property.Descriptor.Identifier.StartsWith(ChannelIndexPrefix, StringComparison.Ordinal))
            {
                var index = Properties.IndexOf(property);
                // The port-index partner sits just before the channel index, so index 0 has no
                // partner.
                if (index > 0) {
                    var portIndex = Properties[index-1] as IDesignTimeBlockProperty<long>;
                    var channelIndex = Properties[index] as IDesignTimeBlockProperty<long>;
                    if (portIndex != null && channelIndex != null) {
                        // Integer division maps a channel index to the same port as its partner:
                        // ChannelIndex2 at index 6 gives (6 - 3) / 2 = 1, again port 3.
                        var portNumber = _numberOfPorts + (index - _numberOfProperties) / PropertiesPerOutput;
                        Ports[portNumber].DisplayName = $"Port {portIndex.Value} Channel {channelIndex.Value}";
                    }
                }
            }

        }
		#endregion

		#region Private methods

		///<summary>
		///Method to change the number of output ports
		///</summary>
		///<param name="newNumberOfOutputs">New number of output ports that should result</param>
		///<returns>None</returns>
		private void ChangeNumberOfOutputs(int newNumberOfOutputs)
		{
            // Clamping keeps the removal arithmetic below from going negative.
            if (newNumberOfOutputs < 0)
            {
                newNumberOfOutputs = 0;
            }
			//Create a list to work with
			var properties = new List<IDesignTimeBlockProperty>(Properties);

			if (_numberOfOutputs > newNumberOfOutputs)
			{
                //The number of output ports has been reduced

                //Reduce the properties by removing the ones from the end of the properties list
                var propertiesToRemove = (_numberOfOutputs * PropertiesPerOutput) - (newNumberOfOutputs * PropertiesPerOutput);
				// Going from 3 outputs to 1 with 4 base properties removes 4 properties starting
				// at index 6, and 2 ports starting at 1 plus the base port count.
				var firstPropertyIndex = newNumberOfOutputs * PropertiesPerOutput + _numberOfProperties;

				properties.RemoveRange(firstPropertyIndex, propertiesToRemove);
				RemovePorts(newNumberOfOutputs + _numberOfPorts, _numberOfOutputs - newNumberOfOutputs);

				SetProperties(properties);
			}
			else if (_numberOfOutputs < newNumberOfOutputs)
			{
                // The number of outputs ports has been incremented

                // Create a set of used ports and channels
                var usedPorts = new HashSet<ulong>();
			    // Each existing pair is packed into one 64-bit key, port in the upper 32 bits and
			    // channel in the lower, so port 2 channel 5 becomes (2 << 32) | 5 and is skipped
			    // below.
			    for (int i = _numberOfProperties; i < properties.Count; i += PropertiesPerOutput) {
                    if (properties[i] is IDesignTimeBlockProperty<long> portIndex && properties[i + 1] is IDesignTimeBlockProperty<long> channelIndex) {
                        usedPorts.Add((((ulong)portIndex.Value << 32) | (uint)channelIndex.Value));
                    }
			    }

			    var newPorts = new List<IPortDescriptor>();
			    var newProperties = new List<BlockPropertyDescriptor>();

			    // Defaults to 16. It is replaced by the device's DMX master bus interface count
			    // when the target id parses as a Guid and the system model returns a device.
			    var maxPorts = 16;
			    if (Guid.TryParse(TargetId, out var id)) {
			        var sysDev = _systemModel.GetDevice(id);
			        if (sysDev != null) {
			            maxPorts = sysDev.GetInterfaces(DmxMasterBusInterface.Type).Count;
			        }
			    }

                // Add Properties and Ports
                for (int i = Ports.Count - _numberOfPorts; i < newNumberOfOutputs; i++) {
			        int newPort = 1;
			        int newChannel = 1;

			        var done = false;
			        // Scans ports 1 to maxPorts and channels 1 to 512 in order and takes the first
			        // free pair. The pair is recorded so later outputs in this loop get different
			        // ones; if none is free, the output keeps port 1 channel 1.
			        for (int port = 1; !done && port <= maxPorts; port++) {
			            for (int channel = 1; channel <= 512; channel++) {
			                if (!usedPorts.Contains(((ulong) port << 32) | (uint) channel)) {
			                    usedPorts.Add(((ulong) port << 32 | (uint) channel));
			                    newPort = port;
			                    newChannel = channel;
			                    done = true;
			                    break;
			                }
			            }
			        }

                    // The third output, for example, gets DmxOutput3, PortIndex3 and
                    // ChannelIndex3, and its port name shows the chosen pair.
                    newPorts.Add(new DynamicPortDescriptor("DmxOutput" + (i + 1), $"Port {newPort} Channel {newChannel}", PortDirection.Out, AllowedPortModes.Active, "Output port " + (i + 1), 1, 1, Int64BlockProperty.Type, DoubleBlockProperty.Type));
                    newProperties.Add(new Int64BlockPropertyDescriptor(PortIndexPrefix + (i + 1), "Port Index", newPort, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "DMX port to listen to", "Output port " + (i + 1)).AddAttributes(new BlockPropertyValueRangeAttribute(1L, (long)maxPorts)));
                    // The range allows 0, which the description maps to the DMX start byte,
                    // although the automatic search only assigns 1 to 512.
                    newProperties.Add(new Int64BlockPropertyDescriptor(ChannelIndexPrefix + (i + 1), "Channel Index", newChannel, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Mapped DMX channel index (0 = DMX start byte; 1-512: DMX channel)", "Output port " + (i + 1)).AddAttributes(new BlockPropertyValueRangeAttribute(0L, 512L)));
                }

				//Create the new output ports
				AddPorts(CreateDesignTimePorts(newPorts));

				//Add the new properties
				properties.AddRange(CreateDesignTimeProperties(newProperties));

				//Set new properties
				SetProperties(properties);
			}

			// Recorded even when the count is unchanged, so the next call compares against the
			// current size.
			_numberOfOutputs = newNumberOfOutputs;
		}
		#endregion
	}
}

/*
 * Keeps the Multi Delay block's design-time ports, interchangeable inputs and properties matched
 * to its TriggerIndices array. On each change it adds members for new indices and removes the
 * members of dropped ones. It then orders everything as the standard ports followed by each
 * point's group, in array order. When a point's StartedEnabled flag flips, it adds or removes that
 * point's Started port. A data type change on any port or property is passed on to the output and
 * to all value inputs. An input's display name is carried across a switch between port and
 * property mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	internal sealed class MultiDelayDesignTimeBlock : DesignTimeBlock
	{
		/// <summary>
		/// Holds an input's display name between the IsChanging and Changed callbacks of a mode
		/// switch; each entry is removed once it has been reapplied.
		/// </summary>
		private readonly Dictionary<object, string> _keepInputNamesMap;
		/// <summary>
		/// Snapshot of the ports present after base construction, taken before the trigger indices
		/// are set; reordering always puts these first.
		/// </summary>
		private readonly List<IDesignTimePort> _standardPorts;

		public MultiDelayDesignTimeBlock(
			IDesignTimeWorkflowModel owner, 
			double posX, 
			double posY, 
			Guid tabView, 
			Guid blockId,
			WorkflowScheduleModes scheduleMode, 
			Guid scheduleInstance)
			: base(owner, MultiDelayBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80.0)
		{
			_standardPorts = new List<IDesignTimePort>(Ports);
			_keepInputNamesMap = new Dictionary<object, string>();
			// Initial trigger points 0, 1 and 2.
			SetPropertyValue(MultiDelayBlock.TriggerIndices, new[] { 0, 1 ,2});
		}

		protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
		{
			base.OnPropertyChanged(property);

			if (property.Descriptor == MultiDelayBlock.TriggerIndices)
			{
				CreateAndRemoveTriggerIos(((IntArrayDesignTimeBlockProperty) property).Value);
			}
			else if (property.Descriptor.Identifier.StartsWith(MultiDelayBlock.StartedEnabledIndexPrefix, StringComparison.Ordinal))
			{
				// The suffix is the point index as text, for example "2" for StartedEnabled2; the
				// removal branch uses it to name the Started2 port.
				var identifierPostfix = property.Descriptor.Identifier.Substring(MultiDelayBlock.StartedEnabledIndexPrefix.Length);

				if (((BoolDesignTimeBlockProperty)property).Value)
				{
					var index = int.Parse(identifierPostfix);

					var holdTimeInput = FindInputByIdentifier(MultiDelayBlock.CreateHoldTimeInputDescriptorIdentifier(index));
					// Reuses the delay input's display name without the " Delay" postfix. A delay
					// named "Ramp Delay" gives a Started port named "Ramp Started", and a name
					// without the postfix is used whole.
					var name = holdTimeInput.Displayname.EndsWith(MultiDelayBlock.HoldTimeDisplayNamePostfix, StringComparison.Ordinal)
						? holdTimeInput.Displayname.Substring(0, holdTimeInput.Displayname.Length - MultiDelayBlock.HoldTimeDisplayNamePostfix.Length)
						: holdTimeInput.Displayname;
					var newPortDescriptor = MultiDelayBlock.CreateStartedPortDescriptor(index, name);

					var newPortList = CreateDesignTimePorts(new List<IPortDescriptor> { newPortDescriptor });
					bool added = false;

					// Inserts the new port before the first Started port with a higher index,
					// which keeps Started ports sorted. Enabling 1 while Started0 and Started2
					// exist places it before Started2; if no higher index exists, the port is
					// appended.
					for (var i = 0; i < Ports.Count; ++i)
					{
						if (Ports[i].PortDescriptor.Identifier.StartsWith(MultiDelayBlock.StartedIndexPrefix, StringComparison.Ordinal))
						{
							var temp = Ports[i].PortDescriptor.Identifier.Substring(MultiDelayBlock.StartedIndexPrefix.Length);
							var portIndex = int.Parse(temp);
							if (portIndex > index)
							{
								InsertPort(i, newPortList[0]);
								added = true;
								break;
							}
						}
					}

					if (!added)
					{
						AddPorts(newPortList);
					}
				}
				else
				{
					// Disabling removes the Started port with the same index.
					var toRemove = GetPort(MultiDelayBlock.StartedIndexPrefix + identifierPostfix);
					RemovePorts(new List<IDesignTimePort>() { toRemove });
				}
			}
		}

		protected override void OnPortDataTypeChanged(IDesignTimeDataPort port)
		{
			base.OnPortDataTypeChanged(port);
			// Changing any one of these makes the output and every value input take the new type.
			ChangeValueDataType(port.CurrentDataType);
		}

		protected override void OnPropertyDataTypeChanged(IDesignTimeBlockProperty property)
		{
			base.OnPropertyDataTypeChanged(property);
			ChangeValueDataType(property.CurrentDataType);
		}

		protected override void OnInterchangeableInputTypeIsChanging(IDesignTimeInterchangeableInput interchangeableInput, object newValue)
		{
			base.OnInterchangeableInputTypeIsChanging(interchangeableInput, newValue);
			// Records the current name so it can be reapplied to the new content once the switch
			// completes.
			_keepInputNamesMap[interchangeableInput] = interchangeableInput.Displayname;
		}

		protected override void OnInterchangeableInputTypeChanged(IDesignTimeInterchangeableInput interchangeableInput, IInterchangeableInputContent oldContent)
		{
			base.OnInterchangeableInputTypeChanged(interchangeableInput, oldContent);
			string dName;

			if (_keepInputNamesMap.TryGetValue(interchangeableInput, out dName))
			{
				interchangeableInput.CurrentContent.DisplayName = dName;
				_keepInputNamesMap.Remove(interchangeableInput);
			}
		}

		private void ChangeValueDataType(IBlockDataType newType)
		{
			// Sets the output port first, then updates each value input through whichever content
			// it currently shows, port or property.
			var valuePort = (IDesignTimeDataPort)GetPort(MultiDelayBlock.ValueOutPort);
			valuePort.CurrentDataType = newType;

			for (int i = 0; i < InterchangeableInputs.Count; ++i)
			{
				var interchangeableInput = InterchangeableInputs[i];

				if (interchangeableInput.InputDescriptor.Identifier.StartsWith(MultiDelayBlock.InputValueIndexPrefix, StringComparison.Ordinal))
				{
					if (interchangeableInput.CurrentContentType == InterchangeableInputType.Port)
					{
						((IDesignTimeDataPort)interchangeableInput.CurrentContent).CurrentDataType = newType;
					}
					else
					{
						((IDesignTimeBlockProperty)interchangeableInput.CurrentContent).CurrentDataType = newType;
					}
				}
			}
		}

		private void CreateAndRemoveTriggerIos(IReadOnlyList<int> triggerIndices)
		{
			var newPoints = new List<int>();
			var removedPoints = new List<int>();

			// First pass: collect listed indices that have no HoldTime input yet; a point's
			// HoldTime input stands for its whole group.
			for (int i = 0; i < triggerIndices.Count; ++i)
			{
				var found = false;

				for (int j = 0; j < InterchangeableInputs.Count; ++j)
				{
					if (InterchangeableInputs[j].Identifier.StartsWith(MultiDelayBlock.HoldTimeIndexPrefix, StringComparison.Ordinal))
					{
						var index = MultiDelayBlock.GetIndexFromHoldTimeInputDescriptorIdentifier(InterchangeableInputs[j].Identifier);

						if (index == triggerIndices[i])
						{
							found = true;
							break;
						}
					}
				}

				if (!found)
				{
					newPoints.Add(triggerIndices[i]);
				}
			}

			// Second pass: collect indices of existing HoldTime inputs that are no longer listed.
			for (int i = 0; i < InterchangeableInputs.Count; ++i)
			{
				if (InterchangeableInputs[i].Identifier.StartsWith(MultiDelayBlock.HoldTimeIndexPrefix, StringComparison.Ordinal))
				{
					var index = MultiDelayBlock.GetIndexFromHoldTimeInputDescriptorIdentifier(InterchangeableInputs[i].Identifier);

					if (!triggerIndices.Contains(index))
					{
						removedPoints.Add(index);
					}
				}
			}

			// Removal runs before addition. Each dropped point loses its State and Started ports,
			// both inputs and its StartedEnabled property.
			if (removedPoints.Count > 0)
			{
				var toRemovePorts = new List<IDesignTimePort>();
				var toRemoveInputs = new List<IDesignTimeInterchangeableInput>();
				var toRemoveProperties = new List<IDesignTimeBlockProperty>();

				for (int i = 0; i < removedPoints.Count; ++i)
				{
					toRemovePorts.Add(FindPortByIdentifier(MultiDelayBlock.CreateStatePortDescriptorIdentifier(removedPoints[i])));
					toRemovePorts.Add(FindPortByIdentifier(MultiDelayBlock.CreateStartedPortDescriptorIdentifier(removedPoints[i])));
					toRemoveInputs.Add(FindInputByIdentifier(MultiDelayBlock.CreateHoldTimeInputDescriptorIdentifier(removedPoints[i])));
					toRemoveInputs.Add(FindInputByIdentifier(MultiDelayBlock.CreateValueInputDescriptorIdentifier(removedPoints[i])));
					toRemoveProperties.Add(FindPropertyByIdentifier(MultiDelayBlock.CreateStartedEnabledPropertyDescriptorIdentifier(removedPoints[i])));
				}

				RemovePorts(toRemovePorts);
				RemoveInterchangeableInputs(toRemoveInputs);
				RemoveProperties(toRemoveProperties);
			}

			if (newPoints.Count > 0)
			{
				var addPortDescriptors = new List<IPortDescriptor>();
				var addInterchangeableInputs = new List<InterchangeableInputDescriptor>();
				var addProperties = new List<BlockPropertyDescriptor>();

				// Each new point gets State and Started ports, delay and value inputs and a
				// StartedEnabled property; the Started port is first named "T" plus the index.
				for (int i = 0; i < newPoints.Count; ++i)
				{
					addPortDescriptors.Add(MultiDelayBlock.CreateStatePortDescriptor(newPoints[i]));
					addPortDescriptors.Add(MultiDelayBlock.CreateStartedPortDescriptor(newPoints[i], "T" + newPoints[i]));
					addInterchangeableInputs.Add(MultiDelayBlock.CreateHoldTimeInputDescriptor(newPoints[i]));
					addInterchangeableInputs.Add(MultiDelayBlock.CreateValueInputDescriptor(newPoints[i]));
					addProperties.Add(MultiDelayBlock.CreateStartedEndabledPropertyDescriptor(newPoints[i]));
				}

				var addPorts = CreateDesignTimePorts(addPortDescriptors);
				AddPorts(addPorts);
				var addInputs = CreateDesignTimeInterchangableInputs(addInterchangeableInputs);
				AddInterchangeableInputs(addInputs);
				var newProps = CreateDesignTimeProperties(addProperties);
				AddProperties(newProps);
			}

			// Keyed by position i in triggerIndices rather than by index, so the loop over 0 to
			// Count-1 below follows array order. Indices {2, 0} put T2's group before T0's.
			var triggers = new Dictionary<int, Tuple<List<IDesignTimePort>, List<IDesignTimeInterchangeableInput>>>();

			for (int i = 0; i < triggerIndices.Count; ++i)
			{
				var index = triggerIndices[i];

				var pair = new Tuple<List<IDesignTimePort>, List<IDesignTimeInterchangeableInput>>(new List<IDesignTimePort>(), new List<IDesignTimeInterchangeableInput>());
				triggers[i] = pair;

				var stateDescriptor = FindPortByIdentifier(MultiDelayBlock.CreateStatePortDescriptorIdentifier(index));
				var startDescriptor = FindPortByIdentifier(MultiDelayBlock.CreateStartedPortDescriptorIdentifier(index));
				var holdTimeInput = FindInputByIdentifier(MultiDelayBlock.CreateHoldTimeInputDescriptorIdentifier(index));
				var valueInput = FindInputByIdentifier(MultiDelayBlock.CreateValueInputDescriptorIdentifier(index));

				// The null checks skip absent members, such as a Started port whose StartedEnabled
				// flag is false.
				if (stateDescriptor != null)
				{
					pair.Item1.Add(stateDescriptor);
				}

				if (startDescriptor != null)
				{
					pair.Item1.Add(startDescriptor);
				}

				if (holdTimeInput != null)
				{
					pair.Item2.Add(holdTimeInput);
				}

				if (valueInput != null)
				{
					pair.Item2.Add(valueInput);
				}
			}

			// Final order is the standard ports, then State before Started for each point; within
			// each point, the delay input comes before the value input.
			var order = new List<IDesignTimePort>(_standardPorts);
			var inputOrder = new List<IDesignTimeInterchangeableInput>();

			for (int i = 0; i < triggers.Count; ++i)
			{
				var tuple = triggers[i];
				order.AddRange(tuple.Item1);
				inputOrder.AddRange(tuple.Item2);
			}

			ChangePortOrder(order);
			ChangeInterchangeableInputOrder(inputOrder);
		}
	}
}

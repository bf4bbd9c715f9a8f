/*
 * Models the design-time side of a block that outputs a fixed value when one of its event inputs
 * fires; the factory creates the block and the block rebuilds its ports and properties whenever
 * the output data type or the input count changes. With Bool, the block has two event inputs, True
 * and False, and a Bool Result output. With String or Double, an input-count property sets how
 * many value properties exist, with one event input each, plus a Result output of that type. The
 * constructor snapshots the base ports and properties before building the first layout.
 * SetPortsInternal swaps in each new port list while carrying wires and signal flags over to
 * replacement ports that keep an identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Scripting.Compatibility;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	internal sealed class EventToValueDesignTimeBlockFactory : DesignTimeBlockFactory
	{
		/// <summary>
		/// The constructor is private, so this shared instance is the only way the factory is
		/// obtained.
		/// </summary>
		public static EventToValueDesignTimeBlockFactory Instance = new EventToValueDesignTimeBlockFactory();

		private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
			"Data",
			"Event To Value",
			30,
			6,
			string.Empty,
			"Use this block if you want to output statically defined values on a event.",
			true,
			true,
			false);
	    
	    private EventToValueDesignTimeBlockFactory() : base(EventToValueBlock.Type, _hierarchyElement)
        {
        }

        public override bool CreatesInstanceBasedBlocks
        {
            get { return false; }
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner,
            string targetId,
            double posX, 
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes mode, Guid scheduleInstance)
		{
			// targetId is not passed on; the block is built only from owner, position, tab, id and
			// schedule values.
			return new EventToValueDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance);
		}
	}

	internal class EventToValueDesignTimeBlock : DesignTimeBlock
	{
		/// <summary>
		/// Event input ports for the String and Double layouts, kept index-aligned with
		/// _valueProperties so that both can be trimmed with one start index; in the Bool layout
		/// this list stays empty.
		/// </summary>
		private readonly List<IDesignTimePort> _eventInPorts = new List<IDesignTimePort>();
		private readonly List<IDesignTimeBlockProperty> _valueProperties = new List<IDesignTimeBlockProperty>();

		private const string _outPortName = "Result";
		/// <summary>
		/// Snapshots taken in the constructor before any dynamic port or property is added; every
		/// rebuild starts from these lists and appends to them.
		/// </summary>
		private readonly List<IDesignTimePort> _standardPorts;
		private readonly List<IDesignTimeBlockProperty> _standardProperties;

		public EventToValueDesignTimeBlock(IDesignTimeWorkflowModel owner,
            double posX, 
            double posY, 
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode, Guid scheduleInstance) :
			base(
			owner,
			EventToValueBlock.Type,
			posX,
			posY,
			tabView,
			blockId,
			scheduleMode, scheduleInstance,
			80d)
		{
			// Copied before HandleOutputDataTypeChanged runs, so the snapshots hold only what the
			// base constructor created.
			_standardPorts = new List<IDesignTimePort>(Ports);
			_standardProperties = new List<IDesignTimeBlockProperty>(Properties);
		
			var outputDataTypeProperty = (StringDesignTimeBlockProperty)GetProperty<string, string>(EventToValueBlock.OutputDataTypesProperty);
			// Only these three type names are handled by the rebuild methods below; any other name
			// yields no output port and no value properties.
			outputDataTypeProperty.SetAvailableValues(BoolDataType.Instance.Name, StringDataType.Instance.Name, DoubleDataType.Instance.Name);
			// The data type cannot be cleared, because every rebuild compares its value against
			// the known type names.
			outputDataTypeProperty.CanUnsetValue = false;
			this.HandleOutputDataTypeChanged(outputDataTypeProperty);
		}

		protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
		{
			base.OnPropertyChanged(property);

			if (property.Descriptor == EventToValueBlock.OutputDataTypesProperty)
			{
				this.HandleOutputDataTypeChanged(property as StringDesignTimeBlockProperty);
			}
			else if (property.Descriptor == EventToValueBlock.InputCountProperty)
			{
				// The count is stored as a long and narrowed to int before it is used as a list
				// size.
				var count = (int)(property as IDesignTimeBlockProperty<long>).Value;
				var curDataType = this.GetPropertyValue<string, string>(EventToValueBlock.OutputDataTypesProperty);

				this.HandleNumberOfInputsChanged(count, curDataType);
			}
			else if (EventToValueBlock.IsValuePropertiesPrefix(property.Identifier))
			{
				var id = EventToValueBlock.GetIdFromIdentifier(property.Identifier);
				// A negative id is skipped, leaving the ports unchanged.
				if (id >= 0)
				{
					var inPort = this.GetPort(EventToValueBlock.CreateInputPortIdentifier(id));
					if (inPort != null)
					{
						inPort.DisplayName = CreatePortNameFromProperty(property);
					}
				}
			}
		}

		/// <summary>
		/// For example, a numeric value 3 gives the label "3", while a string value "" falls back
		/// to the property's display name.
		/// </summary>
		private static string CreatePortNameFromProperty(IDesignTimeBlockProperty property)
		{
			var valueAsString = property.Value.ToString();
			if (string.IsNullOrEmpty(valueAsString))
			{
				return property.DisplayName;
			}

			return valueAsString;
		}

		/// <summary>
		/// Rebuilds the String or Double layout for the given count, keeping existing value
		/// properties and input ports and only trimming or appending at the end. The Result port is
		/// recreated on each call, and SetPortsInternal then carries its wires over. A count of
		/// zero or less throws.
		/// </summary>
		private void HandleNumberOfInputsChanged(int count, string curDataType)
		{
			if (count <= 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			var newPorts = new List<IDesignTimePort>(_standardPorts);

			if (_valueProperties.Count > count)
			{
				// remove elements
				var numToRemove = _valueProperties.Count - count;
				// Example: with 5 values and a count of 3, numToRemove is 2 and startIdx is 3, so
				// indices 3 and 4 leave both lists.
				var startIdx = _valueProperties.Count - numToRemove;
				_valueProperties.RemoveRange(startIdx, numToRemove);
				_eventInPorts.RemoveRange(startIdx, numToRemove);

				if (string.Equals(DoubleDataType.Instance.Name, curDataType, StringComparison.Ordinal))
				{
					newPorts.AddRange(
						CreateDesignTimePorts(
							new List<IPortDescriptor>
							{
								new DoublePortDescriptor("Output", _outPortName, PortDirection.Out, AllowedPortModes.Both),
							}));
				}
				else if (string.Equals(StringDataType.Instance.Name, curDataType, StringComparison.Ordinal))
				{
					newPorts.AddRange(
						CreateDesignTimePorts(
							new List<IPortDescriptor>
							{
								new StringPortDescriptor("Output", _outPortName, PortDirection.Out, AllowedPortModes.Both),
							}));
				}
			}
			else
			{
				// add new elements
				var numToAdd = count - _valueProperties.Count;
				// New ids continue after the existing ones, so ports that already exist keep their
				// identifiers and wires.
				var offset = _valueProperties.Count;

				IList<IDesignTimeBlockProperty> newValueProperties = new List<IDesignTimeBlockProperty>();
				if (string.Equals(DoubleDataType.Instance.Name, curDataType, StringComparison.Ordinal))
				{
					newValueProperties = this.CreateNumericValuePropertyDescriptors(numToAdd, offset);
					newPorts.AddRange(
						CreateDesignTimePorts(
							new List<IPortDescriptor>
							{
								new DoublePortDescriptor("Output", _outPortName, PortDirection.Out, AllowedPortModes.Both),
							}));
				}
				else if (string.Equals(StringDataType.Instance.Name, curDataType, StringComparison.Ordinal))
				{
					newValueProperties = this.CreateStringValuePropertyDescriptors(numToAdd, offset);
					newPorts.AddRange(
						CreateDesignTimePorts(
							new List<IPortDescriptor>
							{
								new StringPortDescriptor("Output", _outPortName, PortDirection.Out, AllowedPortModes.Both),
							}));
				}

				_valueProperties.AddRange(newValueProperties);

				var portNames = new string[newValueProperties.Count];
				for (var i = 0; i < newValueProperties.Count; i++)
				{
					portNames[i] = CreatePortNameFromProperty(newValueProperties[i]);
				}

				var inPorts = this.CreateInputPorts(offset, portNames);

				_eventInPorts.AddRange(inPorts);
			}

			// The final order is the standard properties, then the input count, then the values in
			// id order.
			var newProps = new List<IDesignTimeBlockProperty>(_standardProperties);
			newProps.Add(this.GetProperty<long, long>(EventToValueBlock.InputCountProperty));
			newProps.AddRange(_valueProperties);
			this.SetProperties(newProps);

			// Event inputs come after the Result port.
			newPorts.AddRange(_eventInPorts);
			this.SetPortsInternal(newPorts);
		}

		private IList<IDesignTimeBlockProperty> CreateStringValuePropertyDescriptors(int count, int offset)
		{
			var valueProperties = new List<IDesignTimeBlockProperty>(count);
			for (var i = 0; i < count; i++)
			{
				// Example: id 0 gives "A", id 25 gives "Z", id 26 gives "AA", id 27 gives "BB" and
				// id 52 gives "AAA".
				var value = offset + i;
				// A-Z, AA-ZZ, ...
				var name = new string((char)('A' + (value % 26)), (value / 26) + 1);

				valueProperties.Add(EventToValueBlock.CreateStringValueProperty(value, this, name));
			}

			return valueProperties;
		}

		private IList<IDesignTimeBlockProperty> CreateNumericValuePropertyDescriptors(int count, int offset)
		{
			var valueProperties = new List<IDesignTimeBlockProperty>(count);
			for (var i = 0; i < count; i++)
			{
				var value = offset + i;
				// Each id is passed together with id + 1, so an offset of 2 and a count of 2 give
				// ids 2 and 3 paired with 3 and 4.
				valueProperties.Add(EventToValueBlock.CreateNumberValueProperty(value, this, value + 1));
			}

			return valueProperties;
		}

		/// <summary>
		/// Switches the block to the layout of the chosen data type, starting from an empty set of
		/// value properties and event inputs. A null property throws.
		/// </summary>
		private void HandleOutputDataTypeChanged(StringDesignTimeBlockProperty property)
		{
			if (property == null)
			{
				throw new ArgumentNullException("property");
			}

			// Because both lists are emptied first, the later HandleNumberOfInputsChanged call
			// takes its add branch from offset 0 and recreates every value and input.
			_eventInPorts.Clear();
			RemoveAllValueProperties();
			
			if (string.Equals(BoolDataType.Instance.Name, property.Value, StringComparison.Ordinal))
			{
				this.RemoveInputCountProperty();

				var newPorts = new List<IDesignTimePort>(_standardPorts);
				// The Bool inputs get ids 0 and 1, labelled "True" and "False".
				newPorts.AddRange(this.CreateInputPorts(0, bool.TrueString, bool.FalseString));
				newPorts.AddRange(CreateDesignTimePorts(
					new List<IPortDescriptor>
					{
						new BoolPortDescriptor("Output", _outPortName, PortDirection.Out, AllowedPortModes.Both),
					}));
				this.SetPortsInternal(newPorts);
			}
			else
			{
				// When switching between String and Double, an existing input count is kept, so
				// its value survives the change.
				this.CreateInputCountProperty();
				var inputCount = (int)this.GetPropertyValue<long, long>(EventToValueBlock.InputCountProperty);

				this.HandleNumberOfInputsChanged(inputCount, property.Value);
			}
		}

		private void RemoveAllValueProperties()
		{
			// The local list is cleared only afterwards, because the same list instance is what
			// gets passed for removal.
			this.RemoveProperties(_valueProperties);
			_valueProperties.Clear();
		}

		private void CreateInputCountProperty()
		{
			var inputCountProperty = this.GetProperty<long, long>(EventToValueBlock.InputCountProperty);
			// The property is added only when it is absent, which avoids duplicating it.
			if (inputCountProperty == null)
			{
				var newProperties = new List<IDesignTimeBlockProperty>(Properties);
				newProperties.AddRange(CreateDesignTimeProperties(new List<BlockPropertyDescriptor>
				                                                  {
					                                                  EventToValueBlock.InputCountProperty,
				                                                  }));
				this.SetProperties(newProperties);
			}
		}

		private void RemoveInputCountProperty()
		{
			var inputCountProperty = this.Properties.FirstOrDefault(x => x.Descriptor == EventToValueBlock.InputCountProperty);
			if (inputCountProperty != null)
			{
				this.RemoveProperties(new List<IDesignTimeBlockProperty> { inputCountProperty });
				// Dropping the value list here means no stale value properties remain once the
				// Bool layout has no count.
				_valueProperties.Clear();
			}
		}

		private IList<IDesignTimePort> CreateInputPorts(int offset, params string[] portNames)
		{
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			var portDesc = new List<IPortDescriptor>(portNames.Length);
			int id = 0;
			foreach (var portName in portNames)
			{
				// Identifiers run from the offset: offset 2 with names "C" and "D" gives ids 2 and
				// 3.
				portDesc.Add(new EventInPortDescriptor(EventToValueBlock.CreateInputPortIdentifier(offset + id++), portName));
			}

			return this.CreateDesignTimePorts(portDesc);
		}

		/// <summary>
		/// Set ports, but keep connection wires.
		/// </summary>
		private void SetPortsInternal(IList<IDesignTimePort> newPorts)
		{
			// Wires, signal flags and port state are saved only for replacement ports, meaning new
			// instances whose identifier matches a current port. Instances already on the block
			// are not saved, and a new identifier has nothing to save.
			var persistedPorts = new List<PersistentWorkflowPort>();
			var persistedSignalFlags = new List<PersistentWorkflowSignalFlag>();
			var persistedConnections = new List<PersistentWorkflowConnection>();

			// save state that will be overwritten by SetPorts
			foreach (var port in newPorts)
			{
				if (!this.Ports.Contains(port))
				{
					// is a new port ... check if it already is there
					var curPort = this.FindPortByIdentifier(port.Identifier);
					if (curPort != null)
					{
						// it is changed ... save state that will be overwritten by set port
						persistedPorts.Add(PersistentModelWriter.SavePersistentPort(curPort));

						foreach (var flag in curPort.SignalFlags)
						{
							var signalFlag = curPort.GetSignalFlag(flag);
							if (signalFlag != null)
							{
								persistedSignalFlags.Add(PersistentModelWriter.SavePersistentSignalFlag(signalFlag));
							}
						}

						if (curPort.IsConnected)
						{
							foreach (var connection in curPort.Connections)
							{
								persistedConnections.Add(PersistentModelWriter.SavePersistentConnection(connection));
							}
						}
					}
				}
			}

			// Now set the new ports on this block.
			// This will delete the connections!
			this.SetPorts(newPorts);

			// now load connections that were deleted
			// restore persisted signal flags that were deleted by design time block SetPorst again
			foreach (var persistedSignalFlag in persistedSignalFlags.Where(persistentSignalFlag => Owner.GetSignalFlag(persistentSignalFlag.Id) == null))
			{
				// Only flags the owner no longer has are reloaded. An empty port list is passed
				// because ports are attached below.
				PersistentModelReader.LoadPersistentSignalFlag(Owner, persistedSignalFlag, new List<IDesignTimePort>());
				// we do not notify as we do not have any ports to be connected, yet
			}

			// recreate connections that were deleted
			foreach (var persistedConnection in persistedConnections)
			{
				// An empty flag id marks a direct wire between two ports instead of a wire through
				// a signal flag.
				if (persistedConnection.SignalFlagId == Guid.Empty)
				{
					// This is a direct connection
					var inBlock = Owner.FindBlockByBlockId(persistedConnection.OutBlockId);
					var outPort = inBlock != null
						? inBlock.FindPortByIdentifier(persistedConnection.OutPortIdentifier)
						: null;

					var outBlock = Owner.FindBlockByBlockId(persistedConnection.InBlockId);
					var inPort = outBlock != null 
						? outBlock.FindPortByIdentifier(persistedConnection.InPortIdentifier) 
						: null;

					// A wire is restored only when both ends still exist and can connect;
					// otherwise it is dropped, for example when a port changed type.
					if (outPort != null && inPort != null && outPort.CheckConnect(inPort) == Connectable.Yes)
					{
						var conn = outPort.Connect(inPort);
						if (conn != null)
						{
							// restore previous color
							if (persistedConnection.Color != null)
							{
								// The saved color is reapplied so that a restored wire looks as it
								// did before.
								conn.Color = new ProPhotoColor(persistedConnection.Color);
							}
						}

					}
				}
				else
				{
					// Signal Flag connection, add both ports if they are now free
					var flag = Owner.GetSignalFlag(persistedConnection.SignalFlagId);
					// If the flag is gone, the connection is not restored.
					if (flag != null)
					{
						var outBlock = Owner.FindBlockByBlockId(persistedConnection.OutBlockId);
						var outPort = outBlock != null ? outBlock.FindPortByIdentifier(persistedConnection.OutPortIdentifier) : null;

						var inBlock = Owner.FindBlockByBlockId(persistedConnection.InBlockId);
						var inPort = inBlock != null 
							? inBlock.FindPortByIdentifier(persistedConnection.InPortIdentifier) 
							: null;
						if (outPort != null && inPort != null)
						{
							// The Contains checks keep the flag from being registered twice on a
							// port that already has it.
							if (outPort.CheckConnect(inPort) == Connectable.Yes)
							{
								if (!flag.Ports.Contains(outPort))
								{
									flag.AddPort(outPort);
								}

								if (!outPort.SignalFlags.Contains(persistedConnection.SignalFlagId))
								{
									outPort.AddSignalFlag(persistedConnection.SignalFlagId);
								}

								if (!inPort.SignalFlags.Contains(persistedConnection.SignalFlagId))
								{
									inPort.AddSignalFlag(persistedConnection.SignalFlagId);
								}
							}
						}
					}
				}
			}

			// restore signal flags for output ports if applicable
			foreach (var persistedPort in persistedPorts)
			{
				// For output ports with saved flags that are not connected again, only the first
				// saved flag is reattached.
				var curPort = this.FindPortByIdentifier(persistedPort.Identifier);
				if (curPort.Direction == PortDirection.Out)
				{
					// set the signal flag
					var flags = persistedPort.SignalFlags;
					if (flags != null && flags.Count > 0 && !curPort.IsConnected)
					{
						var flag = Owner.GetSignalFlag(persistedPort.SignalFlags[0]);

						if (!flag.Ports.Contains(curPort))
						{
							flag.AddPort(curPort);
						}

						if (!curPort.SignalFlags.Contains(persistedPort.SignalFlags[0]))
						{
							curPort.AddSignalFlag(persistedPort.SignalFlags[0]);
						}
					}
				}
			}
		}
	}

}

/*
 * Design-time data ports. Each holds a current data type chosen from its descriptor's list, a port
 * mode and a runtime value shown in the editor. Changing the type drops all connections and
 * restores only those that are still compatible, keeping their signal flag ids. Loading from
 * persistence checks the port class, applies the stored mode and picks the stored type by name,
 * and connection checks add data type compatibility to the base port rules.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.EventArgs;
using log4net;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Model
{
	public abstract class DesignTimeDataPort : DesignTimePort, IDesignTimeDataPort
	{
		private PortMode _currentPortMode;
		private IBlockDataType _currentDataType;
		private object _value;

		public event EventHandler<ValueChangedEventArgs<IBlockDataType>> DataTypeChanged;
		public event EventHandler<ValueChangedEventArgs<PortMode>> PortModeChanged;
		public event EventHandler<ValueChangedEventArgs<object>> ValueChanged;
		public event EventHandler<ValueChangedEventArgs<object>> EditValueChanged;

		protected DesignTimeDataPort(DataPortDescriptor portDescriptor, IDesignTimeBlock owner)
			: base(portDescriptor, owner)
		{
			PortDescriptor = portDescriptor;

			// Inputs start passive and outputs start active when the descriptor allows it,
			// otherwise they take the other mode; a direction carrying both flags takes the output
			// branch.
			if (portDescriptor.Direction == PortDirection.In)
			{
				_currentPortMode = portDescriptor.PortModes.HasFlag(AllowedPortModes.Passive)
					? PortMode.Passive
					: PortMode.Active;
			}
			else
			{
				_currentPortMode = portDescriptor.PortModes.HasFlag(AllowedPortModes.Active)
					? PortMode.Active
					: PortMode.Passive;
			}

			// Goes through the setter, so a descriptor default that is missing from DataTypes
			// leaves the type null.
			CurrentDataType = portDescriptor.DataType;
			EnableDynamicDataTypeChange = true;
		}

		public DataPortDescriptor PortDescriptor { get; }

		public object CurrentRuntimeValue
		{
			get { return _value; }
			set
			{
				// Comparison is by reference: two separately boxed 5s differ, so ValueChanged
				// still fires.
				if (value == _value)
				{
					return;
				}

				var orgValue = _value;
				_value = value;

				ValueChanged?.Invoke(this,
					new ValueChangedEventArgs<object>(orgValue, _value));
			}
		}

		public bool EnableDynamicDataTypeChange { get; set; }

		public IBlockDataType CurrentDataType
		{
			get { return _currentDataType; }
			set
			{
				if (value == _currentDataType)
				{
					return;
				}

				// Only types listed by the descriptor are accepted; any other type is ignored
				// without notice.
				foreach (var descriptorDataType in PortDescriptor.DataTypes)
				{
					if (!Equals(descriptorDataType, value))
					{
						continue;
					}

					// Connections is copied before Disconnect so the former partners are still
					// known when TryReconnect checks them against the new type; incompatible ones
					// stay dropped.
					var connections = new List<IDesignTimeConnection>(Connections);
					Disconnect();
					this.ChangeProperty(ref _currentDataType, DataTypeChanged, value);
					TryReconnect(connections);

					// In silent update the new type is kept, but the model is not marked dirty.
					if (Owner.Owner.SilentUpdate)
					{
						break;
					}

					Owner.Owner.IsDirty = true;
					return;
				}
			}
		}

		public PortMode CurrentPortMode
		{
			get { return _currentPortMode; }
			set
			{
				if (value == _currentPortMode)
				{
					return;
				}

				// Relies on PortMode values matching the AllowedPortModes flags; a mode the
				// descriptor does not allow is dropped without notice.
				if (!PortDescriptor.PortModes.HasFlag((AllowedPortModes)value))
				{
					return;
				}

				this.ChangeProperty(ref _currentPortMode, PortModeChanged, value);

				if (!Owner.Owner.SilentUpdate)
				{
					Owner.Owner.IsDirty = true;
				}
			}
		}

		IBlockDataType[] IDesignTimeDataTypeChangable.AvailableDataTypes
		{
			get
			{
				return PortDescriptor.DataTypes;
			}
		}

		public override bool LoadPersistentPort(IPersistentWorkflowPort source, ILog logTarget = null)
		{
			if (logTarget == null)
			{
				logTarget = Owner.Owner.Log;
			}
			var isLoaded = base.LoadPersistentPort(source, logTarget);

			if (!isLoaded)
			{
				return false;
			}

			// This placeholder is used only in the log messages below.
			var displayName = string.IsNullOrEmpty(source.DisplayName)
				? "NullOrEmpty"
				: source.DisplayName;

			if (source.Type != PortClass.DataPort)
			{
				logTarget.ErrorFormat(
					"Port with Identifier '{0}' and DisplayName '{1}' has invalid Type: {2}",
					source.Identifier, displayName, source.Type);
				return false;
			}

			// A stored mode that the descriptor disallows is ignored by the setter, and loading
			// still succeeds.
			CurrentPortMode = source.Mode;


			// Types are matched by name; a stored name missing from the descriptor list fails the
			// load after the valid names are logged.
			if (source.ValueType != CurrentDataType.Name)
			{
				foreach (var dataType in PortDescriptor.DataTypes)
				{
					if (source.ValueType == dataType.Name)
					{
						CurrentDataType = dataType;
						return true;
					}
				}
				logTarget.ErrorFormat(
					"Port with Identifier '{0}' and DisplayName '{1}' has invalid Type: {2}. Valid Types are: {3}",
					source.Identifier, displayName, source.ValueType, BlockDataTypesToString(PortDescriptor.DataTypes));
				return false;
			}

			return true;
		}

		public bool RequestTypeChange(IBlockDataType newType)
		{
			// Unlike the setter, this reports whether the type was accepted, and it refuses every
			// change while dynamic type changes are disabled.
			if (!EnableDynamicDataTypeChange)
			{
				return false;
			}

			var typeFound = false;
			for (var i = 0; i < PortDescriptor.DataTypes.Length; i++)
			{
				var dataType = PortDescriptor.DataTypes[i];
				if (!Equals(dataType, newType))
				{
					continue;
				}

				typeFound = true;
				break;
			}

			if (typeFound)
			{
				CurrentDataType = newType;
				return true;
			}

			return false;
		}

		public override Connectable CheckConnect(IDesignTimePort targetPort)
		{
			if (base.CheckConnect(targetPort) == Connectable.No)
			{
				return Connectable.No;
			}
			// Runs only once the base rules allow the pair.
			if (!IsDataTypeCompatibleTo((IDesignTimeDataPort)targetPort))
			{
				return Connectable.No;
			}
			return Connectable.Yes;
		}

		/// <summary>
		/// Allowed when both types match, when either side has the object type, or for a Double and
		/// Int64 pair in either order; other pairs fall through to a conversion check.
		/// </summary>
		public bool IsDataTypeCompatibleTo(IDesignTimeDataPort targetDataPort)
		{
			bool allowed;
			if (targetDataPort.CurrentDataType == CurrentDataType)
			{
				allowed = true;
			}
			else if (targetDataPort.CurrentDataType == ObjectBlockProperty.Type || CurrentDataType == ObjectBlockProperty.Type)
			{
				allowed = true;
			}
			else if ((targetDataPort.CurrentDataType == DoubleDataType.Instance && CurrentDataType == Int64DataType.Instance)
				|| (targetDataPort.CurrentDataType == Int64DataType.Instance && CurrentDataType == DoubleDataType.Instance))
			{
				allowed = true;
			}
			else
			{
				// The input side's type decides: with the target as input, its type must be able
				// to convert this port's design-time value type, and otherwise this port's type
				// must convert the target's.
				if (targetDataPort.Direction == PortDirection.In)
				{
					allowed = targetDataPort.CurrentDataType.CanConvertDesignTime(
						CurrentDataType.DesignTimeValueType);
				}
				else
				{
					allowed = CurrentDataType.CanConvertDesignTime(
						targetDataPort.CurrentDataType.DesignTimeValueType);
				}
			}
			return allowed;
		}

		public void SetEditValue(object value)
		{
			// Goes through CurrentRuntimeValue, so ValueChanged fires only when the reference
			// changes, while EditValueChanged is raised on every call.
			var orgValue = CurrentRuntimeValue;
			CurrentRuntimeValue = value;
			EditValueChanged?.Invoke(this, new ValueChangedEventArgs<object>(orgValue, value));
		}

		/// <summary>
		/// Joins the names with commas: types A and B give "A,B", and an empty list gives an empty
		/// string.
		/// </summary>
		private static string BlockDataTypesToString(IEnumerable<IBlockDataType> dataTypes)
		{
			var datatypes = "";
			foreach (var dataType in dataTypes)
			{
				datatypes += dataType.Name + ",";
			}
			return datatypes.TrimEnd(',');
		}

		/// <summary>
		/// For an input the partner is each connection's OutPort, for an output its InPort;
		/// partners that pass CheckConnect under the new type are reconnected with their old signal
		/// flag id.
		/// </summary>
		private void TryReconnect(IReadOnlyList<IDesignTimeConnection> connections)
		{
			Func<IDesignTimeConnection, IDesignTimePort> getConnectedPort;
			if (Direction == PortDirection.In)
			{
				getConnectedPort = connection => connection.OutPort;
			}
			else
			{
				getConnectedPort = connection => connection.InPort;
			}

			for (var i = 0; i < connections.Count; i++)
			{
				var connection = connections[i];
				var connectedPort = getConnectedPort(connection);
				if (CheckConnect(connectedPort) == Connectable.Yes)
				{
					Connect(connectedPort, connection.SignalFlagId);
				}
			}
		}
	}
}

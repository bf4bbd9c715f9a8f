/*
 * Runtime form of a Modbus device block that mirrors values between workflow ports and an external
 * Modbus device chosen by a GUID target id. When an input port is triggered, its value is pushed
 * into the matching device value, either converted to the device's value type or written as a
 * scaled double. Device value-change events push values to output ports, whose identifier is a
 * prefix plus the value identifier. A lock guards the current device reference, its event
 * subscriptions and the rebuilding of the per-value scaling map. Changing the target id or
 * destroying the block unsubscribes from the old device before any new device is looked up.
 */
using System;
using System.Collections.Generic;
using Torverex.Modbus.Devices;
using Torverex.Modbus.Devices.Values;
using SympholightCore.Modbus;
using SympholightCore.Workflow.Blocks.Modbus.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using Torverex.Contracts.Internal.EventArgs;

namespace SympholightCore.Workflow.Blocks.Modbus.Engine
{
	public class ModbusDeviceRuntimeBlock : RuntimeBlock
	{
		public ModbusDeviceRuntimeBlock( RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, ExternalModbusManager extModbusManager, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, string targetId )
			: base( owner, notifyInitialized, ModbusDeviceBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId )
		{
			_extModbusManager = extModbusManager;

			// A missing or malformed target id becomes Guid.Empty, which
			// UpdateExternalModbusDevice treats as no device, leaving the block unbound.
			if( !Guid.TryParse(targetId, out _modbusDeviceId ) )
			{
				_modbusDeviceId = Guid.Empty;
			}
			UpdateExternalModbusDevice(_modbusDeviceId);
		}

		protected override void OnDestroy()
		{
			lock (_accessLock)
			{
				if (_extModbusDevice?.ModbusDevice != null)
				{
					_extModbusDevice.ModbusDevice.ModbusValueChanged -= HandleCurrentModbusDeviceModbusValueChanged;
				}
			}
			// Passing Guid.Empty drops the device and its assign and unassign subscriptions
			// without binding a new one.
			UpdateExternalModbusDevice(Guid.Empty);
			base.OnDestroy();
		}

		protected override Boolean RunInternal(Object initiator, Object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref Boolean blockRequestedReschedule)
		{
			waitingForBlocks = null;

			if (initiatorDescriptor == ModbusDeviceBlock.ForceUpdate )
			{
				// Force a complete update on the modbus device: Copy all  valus from the inputs to the Modbus device, then copy all Modbus values to the output ports and then request all values from the Mdbus device
				UpdateAllValueInPorts();
				// The device reference is read under the lock so that a concurrent target change
				// cannot swap it between the null check and the call.
				lock (_accessLock)
				{
					IModbusDevice modbusDevice = _extModbusDevice?.ModbusDevice;
					modbusDevice?.ReUpdateAllValues( true, true );
				}
			}
			else
			{
				// the initiator and initiator descriptor must be ports: check which port was triggered and send its value to the Modbus device
				UpdateModbusValueByInPort(initiator as RuntimePort );
			}
			// Returns true for every trigger, including when no device is bound or the port is not
			// one of this block's inputs.
			return true;
		}

		protected override void OnPropertyChanged(RuntimeBlockProperty property)
		{
			base.OnPropertyChanged(property);

			// Both creation and change rebuild the scaling map, so the map also reflects the value
			// the property starts with.
			if (property.Descriptor == ModbusDeviceBlock.ModbusValueSetups)
			{
				UpdateUseScaledValues( GetPropertyValue<ModbusDeviceBlockValueSetupList, ModbusDeviceBlockValueSetupList>(ModbusDeviceBlock.ModbusValueSetups));
			}
		}

		protected override void OnPropertyCreated(RuntimeBlockProperty property)
		{
			base.OnPropertyCreated(property);

			if (property.Descriptor == ModbusDeviceBlock.ModbusValueSetups)
			{
				UpdateUseScaledValues(GetPropertyValue<ModbusDeviceBlockValueSetupList, ModbusDeviceBlockValueSetupList>(ModbusDeviceBlock.ModbusValueSetups));
			}
		}

		protected override void OnTargetIdChanged(String newTargetId, String oldTargetId)
		{
			base.OnTargetIdChanged(newTargetId, oldTargetId);

			// A target id that is not a GUID unbinds the device, because Guid.Empty is passed on.
			if (!Guid.TryParse(TargetId, out _modbusDeviceId ) )
			{
				_modbusDeviceId = Guid.Empty;
			}
			UpdateExternalModbusDevice( _modbusDeviceId );
		}

		protected override void OnEnabledChanged(Boolean newEnabledState)
		{
			if ( newEnabledState )
			{
				UpdateAllValueInPorts(); // the Modbus device may have changed meanwhile, so re-init all values
			}
		}

		protected override void OnInitialized()
		{
			// Once the block is initialized, the outputs are seeded from the device's current
			// values instead of waiting for the next change event.
			UpdateAllValueOutPorts();
		}

		internal void UpdateModbusValueByInPort(RuntimePort inPort)
		{
			if( inPort == null )
			{
				return;
			}

			Object currValue = null;
			string modbusValueId = string.Empty;

			// Only long, bool and double data ports are recognized. Any other port type leaves
			// currValue null, and nothing is written.
			if( inPort is RuntimeDataPort<long> RTLongInPort )
			{
				modbusValueId = RTLongInPort.Identifier;
				currValue = RTLongInPort.CurrentValue;
			}
			else if( inPort is RuntimeDataPort<bool> RTBoolInPort )
			{
				modbusValueId = RTBoolInPort.Identifier;
				currValue = RTBoolInPort.CurrentValue;
			}
			else if( inPort is RuntimeDataPort<double> RTDoubleInPort )
			{
				modbusValueId = RTDoubleInPort.Identifier;
				currValue = RTDoubleInPort.CurrentValue;
			}

			IModbusDevice modbusDevice = _extModbusDevice?.ModbusDevice;
			// Ports without the input prefix are ignored. The prefix is stripped to get the device
			// value identifier, so prefix plus "Temp" gives "Temp".
			if( currValue != null && modbusDevice != null && modbusValueId.StartsWith( ModbusDeviceBlock.InputPortIdentifierPrefix, StringComparison.Ordinal ) )
			{
				lock (_accessLock)
				{
					string modbusValueIdentifier = modbusValueId.Remove( 0, ModbusDeviceBlock.InputPortIdentifierPrefixLength ); // remove the prefix so that it contains the Modbus value identifier
					IModbusValue modbusValue = modbusDevice.ModbusValues.GetValueByIdentifier( modbusValueIdentifier );
					if( modbusValue != null )
					{
						// An identifier missing from the map, meaning an inactive value or one
						// with no setup, falls back to raw, unscaled writes.
						if( !_useScaledValues.TryGetValue( modbusValueIdentifier, out bool useScaledValue ) )
						{
							useScaledValue = false;
						}
						if( !useScaledValue )
						{
							// Raw writes convert the port value to the device's native type.
							// Convert throws OverflowException when the value does not fit, for
							// example a long 70000 into UInt16. A double into Int16 is rounded to
							// even, so 2.5 becomes 2. Value types not listed here are left
							// unwritten.
							switch( modbusValue.ValueConfig.ValueType )
							{
								case ModbusValueType.Boolean:
									modbusValue.Value = Convert.ToBoolean( currValue );
									break;
								case ModbusValueType.UInt16:
									modbusValue.Value = Convert.ToUInt16( currValue );
									break;
								case ModbusValueType.Int16:
									modbusValue.Value = Convert.ToInt16( currValue );
									break;
								case ModbusValueType.UInt32:
									modbusValue.Value = Convert.ToUInt32( currValue );
									break;
								case ModbusValueType.Int32:
									modbusValue.Value = Convert.ToInt32( currValue );
									break;
								case ModbusValueType.Float:
									modbusValue.Value = (float)Convert.ToDouble( currValue );
									break;
							}
						}
						else
						{
							// In scaled mode the device always receives a double, whatever its
							// native type.
							modbusValue.ScaledValue = Convert.ToDouble( currValue );
						}
					}
				}
			}
		}

		private void UpdateUseScaledValues(ModbusDeviceBlockValueSetupList modbusDeviceBlockSetupList)
		{
			lock (_accessLock)
			{
				// The map is cleared before the null check, so a null setup list leaves every
				// value unscaled.
				_useScaledValues.Clear();
				if (modbusDeviceBlockSetupList == null)
				{
					return;
				}

				foreach (ModbusDeviceBlockValueSetup setup in modbusDeviceBlockSetupList)
				{
					// Setups with neither direction active are skipped. A later duplicate
					// identifier overwrites the earlier entry.
					if (!setup.IsInputActive && !setup.IsOutputActive)
					{
						continue;
					}
					_useScaledValues[setup.Identifier] = setup.UseScaledValue;
				}
			}
		}

		private void UpdateAllValueInPorts()
		{
			// Only ports whose identifier carries the input prefix are pushed to the device.
			// Output ports are skipped.
			for( int i = 0; i < Ports.Count; i++ )
			{
				RuntimePort currPort = Ports[i];
				if( currPort != null && currPort.Identifier.StartsWith( ModbusDeviceBlock.InputPortIdentifierPrefix, StringComparison.Ordinal ) )
				{
					UpdateModbusValueByInPort( currPort );
				}
			}
		}

		private void UpdateAllValueOutPorts()
		{
			IReadOnlyList<IModbusValue> values = null;
			// Only the value list reference is taken under the lock. The port updates that follow
			// run without it.
			lock (_accessLock)
			{
				values = _extModbusDevice?.ModbusDevice?.ModbusValues?.Values;
			}
			if (values != null)
			{
				foreach (IModbusValue modbusValue in values)
				{
					UpdateOutPortByModbusValue(modbusValue);
				}
			}
		}

		private void UpdateOutPortByModbusValue(IModbusValue modbusValue)
		{
			if (modbusValue == null)
			{
				return;
			}

			if( !modbusValue.IsReadable )
			{
				return; // not readable, no need to update the port
			}

			// A port found under this identifier must be a RuntimeDataPort, or the cast throws.
			// When no port exists, the value is skipped.
			RuntimeDataPort outPort = (RuntimeDataPort)GetPortById(ModbusDeviceBlock.OutputPortIdentifierPrefix + modbusValue.Identifier); // this method is thread safe, so it can be called
			if (outPort != null)
			{
				if( !_useScaledValues.TryGetValue( modbusValue.Identifier, out bool useScaledValue ) )
				{
					useScaledValue = false;
				}
				if (!useScaledValue)
				{
					// Raw values are widened for the port: every integer Modbus type goes out as a
					// long and Float as a double, so UInt16 65535 becomes long 65535. Boolean is
					// passed through as stored.
					switch (modbusValue.ValueConfig.ValueType)
					{
						case ModbusValueType.Boolean:
							outPort.SetValueFromOwner(this, modbusValue.Value);
							break;
						case ModbusValueType.UInt16:
						case ModbusValueType.Int16:
						case ModbusValueType.Int32:
						case ModbusValueType.UInt32:
							outPort.SetValueFromOwner(this, Convert.ToInt64(modbusValue.Value));
							break;
						case ModbusValueType.Float:
							outPort.SetValueFromOwner(this, Convert.ToDouble(modbusValue.Value));
							break;
					}
				}
				else
				{
					outPort.SetValueFromOwner(this, Convert.ToDouble(modbusValue.ScaledValue));
				}
			}
		}

		private void UpdateExternalModbusDevice(Guid modbusDeviceId)
		{
			lock (_accessLock)
			{
				// The old device's value-change and assign/unassign handlers are detached before
				// the reference is dropped, so its events no longer reach this block.
				if (_extModbusDevice != null)
				{
					if (_extModbusDevice.ModbusDevice != null)
					{
						_extModbusDevice.ModbusDevice.ModbusValueChanged -= HandleCurrentModbusDeviceModbusValueChanged;
					}
					_extModbusDevice.BeforeUnassignModbusDevice -= HandleExternalModbusDeviceBeforeUnassignModbusDevice;
					_extModbusDevice.AfterAssignModbusDevice -= HandleExternalModbusDeviceAfterAssignModbusDevice;
					_extModbusDevice = null;
				}

				if (modbusDeviceId != Guid.Empty)
				{
					// A null result from the manager leaves the block unbound.
					_extModbusDevice = _extModbusManager.GetModbusDevice(modbusDeviceId);
					if (_extModbusDevice != null)
					{
						// Seeds the outputs from the new device's current values. The nested lock
						// inside is re-entrant on this thread, so it does not deadlock.
						UpdateAllValueOutPorts();
						_extModbusDevice.BeforeUnassignModbusDevice += HandleExternalModbusDeviceBeforeUnassignModbusDevice;
						_extModbusDevice.AfterAssignModbusDevice += HandleExternalModbusDeviceAfterAssignModbusDevice;
						if (_extModbusDevice.ModbusDevice != null)
						{
							_extModbusDevice.ModbusDevice.ModbusValueChanged += HandleCurrentModbusDeviceModbusValueChanged;
						}
					}
				}
			}
		}

		/// <summary>
		/// The external device wrapper can replace its underlying device. This handler and the next
		/// one move the value-change subscription from the old device to the newly assigned one.
		/// </summary>
		private void HandleExternalModbusDeviceAfterAssignModbusDevice(Object sender, EventArgs e)
		{
			if (_extModbusDevice?.ModbusDevice != null)
			{
				_extModbusDevice.ModbusDevice.ModbusValueChanged += HandleCurrentModbusDeviceModbusValueChanged;
			}
		}

		private void HandleExternalModbusDeviceBeforeUnassignModbusDevice(Object sender, EventArgs e)
		{
			if (_extModbusDevice?.ModbusDevice != null )
			{
				_extModbusDevice.ModbusDevice.ModbusValueChanged -= HandleCurrentModbusDeviceModbusValueChanged;
			}
		}

		private void HandleCurrentModbusDeviceModbusValueChanged(Object sender, IModbusValueChangedEventArgs e)
		{
			// Changes that arrive while the block is disabled are dropped. Re-enabling re-pushes
			// only the inputs, so the outputs are not replayed.
			if ( !Enabled )
			{
				return;
			}
			lock (_accessLock)
			{
				if (_extModbusDevice == null)
				{
					return;
				}
				if( !_extModbusDevice.IsActive )
				{
					return;
				}
			}
			// The port update runs after the lock is released. A null event argument yields a null
			// value, which is ignored.
			UpdateOutPortByModbusValue(e?.ModbusValueObject);
		}

		private readonly ExternalModbusManager _extModbusManager;
		private ExternalModbusDevice _extModbusDevice;
		private readonly Object _accessLock = new object();

		private Guid _modbusDeviceId;
		/// <summary>
		/// Maps device value identifiers to whether ports exchange scaled doubles instead of raw
		/// values. It is rebuilt under _accessLock.
		/// </summary>
		private readonly Dictionary<string, bool> _useScaledValues = new Dictionary<string, bool>();
	}
}

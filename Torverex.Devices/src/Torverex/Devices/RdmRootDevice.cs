/*
 * Represents an RDM device by manufacturer id, device id and sub-device index, copied out of the
 * given id at construction. Its controller id, port index, sub-device indices and properties are
 * not stored. Each is looked up from the runtime model accessor on every access, so each read
 * reflects the model's current state. Send schedules a command through the accessor, with a sender
 * id built from those lookups. The target is the device's own id, or the same device with another
 * sub-device index.
 */
namespace Torverex.Devices
{
	using System;
	using System.Collections.Generic;
	using Torverex.Contracts.Rdm;
	using Rdm.Logic;

	internal sealed class RdmRootDevice : IRdmRootDevice
	{
		#region Fields
		private readonly IRdmAccessor _rdmAccessor;
		private readonly IRdmRuntimeModelAccessor _rdmRuntimeModelAccessor;
		private readonly IRdmDeviceId _rdmDeviceId;
		private readonly ushort _manufacturerId;
		private readonly uint _deviceId;
		private readonly ushort _subDeviceId;
		#endregion

		#region Constructor
		/// <summary>
		/// All three arguments are null-checked. Only the id's three fields are kept, not the
		/// object passed in.
		/// </summary>
		public RdmRootDevice(IRdmDeviceId rdmDeviceId,
							 IRdmAccessor rdmAccessor,
							 IRdmRuntimeModelAccessor rdmRuntimeModelAccessor)
		{
			if (rdmDeviceId == null)
				throw new ArgumentNullException(nameof(rdmDeviceId));
			if (rdmAccessor == null)
				throw new ArgumentNullException(nameof(rdmAccessor));
			if (rdmRuntimeModelAccessor == null)
				throw new ArgumentNullException(nameof(rdmRuntimeModelAccessor));

			_rdmAccessor = rdmAccessor;
			_rdmRuntimeModelAccessor = rdmRuntimeModelAccessor;
			_manufacturerId = rdmDeviceId.ManufacturerId;
			_deviceId = rdmDeviceId.DeviceId;
			_subDeviceId = rdmDeviceId.SubDeviceIndex;
			// This private copy is the key for every model lookup and the default target of Send.
			_rdmDeviceId = new RdmDeviceId
			{
				ManufacturerId = ManufacturerId,
				DeviceId = DeviceId,
				SubDeviceIndex = SubDeviceIndex
			};
		}
		#endregion

		#region IRdmDevice Members
		public ushort ManufacturerId
		{
			get { return _manufacturerId; }
		}

		public uint DeviceId
		{
			get { return _deviceId; }
		}

		public ushort SubDeviceIndex
		{
			get { return _subDeviceId; }
		}

		public Guid ControllerId
		{
			// Every read queries the model, so one Send can perform two lookups, one for the
			// controller and one for the port.
			get { return _rdmRuntimeModelAccessor.GetControllerIdByRdmDeviceId(_rdmDeviceId); }
		}

		public byte PortIndex
		{
			get { return _rdmRuntimeModelAccessor.GetPortIdByRdmDeviceId(_rdmDeviceId); }
		}

		public ushort[] SubDeviceIndices
		{
			get { return _rdmRuntimeModelAccessor.GetSubDeviceIndicesByRdmDeviceId(_rdmDeviceId); }
		}

		public IList<IRdmProperty> Properties
		{
			// Passes this device to the model, which returns the property list for it.
			get { return _rdmRuntimeModelAccessor.GetRdmProperties(this); }
		}

		public IRdmProperty GetProperty(string identifier)
		{
			return _rdmRuntimeModelAccessor.GetRdmProperty(identifier, this);
		}

		public void Send(IRdmCommand command)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			// Same guard as the port's checks: refused only when the manufacturer id is the
			// broadcast value.
			if (ManufacturerId == RdmDeviceId.BroadcastManufacturerID && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
				throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

			// The sender is rebuilt on every call, so a device the model has moved to another port
			// or controller is sent from its current location.
			IRdmSenderId senderId = new RdmSenderId
			{
				PortId = PortIndex,
				ControllerId = ControllerId
			};
			// Uses the sub-device index captured at construction.
			_rdmAccessor.ScheduleCommand(senderId, _rdmDeviceId, command);
		}

		public void Send(IRdmCommand command, ushort subDeviceId)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (ManufacturerId == RdmDeviceId.BroadcastManufacturerID && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
				throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

			IRdmSenderId senderId = new RdmSenderId
			{
				PortId = PortIndex,
				ControllerId = ControllerId
			};

			// Keeps this device's manufacturer and device ids and swaps in only the sub-device
			// index.
			IRdmDeviceId rdmDeviceId = new RdmDeviceId
			{
				DeviceId = _rdmDeviceId.DeviceId,
				ManufacturerId = _rdmDeviceId.ManufacturerId,
				SubDeviceIndex = subDeviceId
			};

			_rdmAccessor.ScheduleCommand(senderId, rdmDeviceId, command);
		}
		#endregion
	}
}

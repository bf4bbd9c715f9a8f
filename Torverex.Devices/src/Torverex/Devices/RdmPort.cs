/*
 * Represents one port of an RDM controller, addressed by the controller's id and a port index.
 * Enable state and activation go through the RDM accessor, and root-device lookups go through the
 * runtime model accessor. Each send builds a sender id from controller and port, builds a receiver
 * id from its arguments and schedules the command through the accessor. Before scheduling, the
 * byte-swapped PID is checked against the manufacturer-specific range 0x8000 to 0xFFDF, and such
 * commands are refused when addressed to the broadcast manufacturer id.
 */
#pragma warning disable 1591

namespace Torverex.Devices
{
	using System;
	using Torverex.Contracts.Rdm;
	using Rdm.Logic;

	internal sealed class RdmPort : IRdmPort, IRdmCommandSender, IRdmRootDeviceProvider
	{
		#region Fields
		private readonly IRdmAccessor _rdmAccessor;
		private readonly IRdmRuntimeModelAccessor _rdmRuntimeModelAccessor;
		private readonly byte _portId;
		private readonly IRdmController _controller;
		#endregion

		#region Constructor
		/// <summary>
		/// The three dependencies are null-checked. Any byte is accepted as the port index.
		/// </summary>
		public RdmPort(IRdmAccessor rdmAccessor,
					   IRdmController rdmController,
					   IRdmRuntimeModelAccessor rdmRuntimeModelAccessor,
					   byte portId)
		{
			if (rdmAccessor == null)
				throw new ArgumentNullException(nameof(rdmAccessor));
			if (rdmController == null)
				throw new ArgumentNullException(nameof(rdmController));
			if (rdmRuntimeModelAccessor == null)
				throw new ArgumentNullException(nameof(rdmRuntimeModelAccessor));

			_rdmAccessor = rdmAccessor;
			_controller = rdmController;
			_rdmRuntimeModelAccessor = rdmRuntimeModelAccessor;
			_portId = portId;
		}
		#endregion

		#region IRdmPort Members
		public bool IsRdmActive
		{
			// Read from the accessor on every access rather than cached, so it reflects changes
			// made elsewhere.
			get { return _rdmAccessor.IsPortEnabled(Controller.Id, Index); }
		}

		public byte Index
		{
			get { return _portId; }
		}

		public IRdmRootDevice[] RootDevices
		{
			get { return _rdmRuntimeModelAccessor.GetRootDevices(Controller.Id, Index); }
		}

		public IRdmController Controller
		{
			get { return _controller;  }
		}

		public void Activate()
		{
			_rdmAccessor.ChangePortEnabledState(Controller.Id, Index, true);
		}

		public void Deactivate()
		{
			_rdmAccessor.ChangePortEnabledState(Controller.Id, Index, false);
		}

		public void SendBroadcast(IRdmCommand command)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			// This overload always targets the broadcast manufacturer, so the PID check needs no
			// manufacturer condition. For example, a Pid of 0x0080 swaps to 0x8000 and is refused.
			if (RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
				throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);
			
			IRdmSenderId senderId = new RdmSenderId
			{
				ControllerId = Controller.Id,
				PortId = Index
			};

			IRdmDeviceId rdmDeviceId = new RdmDeviceId
			{
				ManufacturerId = RdmDeviceId.BroadcastManufacturerID,
				DeviceId = RdmDeviceId.BroadcastDeviceId
			};

			_rdmAccessor.ScheduleCommand(senderId, rdmDeviceId, command);
		}

		public void SendBroadcast(IRdmCommand command, ushort manufacturerId)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			// With a specific manufacturerId, manufacturer-specific PIDs are allowed. The command
			// then goes to every device id of that one manufacturer.
			if (manufacturerId == RdmDeviceId.BroadcastManufacturerID && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
				throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

			IRdmSenderId senderId = new RdmSenderId
			{
				ControllerId = Controller.Id,
				PortId = Index
			};

			IRdmDeviceId rdmDeviceId = new RdmDeviceId
			{
				ManufacturerId = manufacturerId,
				DeviceId = RdmDeviceId.BroadcastDeviceId
			};

			_rdmAccessor.ScheduleCommand(senderId, rdmDeviceId, command);
		}

		public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (manufacturerId == RdmDeviceId.BroadcastManufacturerID && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
				throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

			IRdmSenderId senderId = new RdmSenderId
			{
				ControllerId = Controller.Id,
				PortId = Index
			};

			// SubDeviceIndex stays at its default, so this overload always addresses the root
			// device.
			IRdmDeviceId rdmDeviceId = new RdmDeviceId
			{
				ManufacturerId = manufacturerId,
				DeviceId = deviceId
			};
			_rdmAccessor.ScheduleCommand(senderId, rdmDeviceId, command);
		}

		public void Send(IRdmCommand command, ushort manufacturerId, uint deviceId, ushort subDeviceId)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (manufacturerId == RdmDeviceId.BroadcastManufacturerID && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
				throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

			IRdmSenderId senderId = new RdmSenderId
			{
				ControllerId = Controller.Id,
				PortId = Index
			};

			IRdmDeviceId rdmDeviceId = new RdmDeviceId
			{
				ManufacturerId = manufacturerId,
				DeviceId = deviceId,
				SubDeviceIndex = subDeviceId
			};

			_rdmAccessor.ScheduleCommand(senderId, rdmDeviceId, command);
		}

		public void Send(IRdmCommand command, IRdmDeviceId rdmDeviceId)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (rdmDeviceId == null)
				throw new ArgumentNullException(nameof(rdmDeviceId));
			if (rdmDeviceId.ManufacturerId == RdmDeviceId.BroadcastManufacturerID && RdmEndian.SwapUInt16(command.Pid) >= 0x8000 && RdmEndian.SwapUInt16(command.Pid) <= 0xFFDF)
				throw new InvalidOperationException(Resources.InvalidOperationExceptionManufacturerPidAsBroadcast);

			IRdmSenderId senderId = new RdmSenderId
			{
				ControllerId = Controller.Id,
				PortId = Index
			};

			// The caller's three id fields are copied into a fresh RdmDeviceId, and that copy is
			// scheduled instead of the caller's object.
			IRdmDeviceId receiverId = new RdmDeviceId
			{
				ManufacturerId = rdmDeviceId.ManufacturerId,
				DeviceId = rdmDeviceId.DeviceId,
				SubDeviceIndex = rdmDeviceId.SubDeviceIndex
			};

			_rdmAccessor.ScheduleCommand(senderId, receiverId, command);
		}

		/// <summary>
		/// Looks the device up by manufacturer and device id only, under this port's controller and
		/// index.
		/// </summary>
		public IRdmRootDevice GetRootDeviceByUid(ushort manufacturerId, uint deviceId)
		{
			return _rdmRuntimeModelAccessor.GetRootDevice(Controller.Id,
														  Index,
														  new RdmDeviceId
														  {
															  ManufacturerId = manufacturerId,
															  DeviceId = deviceId
														  });
		}
		#endregion
	}
}

using System;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
	/// <summary>
	/// Mutable struct identifying a node at one of four levels (All, Controller, Port, Device).
	/// Fields below the target level are expected to be null.
	/// </summary>
	public struct RdmModelElementId : IRdmTopologyElementId
	{
		private Guid _controllerGuid;
		private byte? _portId;
		private ushort? _manufacturerId;
		private uint? _deviceId;
		private ushort? _subDeviceIndex;
		private RdmModelElementTarget _targetModelElement;

		/// <summary>
		/// The call to this() zeroes every field before the properties are assigned, as a struct
		/// constructor requires.
		/// </summary>
		public RdmModelElementId(Guid controllerGuid, RdmModelElementTarget targetModelElement)
			: this()
		{
			TargetModelElement = targetModelElement;
			ControllerGuid = controllerGuid;
			PortId = null;
			SubDeviceIndex = null;
			ManufacturerId = null;
			DeviceId = null;
		}

		public Guid ControllerGuid
		{
			get => _controllerGuid;
			set => _controllerGuid = value;
		}

		public byte? PortId
		{
			get => _portId;
			set => _portId = value;
		}

		public ushort? ManufacturerId { 
			get => _manufacturerId;
			set => _manufacturerId = value;
		}

		public uint? DeviceId
		{
			get => _deviceId;
			set => _deviceId = value;
		}

		public ushort? SubDeviceIndex
		{
			get => _subDeviceIndex;
			set => _subDeviceIndex = value;
		}

		public RdmModelElementTarget TargetModelElement
		{
			get => _targetModelElement;
			set => _targetModelElement = value;
		}

		public override string ToString()
		{
			return $"T:{TargetModelElement};C:{ControllerGuid};P:{PortId};M:{ManufacturerId};D:{DeviceId};S:{SubDeviceIndex}";
		}

		/// <summary>
		/// The copy is built with an object initializer on the parameterless constructor, so all
		/// six fields come from this instance.
		/// </summary>
		public IRdmTopologyElementId Clone()
		{
			return new RdmModelElementId
			{
				ControllerGuid = ControllerGuid,
				PortId = PortId,
				ManufacturerId = ManufacturerId,
				DeviceId = DeviceId,
				SubDeviceIndex = SubDeviceIndex,
				TargetModelElement = TargetModelElement
			};
		}

		/// <summary>
		/// Returns true when id lies below this node in the tree. A device has no descendants. Only
		/// the fields down to this node's own level are compared, so a port matches the devices on
		/// it and a controller its ports and their devices.
		/// </summary>
		public bool IsDescendantFrom(IRdmTopologyElementId id)
		{
			switch (TargetModelElement)
			{
				case RdmModelElementTarget.RootDevice:
					return false;
				case RdmModelElementTarget.Port:
					return
						id.TargetModelElement == RdmModelElementTarget.RootDevice &&
						id.ControllerGuid == ControllerGuid &&
						id.PortId == PortId;
				case RdmModelElementTarget.Controller:
					return
						(id.TargetModelElement == RdmModelElementTarget.RootDevice ||
						 id.TargetModelElement == RdmModelElementTarget.Port) &&
						id.ControllerGuid == ControllerGuid;
				case RdmModelElementTarget.All:
					return
						(id.TargetModelElement == RdmModelElementTarget.RootDevice ||
						 id.TargetModelElement == RdmModelElementTarget.Port ||
						 id.TargetModelElement == RdmModelElementTarget.Controller) &&
						id.ControllerGuid == ControllerGuid;
				default:
					return false;
			}
		}

		/// <summary>
		/// Moves up one level and copies only the fields that level keeps. For example, the parent of
		/// a RootDevice id keeps its controller and port but drops the manufacturer and device ids.
		/// </summary>
		public RdmModelElementId GetParentId()
		{
			switch (TargetModelElement)
			{
				case RdmModelElementTarget.All:
					throw new ArgumentException("RdmModelElementTarget.All has no parent!");
				case RdmModelElementTarget.Controller:
					return new RdmModelElementId(ControllerGuid, RdmModelElementTarget.All);
				case RdmModelElementTarget.Port:
					return new RdmModelElementId(ControllerGuid, RdmModelElementTarget.Controller);
				case RdmModelElementTarget.RootDevice:
					return new RdmModelElementId(ControllerGuid, RdmModelElementTarget.Port) { PortId = PortId };
				default:
					throw new ArgumentException("RdmModelElementTarget unknown! Cannot calculate parent identifier!");
			}
		}

		/// <summary>
		/// Two ids are equal when all six fields are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is RdmModelElementId other)
			{
				return ControllerGuid == other.ControllerGuid && PortId == other.PortId && ManufacturerId == other.ManufacturerId && DeviceId == other.DeviceId && SubDeviceIndex == other.SubDeviceIndex && TargetModelElement == other.TargetModelElement;
			}

			return false;
		}

		public override int GetHashCode()
		{
			// The unchecked multiply lets the seed wrap around instead of failing at compile time.
			// Each field is folded in by multiplying by -1521134295 and adding its hash; a null
			// nullable field contributes 0.
			return (((((unchecked(1106760070 * -1521134295)
			            + ControllerGuid.GetHashCode())
			           * -1521134295 + PortId.GetHashCode())
			          * -1521134295 + ManufacturerId.GetHashCode())
			         * -1521134295 + DeviceId.GetHashCode())
			        * -1521134295 + SubDeviceIndex.GetHashCode())
			       * -1521134295 + TargetModelElement.GetHashCode();
		}
	}
}

/*
 * Wraps a command given as a device id, a raw parameter id, a payload and a get flag into a
 * request. The request is built once in the constructor and handed to the port each time E runs.
 * The port's own ids form the source id, and the target device's id forms the destination.
 */
using Torverex.Base.Utils;
using Torverex.Devices.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Devices.Rdm.Structs;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

namespace A
{
	internal sealed class XUA : WGA
	{
		public XUA(Torverex.Contracts.Rdm.IRdmDeviceId deviceId, Torverex.Contracts.Rdm.IRdmCommand command, OYA port) : base(new RdmIdentifier(deviceId.ManufacturerId, deviceId.DeviceId, new ushort?(deviceId.SubDeviceIndex)), port, (RdmParameterId)command.Pid)
		{
			// The port's device id and manufacturer id are passed with buffers of 4 and 2 bytes,
			// and those buffers become the source id's DeviceID and ManufacturerID.
			byte[] array = new byte[4];
			byte[] array2 = new byte[2];
			MYA.H(port.UniqueId.DeviceId, array, 4);
			MYA.H(port.UniqueId.ManufacturerId, array2, 2);
			this.sourceId = new RdmRawUniqueId
			{
				DeviceID = array,
				ManufacturerID = array2
			};
			// Get commands use CFA.K and all others use CFA.U. Because the request is built here,
			// a bad payload throws from the constructor, not from E.
			this.request = this.CreateRequest(new RdmUniqueId?(base.Identifier.RdmUniqueId), command.Payload, new ushort?(command.Pid), deviceId.SubDeviceIndex, command.IsGetCommand ? CFA.K : CFA.U);
		}

		protected RdmRawUniqueId SourceId
		{
			get
			{
				return this.sourceId;
			}
		}

		private OXA CreateRequest(RdmUniqueId? destination, byte[] payload, ushort? pid, ushort subDeviceIndex, CFA commandClass)
		{
			if (destination == null)
			{
				throw new ArgumentNullException(KAE.H(9234), KAE.H(9187));
			}
			if (pid == null)
			{
				throw new ArgumentNullException(KAE.H(27023), KAE.H(9187));
			}
			// On little-endian hosts the index goes through RdmEndian.SwapUInt16 before it is
			// stored in the request.
			subDeviceIndex = (RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex);
			// A null payload or one longer than 231 bytes is refused, which also keeps the length
			// within the byte cast below.
			if (payload == null || payload.Length < 0 || payload.Length > 231)
			{
				throw new ArgumentNullException(KAE.H(9241), KAE.H(26887));
			}
			return new OXA(1, new RdmRawUniqueId(destination.Value), this.SourceId, this.Port.get_H(), 0, subDeviceIndex, commandClass, (RdmParameterId)pid.Value, (byte)payload.Length, payload, this.Port.PortId, this.Port.PortId, new CFA[0], this.Port.RdmControllerDevice.get_E());
		}

		public override bool E()
		{
			try
			{
				// A true result only means the handoff did not throw; no later outcome is reported
				// here.
				OXA oxa = this.request;
				this.Port.get_H().H(new ZYA(oxa, this.Port, oxa.RequestStruct.dg, 1, 150));
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		private readonly OXA request;

		private readonly RdmRawUniqueId sourceId;
	}
}

/*
 * Sends one prebuilt RDM request to a target device. The constructor turns the port's own unique
 * id into the source id and builds the request from the target, the command's payload and
 * parameter id, and a Get or Set command class chosen by IsGetCommand. Run wraps that same request
 * in an RdmJob and hands it to the port, returning false if anything throws.
 */
using System;
using Torverex.Contracts.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Structs;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Misc
{
    internal class RdmBroadcastTask : RdmDeviceSchedulerTaskBase
    {
        private readonly RdmRequest _request;

        public RdmBroadcastTask(IRdmDeviceId target, IRdmCommand command, RdmPortDevice port) : base(new RdmIdentifier(target.ManufacturerId, target.DeviceId, target.SubDeviceIndex), port, (RdmParameterId)command.Pid)
        {
            // The port's device and manufacturer ids are written into 4-byte and 2-byte arrays to
            // form the raw source id.
            var deviceId = new byte[4];
            var manuId = new byte[2];
            ByteConversion.GetBytes(port.UniqueId.DeviceId, deviceId, 4);
            ByteConversion.GetBytes(port.UniqueId.ManufacturerId, manuId, 2);
            SourceId = new RdmRawUniqueId { DeviceID = deviceId, ManufacturerID = manuId };
            // SourceId must be set before this call, because BuildRequest reads it; Identifier
            // comes from the base constructor, which was built from target.
            _request = this.BuildRequest(Identifier.RdmUniqueId, command.Payload, command.Pid, target.SubDeviceIndex, command.IsGetCommand ? RdmCommandClass.Get : RdmCommandClass.Set);
        }

        protected RdmRawUniqueId SourceId { get; }

        private RdmRequest BuildRequest(RdmUniqueId? uid, byte[] payload, ushort? parameterId,
            ushort subDeviceIndex, RdmCommandClass commandClass)
        {
            if (uid == null) throw new ArgumentNullException(nameof(uid), "The parameter was null.");

            if (parameterId == null) throw new ArgumentNullException(nameof(parameterId), "The parameter was null.");

            // The sub-device index is byte-swapped only when RdmEndian reports a little-endian
            // host.
            subDeviceIndex = RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex;

            // A null payload or one longer than 231 bytes throws; an empty payload passes.
            if (payload == null || payload.Length < 0 || payload.Length > 231)
            {
                throw new ArgumentNullException(nameof(payload), @"The parameter was null or did not have a valid length (1-213 Byte).");
            }

            // The payload length fits the byte cast because it is at most 231. The transaction
            // number and packet id are read once here, so every Run resends identical values.
            return new RdmRequest(1, new RdmRawUniqueId(uid.Value), SourceId, this.Port.TransactionNumber,
                0, subDeviceIndex, commandClass, (RdmParameterId)parameterId.Value,
                (byte)payload.Length, payload,
                this.Port.PortId, this.Port.PortId, new RdmCommandClass[] { }, this.Port.RdmControllerDevice.PacketId);
        }

        public override bool Run()
        {
            try
            {
                Port.SendRequest(new RdmJob(this._request, this.Port, this._request.RequestStruct.ParameterId, 5, 500));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}

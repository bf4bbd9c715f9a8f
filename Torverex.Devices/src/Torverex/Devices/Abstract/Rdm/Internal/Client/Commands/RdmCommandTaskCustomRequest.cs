/*
 * Wraps an arbitrary RDM command (parameter ID, payload, get or set) into a request for one
 * sub-device. The constructor first builds the controller's own source UID from the port context.
 * It then builds a PeriodicValueRequestChecker that holds the full request. ExecuteCommand hands
 * that prebuilt checker to the port inside an RqStateDiscoveryLevel1 and reports whether sending
 * threw.
 */
using Torverex.Contracts.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Timing;
using System;

namespace Torverex.Devices.Abstract.Rdm.Internal.Client.Commands
{
    internal sealed class RdmCommandTaskCustomRequest : RdmCommandTask
    {
        private readonly PeriodicValueRequestChecker m_ChangeDelayChecker;

        private readonly RdmRawUniqueId m_SourceId;

        protected RdmRawUniqueId SourceId => m_SourceId;

        public RdmCommandTaskCustomRequest(IRdmDeviceId subDeviceIdentifier, IRdmCommand command, RdmPortContext context)
            : base(new RdmIdentifier(subDeviceIdentifier.ManufacturerId, subDeviceIdentifier.DeviceId, subDeviceIdentifier.SubDeviceIndex), context, (RdmParameterId)command.Pid)
        {
            byte[] dst = new byte[4];
            byte[] destinationBuffer = new byte[2];
            // The device ID is written into 4 bytes and the manufacturer ID into 2, the widths of
            // the two parts of the raw unique ID.
            ByteConversion.GetBytes(context.UniqueId.DeviceId, dst, 4);
            ByteConversion.GetBytes(context.UniqueId.ManufacturerId, destinationBuffer, 2);
            m_SourceId = new RdmRawUniqueId
            {
                DeviceID = dst,
                ManufacturerID = destinationBuffer
            };
            // Must run after m_SourceId is set, because CreateStructInternal reads SourceId. The
            // port's transaction number is read here once, not on each execution.
            m_ChangeDelayChecker = CreateStructInternal(Identifier.RdmUniqueId, command.Payload, command.Pid, subDeviceIdentifier.SubDeviceIndex, command.IsGetCommand ? RdmCommandKind.Get : RdmCommandKind.Set);
        }

        private PeriodicValueRequestChecker CreateStructInternal(RdmUniqueId? deviceId, byte[] data, ushort? parameterId, ushort subDeviceIndex, RdmCommandKind commandClassType)
        {
            if (deviceId.HasValue)
            {
                if (parameterId.HasValue)
                {
                    // The sub-device index is byte-swapped on little-endian hosts, so that its
                    // in-memory bytes are in big-endian order.
                    subDeviceIndex = (RdmEndian.IsLittleEndian ? RdmEndian.SwapUInt16(subDeviceIndex) : subDeviceIndex);
                    // Payloads of 0 to 231 bytes are accepted; a null or longer payload makes the
                    // constructor throw.
                    if (data != null && data.Length >= 0 && data.Length <= 231)
                    {
                        return new PeriodicValueRequestChecker(1, new RdmRawUniqueId(deviceId.Value), SourceId, Port.TransactionNumber, 0, subDeviceIndex, commandClassType, (RdmParameterId)parameterId.Value, (byte)data.Length, data, Port.PortId, Port.PortId, new RdmCommandKind[0], Port.RdmControllerDevice.InternalDevice);
                    }
                    throw new ArgumentNullException("data", $"The value must be between 1 and {231}");
                }
                throw new ArgumentNullException("parameterId", "The value must not be null");
            }
            throw new ArgumentNullException("deviceId", "The value must not be null");
        }

        public override bool ExecuteCommand()
        {
            try
            {
                // Reuses the transaction number captured when the checker was built, so every
                // execution of this task carries the same number.
                Port.SendBuffer(new RqStateDiscoveryLevel1(m_ChangeDelayChecker, Port, m_ChangeDelayChecker.RequestStruct.TransactionNumber, 5, 500));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

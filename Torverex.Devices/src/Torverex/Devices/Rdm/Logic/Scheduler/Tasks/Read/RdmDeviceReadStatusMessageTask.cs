/*
 * Sends a GET for status messages to a device, with the requested status type as a one-byte
 * payload. Run returns false on any exception from the send.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Read
{
    internal class RdmDeviceReadStatusMessageTask : RdmDeviceSchedulerTaskBase
    {
        public RdmDeviceReadStatusMessageTask(RdmIdentifier identifier, RdmPortDevice port,
            RdmStatusMessageType statusMessageType) : base(identifier, port, RdmParameterId.StatusMessages)
        {
            this.StatusType = statusMessageType;
        }

        public RdmStatusMessageType StatusType { get; }

        public override bool Run()
        {
            try
            {
                // Unlike the sensor task, this always addresses sub-device 0 and ignores
                // Identifier.SubDeviceIndex.
                RdmRequestHelper.SendBytePayloadGetParameterRequest(this.Identifier.RdmUniqueId, this.Port,
                    (ushort) this.ParameterId, new[] {(byte) this.StatusType}, 0);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}

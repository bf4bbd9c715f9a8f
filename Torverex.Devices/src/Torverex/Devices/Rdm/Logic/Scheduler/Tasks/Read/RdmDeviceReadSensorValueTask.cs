/*
 * Sends a GET for sensor value to the identified device and sub-device, with the sensor index as
 * the payload. Run returns false if the send throws, otherwise true.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;

namespace Torverex.Devices.Rdm.Logic.Scheduler.Tasks.Read
{
    internal sealed class RdmDeviceReadSensorValueTask : RdmDeviceSchedulerTaskBase
    {
        public RdmDeviceReadSensorValueTask(RdmIdentifier identifier, RdmPortDevice port, byte sensorIndex) : base(
            identifier,
            port, RdmParameterId.SensorValue)
        {
            this.SensorIndex = sensorIndex;
        }

        public byte SensorIndex { get; }

        public override bool Run()
        {
            try
            {
                // The payload is the single sensor-index byte; index 3 is sent as { 3 }.
                RdmRequestHelper.SendBytePayloadGetParameterRequest(this.Identifier.RdmUniqueId, this.Port,
                    (ushort) this.ParameterId, new[] {this.SensorIndex}, Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}

/*
 * Requests a sensor value with a one-byte payload holding the sensor index, addressed to the
 * identifier's sub-device. Any exception from the sender yields false.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using System;

namespace Torverex.Devices.Abstract.Rdm.Internal.Client.Commands
{
    internal sealed class RdmCommandTaskReadSensorValue : RdmCommandTask
    {
        private readonly byte m_SensorIndex;

        public byte SensorIndex => m_SensorIndex;

        public RdmCommandTaskReadSensorValue(RdmIdentifier subDeviceIdentifier, RdmPortContext context, byte sensorIndex)
            : base(subDeviceIdentifier, context, RdmParameterId.SensorValue)
        {
            m_SensorIndex = sensorIndex;
        }

        public override bool ExecuteCommand()
        {
            try
            {
                // Only the sensor index fixed at construction is sent; reading a different sensor
                // needs a new task.
                RdmRequestSender.SendReqStruct(Identifier.RdmUniqueId, Port, (ushort)ParameterId, new byte[1] { SensorIndex }, Identifier.SubDeviceIndex);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}

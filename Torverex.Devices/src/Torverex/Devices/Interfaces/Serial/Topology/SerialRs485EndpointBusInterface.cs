/*
 * Defines the RS-485 endpoint bus interface type and its Modbus device id attribute.
 * LiveSerialRs485Endpoint.AssignSystemDevice looks up this interface type on the device it is
 * given.
 */
using System;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.Serial.Topology
{
    public static class SerialRs485EndpointBusInterface
    {
        #region Attribute for RS485 endpoint bus interface
        /// <summary>
        /// Defaults to Guid.Empty. CreateType in SerialRs485EndpointTypes attaches it to the
        /// endpoint interface.
        /// </summary>
        public static readonly GuidAttributeDescriptor AttributeModbusDeviceId = 
            new GuidAttributeDescriptor("Modbus Device Id", AttributeDescriptions.ModbusDeviceId, Guid.Empty);
        #endregion

        #region Bus interface type
        public static readonly IBusInterfaceType Type = new BusInterfaceType("SERIAL-Rs485-ENDPOINT", null);
        #endregion
    }
}

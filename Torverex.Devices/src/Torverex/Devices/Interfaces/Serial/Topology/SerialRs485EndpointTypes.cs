/*
 * Builds the serial Modbus master device type and keeps the list that IsSupportedType checks
 * against. CreateType gives each type three bus interfaces: the RS-485 endpoint interface carrying
 * the Modbus device id attribute, plus the generic and the serial Modbus interfaces.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Modbus.Topology;

namespace Torverex.Devices.Interfaces.Serial.Topology
{
    public static class SerialRs485EndpointTypes
    {
        /// <summary>
        /// Must stay above SupportedTypes, because static initializers run in text order and the
        /// list would otherwise capture null.
        /// </summary>
        public static readonly ISystemDeviceType SerialModbusDevice = CreateType("modbus_serial_master", "Serial-Master", "e16ac262-b416-48f3-ab09-c74af40410b4");
        /// <summary>
        /// All supported <see cref="ISystemDeviceType"/>
        /// </summary>
        private static readonly List<ISystemDeviceType> SupportedTypes = new List<ISystemDeviceType>
        {
            SerialModbusDevice
        };

        /// <summary>
        /// Determines if the given device type is supported by modbus library
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsSupportedType(ISystemDeviceType type)
        {
            // Only SerialModbusDevice is listed, so any other type, and null, returns false.
            return SupportedTypes.Contains(type);
        }

        private static SystemDeviceType CreateType(string deviceTypeIdentifier, string name, string guid,
            IEnumerable<AttributeDescriptorBase> deviceAttributes = null)
        {
            // The only caller passes no device attributes, so deviceAttributes stays null here.
            var deviceType = new SystemDeviceType(guid, null, deviceTypeIdentifier, null, name, false, deviceAttributes);
            // The endpoint interface takes its type name as its own name.
            deviceType.CreateBusInterface(SerialRs485EndpointBusInterface.Type, SerialRs485EndpointBusInterface.Type.Name,
                null, new IAttributeDescriptorBase[] { SerialRs485EndpointBusInterface.AttributeModbusDeviceId });
            deviceType.CreateBusInterface(ModbusBusGenericInterface.Type, "ModbusBusGenericInterface");
            deviceType.CreateBusInterface(ModbusBusSerialInterface.Type, "ModbusBusSerialInterface");
            return deviceType;
        }
    }
}

/*
 * Builds the local serial port device type once, at static initialization, with an RS-232 bus
 * interface that carries eleven serial attributes. It also snapshots the sorted names of the
 * serial ports present at that moment. The factory returns a LocalSerialInterface only when the
 * live device is a LiveSerialPort and the system device's type is this exact static instance. In
 * every other case it returns null, so callers must check the result.
 */
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Internal;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces.Serial.Topology;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;

namespace Torverex.Devices.Interfaces.Serial.Local
{
    public static class LocalSerialPortType
    {
        /// <summary>
        /// Filled once in the static constructor, so ports that appear or vanish later are not
        /// reflected until the process restarts.
        /// </summary>
        private static readonly ReadOnlyCollection<string> serialPortNames;
        public static readonly ISystemDeviceType LocalSerialPort;
        static LocalSerialPortType()
        {
            LocalSerialPort = CreateType("E[PY{oqPd", "HHZSY{oqPd", "Serial", null);

            // List<string>.Sort uses the default culture-aware string comparer, so ordering is
            // textual: "COM1", "COM10", "COM2" rather than numeric.
            var ports = new List<string>(SerialPort.GetPortNames());
            ports.Sort();
            serialPortNames = new ReadOnlyCollection<string>(ports);
        }

        /// <summary>
        /// Returns the same read-only snapshot on every call; callers cannot modify it.
        /// </summary>
        public static ReadOnlyCollection<string> GetSerialPortNames()
        {
            return serialPortNames;
        }

        private static SystemDeviceType CreateType(string identifier, string key,
                string displayName, IEnumerable<AttributeDescriptorBase> attributes)
        {
            // The static constructor passes null attributes, so the type itself carries none; all
            // serial settings live on the bus interface created below.
            var type = new SystemDeviceType(displayName, null, identifier, null, key, false, attributes, null);

            var busAttributes = new List<AttributeDescriptorBase>
                    {
                            SerialBusInterfaceAttributes.AttributeBaudrate,
                            SerialBusInterfaceAttributes.AttributeDatabits,
                            SerialBusInterfaceAttributes.AttributeParity,
                            SerialBusInterfaceAttributes.AttributeStopbits,
                            SerialBusInterfaceAttributes.AttributeActive,
                            SerialBusInterfaceAttributes.AttributePort,
                            SerialBusInterfaceAttributes.AttributeReadTimeout,
                            SerialBusInterfaceAttributes.AttributeWriteTimeout,
                            SerialBusInterfaceAttributes.AttributeDtrEnable,
                            SerialBusInterfaceAttributes.AttributeRtsMode,
                            SerialBusInterfaceAttributes.AttributeXonXoff,
                    };

            // LocalSerialInterface later finds this interface with
            // FindSoleInterface(SerialRs232BusInterface.Type), so the type must expose exactly one
            // RS-232 interface.
            type.CreateBusInterface(SerialRs232BusInterface.Type, "serial", null, busAttributes);

            return type;
        }
    }
    public sealed class LocalSerialPortFunctionalInterfaceFactory : 
            IFunctionalInterfaceFactory<ISerialInterface>
    {
        public ISerialInterface CreateFunctionalInterface(ISystemDevice systemDevice,
                        ILiveDevice liveDevice)
        {
            ISerialInterface serialInterface = null;
            var liveSerialPort = liveDevice as LiveSerialPort;

            // The type check compares references, so only devices built on
            // LocalSerialPortType.LocalSerialPort qualify, not another type with equal fields.
            if (liveSerialPort != null && systemDevice.Type == LocalSerialPortType.LocalSerialPort)
            {
                serialInterface = new LocalSerialInterface(systemDevice, liveSerialPort);
            }

            return serialInterface;
        }
    }
}

using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Description;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace
{
    /// <summary>
    /// A single TORVEREX Sensor-Box containing multiple sub-devices.
    /// </summary>
    public sealed class SensorBoxDeviceInfo
    {
        /// <summary>
        /// The arguments are stored as given, with no null or range checks. A sensor needs its box
        /// as Parent, so the box may be created before its sensors exist.
        /// </summary>
        public SensorBoxDeviceInfo(ILiveSymplTraceController<string> mainDevice,
            int deviceType,
            int sensorBoxIndex,
            string identifier,
            ReadOnlyCollection<SensorDeviceInfo> sensors)
        {
            // A ReadOnlyCollection is a view over the list it wraps. Changes made to that list
            // later still show through Sensors, so the box is only as fixed as the list it was
            // given.
            MainDevice = mainDevice;
            DeviceType = deviceType;
            SensorBoxIndex = sensorBoxIndex;
            Identifier = identifier;
            Sensors = sensors;
        }

        /// <summary>
        /// The main device interface that connects to the device.
        /// </summary>
        public ILiveSymplTraceController<string> MainDevice { get; }

        /// <summary>
        /// The type of the TORVEREX device.
        /// </summary>
        public int DeviceType { get; }

        /// <summary>
        /// The index of the parent TORVEREX Sensor Box in the SYMPL Trace's device list.
        /// </summary>
        public int SensorBoxIndex { get; }

        /// <summary>
        /// The identifier.
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Underlying sensor device information.
        /// </summary>
        public ReadOnlyCollection<SensorDeviceInfo> Sensors { get; }
    }

    /// <summary>
    /// A single sensor of a <see cref="SensorBoxDeviceInfo"/>.
    /// </summary>
    public sealed class SensorDeviceInfo
    {
        /// <summary>
        /// No validation is done here. Parent may be null, and Index is not checked against the
        /// parent's Sensors count.
        /// </summary>
        public SensorDeviceInfo(SensorBoxDeviceInfo parent,
            int index,
            TorverexSensorType type,
            string displayName)
        {
            Parent = parent;
            Index = index;
            Type = type;
            DisplayName = displayName;
        }

        /// <summary>
        /// Gets the parent information.
        /// </summary>
        public SensorBoxDeviceInfo Parent { get; }
        /// <summary>
        /// The component index.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// The type of the sensor.
        /// </summary>
        public TorverexSensorType Type { get; }

        /// <summary>
        /// The displayed name of the device
        /// </summary>
        public string DisplayName { get; }
    }
}

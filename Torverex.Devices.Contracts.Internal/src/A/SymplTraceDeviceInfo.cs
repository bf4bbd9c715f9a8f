/*
 * Holds read-only descriptions of a live device and its sensors. The device record wraps a
 * controller together with its type, sensor box index, identifier and a read-only sensor list, and
 * each sensor record points back to its device. Since both sides are readonly and set only in
 * constructors, a caller can link them by giving the device a ReadOnlyCollection over a list and
 * filling that list afterwards, because the wrapper reflects later changes to the list.
 */
using Torverex.Devices.Description;
using System;

namespace A
{
    sealed class SymplTraceDeviceInfo
    {
        readonly Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace.ILiveSymplTraceController<string> mainDevice;

        readonly int deviceType;
        readonly int sensorBoxIndex;
        readonly string identifier;

        readonly System.Collections.ObjectModel.ReadOnlyCollection<SymplTraceSensorInfo> readonlySensors;
        
        /// <summary>
        /// Stores every argument as given, with no null or range checks.
        /// </summary>
        public SymplTraceDeviceInfo(Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace.ILiveSymplTraceController<string> device, int deviceType, int sensorBoxIndex, string identifier, System.Collections.ObjectModel.ReadOnlyCollection<SymplTraceSensorInfo> sensors)
        {
            this.mainDevice = device;
            this.deviceType = deviceType;
            this.sensorBoxIndex = sensorBoxIndex;
            this.identifier = identifier;
            this.readonlySensors = sensors;
        }  // SymplTraceDeviceInfo()

        public Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace.ILiveSymplTraceController<string> MainDevice { get { return this.mainDevice; } }
        public int DeviceType { get { return this.deviceType; } }
        public int SensorBoxIndex { get { return this.sensorBoxIndex; } }
        public string Identifier { get { return this.identifier; } }

        /// <summary>
        /// Gets a read-only collection of all sensors included on this SensorBox.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<SymplTraceSensorInfo> Sensors
        {
            get { return readonlySensors; }
        }
    }  // class SymplTraceDeviceInfo



    sealed class SymplTraceSensorInfo
    {
        readonly SymplTraceDeviceInfo parent;
        readonly int index;
        readonly TorverexSensorType sensorType;
        readonly string displayName;

        /// <summary>
        /// Stores its arguments unchecked, so nothing ties this sensor to an entry in its parent's
        /// Sensors list.
        /// </summary>
        public SymplTraceSensorInfo(SymplTraceDeviceInfo parent, int index, TorverexSensorType type, string displayName)
        {
            this.parent = parent;
            this.index = index;
            this.sensorType = type;
            this.displayName = displayName;
        }

        public SymplTraceDeviceInfo Parent { get { return this.parent; } }
        public int Index { get { return this.index; } }
        public TorverexSensorType Type { get { return this.sensorType; } }
        public string DisplayName { get { return this.displayName; } }

    }  // class SymplTraceSensorInfo

}  // namespace A

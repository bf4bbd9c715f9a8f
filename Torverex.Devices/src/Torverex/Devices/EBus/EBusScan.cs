using Torverex.Devices.Configuration;
using System;
using System.Collections.Generic;


namespace Torverex.Devices.EBus {
	/// <summary>Represents a device along with the results of a bus scan.</summary>
	internal sealed class EBusScanResult {
		/// <summary>
		/// Scan results are built once and never modified; all fields are readonly and only the
		/// constructor assigns them.
		/// </summary>
		private readonly IEBusScanDevice mainDevice;
		private readonly Int32 deviceType;
		private readonly Int32 sensorBoxIndex;
		private readonly String identifier;
		/// <summary>
		/// Stored as given, so the result reflects any later change to the list the collection
		/// wraps.
		/// </summary>
		private readonly System.Collections.ObjectModel.ReadOnlyCollection<EBusScanSensor> sensors;

		/// <summary>
		/// Arguments are stored without checks, so a null device, identifier or sensor list is kept
		/// and returned as null.
		/// </summary>
		public EBusScanResult(IEBusScanDevice mainDevice, Int32 deviceType, Int32 sensorBoxIndex, String identifier, System.Collections.ObjectModel.ReadOnlyCollection<EBusScanSensor> sensors) {
			this.mainDevice = mainDevice;
			this.deviceType = deviceType;
			this.sensorBoxIndex = sensorBoxIndex;
			this.identifier = identifier;
			this.sensors = sensors;
		}

		/// <summary>The device singled out by the scan.</summary>
		public IEBusScanDevice MainDevice {
			get { return this.mainDevice; }
		}

		/// <summary>The type of device that was found.</summary>
		public Int32 DeviceType {
			get { return this.deviceType; }
		}

		/// <summary>The index of the singled out device.</summary>
		public Int32 SensorBoxIndex {
			get { return this.sensorBoxIndex; }
		}

		/// <summary>The device address (if applicable).</summary>
		public String Identifier {
			get { return this.identifier; }
		}

		/// <summary>List of sensors connected to the singled out device.</summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<EBusScanSensor> Sensors {
			get { return this.sensors; }
		}
	}

	/// <summary>Represents a sensor that is connected to another device.</summary>
	internal sealed class EBusScanSensor {
		/// <summary>
		/// Each sensor points back to its result while the result holds the sensors, so the result
		/// must exist before its sensors are created.
		/// </summary>
		private readonly EBusScanResult parent;
		private readonly Int32 index;
		private readonly Torverex.Devices.Description.TorverexSensorType type;
		private readonly String displayName;

		/// <summary>
		/// The parent is not checked against the result whose list holds this sensor; callers must
		/// keep the two in agreement.
		/// </summary>
		public EBusScanSensor(EBusScanResult parent, Int32 index, Torverex.Devices.Description.TorverexSensorType type, String displayName) {
			this.parent = parent;
			this.index = index;
			this.type = type;
			this.displayName = displayName;
		}

		/// <summary>The device that this sensor is connected to.</summary>
		public EBusScanResult Parent {
			get { return this.parent; }
		}

		/// <summary>Device-specific index of the sensor.</summary>
		public Int32 Index {
			get { return this.index; }
		}

		/// <summary>Type of the sensor.</summary>
		public Torverex.Devices.Description.TorverexSensorType Type {
			get { return this.type; }
		}

		/// <summary>Sensor name.</summary>
		public String DisplayName {
			get { return this.displayName; }
		}
	}
}

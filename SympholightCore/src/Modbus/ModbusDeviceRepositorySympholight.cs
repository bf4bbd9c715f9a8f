using System.Collections.Generic;
using Torverex.DistributedData;
using Torverex.Model.Devices.Modbus;

namespace Torverex.Sympholight.Modbus {
	/// <summary>
	/// The core's repository of Modbus devices in the "ModbusDevices" store. The false passed to
	/// the base constructor is forwarded unchanged, as in the configured-device repository.
	/// </summary>
	public class ModbusDeviceRepositorySympholight : ModbusDeviceRepository<ModbusDevice> {
		public ModbusDeviceRepositorySympholight(InstanceRepositoryPool instanceRepositoryPool, 
			IEnumerable<FunctionRepository> functionRepositories) 
			: base(instanceRepositoryPool, functionRepositories, false) {
		}

		protected override ModbusDevice Construct(string type, string identifier) {
			return new ModbusDevice(this, type, identifier);
		}
	}
}

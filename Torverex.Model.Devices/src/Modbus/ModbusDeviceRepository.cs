/*
 * Base repository named "ModbusDevices" at version 1 for Modbus device types.
 */
using System.Collections.Generic;
using Torverex.DistributedData;

namespace Torverex.Model.Devices.Modbus
{
    public abstract class ModbusDeviceRepository<TModbusDeviceType> : DistributedRepository<TModbusDeviceType> where TModbusDeviceType : ModbusDevice
    {
        public const int CurrentVersion = 1;


        protected ModbusDeviceRepository(InstanceRepositoryPool instanceRepositoryPool, IEnumerable<FunctionRepository> functionRepositories, bool enforceLocalObjectLifetime) : base(instanceRepositoryPool, "ModbusDevices", functionRepositories, enforceLocalObjectLifetime, CurrentVersion)
        {
            // Raises this threshold to int.MaxValue, the largest value an int can hold.
            ReloadOnManyObjectPropertyChangesThreshold = int.MaxValue;
        }
    }
}

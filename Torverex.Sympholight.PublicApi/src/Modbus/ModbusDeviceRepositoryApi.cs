/*
 * Repository registered as a singleton under DistributedRepository that creates
 * ModbusDeviceRepresentation objects for its ModbusDeviceRepository base. The pool and function
 * repositories go straight to the base constructor with a false flag, while the MQTT, historical
 * data and instance information services are kept for Construct.
 */
using System.Collections.Generic;
using Torverex.DistributedData;
using Torverex.DistributedData.NetCore.Mqtt;
using Torverex.Fundamentals.DependencyInjection;
using Torverex.Fundamentals.Information;
using Torverex.Model.Devices.Modbus;

namespace Torverex.Sympholight.PublicApi.Modbus
{
    /// <summary>
    ///     This repository provides easy access to all modbus devices.
    /// </summary>
    [SingletonService(typeof(DistributedRepository))]
    public sealed class ModbusDeviceRepositoryApi(
            InstanceRepositoryPool instanceRepositoryPool,
            IEnumerable<FunctionRepository> functionRepositories,
            IMqttAccessor mqttAccessor,
            IHistoricalDataAccessor historicalDataAccessor,
            IInstanceInformationProvider instanceInformationProvider)
        : ModbusDeviceRepository<ModbusDeviceRepresentation>(instanceRepositoryPool,
            functionRepositories, false)
    {
        /// <summary>
        /// These fields hold the constructor parameters that Construct needs later; the other
        /// parameters are used only in the base call.
        /// </summary>
        private readonly IMqttAccessor _mqttAccessor = mqttAccessor;
        private readonly IHistoricalDataAccessor _historicalDataAccessor = historicalDataAccessor;
        private readonly IInstanceInformationProvider _instanceInformationProvider = instanceInformationProvider;

        /// <inheritdoc />
        protected override ModbusDeviceRepresentation Construct(string type, string identifier)
        {
            // Each new representation gets this repository, the type and identifier from the
            // caller, and the same three services.
            return new ModbusDeviceRepresentation(this, type, identifier, _mqttAccessor,
                _historicalDataAccessor, _instanceInformationProvider);
        }
    }
}

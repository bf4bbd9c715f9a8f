/*
 * Connects the system model's topology events to the Sympholight device repository. The generic
 * base filters events by IsSupportedType, and these overrides pass the results on to the
 * repository's batch create, delete, clear and lookup methods. Configuring a device means
 * recomputing its live identifier from its system device and committing it.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.Protocols.ENet.Topology;
using Torverex.Contracts.Internal;
using Torverex.Devices.Interfaces.Serial.Topology;


namespace Torverex.Sympholight.Devices
{
    public class ConfiguredDeviceSystemModelObserver : SystemModelObserver<ConfiguredDeviceSympholight>
    {
        readonly ConfiguredDeviceRepositorySympholight _configuredDeviceRepository;
        readonly ISympholightConfigurationInternal _sympholightConfiguration;

        public ConfiguredDeviceSystemModelObserver(ISystemModel model, ConfiguredDeviceRepositorySympholight configuredDeviceRepository, IDevicesManager devicesManager) : base(model)
        {
            _configuredDeviceRepository = configuredDeviceRepository;
            // Resolved from the application's main lifetime scope rather than injected, so that
            // scope must be built before this observer is constructed.
            _sympholightConfiguration = Torverex.Base.IoC.MainLifetimeScope.Resolve<ISympholightConfigurationInternal>();
         }

        protected override void ConfigureDevice(ConfiguredDeviceSympholight device, ISystemDevice systemDevice)
        {
            // The ?. matters because the base passes GetObject results straight through from
            // connect and disconnect events, and those can be null.
            device?.Configure(systemDevice, true);
        }

        protected override void CreateDevices(IEnumerable<ISystemDevice> devices)
        {
            _configuredDeviceRepository.CreateDevices(devices);
        }

        protected override void DeleteDevices(IEnumerable<ISystemDevice> devices)
        {
            _configuredDeviceRepository.DeleteDevices(devices);
        }

        protected override void ClearRepository()
        {
            _configuredDeviceRepository.Clear();
        }

        protected override ConfiguredDeviceSympholight GetObject(string identifier)
        {
            // Null when the ID has no stored object or the object is of another type.
            return _configuredDeviceRepository.GetDevice(identifier);
        }

        protected override bool IsSupportedType(ISystemDevice device)
        {
            // A type accepted here but missing from the base translation table is still created,
            // under the name "Unknown".
            return SymplNodeTypes.IsSupportedType(device.Type) 
                || SymplProNodeTypes.IsSupportedType(device.Type)
                || LegacyENetControllerTypes.IsSupportedType(device.Type)
                || SerialRs485EndpointTypes.IsSupportedType(device.Type);
        }
    }
}

/*
 * Registers the Sympholight device repository and its model observer with Autofac as single
 * instances. Every consumer therefore shares one repository, and the observer writes into that
 * same repository.
 */
using Autofac;
using Torverex.Contracts.Internal;
using Torverex.DistributedData;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Model.Devices;


namespace Torverex.Sympholight.Devices
{
    public class DevicesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One singleton is exposed as ConfiguredDeviceRepository, DistributedRepository and
            // its own type, so all three resolve to the same object.
            builder.RegisterType<ConfiguredDeviceRepositorySympholight>().As<ConfiguredDeviceRepository>().As<DistributedRepository>().AsSelf().SingleInstance();
            builder.RegisterType<ConfiguredDeviceSystemModelObserver>().AsSelf().SingleInstance();
        }
    }
}

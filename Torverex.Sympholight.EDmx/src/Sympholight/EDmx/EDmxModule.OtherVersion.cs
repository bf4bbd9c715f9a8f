/*
 * Registers four repository types, the DMX processor and the credit manager with Autofac, each as
 * one shared instance per container; repositories are also exposed as DistributedRepository, so
 * any consumer of that base type sees all four.
 */
using Autofac;
using Torverex.Devices.Contracts.Internal.eDMX;

namespace Torverex.Sympholight.EDmx
{
    /// <summary>
    /// This module registers the repositories, the DMX processor and the credit manager.
    /// </summary>
    internal sealed class EDmxModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ArtNetDeviceRepositorySympholight>().AsSelf().As<Torverex.DistributedData.DistributedRepository>().SingleInstance();
            builder.RegisterType<ArtNetUniverseRepositorySympholight>().AsSelf().As<Torverex.DistributedData.DistributedRepository>().SingleInstance();
            builder.RegisterType<StreamingAcnUniverseRepositorySympholight>().AsSelf().As<Torverex.DistributedData.DistributedRepository>().SingleInstance();
            // Autofac fills the DmxProcessor constructor with the shared ArtNet and sACN universe
            // repositories registered above.
            builder.RegisterType<DmxProcessor>().AsSelf().As<IDmxProcessor>().SingleInstance();
            builder.RegisterType<CreditManager>().AsSelf().SingleInstance();
            builder.RegisterType<SequenceRepositorySympholight>().AsSelf().As<Torverex.DistributedData.DistributedRepository>().SingleInstance();
        }
    }
}

/*
 * Registers the eDMX components with Autofac, each as a single shared instance. The Art-Net
 * device, Art-Net universe, streaming ACN universe and sequence repositories are also registered
 * under the common DistributedRepository service. The processor is exposed as IDmxProcessor, and
 * CreditManager only as its own type.
 */
using Autofac;
using Torverex.Devices.Contracts.Internal.eDMX;

namespace Torverex.Sympholight.EDmx
{
    // ReSharper disable once UnusedType.Global
    internal class EDmxModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ArtNetDeviceRepositorySympholight>().AsSelf().As<Torverex.DistributedData.DistributedRepository>().SingleInstance();
            builder.RegisterType<ArtNetUniverseRepositorySympholight>().AsSelf().As<Torverex.DistributedData.DistributedRepository>().SingleInstance();
            builder.RegisterType<StreamingAcnUniverseRepositorySympholight>().AsSelf().As<Torverex.DistributedData.DistributedRepository>().SingleInstance();
            // The processor's constructor takes both universe repositories, so SingleInstance here
            // and above means it uses the same repository objects that other components resolve.
            builder.RegisterType<EDmxProcessor>().AsSelf().As<IDmxProcessor>().SingleInstance();
            builder.RegisterType<CreditManager>().AsSelf().SingleInstance();
            builder.RegisterType<SequenceRepositorySympholight>().AsSelf().As<Torverex.DistributedData.DistributedRepository>().SingleInstance();
        }
    }
}

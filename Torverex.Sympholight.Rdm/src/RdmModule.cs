using Autofac;
using Torverex.DistributedData;

namespace Torverex.Sympholight.Rdm;

/// <summary>
/// 	Represents the RDM module that registers internal services with the service container.
/// </summary>
internal class RdmModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Registering the repository under DistributedRepository as well as its own type lets it
        // be enumerated with other repositories while resolving to the same single instance.
        builder.RegisterType<RdmDeviceRepositorySympholight>()
               .AsSelf()                                 // Register the type
               .As<DistributedRepository>().SingleInstance(); // Register as a DistributedRepository
        // The observer is a single instance, so only one set of event handlers updates the shared
        // repository.
        builder.RegisterType<RdmDeviceRepositoryModelObserver>().AsSelf().SingleInstance();
    }
}

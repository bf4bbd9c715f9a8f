using Autofac;
using SympholightCore.AppConfiguration;
using Torverex.Contracts.Internal;
using Torverex.DistributedData;
using Torverex.DistributedData.NetFramework;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// Registers what the core's module (not in the build yet) gives the container and the
    /// licence checks ask for: the configuration and the core's repository pool.
    /// </summary>
    public sealed class WorkflowTestModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SympholightConfiguration>().As<ISympholightConfigurationInternal>().SingleInstance()
                .IfNotRegistered(typeof(ISympholightConfigurationInternal));
            builder.RegisterType<DataHubClient>().As<InstanceRepositoryPool>().SingleInstance()
                .IfNotRegistered(typeof(InstanceRepositoryPool));
        }
    }
}

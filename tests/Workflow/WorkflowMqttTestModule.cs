using Autofac;
using Torverex.DistributedData;
using Torverex.DistributedData.NetFramework;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The MQTT blocks ask the container for the core's pool by its own type, as the core's module
    /// (not in the build yet) registers it: hands on the pool that <see cref="WorkflowTestModule"/> registers.
    /// </summary>
    public sealed class WorkflowMqttTestModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => (DataHubClient)c.Resolve<InstanceRepositoryPool>()).AsSelf().SingleInstance()
                .IfNotRegistered(typeof(DataHubClient));
        }
    }
}

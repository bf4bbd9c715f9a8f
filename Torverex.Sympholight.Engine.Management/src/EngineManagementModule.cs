using Autofac;
using log4net;
using Torverex.Contracts.Internal;
using Torverex.Sympholight.Engine.Management.Database;
using Torverex.Sympholight.Engine.Management.RenderEngine;

namespace Torverex.Sympholight.Engine.Management
{
    /// <summary>
    /// Registers the database (Redis) and render-engine management that the distributed lighting
    /// system takes in the new-engine mode. One instance of each serves the whole application.
    /// </summary>
    public class EngineManagementModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => new RedisManagement(LogManager.GetLogger(typeof(RedisManagement)), c.Resolve<ISympholightConfigurationInternal>()))
                   .As<IDatabaseManagement>()
                   .SingleInstance();

            builder.Register(c => new RenderEngineManagement(LogManager.GetLogger(typeof(RenderEngineManagement)), c.Resolve<ISympholightConfigurationInternal>()))
                   .As<IRenderEngineManagement>()
                   .SingleInstance();
        }
    }
}
